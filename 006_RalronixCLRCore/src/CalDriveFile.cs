using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ArcSecond.Gemini.MathLibCS;

namespace Ralronix.CLR.Core
{
    /// <summary>
    /// The targets of one calibration view with the part-to-instrument transform used to drive to
    /// their nominal points.
    /// 
    /// Drive-file text (Load): one target per line, fields separated by blanks or tabs:
    ///   Name  Type  X  Y  Z  SearchRadius  Sight
    /// Type is a TargetType name or number (Trihedral, ToolingBall, ...), X Y Z the nominal point
    /// and SearchRadius in metres (invariant culture), Sight F (front) or B (back). Blank lines
    /// and lines starting with # are skipped. Example:
    ///   # name type x y z radius sight
    ///   T1  Trihedral    0.0  0.0  3.0  0.0   F
    ///   B1  ToolingBall  1.2  0.3  2.1  0.01  F
    ///   B1  ToolingBall  1.2  0.3  2.1  0.01  B
    /// </summary>
    public class CalDriveFile
    {
        private List<CalDriveFileMeasurement> _measurements = new List<CalDriveFileMeasurement>();
        private AsiABGTransformationMatrix _transform = new AsiABGTransformationMatrix();

        public CalDriveFile()
        {
        }

        /// <summary>Deep copy; a null file gives an empty one.</summary>
        public CalDriveFile(CalDriveFile df)
        {
            if (df == null)
            {
                return;
            }
            _transform = new AsiABGTransformationMatrix(df.Transform);
            foreach (CalDriveFileMeasurement m in df.Measurements)
            {
                CalDriveFileMeasurement copy = new CalDriveFileMeasurement(m);
                copy.DriveFile = this;
                _measurements.Add(copy);
            }
        }

        public List<CalDriveFileMeasurement> Measurements
        {
            get { return _measurements; }
        }

        public AsiABGTransformationMatrix Transform
        {
            get { return _transform; }
            set { _transform = value; }
        }

        /// <summary>Forgets every measurement; the targets stay.</summary>
        public void Reset()
        {
            foreach (CalDriveFileMeasurement m in _measurements)
            {
                m.Reset();
            }
        }

        /// <summary>Replaces the targets by those of a drive file (format above).</summary>
        public void Load(string strFileName)
        {
            using (StreamReader sr = new StreamReader(strFileName))
            {
                Load(sr);
            }
        }

        public void Load(TextReader tr)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            _measurements.Clear();
            string strLine;
            int nLine = 0;
            while ((strLine = tr.ReadLine()) != null)
            {
                nLine++;
                strLine = strLine.Trim();
                if (strLine.Length == 0 || strLine.StartsWith("#"))
                {
                    continue;
                }
                string[] f = strLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length != 7)
                {
                    throw new FormatException(string.Format("Drive file line {0}: 7 fields expected (name type x y z radius F/B)", nLine));
                }
                CalDriveFileMeasurement m = new CalDriveFileMeasurement();
                m.DriveFile = this;
                m.TargetName = f[0];
                m.TargetType = (TargetType)Enum.Parse(typeof(TargetType), f[1], true);
                m.PointNom = new AsiPoint3D(double.Parse(f[2], ci), double.Parse(f[3], ci), double.Parse(f[4], ci));
                m.SearchRadius = double.Parse(f[5], ci);
                m.FrontSite = !f[6].StartsWith("B", StringComparison.OrdinalIgnoreCase);
                _measurements.Add(m);
            }
        }
    }
}
