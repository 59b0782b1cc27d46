namespace Ralronix.CLR.Core
{
    public enum ClrError
    {
        /// <summary>
        /// NONE (-10000) is the instrument's "no error recorded"; success as returned by the
        /// software is NoError (0), and every error is negative.
        /// </summary>
        NONE = -10000,
        NOCONNECTION = -10001,
        UNKNOWN = -10002,
        DEVICEBUSY = -10003,
        GROUPSTARTED = -10004,
        NOGROUP = -10005,
        WRITESOCKET = -10006,
        READSOCKET = -10007,
        INVALIDARG = -10008,
        TIMEOUT = -10009,
        HOSTINUSE = -10010,
        HOSTNOTFOUND = -10011,
        DSPCOMMFAILED = -10012,
        NOCAMERA = -10013,
        TASKCOMMFAILED = -10014,
        TASKNOTFOUND = -10015,
        STOPPED = -10016,
        DSPHARDWARE = -10017,

        /// <summary>
        /// Some portion of the metrology software configuration file cannot be found by the metrology software.  No hardware interactions will be possible.  This should be treated as a fatal run-time error requiring that the software be reinstalled.
        /// </summary>
        CLR_ERR_CFGNOTFOUND = -10018,

        /// <summary>
        /// The LCP received a CLR event and didn't understand the type of event.  LCP should gracefully recover; hence it was decided not to call exit on encountering this event.
        /// </summary>
        UNKNOWNEVENTTYPE = -10019,

        /// <summary>
        /// Command rejected due to some internal condition. Please contact service to fix this issue
        /// </summary>
        INTERNAL = -10020,

        /// <summary>
        /// Cannot run the scan because the focus needs to be calibrated. Run RunFocusCalibration with try statement.
        /// </summary>
        NOFOCUS = -10021,

        /// <summary>
        /// Cannot run the required command because the scanner is not connected.
        /// </summary>
        NOSCANNER = -10022,
        /// <summary>
        /// Codes from -10000 to -10023 run without gaps. The TB codes below sit in a separate band
        /// around -100.
        /// </summary>
        DISK_SPACE_FULL = -10023,
        /// <summary>
        /// OFFSET_TB is itself a member, so a raw -100 maps to OFFSET_TB rather than to a TB error.
        /// </summary>
        OFFSET_TB = -100,
        /// <summary>
        /// This is the only TB code below the offset: -100 + -1 = -101.
        /// </summary>
        TB_ERROR_FAILURE = OFFSET_TB + -1,
        /// <summary>
        /// -100 + 1 = -99. The remaining TB codes run upward from here toward -85.
        /// </summary>
        TB_ERROR_NO_CANDIDATE = OFFSET_TB + 1,
        TB_ERROR_LOW_INTENSITY = OFFSET_TB + 2,
        TB_ERROR_BAD_CENTER_EL = OFFSET_TB + 3,
        TB_ERROR_BAD_CENTER_AZ = OFFSET_TB + 4,
        TB_ERROR_STOPPED = OFFSET_TB + 5,
        TB_ERROR_BAD_FIT_1 = OFFSET_TB + 6,
        TB_ERROR_BAD_FIT_2 = OFFSET_TB + 7,
        TB_ERROR_BAD_FIT_3 = OFFSET_TB + 8,
        TB_ERROR_BAD_FIT_4 = OFFSET_TB + 9,
        TB_ERROR_TOO_FEW_20DB = OFFSET_TB + 10,
        /// <summary>
        /// Offset 11 is skipped, so TOO_FEW_20DB is -90 and INVERTED_PEAK is -88.
        /// </summary>
        TB_ERROR_INVERTED_PEAK = OFFSET_TB + 12,
        TB_ERROR_BAD_RANGE_STD = OFFSET_TB + 13,
        TB_ERROR_SPIRAL_TIMEOUT = OFFSET_TB + 14,
        TB_ERROR_WSCAN_TIMEOUT = OFFSET_TB + 15,

        /// <summary>
        /// Names the Comm, controller and UI parts use for the same errors. Success is 0 under
        /// every name; callers test for errors with "less than zero".
        /// </summary>
        NoError = 0,
        SUCCESS = NoError,
        ZeroSuccess = NoError,
        Success = NoError,
        None = NONE,
        Session_NotConnected = NOCONNECTION,
        Disconnected = NOCONNECTION,
        Session_Busy = DEVICEBUSY,
        Busy = DEVICEBUSY,
        GeneralSocketEerror = WRITESOCKET,
        Timeout = TIMEOUT,
        TimeOut = TIMEOUT,
        ERR_SELF_TEST_NO_RESPONSE = TIMEOUT,
        Gen_Unknown = UNKNOWN,
        ERR_UKNOWN = UNKNOWN,
        WrongTxnParm = INVALIDARG,
        WrongTransaction = UNKNOWNEVENTTYPE,
        TrackerHardware = DSPHARDWARE,
        /// <summary>
        /// An operation stopped or cancelled before it finished.
        /// </summary>
        STOP = STOPPED,
        E_STOPPED = STOPPED,
        Tracker_ManualStop = STOPPED,
        ERROR_CONTROLLER_OP_STOPPED = STOPPED,
        ErrorMetrologyInterruptedByUser = STOPPED,
        CancelCommand = STOPPED,
        clrTrackingCanceled = STOPPED,
        Aborted = STOPPED,
        ERR_SCAN_CANCEL_FAIL = STOPPED,
        UserCancelled = STOPPED,
        FunctionExecutionCanceled2 = STOPPED,
        /// <summary>
        /// ErrorBase + eMeasureCanceled is STOPPED.
        /// </summary>
        ErrorBase = NONE,
        eMeasureCanceled = STOPPED - NONE,
        /// <summary>
        /// A tooling-ball result of quality q below 50 is reported as BadDataQuality + q.
        /// </summary>
        BadDataQuality = OFFSET_TB,
        /// <summary>
        /// The instrument reported that it stopped (exit ready).
        /// </summary>
        ExitScanner = -10024,
        ERR_CALC_FAILED = -10025,
        MeasurementFailed2 = -10026,
        NotImplemented = -10027,
        SmallConfidence = -10028,
    }
}
