/*
 * Carries one self-test status update from sender to listeners: a message, the test state, an
 * error code, cancel and timeout flags, mirror statistics, measured reference-arm values and a
 * nullable pass/fail result for each of four checks, which PassedOverall folds into one verdict.
 */
using System;
using Ralronix.CLR.Core;
using Ralronix.CLR.Comm;
using ArcSecond.Gemini.MathLibCS;

namespace Ralronix.CLR.Controller
{
    public class SelfTestStatusEventArgs : EventArgs
    {
        public string StatusMessage = "";
        public SelfTest.State State;
        /// <summary>
        /// Keeps the no-response error unless a constructor or caller sets another code.
        /// </summary>
        public ClrError ErrorCode = ClrError.ERR_SELF_TEST_NO_RESPONSE;
        public bool UserCancel;
        public bool TimedOut;

        public AsiStat MirrorRangeStat;
        public AsiStat MirrorQualityStat;
        public SelfTestConstants Constants;

        /// <summary>
        /// NaN marks a reference-arm value that has not been filled in.
        /// </summary>
        public double RefArmLength = Double.NaN;
        public double RefArmQuality = Double.NaN;

        /// <summary>
        /// Null means that check has no result yet; true or false is its outcome.
        /// </summary>
        public bool? PassedRefArmQuality = null;
        public bool? PassedMirrorOffsetDelta = null;
        public bool? PassedMirrorOffsetStdDev = null;
        public bool? PassedMirrorMeanQuality = null;

        // null until every individual check has a result
        public bool? PassedOverall {
            get {
                if (PassedRefArmQuality == null || PassedMirrorOffsetDelta == null || PassedMirrorOffsetStdDev == null || PassedMirrorMeanQuality == null)
                    return null;
                else if ((bool)PassedRefArmQuality && (bool)PassedMirrorOffsetDelta && (bool)PassedMirrorOffsetStdDev && (bool)PassedMirrorMeanQuality)
                    return true;
                else
                    return false;
            }
        }

        public SelfTestStatusEventArgs(string strMsg, SelfTest.State state, bool bUserCancel, bool bTimedOut, ClrError err)
        {
            StatusMessage = strMsg;
            State = state;
            ErrorCode = err;
            UserCancel = bUserCancel;
            TimedOut = bTimedOut;
        }

        public override string ToString() { return StatusMessage; }
    }
}
