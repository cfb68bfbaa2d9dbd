/*
 * Declares the dual COM interface through which managed code drives a user object. It covers
 * attaching a user manager, two queues that pair an IMedusaCmd with a TI83Talk link, a set of
 * registered links, a connection flag and a string ID. Because the interface is ComImport, calls
 * go through the object's vtable in the order the members are declared here. DispId values serve
 * late-bound IDispatch callers, so reordering members or changing a DispId breaks existing
 * callers. No member sets PreserveSig, so a failing HRESULT is raised as an exception and out
 * values are only delivered on success.
 */
namespace QuameVik
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Guid must match the IID the COM object accepts in QueryInterface; if it does not,
    /// casting the object to INetUser throws InvalidCastException.
    /// </summary>
    [Guid("3D826EF0-CED1-11D1-A036-00062914C50F"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    public interface INetUser
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        void AdviseUserMgr([In, MarshalAs(UnmanagedType.Interface)] INetUserMgr pUserMgr);
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
        void EnQueueCmd([In, MarshalAs(UnmanagedType.Interface)] IMedusaCmd pCmd, [In, MarshalAs(UnmanagedType.Interface)] TI83Talk pLink);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        TI83Talk DeQueueCmd([MarshalAs(UnmanagedType.Interface)] out IMedusaCmd pCmd);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        void GetCmdCount(out int plCount);
        [DispId(6), MethodImpl(MethodImplOptions.InternalCall)]
        void EnQueueMsg([In, MarshalAs(UnmanagedType.Interface)] IMedusaCmd pCmd, [In, MarshalAs(UnmanagedType.Interface)] TI83Talk pLink);
        /// <summary>
        /// Message retrieval takes a category ID lCatID, while the command methods DeQueueCmd and
        /// PeekCmd take none.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        [return: MarshalAs(UnmanagedType.Interface)]
        TI83Talk DeQueueMsg([In] int lCatID, [MarshalAs(UnmanagedType.Interface)] out IMedusaCmd pCmd);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(8)]
        int GetMsgCount();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(9)]
        [return: MarshalAs(UnmanagedType.Interface)]
        TI83Talk PeekMsg([In] int lCatID, [MarshalAs(UnmanagedType.Interface)] out IMedusaCmd pCmd);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        [return: MarshalAs(UnmanagedType.Interface)]
        TI83Talk PeekCmd([MarshalAs(UnmanagedType.Interface)] out IMedusaCmd pCmd);
        [DispId(11), MethodImpl(MethodImplOptions.InternalCall)]
        void RegisterLink([In, MarshalAs(UnmanagedType.Interface)] TI83Talk pLink);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(12)]
        void UnRegisterLink([In, MarshalAs(UnmanagedType.Interface)] TI83Talk pLink);
        [DispId(13), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        TI83Talk GetFirstLink();
        /// <summary>
        /// GetNextLink takes no position argument, so any enumeration position lives in the object
        /// behind the interface and is shared by everyone holding that object.
        /// </summary>
        [DispId(14), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        TI83Talk GetNextLink();
        [DispId(15), MethodImpl(MethodImplOptions.InternalCall)]
        void GetLinkCount(out int lCount);
        /// <summary>
        /// pbConnected is marshalled as a plain int with no bool conversion, so callers must
        /// interpret the number themselves.
        /// </summary>
        [DispId(0x10), MethodImpl(MethodImplOptions.InternalCall)]
        void IsConnected(out int pbConnected);
        /// <summary>
        /// The interop layer turns the returned BSTR into a managed string; SetId passes its
        /// argument out as a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x11)]
        void GetID([MarshalAs(UnmanagedType.BStr)] out string psID);
        [DispId(0x12), MethodImpl(MethodImplOptions.InternalCall)]
        void SetId([In, MarshalAs(UnmanagedType.BStr)] string sID);
        [DispId(0x13), MethodImpl(MethodImplOptions.InternalCall)]
        void UnAdviseUserMgr();
    }
}
