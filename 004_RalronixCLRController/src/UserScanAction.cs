/*
 * Runs a user-defined set of scan lines as one grouped controller request, keeps only returned
 * points above a required quality, and reports each batch as progress. Execute subscribes to the
 * scan-data, group-done and stop events, opens a group, sends every line and closes the group. The
 * final result is reported when the matching group-done arrives, on a stop, or at once on a send
 * failure, and each of these paths unsubscribes the handlers. Metrology mode reports the vector
 * points as received, while regular mode converts them to points with quality. SetParameters fills
 * the parameters from split text fields.
 */
using System;
using System.ComponentModel;
using Ralronix.CLR.Core;
using Ralronix.CLR.Comm;

namespace Ralronix.CLR.Controller
{
    public class UserScanAction : Action
    {
        /// <summary>
        /// Holds the group transaction ID from EndGroup, a negative error code on failure, or 0
        /// once finished or stopped.
        /// </summary>
        int _tid;
        ClrController _controller = null;
        /// <summary>
        /// All accepted points across batches, recreated on each Execute. They are stored in vector
        /// form even in regular mode.
        /// </summary>
        MList<AzElRangeVectorQuality> _actionPoints = null;
        bool _metrology;

        string _sLabel = "UserScan";
        /// <summary>
        /// Points must strictly exceed this value, so a point of quality exactly 30.0 is dropped.
        /// </summary>
        double _rRequiredQuality = 30.0;
        MList<UserScanLine> _scanLines = new MList<UserScanLine>();

        public UserScanAction(bool metrology)
        {
            _metrology = metrology;
        }

        [Description("The required quality for returned points"), 
        Category("Parameters")]
        public double RequiredQuality
        {
            get { return _rRequiredQuality; }
            set { _rRequiredQuality = value; }
        }

        [Description("The name for the results"),
        Category("Parameters")]
        public string Label
        {
            get { return _sLabel; }
            set { _sLabel = value; }
        }

        [Description("The scan lines"),
        Category("Parameters")]
        public MList<UserScanLine> ScanLines
        {
            get { return _scanLines; }
            set { _scanLines = value; }
        }

        [Description("True if a metrology scan, else a regular scan"),
        Category("Parameters")]
        public bool IsMetrology
        {
            get { return _metrology; }
            set { _metrology = value; }
        }

        public override void Execute(ClrController controller)
        {
            _controller = controller;
            _actionPoints = new MList<AzElRangeVectorQuality>();

            // With no scan lines, completion is reported immediately with a fixed error code and
            // the controller is never contacted.
            if (_scanLines.Count == 0)
            {
                ClrError err = (ClrError)(-10000);
                ActionData result;
                if (IsMetrology)
                    result = new MetrologyScanActionData(Label, _actionPoints, err, ClrController.ErrorLookup(err));
                else
                    result = new ScanActionData(Label, new MList<AzElRangeQuality>(), err, ClrController.ErrorLookup(err));
                FireEventDone(result);
                return;
            }

            // Handlers are attached before the group starts so that no early scan data or
            // completion is missed.
            controller.OnScanData += controller_OnMeasuredUserScan;
            controller.OnGroupDone += controller_OnGroupDone;
            controller.OnStop += controller_OnStop;

            _tid = _controller.StartGroup();

            if (_tid > 0)
            {
                int lineError = 0;
                // Sending stops at the first rejected line. EndGroup is still called, and the
                // line's error code then replaces the group ID so the failure branch below reports
                // it.
                foreach (UserScanLine scanLine in _scanLines)
                {
                    int rc = _controller.ScanLine(scanLine.ConvertTo(_metrology));
                    if (rc < 0)
                    {
                        lineError = rc;
                        break;
                    }
                }

                _tid = _controller.EndGroup();
                if (lineError < 0)
                    _tid = lineError;
            }

            if (_tid < 0)
            {
                controller.OnScanData -= controller_OnMeasuredUserScan;
                controller.OnGroupDone -= controller_OnGroupDone;
                controller.OnStop -= controller_OnStop;
                ClrError err = (ClrError)_tid;
                ActionData result;
                if (IsMetrology)
                    result = new MetrologyScanActionData(Label, _actionPoints, err, ClrController.ErrorLookup(err));
                else
                    result = new ScanActionData(Label, new MList<AzElRangeQuality>(), err, ClrController.ErrorLookup(err));
                FireEventDone(result);
            }
        }

        /// <summary>
        /// Any stop event aborts the scan, whatever its transaction. Metrology mode reports the
        /// points gathered so far, while regular mode reports an empty list.
        /// </summary>
        void controller_OnStop(object sender, ClrEventArgs e)
        {
            _tid = 0;

            if (_controller != null)
            {
                _controller.OnScanData -= controller_OnMeasuredUserScan;
                _controller.OnGroupDone -= controller_OnGroupDone;
                _controller.OnStop -= controller_OnStop;
            }

            ActionData actionData;
            if (IsMetrology)
                actionData = new MetrologyScanActionData(Label, _actionPoints, ClrError.Aborted, ClrController.ErrorLookup(ClrError.Aborted));
            else
                actionData = new ScanActionData(Label, new MList<AzElRangeQuality>(), ClrError.Aborted, ClrController.ErrorLookup(ClrError.Aborted));

            FireEventDone(actionData);
        }

        /// <summary>
        /// Failed or empty batches are dropped without a progress event. Each accepted point goes
        /// into both the running total and the batch, and the progress event carries only the
        /// batch.
        /// </summary>
        void controller_OnMeasuredUserScan(object sender, ClrEventArgsTxn<TxnClrScanData> e)
        {
            if (!e.Success || e.Txn == null || e.Txn.ScanData == null)
                return;

            ActionData actionData;

            if (IsMetrology)
            {
                MList<AzElRangeVectorQuality> ap = new MList<AzElRangeVectorQuality>();
                foreach (AzElRangeVectorQuality next in e.Txn.ScanData)
                {
                    if (next.Quality > _rRequiredQuality)
                    {
                        _actionPoints.Add(next);
                        ap.Add(next);
                    }
                }
                actionData = new MetrologyScanActionData(Label, ap, e.Error.ErrorCode, e.Error.ErrorString);
            }
            else
            {
                MList<AzElRangeQuality> ap = new MList<AzElRangeQuality>();
                foreach (AzElRangeVectorQuality next in e.Txn.ScanData)
                {
                    if (next.Quality > _rRequiredQuality)
                    {
                        // The total keeps the original vector point, while the batch gets a
                        // converted copy.
                        AzElRangeQuality newPoint = new AzElRangeQuality(next.Point, next.Quality);
                        _actionPoints.Add(next);
                        ap.Add(newPoint);
                    }
                }
                actionData = new ScanActionData(Label, ap, e.Error.ErrorCode, e.Error.ErrorString);
            }

            FireEventProgress(actionData);
        }

        /// <summary>
        /// Only the completion matching the ID from EndGroup finishes the action. In regular mode
        /// the final list is rebuilt from all points accumulated.
        /// </summary>
        void controller_OnGroupDone(object sender, ClrEventArgs e)
        {
            if (_tid == e.TransID)
            {
                _tid = 0;

                if (_controller != null)
                {
                    _controller.OnScanData -= controller_OnMeasuredUserScan;
                    _controller.OnGroupDone -= controller_OnGroupDone;
                    _controller.OnStop -= controller_OnStop;
                }

                ActionData actionData;
                if (IsMetrology)
                {
                    actionData = new MetrologyScanActionData(Label, _actionPoints, e.Error.ErrorCode, e.Error.ErrorString);
                }
                else
                {
                    MList<AzElRangeQuality> ap = new MList<AzElRangeQuality>();
                    foreach (AzElRangeVectorQuality next in _actionPoints)
                    {
                        ap.Add(new AzElRangeQuality(next.Point, next.Quality));
                    }
                    actionData = new ScanActionData(Label, ap, e.Error.ErrorCode, e.Error.ErrorString); 
                }

                FireEventDone(actionData);
            }
        }

        /// <summary>
        /// Expects field 1 as the label, field 2 as the required quality, field 3 as the metrology
        /// flag and fields from 4 on as scan-line records; field 0 is not read. Returns false for
        /// fewer than 4 fields, a conversion error or a malformed record. Values assigned before
        /// the failure stay assigned.
        /// </summary>
        public override bool SetParameters(string[] substrs)
        {
            bool success = false;

            if (substrs.Length >= 4)
            {
                success = true;
                try
                {
                    _rRequiredQuality = Convert.ToDouble(substrs[2]);
                    _sLabel = substrs[1];
                    _metrology = Convert.ToBoolean(substrs[3]);

                    _scanLines.Clear();
                    // Walks from the end down to index 4; an empty entry stops early, so trailing
                    // entries are read first and lines are added in reverse order.
                    for (int i = substrs.Length - 1; i > 3; --i)
                    {
                        if (substrs[i] == "")
                            break;

                        string[] substrs2 = substrs[i].Split(',');
                        // A record needs the tag and at least ten values, in the form "SCAN
                        // LINE,az1,el1,r1,az2,el2,r2,spacing,stacking,decimation,doppler". Any
                        // extra values are ignored.
                        if (substrs2.Length >= 11 && substrs2[0] == "SCAN LINE")
                        {
                            double az1 = Convert.ToDouble(substrs2[1]);
                            double el1 = Convert.ToDouble(substrs2[2]);
                            double r1 = Convert.ToDouble(substrs2[3]);
                            double az2 = Convert.ToDouble(substrs2[4]);
                            double el2 = Convert.ToDouble(substrs2[5]);
                            double r2 = Convert.ToDouble(substrs2[6]);
                            double pointSpacing = Convert.ToDouble(substrs2[7]);
                            int stacking = Convert.ToInt32(substrs2[8]);
                            int decimation = Convert.ToInt32(substrs2[9]);
                            bool doppler = Convert.ToBoolean(substrs2[10]);

                            UserScanLine usl = new UserScanLine();
                            // Values arrive in user display units and are converted to internal
                            // units. Point spacing is converted as an angle, ranges as lengths.
                            usl.PointSpacing = DisplayFormat.TheInstance.UserUnitsToAngularUnits(pointSpacing);
                            usl.Azimuth1 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(az1);
                            usl.Elevation1 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(el1);
                            usl.Range1 = DisplayFormat.TheInstance.UserUnitsToLinearUnits(r1);
                            usl.Azimuth2 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(az2);
                            usl.Elevation2 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(el2);
                            usl.Range2 = DisplayFormat.TheInstance.UserUnitsToLinearUnits(r2);
                            usl.Stacking = stacking;
                            usl.Decimation = decimation;
                            usl.Doppler = doppler;
                            _scanLines.Add(usl);
                        }
                        else
                        {
                            success = false;
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    success = false;
                }
            }

            return success;

        }
    }

}
