using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using Obratec.DataBinding;

using Obratec.CoreLaser.Lasers;
using Obratec.CoreLaser.Lasers.ParallelProjectors;

using Obratec.CoreLaser.Projection;
using Obratec.CoreLaser.Projection.Projection2D;
using Obratec.CoreLaser.Projection.Projection2D.Controls;
using Obratec.CoreLaser.Projection.Projection3D;

using Obratec.CoreLaser.Targets;
using Obratec.Coordinates;

namespace MiraTro
{
    /// <summary>
    /// A display context: the leased lasers of one host context, with what the host sets on it
    /// (parent frames, tolerances, search settings, calibration and drift targets) and the jobs
    /// ProjectionInteractor forwards to it. The display list itself and its distribution to the
    /// lasers are DisplayContext's.
    /// </summary>
    public class ProjectorSet : DisplayContext
    {
        /// <summary>
        /// The host's context ID. ProjectionInteractor reports it as a double, so it should be a
        /// number.
        /// </summary>
        public string name = "";
        /// <summary>
        /// One entry per laser, in set order.
        /// </summary>
        public string[] parentFrameNames = new string[0];
        /// <summary>
        /// Worst calibration error (galvo units) up to which a laser still gets polygons; 0 means
        /// no limit.
        /// </summary>
        public double polygonErrorTolerance = 0.0;
        public double autoFocusDistanceTolerance = 0.0;

        private ProjectionInteractor owner;

        private double textErrorTolerance = 0.0;
        private double menuErrorTolerance = 0.0;
        /// <summary>
        /// Drift and calibration limits in galvo units; calTolerance is also the upper
        /// specification limit of TargetCheck's Cpk.
        /// </summary>
        private double driftTolerance = 25.0;
        private double calTolerance = 25.0;
        private bool slowScan = false;
        private double searchBoxRadius = 0.0;
        private double estimatedDistance = 0.0;
        private bool ignoreFailedAutoCal = false;
        private bool autoUpdateTransforms = true;

        /// <summary>
        /// Keyed by serial: ignore-poor-position-reference flags, the calibration and drift point
        /// lists last given, the drift targets, the transform applied to calibration points, the
        /// worst drift error seen, and the area cursor on show.
        /// </summary>
        private Hashtable ignorePoorPosRef = new Hashtable();
        private Hashtable calPoints = new Hashtable();
        private Hashtable driftPoints = new Hashtable();
        private Hashtable driftTargets = new Hashtable();
        private Hashtable calTransforms = new Hashtable();
        private Hashtable driftErrors = new Hashtable();
        private Hashtable areaCursors = new Hashtable();

        private DriftChecker driftChecker;
        /// <summary>
        /// Held while a laser is calibrated or checked, so the drift checker's timer thread and the
        /// host's calls do not calibrate the same laser at once.
        /// </summary>
        private object calibrationLock = new object();

        public ProjectorSet(ProjectionInteractor owner)
        {
            this.owner = owner;
            this.driftChecker = new DriftChecker(this);
        }

        public DriftChecker DriftChecker
        {
            get { return driftChecker; }
        }

        #region Identity and setup
        /// <summary>
        /// The name of the frame the laser's coordinates are given in; "" for a serial not in the
        /// set.
        /// </summary>
        public string GetParentFrameName(string serial)
        {
            int i = IndexOf(serial);
            if (i < 0 || i >= parentFrameNames.Length)
                return "";
            return parentFrameNames[i];
        }

        public string[] GetProjectorNames()
        {
            string[] names = new string[this.Count];
            for (int i = 0; i < this.Count; i++)
            {
                names[i] = this[i].Laser2D.SerialNumber;
            }
            return names;
        }

        /// <summary>
        /// True when the list holds exactly this set's serials, in any order. An empty list stands
        /// for "all projectors" and matches any set that holds a laser.
        /// </summary>
        public bool Matches(ArrayList serials)
        {
            if (serials.Count <= 0)
                return this.Count > 0;
            if (serials.Count != this.Count)
                return false;
            foreach (object s in serials)
            {
                if (!VerifyProjector(s as string))
                    return false;
            }
            return true;
        }

        public bool VerifyProjector(string serial)
        {
            return IndexOf(serial) >= 0;
        }

        private int IndexOf(string serial)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Laser2D.SerialNumber == serial)
                    return i;
            }
            return -1;
        }

        private ITargetsBasedSystem TargetSystem(string serial)
        {
            int i = IndexOf(serial);
            if (i < 0)
                return null;
            return this[i].Laser2D as ITargetsBasedSystem;
        }

        /// <summary>
        /// Context ID as the events carry it; 0 for a name that is not a number.
        /// </summary>
        private double ContextID
        {
            get
            {
                double id;
                return double.TryParse(name, NumberStyles.Float, CultureInfo.InvariantCulture, out id) ? id : 0;
            }
        }

        /// <summary>
        /// Readies the set for projection: every laser must be a targets-based projector; the
        /// search settings go to each, the drift checker starts with its intervals and the display
        /// list is distributed once. False for an empty set.
        /// </summary>
        public bool Setup()
        {
            if (this.Count <= 0)
                return false;

            for (int i = 0; i < this.Count; i++)
            {
                if (!(this[i].Laser2D is ITargetsBasedSystem))
                    return false;
                ApplySearchSettings(this[i].Laser2D);
            }
            driftChecker.Start();
            Redistribute();
            return true;
        }

        private void ApplySearchSettings(ILaser2D laser)
        {
            ParallelProjector pj = laser as ParallelProjector;
            if (pj == null)
                return;
            pj.SlowScan = slowScan;
            if (searchBoxRadius > 0)
                pj.SearchBoxRadius = searchBoxRadius;
            if (estimatedDistance > 0)
                pj.EstimatedDistance = estimatedDistance;
        }

        /// <summary>
        /// Runs the display list through the distributor again, so lasers whose model changed
        /// gain or lose their share.
        /// </summary>
        private void Redistribute()
        {
            this.DisplayList.BeginUpdate();
            this.DisplayList.EndUpdate();
        }

        /// <summary>
        /// A laser's model or transform changed: its share of the display list is worked out
        /// again.
        /// </summary>
        public void LaserChangedHandler(IBindingSource sender, string propertyPath, EventArgs arguments)
        {
            if (propertyPath == null)
                return;
            if (propertyPath.StartsWith("Model") || propertyPath.StartsWith("UserToolTransform"))
            {
                Redistribute();
            }
        }

        /// <summary>
        /// A projector frame was (re)calibrated: while transforms auto-update, the laser then
        /// projects in frame coordinates, user-to-tool = (tool-to-projector)⁻¹ · (frame-to-projector).
        /// </summary>
        public void FrameChangedHandler(IBindingSource sender, string propertyPath, EventArgs arguments)
        {
            ILaserFrame frame = sender as ILaserFrame;
            if (frame == null || !autoUpdateTransforms)
                return;
            if (propertyPath == null || !propertyPath.StartsWith("Model"))
                return;

            for (int i = 0; i < this.Count; i++)
            {
                ILaser3D laser3d = this[i];
                if (laser3d.Laser2D.ProjectorFrame != frame)
                    continue;
                ITargetsBasedSystem laserSystem = laser3d.Laser2D as ITargetsBasedSystem;
                if (laserSystem == null || !laserSystem.Model.Valid || !frame.Model.Valid)
                    continue;
                Transform userToTool = Transform.Multply(~laserSystem.Model.Pose, frame.Model.Pose);
                laser3d.SetUserToolTransform(userToTool.Direction, userToTool.Translation);
            }
        }

        public bool GetParameterSets(ref vtProjectorParams[] projParams)
        {
            projParams = new vtProjectorParams[this.Count];
            for (int i = 0; i < this.Count; i++)
            {
                ITargetsBasedSystem system = this[i].Laser2D as ITargetsBasedSystem;
                if (system == null)
                    return false;
                projParams[i] = new vtProjectorParams(this[i].Laser2D.SerialNumber, system.Model.Valid,
                    system.Model.Parameters, system.Model.WorstError);
            }
            return true;
        }

        /// <summary>
        /// Restores saved models. A serial not in the set fails the call; entries before it are
        /// already applied.
        /// </summary>
        public bool SetParameterSets(vtProjectorParams[] projParams)
        {
            foreach (vtProjectorParams p in projParams)
            {
                ITargetsBasedSystem system = TargetSystem(p.serial);
                if (system == null)
                    return false;
                if (p.modelValid)
                    system.Model.Restore(p.parameters, p.worstError);
                else
                    system.Model.Invalidate();
            }
            Redistribute();
            return true;
        }
        #endregion

        #region Calibration
        /// <summary>
        /// Applies a transform to a point: R·p + T.
        /// </summary>
        private static ICoord3D Apply(vtTransform xForm, ICoord3D p)
        {
            if (xForm == null)
                return new Coord3D(p);
            return new Coord3D(xForm.ToTransform().RotatePoint(p)) + xForm.translation;
        }

        private vtTransform CalTransformFor(string serial, vtTransform[] xForms, int i)
        {
            if (xForms != null && i < xForms.Length && xForms[i] != null)
                return xForms[i];
            return calTransforms[serial] as vtTransform;
        }

        /// <summary>
        /// Splits a point list into calibration and drift points (ignored points are dropped),
        /// stores both for the serial and loads the calibration points as the laser's targets,
        /// each placed at the current model's prediction when the model is valid.
        /// </summary>
        private void LoadTargets(string serial, vtCalPt[] pts, int size, vtTransform xForm)
        {
            ITargetsBasedSystem system = TargetSystem(serial);
            ArrayList cal = new ArrayList();
            ArrayList drift = new ArrayList();
            for (int i = 0; i < size && i < pts.Length; i++)
            {
                vtCalPt p = pts[i];
                if (p == null || p.ignore)
                    continue;
                vtCalPt placed = new vtCalPt(p.name, Apply(xForm, p.location), p.driftPt, p.autoLocPt, p.ignore);
                if (p.driftPt)
                    drift.Add(placed);
                else
                    cal.Add(placed);
            }
            calPoints[serial] = cal.ToArray(typeof(vtCalPt));
            driftPoints[serial] = drift.ToArray(typeof(vtCalPt));

            system.Targets.BeginUpdate();
            try
            {
                system.Targets.Clear();
                foreach (vtCalPt p in cal)
                {
                    system.Targets.Add(CreateTarget(system, p.name, p.location));
                }
            }
            finally
            {
                system.Targets.EndUpdate();
            }
            UpdateDriftTargetsUsingModel(serial);
        }

        private static ILaserTarget CreateTarget(ITargetsBasedSystem system, string targetName, ICoord3D location)
        {
            ILaserTarget target = system.Laser2D.CreateLaserTarget(new ToolTarget(targetName, new Coord3D(location)));
            if (system.Model.Valid)
                target.GalvoLocation = system.Model.ToolToGalvo(target.ToolLocation);
            return target;
        }

        /// <summary>
        /// Locates the laser's targets and fits its model. A fit whose worst error exceeds the
        /// calibration tolerance counts as failed unless the projector ignores poor position
        /// references; the model is kept either way.
        /// </summary>
        private ProjectorCal RunAutoCalibration(string serial)
        {
            ProjectorCal cal = new ProjectorCal(serial);
            ITargetsBasedSystem system = TargetSystem(serial);
            if (system == null)
            {
                cal.message = String.Format("Projector {0} is not a member of this context.", serial);
                return cal;
            }
            cal.targetsGiven = system.Targets.Count;
            lock (calibrationLock)
            {
                try
                {
                    ApplySearchSettings(system.Laser2D);
                    system.Calibrator.MinimumTargetCount = 4;
                    system.Model.PositionParametersLocked = false;
                    system.EnablePrediction = true;
                    system.ResetParameters = !system.Model.Valid;
                    system.AutoCalibrate();
                    FillCalResult(system, cal);
                }
                catch (Exception ex)
                {
                    cal.message = ex.Message;
                    cal.targetsLocated = system.Calibrator.LocatedCount;
                }
            }
            if (cal.calibrated)
                AfterCalibration(serial);
            return cal;
        }

        private void FillCalResult(ITargetsBasedSystem system, ProjectorCal cal)
        {
            cal.rmsError = system.Model.RmsError;
            cal.worstError = system.Model.WorstError;
            cal.targetsLocated = system.Calibrator.LocatedCount;
            cal.calibrated = system.Model.Valid;
            if (cal.calibrated && calTolerance > 0 && cal.worstError > calTolerance && !IgnoresPoorPositionReference(cal.serial))
            {
                cal.calibrated = false;
                cal.message = String.Format(CultureInfo.InvariantCulture,
                    "Worst target error {0:0.0} exceeds the calibration tolerance {1:0.0}.", cal.worstError, calTolerance);
            }
        }

        /// <summary>
        /// After a good calibration: drift targets move to the new prediction, the display list is
        /// redistributed and the host is told the calibration points are in.
        /// </summary>
        private void AfterCalibration(string serial)
        {
            UpdateDriftTargetsUsingModel(serial);
            driftErrors.Remove(serial);
            Redistribute();
            owner.SendCalPtsUp(ContextID, IndexOf(serial));
        }

        private bool IgnoresPoorPositionReference(string serial)
        {
            return ignorePoorPosRef[serial] is bool && (bool)ignorePoorPosRef[serial];
        }

        /// <summary>
        /// Calibrates each listed projector from its point set (calPtSets[i] is a vtCalPt[] of
        /// calPtSetSizes[i] points, moved into tool coordinates by xForms[i] when given). With
        /// forceManual, or when the automatic calibration fails and failures are not ignored, the
        /// guided manual calibration opens. True when every projector calibrated.
        /// </summary>
        public bool CalibrateProjectorsUsingILSPtSets(bool forceManual, string[] toCal, int numToCal, ArrayList calPtSets, ArrayList calPtSetSizes, vtTransform[] xForms, ref ProjectorCal[] cals)
        {
            cals = new ProjectorCal[numToCal];
            bool allCalibrated = true;
            for (int i = 0; i < numToCal; i++)
            {
                string serial = toCal[i];
                if (!VerifyProjector(serial))
                {
                    cals[i] = new ProjectorCal(serial);
                    cals[i].message = String.Format("Projector {0} is not a member of this context.", serial);
                    allCalibrated = false;
                    continue;
                }
                LoadTargets(serial, calPtSets[i] as vtCalPt[], (int)calPtSetSizes[i], CalTransformFor(serial, xForms, i));

                if (!forceManual)
                    cals[i] = RunAutoCalibration(serial);
                if (forceManual || (!cals[i].calibrated && !ignoreFailedAutoCal))
                    cals[i] = RunManualCalibration(serial);
                allCalibrated &= cals[i].calibrated;
            }
            return allCalibrated;
        }

        private ProjectorCal RunManualCalibration(string serial)
        {
            ProjectorCal cal = new ProjectorCal(serial);
            ITargetsBasedSystem system = TargetSystem(serial);
            cal.targetsGiven = system.Targets.Count;
            string expectedPositionsFile = "";
            bool save = false;
            if (PopManualTargetLocationForm(serial, ref expectedPositionsFile, ref save))
                FillCalResult(system, cal);
            else
                cal.message = "Manual calibration was not completed.";
            return cal;
        }

        /// <summary>
        /// Automatic calibration of the listed projectors from their point sets; a good
        /// calibration is written to calFiles[i] when one is named. True when every projector
        /// calibrated.
        /// </summary>
        public bool AutoCalibrateUsingPts(string[] toSet, int numToSet, vtTransform[] xForms, ArrayList calPtSets, ArrayList calPtSetSizes, string[] calFiles, ref ProjectorCal[] cals)
        {
            cals = new ProjectorCal[numToSet];
            bool allCalibrated = true;
            for (int i = 0; i < numToSet; i++)
            {
                string serial = toSet[i];
                if (!VerifyProjector(serial))
                {
                    cals[i] = new ProjectorCal(serial);
                    cals[i].message = String.Format("Projector {0} is not a member of this context.", serial);
                    allCalibrated = false;
                    continue;
                }
                LoadTargets(serial, calPtSets[i] as vtCalPt[], (int)calPtSetSizes[i], CalTransformFor(serial, xForms, i));
                cals[i] = RunAutoCalibration(serial);
                if (cals[i].calibrated && calFiles != null && i < calFiles.Length && calFiles[i] != null && calFiles[i].Length > 0)
                {
                    try
                    {
                        SaveCalFile(TargetSystem(serial), calFiles[i]);
                    }
                    catch (Exception ex)
                    {
                        cals[i].message = ex.Message;
                    }
                }
                allCalibrated &= cals[i].calibrated;
            }
            return allCalibrated;
        }

        /// <summary>
        /// Calibrates every laser in the set from the same point list. True when all calibrated.
        /// </summary>
        public bool AutoCalibrateUsingPts(vtCalPt[] pts, int size)
        {
            bool allCalibrated = this.Count > 0;
            string[] serials = GetProjectorNames();
            foreach (string serial in serials)
            {
                LoadTargets(serial, pts, size, calTransforms[serial] as vtTransform);
                allCalibrated &= RunAutoCalibration(serial).calibrated;
            }
            return allCalibrated;
        }

        /// <summary>
        /// The laser's calibration and drift points, with their tool locations, and its model
        /// (the tool-to-projector pose). False for a serial not in the set.
        /// </summary>
        public bool GetProjectorCalPtsAndModel(string serial, ref vtCalPt[] pts, ref vtTransform xform)
        {
            ITargetsBasedSystem system = TargetSystem(serial);
            if (system == null)
                return false;

            ArrayList list = new ArrayList();
            for (int i = 0; i < system.Targets.Count; i++)
            {
                ILaserTarget t = system.Targets[i];
                list.Add(new vtCalPt(t.Name, t.ToolLocation, false, false, t.State == TargetState.Invalid));
            }
            vtCalPt[] drift = driftPoints[serial] as vtCalPt[];
            if (drift != null)
                list.AddRange(drift);
            pts = list.ToArray(typeof(vtCalPt)) as vtCalPt[];
            xform = system.Model.Valid ? new vtTransform(system.Model.Pose) : new vtTransform();
            return true;
        }

        /// <summary>
        /// Calibrates each listed projector from a calibration file written by
        /// AutoCalibrateUsingPts: its targets start where they were last found. With forceManual,
        /// or on a failure that is not ignored, the guided manual calibration opens.
        /// </summary>
        public bool CalibrateProjectorsUsingObratecCalFiles(string[] toSet, int numToSet, string[] files, bool forceManual)
        {
            bool allCalibrated = true;
            for (int i = 0; i < numToSet; i++)
            {
                string serial = toSet[i];
                ITargetsBasedSystem system = TargetSystem(serial);
                if (system == null)
                {
                    allCalibrated = false;
                    continue;
                }
                try
                {
                    LoadCalFile(system, files[i]);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Calibration File Error");
                    allCalibrated = false;
                    continue;
                }

                ProjectorCal cal = null;
                if (!forceManual)
                    cal = RunAutoCalibration(serial);
                if (forceManual || (!cal.calibrated && !ignoreFailedAutoCal))
                    cal = RunManualCalibration(serial);
                allCalibrated &= cal.calibrated;
            }
            return allCalibrated;
        }

        /// <summary>
        /// Calibration file: one line per target, tab separated: name, tool X, Y, Z, galvo X, Y
        /// (invariant culture). Lines starting with '#' are comments.
        /// </summary>
        private static void SaveCalFile(ITargetsBasedSystem system, string file)
        {
            using (StreamWriter writer = new StreamWriter(file))
            {
                writer.WriteLine("# name\ttool X\ttool Y\ttool Z\tgalvo X\tgalvo Y");
                for (int i = 0; i < system.Targets.Count; i++)
                {
                    ILaserTarget t = system.Targets[i];
                    writer.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0}\t{1:R}\t{2:R}\t{3:R}\t{4:R}\t{5:R}",
                        t.Name, t.ToolLocation.X, t.ToolLocation.Y, t.ToolLocation.Z, t.GalvoLocation.X, t.GalvoLocation.Y));
                }
            }
        }

        private static void LoadCalFile(ITargetsBasedSystem system, string file)
        {
            ArrayList targets = new ArrayList();
            using (StreamReader reader = new StreamReader(file))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0 || line.StartsWith("#"))
                        continue;
                    string[] f = line.Split('\t');
                    if (f.Length < 6)
                        throw new FormatException("Calibration file line has fewer than 6 fields: " + line);
                    ILaserTarget t = system.Laser2D.CreateLaserTarget(new ToolTarget(f[0], new Coord3D(
                        double.Parse(f[1], CultureInfo.InvariantCulture),
                        double.Parse(f[2], CultureInfo.InvariantCulture),
                        double.Parse(f[3], CultureInfo.InvariantCulture))));
                    t.GalvoLocation = new Coord2D(double.Parse(f[4], CultureInfo.InvariantCulture),
                        double.Parse(f[5], CultureInfo.InvariantCulture));
                    targets.Add(t);
                }
            }
            system.Targets.BeginUpdate();
            try
            {
                system.Targets.Clear();
                system.Targets.AddRange(targets.ToArray(typeof(ILaserTarget)) as ILaserTarget[]);
            }
            finally
            {
                system.Targets.EndUpdate();
            }
        }

        /// <summary>
        /// Opens the guided manual calibration for one laser. A named expected-positions file (a
        /// calibration file) supplies the targets' starting positions. True when the dialog ends
        /// with a good calibration; saveCalPts tells whether the user asked to keep the points.
        /// </summary>
        public bool PopManualTargetLocationForm(string serial, ref string expectedPositionsFile, ref bool saveCalPts)
        {
            ITargetsBasedSystem system = TargetSystem(serial);
            if (system == null)
                return false;
            if (expectedPositionsFile != null && expectedPositionsFile.Length > 0 && File.Exists(expectedPositionsFile))
                LoadCalFile(system, expectedPositionsFile);

            DialogResult result;
            using (GuideUserManualCal dlg = new GuideUserManualCal(system, this, serial))
            {
                dlg.laserName.Text = "Projector " + system.Laser2D.Name;
                result = dlg.ShowDialog();
                saveCalPts = dlg.saveiLScalPts;
            }
            if (result != DialogResult.OK)
                return false;
            AfterCalibration(serial);
            return true;
        }
        #endregion

        #region Drift targets and status
        public bool RemoveProjectorsDriftTargets(string serial)
        {
            if (!VerifyProjector(serial))
                return false;
            driftPoints.Remove(serial);
            driftTargets.Remove(serial);
            driftErrors.Remove(serial);
            return true;
        }

        /// <summary>
        /// Stores the calibration and drift points of each listed projector and loads its
        /// calibration targets, without calibrating.
        /// </summary>
        public bool SetCalAndDriftTargets(string[] toSet, int numToSet, ArrayList calPtSets, ArrayList calPtSetSizes)
        {
            for (int i = 0; i < numToSet; i++)
            {
                if (!VerifyProjector(toSet[i]))
                    return false;
                LoadTargets(toSet[i], calPtSets[i] as vtCalPt[], (int)calPtSetSizes[i], calTransforms[toSet[i]] as vtTransform);
            }
            return true;
        }

        /// <summary>
        /// Moves the laser's calibration targets to where its model predicts them. Nothing happens
        /// without a valid model.
        /// </summary>
        public void UpdateCalTargetsUsingModel(string serial)
        {
            ITargetsBasedSystem system = TargetSystem(serial);
            if (system == null || !system.Model.Valid)
                return;
            system.Targets.BeginUpdate();
            try
            {
                for (int i = 0; i < system.Targets.Count; i++)
                {
                    system.Targets[i].GalvoLocation = system.Model.ToolToGalvo(system.Targets[i].ToolLocation);
                }
            }
            finally
            {
                system.Targets.EndUpdate();
            }
        }

        /// <summary>
        /// Rebuilds the laser's drift targets from its drift points, placed at the model's
        /// prediction when the model is valid.
        /// </summary>
        public void UpdateDriftTargetsUsingModel(string serial)
        {
            ITargetsBasedSystem system = TargetSystem(serial);
            vtCalPt[] points = driftPoints[serial] as vtCalPt[];
            if (system == null || points == null)
                return;
            ILaserTarget[] targets = new ILaserTarget[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                targets[i] = CreateTarget(system, points[i].name, points[i].location);
            }
            driftTargets[serial] = targets;
        }

        /// <summary>
        /// Locates the laser's drift targets at their predicted places and returns the worst
        /// distance (galvo units) between prediction and find; a target not found counts as
        /// infinitely far. Returns 0 without a valid model or drift targets.
        /// </summary>
        internal double MeasureDrift(string serial)
        {
            ITargetsBasedSystem system = TargetSystem(serial);
            ILaserTarget[] targets = driftTargets[serial] as ILaserTarget[];
            if (system == null || targets == null || targets.Length == 0 || !system.Model.Valid)
                return 0.0;

            double worst = 0.0;
            foreach (ILaserTarget t in targets)
            {
                Coord2D predicted = new Coord2D(system.Model.ToolToGalvo(t.ToolLocation));
                t.GalvoLocation = predicted;
                try
                {
                    t.Locate();
                    worst = Math.Max(worst, (new Coord2D(t.GalvoLocation) - predicted).Magnitude);
                }
                catch (Exception)
                {
                    worst = double.PositiveInfinity;
                }
            }
            driftErrors[serial] = worst;
            return worst;
        }

        /// <summary>
        /// One drift check of one laser: when the drift exceeds the tolerance the laser is
        /// recalibrated on its calibration targets; if that fails and failures are not ignored,
        /// FireProjectorDriftCalFailedEvent is called, which raises no event: the host is not told.
        /// </summary>
        internal void CheckDrift(string serial)
        {
            ProjectorCal cal;
            lock (calibrationLock)
            {
                double drift = MeasureDrift(serial);
                if (drift <= driftTolerance)
                    return;
                cal = RunAutoCalibration(serial);
            }
            if (!cal.calibrated && !ignoreFailedAutoCal)
                owner.FireProjectorDriftCalFailedEvent(name, serial);
        }

        internal bool HasFrame(string serial)
        {
            int i = IndexOf(serial);
            return i >= 0 && this[i].Laser2D.ProjectorFrame != null;
        }

        /// <summary>
        /// Model state, the projector's temperature and laser-on time, and the worse of the last
        /// calibration's worst target error and the last drift measured.
        /// </summary>
        public bool GetProjectorStatus(string serial, ref bool isModelValid, ref double temperature, ref double worstError, ref double laserOnTime)
        {
            ITargetsBasedSystem system = TargetSystem(serial);
            if (system == null)
                return false;
            isModelValid = system.Model.Valid;
            worstError = system.Model.Valid ? system.Model.WorstError : 0.0;
            if (driftErrors[serial] is double)
                worstError = Math.Max(worstError, (double)driftErrors[serial]);
            ParallelProjector pj = system.Laser2D as ParallelProjector;
            if (pj != null)
            {
                temperature = pj.Temperature;
                laserOnTime = pj.LaserOnTime;
            }
            return true;
        }

        public bool GetProjectorModelState(string serial, ref bool isModelValid)
        {
            ITargetsBasedSystem system = TargetSystem(serial);
            if (system == null)
                return false;
            isModelValid = system.Model.Valid;
            return true;
        }

        /// <summary>
        /// Repeatability check: each point of each listed projector is located at its predicted
        /// place `iterations` times; the distances (galvo units) between prediction and find give
        /// the standard deviation, the maximum (and the target it belongs to) and Cpk against the
        /// calibration tolerance as upper limit. Every reading and the summary are written to
        /// outPath. False when a projector is unknown or uncalibrated or nothing was found.
        /// </summary>
        public bool TargetCheck(string[] toCheck, int numToCheck, ArrayList chkPtSets, ArrayList chkPtSetSizes, int iterations, string outPath, ref double stdDev, ref double max, ref double cpk, ref string targId)
        {
            ArrayList errors = new ArrayList();
            max = 0.0;
            targId = "";
            using (StreamWriter writer = new StreamWriter(outPath))
            {
                writer.WriteLine("Projector\tTarget\tIteration\tPredicted X\tPredicted Y\tFound X\tFound Y\tError");
                for (int i = 0; i < numToCheck; i++)
                {
                    string serial = toCheck[i];
                    ITargetsBasedSystem system = TargetSystem(serial);
                    if (system == null || !system.Model.Valid)
                    {
                        writer.WriteLine(String.Format("{0}\tno valid model", serial));
                        return false;
                    }
                    vtCalPt[] pts = chkPtSets[i] as vtCalPt[];
                    int size = (int)chkPtSetSizes[i];
                    for (int it = 0; it < iterations; it++)
                    {
                        for (int p = 0; p < size && p < pts.Length; p++)
                        {
                            if (pts[p] == null || pts[p].ignore)
                                continue;
                            ILaserTarget t = CreateTarget(system, pts[p].name, Apply(calTransforms[serial] as vtTransform, pts[p].location));
                            Coord2D predicted = new Coord2D(t.GalvoLocation);
                            try
                            {
                                t.Locate();
                            }
                            catch (Exception)
                            {
                                writer.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}\t{3:0.00}\t{4:0.00}\tnot found",
                                    serial, t.Name, it, predicted.X, predicted.Y));
                                continue;
                            }
                            double err = (new Coord2D(t.GalvoLocation) - predicted).Magnitude;
                            errors.Add(err);
                            if (err > max || targId.Length == 0)
                            {
                                max = Math.Max(max, err);
                                targId = t.Name;
                            }
                            writer.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}\t{3:0.00}\t{4:0.00}\t{5:0.00}\t{6:0.00}\t{7:0.000}",
                                serial, t.Name, it, predicted.X, predicted.Y, t.GalvoLocation.X, t.GalvoLocation.Y, err));
                        }
                    }
                }
                if (errors.Count == 0)
                {
                    writer.WriteLine("No target found.");
                    return false;
                }

                double mean = 0.0;
                foreach (double e in errors)
                    mean += e;
                mean /= errors.Count;
                double sumSq = 0.0;
                foreach (double e in errors)
                    sumSq += (e - mean) * (e - mean);
                stdDev = (errors.Count > 1) ? Math.Sqrt(sumSq / (errors.Count - 1)) : 0.0;
                // One-sided capability against the upper limit; with no spread it is unbounded.
                if (stdDev > 0)
                    cpk = (calTolerance - mean) / (3.0 * stdDev);
                else
                    cpk = (calTolerance > mean) ? double.PositiveInfinity : 0.0;

                writer.WriteLine(String.Format(CultureInfo.InvariantCulture,
                    "Readings\t{0}\nMean\t{1:0.000}\nStdDev\t{2:0.000}\nMax\t{3:0.000}\t{4}\nTolerance\t{5:0.000}\nCpk\t{6:0.000}",
                    errors.Count, mean, stdDev, max, targId, calTolerance, cpk));
            }
            return true;
        }
        #endregion

        #region Transforms
        /// <summary>
        /// One transform per laser, in set order: the user-to-tool transform it projects with.
        /// autoUpdate tells whether lasers with a projector frame follow it when it is
        /// recalibrated.
        /// </summary>
        public bool GetTransforms(ref vtTransform[] xForms, bool autoUpdate)
        {
            autoUpdateTransforms = autoUpdate;
            xForms = new vtTransform[this.Count];
            for (int i = 0; i < this.Count; i++)
            {
                Laser3D laser3d = this[i] as Laser3D;
                if (laser3d == null)
                    return false;
                xForms[i] = new vtTransform(laser3d.UserToolTransform);
            }
            return true;
        }

        /// <summary>
        /// For projection, each listed laser projects through its transform (user to tool
        /// coordinates); otherwise the transform is kept for the laser's calibration points, which
        /// it moves into tool coordinates.
        /// </summary>
        public bool SetTransforms(string[] toSet, int numToSet, vtTransform[] xForms, bool forProjection)
        {
            for (int i = 0; i < numToSet; i++)
            {
                int index = IndexOf(toSet[i]);
                if (index < 0 || xForms[i] == null)
                    return false;
                if (forProjection)
                    this[index].SetUserToolTransform(xForms[i].Directions, xForms[i].translation);
                else
                    calTransforms[toSet[i]] = xForms[i];
            }
            if (forProjection)
                Redistribute();
            return true;
        }
        #endregion

        #region Display list
        public bool BeginDisplayListUpdate()
        {
            this.DisplayList.BeginUpdate();
            return true;
        }

        public bool EndDisplayListUpdate()
        {
            this.DisplayList.EndUpdate();
            return true;
        }

        public bool PauseProjection(string[] toPause, int numToPause)
        {
            return SetPaused(toPause, numToPause, true);
        }

        public bool ResumeProjection(string[] toResume, int numToResume)
        {
            return SetPaused(toResume, numToResume, false);
        }

        private bool SetPaused(string[] serials, int n, bool paused)
        {
            for (int i = 0; i < n; i++)
            {
                int index = IndexOf(serials[i]);
                if (index < 0)
                    return false;
                Laser3D laser3d = this[index] as Laser3D;
                if (laser3d == null)
                    return false;
                laser3d.Paused = paused;
            }
            return true;
        }

        public void ClearDisplayList()
        {
            this.DisplayList.BeginUpdate();
            try
            {
                this.DisplayList.Clear();
            }
            finally
            {
                this.DisplayList.EndUpdate();
            }
        }

        private void AddToDisplayList(IPolygon3D[] polys, double tolerance)
        {
            Object3D obj = new Object3D(polys);
            obj.ErrorTolerance = tolerance;
            this.DisplayList.BeginUpdate();
            try
            {
                this.DisplayList.AddRange(new IObject3D[] { obj });
            }
            finally
            {
                this.DisplayList.EndUpdate();
            }
        }

        /// <summary>
        /// Text in the z = 0 plane: its lower left corner at (xPos, yPos), each character xSize
        /// wide and ySize high.
        /// </summary>
        public bool AddTextToDisplayList(string text, double xPos, double yPos, double xSize, double ySize, bool alwaysShowText)
        {
            return AddTextToDisplayList(text, new Coord3D(xPos, yPos, 0), new Coord3D(xPos + xSize, yPos, 0),
                new Coord3D(xPos, yPos + ySize, 0), alwaysShowText);
        }

        /// <summary>
        /// Text as outline polygons: origin is its lower left corner, xPoint lies one character
        /// width along the baseline and yPoint one character height above the origin. Text that
        /// is always shown ignores the text tolerance.
        /// </summary>
        public bool AddTextToDisplayList(string text, ICoord3D origin, ICoord3D xPoint, ICoord3D yPoint, bool alwaysShowText)
        {
            if (text == null || text.Length == 0)
                return false;
            try
            {
                IPolygon3D[] polys = TextToPolygons(text, origin, xPoint, yPoint);
                if (polys.Length == 0)
                    return false;
                AddToDisplayList(polys, alwaysShowText ? 0.0 : textErrorTolerance);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private static IPolygon3D[] TextToPolygons(string text, ICoord3D origin, ICoord3D xPoint, ICoord3D yPoint)
        {
            Coord3D o = new Coord3D(origin);
            Coord3D xAxis = new Coord3D(xPoint) - o;
            Coord3D yAxis = new Coord3D(yPoint) - o;

            ArrayList polys = new ArrayList();
            using (GraphicsPath path = new GraphicsPath())
            {
                // Glyph outlines at 100 units to the em, flattened to lines.
                path.AddString(text, FontFamily.GenericSansSerif, (int)FontStyle.Regular, 100f, new PointF(0, 0), StringFormat.GenericTypographic);
                path.Flatten(null, 0.25f);
                if (path.PointCount == 0)
                    return new IPolygon3D[0];
                RectangleF bounds = path.GetBounds();
                PointF[] points = path.PathPoints;
                byte[] types = path.PathTypes;
                // The whole string spans text.Length character widths and one character height;
                // glyph y runs downwards.
                double xScale = text.Length / (double)bounds.Width;
                double yScale = 1.0 / bounds.Height;

                ArrayList current = new ArrayList();
                for (int i = 0; i < points.Length; i++)
                {
                    if ((types[i] & 0x07) == 0 && current.Count > 0)
                    {
                        polys.Add(new Polygon3D(current.ToArray(typeof(ICoord3D)) as ICoord3D[]));
                        current = new ArrayList();
                    }
                    double u = (points[i].X - bounds.Left) * xScale;
                    double v = (bounds.Bottom - points[i].Y) * yScale;
                    current.Add(o + xAxis * u + yAxis * v);
                    // A closed figure repeats its first point, so the outline ends where it began.
                    if ((types[i] & 0x80) != 0)
                    {
                        current.Add(current[0]);
                    }
                }
                if (current.Count > 0)
                    polys.Add(new Polygon3D(current.ToArray(typeof(ICoord3D)) as ICoord3D[]));
            }
            return polys.ToArray(typeof(IPolygon3D)) as IPolygon3D[];
        }

        /// <summary>
        /// A cross (arms of markerSize) at each point of the listed projectors' point sets, moved
        /// by xForms[i] when given, with the point's name beside it when asked. errorText names
        /// the first projector not in the set.
        /// </summary>
        public bool ShowTargetLocations(string[] toShow, int numToShow, ArrayList ptSets, ArrayList ptSetSizes, bool showNames, vtTransform[] xForms, ref string errorText)
        {
            const double markerSize = 10.0;
            errorText = "";
            ArrayList polys = new ArrayList();
            ArrayList labels = new ArrayList();
            for (int i = 0; i < numToShow; i++)
            {
                if (!VerifyProjector(toShow[i]))
                {
                    errorText = String.Format("Projector {0} is not a member of this context.", toShow[i]);
                    return false;
                }
                vtCalPt[] pts = ptSets[i] as vtCalPt[];
                int size = (int)ptSetSizes[i];
                vtTransform xForm = CalTransformFor(toShow[i], xForms, i);
                for (int p = 0; p < size && p < pts.Length; p++)
                {
                    Coord3D c = new Coord3D(Apply(xForm, pts[p].location));
                    polys.Add(new Polygon3D(new ICoord3D[] { c + new Coord3D(-markerSize, 0, 0), c + new Coord3D(markerSize, 0, 0) }));
                    polys.Add(new Polygon3D(new ICoord3D[] { c + new Coord3D(0, -markerSize, 0), c + new Coord3D(0, markerSize, 0) }));
                    if (showNames && pts[p].name != null && pts[p].name.Length > 0)
                        labels.AddRange(TextToPolygons(pts[p].name, c + new Coord3D(markerSize, markerSize, 0),
                            c + new Coord3D(2 * markerSize, markerSize, 0), c + new Coord3D(markerSize, 2 * markerSize, 0)));
                }
            }
            polys.AddRange(labels);
            AddToDisplayList(polys.ToArray(typeof(IPolygon3D)) as IPolygon3D[], polygonErrorTolerance);
            return true;
        }

        /// <summary>
        /// Traces the laser's whole galvo range (and a cross at its centre when asked) with a
        /// projected cursor, replacing the one shown before.
        /// </summary>
        public void ShowArea(string serial, bool centerCross)
        {
            int index = IndexOf(serial);
            if (index < 0)
                return;
            ILaser2D laser = this[index].Laser2D;

            ICursor2D old = areaCursors[serial] as ICursor2D;
            if (old != null)
            {
                old.Displaying = false;
                if (old is IDisposable)
                    ((IDisposable)old).Dispose();
                areaCursors.Remove(serial);
            }

            double cx = laser.GalvoX.CenterPosition;
            double cy = laser.GalvoY.CenterPosition;
            double x0 = laser.GalvoX.MinimumPosition - cx, x1 = laser.GalvoX.MaximumPosition - cx;
            double y0 = laser.GalvoY.MinimumPosition - cy, y1 = laser.GalvoY.MaximumPosition - cy;
            ArrayList shapes = new ArrayList();
            shapes.Add(new Polygon2D(new ICoord2D[] {
                new Coord2D(x0, y0), new Coord2D(x1, y0), new Coord2D(x1, y1), new Coord2D(x0, y1), new Coord2D(x0, y0) }));
            if (centerCross)
            {
                double arm = Math.Min(x1 - x0, y1 - y0) / 20.0;
                shapes.Add(new Polygon2D(new ICoord2D[] { new Coord2D(-arm, 0), new Coord2D(arm, 0) }));
                shapes.Add(new Polygon2D(new ICoord2D[] { new Coord2D(0, -arm), new Coord2D(0, arm) }));
            }
            Cursor2D cursor = laser.GetCursor() as Cursor2D;
            Icon2D icon = new Icon2D("Projection Area", shapes.ToArray(typeof(IPolygon2D)) as IPolygon2D[]);
            icon.MonitorFocus = false;
            cursor.Add(icon);
            cursor.Name = "Projection Area";
            cursor.Location = new Coord2D(cx, cy);
            cursor.Displaying = true;
            areaCursors[serial] = cursor;
        }
        #endregion

        #region Menus
        /// <summary>
        /// Projects the menu in menuFile (one item name per line, '#' starts a comment) as a row
        /// of boxes whose first box sits at the transform's origin, and waits for a choice from
        /// the projected menu or the dialog. In simulation, or when the laser's calibration is
        /// worse than the menu tolerance, nothing is projected and only the dialog offers the
        /// items.
        /// </summary>
        public bool ProjectMenu(string serial, string menuFile, vtTransform xform, ref string selection, bool simulation)
        {
            selection = "";
            ITargetsBasedSystem system = TargetSystem(serial);
            if (system == null)
                return false;

            ArrayList names = new ArrayList();
            using (StreamReader reader = new StreamReader(menuFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length > 0 && !line.StartsWith("#"))
                        names.Add(line);
                }
            }
            if (names.Count == 0)
                return false;

            bool project = !simulation && system.Model.Valid &&
                (menuErrorTolerance <= 0 || system.Model.WorstError <= menuErrorTolerance);
            Menu2D menu = project ? system.Laser2D.GetProjectedMenu() as Menu2D : new Menu2D();
            ICoord3D origin = (xform != null) ? xform.translation : new Coord3D();
            menu.Origin = project ? new Coord2D(system.Model.ToolToGalvo(origin))
                : new Coord2D(system.Laser2D.GalvoX.CenterPosition, system.Laser2D.GalvoY.CenterPosition);

            const double boxSize = 700;
            Icon2D[] icons = new Icon2D[names.Count];
            for (int i = 0; i < names.Count; i++)
            {
                double x = i * 1.5 * boxSize;
                icons[i] = new Icon2D(names[i] as string, new IPolygon2D[] { new Polygon2D(new ICoord2D[] {
                    new Coord2D(x, 0), new Coord2D(x + boxSize, 0), new Coord2D(x + boxSize, boxSize),
                    new Coord2D(x, boxSize), new Coord2D(x, 0) }) });
            }
            menu.AddRange(icons);
            return Project2DMenu(menu, Path.GetFileNameWithoutExtension(menuFile), ref selection);
        }

        /// <summary>
        /// Shows the dialog that mirrors a projected menu. The choice is "" when the user cancels;
        /// the dialog disposes the menu.
        /// </summary>
        public bool Project2DMenu(Menu2D menu, string title, ref string choice)
        {
            DialogResult result;
            using (Projected2DMenuForm form = new Projected2DMenuForm(menu, this, title))
            {
                result = form.ShowDialog();
                choice = (result == DialogResult.OK) ? form.selection : "";
            }
            return result == DialogResult.OK;
        }
        #endregion

        #region Context settings
        public bool SetProjectorIgnorePoorPositionReference(string serial, bool ignore)
        {
            if (!VerifyProjector(serial))
                return false;
            ignorePoorPosRef[serial] = ignore;
            return true;
        }

        /// <summary>
        /// Seconds between drift checks of lasers without and with a projector frame; 0 turns the
        /// checks off.
        /// </summary>
        public bool SetContextDriftIntervals(int nonFrameInterval, int frameInterval)
        {
            if (nonFrameInterval < 0 || frameInterval < 0)
                return false;
            driftChecker.SetIntervals(nonFrameInterval, frameInterval);
            return true;
        }

        public bool SetContextProjectionTolerances(double polygonTol, double textTol, double menuTol)
        {
            if (polygonTol < 0 || textTol < 0 || menuTol < 0)
                return false;
            polygonErrorTolerance = polygonTol;
            textErrorTolerance = textTol;
            menuErrorTolerance = menuTol;
            return true;
        }

        public bool SetContextDriftAndCalTolerances(double driftTol, double calTol)
        {
            if (driftTol < 0 || calTol < 0)
                return false;
            driftTolerance = driftTol;
            calTolerance = calTol;
            return true;
        }

        public bool SetContextFineSearchOption(bool slowScan)
        {
            this.slowScan = slowScan;
            for (int i = 0; i < this.Count; i++)
                ApplySearchSettings(this[i].Laser2D);
            return true;
        }

        /// <summary>
        /// Half-width (galvo units) of the box searched around a target's expected place, and the
        /// expected projector-to-target distance (tool units) a calibration starts from.
        /// </summary>
        public bool SetContextTargetSearchParameters(double boxRadius, double estimatedDistance)
        {
            if (boxRadius <= 0 || estimatedDistance <= 0)
                return false;
            searchBoxRadius = boxRadius;
            this.estimatedDistance = estimatedDistance;
            for (int i = 0; i < this.Count; i++)
                ApplySearchSettings(this[i].Laser2D);
            return true;
        }

        public void SetContextIgnoreFailedAutoCal(bool ignore)
        {
            ignoreFailedAutoCal = ignore;
        }

        public bool GetContextIgnoreFailedAutoCal()
        {
            return ignoreFailedAutoCal;
        }
        #endregion

        /// <summary>
        /// Stops the drift checks and the area cursors, then gives back the lasers' leases.
        /// </summary>
        protected override void DisposeResources()
        {
            driftChecker.Dispose();
            foreach (ICursor2D cursor in areaCursors.Values)
            {
                cursor.Displaying = false;
                if (cursor is IDisposable)
                    ((IDisposable)cursor).Dispose();
            }
            areaCursors.Clear();
            base.DisposeResources();
        }
    }

    /// <summary>
    /// Checks a ProjectorSet's lasers for drift on a timer: each laser is due every
    /// nonFrameInterval seconds, or frameInterval when it has a projector frame. Paused checks
    /// nothing; an interval of 0 turns the checks off for those lasers.
    /// </summary>
    public class DriftChecker : IDisposable
    {
        private ProjectorSet pSet;
        private System.Threading.Timer timer;
        private int nonFrameInterval = 0;
        private int frameInterval = 0;
        private bool paused = false;
        private bool busy = false;
        private bool started = false;
        private Hashtable lastChecked = new Hashtable();

        public DriftChecker(ProjectorSet pSet)
        {
            this.pSet = pSet;
        }

        public bool Paused
        {
            get { return paused; }
            set { paused = value; }
        }

        public void SetIntervals(int nonFrame, int frame)
        {
            nonFrameInterval = nonFrame;
            frameInterval = frame;
            if (started)
                Start();
        }

        /// <summary>
        /// (Re)starts the one-second tick; with both intervals 0 the timer stops.
        /// </summary>
        public void Start()
        {
            Stop();
            started = true;
            if (nonFrameInterval > 0 || frameInterval > 0)
                timer = new System.Threading.Timer(new System.Threading.TimerCallback(Tick), null, 1000, 1000);
        }

        public void Stop()
        {
            started = false;
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        private void Tick(object state)
        {
            if (paused || busy)
                return;
            busy = true;
            try
            {
                CheckDue(DateTime.Now);
            }
            catch (Exception)
            {
            }
            finally
            {
                busy = false;
            }
        }

        /// <summary>
        /// Checks every laser whose interval has passed since its last check.
        /// </summary>
        public void CheckDue(DateTime now)
        {
            foreach (string serial in pSet.GetProjectorNames())
            {
                int interval = pSet.HasFrame(serial) ? frameInterval : nonFrameInterval;
                if (interval <= 0)
                    continue;
                object last = lastChecked[serial];
                if (last != null && (now - (DateTime)last).TotalSeconds < interval)
                    continue;
                lastChecked[serial] = now;
                pSet.CheckDrift(serial);
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
