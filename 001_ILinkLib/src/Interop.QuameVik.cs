/*
 * Declares managed views of a COM component: three enums whose integer values cross the COM
 * boundary, and a ComImport coclass, TI83TalkClass, whose methods have no managed bodies.
 * Constructing TI83TalkClass asks the COM runtime to create the object registered under its GUID.
 * Each extern call is then routed to the matching method of one of the implemented interfaces.
 * Strings are marshaled as BSTRs, object parameters as VARIANTs and interface parameters as COM
 * pointers. Events are exposed through the _ILinkEvents source interface.
 */
namespace QuameVik {

    /// <summary>
    /// ENUM TICmdType
    /// </summary>
    public enum TICmdType {
        /// <summary>
        /// Members are numbered explicitly and without gaps from 0 to 10. For an interop enum only
        /// the integer crosses the boundary, so existing numbers must stay as they are, or a value
        /// would mean something else on the native side.
        /// </summary>
        EMPTY_CMDTYPE = 0,
        GET_STATUS = 1,
        GET_SCREEN = 2,
        SEND_KEY = 3,
        GET_VAR = 4,
        SEND_VAR = 5,
        LOAD_VAR = 6,
        SAVE_VAR = 7,
        PASSIVE_GET = 8,
        CAL_SEND = 9,
        CAL_RTS = 10,
    }

    /// <summary>
    /// ENUM ti_data_types
    /// </summary>
    public enum ti_data_types {
        /// <summary>
        /// Numbered without gaps from 0 to 60. ValidateName takes this type as input and
        /// GetInfoInsideFile returns it as output, so the integer is what the component sees. For
        /// example, TI_String always travels as 34.
        /// </summary>
        TI_Null = 0,
        TI_All = 1,
        TI_AppVariable = 2,
        TI_AssemblyProgram = 3,
        TI_BackupImage = 4,
        TI_BaseCode = 5,
        TI_ComplexList = 6,
        TI_ComplexMatrix = 7,
        TI_ComplexNum = 8,
        TI_ComplexVector = 9,
        TI_DataObject = 10,
        TI_DiffEqGdb = 11,
        TI_DiffEqRange = 12,
        TI_Equation = 13,
        TI_Expression = 14,
        TI_ExpressionList = 15,
        TI_ExpressionMatrix = 16,
        TI_FlashApp = 17,
        TI_Function = 18,
        TI_Gdb = 19,
        TI_GeometryFigure = 20,
        TI_GeometryMacro = 21,
        TI_Group = 22,
        TI_NativeFunction = 23,
        TI_ParametricGdb = 24,
        TI_ParametricRange = 25,
        TI_Picture = 26,
        TI_Program = 27,
        TI_PolarGdb = 28,
        TI_PolarRange = 29,
        TI_RealList = 30,
        TI_RealMatrix = 31,
        TI_RealNum = 32,
        TI_RealVector = 33,
        TI_String = 34,
        TI_TableSetup = 35,
        TI_TextObject = 36,
        TI_UserZoomWin = 37,
        TI_WindowRange = 38,
        TI_FlashCertificate = 39,
        TI_Datatype = 40,
        TI_ScreenShot = 41,
        TI_Folder = 42,
        TI_DMProgram = 43,
        TI_CBLFlashApp = 44,
        TI_Sample = 45,
        TI_List = 46,
        TI_DMSupPgm = 47,
        TI_DMSupApp = 48,
        TI_DMStrTbl = 49,
        TI_DMDatTbl = 50,
        TI_DMSetup = 51,
        TI_DMFlash = 52,
        TI_Constant = 53,
        TI_Fraction = 54,
        TI_UnitFraction = 55,
        TI_IDList = 56,
        TI_CategoricalList = 57,
        TI_ClockData = 58,
        TI_ProtProgram = 59,
        /// <summary>
        /// TI_Last is the highest member, so a received value v is one of the declared members
        /// exactly when TI_Null &lt;= v &lt;= TI_Last. C# does not range-check the conversion from
        /// the native integer, so an out value outside this range still arrives without error.
        /// </summary>
        TI_Last = 60,
    }

    /// <summary>
    /// ENUM ti_stream_types
    /// </summary>
    public enum ti_stream_types {
        /// <summary>
        /// Used as the first argument of AdviseStream. Members run from 0 to 6 with no gaps, so
        /// TI_USB reaches the component as 5.
        /// </summary>
        TI_NullStream = 0,
        TI_SerialGray = 1,
        TI_SerialBlack = 2,
        TI_ClassNet = 3,
        TI_IP = 4,
        TI_USB = 5,
        /// <summary>
        /// TI_LastStream closes the range in the same way TI_Last does for data types.
        /// </summary>
        TI_LastStream = 6,
    }

    /// <summary>
    /// COCLASS TI83TalkClass
    /// Implemented interfaces: 
    ///        QuameVik.ILink
    ///        QuameVik.TI83Talk
    ///        QuameVik._ILinkEvents_Event (Event interface)
    ///        QuameVik.ILink2
    ///        QuameVik.IMedusaLink
    ///        QuameVik.IAdviseLog
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    [System.Runtime.InteropServices.Guid("E2FD9FB3-D2DE-11D1-A036-00062914C50F")]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(QuameVik._ILinkEvents))]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class TI83TalkClass : QuameVik.ILink, QuameVik.TI83Talk, _ILinkEvents_Event, QuameVik.ILink2, QuameVik.IMedusaLink, QuameVik.IAdviseLog {

        /// <summary>
        /// Both arguments are In only: the stream kind goes across as its integer and the string as
        /// a BSTR copy, so nothing flows back to the caller. DispIds 1 through 13 on this and the
        /// following methods give late-bound callers fixed dispatch identifiers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1)]
        public virtual extern void AdviseStream(
            [System.Runtime.InteropServices.In()] QuameVik.ti_stream_types eStreamType, 
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string sStreamValue);

        /// <summary>
        /// Four results come back as out parameters. psTag is In/Out by ref, so C# requires it to
        /// be assigned before the call, and whatever the component writes is copied back into it.
        /// pDirectory arrives as a VARIANT converted to object, so the caller has to inspect its
        /// runtime type before using it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(2)]
        public virtual extern void GetStatus(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string psCalcName, 
            out int plFreeMem, 
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] out object pDirectory, 
            out int plElements, 
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string psTag);

        /// <summary>
        /// The IVar argument is passed in only and the method returns nothing. The only per-call
        /// channel back to the caller is therefore the IVar object itself.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(3)]
        public virtual extern void GetScreen(
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IVar pVar);

        /// <summary>
        /// Same shape as GetScreen: one In-only IVar pointer and no return value or out parameter.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(4)]
        public virtual extern void GetVariable(
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IVar pVar);

        /// <summary>
        /// Same shape as GetVariable; the IVar object is passed to the component as a COM interface
        /// pointer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(5)]
        public virtual extern void SendVariable(
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IVar pVar);

        /// <summary>
        /// Same single In-only IVar argument as the neighbouring variable methods.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(6)]
        public virtual extern void LoadVariable(
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IVar pVar);

        /// <summary>
        /// Same single In-only IVar argument as the neighbouring variable methods.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(7)]
        public virtual extern void SaveVariable(
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IVar pVar);

        /// <summary>
        /// All keystrokes travel as one BSTR. Nothing on the managed side checks or splits the
        /// string before it reaches the component.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(8)]
        public virtual extern void SendKey(
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string sKeyStrokes);

        /// <summary>
        /// The result comes back through an out int rather than a return value, holding whatever
        /// integer the component writes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(9)]
        public virtual extern void IsBusy(
            out int pBool);

        /// <summary>
        /// FHidden only hides the method from type-library browsers; callers can still invoke it.
        /// All four int arguments are In only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.TypeLibFunc(System.Runtime.InteropServices.TypeLibFuncFlags.FHidden)]
        [System.Runtime.InteropServices.DispId(10)]
        public virtual extern void AdviseModule(
            [System.Runtime.InteropServices.In()] int lReserved1, 
            [System.Runtime.InteropServices.In()] int lReserved2, 
            [System.Runtime.InteropServices.In()] int lReserved3, 
            [System.Runtime.InteropServices.In()] int lReserved4);

        /// <summary>
        /// Hands the component an ISeqStream interface pointer; GetStream is the matching reader.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(11)]
        public virtual extern void SetStream(
            [System.Runtime.InteropServices.In()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] 
            QuameVik.ISeqStream pISeqStream);

        /// <summary>
        /// The ISeqStream pointer comes back as an out parameter and is wrapped as a managed object
        /// by the runtime.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(12)]
        public virtual extern void GetStream(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            out QuameVik.ISeqStream ppISeqStream);

        /// <summary>
        /// The file name goes in as a BSTR; a BSTR name and a data type come back out. The data
        /// type is converted from the native integer without any range check.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(13)]
        public virtual extern void GetInfoInsideFile(
            [System.Runtime.InteropServices.In()] 
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] 
            string sFileName,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] 
            out string psName, 
            out QuameVik.ti_data_types pType);

        /// <summary>
        /// This method and the ones after it carry no DispId attribute in this class. Like
        /// GetVariable, it takes a single In-only IVar pointer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DeleteVariable(
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] QuameVik.IVar pVar);

        /// <summary>
        /// Seventeen out parameters must all be supplied, although C# discards can be used for
        /// unwanted ones. Three are doubles, five are BSTR strings and nine are ints. memAvailable
        /// and ramPresent arrive as strings, not numbers, so callers must parse them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetDeviceInfo(
            out double OSVersion, 
            out double BIOSVersion, 
            out int batterLowLink, 
            out double hdwrRevision, 
            out int languagePrimary, 
            out int languageSub, 
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string productID, 
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string memAvailable, 
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string deviceCode, 
            out int unitBusy, 
            out int OSPresent, 
            out int supportsRDI, 
            out int supportsAppDnld, 
            out int batteryLowOS, 
            out int onHomescreen, 
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string ramPresent, 
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string productXML);

        /// <summary>
        /// Folder and DataType are passed by ref but marked In only. They must be assigned before
        /// the call, and the marshaler does not copy any change the component makes back to the
        /// caller. DataType here is a string, not ti_data_types.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetDirectory(
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string Folder, 
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string DataType, 
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] out object pDirectory, 
            out int plElements);

        /// <summary>
        /// Ten ints come back in the same order that SetClock takes them. A set read here can
        /// therefore be edited and passed straight back to SetClock.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetClock(
            out int TimeZone, 
            out int Year, 
            out int Month, 
            out int Day, 
            out int Hour, 
            out int Min, 
            out int Sec, 
            out int DateFormat, 
            out int TimeFormat, 
            out int ClockFunction);

        /// <summary>
        /// All ten values are In only and pass through with no managed range checks. For example,
        /// Month = 13 reaches the component unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SetClock(
            [System.Runtime.InteropServices.In()] int TimeZone, 
            [System.Runtime.InteropServices.In()] int Year, 
            [System.Runtime.InteropServices.In()] int Month, 
            [System.Runtime.InteropServices.In()] int Day, 
            [System.Runtime.InteropServices.In()] int Hour, 
            [System.Runtime.InteropServices.In()] int Min, 
            [System.Runtime.InteropServices.In()] int Sec, 
            [System.Runtime.InteropServices.In()] int DateFormat, 
            [System.Runtime.InteropServices.In()] int TimeFormat, 
            [System.Runtime.InteropServices.In()] int ClockFunction);

        /// <summary>
        /// The three ref parameters are marked In and Out: the caller's current values are
        /// marshaled in, and whatever the component writes is copied back. pFieldNames and
        /// pFieldValues travel as VARIANTs, so C# requires them, and plElements, to be assigned
        /// first.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetFieldsFromFile(
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string sFileName, 
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object pFieldNames, 
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object pFieldValues, 
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] ref int plElements);

        /// <summary>
        /// Has exactly the same signature as GetFieldsFromFile, so the names, values and count are
        /// also copied back after the call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SetFieldsInFile(
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string sFileName, 
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object pFieldNames, 
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object pFieldValues, 
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] ref int plElements);

        /// <summary>
        /// The int is the method's return value. The data type crosses the boundary as its number,
        /// for example TI_Program as 27.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int ValidateName(
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string varName, 
            [System.Runtime.InteropServices.In()] QuameVik.ti_data_types DataType);

        /// <summary>
        /// The argument must be an object that can be marshaled as a COM interface pointer of type
        /// INetUser.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void AdviseUser(
            [System.Runtime.InteropServices.In()] 
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] 
            QuameVik.INetUser pUser);

        /// <summary>
        /// Takes a single In-only IVar pointer, the same shape as GetVariable.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void PassiveGet(
            [System.Runtime.InteropServices.In()] 
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] 
            QuameVik.IVar pVariable);

        /// <summary>
        /// Takes one In-only int and returns nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void ServiceCalc(
            [System.Runtime.InteropServices.In()] int lDataBytes);

        /// <summary>
        /// The ITILog object is handed to the component as a COM interface pointer; SetLogLevel and
        /// GetLogLevel are defined alongside it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void AdviseLog(
            [System.Runtime.InteropServices.In()] 
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] 
            QuameVik.ITILog pTILog);

        /// <summary>
        /// Sends a plain int with no managed validation of its range.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SetLogLevel(
            [System.Runtime.InteropServices.In()] int lLogLevel);

        /// <summary>
        /// Returns the level as a plain int, the counterpart to SetLogLevel.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int GetLogLevel();
    }
}
