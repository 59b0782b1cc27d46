/*
 * Computes and stores a calibration's compensation results from measurements held by sibling data
 * sets of its parent. PerformCalcs copies the inner, outer, front and FBB measurements into
 * working lists. It fills Mapper's temperature when that is zero and picks measurement pairs into
 * CompOut when none are chosen yet. It then runs either the quick or the full compensation through
 * CalCalc and, on a zero return, writes a name/value/difference file comparing Mapper with the
 * compensation config. UpdateTransform separately refines a drive file's transform by weighted
 * Gauss-Newton fitting of calibrated observed points against transformed nominals. CompOut and
 * Mapper are written and read as XML, and both load methods reset them before use.
 */
using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// Reaches the settings, measurements and environment data through ParentData, and holds two
    /// result objects: CompOut for the chosen measurement pairs and model values, and Mapper for
    /// the fitted parameters.
    /// </summary>
    public class CalCalculationData : CalData
    {
        /// <summary>
        /// Returned by the Version property, which XmlSerialize writes as the Version attribute.
        /// </summary>
        private const int c_nVerNum = 1;
        /// <summary>
        /// PerformCalcs treats a pair of indices here that are both zero (m_n1_x0y0/m_n2_x0y0,
        /// m_n1_d2/m_n2_d2, m_n1_cm/m_n2_cm) as "no pair chosen yet" and only then runs the
        /// matching selection; QuickCalEvaluateAxAy writes its chosen pair here too.
        /// </summary>
        public CompOut CompOut = new CompOut();
        /// <summary>
        /// Holds the fitted parameters; filled by LoadParameters or by the CalCalc routines, then
        /// read by SetCfgValues, both import-file writers and CalibratePoint.
        /// </summary>
        public TMapper Mapper = new TMapper();
        /// <summary>
        /// Degree-to-radian factor; QuickCalEvaluateAxAy uses it to turn its 25 and 115 degree
        /// azimuth bounds into radians.
        /// </summary>
        private readonly double D2R = Math.PI/180;
        private readonly double R2D = 180/Math.PI;
        readonly double PIo4 = Math.PI / 4;
        /// <summary>
        /// Both constants feed QuickCalEvaluateAxAy: DRTH multiplies the point distance in each
        /// pair's error, and DANTH, scaled by 180/π, is the bound the smallest error must be under.
        /// </summary>
        private const double DANTH = 6.54e-6;
        private const double DRTH = 2.54e-5;
        public CalCalculationData(CalibrationData dataParent) :
            base(dataParent)
        {
        }

        /// <summary>
        /// Only CompOut is replaced here; Mapper keeps its values, so a later PerformCalcs still
        /// sees any temperature or parameters already loaded.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            CompOut = new CompOut();
        }

        /// <summary>
        /// Ready for calcs
        /// </summary>
        public bool ReadyForCalcs
        {
            get
            {
                // Five sibling data sets are checked in turn; the first one that is not read-only
                // makes the result false, so true needs all five locked.
                foreach (CalData iter in new CalData[] {ParentData.Settings, ParentData.Linearization,ParentData.Environment, ParentData.Measurements, ParentData.EndingEnvironment})
                    if (!iter.IsReadOnly)
                        return false;
                return true;
            }
        }

        //*****************************************************************************
        // The File format is not defined, so it's Not supported
        public override void LoadRawData(StreamReader sr)
        {
            // Nothing is read from sr; both result objects are just cleared, leaving Mapper.Loaded
            // as Reset leaves it.
            Mapper.Reset();
            CompOut.Reset();
        }

        //<a01>8,323418622432930E+05 a02>1,101147754507834E+06 ... ... <Tc>-1.191082396614560E+01 <tel_AzC>-4.517097496440185E-03 <tel_AzS>2.707453337417694E-03 
        public override void LoadParameters(StreamReader sr)
        {
            // Both result objects are cleared first, so values that the stream does not name keep
            // whatever TMapper.Reset sets them to.
            CompOut.Reset();
            Mapper.Reset();
            Dictionary<string, double> dictVarValue = new Dictionary<string, double>();
            string line = "";
            // Reads to the end of the stream, collecting one lower-cased name and value per usable
            // line before anything is passed to Mapper.
            while ((line = sr.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;

                // Original files use <tab> as delimiter, the written ones a colon
                string[] strs = line.Split('\t');
                // Tab splitting wins whenever it finds a tab; a line with two tabs gives three
                // parts and is skipped without a colon retry. Example: "a1:0.5" has no tab, so it
                // splits on the colon into "a1" and "0.5".
                if (strs.Length == 1)
                    strs = line.Split(':');
                // Lines with no delimiter or with extra delimiters, such as "a:b:c" giving three
                // parts, are ignored rather than rejected.
                if (strs.Length != 2)
                    continue;

                double d;
                // TryParse here follows the current culture, so the decimal separator the file
                // must use depends on the machine; values that fail are skipped silently.
                if (!double.TryParse(strs[1], out d))
                    continue;
                // Names are lower-cased before Dictionary.Add, so "A1" and "a1" in one file
                // collide and Add throws ArgumentException on the second.
                dictVarValue.Add(strs[0].ToLower(), d);
            }
            if (Mapper == null)
                Mapper = new TMapper();

            // Mapper decides which names it knows; Loaded is set even when no line parsed.
            Mapper.FillFromRawDataDictionary(dictVarValue);
            Mapper.Loaded = true;
        }

        /// <summary>
        /// Sets Mapper.dTc to the mean temperature of the given readings; PerformCalcs calls it
        /// with the inner-view list when dTc is still zero.
        /// </summary>
        public void FillMapperWithAverageTemperature(List<CalDriveFileMeasurement> listDfm)
        {
            AsiStat stat = new AsiStat();
            // Readings without a temperature (NaN, as trihedrals have) are left out.
            foreach (var dfm in listDfm)
                if (!double.IsNaN(dfm.Temperature))
                    stat.AddValue(dfm.Temperature);
            Mapper.dTc = stat.Mean;
        }

        /// <summary>
        /// Returns 0 on success or the first non-zero code from the CalCalc steps or
        /// QuickCalEvaluateAxAy; the parameter file is written only on 0.
        /// </summary>
        public int PerformCalcs()
        {
            // Working lists of new measurement objects built from the parent's views: inner
            // readings (face-normalised), outer pairs, front pairs and FBB readings.
            List<CalDriveFileMeasurement> lstInner = new List<CalDriveFileMeasurement>();
            List<CalDriveFileMeasurement> lstOuter = new List<CalDriveFileMeasurement>();
            List<CalDriveFileMeasurement> lstFront = new List<CalDriveFileMeasurement>();
            List<CalDriveFileMeasurement> lstFBB = new List<CalDriveFileMeasurement>();

            // Compares measurement 1 with measurement 1+n of the first inner view, where n is half
            // of the count after the first. Example: 9 measurements give n = 4, comparing indices
            // 1 and 5. With only 2 measurements n is 0, both are index 1, the difference is 0 and
            // single-face handling is chosen.
            int n = (ParentData.Measurements.InnerViews[0].Targets.Measurements.Count - 1) / 2;
            CalDriveFileMeasurement p1 = ParentData.Measurements.InnerViews[0].Targets.Measurements[1];
            CalDriveFileMeasurement p2 = ParentData.Measurements.InnerViews[0].Targets.Measurements[1 + n];
            double dAzDif = Math.Abs(p1.Az - p2.Az);
            // Both faces are assumed present when those two azimuths differ by more than 1 in Az's
            // own units.
            bool bBothFaces = dAzDif > 1;
            foreach (var view in ParentData.Measurements.InnerViews)
                foreach (var iterMeas in view.Targets.Measurements)
                {
                    CalDriveFileMeasurement dfmAdd = new CalDriveFileMeasurement(iterMeas);
                    // With both faces present, readings not taken on the front site have their AER
                    // flipped and Point rebuilt from it, so the two stay consistent and every
                    // entry of lstInner is on one face.
                    if (bBothFaces && !dfmAdd.FrontSite)
                    {
                        dfmAdd.AER = dfmAdd.AER.Flip();
                        dfmAdd.Point = dfmAdd.AER.ToAsiPoint3D();
                    }
                    lstInner.Add(dfmAdd);
                }

            // For Angle, we need only the non-FieldBusBox View
            if (ParentData.Measurements.OuterView!=null)
            {
                CalMeasViewOuter view = ParentData.Measurements.OuterView;
                List<CalDriveFileMeasurement> lstData = view.Targets.Measurements;
                int nLockDown = view.LockDownCount;
                // Leading LockDownCount entries are skipped, then each group of four gives two
                // entries to lstOuter and two to lstFront. Example: 11 entries with LockDownCount
                // 2 use groups starting at 2 and 6; i = 10 fails i < 8, so entry 10 is left out.
                for (int i = nLockDown; i < lstData.Count - 3; i += 4)
                {
                    lstOuter.Add(new CalDriveFileMeasurement(lstData[i]));
                    lstOuter.Add(new CalDriveFileMeasurement(lstData[i + 1]));
                    lstFront.Add(new CalDriveFileMeasurement(lstData[i + 2]));
                    lstFront.Add(new CalDriveFileMeasurement(lstData[i + 3]));
                }
            }

            // Every FBB view contributes all of its measurements in view order.
            foreach (var view in ParentData.Measurements.FBBViews)
                foreach (var meas in view.Targets.Measurements)
                    lstFBB.Add(new CalDriveFileMeasurement(meas));


            CalCalc calc = new CalCalc();
            // A zero dTc is treated as unset and replaced by the inner-view average; any non-zero
            // loaded value is kept.
            if (Mapper.dTc == 0)
                FillMapperWithAverageTemperature(lstInner);

            // Stays 0 when the x0y0 pair was already chosen, so the type-specific steps below
            // still run.
            int nRetCode = 0;

            if (CompOut.m_n1_x0y0 == 0 && CompOut.m_n2_x0y0 == 0)
            {
                var data = ParentData.Measurements.InnerViews[0].Targets.Measurements.ToArray();
                // Example: 9 inner measurements give (9 - 1) / 2 + 1 = 5 as the index limit passed
                // to Evaluate_x0y0.
                int nMaxIdx = ((data.Length - 1) / 2) + 1;

                nRetCode = calc.Evaluate_x0y0(
                    ParentData.Measurements.InnerViews[0].Targets.Measurements.ToArray(),
                    nMaxIdx,
                    null,
                    CompOut);
            }


            // Calibration types not listed here run no compensation and write no file, returning
            // whatever the x0y0 step gave.
            switch (ParentData.Settings.CalibrationType)
            {
                case CalType.Quick:
                case CalType.DataCollection:
                    {
                        // Each quick step runs only if the one before returned 0, so the first
                        // failure code is what PerformCalcs returns.
                        if (nRetCode == 0)
                        {
                            // false keeps the measured points as they are instead of replacing
                            // them with transformed nominals.
                            nRetCode = QuickCalEvaluateAxAy(ParentData.Measurements.InnerViews[0].Targets, false);
                        }


                        if (nRetCode == 0)
                        {
                            // Base Quick Calc on Inner view only
                            nRetCode = calc.QuickCompInsertion(
                                lstInner.ToArray(),
                                Mapper,
                                CompOut);
                        }
                    }
                    break;
                // Each pair selection runs only while the code is still 0 and its pair is
                // unchosen. FullFullComp then runs whatever earlier steps returned, and its return
                // value replaces theirs. Here it gets 0 as the FBB selection value and 2 as its
                // last argument.
                case CalType.Angle:
                    {
                        if (nRetCode == 0 && CompOut.m_n1_d2 == 0 && CompOut.m_n2_d2 == 0)
                            nRetCode = calc.SelectPair_d2cm(
                                lstOuter.ToArray(),
                                ParentData.Measurements.InnerViews[0].Targets.Measurements.ToArray(),
                                CompOut,
                                false  /* No transform  b/c we want to get "discrpancies" */);
                        // The cm pair comes from the front-site list, while the d2 pair above
                        // comes from the outer list; both are matched against the first inner
                        // view's measurements.
                        if (nRetCode == 0 && CompOut.m_n1_cm == 0 && CompOut.m_n2_cm == 0)
                            nRetCode = calc.SelectPair_d2cm(
                                lstFront.ToArray(),
                                ParentData.Measurements.InnerViews[0].Targets.Measurements.ToArray(),
                                CompOut,
                                true   /* Need to transform Alpha flipped nominals similar to Frontsight */
                                );
                        // Set 2xFbb to 0 to use the old version for FullFullComp()
                        nRetCode = calc.FullFullComp(
                            lstInner.ToArray(),
                            lstOuter.ToArray(),
                            lstFront.ToArray(),
                            lstFBB.ToArray(),
                            0, // ALIGN Parameter to select 2FBB measurements 
                            Mapper,
                            CompOut,
                            2 // HACK (perhaps)  use only the 2nd (of 4) measurements, for better repeat-ability
                            );
                    }
                    break;

                // Same steps as Angle, except for the FBB selection value and the last argument (1
                // instead of 2) passed to FullFullComp.
                case CalType.FactoryAngle:
                    {
                        if (nRetCode == 0 && CompOut.m_n1_d2 == 0 && CompOut.m_n2_d2 == 0)
                            nRetCode = calc.SelectPair_d2cm(
                                lstOuter.ToArray(),
                                ParentData.Measurements.InnerViews[0].Targets.Measurements.ToArray(),
                                CompOut,
                                false  /* No transform  b/c we want to get "discrpancies" */);
                        if (nRetCode == 0 && CompOut.m_n1_cm == 0 && CompOut.m_n2_cm == 0)
                            nRetCode = calc.SelectPair_d2cm(
                                lstFront.ToArray(),
                                ParentData.Measurements.InnerViews[0].Targets.Measurements.ToArray(),
                                CompOut,
                                true   /* Need to transform Alpha flipped nominals similar to Frontsight */
                                );

                        // The FBB selection value is half the FBB readings per view, with integer
                        // division: 16 readings over 2 views give 16 / 2 / 2 = 4. With no FBB
                        // views the division by zero throws DivideByZeroException.
                        nRetCode = calc.FullFullComp(
                            lstInner.ToArray(),
                            lstOuter.ToArray(),
                            lstFront.ToArray(),
                            lstFBB.ToArray(),
                            lstFBB.Count / ParentData.Measurements.FBBViews.Count / 2, // ALIGN Parameter to select 2FBB measurements 
                            Mapper,
                            CompOut,
                            1 // HACK (perhaps)  use only the 2nd (of 4) measurements, for better repeat-ability
                            );
                    }
                    break;
            }

            // Quick and DataCollection write the short file, the two angle types the full one; the
            // files' own boolean results are not used.
            if (nRetCode == 0)
                switch (ParentData.Settings.CalibrationType)
                {
                    case CalType.Quick:
                    case CalType.DataCollection:
                        CreateImportFileQuick(ParentData.Settings.ParametersFile);
                        break;

                    case CalType.Angle:
                    case CalType.FactoryAngle:
                        CreateImportFileFull(ParentData.Settings.ParametersFile);
                        break;
                }
            return nRetCode;
        }

        /// <summary>
        /// Copies Mapper's parameters into the compensation config held by the measurements: seven
        /// values for the quick types, the full set including Tc otherwise.
        /// </summary>
        public void SetCfgValues()
        {
            CfgCompensation c = ParentData.Measurements.CompensationCfg;

            // Quick and DataCollection copy only A1, A2, A3, Ax, Ay, D1 and El_ElS; X0, Y0 and D2
            // in the config keep their earlier values.
            if (ParentData.Settings.CalibrationType == CalType.Quick || ParentData.Settings.CalibrationType == CalType.DataCollection)
            {
                c.A1 = Mapper.dA1;
                c.A2 = Mapper.dA2;
                c.A3 = Mapper.dA3;
                c.Ax = Mapper.dAx;
                c.Ay = Mapper.dAy;
                c.D1 = Mapper.dD1;
                c.El_ElS = Mapper.dEl_ElS;
            }
            else
            {
                // The full set also fills the harmonic, scale, plus/minus and temperature entries
                // that only the angle calibrations fit.
                c.A1 = Mapper.dA1;
                c.A1_s = Mapper.dA1_s;
                c.A1_A1 = Mapper.dA1_a1;
                c.A1_B1 = Mapper.dA1_b1;
                c.A1_A2 = Mapper.dA1_a2;
                c.A1_B2 = Mapper.dA1_b2;
                c.A1_A3 = Mapper.dA1_a3;
                c.A1_B3 = Mapper.dA1_b3;
                c.A1_A4 = Mapper.dA1_a4;
                c.A1_B4 = Mapper.dA1_b4;
                c.A1_A5 = Mapper.dA1_a5;
                c.A1_B5 = Mapper.dA1_b5;
                c.A1_A6 = Mapper.dA1_a6;
                c.A1_B6 = Mapper.dA1_b6;

                c.A2 = Mapper.dA2;
                c.A2_s = Mapper.dA2_s;
                c.A2_A3 = Mapper.dA2_a3;
                c.A2_B3 = Mapper.dA2_b3;
                c.A2_A5 = Mapper.dA2_a5;
                c.A2_B5 = Mapper.dA2_b5;

                c.A3 = Mapper.dA3;
                c.A3_s = Mapper.dA3_s;
                c.A3_A1 = Mapper.dA3_a1;
                c.A3_B1 = Mapper.dA3_b1;
                c.A3_A2 = Mapper.dA3_a2;
                c.A3_B2 = Mapper.dA3_b2;
                c.A3_A2_s = Mapper.dA3_a2_s;
                c.A3_B2_s = Mapper.dA3_b2_s;
                c.A3_A3 = Mapper.dA3_a3;
                c.A3_B3 = Mapper.dA3_b3;
                c.A3_A4 = Mapper.dA3_a4;
                c.A3_B4 = Mapper.dA3_b4;
                c.A3_A5 = Mapper.dA3_a5;
                c.A3_B5 = Mapper.dA3_b5;
                c.A3_A6 = Mapper.dA3_a6;
                c.A3_B6 = Mapper.dA3_b6;

                c.Ax = Mapper.dAx;
                c.Ay = Mapper.dAy;
                c.Ax_s = Mapper.dAx_s;
                c.Ay_s = Mapper.dAy_s;

                c.D1 = Mapper.dD1;
                c.D2 = Mapper.dD2;
                c.D2_s = Mapper.dD2_s;
                c.D2_A1 = Mapper.dD2_a1;
                c.D2_B1 = Mapper.dD2_b1;

                c.X0 = Mapper.dX0;
                c.Y0 = Mapper.dY0;

                c.Az_AzC = Mapper.dAz_AzC;
                c.Az_AzS = Mapper.dAz_AzS;
                c.Az_AzC_s = Mapper.dAz_AzC_s;
                c.Az_AzS_s = Mapper.dAz_AzS_s;
                c.Az_2AzC = Mapper.dAz_2AzC;
                c.Az_2AzS = Mapper.dAz_2AzS;
                c.Az_3AzC = Mapper.dAz_3AzC;
                c.Az_3AzS = Mapper.dAz_3AzS;
                c.Az_4AzC = Mapper.dAz_4AzC;
                c.Az_4AzS = Mapper.dAz_4AzS;
                c.Az_5AzC = Mapper.dAz_5AzC;
                c.Az_5AzS = Mapper.dAz_5AzS;
                c.Az_6AzC = Mapper.dAz_6AzC;
                c.Az_6AzS = Mapper.dAz_6AzS;

                c.El_2AzC = Mapper.dEl_2AzC;
                c.El_2AzS = Mapper.dEl_2AzS;
                c.El_2AzC_s = Mapper.dEl_2AzC_s;
                c.El_2AzS_s = Mapper.dEl_2AzS_s;
                c.El_4AzC = Mapper.dEl_4AzC;
                c.El_4AzS = Mapper.dEl_4AzS;
                c.El_6AzC = Mapper.dEl_6AzC;
                c.El_6AzS = Mapper.dEl_6AzS;
                c.El_ElS = Mapper.dEl_ElS;
                c.El_ElC = Mapper.dEl_ElC;
                c.El_ElS_s = Mapper.dEl_ElS_s;
                c.El_ElC_s = Mapper.dEl_ElC_s;

                c.A_Plus = Mapper.dA_plus;
                c.B_Plus = Mapper.dB_plus;
                c.D_Plus = Mapper.dD_plus;
                c.A_Minus = Mapper.dA_minus;
                c.B_Minus = Mapper.dB_minus;
                c.C_Minus = Mapper.dC_minus;
                c.D_Minus = Mapper.dD_minus;

                c.Tc = Mapper.dTc;
            }
        }
        /// <summary>
        /// Writes the quick parameters with, for each, the absolute difference between the config
        /// value and Mapper's value. Example: config A1 = 3 and Mapper dA1 = 1 give the row "a1 1
        /// 2".
        /// </summary>
        private bool CreateImportFileQuick(string path)
        {
            // A null or empty path writes nothing and returns false; PerformCalcs does not check
            // the result.
            if (path == null || path.Length == 0)
                return false;

            // StreamWriter creates or overwrites the file at path.
            StreamWriter f = new StreamWriter(path);
            CfgCompensation c = ParentData.Measurements.CompensationCfg;

            // The header separates its three names with commas, while each row separates name,
            // value and difference with single spaces.
            f.WriteLine("Name,Value,Difference");
            // "R" formatting prints each double so it parses back to the same value; string.Format
            // uses the current culture for the decimal separator.
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "a1", Mapper.dA1, Math.Abs(c.A1 - Mapper.dA1)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "a2", Mapper.dA2, Math.Abs(c.A2 - Mapper.dA2)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "a3", Mapper.dA3, Math.Abs(c.A3 - Mapper.dA3)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "ax", Mapper.dAx, Math.Abs(c.Ax - Mapper.dAx)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "ay", Mapper.dAy, Math.Abs(c.Ay - Mapper.dAy)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "x0", Mapper.dX0, Math.Abs(c.X0 - Mapper.dX0)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "y0", Mapper.dY0, Math.Abs(c.Y0 - Mapper.dY0)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "d1", Mapper.dD1, Math.Abs(c.D1 - Mapper.dD1)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "d2", Mapper.dD2, Math.Abs(c.D2 - Mapper.dD2)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "El_ElS", Mapper.dEl_ElS, Math.Abs(c.El_ElS - Mapper.dEl_ElS)));
            f.Close();
            return true;
        }

        /// <summary>
        /// Same row layout as the quick file but for the full parameter set, with names prefixed by
        /// "d"; returns false without writing for a null or empty path.
        /// </summary>
        private bool CreateImportFileFull(string path)
        {
            if (path == null || path.Length == 0)
                return false;

            StreamWriter f = new StreamWriter(path);
            f.WriteLine("Name,Value,Difference");

            { CfgCompensation c = ParentData.Measurements.CompensationCfg;
            // Each difference compares the config value as it is now with Mapper, so rows only
            // show change if SetCfgValues has not yet copied Mapper into the config.
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA1", Mapper.dA1, Math.Abs(c.A1 - Mapper.dA1)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA1_a1", Mapper.dA1_a1, Math.Abs(c.A1_A1 - Mapper.dA1_a1)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA1_b1", Mapper.dA1_b1, Math.Abs(c.A1_B1 - Mapper.dA1_b1)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA1_a2", Mapper.dA1_a2, Math.Abs(c.A1_A2 - Mapper.dA1_a2)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA1_b2", Mapper.dA1_b2, Math.Abs(c.A1_B2 - Mapper.dA1_b2)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA1_a3", Mapper.dA1_a3, Math.Abs(c.A1_A3 - Mapper.dA1_a3)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA1_b3", Mapper.dA1_b3, Math.Abs(c.A1_B3 - Mapper.dA1_b3)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA1_a4", Mapper.dA1_a4, Math.Abs(c.A1_A4 - Mapper.dA1_a4)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA1_b4", Mapper.dA1_b4, Math.Abs(c.A1_B4 - Mapper.dA1_b4)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA1_a5", Mapper.dA1_a5, Math.Abs(c.A1_A5 - Mapper.dA1_a5)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA1_b5", Mapper.dA1_b5, Math.Abs(c.A1_B5 - Mapper.dA1_b5)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA1_a6", Mapper.dA1_a6, Math.Abs(c.A1_A6 - Mapper.dA1_a6)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA1_b6", Mapper.dA1_b6, Math.Abs(c.A1_B6 - Mapper.dA1_b6)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA2", Mapper.dA2, Math.Abs(c.A2 - Mapper.dA2)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA2_a3", Mapper.dA2_a3, Math.Abs(c.A2_A3 - Mapper.dA2_a3)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA2_b3", Mapper.dA2_b3, Math.Abs(c.A2_B3 - Mapper.dA2_b3)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA2_a5", Mapper.dA2_a5, Math.Abs(c.A2_A5 - Mapper.dA2_a5)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA2_b5", Mapper.dA2_b5, Math.Abs(c.A2_B5 - Mapper.dA2_b5)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA3", Mapper.dA3, Math.Abs(c.A3 - Mapper.dA3)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA3_a1", Mapper.dA3_a1, Math.Abs(c.A3_A1 - Mapper.dA3_a1)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA3_b1", Mapper.dA3_b1, Math.Abs(c.A3_B1 - Mapper.dA3_b1)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA3_a2", Mapper.dA3_a2, Math.Abs(c.A3_A2 - Mapper.dA3_a2)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA3_b2", Mapper.dA3_b2, Math.Abs(c.A3_B2 - Mapper.dA3_b2)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA3_a3", Mapper.dA3_a3, Math.Abs(c.A3_A3 - Mapper.dA3_a3)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA3_b3", Mapper.dA3_b3, Math.Abs(c.A3_B3 - Mapper.dA3_b3)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA3_a4", Mapper.dA3_a4, Math.Abs(c.A3_A4 - Mapper.dA3_a4)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA3_b4", Mapper.dA3_b4, Math.Abs(c.A3_B4 - Mapper.dA3_b4)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA3_a5", Mapper.dA3_a5, Math.Abs(c.A3_A5 - Mapper.dA3_a5)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA3_b5", Mapper.dA3_b5, Math.Abs(c.A3_B5 - Mapper.dA3_b5)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA3_a6", Mapper.dA3_a6, Math.Abs(c.A3_A6 - Mapper.dA3_a6)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA3_b6", Mapper.dA3_b6, Math.Abs(c.A3_B6 - Mapper.dA3_b6)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dAx", Mapper.dAx, Math.Abs(c.Ax - Mapper.dAx)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dAy", Mapper.dAy, Math.Abs(c.Ay - Mapper.dAy)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dD1", Mapper.dD1, Math.Abs(c.D1 - Mapper.dD1)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dD2", Mapper.dD2, Math.Abs(c.D2 - Mapper.dD2)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dD2_a1", Mapper.dD2_a1, Math.Abs(c.D2_A1 - Mapper.dD2_a1)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dD2_b1", Mapper.dD2_b1, Math.Abs(c.D2_B1 - Mapper.dD2_b1)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dX0", Mapper.dX0, Math.Abs(c.X0 - Mapper.dX0)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dY0", Mapper.dY0, Math.Abs(c.Y0 - Mapper.dY0)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dAz_AzC", Mapper.dAz_AzC, Math.Abs(c.Az_AzC - Mapper.dAz_AzC)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dAz_AzS", Mapper.dAz_AzS, Math.Abs(c.Az_AzS - Mapper.dAz_AzS)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dAz_2AzC", Mapper.dAz_2AzC, Math.Abs(c.Az_2AzC - Mapper.dAz_2AzC)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dAz_2AzS", Mapper.dAz_2AzS, Math.Abs(c.Az_2AzS - Mapper.dAz_2AzS)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dAz_3AzC", Mapper.dAz_3AzC, Math.Abs(c.Az_3AzC - Mapper.dAz_3AzC)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dAz_3AzS", Mapper.dAz_3AzS, Math.Abs(c.Az_3AzS - Mapper.dAz_3AzS)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dAz_4AzC", Mapper.dAz_4AzC, Math.Abs(c.Az_4AzC - Mapper.dAz_4AzC)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dAz_4AzS", Mapper.dAz_4AzS, Math.Abs(c.Az_4AzS - Mapper.dAz_4AzS)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dAz_5AzC", Mapper.dAz_5AzC, Math.Abs(c.Az_5AzC - Mapper.dAz_5AzC)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dAz_5AzS", Mapper.dAz_5AzS, Math.Abs(c.Az_5AzS - Mapper.dAz_5AzS)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dAz_6AzC", Mapper.dAz_6AzC, Math.Abs(c.Az_6AzC - Mapper.dAz_6AzC)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dAz_6AzS", Mapper.dAz_6AzS, Math.Abs(c.Az_6AzS - Mapper.dAz_6AzS)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dEl_2AzC", Mapper.dEl_2AzC, Math.Abs(c.El_2AzC - Mapper.dEl_2AzC)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dEl_2AzS", Mapper.dEl_2AzS, Math.Abs(c.El_2AzS - Mapper.dEl_2AzS)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dEl_4AzC", Mapper.dEl_4AzC, Math.Abs(c.El_4AzC - Mapper.dEl_4AzC)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dEl_4AzS", Mapper.dEl_4AzS, Math.Abs(c.El_4AzS - Mapper.dEl_4AzS)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dEl_6AzC", Mapper.dEl_6AzC, Math.Abs(c.El_6AzC - Mapper.dEl_6AzC)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dEl_6AzS", Mapper.dEl_6AzS, Math.Abs(c.El_6AzS - Mapper.dEl_6AzS)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dEl_ElS", Mapper.dEl_ElS, Math.Abs(c.El_ElS - Mapper.dEl_ElS)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dB_plus", Mapper.dB_plus, Math.Abs(c.B_Plus - Mapper.dB_plus)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA_plus", Mapper.dA_plus, Math.Abs(c.A_Plus - Mapper.dA_plus)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dD_Plus", Mapper.dD_plus, Math.Abs(c.D_Plus - Mapper.dD_plus)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dB_Minus", Mapper.dB_minus, Math.Abs(c.B_Minus - Mapper.dB_minus)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA_Minus", Mapper.dA_minus, Math.Abs(c.A_Minus - Mapper.dA_minus)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dC_Minus", Mapper.dC_minus, Math.Abs(c.C_Minus - Mapper.dC_minus)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dD_Minus", Mapper.dD_minus, Math.Abs(c.D_Minus - Mapper.dD_minus)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dTc", Mapper.dTc, Math.Abs(c.Tc - Mapper.dTc)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dAy_s", Mapper.dAy_s, Math.Abs(c.Ay_s - Mapper.dAy_s)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dAx_s", Mapper.dAx_s, Math.Abs(c.Ax_s - Mapper.dAx_s)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dD2_s", Mapper.dD2_s, Math.Abs(c.D2_s - Mapper.dD2_s)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dAz_AzC_s", Mapper.dAz_AzC_s, Math.Abs(c.Az_AzC_s - Mapper.dAz_AzC_s)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dAz_AzS_s", Mapper.dAz_AzS_s, Math.Abs(c.Az_AzS_s - Mapper.dAz_AzS_s)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dEl_ElC_s", Mapper.dEl_ElC_s, Math.Abs(c.El_ElC_s - Mapper.dEl_ElC_s)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dEl_ElS_s", Mapper.dEl_ElS_s, Math.Abs(c.El_ElS_s - Mapper.dEl_ElS_s)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dEl_ElC", Mapper.dEl_ElC, Math.Abs(c.El_ElC - Mapper.dEl_ElC)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA3_b2_s", Mapper.dA3_b2_s, Math.Abs(c.A3_B2_s - Mapper.dA3_b2_s)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA3_a2_s", Mapper.dA3_a2_s, Math.Abs(c.A3_A2_s - Mapper.dA3_a2_s)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dEl_2AzC_s", Mapper.dEl_2AzC_s, Math.Abs(c.El_2AzC_s - Mapper.dEl_2AzC_s)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dEl_2AzS_s", Mapper.dEl_2AzS_s, Math.Abs(c.El_2AzS_s - Mapper.dEl_2AzS_s)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA3_s", Mapper.dA3_s, Math.Abs(c.A3_s - Mapper.dA3_s)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA2_s", Mapper.dA2_s, Math.Abs(c.A2_s - Mapper.dA2_s)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA1_b2_s", Mapper.dA1_b2_s, Math.Abs(c.A1_B2_s - Mapper.dA1_b2_s)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA1_a2_s", Mapper.dA1_a2_s, Math.Abs(c.A1_A2_s - Mapper.dA1_a2_s)));
            f.WriteLine(string.Format("{0} {1:R} {2:R}", "dA1_s", Mapper.dA1_s, Math.Abs(c.A1_s - Mapper.dA1_s))); }
            f.Close();
            return true;
        }

        /// <summary>
        /// Refines df.Transform so that the transformed nominals of measurements 0..nCurMeas best
        /// match their calibrated observed points. Returns 0 on convergence, 1 when a step would
        /// raise the weighted RMS, 2 after 30 steps and 3 with fewer than three points.
        /// </summary>
        public int UpdateTransform(CalDriveFile df, int nCurMeas)
        { /* df is assumed to have valid, full Points, but just the Transform at the end of the array to foo-up (for look unrotated) */
            // Updated in place through SetTransform at the end of each accepted step; the angles
            // and origin read at the top of each pass come from it.
            AsiABGTransformationMatrix Tr = df.Transform;
            int nLoops = nCurMeas + 1;
            int b, r;
            int nXform = 0;
            int nRetCode = 0;
            int nMaxCnt = 30;
            int n1 = -1, n2 = 0;
            int nFrontSite = -1;
            int nArrayCount;
            double[,] m = new double[6, 6];
            double[] dvector = new double[6];
            double[] dX = new double[6];
            // The 10000 start values force the first pass; afterwards the loop continues while
            // either correction norm from the last step exceeds 1e-6.
            double dXPrevious = 10000, dApPrevious = 10000;
            double dTol1 = 0.000001, dTol2 = 0.000001,
                dMinDist = 1000, dDistance;
            double dRMSPrev, dRMSCur;
            double dDx = 0, dDy = 0, dDz = 0;
            double dA, dB, dC, dD, dE, dF, dG, dH, dI;
            AsiABGTransformationMatrix newTr = new AsiABGTransformationMatrix();
            // When the first standard spherical mount target among the used measurements is found,
            // n1 is its index and one extra slot, n2 = n1 + 1, is reserved for a synthetic point.
            // Without one n1 stays -1, n2 stays 0 and no slot is added.
            nArrayCount = nLoops;
            for (int i = 0; i < nLoops; i++)
                if (df.Measurements[i].TargetType == TargetType.targetStandardSphericalMount)
                {
                    n1 = i;
                    n2 = i + 1;
                    nArrayCount++;
                    break;
                }
            // Fewer than three points cannot fix a rotation and translation, so the method returns
            // 3 before touching the transform.
            if (nArrayCount < 3)
                return 3;

            double[] dXob = new double[nArrayCount];
            double[] dYob = new double[nArrayCount];
            double[] dAZ = new double[nArrayCount];
            double[] dAlp = new double[nArrayCount];
            double[] dGamx = new double[nArrayCount];
            double[] dGamy = new double[nArrayCount];
            double[] dGamz = new double[nArrayCount];
            double[] dR21 = new double[nArrayCount];
            double[] dR22 = new double[nArrayCount];
            double[] dR23 = new double[nArrayCount];
            double[] dR31 = new double[nArrayCount];
            double[] dR32 = new double[nArrayCount];
            double[] dR33 = new double[nArrayCount];

            AsiPoint3D[] ptNom = new AsiPoint3D[nArrayCount];
            AsiPoint3D[] ptMeasZ = new AsiPoint3D[nArrayCount];
            AsiPoint3D[] ptOb = new AsiPoint3D[nArrayCount];

            // Every point starts with weight 1; only the mount and synthetic points can be set to
            // 0 below.
            for (int i = 0; i < nArrayCount; i++)
                dAlp[i] = 1.0;

            // nDif is 1 when a slot was reserved, 0 otherwise. Example: nCurMeas 4 with the mount
            // at index 2 gives nLoops 5, nArrayCount 6, n2 3. The first loop fills slots 0 to 2
            // and the second fills slots 4 and 5 from measurements 3 and 4, leaving slot 3 for the
            // synthetic point.
            int nDif = nArrayCount - nLoops;
            for (b = 0; b < n2; b++)
            {
                ptNom[b] = new AsiPoint3D(df.Measurements[b].PointNom);
                ptOb[b] = new AsiPoint3D(df.Measurements[b].Point);
                // Observed points are corrected through Mapper before fitting, so the fit compares
                // nominals with calibrated positions.
                ptOb[b] = CalibratePoint(ptOb[b], true, Mapper);
            }
            for (b = n2 + nDif; b < nArrayCount; b++)
            {
                ptNom[b] = new AsiPoint3D(df.Measurements[b - nDif].PointNom);
                ptOb[b] = new AsiPoint3D(df.Measurements[b - nDif].Point);
                ptOb[b] = CalibratePoint(ptOb[b], true, Mapper);
            }

            // Finds the nominal point nearest the mount among points closer than 1000, then builds
            // the synthetic point at that same distance from the mount, perpendicular to the
            // mount-to-nearest direction.
            if (n2 > 0)
            {
                for (b = 0; b < nArrayCount; b++)
                    if (b != n2 && b != n1)
                    {
                        dDistance = ptNom[b].Distance(ptNom[n1]);
                        if (dDistance < dMinDist)
                        {
                            dMinDist = dDistance;
                            nFrontSite = b;
                        }
                    }

                // Unit direction from the mount to its nearest neighbour, reused by the angle test
                // below.
                dDx = (ptNom[nFrontSite].X - ptNom[n1].X) / dMinDist;
                dDy = (ptNom[nFrontSite].Y - ptNom[n1].Y) / dMinDist;
                dDz = (ptNom[nFrontSite].Z - ptNom[n1].Z) / dMinDist;
                // The synthetic direction is that unit direction crossed with the x axis, or with
                // the z axis when |dDx| > |dDz|, so the cross product is not taken with an axis
                // the direction may lie mostly along.
                dB = 1; dC = 0; dD = 0;
                if (Math.Abs(dDx) > Math.Abs(dDz))
                {
                    dB = 0; dD = 1;
                }
                dF = dDy * dD;
                dG = dDz * dB - dDx * dD;
                dH = -dDy * dB;
                dI = Math.Sqrt(Math.Abs(dF * dF + dG * dG + dH * dH));
                dF /= dI; dG /= dI; dH /= dI;
                // Example: mount nominal (0,0,0) and nearest (2,0,0) give dMinDist 2 and direction
                // (1,0,0). |dDx| > |dDz| selects z, the cross product is (0,-1,0) and the
                // synthetic nominal is (0,-2,0).
                ptNom[n2] = new AsiPoint3D(ptNom[n1].X + dF * dMinDist, ptNom[n1].Y + dG * dMinDist, ptNom[n1].Z + dH * dMinDist);
                // Its observed position is the transform applied before any step, so the synthetic
                // point starts with zero residual.
                ptOb[n2] = df.Transform.Multiply(ptNom[n2]);
            }

            // Find third most distant point from FS that forms significantly different angle to nominal FrontSite vector (dX,dY,dZ).
            if (nArrayCount > 3 && n2 != 0)
            {
                // If any remaining point's direction from the mount has |cos| below 0.7 with the
                // mount-to-nearest direction (angle roughly between 45.6 and 134.4 degrees), the
                // points already span a plane and the synthetic point is dropped by giving it
                // weight 0.
                for (b = 0; b < nArrayCount; b++)
                    if (b != n2 && b != nFrontSite && b != n1)
                    {
                        dA = ptNom[b].X - ptNom[n1].X;
                        dB = ptNom[b].Y - ptNom[n1].Y;
                        dC = ptNom[b].Z - ptNom[n1].Z;
                        dE = Math.Sqrt(Math.Abs(dA * dA + dB * dB + dC * dC));
                        dA /= dE; dB /= dE; dC /= dE;
                        if (Math.Abs(dDx * dA + dDy * dB + dDz * dC) < 0.7)
                        {
                            dAlp[n2] = 0; // to see if the plane projects significantly into x,y plane.
                            break;
                        }
                    }
            }

            // if nPoint of plane is on group 1 then only try to fit plane if enough other points exists too.
            if (nArrayCount > 4 && n2 != 0 && n1 != -1)
            {
                // Only when the synthetic point was dropped: if two remaining points, seen from
                // the nearest neighbour, have directions with |cos| below 0.7, the mount itself is
                // given weight 0 as well.
                if (dAlp[n2] == 0)
                {
                    for (b = 0; b < nArrayCount; b++) // at least 2 other
                        if (b != n2 && b != nFrontSite && b != n1)
                        {
                            // dDx, dDy and dDz are reused here for the direction from the nearest
                            // neighbour to point b; the mount direction is not needed after this.
                            dDx = ptNom[b].X - ptNom[nFrontSite].X;
                            dDy = ptNom[b].Y - ptNom[nFrontSite].Y;
                            dDz = ptNom[b].Z - ptNom[nFrontSite].Z;
                            dE = Math.Sqrt(Math.Abs(dDx * dDx + dDy * dDy + dDz * dDz));
                            dDx /= dE; dDy /= dE; dDz /= dE;
                            for (r = b + 1; r < nArrayCount; r++)
                                if (r != n2 && r != nFrontSite && r != n1)
                                {
                                    dA = ptNom[r].X - ptNom[nFrontSite].X;
                                    dB = ptNom[r].Y - ptNom[nFrontSite].Y;
                                    dC = ptNom[r].Z - ptNom[nFrontSite].Z;
                                    dE = Math.Sqrt(Math.Abs(dA * dA + dB * dB + dC * dC));
                                    dA /= dE; dB /= dE; dC /= dE;
                                    if (Math.Abs(dDx * dA + dDy * dB + dDz * dC) < 0.7)
                                    {
                                        // The break leaves only the inner loop; later outer passes
                                        // can only set the same weight to 0 again.
                                        dAlp[n1] = 0; break;
                                    }
                                }
                        }
                }
            }
            // Sum of the weights, used to normalise the normal equations; it is at least
            // nArrayCount - 2, since only two weights can be zeroed.
            double dTotWeight = 0;
            for (b = 0; b < nArrayCount; b++)
                dTotWeight += dAlp[b];

            while (dXPrevious > dTol1 || dApPrevious > dTol2)
            {
                nXform++;
                // Predicted points come from the current transform, and dRMSPrev is the fit before
                // this step's correction.
                for (b = 0; b < nArrayCount; b++)
                    ptMeasZ[b] = df.Transform.Multiply(ptNom[b]);


                dRMSPrev = RMS_Transform(ptOb, ptMeasZ, dAlp, nArrayCount);
                double cg = Math.Cos(Tr.Matrix.Gamma);
                double sg = Math.Sin(Tr.Matrix.Gamma);
                double cb = Math.Cos(Tr.Matrix.Beta);
                double sb = Math.Sin(Tr.Matrix.Beta);
                double ca = Math.Cos(Tr.Matrix.Alpha);
                double sa = Math.Sin(Tr.Matrix.Alpha);


                // Residuals are predicted minus observed. The other arrays are the derivatives of
                // the rotated nominal's x, y and z with respect to alpha (dGamx, dR21, dR31), beta
                // (dGamy, dR22, dR32) and gamma (dGamz, dR23, dR33); dGamx is 0 because the x row
                // has no alpha term.
                for (b = 0; b < nArrayCount; b++)
                {
                    dXob[b] = ptMeasZ[b].X - ptOb[b].X;
                    dYob[b] = ptMeasZ[b].Y - ptOb[b].Y;
                    dAZ[b] = ptMeasZ[b].Z - ptOb[b].Z;
                    dGamx[b] = 0;
                    dGamy[b] = -sb * cg * ptNom[b].X - sb * sg * ptNom[b].Y - cb * ptNom[b].Z;
                    dGamz[b] = -cb * sg * ptNom[b].X + cb * cg * ptNom[b].Y;
                    dR21[b] = (sa * sg + ca * sb * cg) * ptNom[b].X + (-sa * cg + ca * sb * sg) * ptNom[b].Y + ca * ptNom[b].Z;
                    dR22[b] = sa * cb * cg * ptNom[b].X + sa * cb * sg * ptNom[b].Y - sa * sb * ptNom[b].Z;
                    dR23[b] = (-ca * cg - sa * sb * sg) * ptNom[b].X + (-ca * sg + sa * sb * cg) * ptNom[b].Y;
                    dR31[b] = (ca * sg - sa * sb * cg) * ptNom[b].X + (-ca * cg - sa * sb * sg) * ptNom[b].Y - sa * cb * ptNom[b].Z;
                    dR32[b] = ca * cb * cg * ptNom[b].X + ca * cb * sg * ptNom[b].Y - ca * sb * ptNom[b].Z;
                    dR33[b] = (sa * cg - ca * sb * sg) * ptNom[b].X + (sa * sg + ca * sb * cg) * ptNom[b].Y;
                }

                // The normal-equation matrix and right-hand side are rebuilt from zero each pass.
                for (b = 0; b < 6; b++)
                {
                    dvector[b] = 0;
                    for (r = 0; r < 6; r++)
                        m[b, r] = 0;
                }

                // Accumulates the weighted upper triangle of JᵀJ and Jᵀ·residual, with angles in
                // columns 0 to 2 and origin shifts in 3 to 5; the origin's derivative is the
                // identity, so those columns just sum the angle derivatives.
                for (b = 0; b < nArrayCount; b++)
                {
                    dvector[0] += (dXob[b] * dGamx[b] + dYob[b] * dR21[b] + dAZ[b] * dR31[b]) * dAlp[b];
                    dvector[1] += (dXob[b] * dGamy[b] + dYob[b] * dR22[b] + dAZ[b] * dR32[b]) * dAlp[b];
                    dvector[2] += (dXob[b] * dGamz[b] + dYob[b] * dR23[b] + dAZ[b] * dR33[b]) * dAlp[b];
                    dvector[3] += dXob[b] * dAlp[b];
                    dvector[4] += dYob[b] * dAlp[b];
                    dvector[5] += dAZ[b] * dAlp[b];

                    m[0, 0] += (dGamx[b] * dGamx[b] + dR21[b] * dR21[b] + dR31[b] * dR31[b]) * dAlp[b];
                    m[0, 1] += (dGamx[b] * dGamy[b] + dR21[b] * dR22[b] + dR31[b] * dR32[b]) * dAlp[b];
                    m[0, 2] += (dGamx[b] * dGamz[b] + dR21[b] * dR23[b] + dR31[b] * dR33[b]) * dAlp[b];
                    m[0, 3] += (dGamx[b]) * dAlp[b];
                    m[0, 4] += (dR21[b]) * dAlp[b];
                    m[0, 5] += (dR31[b]) * dAlp[b];

                    m[1, 1] += (dGamy[b] * dGamy[b] + dR22[b] * dR22[b] + dR32[b] * dR32[b]) * dAlp[b];
                    m[1, 2] += (dGamy[b] * dGamz[b] + dR22[b] * dR23[b] + dR32[b] * dR33[b]) * dAlp[b];
                    m[1, 3] += (dGamy[b]) * dAlp[b];
                    m[1, 4] += (dR22[b]) * dAlp[b];
                    m[1, 5] += (dR32[b]) * dAlp[b];

                    m[2, 2] += (dGamz[b] * dGamz[b] + dR23[b] * dR23[b] + dR33[b] * dR33[b]) * dAlp[b];
                    m[2, 3] += (dGamz[b]) * dAlp[b];
                    m[2, 4] += (dR23[b]) * dAlp[b];
                    m[2, 5] += (dR33[b]) * dAlp[b];
                }

                // Divides by the total weight and mirrors the upper triangle into the lower one,
                // so the matrix handed to SysLinEq is symmetric.
                for (b = 0; b < 6; b++)
                {
                    dvector[b] /= dTotWeight;
                    for (r = 0; r <= b; r++)
                    {
                        m[r, b] /= dTotWeight;
                        m[b, r] = m[r, b];
                    }
                }

                // The origin block of JᵀJ is the identity after normalising (weights summed over
                // the total weight), so its diagonal is set to 1 and its off-diagonal entries stay
                // zero.
                m[3, 3] = 1;
                m[4, 4] = 1;
                m[5, 5] = 1;

                CalCalc.SysLinEq(m, dvector, dX);

                // Separate norms of the angle and origin corrections drive the loop condition
                // above.
                dXPrevious = Math.Sqrt(Math.Abs(dX[0] * dX[0] + dX[1] * dX[1] + dX[2] * dX[2]));
                dApPrevious = Math.Sqrt(Math.Abs(dX[3] * dX[3] + dX[4] * dX[4] + dX[5] * dX[5]));

                // Corrections are subtracted because the residuals were taken as predicted minus
                // observed; the trial transform is kept apart until its RMS is checked.
                newTr.Matrix.Set(Tr.Matrix.Alpha - dX[0], Tr.Matrix.Beta - dX[1], Tr.Matrix.Gamma - dX[2]);
                newTr.Origin = new AsiPoint3D(Tr.Origin.X - dX[3], Tr.Origin.Y - dX[4], Tr.Origin.Z - dX[5]);

                for (b = 0; b < nArrayCount; b++)
                    ptMeasZ[b] = newTr.Multiply(ptNom[b]);

                dRMSCur = RMS_Transform(ptOb, ptMeasZ, dAlp, nArrayCount);

                // A step that raises the weighted RMS by more than 1e-6 is not applied and the
                // method returns 1, leaving the last accepted transform.
                if (dRMSCur > dRMSPrev + dTol1)
                {
                    nRetCode = 1;
                    break;
                }

                Tr.SetTransform(newTr);

                // nMaxCnt caps the work at 30 accepted steps and returns 2 if still not converged.
                if (nXform == nMaxCnt)
                {
                    nRetCode = 2; break;
                }
            }
            return nRetCode;
        }

        /// <summary>
        /// Builds a temporary measurement from the point with its AER derived from it, lets
        /// Calibrate correct it using mapper and bCal, and returns the corrected Point.
        /// </summary>
        private AsiPoint3D CalibratePoint(AsiPoint3D pt, bool bCal, TMapper mapper)
        {
            CalDriveFileMeasurement df = new CalDriveFileMeasurement();
            df.Point = pt;

            df.AER = AzElRange.FromPoint(pt);

            df.Calibrate(bCal, mapper);
            return df.Point;
        }

        /// <summary>
        /// Picks the pair of measurements, among the first half of df, with the smallest estimated
        /// error, and stores it in CompOut. Returns 0 (pass) when that error is under the DANTH
        /// bound and more than one pair qualified, 9 when only one pair qualified, and 8 when none
        /// is under the bound.
        /// </summary>
        public int QuickCalEvaluateAxAy(CalDriveFile df, bool bTransformNominals)
        {
            const int nFail = 9; const int nPass = 0; const int nNoPair = 8;
            int nCount = 1; // at least 2 needed

            // Example: 9 measurements give (9 + 1) / 2 = 5 to compare, 8 give 4.
            int nNumMeas = (df.Measurements.Count + 1) / 2;
            int nCandidateCount = 0;
            int i;
            int j;
            int nRetCode = nNoPair;
            double dA, dB, dC, dD, dE, dF, dG, dH, dI, dJ, dK, dL, dM, dN, dO, dP, dQ, dR, dS, dT, dU, dV, dW;
            double minOrigSep = 25 * D2R;
            double maxOrigMeasSep = 115 * D2R;
            double dMmDif;

            // Copy (half) the measurements for evaluation
            CalDriveFileMeasurement[] calibratedMeas = new CalDriveFileMeasurement[nNumMeas];
            for (i = 0; i < nNumMeas; i++)
            {
                calibratedMeas[i] = new CalDriveFileMeasurement(df.Measurements[i]);
                // With bTransformNominals true, each copy's Point is replaced by the transformed
                // nominal and its AER recomputed, so the pair search works on predicted rather
                // than measured positions.
                if (bTransformNominals)
                {
                    calibratedMeas[i].Point = df.Transform.Multiply(calibratedMeas[i].PointNom);
                    calibratedMeas[i].AER = AzElRange.FromPoint(calibratedMeas[i].Point);
                }
            }

            // For all combinations of selected calibrated measurements (use half = nNumMeas)
            // Calculate the errors
            double dNewError;
            // Only errors below this start value of 100 can be recorded; if none are, the CompOut
            // pair keeps its previous values.
            double dMaxError = 100;
            // Select point pair that give min error (D)           
            for (i = 0; i < nNumMeas; i++)
            {
                for (j = i + 1; j < nNumMeas; j++)
                {
                    // The azimuth gap is folded into 0 to π. Example: 350 and 10 degrees (in
                    // radians) differ by 340, fold to 20 and are rejected because 20 is not above
                    // 25.
                    dMmDif = Math.Abs(calibratedMeas[i].Az - calibratedMeas[j].Az);
                    if (dMmDif > Math.PI)
                        dMmDif = Math.Abs(dMmDif - 2 * Math.PI);
                    // Don't try to use interferometer target
                    if (calibratedMeas[i].TargetType != TargetType.targetStandardSphericalMount && calibratedMeas[j].TargetType != TargetType.targetStandardSphericalMount &&
                        dMmDif > minOrigSep && dMmDif < maxOrigMeasSep)
                    {
                        // Pairs with no spherical-mount target and an azimuth gap strictly between
                        // 25 and 115 degrees are candidates.
                        nCandidateCount++;
                        // Calculate error
                        dA = Math.Cos(calibratedMeas[i].El); dB = Math.Sin(calibratedMeas[i].El);
                        dC = Math.Sin(calibratedMeas[i].Az); dD = Math.Cos(calibratedMeas[i].Az);
                        dE = Math.Cos(calibratedMeas[j].El); dF = Math.Sin(calibratedMeas[j].El);
                        dG = Math.Sin(calibratedMeas[j].Az); dH = Math.Cos(calibratedMeas[j].Az);

                        dO = -calibratedMeas[i].Range * (dB * dD * dD - dC * dC);
                        dP = -calibratedMeas[j].Range * (dF * dH * dH - dG * dG);

                        dK = calibratedMeas[i].Range * (dB + 1.0) * dC * dD;
                        dL = calibratedMeas[j].Range * (dF + 1.0) * dG * dH;

                        dM = calibratedMeas[i].Range * dA * dD;
                        dN = calibratedMeas[j].Range * dE * dH;

                        // dJ and dI are the negatives of dK and dL.
                        dJ = -calibratedMeas[i].Range * (dB + 1.0) * dC * dD;
                        dI = -calibratedMeas[j].Range * (dF + 1.0) * dG * dH;

                        dQ = calibratedMeas[i].Range * (dB * dC * dC - dD * dD);
                        dR = calibratedMeas[j].Range * (dF * dG * dG - dH * dH);

                        dS = calibratedMeas[i].Range * dA * dC;
                        dT = calibratedMeas[j].Range * dE * dG;

                        // Discrepancy
                        dU = 2.0 * (calibratedMeas[i].X - calibratedMeas[j].X) * (dK - dL) + 2.0 * (calibratedMeas[i].Y - calibratedMeas[j].Y) * (dM - dN) + 2.0 * (calibratedMeas[i].Z - calibratedMeas[j].Z) * (dO - dP);
                        // Logarithmic Sensitivity
                        dV = 2.0 * (calibratedMeas[i].X - calibratedMeas[j].X) * (dQ - dR) + 2.0 * (calibratedMeas[i].Y - calibratedMeas[j].Y) * (dS - dT) + 2.0 * (calibratedMeas[i].Z - calibratedMeas[j].Z) * (dJ - dI);
                        // Distance between the points
                        dW = calibratedMeas[i].Point.Distance(calibratedMeas[j].Point);
                        // The error grows with the pair's distance dW and shrinks as the combined
                        // size of dU and dV grows. If both are zero the result is infinite or NaN,
                        // which fails the comparison below, so that pair is never chosen.
                        dNewError = (180.0 / Math.PI) / 4 * dW * DRTH / Math.Sqrt(dV * dV + dU * dU);
                        if (dNewError < dMaxError)
                        {
                            dMaxError = dNewError;
                            CompOut.m_n1_axay = i;
                            CompOut.m_n2_axay = j;
                            CompOut.m_dDaxay_model = dMaxError;
                        }
                    }
                }
            }
            // The smallest error must be below DANTH converted by 180/π, and more than nCount
            // pairs must have qualified.
            if (dMaxError < DANTH * 180.0 / Math.PI)
            {
                nRetCode = nFail;
                if (nCandidateCount > nCount)
                    nRetCode = nPass;
            }
            return nRetCode;
        }




        /* RMS between measured position and position predicted from nominals */
        double RMS_Transform(AsiPoint3D[] pVecMeas, AsiPoint3D[] pVecNomTr, double[] pDWeight, int nCount)
        {
            double dRMS = 0;
            double dX, dY, dZ;
            double dW = 0;
            int nPoints = nCount;

            for (int i = 0; i < nPoints; i++)
            {
                dW += pDWeight[i];
                dX = pVecMeas[i].X - pVecNomTr[i].X;
                dY = pVecMeas[i].Y - pVecNomTr[i].Y;
                dZ = pVecMeas[i].Z - pVecNomTr[i].Z;
                dRMS += (dX * dX + dY * dY + dZ * dZ) * pDWeight[i];
            }
            return Math.Sqrt(Math.Abs(dRMS / dW));
        }

        /// <summary>
        /// Writes a ClrCalCalculationData element with Version and IsReadOnly attributes, then
        /// CompOut and Mapper each wrapped in their own element; XmlDeserialize expects this same
        /// order.
        /// </summary>
        public override void XmlSerialize(XmlWriter xw)
        {
            xw.WriteStartElement("ClrCalCalculationData");
            xw.WriteAttributeString("Version", Version.ToString());
            xw.WriteAttributeString("IsReadOnly", IsReadOnly.ToString());

            xw.WriteStartElement("CompOut");
            CompOut.XmlSerialize(xw);
            xw.WriteEndElement();

            xw.WriteStartElement("Mapper");
            Mapper.XmlSerialize(xw);
            xw.WriteEndElement();

            xw.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader on the ClrCalCalculationData start element and leaves it after the
        /// matching end element. CompOut and Mapper are read only if they appear, and only in that
        /// order.
        /// </summary>
        public override void XmlDeserialize(XmlReader xr)
        {
            // Any other node or element name throws before anything is changed.
            if (xr.NodeType != XmlNodeType.Element || xr.Name != "ClrCalCalculationData")
                throw new Exception("Invalid XML Encountered in ClrCalCalculationData");

            // The Version attribute must parse as an integer in the invariant culture, otherwise
            // FormatException is thrown; the parsed value is not kept.
            xr.MoveToAttribute("Version");
            int.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("IsReadOnly");
            // bool.Parse accepts "True" or "False" as written by XmlSerialize, ignoring case.
            IsReadOnly = bool.Parse(xr.Value);
            // Moves from the attributes to the first child, where the optional CompOut element is
            // tested for.
            xr.Read();

            if (xr.NodeType == XmlNodeType.Element && xr.Name == "CompOut")
            {
                // Steps inside the wrapper so the delegate sees its own content; ReadEndElement
                // then consumes the wrapper's closing tag.
                xr.Read();
                CompOut.XmlDeserialize(xr);
                xr.ReadEndElement();
            }

            if (xr.NodeType == XmlNodeType.Element && xr.Name == "Mapper")
            {
                xr.Read();
                Mapper.XmlDeserialize(xr);
                xr.ReadEndElement();
            }
            // Consumes the closing ClrCalCalculationData tag; any other node here makes
            // ReadEndElement throw.
            xr.ReadEndElement();
        }
        /// <summary>
        /// Always 1, taken from c_nVerNum.
        /// </summary>
        public override int Version => c_nVerNum;
    }
}
