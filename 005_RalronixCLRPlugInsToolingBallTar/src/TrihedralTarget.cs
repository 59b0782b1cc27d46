/*
 * Simulates measuring a trihedral target at each point of an InputGeometryPointGroup. BeginExecute
 * walks the points, emitting four status messages and one progress event per point. The progress
 * event carries a frame built from that point. After the loop, it sends a completion status and
 * then a finished event with an empty output geometry, so results reach listeners only through
 * OnTargetProgress. The target has no settings, and _bExecuting blocks input changes during a run.
 */
using System;

namespace Ralronix.CLR.PlugIns.ToolingBallTargetPlugIn
{
    public class TrihedralTarget : Controller.ITarget
    {
        #region Private fields
        /// <summary>
        /// Created on first access to TargetDescriptor and shared by all instances of this class.
        /// </summary>
        private static TrihedralTargetDescriptor s_desc;
        private Controller.InputGeometryPointGroup _inputPoints;
        private bool _bExecuting;
        #endregion

        #region ITarget Members

        public event EventHandler<Controller.TargetStatusEventArgs> OnTargetStatus;
        public event EventHandler<Controller.TargetOutputGeometry> OnTargetProgress;
        public event EventHandler<Controller.TargetOutputGeometry> OnTargetFinished;

        public Controller.ITargetDescriptor TargetDescriptor
        {
            get 
            {
                if (null == s_desc) {
                    s_desc = new TrihedralTargetDescriptor();
                }
                return s_desc;
            }
        }

        /// <summary>
        /// Synchronous and ignores its controller argument. An empty point group sends only the
        /// completion status and the finished event.
        /// </summary>
        public void BeginExecute(Controller.ClrController controller)
        {
            try {
                _bExecuting = true;

                if (null == _inputPoints) {
                    throw new Exception(Localizer.GetLocalStr("InvalidInput"));
                }

                int n = 1;
                // Each point yields four status messages and one progress event, always in the
                // same order, each given the 1-based index and the point count.
                foreach (ArcSecond.Gemini.MathLibCS.AzElRange loc in _inputPoints.Points) {
                    
                    SendStatus(String.Format(System.Globalization.CultureInfo.CurrentCulture, Localizer.GetLocalStr("MovingToTri"), n, _inputPoints.Points.Count));
                    
                    SendStatus(String.Format(System.Globalization.CultureInfo.CurrentCulture, Localizer.GetLocalStr("MovedToTri"), n, _inputPoints.Points.Count));
                    
                    SendStatus(String.Format(System.Globalization.CultureInfo.CurrentCulture, Localizer.GetLocalStr("MeasuringTri"), n, _inputPoints.Points.Count));
                    // The transformation takes the point with three zero values, and the quality
                    // is fixed at 100.0.
                    SendMeasurement(new ArcSecond.Gemini.MathLibCS.AsiABGTransformationMatrix(loc, 0.0, 0.0, 0.0), 100.0);
                    
                    SendStatus(String.Format(System.Globalization.CultureInfo.CurrentCulture, Localizer.GetLocalStr("MeasuredTri"), n, _inputPoints.Points.Count));
                    
                    ++n;
                }
                
                // This format receives only the point count, not an index.
                SendStatus(String.Format(System.Globalization.CultureInfo.CurrentCulture, Localizer.GetLocalStr("CompletedMeasurement"), _inputPoints.Points.Count));
                // Sent after all progress events; it carries an empty TargetOutputGeometry because
                // the frames have already been sent.
                SendFinished();
            }
            finally {
                // Cleared even when a missing input or an event handler throws, so later
                // InputGeometry assignments are accepted.
                _bExecuting = false;
            }
        }

        public bool IsExecuting { get { return _bExecuting; } }
        
        // Cancel doesn't do anything useful in this example...
        public void CancelExecution() { 
        }

        /// <summary>
        /// There are no settings to restore, so this does nothing, even during a run.
        /// </summary>
        public void Reset() {
        }

        public Controller.TargetInputGeometry InputGeometry
        {
            get { return _inputPoints; }
            set {
                if (_bExecuting) {
                    throw new Exception(Localizer.GetLocalStr("CannotChangePropertiesWhileExecuting"));
                }

                if (null != value) {
                    // Accepts InputGeometryPointGroup or a subclass; this rejection uses a
                    // different message key than the example targets.
                    if (typeof(Controller.InputGeometryPointGroup).IsAssignableFrom(value.GetType()) == false) {
                        throw new Exception(Localizer.GetLocalStr("InvalidInputGeometryType"));
                    }
                    _inputPoints = value as Controller.InputGeometryPointGroup;
                }
                else {
                    _inputPoints = null;
                }
            }
        }

        /// <summary>
        /// Silently ignores any name and value, so a caller gets no error for unknown settings.
        /// </summary>
        public void SetSettingValue(string strName, object value)
        {
        }

        /// <summary>
        /// Throws for every name, matching the absence of settings.
        /// </summary>
        public object GetSettingValue(string strName)
        {
            throw new Exception(Localizer.GetLocalStr("UnknownProperty"));
        }

        #endregion

        #region Private Methods

        private void SendStatus(string str)
        {
            if (null != OnTargetStatus) {
                OnTargetStatus(this, new Ralronix.CLR.Controller.TargetStatusEventArgs(str));
            }
        }

        /// <summary>
        /// Builds the output only when a progress handler is attached; each event holds exactly one
        /// frame.
        /// </summary>
        private void SendMeasurement(ArcSecond.Gemini.MathLibCS.AsiABGTransformationMatrix tfm, double rQual)
        {
            if (null != OnTargetProgress) {
                Controller.FrameOutputGeometry progress = new Controller.FrameOutputGeometry();

                progress.Frames.Add(new Controller.FrameQuality(tfm, rQual));
                OnTargetProgress(this, progress);
            }
        }

        private void SendFinished()
        {
            if (null != OnTargetFinished) {
                OnTargetFinished(this, new Controller.TargetOutputGeometry());
            }
        }

        #endregion
    }
}
