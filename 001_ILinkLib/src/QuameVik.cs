/*
 * Declares two dual COM interfaces: a sequential byte stream bound to a named port, and a manager
 * that creates such streams, counts ports and reports an ID. NewPort hands out ISeqStream pointers
 * on which Read, Write, AdvisePort and Close are then called. Declaration order and DispIds fix
 * the binding.
 */
namespace QuameVik
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("3DD2EB84-4F86-11D1-A036-0004AC24DBFA"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    public interface ISeqStream
    {
        /// <summary>
        /// cb is the number of bytes requested, and pcbRead returns how many were actually
        /// transferred.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        void Read(out byte pv, [In] int cb, out int pcbRead);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        void Write(out byte pv, [In] int cb, out int pcbWritten);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        void AdvisePort([In, MarshalAs(UnmanagedType.BStr)] string bstrPort);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        void Close();
    }

    [Guid("813A5240-6B25-11D1-A036-0004AC24DBFA"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    public interface IStreamMgr
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISeqStream NewPort();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        int PortCount();
        /// <summary>
        /// Because the BSTR is passed by ref, the current string goes in and the marshaller
        /// replaces it with the string the object returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        void GetID([MarshalAs(UnmanagedType.BStr)] ref string bstrID);
    }
}
