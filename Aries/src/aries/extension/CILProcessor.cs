/*
 * Walks raw CIL byte arrays of method bodies one opcode at a time, either printing a labeled
 * disassembly (DumpMethod) or printing a nested tree of call and callvirt targets while recursing
 * into their bodies (DumpCall). Both loops step over each instruction's operand using operand-size
 * tables. Both resolve call tokens through getFunctionCall, which turns a metadata token into a
 * member via reflection, drops accessor, event and operator methods per the flags, and hands back
 * the callee's IL and generic arguments. All output goes through static indent helpers that share
 * one indent string across every instance, so PushIndent and PopIndent calls must stay paired.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using aries.@extension.emit;

namespace aries.@extension {
    internal class CILProcessor {
        /// <summary>
        /// Bounds DumpCall recursion: a call found at currentDepth is expanded only when
        /// currentDepth + 1 is at most this value.
        /// </summary>
        private readonly int _maxDepth;
        private bool _excludeBcl;
        private bool _excludePropertyCall;
        /// <summary>
        /// Operator (op_) and event accessor (add_/remove_) calls are dropped by default; property
        /// accessors and BCL callees are kept unless their flags are set.
        /// </summary>
        private bool _excludeOpCall = true;
        private bool _excludeEventCall = true;
        private bool _includeCode;
        /// <summary>
        /// Shared operand-size tables used by DumpCall: one for one-byte opcodes and one for the
        /// second byte of two-byte opcodes.
        /// </summary>
        private static readonly OpCodeLiteral _literal = new();
        private static readonly OpCodePrefix1Literal _prefix1literal = new();
        private static readonly int _indentSize = 2;
        /// <summary>
        /// Static, so the indent depth is shared by all instances. It starts null, and
        /// concatenating null gives just the spaces, so the first PushIndent yields two spaces.
        /// </summary>
        private static string _currentIndent;

        public bool IncludeCode { get => _includeCode; set => _includeCode = value; }
        public bool ExcludeBcl { get => _excludeBcl; set => _excludeBcl = value; }
        public bool ExcludeEventCall { get => _excludeEventCall; set => _excludeEventCall = value; }
        public bool ExcludeOpCall { get => _excludeOpCall; set => _excludeOpCall = value; }
        public bool ExcludePropertyCall { get => _excludePropertyCall; set => _excludePropertyCall = value; }

        public CILProcessor(int maxDepth) {
            _maxDepth = maxDepth;
        }

        /// <summary>
        /// Resolves a call token against typeAssembly's manifest module, passing the caller's
        /// generic arguments so that a token for a generic member resolves to its closed
        /// instantiation. Returns text such as "INST  Ns.Type.Method [AsmName]", with two spaces
        /// from the empty interpolation. It returns empty when the token can't be resolved, names a
        /// field, has no declaring type or is filtered out. In every empty case methodName and
        /// manifestAssembly stay null, though methodCodes and the generic arguments may already be
        /// set.
        /// </summary>
        private string getFunctionCall(int tokenValue, out string methodName,
            Assembly typeAssembly, Type[] parentGenericTypeArguments, Type[] parentGenericMethodArguments,
            out byte[] methodCodes, out Assembly manifestAssembly, out Type[] genericTypeArguments, out Type[] genericMethodArguments) {
            methodName = null;
            manifestAssembly = null;
            methodCodes = null;
            genericTypeArguments = null;
            genericMethodArguments = null;

            MemberInfo mi;
            try {
                // ResolveMember throws for tokens that don't resolve in this module; any exception
                // yields an empty result.
                mi = typeAssembly.ManifestModule.ResolveMember(tokenValue,
                    parentGenericTypeArguments, parentGenericMethodArguments);
            } catch {
                return string.Empty;
            }
            bool isStatic = false;
            // Only constructors and methods supply IL and generic arguments; other member kinds
            // fall through with isStatic false and no IL.
            switch (mi.MemberType) {
                case MemberTypes.Constructor:
                    ConstructorInfo ci = mi as ConstructorInfo;
                    isStatic = ((ci.Attributes & MethodAttributes.Static) == MethodAttributes.Static);
                    genericTypeArguments = ci.DeclaringType.GetGenericArguments();
                    // Constructors are never generic methods, so only the declaring type's
                    // arguments are passed on.
                    genericMethodArguments = null;
                    // GetMethodBody returns null for members without a body, such as abstract or
                    // extern ones; methodCodes then stays null and DumpCall prints the call
                    // without descending into it.
                    MethodBody cb = ci.GetMethodBody();
                    if(cb != null) {
                        methodCodes = cb.GetILAsByteArray();
                    }
                    break;
                case MemberTypes.Field:
                    return string.Empty;
                case MemberTypes.Method:
                    MethodInfo mi0 = mi as MethodInfo;
                    isStatic = ((mi0.Attributes & MethodAttributes.Static) == MethodAttributes.Static);
                    genericTypeArguments = mi0.DeclaringType?.GetGenericArguments();
                    genericMethodArguments = mi0.GetGenericArguments();
                    MethodBody mb = mi0.GetMethodBody();
                    if(mb != null) {
                        methodCodes = mb.GetILAsByteArray();
                    }
                    break;
            }
            // Members with no declaring type, which are module-level globals, are not reported.
            if (mi.DeclaringType == null) {
                return string.Empty;
            }
            string memberName = mi.Name;
            // The filters rely on compiler naming conventions: get_/set_ mark property accessors,
            // add_/remove_ mark event accessors and op_ marks operator overloads.
            if (ExcludePropertyCall) {
                if (memberName.StartsWith("get_") || memberName.StartsWith("set_")) {
                    return string.Empty;
                }
            }
            if (ExcludeEventCall) {
                if (memberName.StartsWith("add_") || memberName.StartsWith("remove_")) {
                    return string.Empty;
                }
            }
            if (ExcludeOpCall) {
                if (memberName.StartsWith("op_")) {
                    return string.Empty;
                }
            }
            // methodName uses the declaring type and becomes the cycle-detection key in DumpCall,
            // while the returned text uses the reflected type.
            manifestAssembly = mi.DeclaringType.Assembly;
            methodName = $"{mi.DeclaringType.FullName}.{memberName}";
            return $"{(isStatic ? "STAT" : "INST")} {""} {mi.ReflectedType.FullName}.{memberName} [{mi.Module.Assembly.GetName().Name}]";
        }

        /// <summary>
        /// Prints one line per call or callvirt in the body, each one indent level deeper than its
        /// caller, then recurses into the callee's IL with the callee's resolved generic arguments.
        /// dict holds the keys of the methods on the current call path. It is copied for each call,
        /// so only ancestors block expansion, not siblings. A chain A -&gt; B -&gt; A prints the
        /// second A but does not expand it, and a method called from two branches is expanded in
        /// both.
        /// </summary>
        internal void DumpCall(TextWriter tw, int currentDepth, byte[] codes, Assembly asm, Type[] genericTypeArguments, Type[] genericMethodArguments, Dictionary<string, bool> dict) {
            var len = codes.Length;
            var currentCodesIndex = 0;
            // idx is fixed at 0, so i is the byte offset into codes and currentCodesIndex advances
            // in step with it.
            var idx = 0;
            for (int i = idx; i < len + idx; ++i) {
                byte item = codes[i];
                OpCodes code = (OpCodes)item;

                switch (code) {
                    /* 1-BYTE + 1-Byte - Param Types
                     */
                    case OpCodes.Switch:
                        // The switch operand is an int32 count N followed by N int32 targets, so
                        // (N + 1) * 4 bytes follow the opcode; N = 3 gives 16.
                        var argNums = BitConverter.ToInt32(codes, i + 1);
                        var tableSize = (argNums + 1) * 4;
                        i += tableSize;
                        currentCodesIndex += tableSize;
                        break;

                    /* 1-BYTE + 1-Byte푯PLUS - Param Types
                     */
                    case OpCodes.ldarg_s:
                    case OpCodes.ldarga_s:
                    case OpCodes.starg_s:
                    case OpCodes.ldloc_s:
                    case OpCodes.ldloca_s:
                    case OpCodes.stloc_s:
                    case OpCodes.ldc_i4_s:

                    case OpCodes.br_s:
                    case OpCodes.brfalse_s:
                    case OpCodes.brtrue_s:
                    case OpCodes.beq_s:
                    case OpCodes.bge_s:
                    case OpCodes.bgt_s:
                    case OpCodes.ble_s:
                    case OpCodes.blt_s:
                    case OpCodes.bne_un_s:
                    case OpCodes.bge_un_s:
                    case OpCodes.bgt_un_s:
                    case OpCodes.ble_un_s:
                    case OpCodes.blt_un_s:
                    case OpCodes.leave_s:
                        break;

                    /* 1-BYTE + Int32 - Param Types
                     */
                    case OpCodes.ldc_i4:
                    case OpCodes.ldc_r4:

                    case OpCodes.jmp:
                    case OpCodes.call:
                    case OpCodes.calli:

                    case OpCodes.br:
                    case OpCodes.brfalse:
                    case OpCodes.brtrue:
                    case OpCodes.beq:
                    case OpCodes.bge:
                    case OpCodes.bgt:
                    case OpCodes.ble:
                    case OpCodes.blt:
                    case OpCodes.bne_un:
                    case OpCodes.bge_un:
                    case OpCodes.bgt_un:
                    case OpCodes.ble_un:
                    case OpCodes.blt_un:

                    case OpCodes.callvirt:
                    case OpCodes.cpobj:
                    case OpCodes.ldobj:
                    case OpCodes.ldstr:
                    case OpCodes.newobj:

                    case OpCodes.castclass:
                    case OpCodes.isinst:
                    case OpCodes.unbox:

                    case OpCodes.ldfld:
                    case OpCodes.ldflda:
                    case OpCodes.stfld:
                    case OpCodes.ldsfld:
                    case OpCodes.ldsflda:
                    case OpCodes.stsfld:

                    case OpCodes.stobj:
                    case OpCodes.box:
                    case OpCodes.newarr:
                    case OpCodes.ldelema:
                    case OpCodes.ldelem:
                    case OpCodes.stelem:
                    case OpCodes.unbox_any:

                    case OpCodes.refanyval:
                    case OpCodes.mkrefany:

                    case OpCodes.ldtoken:

                    case OpCodes.leave:
                        // ldc_r4's operand is a float, not a token. Among the other int32 operands
                        // only call and callvirt tokens are resolved; everything else is skipped
                        // through the operand size below.
                        if (code != OpCodes.ldc_r4) {
                            var value = BitConverter.ToUInt32(codes, i + 1);
                            if (code == OpCodes.call || code == OpCodes.callvirt) {
                                string name = null;
                                byte[] methodCodes = null;
                                Assembly manifestAssembly = null;
                                Type[] calleeGenericTypeArguments = null, calleeGenericMethodArguments = null;
                                string currentMethodCall = getFunctionCall((int)value, out name, asm,
                                    genericTypeArguments, genericMethodArguments,
                                    out methodCodes, out manifestAssembly, out calleeGenericTypeArguments, out calleeGenericMethodArguments);
                                // name stays null whenever getFunctionCall returned empty, so
                                // filtered or unresolved calls print nothing.
                                if (!string.IsNullOrEmpty(name)) {
                                    if (manifestAssembly != null) {
                                        string methodName = RemoveGenericMark(name);

                                        // Pushing before printing puts the call line one level
                                        // deeper than its caller; the matching PopIndent after the
                                        // recursion restores the level.
                                        PushIndent();
                                        IndentOutput(tw, $"{(code == OpCodes.call ? "scall" : "vcall")} {methodName}");
                                        if (methodCodes != null) {
                                            // Copy Call Paths
                                            var subCallPaths = new Dictionary<string, bool>();
                                            // A fresh copy keeps this branch's path out of the
                                            // caller's dictionary, and because the copy starts
                                            // empty, AddRange cannot meet duplicate keys.
                                            subCallPaths.AddRange(dict);
                                            // A callee already on the current path is printed but
                                            // not expanded, which stops unbounded recursion
                                            // through cycles.
                                            if (!subCallPaths.ContainsKey(name)) {
                                                subCallPaths.Add(name, true);
                                                if (currentDepth + 1 <= _maxDepth) {
                                                    // With ExcludeBcl set, callees whose declaring type
                                                    // name starts with "System." are still listed but
                                                    // not expanded.
                                                    if (ExcludeBcl == false || name.StartsWith("System.") == false) {
                                                        DumpCall(tw, currentDepth + 1, methodCodes, manifestAssembly, calleeGenericTypeArguments, calleeGenericMethodArguments, subCallPaths);
                                                    }
                                                }
                                            }
                                        }
                                        PopIndent();
                                    }
                                }
                            }
                        }
                        break;

                    /* 1-BYTE + 1Byte - Prefix
                     */
                    case OpCodes.prefix1:
                        // Steps past the 0xFE prefix byte to read the second opcode byte; the
                        // prefix table then gives that opcode's operand size.
                        ++i;
                        ++currentCodesIndex;
                        byte oneByteCode = codes[i];
                        OpPrefix1Codes oneByteOpCodes = (OpPrefix1Codes)oneByteCode;
                        switch (oneByteOpCodes) {
                            case OpPrefix1Codes.arglist:
                            case OpPrefix1Codes.ceq:
                            case OpPrefix1Codes.cgt:
                            case OpPrefix1Codes.cgt_un:
                            case OpPrefix1Codes.clt:
                            case OpPrefix1Codes.clt_un:
                            case OpPrefix1Codes.ldftn:
                            case OpPrefix1Codes.ldvirtftn:
                                break;
                            case OpPrefix1Codes.ldarg:
                            case OpPrefix1Codes.ldarga:
                            case OpPrefix1Codes.starg:
                            case OpPrefix1Codes.ldloc:
                            case OpPrefix1Codes.ldloca:
                            case OpPrefix1Codes.stloc:

                            case OpPrefix1Codes.localloc:
                            case OpPrefix1Codes.endfilter:
                            case OpPrefix1Codes.unaligned:
                            case OpPrefix1Codes.volatile_:
                            case OpPrefix1Codes.tail_:
                            case OpPrefix1Codes.initobj:

                            case OpPrefix1Codes.constrained_:
                            case OpPrefix1Codes.cpblk:
                            case OpPrefix1Codes.initblk:
                            case OpPrefix1Codes.rethrow:
                            case OpPrefix1Codes.SizeOf:
                            case OpPrefix1Codes.refanytype:
                            case OpPrefix1Codes.readonly_:
                                break;
                        }
                        var pp1OperandSize = _prefix1literal.GetOperandSize(oneByteOpCodes);
                        currentCodesIndex += pp1OperandSize;
                        i += pp1OperandSize;
                        break;

                    /* 1-BYTE ONLY
                     */
                    case OpCodes.nop:
                    case OpCodes.Break:

                    case OpCodes.ldarg_0:
                    case OpCodes.ldarg_1:
                    case OpCodes.ldarg_2:
                    case OpCodes.ldarg_3:
                    case OpCodes.ldloc_0:
                    case OpCodes.ldloc_1:
                    case OpCodes.ldloc_2:
                    case OpCodes.ldloc_3:
                    case OpCodes.stloc_0:
                    case OpCodes.stloc_1:
                    case OpCodes.stloc_2:
                    case OpCodes.stloc_3:
                        break;
                    default:
                        break;
                }

                // Skips this opcode's operand, then counts the opcode byte itself; the for loop's
                // ++i advances i by the same byte.
                var operandSize = _literal.GetOperandSize(code);
                currentCodesIndex += operandSize;
                i += operandSize;
                currentCodesIndex++;
            }
        }

        /// <summary>
        /// Cuts everything from the first '[' through the last ']', removing the bracketed type
        /// arguments that FullName gives closed generic types.
        /// "System.Collections.Generic.List`1[[System.Int32, ...]].Add" becomes
        /// "System.Collections.Generic.List`1.Add". A name without both brackets is returned
        /// unchanged.
        /// </summary>
        private string RemoveGenericMark(string methodName) {
            var i0 = methodName.IndexOf('[');
            if (i0 == -1) {
                return methodName;
            }
            var i1 = methodName.LastIndexOf(']');
            if (i1 == -1) {
                return methodName;
            }
            return methodName.substring(0, i0) + methodName.substring(i1 + 1);
        }

        internal void DumpMethod(TextWriter tw, byte[] codes, Assembly asm, Type[] genericTypeArguments, Type[] genericMethodArguments) {
            var len = codes.Length;
            var currentCodesIndex = 0;
            var idx = 0;
            for (int i = idx; i < len + idx; ++i) {
                byte item = codes[i];
                OpCodes code = (OpCodes)item;

                // Each instruction line is written without a newline, one level deeper than the
                // current indent, and is finished by IndentOutput(tw) after the operand.
                PushIndent();
                IndentOutput(tw, $"L_{currentCodesIndex:x4}: /* {GetILCodeString(codes, i)} */ ", false);
                OpCodeLiteral literal = new OpCodeLiteral();
                // For two-byte opcodes the mnemonic comes from the prefix table once the second
                // byte has been read.
                if (code != OpCodes.prefix1) {
                    Append(tw, literal[code]);
                }

                switch (code) {
                    /* 1-BYTE + 1-Byte - Param Types
                     */
                    case OpCodes.Switch:
                        var argNums = BitConverter.ToInt32(codes, i + 1);
                        var tableSize = (argNums + 1) * 4;
                        Append(tw, $" {argNums} case(s) {{ ");
                        for (int j = 0; j < argNums; ++j) {
                            var addr = BitConverter.ToInt32(codes, i + 1 + 4 * (j + 1));
                            // Switch targets are relative to the end of the instruction, which is
                            // the opcode byte plus tableSize. A switch at L_0010 with N = 2
                            // (tableSize 12) ends at 0x1D, so a target of 5 prints L_0022.
                            Append(tw, $"L_{currentCodesIndex + addr + tableSize + 1:x4}, ");
                        }
                        Append(tw, "}}");
                        i += tableSize;
                        currentCodesIndex += tableSize;
                        break;

                    /* 1-BYTE + 1-Byte푯PLUS - Param Types
                     */
                    case OpCodes.ldarg_s:
                    case OpCodes.ldarga_s:
                    case OpCodes.starg_s:
                    case OpCodes.ldloc_s:
                    case OpCodes.ldloca_s:
                    case OpCodes.stloc_s:
                    case OpCodes.ldc_i4_s:

                    case OpCodes.br_s:
                    case OpCodes.brfalse_s:
                    case OpCodes.brtrue_s:
                    case OpCodes.beq_s:
                    case OpCodes.bge_s:
                    case OpCodes.bgt_s:
                    case OpCodes.ble_s:
                    case OpCodes.blt_s:
                    case OpCodes.bne_un_s:
                    case OpCodes.bge_un_s:
                    case OpCodes.bgt_un_s:
                    case OpCodes.ble_un_s:
                    case OpCodes.blt_un_s:
                    case OpCodes.leave_s: {
                        var value = codes[i + 1];
                        Append(tw, $" 0x{value:x2}");
                        if (code == OpCodes.br_s || code == OpCodes.brfalse_s || code == OpCodes.brtrue_s || code == OpCodes.beq_s || code == OpCodes.bge_s
                            || code == OpCodes.bgt_s || code == OpCodes.ble_s || code == OpCodes.blt_s || code == OpCodes.bne_un_s
                            || code == OpCodes.bge_un_s || code == OpCodes.bgt_un_s || code == OpCodes.ble_un_s || code == OpCodes.blt_un_s
                            || code == OpCodes.leave_s) {
                            // A short branch target is relative to the end of the 2-byte
                            // instruction. value is read unsigned, and when the byte is negative
                            // as an sbyte a second label computed with the signed value is
                            // appended. At L_0010 with operand 0xFE, the first label is L_0110 and
                            // the NEG JUMP label is L_0010.
                            Append(tw, $" // L_{currentCodesIndex + 2 + value:x4}");
                            sbyte sbytevalue = (sbyte)value;
                            if (sbytevalue < 0) {
                                Append(tw, $" - NEG JUMP - L_{currentCodesIndex + 2 + sbytevalue:x4}");
                            }
                        }
                        break;
                    }

                    /* 1-BYTE + Int32 - Param Types
                     */
                    case OpCodes.ldc_i4:
                    case OpCodes.ldc_r4:

                    case OpCodes.jmp:
                    case OpCodes.call:
                    case OpCodes.calli:

                    case OpCodes.br:
                    case OpCodes.brfalse:
                    case OpCodes.brtrue:
                    case OpCodes.beq:
                    case OpCodes.bge:
                    case OpCodes.bgt:
                    case OpCodes.ble:
                    case OpCodes.blt:
                    case OpCodes.bne_un:
                    case OpCodes.bge_un:
                    case OpCodes.bgt_un:
                    case OpCodes.ble_un:
                    case OpCodes.blt_un:

                    case OpCodes.callvirt:
                    case OpCodes.cpobj:
                    case OpCodes.ldobj:
                    case OpCodes.ldstr:
                    case OpCodes.newobj:

                    case OpCodes.castclass:
                    case OpCodes.isinst:
                    case OpCodes.unbox:

                    case OpCodes.ldfld:
                    case OpCodes.ldflda:
                    case OpCodes.stfld:
                    case OpCodes.ldsfld:
                    case OpCodes.ldsflda:
                    case OpCodes.stsfld:

                    case OpCodes.stobj:
                    case OpCodes.box:
                    case OpCodes.newarr:
                    case OpCodes.ldelema:
                    case OpCodes.ldelem:
                    case OpCodes.stelem:
                    case OpCodes.unbox_any:

                    case OpCodes.refanyval:
                    case OpCodes.mkrefany:

                    case OpCodes.ldtoken:

                    case OpCodes.leave:
                        if (code == OpCodes.ldc_r4) {
                            // ldc_r4 is the only opcode in this group whose operand is printed as
                            // a number rather than in hex.
                            var value = BitConverter.ToSingle(codes, i + 1);
                            Append(tw, $" {value}");
                        } else {
                            var value = BitConverter.ToUInt32(codes, i + 1);
                            switch (code) {
                                case OpCodes.call:
                                case OpCodes.callvirt:
                                    string name = null;
                                    byte[] methodCodes = null;
                                    Assembly manifestAssembly = null;
                                    Type[] genericArguments1 = null, genericArguments2 = null;
                                    string callspec = getFunctionCall((int)value, out name, asm,
                                        genericTypeArguments, genericMethodArguments,
                                        out methodCodes, out manifestAssembly, out genericArguments1, out genericArguments2);
                                    // The resolved call text comes first, then, after " // ", the
                                    // raw token in hex.
                                    Append(tw, $" {callspec} // ");
                                    break;
                                case OpCodes.newobj:
                                    string newobjspec = getFunctionCall((int)value, out name, asm,
                                        genericTypeArguments, genericMethodArguments,
                                        out methodCodes, out manifestAssembly, out genericArguments2, out genericArguments1);
                                    Append(tw, $" {newobjspec} // ");
                                    break;
                            }
                            Append(tw, $" 0x{value:x8}");
                            if (code == OpCodes.br || code == OpCodes.brfalse || code == OpCodes.brtrue || code == OpCodes.beq || code == OpCodes.bge
                            || code == OpCodes.bgt || code == OpCodes.ble || code == OpCodes.blt || code == OpCodes.bne_un
                            || code == OpCodes.bge_un || code == OpCodes.bgt_un || code == OpCodes.ble_un || code == OpCodes.blt_un
                            || code == OpCodes.leave) {
                                // A long branch target is relative to the end of the 5-byte
                                // instruction. Read as uint, a backward offset gives a very large
                                // label, so the signed label is appended. At L_0020 with operand
                                // 0xFFFFFFF6 (-10), the signed label is L_001B.
                                Append(tw, $" // L_{currentCodesIndex + 5 + value:x4}");
                                int signedValue = (int)value;
                                if (signedValue < 0) {
                                    Append(tw, $" - NEG JUMP - L_{currentCodesIndex + 5 + signedValue:x4}");
                                }
                            }
                        }
                        break;

                    /* 1-BYTE + 64-bit - Param Types
                     */
                    case OpCodes.ldc_i8: {
                            var value = BitConverter.ToInt64(codes, i + 1);
                            // x8 is only a minimum width; values that need more hex digits print
                            // all of them.
                            Append(tw, $" 0x{value:x8}");
                            break;
                        }

                    /* 1-BYTE + 64-bit - Param Types
                     */
                    case OpCodes.ldc_r8: {
                            var value = BitConverter.ToDouble(codes, i + 1);
                            Append(tw, $" {value}");
                            break;
                        }

                    /* 1-BYTE + 1Byte - Prefix
                     */
                    case OpCodes.prefix1:
                        ++i;
                        ++currentCodesIndex;
                        byte oneByteCode = codes[i];
                        OpPrefix1Codes oneByteOpCodes = (OpPrefix1Codes)oneByteCode;
                        OpCodePrefix1Literal oneByteLiteral = new OpCodePrefix1Literal();
                        Append(tw, oneByteLiteral[oneByteOpCodes]);
                        switch (oneByteOpCodes) {
                            // unaligned carries a 1-byte alignment operand, the argument and local
                            // forms below carry a 2-byte index, and the function, type and
                            // constraint forms carry a 4-byte token.
                            case OpPrefix1Codes.unaligned: {
                                    var value = codes[i + 1];
                                    Append(tw, $" 0x{value:x2}");
                                    break;
                                }
                            case OpPrefix1Codes.ldarg:
                            case OpPrefix1Codes.ldarga:
                            case OpPrefix1Codes.starg:
                            case OpPrefix1Codes.ldloc:
                            case OpPrefix1Codes.ldloca:
                            case OpPrefix1Codes.stloc: {
                                    var value = BitConverter.ToUInt16(codes, i + 1);
                                    Append(tw, $" 0x{value:x4}");
                                    break;
                                }

                            case OpPrefix1Codes.ldftn:
                            case OpPrefix1Codes.ldvirtftn:
                            case OpPrefix1Codes.initobj:
                            case OpPrefix1Codes.constrained_:
                            case OpPrefix1Codes.SizeOf: {
                                    var value = BitConverter.ToUInt32(codes, i + 1);
                                    Append(tw, $" 0x{value:x8}");
                                    break;
                                }
                            case OpPrefix1Codes.arglist:
                            case OpPrefix1Codes.ceq:
                            case OpPrefix1Codes.cgt:
                            case OpPrefix1Codes.cgt_un:
                            case OpPrefix1Codes.clt:
                            case OpPrefix1Codes.clt_un:
                                break;

                            case OpPrefix1Codes.refanytype:
                            case OpPrefix1Codes.readonly_:
                                break;
                        }
                        // Skips the two-byte opcode's operand; the prefix byte itself was already
                        // consumed above.
                        var pp1OperandSize = oneByteLiteral.GetOperandSize(oneByteOpCodes);
                        currentCodesIndex += pp1OperandSize;
                        i += pp1OperandSize;
                        break;

                    /* 1-BYTE ONLY
                     */
                    case OpCodes.nop:
                    case OpCodes.Break:

                    case OpCodes.ldarg_0:
                    case OpCodes.ldarg_1:
                    case OpCodes.ldarg_2:
                    case OpCodes.ldarg_3:
                    case OpCodes.ldloc_0:
                    case OpCodes.ldloc_1:
                    case OpCodes.ldloc_2:
                    case OpCodes.ldloc_3:
                    case OpCodes.stloc_0:
                    case OpCodes.stloc_1:
                    case OpCodes.stloc_2:
                    case OpCodes.stloc_3:
                        break;
                    default:
                        break;
                }

                IndentOutput(tw);
                PopIndent();

                var operandSize = literal.GetOperandSize(code);
                currentCodesIndex += operandSize;
                i += operandSize;
                currentCodesIndex++;
            }
        }

        /// <summary>
        /// Two-byte CIL opcodes start with 0xFE, so in that case both that byte and the next are
        /// shown; otherwise only the single opcode byte is shown.
        /// </summary>
        private string GetILCodeString(byte[] codes, int byteIndex) {
            var val = codes[byteIndex];
            if (val == 0xfe) {
                return $"{val:x2} {codes[byteIndex + 1]:x2}";
            } else {
                return $"{val:x2}";
            }
        }

        /// <summary>
        /// Ends the current output line; DumpMethod uses this to finish an instruction line that
        /// was started without a newline.
        /// </summary>
        private static void IndentOutput(TextWriter pw) {
            pw.WriteLine();
        }

        private static void IndentOutput(TextWriter pw, string text) {
            pw.WriteLine($"{_currentIndent}{text}");
        }
        private static void IndentOutput(TextWriter pw, string text, bool writeLine) {
            if (writeLine) {
                pw.WriteLine($"{_currentIndent}{text}");
            } else {
                pw.Write($"{_currentIndent}{text}");
            }
        }

        private static void Append(TextWriter pw, string text) {
            pw.Write(text);
        }

        private static void PushIndent() {
            _currentIndent += new string(' ', _indentSize);
        }

        private static void PopIndent() {
            // Clamped at zero so that popping past the outermost level leaves an empty indent.
            int next = System.Math.Max(0, _currentIndent.Length - _indentSize);
            _currentIndent = _currentIndent.substring(0, next);
        }
    }
}
