/*
 * Gives each instrument message one int code. Completion codes are 256 plus a command number, and
 * update codes are 512 plus an event number. A block of aliases then lets several names stand for
 * one code. The two bases keep the families apart in both range and bits. Because many names share
 * a value, turning a code back into a name with ToString or Enum.GetName yields only one of them,
 * and which one is not fixed.
 */
namespace Ralronix.CLR.Core
{
    /// <summary>
    /// The underlying type is int, so a value casts to and from int unchanged; every member is
    /// positive except ApiCommand, which is zero.
    /// </summary>
    public enum ClrCode : int
    {
        /// <summary>
        /// This is the completion base. The first command number is 4097, so CLR_COMPLETE_CONNECT
        /// is 256 + 4097 = 4353 and the last, CLR_COMPLETE_VERIFY_SETTINGS, is 256 + 4222 = 4478.
        /// </summary>
        CLR_COMPLETE = 256,
        CLR_COMPLETE_CONNECT = 256 + 4097,
        CLR_COMPLETE_FOCUS = 256 + 4098,
        CLR_COMPLETE_SETFOCUSLIMITS = 256 + 4099,
        CLR_COMPLETE_SETPOSITION = 256 + 4100,
        CLR_COMPLETE_MEASFROMCURLOC = 256 + 4101,
        CLR_COMPLETE_MEASFROMNOM = 256 + 4102,
        CLR_COMPLETE_SCAN = 256 + 4103,
        CLR_COMPLETE_STOP = 256 + 4104,
        CLR_COMPLETE_SETREDLASERMODE = 256 + 4105,
        CLR_COMPLETE_SELFTEST = 256 + 4106,
        /// <summary>
        /// Command numbers are not consecutive: 4107 is skipped before this member, 4115 to 4117
        /// before GETTEMPERATURE, and other runs later. A code cannot be worked out from a member's
        /// place in the list.
        /// </summary>
        CLR_COMPLETE_GETPOSITION = 256 + 4108,
        CLR_COMPLETE_GETFOCUSLIMITS = 256 + 4109,
        CLR_COMPLETE_GETREDLASERMODE = 256 + 4110,
        CLR_COMPLETE_STARTGROUP = 256 + 4111,
        CLR_COMPLETE_ENDGROUP = 256 + 4112,
        CLR_COMPLETE_MOVE = 256 + 4113,
        CLR_COMPLETE_MOVETO = 256 + 4114,
        CLR_COMPLETE_GETTEMPERATURE = 256 + 4118,
        CLR_COMPLETE_GETPRESSURE = 256 + 4119,
        CLR_COMPLETE_GROUP = 256 + 4124,
        CLR_COMPLETE_GETCOMPENSATIONS = 256 + 4125,
        CLR_COMPLETE_SETCOMPENSATIONS = 256 + 4126,
        CLR_COMPLETE_GETCONFIG = 256 + 4127,
        CLR_COMPLETE_SETCONFIG = 256 + 4128,
        CLR_COMPLETE_ZOOM = 256 + 4129,
        CLR_COMPLETE_MOVEINCREMENT = 256 + 4130,
        CLR_COMPLETE_SETLASERINTENSITY = 256 + 4131,
        CLR_COMPLETE_GETLASERINTENSITY = 256 + 4132,
        CLR_COMPLETE_REFARM_STARTED = 256 + 4133,
        CLR_COMPLETE_REFARM_COMPLETED = 256 + 4134,
        CLR_COMPLETE_MIRROR_MEASUREMENT = 256 + 4135,
        CLR_COMPLETE_SELFTEST_CONSTANTS = 256 + 4136,
        CLR_COMPLETE_DEVELOPER = 256 + 4137,
        /// <summary>
        /// 4137 is followed by 4144 here, so a new command needs an unused number rather than the
        /// next one in sequence.
        /// </summary>
        CLR_COMPLETE_GET_ENVIRONMENT = 256 + 4144,
        CLR_COMPLETE_GET_QUICKCOMP_VALS = 256 + 4145,
        CLR_COMPLETE_SET_QUICKCOMP_VALS = 256 + 4146,
        CLR_COMPLETE_SET_SELFTEST_VALS = 256 + 4147,
        CLR_COMPLETE_GET_RANGECAL_VALS = 256 + 4148,
        CLR_COMPLETE_SET_RANGECAL_VALS = 256 + 4149,
        CLR_COMPLETE_GET_AUTOFOCUS_VALS = 256 + 4150,
        CLR_COMPLETE_SET_AUTOFOCUS_VALS = 256 + 4151,
        CLR_COMPLETE_UPDATE_DYNAMIC_DATA = 256 + 4152,
        CLR_COMPLETE_SECTION_CUT = 256 + 4161,
        CLR_COMPLETE_GETCONFIGIDS = 256 + 4162,
        CLR_COMPLETE_SETAMP = 256 + 4163,
        CLR_COMPLETE_HOME = 256 + 4164,
        CLR_COMPLETE_GET_VERSION = 256 + 4165,
        CLR_COMPLETE_SET_WAVEFORM = 256 + 4166,
        CLR_COMPLETE_SET_TIMING = 256 + 4167,
        CLR_COMPLETE_SET_DDC = 256 + 4168,
        CLR_COMPLETE_GET_WAVEFORM = 256 + 4169,
        CLR_COMPLETE_GET_TIMING = 256 + 4176,
        CLR_COMPLETE_GET_DDC = 256 + 4177,
        CLR_COMPLETE_PROXY_TIMER = 256 + 4178,
        CLR_COMPLETE_SET_CAMERA_FOCUS = 256 + 4179,
        CLR_COMPLETE_GET_CAMERA_FOCUS = 256 + 4180,
        CLR_COMPLETE_SET_CAMERA_ZOOM = 256 + 4181,
        CLR_COMPLETE_GET_CAMERA_ZOOM = 256 + 4182,
        CLR_COMPLETE_SET_CAMERA_CONTROL = 256 + 4183,
        CLR_COMPLETE_SET_FULLCOMP_VALS = 256 + 4184,
        CLR_COMPLETE_GET_FOCUS_STAGE = 256 + 4185,
        CLR_COMPLETE_SET_FOCUS_STAGE = 256 + 4192,
        CLR_COMPLETE_SCAN_METROLOGY = 256 + 4193,
        CLR_COMPLETE_LINEARIZATION = 256 + 4194,
        CLR_COMPLETE_POWERDOWN = 256 + 4195,
        CLR_COMPLETE_INVALIDATE_XFORM = 256 + 4196,
        CLR_COMPLETE_GET_XFORM_VALID = 256 + 4197,
        CLR_COMPLETE_CLIENT_SEND_FILE = 256 + 4199,
        CLR_COMPLETE_CLIENT_SEND_NEXT = 256 + 4200,
        CLR_COMPLETE_CLIENT_RCV_FILE = 256 + 4201,
        CLR_COMPLETE_CLIENT_RCV_NEXT = 256 + 4202,
        CLR_COMPLETE_CONICAL_SCAN = 256 + 4203,
        CLR_COMPLETE_GET_EVENTS = 256 + 4204,
        CLR_COMPLETE_GET_SW_REVS = 256 + 4205,
        CLR_COMPLETE_INSTALL_PACKAGE = 256 + 4206,
        CLR_COMPLETE_REMOTE_CREATE_TEMP_PATH = 256 + 4207,
        CLR_COMPLETE_REMOTE_FILE_COPY = 256 + 4208,
        CLR_COMPLETE_SET_SIG_PROC = 256 + 4209,
        CLR_COMPLETE_RESTART = 256 + 4210,
        CLR_COMPLETE_REMOTE_CREATE_PATH = 256 + 4211,
        CLR_COMPLETE_GENERATE_SR = 256 + 4212,
        CLR_COMPLETE_SET_ACTIVE_FOCUS = 256 + 4213,
        CLR_COMPLETE_GET_EXTPROBES = 256 + 4214,
        CLR_COMPLETE_SHUTDOWN = 256 + 4215,
        CLR_COMPLETE_ENABLEREDFOCUS = 256 + 4216,
        CLR_COMPLETE_GET_SCANNER_INFO = 256 + 4217,
        CLR_COMPLETE_SET_CAMERA_AUTOFOCUS = 256 + 4218,
        CLR_COMPLETE_SET_FOCUS_STACKING = 256 + 4219,
        CLR_COMPLETE_GET_FOCUS_STACKING = 256 + 4220,
        /// <summary>
        /// This is 256 + 4221 = 4477, a different code from CLR_UPDATE_DISCONNECTED, which is 512 +
        /// 4100 = 4612.
        /// </summary>
        CLR_COMPLETE_DISCONNECTED = 256 + 4221,
        CLR_COMPLETE_VERIFY_SETTINGS = 256 + 4222,
        /// <summary>
        /// This is the update base. CLR_UPDATE_BUSY is 512 + 4097 = 4609 and CLR_UPDATE_TEXT is 512
        /// + 4126 = 4638. The highest completion code is 4478, so the two ranges never overlap.
        /// </summary>
        CLR_UPDATE = 512,
        CLR_UPDATE_BUSY = 512 + 4097,
        CLR_UPDATE_AVAILABLE = 512 + 4098,
        CLR_UPDATE_CONNECTED = 512 + 4099,
        CLR_UPDATE_DISCONNECTED = 512 + 4100,
        CLR_UPDATE_POSITION = 512 + 4101,
        CLR_UPDATE_SCAN = 512 + 4102,
        CLR_UPDATE_STARTED = 512 + 4103,
        CLR_UPDATE_TARGET = 512 + 4104,
        CLR_UPDATE_GROUP = 512 + 4105,
        CLR_UPDATE_TEMPERATURE = 512 + 4106,
        CLR_UPDATE_PRESSURE = 512 + 4107,
        CLR_UPDATE_GROUPING = 512 + 4108,
        CLR_UPDATE_NOTGROUPING = 512 + 4109,
        CLR_UPDATE_MOVING = 512 + 4110,
        CLR_UPDATE_NOTMOVING = 512 + 4111,
        CLR_UPDATE_DEBUGMSG = 512 + 4112,
        CLR_UPDATE_CHART = 512 + 4113,
        CLR_UPDATE_MIRROR_MEASUREMENT_N = 512 + 4114,
        CLR_UPDATE_LINEARIZATION = 512 + 4115,
        CLR_UPDATE_ENV_EVENT = 512 + 4116,
        CLR_UPDATE_EVENT = 512 + 4117,
        CLR_UPDATE_SIG_PROC = 512 + 4118,
        CLR_UPDATE_STARE = 512 + 4119,
        CLR_UPDATE_GENERATE_SR = 512 + 4120,
        CLR_UPDATE_ENVIRONMENT = 512 + 4121,
        CLR_UPDATE_EXTPROBES = 512 + 4122,
        CLR_UPDATE_ENVDIAGMONITOR = 512 + 4123,
        CLR_UPDATE_STOP = 512 + 4124,
        CLR_UPDATE_STATUS = 512 + 4125,
        CLR_UPDATE_TEXT = 512 + 4126,

        /// <summary>
        /// Names the Comm parser, the Comm session and the controller use for the same codes.
        /// A request goes out under its completion code and the instrument echoes that code in
        /// the reply, so each row below is one code under every name that means it.
        /// </summary>
        ResultReplyMask = CLR_COMPLETE,
        /// <summary>
        /// UpdateConnected is 4611, and 4611 - 4096 = 515 has bit 256 clear, so 4611 &amp;
        /// ResultReplyMask is 0. CLR_COMPLETE_CONNECT gives 4353 &amp; 256 = 256 instead. The same
        /// split holds for every completion and update member here.
        /// </summary>
        UpdateConnected = CLR_UPDATE_CONNECTED,
        /// <summary>
        /// ApiCommand lies outside both ranges and is also default(ClrCode), the value of any
        /// ClrCode field not yet assigned.
        /// </summary>
        ApiCommand = 0,

        /// <summary>
        /// Each group gives one code several names. A switch over ClrCode can use only one of them
        /// as a case label, because two labels with the same value do not compile.
        /// </summary>
        VersionGet = CLR_COMPLETE_GET_VERSION,
        TxnVersion = CLR_COMPLETE_GET_VERSION,
        GetVersion = CLR_COMPLETE_GET_VERSION,

        /// <summary>
        /// TargetGet, TxnConfiguration and GetConfig are all 256 + 4127 = 4383.
        /// </summary>
        TargetGet = CLR_COMPLETE_GETCONFIG,
        TxnConfiguration = CLR_COMPLETE_GETCONFIG,
        GetConfig = CLR_COMPLETE_GETCONFIG,
        /// <summary>
        /// InputParmsGet takes the set-config code 4384. These names are bound by value, so read
        /// the right-hand side, not the name.
        /// </summary>
        InputParmsGet = CLR_COMPLETE_SETCONFIG,
        SetConfig = CLR_COMPLETE_SETCONFIG,
        ConfigIdsGet = CLR_COMPLETE_GETCONFIGIDS,
        GetConfigIds = CLR_COMPLETE_GETCONFIGIDS,

        /// <summary>
        /// All three names are 256 + 4108 = 4364.
        /// </summary>
        PositionGet = CLR_COMPLETE_GETPOSITION,
        TxnNewPositionClr = CLR_COMPLETE_GETPOSITION,
        GetPosition = CLR_COMPLETE_GETPOSITION,
        PositionSet = CLR_COMPLETE_SETPOSITION,
        SetPosition = CLR_COMPLETE_SETPOSITION,
        /// <summary>
        /// InitPositionGet equals MoveTo (4370) and InitPositionSet equals MoveIncrement (4386), so
        /// Enum.Parse of either name gives its partner's value.
        /// </summary>
        InitPositionGet = CLR_COMPLETE_MOVETO,
        MoveTo = CLR_COMPLETE_MOVETO,
        InitPositionSet = CLR_COMPLETE_MOVEINCREMENT,
        MoveIncrement = CLR_COMPLETE_MOVEINCREMENT,
        /// <summary>
        /// OffsetPositionsSetToCurrent shares the autofocus code 256 + 4098 = 4354.
        /// </summary>
        OffsetPositionsSetToCurrent = CLR_COMPLETE_FOCUS,
        Autofocus = CLR_COMPLETE_FOCUS,
        /// <summary>
        /// Position updates are 512 + 4101 = 4613, apart from the get-position completion 4364.
        /// </summary>
        PositionUpdate = CLR_UPDATE_POSITION,
        PositionDataAvailable = CLR_UPDATE_POSITION,
        Home = CLR_COMPLETE_HOME,

        /// <summary>
        /// Measure is the from-nominal code 4358 and MeasureEdge the from-current-location code
        /// 4357; the pairing follows the right-hand names.
        /// </summary>
        MeasureInputParmsGet = CLR_COMPLETE_MEASFROMNOM,
        Measure = CLR_COMPLETE_MEASFROMNOM,
        MeasureResultGet = CLR_COMPLETE_MEASFROMCURLOC,
        MeasureEdge = CLR_COMPLETE_MEASFROMCURLOC,
        ScanGet = CLR_COMPLETE_SCAN,
        Scanline = CLR_COMPLETE_SCAN,
        /// <summary>
        /// ScanSet and Radial are the conical-scan code 256 + 4203 = 4459, while ScanGet and
        /// Scanline above are the plain scan code 4359.
        /// </summary>
        ScanSet = CLR_COMPLETE_CONICAL_SCAN,
        Radial = CLR_COMPLETE_CONICAL_SCAN,
        SectionCutResultGet = CLR_COMPLETE_SECTION_CUT,
        SectionCut = CLR_COMPLETE_SECTION_CUT,
        /// <summary>
        /// Scan and stare data are update-range codes, 512 + 4102 = 4614 and 512 + 4119 = 4631.
        /// </summary>
        ScanData = CLR_UPDATE_SCAN,
        ScanlineDataAvailable = CLR_UPDATE_SCAN,
        StareScanData = CLR_UPDATE_STARE,
        StareScanLineDataAvailable = CLR_UPDATE_STARE,

        FocusLimitsGet = CLR_COMPLETE_GETFOCUSLIMITS,
        GetFocusLimits = CLR_COMPLETE_GETFOCUSLIMITS,
        FocusLimitsSet = CLR_COMPLETE_SETFOCUSLIMITS,
        SetFocusLimits = CLR_COMPLETE_SETFOCUSLIMITS,
        FocusStageGet = CLR_COMPLETE_GET_FOCUS_STAGE,
        GetFocusStage = CLR_COMPLETE_GET_FOCUS_STAGE,
        FocusStageSet = CLR_COMPLETE_SET_FOCUS_STAGE,
        FocusStage = CLR_COMPLETE_SET_FOCUS_STAGE,
        /// <summary>
        /// FocusStageMove and SetActiveFocus are 256 + 4213 = 4469, separate from the
        /// set-focus-stage code 4448.
        /// </summary>
        FocusStageMove = CLR_COMPLETE_SET_ACTIVE_FOCUS,
        SetActiveFocus = CLR_COMPLETE_SET_ACTIVE_FOCUS,

        /// <summary>
        /// All three names map to 256 + 4132 = 4388.
        /// </summary>
        LaserIntensityCorrectionGet = CLR_COMPLETE_GETLASERINTENSITY,
        TxnLaserIntensity = CLR_COMPLETE_GETLASERINTENSITY,
        GetRedLaserIntensity = CLR_COMPLETE_GETLASERINTENSITY,
        LaserIntensityCorrectionSet = CLR_COMPLETE_SETLASERINTENSITY,
        SetRedLaserIntensity = CLR_COMPLETE_SETLASERINTENSITY,
        EnableRedLaserFocus = CLR_COMPLETE_ENABLEREDFOCUS,
        SetEnableRedLaserFocus = CLR_COMPLETE_ENABLEREDFOCUS,

        CameraFocusSet = CLR_COMPLETE_SET_CAMERA_FOCUS,
        SetCameraFocus = CLR_COMPLETE_SET_CAMERA_FOCUS,
        CameraFocusGet = CLR_COMPLETE_GET_CAMERA_FOCUS,
        GetCameraFocus = CLR_COMPLETE_GET_CAMERA_FOCUS,
        CameraZoomSet = CLR_COMPLETE_SET_CAMERA_ZOOM,
        SetCameraZoom = CLR_COMPLETE_SET_CAMERA_ZOOM,
        CameraZoomGet = CLR_COMPLETE_GET_CAMERA_ZOOM,
        GetCameraZoom = CLR_COMPLETE_GET_CAMERA_ZOOM,
        /// <summary>
        /// Both names use the plain zoom code 4385, not the camera-zoom codes 4437 and 4438.
        /// </summary>
        CameraZoomFactorGet = CLR_COMPLETE_ZOOM,
        SetCameraZoomFactor = CLR_COMPLETE_ZOOM,
        CameraAutoFocus = CLR_COMPLETE_SET_CAMERA_AUTOFOCUS,
        SetCameraAutoFocusEnable = CLR_COMPLETE_SET_CAMERA_AUTOFOCUS,
        ScannerInfoGet = CLR_COMPLETE_GET_SCANNER_INFO,
        GetScannerInfo = CLR_COMPLETE_GET_SCANNER_INFO,

        EnvironmentGet = CLR_COMPLETE_GET_ENVIRONMENT,
        TxnQryEnvData = CLR_COMPLETE_GET_ENVIRONMENT,
        GetEnvironment = CLR_COMPLETE_GET_ENVIRONMENT,
        /// <summary>
        /// EnvironmentSet and TxnEnvRequest take the update code 512 + 4121 = 4633, the same as
        /// EnvironmentDataAvailable. They fall in the update range, where code &amp; 256 is 0.
        /// </summary>
        EnvironmentSet = CLR_UPDATE_ENVIRONMENT,
        TxnEnvRequest = CLR_UPDATE_ENVIRONMENT,
        EnvironmentDataAvailable = CLR_UPDATE_ENVIRONMENT,
        /// <summary>
        /// External-probe results use completion 256 + 4214 = 4470, and the matching data names
        /// below use update 512 + 4122 = 4634.
        /// </summary>
        ProbeExtensionResultGet = CLR_COMPLETE_GET_EXTPROBES,
        TxnQryEnvProbe = CLR_COMPLETE_GET_EXTPROBES,
        GetExtProbes = CLR_COMPLETE_GET_EXTPROBES,
        ProbeExtensionInputParmsGet = CLR_UPDATE_EXTPROBES,
        TxnEnvExternalProbesResp = CLR_UPDATE_EXTPROBES,
        ExtProbesDataAvailable = CLR_UPDATE_EXTPROBES,

        /// <summary>
        /// Linearization has completion 256 + 4194 = 4450 and update 512 + 4115 = 4627.
        /// </summary>
        LinearizationGet = CLR_COMPLETE_LINEARIZATION,
        Linearize = CLR_COMPLETE_LINEARIZATION,
        LinearizationResult = CLR_UPDATE_LINEARIZATION,
        TxnEnvClrLinEval = CLR_UPDATE_LINEARIZATION,
        LinearizeDataAvailable = CLR_UPDATE_LINEARIZATION,
        ChartResult = CLR_UPDATE_CHART,
        ChartDataAvailable = CLR_UPDATE_CHART,
        /// <summary>
        /// ProbeImagesGet and SigProc are 256 + 4209 = 4465, and the two names after them are the
        /// update 512 + 4118 = 4630.
        /// </summary>
        ProbeImagesGet = CLR_COMPLETE_SET_SIG_PROC,
        SigProc = CLR_COMPLETE_SET_SIG_PROC,
        ProbeImagesResult = CLR_UPDATE_SIG_PROC,
        SigProcDataAvailable = CLR_UPDATE_SIG_PROC,
        /// <summary>
        /// GetSelfTestConsts has no other alias; its value is 256 + 4136 = 4392.
        /// </summary>
        GetSelfTestConsts = CLR_COMPLETE_SELFTEST_CONSTANTS,

        /// <summary>
        /// Group start and end are 4367 and 4368, that is 256 + 4111 and 256 + 4112.
        /// </summary>
        TxnEnterGroup = CLR_COMPLETE_STARTGROUP,
        StartGroup = CLR_COMPLETE_STARTGROUP,
        TxnExitGroup = CLR_COMPLETE_ENDGROUP,
        EndGroup = CLR_COMPLETE_ENDGROUP,
        TxnStop = CLR_COMPLETE_STOP,
        Stop = CLR_COMPLETE_STOP,
        /// <summary>
        /// Sent without a reply; it uses the unused command number 4107.
        /// </summary>
        TxnEnableAlarm = 256 + 4107,
        /// <summary>
        /// Exit is the shutdown completion 256 + 4215 = 4471 and ExitReady the stop update 512 +
        /// 4124 = 4636. Since they lie in different ranges, the bit-256 test tells them apart.
        /// </summary>
        Exit = CLR_COMPLETE_SHUTDOWN,
        ExitReady = CLR_UPDATE_STOP,
    }
}
