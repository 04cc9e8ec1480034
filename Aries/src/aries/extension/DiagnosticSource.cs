using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics.Tracing;

#region Enums
namespace aries.extension
{
    [Flags]
    internal enum DuplicateHandleOptions
    {
        DUPLICATE_CLOSE_SOURCE = 0x00000001, // Close the source handle. This occurs regardless of any error status returned.
        DUPLICATE_SAME_ACCESS = 0x00000002, //Ignores the dwDesiredAccess parameter. The duplicate handle has the same access as the source handle.
    }

    /// <summary>
    /// Values mirror the native relationship codes and are passed as uint, so they must not be
    /// renumbered.
    /// </summary>
    internal enum LOGICAL_PROCESSOR_RELATIONSHIP : uint
    {
        ProcessorCore = 0,
        NumaNode = 1,
        RelationCache = 2,
        RelationProcessorPackage = 3,
    }

    /// <summary>
    /// Keywords are bit masks combined with OR when enabling runtime events. The values must match
    /// the runtime's own keywords.
    /// </summary>
    public enum DotnetRuntimeKeyword
    {
        //https://github.com/Microsoft/dotnet/blob/master/src/classlib/Common/src/System/Diagnostics/Tracing/EventSource.cs#L301
        //https://github.com/Microsoft/dotnet/blob/master/src/classlib/Common/src/System/Diagnostics/Tracing/XplatEventLogger.cs#L17-L28

        //Cross platform EventSource keywords specific to .Net Core runtime events
        GCKEYWORD = 0x00000001,              // Only supported on .Net Core versions 2.2 and higher
        EXCEPTIONKEYWORD = 0x00008000,       // Only supported on .Net Core versions 3.0 and higher
    }

    /// <summary>
    /// Event IDs must equal the runtime's. Members that share an ID, such as GCHeapStats_V1 and
    /// _V2, cannot be told apart by this enum, so the payload layout has to be chosen from the
    /// event's version.
    /// </summary>
    public enum GCEvent
    {
        GCStart_V1 = 1,
        GCEnd_V1 = 2,
        GCHeapStats_V1 = 4,
        GCHeapStats_V2 = 4,
        GCCreateSegment_V1 = 5,
        GCFreeSegment_V1 = 6,
        GCRestartEEBegin_V1 = 7,
        GCRestartEEEnd_V1 = 3,
        GCSuspendEE_V1 = 9,
        GCSuspendEEEnd_V1 = 8,
        GCAllocationTick_V2 = 10, // .NET Framework 4.5+
        GCAllocationTick_V3 = 10, // .NET Core App 2.2+, also has extra fields not reparsed above
        GCFinalizersBegin_V1 = 14,
        GCFinalizersEnd_V1 = 13,
        GCCreateConcurrentThread_V1 = 11,
        GCTerminateConcurrentThread_V1 = 12,
        GCTriggered = 35
    }

    /// <summary>
    /// Payload fields are looked up by name, so these strings must match the runtime's field names
    /// exactly.
    /// </summary>
    public static class GCHeapStatsEventNames
    {
        // ManagedLoggingSemantics layout fields (.NET Core App 2.2+)
        public const string GenerationSize0 = "GenerationSize0";
        public const string GenerationSize1 = "GenerationSize1";
        public const string GenerationSize2 = "GenerationSize2";
        public const string GenerationSize3 = "GenerationSize3";
    }

    /// <summary>
    /// Values are runtime event IDs compared against received events. Changing one silently stops
    /// it from matching.
    /// </summary>
    public enum ExceptionEvent
    {
        //https://github.com/dotnet/coreclr/blob/master/src/vm/eventtrace.h                             
        ExceptionThrown_V1 = 80, // Only supported on .Net Core 2.2 and higher
        /// <summary>
        /// This event will be emitted when the process starts to handle an exception.
        /// This event and <see cref="ExceptionCatchStop"/> event will emitted as a pair.
        /// </summary>
        ExceptionCatchStart = 250,
        /// <summary>
        /// This event will be emitted when the process finishes handling an exception.
        /// This event and <see cref="ExceptionCatchStart"/> event will emitted as a pair.
        /// </summary>
        ExceptionCatchStop = 251,
        /// <summary>
        /// This event will be emitted when the process executes a finally handler.
        /// This event and <see cref="ExceptionFinallyStop"/> event will emitted as a pair.
        /// </summary>
        ExceptionFinallyStart = 252,
        /// <summary>
        /// This event will be emitted when the process executed a finally handler.
        /// This event and <see cref="ExceptionFinallyStart"/> event will emitted as a pair.
        /// </summary>
        ExceptionFinallyStop = 253,
        /// <summary>
        /// This event will be emitted when the process executes a filter.
        /// This event and <see cref="ExceptionFilterStop"/> event will emitted as a pair.
        /// </summary>
        ExceptionFilterStart = 254,
        /// <summary>
        /// This event will be emitted when the process finishes executing a filter.
        /// This event and <see cref="ExceptionFilterStart"/> event will emitted as a pair.
        /// </summary>
        ExceptionFilterStop = 255,

        /// <summary>
        /// This event will be emitted when the process finishes unwinding.
        /// </summary>
        ExceptionThrownStop = 256
    }
    #endregion
}
#region STRUCT
namespace aries.extension
{
    /// <summary>
    /// Field order and sizes mirror the native structure for marshalling. Do not reorder or retype
    /// them.
    /// </summary>
    internal struct CACHE_DESCRIPTOR
    {
        public byte Level;
        public byte Associativity;
        public ushort LineSize;
        public uint Size;
        public PROCESSOR_CACHE_TYPE Type;
    }

    /// <summary>
    /// Four 32-bit access masks, kept in native order for marshalling.
    /// </summary>
    public struct GENERIC_MAPPING
    {
        public uint GenericRead;
        public uint GenericWrite;
        public uint GenericExecute;
        public uint GenericAll;
    }

    /// <summary>
    /// One 64-bit count in 100-nanosecond units, split in two halves: value = (high &lt;&lt; 32) |
    /// low. For example, high 1 and low 0 give 4294967296.
    /// </summary>
    public struct FILETIME
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    };

    /// <summary>
    /// COM binds these methods by vtable position, so their order and count must not change.
    /// </summary>
    [ComImport, Guid("31BCFCE2-DAFB-11D2-9F81-00C04F79A0A3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMetaDataDispenserEx
    {
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        uint DefineScope(ref Guid rclsid, uint dwCreateFlags, ref Guid riid, out object ppIUnk);

        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        uint OpenScope(string szScope, uint dwOpenFlags, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppIUnk);

        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        uint OpenScopeOnMemory(IntPtr pData, uint cbData, uint dwOpenFlags, ref Guid riid, out object ppIUnk);

        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        uint SetOption(ref Guid optionid, object value);

        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        uint GetOption(ref Guid optionid, out object pvalue);

        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        uint OpenScopeOnITypeInfo(System.Runtime.InteropServices.ComTypes.ITypeInfo pITI, uint dwOpenFlags, [In] ref Guid riid, [Out, MarshalAs(UnmanagedType.Interface)] out object ppIUnk);

        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        uint GetCORSystemDirectory([Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U2, SizeParamIndex = 0)] char[] szBuffer, uint cchBuffer, out uint pchBuffer);

        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        uint FindAssembly(string szAppBase, string szPrivateBin, string szGlobalBin, string szAssemblyName, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U2, SizeParamIndex = 3), In] char[] szName, uint cchName, out uint pcName);

        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        uint FindAssemblyModule(string szAppBase, string szPrivateBin, string szGlobalBin, string szAssemblyName, string szModuleName, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U2, SizeParamIndex = 5), In] char[] szName, uint cchName, out uint pcName);
    }
}
#endregion
