using System;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// This is a subclass of CalMeasView which holds the
    /// lock down targets first, followed by
    /// the verification measurements.
    /// </summary>
    public class CalMeasViewOuter : CalMeasView
    {
        /// <summary>
        /// Written as the Version attribute by XmlSerialize.
        /// </summary>
        private const int c_nVerNum = 1;

        private CalDriveFile _dfOrig; /// the originally passed in drive file as it used
        /// by the user.
        private int _nLockDownCount; /// the number of lock down measurements
        private int _numMeasurements = 9; /// the number of verification measurements
        /// it can be 6 or 9, initialized to be 9

        public CalMeasViewOuter(CalibrationData calData, int numMeasurements) : base(calData)
        {
            _numMeasurements = numMeasurements;
        }

        /// <summary>
        /// creates new CalDriveFile object and make the new object
        /// the parent of this cal. The original driveFile is kept so
        /// that we can copy over the measurements when we do proper filtering
        /// correspond to the way the user want to view the results
        /// </summary>
        /// <param name="df"></param>
        public override void Init(CalDriveFile df)
        {
            // _dfOrig keeps every measurement of the passed file, because InnerViewTargets and
            // InitializeTargetsFromPairs index into the full list. _driveFile is the copy that
            // gets trimmed.
            _dfOrig = new CalDriveFile(df);
            _driveFile = new CalDriveFile(df);
            if (df != null)
            {
                // Remove everything but the first four measurements.
                if (_driveFile.Measurements.Count > 4)
                {
                    // Keeps at most the first four as lock-down targets. A file with fewer keeps
                    // all of them, so the lock-down count is 0 to 4.
                    _driveFile.Measurements.RemoveRange(4, _driveFile.Measurements.Count - 4);
                }

                // Set the lock down messages
                foreach (CalDriveFileMeasurement lockDownMeas in _driveFile.Measurements)
                {
                    lockDownMeas.TargetName = ClrUI.GetLocalStr("LockDown") + " " + lockDownMeas.TargetName;
                }


                // Taken after trimming and before any verification target is added. Every later
                // index into Targets is offset by this count.
                _nLockDownCount = _driveFile.Measurements.Count;
                // Each verification measurement adds four targets, so 9 measurements append 36.
                // Names run 1a, 1b, 2a, 2b within each group. For example, i = 5 gives "Tb 2-1b"
                // and i = 6 gives "Tb 2-2a".
                for (int i = 0; i < _numMeasurements * 4; i++)
                {
                    CalDriveFileMeasurement measurement = new CalDriveFileMeasurement();
                    measurement.DriveFile = _driveFile;

                    measurement.TargetType = TargetType.TargetPointRadii;
                    measurement.FrontSite = true;

                    int y = (i / 4) + 1;
                    int x = ((i / 2) % 2) + 1;
                    int i2 = i % 2;
                    measurement.TargetName = 
                        ClrUI.GetLocalStr("Tb") + " " + y.ToString() 
                            + "-" + x.ToString() + (i2 == 0 ? "a" : "b");
                    // Added after the lock-down entries, so verification targets start at index
                    // LockDownCount.
                    Targets.Measurements.Add(measurement);
                }

                Targets.Reset();
            }
        }

        public int LockDownCount
        {
            get { return _nLockDownCount; }
        }

        /// <summary>
        /// Returns the lock down measurements from the Targets measurement array.
        /// </summary>
        public CalDriveFileMeasurement[] LockDownTargets
        {
            get
            {
                // The array is new, but its elements are the same objects held in Targets.
                var lockDownMeasurements = new CalDriveFileMeasurement[LockDownCount];

                for (int i = 0; i < LockDownCount; i++)
                {
                    lockDownMeasurements[i] = Targets.Measurements[i];
                }

                return lockDownMeasurements;
            }
        }

        /// <summary>
        /// Returns the original drive file's measurement array (all of them).
        /// </summary>
        public CalDriveFileMeasurement[] InnerViewTargets
        {
            get
            {
                // Returns a new array on each call, holding all original measurements and not only
                // the first four.
                return _dfOrig.Measurements.ToArray();
            }
        }

        /// <summary>
        /// Initializes the Targets measurement array from the two pairs.  The
        /// lock down measurements are left alone.  Target names are kept.
        /// </summary>
        /// <param name="pair1"></param>
        /// <param name="pair2"></param>
        public void InitializeTargetsFromPairs(int[] pair1, int[] pair2)
        {
            // Every group gets the same four sources: slots a and b from pair1, and the next two
            // from pair2. Both arrays need two valid indices into the original file. Targets must
            // hold LockDownCount + 4 * _numMeasurements entries.
            for (int i = 0; i < _numMeasurements; i++)
            {
                // Names are saved before CopyFrom and put back after it, so each slot keeps its Tb
                // label.
                string aStrMeasName = Targets.Measurements[i * 4 + _nLockDownCount].TargetName;
                string bStrMeasName = Targets.Measurements[i * 4 + 1 + _nLockDownCount].TargetName;
                string cStrMeasName = Targets.Measurements[i * 4 + 2 + _nLockDownCount].TargetName;
                string dStrMeasName = Targets.Measurements[i * 4 + 3 + _nLockDownCount].TargetName;

                Targets.Measurements[i * 4 + _nLockDownCount].CopyFrom(_dfOrig.Measurements[pair1[0]]);
                Targets.Measurements[i * 4 + 1 + _nLockDownCount].CopyFrom(_dfOrig.Measurements[pair1[1]]);
                Targets.Measurements[i * 4 + 2 + _nLockDownCount].CopyFrom(_dfOrig.Measurements[pair2[0]]);
                Targets.Measurements[i * 4 + 3 + _nLockDownCount].CopyFrom(_dfOrig.Measurements[pair2[1]]);

                Targets.Measurements[i * 4 + _nLockDownCount].TargetName = aStrMeasName;
                Targets.Measurements[i * 4 + 1 + _nLockDownCount].TargetName = bStrMeasName;
                Targets.Measurements[i * 4 + 2 + _nLockDownCount].TargetName = cStrMeasName;
                Targets.Measurements[i * 4 + 3 + _nLockDownCount].TargetName = dStrMeasName;
            }

            // Only the verification entries are re-parented and reset. The lock-down entries keep
            // their state.
            for (int i = _nLockDownCount; i < Targets.Measurements.Count; i++)
            {
                Targets.Measurements[i].DriveFile = Targets;
                Targets.Measurements[i].Reset();
            }
        }

        /// <summary>
        /// Adds an additional attribute to the xml data
        /// to indicate number of measurements.
        /// </summary>
        /// <param name="xw"></param>
        public override void XmlSerialize(System.Xml.XmlWriter xw)
        {
            // The element name must match the one XmlDeserialize checks for.
            xw.WriteStartElement("ClrCalMeasViewOuter");
            xw.WriteAttributeString("Version", Version.ToString());
            xw.WriteAttributeString("NumMeasurements", _numMeasurements.ToString());
            // Saved so the index offset can be restored without running Init.
            xw.WriteAttributeString("LockDownCount", LockDownCount.ToString());
            base.XmlSerialize(xw);
            xw.WriteEndElement();
        }

        /// <summary>
        /// Reads back the additional attribute indicating number
        /// of measurements.
        /// </summary>
        /// <param name="xr"></param>
        public override void XmlDeserialize(System.Xml.XmlReader xr)
        {
            // The reader must already be on the start element. Anything else throws.
            if (xr.NodeType == System.Xml.XmlNodeType.Element && xr.Name == "ClrCalMeasViewOuter")
            {
                xr.MoveToAttribute("Version"); int nVersion = int.Parse(xr.Value,
                    System.Globalization.CultureInfo.InvariantCulture);
                xr.MoveToAttribute("NumMeasurements"); _numMeasurements = int.Parse(xr.Value,
                    System.Globalization.CultureInfo.InvariantCulture);
                xr.MoveToAttribute("LockDownCount"); _nLockDownCount = int.Parse(xr.Value,
                    System.Globalization.CultureInfo.InvariantCulture);
                // Moves past the start tag so the base class reads its own content.
                xr.Read();
            }
            else
            {
                throw new Exception("Invalid XML Encountered in ClrCalMeasViewOuter");
            }

            base.XmlDeserialize(xr);
            // Consumes the end tag written by XmlSerialize.
            xr.ReadEndElement();
        }

        /// <summary>
        /// version info
        /// </summary>
        public int Version
        {
            get { return c_nVerNum; }
        }
    }
}
