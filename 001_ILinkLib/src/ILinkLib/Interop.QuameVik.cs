using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace QuameVik {
    internal sealed partial class _ILinkEvents_EventProvider :
        QuameVik._ILinkEvents_Event, IDisposable {
        /// <summary>
        /// Set only by the constructor; Init reads it, so the constructor must run first.
        /// </summary>
        System.Runtime.InteropServices.ComTypes.IConnectionPointContainer
            m_ConnectionPointContainer;
        /// <summary>
        /// Created in Init, so it stays null until Init has run. As an ArrayList it holds untyped
        /// entries.
        /// </summary>
        System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Filled by Init with the connection point that the container hands back for IID_Sink.
        /// </summary>
        System.Runtime.InteropServices.ComTypes.IConnectionPoint
            m_ConnectionPoint;
        /// <summary>
        /// Looks up one connection point on the container. The constructor does not call Init, so
        /// m_ConnectionPoint and m_aEventSinkHelpers stay null until something calls it. If the
        /// container has no point for that IID, the failing HRESULT comes back as an exception, so
        /// neither field is assigned.
        /// </summary>
        void Init() {
            // Guid(byte[]) needs exactly 16 bytes. The first three groups are read in
            // little-endian order, so the bytes appear in a different order from the Guid's text
            // form.
            Guid IID_Sink = new Guid(new byte[] { 111, 126, 73, 186, 80, 143,
                                     210, 17, 178, 64, 0, 16, 75, 43, 66,
                                     202 });
            // FindConnectionPoint takes an out parameter, so the result is first caught in a local
            // before it is stored in the field.
            System.Runtime.InteropServices.ComTypes.IConnectionPoint
                tempConnectionPoint = null;
            // The IID goes by ref because the ComTypes signature declares it that way. The call
            // does not change it.
            m_ConnectionPointContainer.FindConnectionPoint
                (ref IID_Sink, out tempConnectionPoint);
            m_ConnectionPoint = tempConnectionPoint;
            // A fresh list on each Init call drops any helpers stored earlier.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        /// <summary>
        /// The argument must be a COM object that supports IConnectionPointContainer. Otherwise the
        /// cast throws InvalidCastException, and no provider is built.
        /// </summary>
        public _ILinkEvents_EventProvider
            (System.Object RCWofConnectionPoint) {
            // On a COM wrapper this cast does a QueryInterface rather than a plain CLR type check.
            m_ConnectionPointContainer =
                (System.Runtime.InteropServices.ComTypes.
                    IConnectionPointContainer) RCWofConnectionPoint;
        }
        /// <summary>
        /// Runs finalization work straight away instead of waiting for the garbage collector.
        /// </summary>
        public void Dispose() {
            // Reflection finds the non-public instance Finalize: this type's override if it
            // declares one, otherwise the protected one from Object. Invoke then calls it on this
            // instance with no arguments.
            GetType().GetMethod("Finalize",
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            // Finalize has already run by this point, so this keeps the collector from running it
            // a second time.
            System.GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// With ClassInterfaceType.None no class interface is exposed. COM clients can reach this
    /// object only through the interfaces it implements, such as _ILinkEvents.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _ILinkEvents_SinkHelper: _ILinkEvents {
        /// <summary>
        /// Public and mutable, so whoever connects the sink can store the cookie for the connection
        /// here. It is 0 until then.
        /// </summary>
        public int m_dwCookie;
        /// <summary>
        /// The internal constructor means only code in this assembly can create sink helpers.
        /// </summary>
        internal _ILinkEvents_SinkHelper() {
            m_dwCookie = 0;
        }
    }
    /// <summary>
    /// TypeLibType 4160 is 4096 plus 64, that is FDispatchable and FDual. Each of these interfaces
    /// can therefore be called through its vtable or through IDispatch by DispId.
    /// </summary>
    [ComImport()]
    [Guid("60FDC4C1-98D7-11D2-B240-00104B2B42CA")]
    [TypeLibType(4160)]
    public interface IAdviseLog {
        /// <summary>
        /// The log object goes to the COM side as an interface pointer, not as a copied value.
        /// </summary>
        [DispId(1)]
        void AdviseLog([In(), MarshalAs(UnmanagedType.Interface)] 
                       QuameVik.ITILog pTILog);
        [DispId(2)]
        void SetLogLevel([In()] int lLogLevel);
        [DispId(3)]
        int GetLogLevel();
    }
    [ComImport()]
    [Guid("BC682801-72D8-11D1-A036-00062914C50F")]
    [TypeLibType(4160)]
    public interface ILink {
        /// <summary>
        /// Strings marked BStr cross as COM BSTRs. Failing HRESULTs from any method here come back
        /// as COMException, because none of them use PreserveSig.
        /// </summary>
        [DispId(1)]
        void AdviseStream([In()] QuameVik.ti_stream_types eStreamType,
                          [In(), MarshalAs(UnmanagedType.BStr)] string
                              sStreamValue);
        /// <summary>
        /// pDirectory comes back as a VARIANT unpacked into an object. psTag is In and Out, so the
        /// caller's string is sent and then replaced with the returned one.
        /// </summary>
        [DispId(2)]
        void GetStatus([MarshalAs(UnmanagedType.BStr)] out string psCalcName,
                       out int plFreeMem, [MarshalAs(UnmanagedType.Struct)] 
                       out System.Object pDirectory,
                       out int plElements, [In(), Out(),
                                            MarshalAs(UnmanagedType.BStr)] 
                       ref string psTag);
        /// <summary>
        /// The caller supplies the IVar object, and any result is written into that object rather
        /// than returned.
        /// </summary>
        [DispId(3)]
        void GetScreen([In(), MarshalAs(UnmanagedType.Interface)] 
                       QuameVik.IVar pVar);
        [DispId(4)]
        void GetVariable([In(), MarshalAs(UnmanagedType.Interface)] 
                         QuameVik.IVar pVar);
        [DispId(5)]
        void SendVariable([In(), MarshalAs(UnmanagedType.Interface)] 
                          QuameVik.IVar pVar);
        [DispId(6)]
        void LoadVariable([In(), MarshalAs(UnmanagedType.Interface)] 
                          QuameVik.IVar pVar);
        [DispId(7)]
        void SaveVariable([In(), MarshalAs(UnmanagedType.Interface)] 
                          QuameVik.IVar pVar);
        [DispId(8)]
        void SendKey([In(), MarshalAs(UnmanagedType.BStr)] string sKeyStrokes);
        /// <summary>
        /// The flag comes back as an int, not a bool, so callers compare it with zero.
        /// </summary>
        [DispId(9)]
        void IsBusy(out int pBool);
        /// <summary>
        /// TypeLibFunc 64 is FHidden, which hides this method from browsers and IntelliSense. It is
        /// still callable, by DispId 10.
        /// </summary>
        [DispId(10), TypeLibFunc(((short)(64)))]
        void AdviseModule([In()] int lReserved1, [In()] int lReserved2,
                          [In()] int lReserved3, [In()] int lReserved4);
        [DispId(11)]
        void SetStream([In(), MarshalAs(UnmanagedType.Interface)] 
                       QuameVik.ISeqStream pISeqStream);
        /// <summary>
        /// Returns an interface pointer through an out parameter, not a return value.
        /// </summary>
        [DispId(12)]
        void GetStream([MarshalAs(UnmanagedType.Interface)] out 
                       QuameVik.ISeqStream ppISeqStream);
        /// <summary>
        /// The file name goes in. The name and data type inside that file come back as two out
        /// values.
        /// </summary>
        [DispId(13)]
        void GetInfoInsideFile([In()] [MarshalAs(UnmanagedType.BStr)] string
                                   sFileName,
                               [MarshalAs(UnmanagedType.BStr)] out string
                                   psName, out QuameVik.ti_data_types pType);
    }
    [ComImport()]
    [Guid("BC682841-72D8-11D1-A036-00062914C50F")]
    [TypeLibType(4160)]
    public interface ILink2 {
        [DispId(1)]
        void DeleteVariable([In()] [MarshalAs(UnmanagedType.Interface)]
                                QuameVik.IVar pVar);
        /// <summary>
        /// Every output is an out parameter. The version figures are doubles, the flags are ints,
        /// and the textual fields are BStr strings.
        /// </summary>
        [DispId(2)]
        void GetDeviceInfo(out double OSVersion, out double BIOSVersion,
                           out int batterLowLink, out double hdwrRevision,
                           out int languagePrimary, out int languageSub,
                           [MarshalAs(UnmanagedType.BStr)] out string
                               productID,
                           [MarshalAs(UnmanagedType.BStr)] out string
                               memAvailable,
                           [MarshalAs(UnmanagedType.BStr)] out string
                               deviceCode,
                           out int unitBusy, out int OSPresent,
                           out int supportsRDI, out int supportsAppDnld,
                           out int batteryLowOS, out int onHomescreen,
                           [MarshalAs(UnmanagedType.BStr)] out string
                               ramPresent,
                           [MarshalAs(UnmanagedType.BStr)] out string
                               productXML);
        /// <summary>
        /// Folder and DataType are by ref but marked only In. The marshaler copies them to the
        /// callee but does not copy changes back.
        /// </summary>
        [DispId(3)]
        void GetDirectory([In()] [MarshalAs(UnmanagedType.BStr)] ref string
                              Folder,
                          [In()] [MarshalAs(UnmanagedType.BStr)] ref string
                              DataType,
                          [MarshalAs(UnmanagedType.Struct)] out System.Object
                              pDirectory, out int plElements);
        [DispId(4)]
        void GetClock(out int TimeZone, out int Year, out int Month,
                      out int Day, out int Hour, out int Min, out int Sec,
                      out int DateFormat, out int TimeFormat,
                      out int ClockFunction);
        /// <summary>
        /// Takes the same ten fields, in the same order, that GetClock returns.
        /// </summary>
        [DispId(5)]
        void SetClock([In()] int TimeZone, [In()] int Year, [In()] int Month,
                      [In()] int Day, [In()] int Hour, [In()] int Min,
                      [In()] int Sec, [In()] int DateFormat,
                      [In()] int TimeFormat, [In()] int ClockFunction);
        /// <summary>
        /// The names and values travel as In/Out VARIANTs and plElements is In/Out. The caller's
        /// variables can be replaced with what the call returns.
        /// </summary>
        [DispId(6)]
        void GetFieldsFromFile([In()] [MarshalAs(UnmanagedType.BStr)] string
                                   sFileName,
                               [In(), Out()] [MarshalAs(UnmanagedType.Struct)]
                                   ref object pFieldNames,
                               [In(), Out()] [MarshalAs(UnmanagedType.Struct)]
                                   ref object pFieldValues,
                               [In(), Out()] ref int plElements);
        [DispId(7)]
        void SetFieldsInFile([In()] [MarshalAs(UnmanagedType.BStr)] string
                                 sFileName,
                             [In(), Out()] [MarshalAs(UnmanagedType.Struct)] 
                             ref System.Object pFieldNames,
                             [In(), Out()] [MarshalAs(UnmanagedType.Struct)] 
                             ref System.Object pFieldValues,
                             [In(), Out()] ref int plElements);
        /// <summary>
        /// The int result is the COM method's retval. A failing HRESULT throws instead of being
        /// returned.
        /// </summary>
        [DispId(8)]
        int ValidateName([In()] [MarshalAs(UnmanagedType.BStr)] string
                             varName,
                         [In()] QuameVik.ti_data_types DataType);
    }
    [ComImport()]
    [Guid("6016A5C1-883B-11D1-A036-00062914C50F")]
    [TypeLibType(4160)]
    public interface ILinkMgr {
        /// <summary>
        /// Takes an interface pointer. UnAdviseUserMgr at DispId 8 takes no arguments.
        /// </summary>
        [DispId(1)]
        void AdviseUserMgr([In()] [MarshalAs(UnmanagedType.Interface)]
                               QuameVik.INetUserMgr pUserMgr);
        [DispId(2)]
        void RegisterNetwork([In()] [MarshalAs(UnmanagedType.Interface)]
                                 QuameVik.IStreamMgr pStreamMgr);
        /// <summary>
        /// These return interface pointers directly as return values, marshaled as COM interfaces.
        /// </summary>
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        QuameVik.IStreamMgr GetFirstNetwork();
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        QuameVik.IStreamMgr GetNextNetwork();
        /// <summary>
        /// The start flag is passed as an int.
        /// </summary>
        [DispId(5)]
        void BigLoop([In()] int bStart);
        [DispId(6)]
        void UnRegisterNetwork([In()] [MarshalAs(UnmanagedType.Interface)]
                                   QuameVik.IStreamMgr pStreamMgr);
        [DispId(7)]
        void GetNetworkCount(out int lCount);
        [DispId(8)]
        void UnAdviseUserMgr();
    }
    [ComImport()]
    [Guid("6016A5F4-883B-11D1-A036-00062914C50F")]
    [TypeLibType(4160)]
    public interface IMedusaApp {
        [DispId(1)]
        void OnDataChange([In()] [MarshalAs(UnmanagedType.Interface)]
                              QuameVik.INetUser pUser);
    }
    [ComImport()]
    [Guid("146850B2-874C-11D1-A036-00062914C50F")]
    [TypeLibType(4160)]
    public interface IMedusaCmd {
        /// <summary>
        /// The string result is the method's BSTR retval, turned into a .NET string.
        /// </summary>
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetID();
        [DispId(2)]
        void SetId([In()] [MarshalAs(UnmanagedType.BStr)] string sID);
        [DispId(3)]
        int GetCatId();
        [DispId(4)]
        void SetCatId([In()] int lCatID);
        /// <summary>
        /// lIndex picks one entry. SetData takes the same index as its second argument.
        /// </summary>
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        QuameVik.IVar GetData([In()] int lIndex);
        [DispId(6)]
        void SetData([In()] [MarshalAs(UnmanagedType.Interface)]
                         QuameVik.IVar pVar, [In()] int lIndex);
        [DispId(7)]
        int GetDataCount();
        [DispId(8)]
        void SetDataCount([In()] int lCount);
        [DispId(9)]
        void SetCmdType([In()] QuameVik.TICmdType cmdType);
        [DispId(10)]
        QuameVik.TICmdType GetCmdType();
        [DispId(11)]
        int GetResult();
        [DispId(12)]
        void SetResult([In()] int lResult);
        /// <summary>
        /// The time values travel as VARIANTs, so they are typed as object on this side. The Set
        /// methods take one object named Date.
        /// </summary>
        [DispId(13)]
        [return: MarshalAs(UnmanagedType.Struct)]
        System.Object GetTimeIn();
        [DispId(14)]
        void SetTimeIn([In()] [MarshalAs(UnmanagedType.Struct)] 
                       System.Object Date);
        [DispId(15)]
        [return: MarshalAs(UnmanagedType.Struct)]
        System.Object GetTimeOut();
        [DispId(16)]
        void SetTimeOut([In()] [MarshalAs(UnmanagedType.Struct)] 
                        System.Object Date);
        [DispId(17)]
        [return: MarshalAs(UnmanagedType.Struct)]
        System.Object GetTimeUp();
        [DispId(18)]
        void SetTimeUp([In()] [MarshalAs(UnmanagedType.Struct)] System.Object
                           Date);
        /// <summary>
        /// The source command goes in as an interface pointer, and the call itself returns nothing.
        /// </summary>
        [DispId(19)]
        void Copy([In()] [MarshalAs(UnmanagedType.Interface)] 
                  QuameVik.IMedusaCmd pCmd);
    }
    [ComImport()]
    [Guid("1AFFF0E1-6031-11D1-A036-00062914C50F")]
    [TypeLibType(4160)]
    public interface IMedusaLink {
        /// <summary>
        /// Hands the COM side an INetUser interface pointer.
        /// </summary>
        [DispId(1)]
        void AdviseUser([In()] [MarshalAs(UnmanagedType.Interface)]
                             QuameVik.INetUser pUser);
        [DispId(2)]
        void PassiveGet([In()] [MarshalAs(UnmanagedType.Interface)] 
                        QuameVik.IVar pVariable);
        /// <summary>
        /// The byte count is passed as a 32-bit int.
        /// </summary>
        [DispId(3)]
        void ServiceCalc([In()] int lDataBytes);
    }
}
