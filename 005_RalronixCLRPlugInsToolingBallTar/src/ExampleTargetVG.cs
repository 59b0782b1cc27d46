/*
 * Works like the point-to-point target, but takes an InputGeometryVectorGroup and turns each of
 * its vectors into one quality vector. A caller assigns InputGeometry, optionally adjusts the
 * eight named settings, and calls BeginExecute. Execution reports one status line per vector
 * through OnTargetStatus and then delivers all results at once through OnTargetFinished. Both
 * events run synchronously on the calling thread. The shared _bExecuting flag blocks input and
 * setting changes during a run, and a finally block clears it whether the run succeeds or throws.
 */
using System;

namespace Ralronix.CLR.PlugIns.ToolingBallTargetPlugIn
{
    public class ExampleTargetVG : Controller.ITarget
    {
        /// <summary>
        /// One descriptor is created lazily and is shared across all instances of this class.
        /// </summary>
        private static ExampleTargetDescriptorVG s_desc;
        private Controller.InputGeometryVectorGroup _inputPoints;
        private bool _bExecuting;

        #region Properties

        private double _rVal = 1.0;
        private double _rLen = 2.0;
        private double _rAng = 3.0;
        private double _rTemp = 4.0;
        private double _rPressure = 5.0;
        private bool _bBool = true;
        private int _nInt = 123;
        private string _strStr = "Blah";

        #endregion

        #region ITarget Members

        public event EventHandler<Controller.TargetStatusEventArgs> OnTargetStatus;
        public event EventHandler<Controller.TargetOutputGeometry> OnTargetProgress;
        public event EventHandler<Controller.TargetOutputGeometry> OnTargetFinished;

        public Controller.ITargetDescriptor TargetDescriptor
        {
            get
            {
                if (null == s_desc)
                {
                    s_desc = new ExampleTargetDescriptorVG();
                }
                return s_desc;
            }
        }

        /// <summary>
        /// Blocks until every vector is processed; the controller parameter is never used here.
        /// With an empty Vectors collection, no status is sent, but the finished event still
        /// carries an empty result.
        /// </summary>
        public void BeginExecute(Ralronix.CLR.Controller.ClrController controller)
        {
            try
            {
                _bExecuting = true;

                // Missing input fails the run. The finally below still resets the flag, so the
                // target can be given input and run again.
                if (null == _inputPoints)
                {
                    throw new Exception(Localizer.GetLocalStr("InvalidInput"));
                }

                int n = 1;
                Controller.VectorOutputGeometry vod = new Controller.VectorOutputGeometry();
                // Despite the loop variable's name, each element is a single AzElRangeVector, not
                // an array.
                foreach (Ralronix.CLR.Core.AzElRangeVector posePair in _inputPoints.Vectors)
                {
                    // Passes the 1-based position and the collection size; for example, with four
                    // vectors, the first call passes 1 and 4.
                    SendStatus(String.Format(System.Globalization.CultureInfo.CurrentCulture, Localizer.GetLocalStr("ExecExampleN"), n, _inputPoints.Vectors.Count));
                    // Copies the vector's two endpoints, Point and Point2, into a result entry
                    // with a constant quality of 100.0.
                    vod.Vectors.Add(new Core.AzElRangeVectorQuality(posePair.Point, posePair.Point2, 100.0));
                    ++n;
                }

                // Only reached if the loop finishes, so a failure partway through delivers no
                // partial results.
                SendFinished(vod);
            }
            finally
            {
                _bExecuting = false;
            }
        }

        public bool IsExecuting { get { return _bExecuting; } }

        // Cancel doesn't do anything useful in this example...
        public void CancelExecution()
        {
        }

        /// <summary>
        /// Applies every descriptor default via SetSettingValue. This throws if a descriptor name
        /// has no matching case or if a default's boxed type differs from the cast, and any
        /// settings handled before the failure keep their new values.
        /// </summary>
        public void Reset()
        {
            if (_bExecuting)
            {
                throw new Exception(Localizer.GetLocalStr("CannotChangePropertiesWhileExecuting"));
            }

            // TargetDescriptor is used rather than s_desc so the descriptor is created if it does
            // not exist yet.
            foreach (Controller.SettingDescriptor desc in TargetDescriptor.Settings)
            {
                SetSettingValue(desc.Name, desc.DefaultValue);
            }
        }

        public Ralronix.CLR.Controller.TargetInputGeometry InputGeometry
        {
            get { return _inputPoints; }
            set
            {
                if (_bExecuting)
                {
                    throw new Exception(Localizer.GetLocalStr("CannotChangePropertiesWhileExecuting"));
                }

                if (null != value)
                {
                    // Any InputGeometryVectorGroup or derived type passes; any other geometry is
                    // rejected with an exception.
                    if (typeof(Controller.InputGeometryVectorGroup).IsAssignableFrom(value.GetType()) == false)
                    {
                        throw new Exception(Localizer.GetLocalStr("InvalidInputGeometryTypeGeneral"));
                    }
                    _inputPoints = value as Controller.InputGeometryVectorGroup;
                }
                else
                {
                    _inputPoints = null;
                }
            }
        }

        public void SetSettingValue(string strName, object value)
        {
            if (_bExecuting)
            {
                throw new Exception(Localizer.GetLocalStr("CannotChangePropertiesWhileExecuting"));
            }

            // Each cast unboxes, so the boxed type must match exactly: a boxed float for
            // "LengthSetting" throws InvalidCastException. The "StringSetting" case is the only
            // one that accepts null.
            switch (strName)
            {
                case "DoubleSetting": _rVal = (double)value; break;
                case "LengthSetting": _rLen = (double)value; break;
                case "AngleSetting": _rAng = (double)value; break;
                case "TemperatureSetting": _rTemp = (double)value; break;
                case "PressureSetting": _rPressure = (double)value; break;
                case "BooleanSetting": _bBool = (bool)value; break;
                case "IntegerSetting": _nInt = (int)value; break;
                case "StringSetting": _strStr = (string)value; break;
                default: throw new Exception(Localizer.GetLocalStr("UnknownProperty"));
            }
        }

        /// <summary>
        /// Returns the field boxed, is readable while executing, and throws on any unrecognised
        /// name.
        /// </summary>
        public object GetSettingValue(string strName)
        {
            switch (strName)
            {
                case "DoubleSetting": return _rVal;
                case "LengthSetting": return _rLen;
                case "AngleSetting": return _rAng;
                case "TemperatureSetting": return _rTemp;
                case "PressureSetting": return _rPressure;
                case "BooleanSetting": return _bBool;
                case "IntegerSetting": return _nInt;
                case "StringSetting": return _strStr;
                default: throw new Exception(Localizer.GetLocalStr("UnknownProperty"));
            }
        }

        #endregion

        #region Private Methods

        private void SendStatus(string str)
        {
            if (null != OnTargetStatus)
            {
                OnTargetStatus(this, new Ralronix.CLR.Controller.TargetStatusEventArgs(str));
            }
        }

        /// <summary>
        /// Skips the call when nothing is subscribed, so results from a run with no listener are
        /// discarded.
        /// </summary>
        private void SendFinished(Controller.VectorOutputGeometry vod)
        {
            if (null != OnTargetFinished)
            {
                OnTargetFinished(this, vod);
            }
        }

        #endregion
    }

}
