namespace PAData
{
    // Enums of the namespace PAData. Where callers spell one value two ways, the second name is an
    // alias of the first (same underlying value). Names that meet in one switch stay distinct.

    /// <summary>Surface of the board.</summary>
    public enum eSurface
    {
        Front = 0,
        FRONT = Front,
        Surface = Front,
        PatTop = Front,
        Back = 1,
        BACK = Back,
        /// <summary>Both surfaces.</summary>
        All = 2,
    }

    /// <summary>Kind of statistics range; a range ID picks one instance of the kind.</summary>
    public enum eStatRange
    {
        /// <summary>All results.</summary>
        All = 0,
        AllResults = All,
        SheetALL = All,
        SheetSet = All,
        NoClassification = All,
        AllPieces = All,
        /// <summary>The whole data set, as the piece statistics list names it.</summary>
        Day = All,
        Period = 1,
        SheetSet_Period = Period,
        Lot = 2,
        SheetSet_Lot = Lot,
        AllLots = Lot,
        UnitBlock = Lot,
        /// <summary>Results at the same sheet location of the panel.</summary>
        Panel = 3,
        /// <summary>A single result (one sheet).</summary>
        Result = 4,
        Sheet = Result,
        Custom = 6,
        SearchResult = 7,
    }

    /// <summary>Unit over which statistics are pooled.</summary>
    public enum eStatUnit
    {
        Sheet = 0,
        Standard = Sheet,
        Block = 1,
        PieceSet = Block,
        PieceClass = 2,
        Piece = PieceClass,
        Class = PieceClass,
        PieceSheet = PieceClass,
        Panel = 3,
        Screen = Panel,
        None = 4,
        /// <summary>No unit chosen yet.</summary>
        Disposable = None,
    }

    /// <summary>Which judgment a view shows: the real judgment or the output judgment.</summary>
    public enum eJudgmentType
    {
        Judgment = 0,
        Judg = Judgment,
        MeasJudg = Judgment,
        Real = Judgment,
        SpecDefine = Judgment,
        OJudgment = 1,
        OJudg = OJudgment,
        OJudge = OJudgment,
        MeasOJudg = OJudgment,
        Over = OJudgment,
        OffsetCorrection = OJudgment,
    }

    /// <summary>Judgment of a sheet (OK/NG) or a piece (PASS/FAIL).</summary>
    public enum eJudge : byte
    {
        None = 0,
        OK = 1,
        PASS = OK,
        NG = 2,
        FAIL = NG,
    }

    /// <summary>Judgment code of a step. 0 is "no judgment".</summary>
    public enum eJudgmentCodeStep : byte
    {
        No = 0,
        Pass = 1,
        NG = 2,
        Undefined = 255,
    }

    /// <summary>
    /// Rotation of a view or a block. Degrees* and the direction names are aliases: Degrees* turn
    /// counter-clockwise (the judgment map turns Degrees90 by -90° on screen), the direction names
    /// clockwise (the point viewer turns Right by +90°), so Degrees90 is UpLeft.
    /// </summary>
    public enum eRotation
    {
        UpRight = 0,
        Degrees0 = UpRight,
        Right = 1,
        Degrees90 = UpLeft,
        DownLeft = 2,
        Degrees180 = DownLeft,
        UpLeft = 3,
        Degrees270 = Right,
    }

    /// <summary>Mirror of a view or of the back data.</summary>
    public enum eFlipDirection
    {
        None = 0,
        LeftRight = 1,
        UpsideDown = 2,
        UpDown = UpsideDown,
    }

    /// <summary>UI language.</summary>
    public enum eLocalize
    {
        Eng = 0,
        Jpn = 1,
        ChnSimple = 2,
        ChnTrad = 3,
        Kor = 4,
    }

    /// <summary>
    /// Access level of the settings, lowest first. The password check compares levels with &lt;=,
    /// and the settings page names User, Manager, SE, BRILAVEL and Debug.
    /// </summary>
    public enum eSecurityLevel
    {
        User = 0,
        EndUser = User,
        Manager = 1,
        Administrator = Manager,
        General = Manager,
        SE = 2,
        Maintenance = SE,
        BRILAVEL = 3,
        Brilavel = BRILAVEL,
        BrilavelSE = BRILAVEL,
        Debug = 4,
        DevelopLevel = Debug,
    }

    /// <summary>Measurement category of a step.</summary>
    public enum eMeasCategory
    {
        Cont,
        Ins,
        Capa,
        BatchCapa,
        P4WCont,
        Component,
        Cont2,
        Ins2,
        BatchCont,
        Visual,
        Function,
        EAD,
    }

    /// <summary>Measurement mode of a step (what is measured and in which unit).</summary>
    public enum eMeasMode
    {
        Undefined = 0,
        Resistance,
        Capacitance,
        Inductance,
        Impedance,
        Voltage,
        Current,
        OperationTime,
        ReactionTime,
        ReleaseTime,
        ResponseTime,
        StepTime,
    }

    /// <summary>Physical unit of a value.</summary>
    public enum eUnit
    {
        Undef = 0,
        Ohm,
        F,
        H,
        V,
        A,
        s,
        Deg,
        Rad,
    }

    /// <summary>AC or DC measurement.</summary>
    public enum eAcDc
    {
        Dc = 0,
        Ac = 1,
    }

    /// <summary>Display unit of the AC phase.</summary>
    public enum eACPhaseUnit
    {
        Deg = 0,
        Rad,
        Time,
    }

    /// <summary>Potential (side) of a step's probe point.</summary>
    public enum ePot
    {
        Hi = 0,
        Lo,
    }

    /// <summary>Order of year, month and day in dates.</summary>
    public enum eDateOrder
    {
        YMD = 0,
        MDY,
        DMY,
    }

    /// <summary>Delimiter between the parts of a date.</summary>
    public enum eDateDelimiter
    {
        Slash = 0,
        Hyphen,
        Dot,
    }

    /// <summary>Number of worker threads; the value is the thread count.</summary>
    public enum eThreading
    {
        Single = 1,
        Double = 2,
    }

    /// <summary>Colour map of the matrix views.</summary>
    public enum eColorMapType
    {
        Parula = 0,
        GrayScale,
        Rainbow1,
        Rainbow2,
    }

    /// <summary>Kind of test-data file.</summary>
    public enum eTestDataType
    {
        Unknown = 0,
        /// <summary>Test data (*.td) with its back file (*.cop).</summary>
        Test_Result,
        /// <summary>XY-fly test data (*.xyf).</summary>
        XyFly,
    }

    /// <summary>Whether a test-data format needs a back file.</summary>
    public enum eNeedReadBack
    {
        /// <summary>Front only: no back file and no back results.</summary>
        None = 0,
        /// <summary>A back test-data file is read (and back results).</summary>
        Back = 1,
        Required = Back,
    }
}
