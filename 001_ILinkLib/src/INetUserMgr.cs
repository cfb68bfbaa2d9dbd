/*
 * Declares the dual COM interface for a user manager. It links to an ILinkMgr and an IMedusaApp
 * through Advise/UnAdvise pairs, and creates, logs on, finds, enumerates and removes users by
 * string ID, returning them as INetUser. Members bind to the vtable in declaration order and to
 * IDispatch by DispId, so neither may change. Failing HRESULTs surface as exceptions.
 */
namespace QuameVik
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("3D826EF2-CED1-11D1-A036-00062914C50F"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    public interface INetUserMgr
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        void AdviseLinkMgr([In, MarshalAs(UnmanagedType.Interface)] ILinkMgr pLinkMgr);
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        void AdviseApp([In, MarshalAs(UnmanagedType.Interface)] IMedusaApp pApp);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IMedusaApp GetApp();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        void RemoveUser([In, MarshalAs(UnmanagedType.BStr)] string sID);
        [DispId(5), MethodImpl(MethodImplOptions.InternalCall)]
        void BeginClass();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        void EndClass();
        [DispId(7), MethodImpl(MethodImplOptions.InternalCall)]
        void NewUser([In, MarshalAs(UnmanagedType.BStr)] string sID, [In, MarshalAs(UnmanagedType.BStr)] string sPassWord);
        /// <summary>
        /// LogonUser ties the logon to a specific TI83Talk link passed alongside the ID and
        /// password strings.
        /// </summary>
        [DispId(8), MethodImpl(MethodImplOptions.InternalCall)]
        void LogonUser([In, MarshalAs(UnmanagedType.BStr)] string sID, [In, MarshalAs(UnmanagedType.BStr)] string sPassWord, [In, MarshalAs(UnmanagedType.Interface)] TI83Talk pLink);
        /// <summary>
        /// FindUser returns an INetUser interface pointer keyed by the same string ID that NewUser,
        /// LogonUser and RemoveUser use.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(9)]
        [return: MarshalAs(UnmanagedType.Interface)]
        INetUser FindUser([In, MarshalAs(UnmanagedType.BStr)] string sID);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        [return: MarshalAs(UnmanagedType.Interface)]
        INetUser GetFirstUser();
        /// <summary>
        /// GetNextUser takes no cursor argument, so iteration state is kept inside the manager
        /// object and is shared by all of its callers.
        /// </summary>
        [DispId(11), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        INetUser GetNextUser();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(12)]
        void UnAdviseLinkMgr();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(13)]
        void UnAdviseApp();
    }
}
