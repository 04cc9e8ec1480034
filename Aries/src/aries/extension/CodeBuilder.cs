/*
 * Renders a C#-like outline of a type from reflection metadata. The constructor sorts the type's
 * own declared members into constructor, field, method and property lists. Build writes them in a
 * fixed order: fields, constructors, methods, properties, then nested types, indented four spaces
 * per level. Nested types are rendered by a new CodeBuilder whose output is appended inline with
 * isInnerType set, so only the outermost call writes the usings and namespace braces. When bodies
 * are requested, each member's IL is passed to CILProcessor, which writes into the same
 * StringBuilder, followed by a listing of typed catch clauses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace aries.@extension;

class CodeBuilder
{
    #region Constructor/Destructor
    public CodeBuilder(Type type)
    {
        _type = type;
        // DeclaredOnly leaves out inherited members. Nested types are not collected here;
        // OutputInnerType reads them separately.
        var members = _type.GetMembers(BindingFlags.DeclaredOnly |
            BindingFlags.Instance |
            BindingFlags.Static |
            BindingFlags.Public |
            BindingFlags.NonPublic);
        foreach (MemberInfo mi in members)
        {
            switch (mi.MemberType)
            {
                case MemberTypes.Constructor:
                    _ctors.Add(mi as ConstructorInfo);
                    break;
                case MemberTypes.Field:
                    _fields.Add(mi as FieldInfo);
                    break;
                case MemberTypes.Method:
                    bool skip = false;
                    var m = mi as MethodInfo;
                    // Drops special-name methods containing an underscore, such as get_Name or
                    // set_Name, since OutputProperties writes accessors inside their property.
                    if (m.IsSpecialName && m.Name.IndexOf("_") != -1)
                    {
                        skip = true;
                    }

                    if (skip) { break; }

                    _methods.Add(m);
                    break;
                case MemberTypes.Property:
                    _properties.Add(mi as PropertyInfo);
                    break;
            }
        }
    }
    #endregion

    #region Public Method
    public string Build(bool body, int tabCount, bool isInnerType)
    {
        StringBuilder sb = new StringBuilder();

        #region Source Codes
        // Assembly.Location is empty for assemblies loaded from memory, which leaves a bare "// "
        // line.
        sb.Append("// " + _type.Assembly.Location).AppendLine();

        var hasNamespace = !string.IsNullOrEmpty(_type.Namespace);

        if (!isInnerType)
        {
            // These "using" lines list referenced assembly names, not namespaces.
            var refAssemblies = _type.Assembly.GetReferencedAssemblies();
            foreach (var refAssembly in refAssemblies)
            {
                sb.Append("using ").Append(refAssembly.Name).AppendLine(";");
            }
            // The header line has already made sb non-empty, so a blank line always follows the
            // usings.
            if (sb.Length > 0)
            {
                sb.AppendLine();
            }
            if (hasNamespace)
            {
                sb.AppendLine("namespace " + _type.Namespace);
                sb.AppendLine("{");
                // The namespace brace adds one indent level for everything inside it.
                tabCount++;
            }
        }
        OutputClassName(sb, _type, tabCount);
        OutputText(sb, tabCount, "{" + Environment.NewLine);
        tabCount++;

        OutputFields(sb, tabCount);
        OutputCtors(sb, _type, _type.GetGenericArguments(), tabCount, body);
        OutputMethods(sb, _type, tabCount, body);
        OutputProperties(sb, _type, tabCount, body);
        // Nested types start at member depth, and each one gets its own full Build pass.
        OutputInnerType(sb, _type, tabCount, body);

        tabCount--;
        OutputText(sb, tabCount, "}" + Environment.NewLine);

        if (!isInnerType)
        {
            if (hasNamespace)
            {
                sb.Append("}" + Environment.NewLine);
            }
        }
        #endregion

        return sb.ToString();
    }
    #endregion

    #region Process methods
    /// <summary>
    /// The access checks test mutually exclusive flags, so at most one modifier is written; a
    /// private protected constructor gets none. The constructor is printed under the type's Name,
    /// which for generic types includes the arity suffix, such as List`1.
    /// </summary>
    private void OutputCtors(StringBuilder sb, Type type, Type[] genericTypeArguments, int tabCount, bool includeBody)
    {
        bool printed = false;
        foreach (ConstructorInfo mi in _ctors)
        {
            printed = true;
            OutputText(sb, tabCount, "");
            if (mi.IsFamily)
            {
                sb.Append("protected ");
            }
            else if (mi.IsAssembly)
            {
                sb.Append("internal ");
            }
            else if (mi.IsPublic)
            {
                sb.Append("public ");
            }
            else if (mi.IsFamilyOrAssembly)
            {
                sb.Append("protected internal ");
            }
            else if (mi.IsPrivate)
            {
                sb.Append("private ");
            }
            sb.Append(type.Name);
            sb.Append("(");
            OutputMethodParameter(sb, mi.GetParameters());
            sb.Append(")");

            if (includeBody)
            {
                // Null stands in for method generic arguments because constructors cannot declare
                // their own type parameters.
                OutputMethodBody(sb, tabCount, mi.GetMethodBody(), type.Assembly, genericTypeArguments, null);
            }
            else
            {
                sb.Append(";");
            }
            sb.Append(Environment.NewLine);
        }

        // A blank line separates the group only when it held at least one member.
        if (printed)
        {
            sb.Append(Environment.NewLine);
        }
    }

    private void OutputInnerType(StringBuilder codeText, Type type, int tabCount, bool includeBody)
    {

        var nestedTypes = type.GetNestedTypes(BindingFlags.DeclaredOnly | BindingFlags.Instance |
            BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        foreach (var innerType in nestedTypes)
        {
            var builder = new CodeBuilder(innerType);
            var innerSource = builder.Build(includeBody, tabCount, true);
            codeText.Append(innerSource);
            codeText.Append(Environment.NewLine);
        }
    }
    private void OutputProperties(StringBuilder sb, Type type, int tabCount, bool includeBody)
    {
        bool printed = false;
        foreach (PropertyInfo mi in _properties)
        {
            printed = true;
            OutputText(sb, tabCount, "");
            // Also writes the property's access modifier into sb as a side effect, so it must run
            // before the other modifiers are appended.
            var representMethod = RepresentativeAccessor(sb, mi);
            if (representMethod.IsStatic)
            {
                sb.Append("static ");
            }

            // NewSlot marks a method that starts a new virtual slot and is printed as virtual;
            // virtual without NewSlot means it overrides a base slot.
            if ((representMethod.Attributes & MethodAttributes.NewSlot) == MethodAttributes.NewSlot)
            {
                sb.Append("virtual ");
            }
            else if (representMethod.IsVirtual)
            {
                sb.Append("override ");
            }
            sb.Append(mi.PropertyType.Name + " ");
            sb.Append(mi.Name);

            // Without bodies the property fits on one line. A public Int32 Count with a private
            // setter renders as "public Int32 Count { get; private set; }", because only the
            // setter differs from the public getter that represents the property.
            if (includeBody)
            {
                sb.AppendLine();
                OutputText(sb, tabCount, "");
            }
            else
            {
                sb.Append(" ");
            }
            sb.Append("{ ");
            if (mi.CanRead)
            {
                if (includeBody)
                {
                    sb.AppendLine();
                    OutputText(sb, tabCount + 1, "");
                }
                // Passing true includes non-public accessors, so private getters and setters are
                // still written.
                MethodInfo getter = mi.GetGetMethod(true);
                OutputPropertyMethod(sb, type, "get", tabCount, representMethod, getter, includeBody);
            }

            if (mi.CanWrite)
            {
                if (includeBody)
                {
                    sb.AppendLine();
                    OutputText(sb, tabCount + 1, "");
                }
                MethodInfo setter = mi.GetSetMethod(true);
                OutputPropertyMethod(sb, type, "set", tabCount, representMethod, setter, includeBody);
            }

            if (includeBody)
            {
                sb.AppendLine();
                OutputText(sb, tabCount, "");
            }
            sb.Append("}");
            sb.AppendLine();
            if (includeBody)
            {
                sb.AppendLine();
            }
        }

        if (printed)
        {
            sb.Append(Environment.NewLine);
        }
    }
    /// <summary>
    /// Picks the accessor whose access the property shows. With one accessor, or two with the same
    /// access, the first is used. Otherwise the wider one wins, in the order public, protected
    /// internal, internal, protected. When none of these apply, the first non-private one is used.
    /// </summary>
    private MethodInfo RepresentativeAccessor(StringBuilder sb, PropertyInfo mi)
    {
        // In each branch below, OutputPropertyMethod is called with a null representative, which
        // writes only the chosen accessor's modifier and returns.
        MethodInfo[] methodInfos = mi.GetAccessors(true);
        if (methodInfos.Length == 1)
        {
            OutputPropertyMethod(sb, null, string.Empty, 0, null, methodInfos[0], false);
            return methodInfos[0];
        }

        if (IsSamePropertyAccessModifier(methodInfos))
        {
            OutputPropertyMethod(sb, null, string.Empty, 0, null, methodInfos[0], false);
            return methodInfos[0];
        }

        if (methodInfos[0].IsPublic)
        {
            OutputPropertyMethod(sb, null, string.Empty, 0, null, methodInfos[0], false);
            return methodInfos[0];
        }
        else if (methodInfos[1].IsPublic)
        {
            OutputPropertyMethod(sb, null, string.Empty, 0, null, methodInfos[1], false);
            return methodInfos[1];
        }

        if (methodInfos[0].IsFamilyOrAssembly)
        {
            OutputPropertyMethod(sb, null, string.Empty, 0, null, methodInfos[0], false);
            return methodInfos[0];
        }
        else if (methodInfos[1].IsFamilyOrAssembly)
        {
            OutputPropertyMethod(sb, null, string.Empty, 0, null, methodInfos[1], false);
            return methodInfos[1];
        }

        if (methodInfos[0].IsAssembly)
        {
            OutputPropertyMethod(sb, null, string.Empty, 0, null, methodInfos[0], false);
            return methodInfos[0];
        }
        else if (methodInfos[1].IsAssembly)
        {
            OutputPropertyMethod(sb, null, string.Empty, 0, null, methodInfos[1], false);
            return methodInfos[1];
        }

        if (methodInfos[0].IsFamily)
        {
            OutputPropertyMethod(sb, null, string.Empty, 0, null, methodInfos[0], false);
            return methodInfos[0];
        }
        else if (methodInfos[1].IsFamily)
        {
            OutputPropertyMethod(sb, null, string.Empty, 0, null, methodInfos[1], false);
            return methodInfos[1];
        }

        // Reached only when neither accessor is public, protected internal, internal or protected.
        // For a private getter with a private protected setter, the setter is chosen and no
        // modifier is written.
        var fallback = methodInfos[0].IsPrivate ? methodInfos[1] : methodInfos[0];
        OutputPropertyMethod(sb, null, string.Empty, 0, null, fallback, false);
        return fallback;
    }

    /// <summary>
    /// True only when both accessors share one of these five levels; two private protected
    /// accessors return false. The array must hold at least two entries.
    /// </summary>
    private bool IsSamePropertyAccessModifier(MethodInfo[] mis)
    {
        if (mis[0].IsPublic == mis[1].IsPublic && mis[0].IsPublic) { return true; }
        if (mis[0].IsFamily == mis[1].IsFamily && mis[0].IsFamily) { return true; }
        if (mis[0].IsAssembly == mis[1].IsAssembly && mis[0].IsAssembly) { return true; }
        if (mis[0].IsFamilyOrAssembly == mis[1].IsFamilyOrAssembly && mis[0].IsFamilyOrAssembly) { return true; }
        if (mis[0].IsPrivate == mis[1].IsPrivate && mis[0].IsPrivate) { return true; }

        return false;
    }
    /// <summary>
    /// Works in two modes. With a null representMethod, it writes only the access modifier of mi
    /// and stops. Otherwise it writes the modifier only where it differs from the representative's,
    /// then the accessor keyword and either a body or "; ".
    /// </summary>
    private void OutputPropertyMethod(StringBuilder sb, Type type, string accessor, int tabCount,
        MethodInfo representMethod, MethodInfo mi, bool includeBody)
    {
        if (representMethod == null ||
            !IsSamePropertyAccessModifier(new[] { representMethod, mi }))
        {
            if (mi.IsFamily)
            {
                sb.Append("protected ");
            }
            else if (mi.IsAssembly)
            {
                sb.Append("internal ");
            }
            else if (mi.IsPublic)
            {
                sb.Append("public ");
            }
            else if (mi.IsFamilyOrAssembly)
            {
                sb.Append("protected internal ");
            }
            else if (mi.IsPrivate)
            {
                sb.Append("private ");
            }

            if (representMethod == null)
            {
                return;
            }
        }

        if (!string.IsNullOrEmpty(accessor))
        {
            sb.Append(accessor);
        }

        if (includeBody)
        {
            // type is non-null in this mode because only OutputProperties passes one. No generic
            // arguments are supplied for accessor bodies.
            OutputMethodBody(sb, tabCount + 1, mi.GetMethodBody(), type.Assembly, null, null);
        }
        else
        {
            sb.Append("; ");
        }
    }

    private void OutputMethods(StringBuilder sb, Type type, int tabCount, bool includeBody)
    {
        bool printed = false;
        bool isInterface = type.IsInterface;

        foreach (MethodInfo mi in _methods)
        {
            printed = true;
            OutputText(sb, tabCount, "");
            // Interface members get no access modifier.
            if (!isInterface)
            {
                if (mi.IsFamily)
                {
                    sb.Append("protected ");
                }
                else if (mi.IsAssembly)
                {
                    sb.Append("internal ");
                }
                else if (mi.IsPublic)
                {
                    sb.Append("public ");
                }
                else if (mi.IsFamilyOrAssembly)
                {
                    sb.Append("protected internal ");
                }
                else if (mi.IsPrivate)
                {
                    sb.Append("private ");
                }
            }

            if (mi.IsStatic)
            {
                sb.Append("static ");
            }
            if ((mi.Attributes & MethodAttributes.NewSlot) == MethodAttributes.NewSlot)
            {
                sb.Append("virtual ");
            }
            else if (mi.IsVirtual)
            {
                sb.Append("override ");
            }
            sb.Append(mi.ReturnType.Name + " ");
            sb.Append(mi.Name);
            sb.Append("(");
            OutputMethodParameter(sb, mi.GetParameters());
            sb.Append(")");

            MethodBody body = mi.GetMethodBody();
            // Members without an IL body, such as abstract, extern or interface methods, end with
            // ";" even when bodies are requested.
            if (includeBody && body != null)
            {
                // Both the type's and the method's generic arguments are passed so CILProcessor
                // can resolve generic signatures inside the IL.
                OutputMethodBody(sb, tabCount, body, type.Assembly, type.GetGenericArguments(), mi.GetGenericArguments());
                sb.Append(Environment.NewLine);
            }
            else
            {
                sb.Append(";");
            }
            sb.Append(Environment.NewLine);
        }

        if (printed)
        {
            sb.Append(Environment.NewLine);
        }
    }

    private void OutputMethodBody(StringBuilder sb, int tabCount, MethodBody body, Assembly asm,
        Type[] genericTypeArguments, Type[] genericMethodArguments)
    {
        // On a null body or IL, nothing is written and the caller's signature is left without a
        // terminator.
        if (body == null)
        {
            return;
        }
        var code = body.GetILAsByteArray();
        if (code == null)
        {
            return;
        }

        var cilProcessor = new CILProcessor(0)
        {
            ExcludeBcl = true,
            IncludeCode = false,
            ExcludePropertyCall = true
        };

        sb.AppendLine();
        OutputText(sb, tabCount, "");
        sb.Append("{");
        sb.AppendLine();
        // The StringWriter writes into the same sb, so DumpMethod's output lands between the
        // braces.
        var writer = new StringWriter(sb);
        cilProcessor.DumpMethod(writer, code, asm,
            genericTypeArguments, genericMethodArguments);
        foreach (ExceptionHandlingClause eh in body.ExceptionHandlingClauses)
        {
            OutputText(sb, tabCount + 1, "");
            // Only typed catch clauses are listed; finally, fault and filter clauses are skipped.
            // A try at offset 0x10 with length 0x20 prints as "L_0010 to L_0030".
            if (eh.Flags == ExceptionHandlingClauseOptions.Clause)
            {
                sb.Append(string.Format(".try L_{0:x4} to L_{1:x4} catch {2} handler L_{3:x4} to L_{4:x4}",
                    eh.TryOffset,
                    eh.TryOffset + eh.TryLength,
                    eh.CatchType,
                    eh.HandlerOffset,
                    eh.HandlerOffset + eh.HandlerLength));
                sb.AppendLine();
            }
        }
        OutputText(sb, tabCount, "");
        sb.Append("}");
    }

    private void OutputMethodParameter(StringBuilder sb, ParameterInfo[] paramInfos)
    {
        var temp = new StringBuilder();
        foreach (ParameterInfo pi in paramInfos)
        {
            // By-ref types carry a trailing '&' in their Name, such as Int32&. Out is checked
            // first because out parameters are by-ref too, and the '&' is removed before printing.
            var byRef = pi.ParameterType.Name.IndexOf("&") != -1;
            if (pi.IsOut)
            {
                temp.Append("out ");
            }
            else if (byRef)
            {
                temp.Append("ref ");
            }
            temp.AppendFormat("{0} {1}, ", pi.ParameterType.Name.Replace("&", string.Empty), pi.Name);
        }
        // Removes the trailing ", " after the last parameter; an empty parameter list yields an
        // empty string.
        sb.Append(temp.ToString().TrimEnd(new[] { ',', ' ' }));
    }

    private void OutputFields(StringBuilder sb, int tabCount)
    {
        bool printed = false;

        foreach (FieldInfo fi in _fields)
        {
            printed = true;
            OutputText(sb, tabCount, "");
            if (fi.IsFamily)
            {
                sb.Append("protected ");
            }
            else if (fi.IsAssembly)
            {
                sb.Append("internal ");
            }
            else if (fi.IsPublic)
            {
                sb.Append("public ");
            }
            else if (fi.IsFamilyOrAssembly)
            {
                sb.Append("protected internal ");
            }
            else if (fi.IsPrivate)
            {
                sb.Append("private ");
            }

            // Literal fields are checked before static because const fields are also static in
            // metadata, and only "const" should appear.
            bool isConst = fi.IsLiteral;
            if (isConst)
            {
                sb.Append("const ");
            }
            else if (fi.IsStatic)
            {
                sb.Append("static ");
            }
            sb.Append(fi.FieldType.Name + " ");
            sb.Append(fi.Name);
            if (isConst)
            {
                // Reference-type constants, in practice strings, are quoted: a const string A
                // holding "x" renders as public const String A = "x";. Value types are printed
                // through their ToString.
                var withDoubleQuotes = !fi.FieldType.IsValueType;
                sb.Append(" = ");
                if (withDoubleQuotes)
                {
                    sb.Append("\"");
                }
                sb.Append(fi.GetRawConstantValue());
                if (withDoubleQuotes)
                {
                    sb.Append("\"");
                }
            }
            sb.Append(";");
            sb.Append(Environment.NewLine);
        }

        if (printed)
        {
            sb.Append(Environment.NewLine);
        }
    }

    private void OutputClassName(StringBuilder sb, Type type, int tabCount)
    {
        OutputText(sb, tabCount, "");
        var isInterface = type.IsInterface;
        var isStruct = type.IsValueType;
        // Only public and nested public types get a modifier; all other access levels print none.
        if (type.IsPublic || type.IsNestedPublic)
        {
            sb.Append("public ");
        }
        // Static classes are both abstract and sealed in metadata, so they print as "abstract
        // sealed class". Interfaces skip abstract, and structs skip sealed.
        if (!isInterface && type.IsAbstract)
        {
            sb.Append("abstract ");
        }
        if (!isStruct && type.IsSealed)
        {
            sb.Append("sealed ");
        }
        if (type.IsClass)
        {
            sb.Append("class ");
        }
        else if (type.IsInterface)
        {
            sb.Append("interface ");
        }
        else if (type.IsValueType)
        {
            sb.Append("struct ");
        }

        sb.Append(type.Name + " ");
        // Only the base type is written, never interfaces. Structs show ": ValueType", while
        // interfaces have no base type and show nothing.
        if (type.BaseType != null)
        {
            sb.Append(": " + type.BaseType.Name);
        }
        sb.Append(Environment.NewLine);
    }

    private void OutputText(StringBuilder sb, int tabCount, string text)
    {
        // Four spaces per level, so tabCount 2 gives eight spaces.
        var totalSpaces = tabCount * 4;
        for (var index = 0; index < totalSpaces; index++)
        {
            sb.Append(" ");
        }

        sb.Append(text);
    }
    #endregion

    #region Private fields
    private readonly Type _type;
    /// <summary>
    /// Filled once by the constructor and only read afterwards, so Build can be called more than
    /// once on the same instance.
    /// </summary>
    private readonly List<MethodInfo> _methods = new();
    private readonly List<ConstructorInfo> _ctors = new();
    private readonly List<PropertyInfo> _properties = new();
    private readonly List<FieldInfo> _fields = new();
    #endregion
}
