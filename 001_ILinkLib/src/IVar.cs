/*
 * Declares the dual COM interface of a variable object. The variable carries a device string, a
 * ti_data_types type, a name, a VARIANT value, row and column dimensions, a size, a file, raw
 * data, lock state, memory and program type bytes, and a tag. It can be built in one call through
 * the Create family or set up field by field through the setters. The Create variants differ in
 * how the type and data are supplied: as an enum or a string, and as a byte pointer or a VARIANT.
 * Member order fixes the vtable slots and DispIds fix the late-bound IDs, so neither may be
 * rearranged.
 */
namespace QuameVik
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("384EBDD0-5F99-11D1-B01F-00062914C50F"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    public interface IVar
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDevice();
        /// <summary>
        /// This declaration hides object.GetType, so on an IVar-typed reference GetType() calls
        /// this COM method and returns ti_data_types; cast to object first to get the runtime Type.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        ti_data_types GetType();
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
        void SetType([In] ti_data_types nType);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetName();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        void SetName([In, MarshalAs(UnmanagedType.BStr)] string sVarName);
        /// <summary>
        /// UnmanagedType.Struct marshals the object as a VARIANT, so the managed value is whatever
        /// the interop layer converts that VARIANT into.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetValue();
        [DispId(7), MethodImpl(MethodImplOptions.InternalCall)]
        void SetValue([In, MarshalAs(UnmanagedType.Struct)] object Info);
        /// <summary>
        /// Both dimensions come back in one call through two out ints, mirroring SetDim, which
        /// takes lRow and lCol in the same order.
        /// </summary>
        [DispId(8), MethodImpl(MethodImplOptions.InternalCall)]
        void GetDim(out int plRow, out int plCol);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(9)]
        void SetDim([In] int lRow, [In] int lCol);
        /// <summary>
        /// Create supplies in one call the device, type, name, VARIANT info, dimensions and size
        /// that the individual setters would otherwise provide.
        /// </summary>
        [DispId(10), MethodImpl(MethodImplOptions.InternalCall)]
        void Create([In, MarshalAs(UnmanagedType.BStr)] string sDevice, [In] ti_data_types nType, [In, MarshalAs(UnmanagedType.BStr)] string sVarName, [In, MarshalAs(UnmanagedType.Struct)] object Info, [In] int lRow, [In] int lCol, [In] int lSize);
        [DispId(11), MethodImpl(MethodImplOptions.InternalCall)]
        int IsArray();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(12)]
        int IsNumeric();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(13)]
        int IsEmpty();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(14)]
        int IsComplex();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(15)]
        int GetSize();
        [DispId(0x10), MethodImpl(MethodImplOptions.InternalCall)]
        void SetSize([In] int lSize);
        [DispId(0x11), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetFile();
        [DispId(0x12), MethodImpl(MethodImplOptions.InternalCall)]
        void SetFile([In, MarshalAs(UnmanagedType.BStr)] string sFile);
        [DispId(0x13), MethodImpl(MethodImplOptions.InternalCall)]
        int GetHandle();
        /// <summary>
        /// OLE Automation defines VARTYPE as a 16-bit unsigned value, which is why this method
        /// returns ushort.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(20)]
        ushort GetVARTYPE();
        [DispId(0x15), MethodImpl(MethodImplOptions.InternalCall)]
        void Copy([In, MarshalAs(UnmanagedType.Interface)] IVar pVar);
        /// <summary>
        /// ref byte marshals as a pointer to that byte, so a caller passes the first element of its
        /// buffer, and lDataLength states how many bytes follow it.
        /// </summary>
        [DispId(0x16), MethodImpl(MethodImplOptions.InternalCall)]
        void CreateWithData([In, MarshalAs(UnmanagedType.BStr)] string sDevice, [In] ti_data_types nType, [In, MarshalAs(UnmanagedType.BStr)] string sVarName, [In, MarshalAs(UnmanagedType.Struct)] object Info, [In] int lRow, [In] int lCol, [In] int lSize, [In] ref byte pucRawData, [In] int lDataLength);
        [DispId(0x17), MethodImpl(MethodImplOptions.InternalCall)]
        byte GetData();
        [DispId(0x18), MethodImpl(MethodImplOptions.InternalCall)]
        int GetDataLength();
        /// <summary>
        /// CreateEx names the type with a string rather than ti_data_types, and takes a BCD buffer
        /// through a byte pointer whose length is lBCDSize.
        /// </summary>
        [DispId(0x19), MethodImpl(MethodImplOptions.InternalCall)]
        void CreateEx([In, MarshalAs(UnmanagedType.BStr)] string sDevice, [In, MarshalAs(UnmanagedType.BStr)] string sType, [In, MarshalAs(UnmanagedType.BStr)] string sVarName, [In, MarshalAs(UnmanagedType.Struct)] object Info, [In] int lRow, [In] int lCol, [In] int lSize, [In] ref byte BCD, [In] int lBCDSize);
        /// <summary>
        /// LockVar, UnlockVar and IsVarLocked take no arguments, so the lock is state held by this
        /// variable object; IsVarLocked reports it as an int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x1a)]
        void LockVar();
        [DispId(0x1b), MethodImpl(MethodImplOptions.InternalCall)]
        void UnlockVar();
        [DispId(0x1c), MethodImpl(MethodImplOptions.InternalCall)]
        int IsVarLocked();
        [DispId(0x1d), MethodImpl(MethodImplOptions.InternalCall)]
        void SetMemoryType([In] byte bMemoryType);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(30)]
        byte GetMemoryType();
        [DispId(0x1f), MethodImpl(MethodImplOptions.InternalCall)]
        byte GetProgramType();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x20)]
        void SetProgramType([In] byte bProgType);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x21)]
        void SetTag([In, MarshalAs(UnmanagedType.BStr)] string sTag);
        [DispId(0x22), MethodImpl(MethodImplOptions.InternalCall)]
        void GetTag([MarshalAs(UnmanagedType.BStr)] out string psTag);
        [DispId(0x23), MethodImpl(MethodImplOptions.InternalCall)]
        int IsLockStateSet();
        /// <summary>
        /// Here the raw data comes as a VARIANT rather than a byte pointer, with lDataLength passed
        /// separately from it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x24)]
        void CreateWithDataVARIANT([In, MarshalAs(UnmanagedType.BStr)] string sDevice, [In] ti_data_types nType, [In, MarshalAs(UnmanagedType.BStr)] string sVarName, [In, MarshalAs(UnmanagedType.Struct)] object Info, [In] int lRow, [In] int lCol, [In] int lSize, [In] int lDataLength, [In, MarshalAs(UnmanagedType.Struct)] object vData);
        [DispId(0x25), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetDataVARIANT();
    }
}
