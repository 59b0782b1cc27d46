using System;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// Event args for the MeasureViewMessage is now a class
    /// which can also carry the message type information
    /// </summary>
    public class MeasureViewStatusEventArgs : EventArgs
    {
        public MeasureView.State State;
        public bool UserCancel;
        public bool TimedOut;
        /// <summary>
        /// No member has the value 0, so default(PriorityCode) is not a named value.
        /// </summary>
        public enum PriorityCode : int
        {
            Error = -1,
            Normal = 1,
            Success = 2,
            UserInteractionRequired = 3
        }
        // The last set error may be inadicative of the current error condition, but usign this error code should
        // always be enough.
        public ClrError ErrorCode = ClrError.ERR_UKNOWN;
        public bool NewData;

        public PriorityCode Priority = PriorityCode.Normal;

        public string StatusMessage = "";
        public int MeasurementNumber = -1;

        public MeasureViewStatusEventArgs(string strMsg, MeasureView.State state, int nMeasNum, bool bUserCancel,
                                          bool bTimedOut,
                                          ClrError err, PriorityCode priority, bool newData)
        {
            StatusMessage = strMsg;
            State = state;
            MeasurementNumber = nMeasNum;
            UserCancel = bUserCancel;
            TimedOut = bTimedOut;
            ErrorCode = err;
            Priority = priority;
            NewData = newData;
        }

        /// <summary>
        /// Returns the message, so the args display directly wherever they are turned into a
        /// string.
        /// </summary>
        public override string ToString()
        {
            return StatusMessage;
        }
    }
}
