using System;
using System.Globalization;
using ArcSecond.Gemini.MathLibCS;

namespace Ralronix.CLR.Core
{
    /// <summary>
    /// One target of a calibration drive file together with its measurement. The nominal point
    /// (Xnom, Ynom, Znom) is in part coordinates; AER and Point hold the measured position in the
    /// instrument frame. Az/El/Range are views on AER and X/Y/Z are views on Point. AER and Point
    /// are kept separately: callers that change one set the other themselves.
    /// </summary>
    public class CalDriveFileMeasurement
    {
        private AzElRange _aer = new AzElRange();
        private AsiPoint3D _point = new AsiPoint3D();
        private AsiPoint3D _pointNom = new AsiPoint3D();

        public CalDriveFile DriveFile { get; set; }
        public string TargetName { get; set; } = "";
        public TargetType TargetType { get; set; } = TargetType.ToolingBall;
        /// <summary>
        /// True for a front-sight reading. A back-sight reading is either held as the instrument
        /// gives it (El below -pi/2) or turned to the front form with this flag false.
        /// </summary>
        public bool FrontSite { get; set; } = true;
        public double SearchRadius { get; set; }
        public bool MeasurementComplete { get; set; }
        /// <summary>Measurement quality; NaN = not measured.</summary>
        public double Confidence { get; set; } = double.NaN;
        /// <summary>Head temperature at the measurement, degrees Fahrenheit; NaN = none.</summary>
        public double Temperature { get; set; } = double.NaN;

        public CalDriveFileMeasurement()
        {
        }

        /// <summary>Deep copy: AER, Point and PointNom are new objects. DriveFile is shared.</summary>
        public CalDriveFileMeasurement(CalDriveFileMeasurement other)
        {
            CopyFrom(other);
        }

        public void CopyFrom(CalDriveFileMeasurement other)
        {
            _aer = new AzElRange(other._aer);
            _point = new AsiPoint3D(other._point);
            _pointNom = new AsiPoint3D(other._pointNom);
            DriveFile = other.DriveFile;
            TargetName = other.TargetName;
            TargetType = other.TargetType;
            FrontSite = other.FrontSite;
            SearchRadius = other.SearchRadius;
            MeasurementComplete = other.MeasurementComplete;
            Confidence = other.Confidence;
            Temperature = other.Temperature;
        }

        /// <summary>Forgets the measurement; the drive-file part (name, type, nominal, sight, radius) stays.</summary>
        public void Reset()
        {
            _aer = new AzElRange();
            _point = new AsiPoint3D();
            MeasurementComplete = false;
            Confidence = double.NaN;
            Temperature = double.NaN;
        }

        public AzElRange AER
        {
            get { return _aer; }
            set { _aer = value; }
        }

        public double Az
        {
            get { return _aer.Az; }
            set { _aer.Az = value; }
        }

        public double El
        {
            get { return _aer.El; }
            set { _aer.El = value; }
        }

        public double Range
        {
            get { return _aer.Range; }
            set { _aer.Range = value; }
        }

        public AsiPoint3D Point
        {
            get { return _point; }
            set { _point = value; }
        }

        public double X
        {
            get { return _point.X; }
            set { _point.X = value; }
        }

        public double Y
        {
            get { return _point.Y; }
            set { _point.Y = value; }
        }

        public double Z
        {
            get { return _point.Z; }
            set { _point.Z = value; }
        }

        public AsiPoint3D PointNom
        {
            get { return _pointNom; }
            set { _pointNom = value; }
        }

        public double Xnom
        {
            get { return _pointNom.X; }
            set { _pointNom.X = value; }
        }

        public double Ynom
        {
            get { return _pointNom.Y; }
            set { _pointNom.Y = value; }
        }

        public double Znom
        {
            get { return _pointNom.Z; }
            set { _pointNom.Z = value; }
        }

        /// <summary>Removes the modelled pointing errors (same as Calibrate(true, pMap)).</summary>
        public void Calibrate(TMapper pMap)
        {
            Calibrate(true, pMap);
        }

        /// <summary>
        /// Applies the compensation model of pMap to AER and rebuilds Point from it.
        /// bCal true removes the modelled errors (measured -> corrected); false puts them in
        /// (true position -> what the instrument reads). The model works on the front form of the
        /// reading with face sign s = +1 front, -1 back (a back reading held as the instrument
        /// gives it is turned to the front form and back again):
        ///   dAz = s (A1 + A2 sinEl) / cosEl - (Ax sinAz + Ay cosAz) / cosEl - (X0 sinAz + Y0 cosAz) / (R cosEl)
        ///   dEl = s (A3 + A3_a2 cos2Az + A3_b2 sin2Az) + El_ElS sinEl + Ax cosAz - Ay sinAz
        ///         + (X0 cosAz - Y0 sinAz) / R + (El &lt; 0 ? C_minus sinEl : 0) + D2 (V cosEl - H sinEl) / R
        ///   dR  = D1 + D2 (H cosEl + V sinEl)
        /// with t = pi/4 - El/2, H = 2 cos t (1 - sin t), V = -sinEl - 2 sin t, the mirror-offset
        /// displacement whose sensitivity CalCalc.EvaluateInside computes. Ax/Ay and X0/Y0 follow
        /// the sensitivities of CalCalc.Evaluate_x0y0. Measured = true + d(true); the correction
        /// is solved by fixed-point iteration.
        /// </summary>
        public void Calibrate(bool bCal, TMapper pMap)
        {
            AzElRange aer = _aer;
            bool bFlip = Math.Abs(aer.El) > Math.PI / 2;
            if (bFlip)
            {
                aer = aer.Flip();
            }
            double s = (FrontSite && !bFlip) ? 1.0 : -1.0;
            double dA, dE, dR;
            double az = aer.Az, el = aer.El, range = aer.Range;
            if (bCal)
            {
                for (int i = 0; i < 5; i++)
                {
                    ModelErrors(az, el, range, s, pMap, out dA, out dE, out dR);
                    az = aer.Az - dA;
                    el = aer.El - dE;
                    range = aer.Range - dR;
                }
            }
            else
            {
                ModelErrors(az, el, range, s, pMap, out dA, out dE, out dR);
                az += dA;
                el += dE;
                range += dR;
            }
            aer = new AzElRange(az, el, range);
            if (bFlip)
            {
                aer = aer.Flip();
            }
            _aer = aer;
            _point = aer.ToAsiPoint3D();
        }

        private static void ModelErrors(double az, double el, double range, double s, TMapper m,
            out double dA, out double dE, out double dR)
        {
            double ce = Math.Cos(el), se = Math.Sin(el);
            double ca = Math.Cos(az), sa = Math.Sin(az);
            double t = Math.PI / 4 - 0.5 * el;
            double h = 2 * Math.Cos(t) * (1 - Math.Sin(t));
            double v = -se - 2 * Math.Sin(t);

            dA = s * (m.dA1 + m.dA2 * se) / ce
                - (m.dAx * sa + m.dAy * ca) / ce
                - (m.dX0 * sa + m.dY0 * ca) / (range * ce);
            dE = s * (m.dA3 + m.dA3_a2 * Math.Cos(2 * az) + m.dA3_b2 * Math.Sin(2 * az))
                + m.dEl_ElS * se + m.dAx * ca - m.dAy * sa
                + (m.dX0 * ca - m.dY0 * sa) / range
                + m.dD2 * (v * ce - h * se) / range;
            if (el < 0)
            {
                dE += m.dC_minus * se;
            }
            dR = m.dD1 + m.dD2 * (h * ce + v * se);
        }

        /// <summary>
        /// Reads one raw-log line split at tabs: View, Target, "Radians", Azimuth, Elevation, Range,
        /// Quality, X, Y, Z, H_Temperature, Type. The log has no sight column: a reading whose
        /// elevation lies beyond +-pi/2 is a back sight.
        /// </summary>
        public void ParseFromRawData(string[] strFields)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            _aer = new AzElRange(double.Parse(strFields[3], ci), double.Parse(strFields[4], ci), double.Parse(strFields[5], ci));
            Confidence = double.Parse(strFields[6], ci);
            _point = new AsiPoint3D(double.Parse(strFields[7], ci), double.Parse(strFields[8], ci), double.Parse(strFields[9], ci));
            Temperature = double.Parse(strFields[10], ci);
            TargetType = (TargetType)Enum.Parse(typeof(TargetType), strFields[11].Trim(), true);
            FrontSite = Math.Abs(_aer.El) <= Math.PI / 2;
        }

        /// <summary>One raw-log line (12 tab-separated fields, "R" numbers, the type as its number).</summary>
        public string ToRawDataString(int nView, int nTarget)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            return string.Join("\t", new string[] {
                nView.ToString(ci), nTarget.ToString(ci), "Radians",
                Az.ToString("R", ci), El.ToString("R", ci), Range.ToString("R", ci),
                Confidence.ToString("R", ci),
                X.ToString("R", ci), Y.ToString("R", ci), Z.ToString("R", ci),
                Temperature.ToString("R", ci),
                ((int)TargetType).ToString(ci) });
        }
    }
}
