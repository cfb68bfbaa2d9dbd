/*
 * Declares the dual COM interface of a logger. It holds a target file name and a numeric log
 * level, each with a setter and getter, and accepts log entries. Calls bind to the vtable in
 * declaration order and to IDispatch by DispId.
 */
namespace QuameVik
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable), Guid("97BA2C8E-98BC-11D2-B240-00104B2B42CA")]
    [ComImport]
    public interface ITILog
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
        void SetFile([In, MarshalAs(UnmanagedType.BStr)] string sFileName);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetFile();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        void SetLogLevel([In] int lLogLevel);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
        int GetLogLevel();
        /// <summary>
        /// The timestamp arrives as a caller-built string next to component, class and method
        /// names, so its format is whatever the caller produces; every text argument is sent as a
        /// BSTR.
        /// </summary>
        [DispId(5), MethodImpl(MethodImplOptions.InternalCall)]
        void Log([In] int lLogLevel, [In, MarshalAs(UnmanagedType.BStr)] string sTimeStamp, [In, MarshalAs(UnmanagedType.BStr)] string sComponentName, [In, MarshalAs(UnmanagedType.BStr)] string sClassName, [In, MarshalAs(UnmanagedType.BStr)] string sMethodName, [In, MarshalAs(UnmanagedType.BStr)] string sText);
    }
}
