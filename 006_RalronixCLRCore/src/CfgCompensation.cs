/*
 * Gives typed access to a configuration store made of string values in named sections, which the
 * base class reaches through its indexer keyed by section and name. Each public double property
 * declared here reads its entry through SafeParseDouble, so missing or unparseable text becomes
 * NaN. It writes the value back with a fixed invariant-culture format chosen per property.
 * FiberLengths and SelfTestConstants handle the composite values: a quoted, comma-separated list
 * of lengths, and a bundle of self-test settings whose entries are shared with individual
 * properties. FillFromRawDataDictionary, XmlSerialize and XmlDeserialize reach the double
 * properties only through reflection, so renaming a property or changing its type changes which
 * entries they touch.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;
using System.Reflection;

namespace Ralronix.CLR.Core
{
    /// <summary>
    /// This class declares no instance fields; its only state is the static key table and the
    /// version constant. Every getter and setter goes straight to the base indexer, so each read
    /// parses the stored text again and no value is cached here.
    /// </summary>
    public class CfgCompensation : CfgGeneric
    {
        /// <summary>
        /// Reported through Version and written as the Version attribute of the element that
        /// XmlSerialize produces.
        /// </summary>
        const int c_nVerNum = 1;

        /// <summary>
        /// Each row pairs a key as it appears in a raw data dictionary (column 0) with the name of
        /// the public property that receives it (column 1). The raw keys mix cases, for example
        /// "a3_a1" next to "A3_a3", so they must match the dictionary's keys exactly as written
        /// under its comparer. Column 1 is resolved by reflection at fill time, so a row naming no
        /// public property is skipped without an error.
        /// </summary>
        static string[,] s_strRawToProp = 
            {       {"a1", "A1"},
                    {"a1_s", "A1_s"},
                    {"a1_a1", "A1_A1"},
                    {"a1_b1", "A1_B1"},
                    {"a1_a2", "A1_A2"},
                    {"a1_b2", "A1_B2"},
                    {"a1_a2_s", "A1_A2_s"},
                    {"a1_b2_s", "A1_B2_s"},
                    {"a1_a3", "A1_A3"},
                    {"a1_b3", "A1_B3"},
                    {"a1_a4", "A1_A4"},
                    {"a1_b4", "A1_B4"},
                    {"a1_a5", "A1_A5"},
                    {"a1_b5", "A1_B5"},
                    {"a1_a6", "A1_A6"},
                    {"a1_b6", "A1_B6"},
                    {"a2_a3", "A2_A3"},
                    {"a2_b3", "A2_B3"},
                    {"a2_a5", "A2_A5"},
                    {"a2_b5", "A2_B5"},
                    {"a2", "A2"},
                    {"a2_s", "A2_s"},
                    {"a3", "A3"},
                    {"a3_s", "A3_s"},
                    {"a3_a1", "A3_A1"},
                    {"a3_b1", "A3_B1"},
                    {"a3_a2", "A3_A2"},
                    {"a3_b2", "A3_B2"},
                    {"a3_a2_s", "A3_A2_s"},
                    {"a3_b2_s", "A3_B2_s"},
                    {"A3_a3", "A3_A3"},
                    {"A3_b3", "A3_B3"},
                    {"A3_a4", "A3_A4"},
                    {"A3_b4", "A3_B4"},
                    {"A3_a5", "A3_A5"},
                    {"A3_b5", "A3_B5"},
                    {"A3_a6", "A3_A6"},
                    {"A3_b6", "A3_B6"},
                    {"Ax", "Ax"},
                    {"Ay", "Ay"},
                    {"ax_s", "Ax_s"},
                    {"ay_s", "Ay_s"},
                    {"d1", "D1"},
                    {"d2", "D2"},
                    {"d2_s", "D2_s"},
                    {"D2_a1", "D2_A1"},
                    {"D2_b1", "D2_B1"},
                    {"x0", "X0"},
                    {"y0", "Y0"},
                    {"Az_AzC", "Az_AzC"},
                    {"Az_AzS", "Az_AzS"},
                    {"Az_AzC_s", "Az_AzC_s"},
                    {"Az_AzS_s", "Az_AzS_s"},
                    {"Az_2AzC", "Az_2AzC"},
                    {"Az_2AzS", "Az_2AzS"},
                    {"Az_3AzC", "Az_3AzC"},
                    {"Az_3AzS", "Az_3AzS"},
                    {"Az_4AzC", "Az_4AzC"},
                    {"Az_4AzS", "Az_4AzS"},
                    {"Az_5AzC", "Az_5AzC"},
                    {"Az_5AzS", "Az_5AzS"},
                    {"Az_6AzC", "Az_6AzC"},
                    {"Az_6AzS", "Az_6AzS"},
                    {"El_2AzC", "El_2AzC"},
                    {"El_2AzS", "El_2AzS"},
                    {"El_2AzC_s", "El_2AzC_s"},
                    {"El_2AzS_s", "El_2AzS_s"},
                    {"El_4AzC", "El_4AzC"},
                    {"El_4AzS", "El_4AzS"},
                    {"El_6AzC", "El_6AzC"},
                    {"El_6AzS", "El_6AzS"},
                    {"El_ElS", "El_ElS"},
                    {"El_ElC", "El_ElC"},
                    {"El_ElS_s", "El_ElS_s"},
                    {"El_ElC_s", "El_ElC_s"},
                    {"B_plus", "B_Plus"},
                    {"A_plus", "A_Plus"},
                    {"D_plus", "D_Plus"},
                    {"B_minus", "B_Minus"},
                    {"A_minus", "A_Minus"},
                    {"C_minus", "C_Minus"},
                    {"D_minus", "D_Minus"},
                    {"Tc", "Tc"}     };

        /// <summary>
        /// Tags the instance with ConfigType.CFG_COMPENSATION through the base constructor. Nothing
        /// else is set up here, so every property reflects whatever the base store holds.
        /// </summary>
        public CfgCompensation()
            : base(ConfigType.CFG_COMPENSATION)
        {
        }

        /// <summary>
        /// Bundles the self-test entries into one SelfTestConstants value. Its four threshold
        /// fields and MirrorOffset use the same keys as MirrorStdThreshold, MirrorQualityThreshold,
        /// RefArmQualityThreshold, MirrorOffsetThreshold and CurrentMirrorOffset, so a change made
        /// through either path shows up in the other. RefArmNominal has no key of its own: it is
        /// the first element of the Hardware FiberLengths list.
        /// </summary>
        public SelfTestConstants SelfTestConstants
        {
            // Builds a new object on every read, so editing the returned instance leaves the store
            // untouched until it is assigned back through the setter.
            get
            {
                SelfTestConstants stcParams = new SelfTestConstants();
                // The field names differ from the keys: OffsetStdDevThreshold comes from
                // MirrorStdThreshold and OffsetDeltaThreshold from MirrorOffsetThreshold. The
                // setter below uses the same pairing, which keeps a get followed by a set stable.
                stcParams.OffsetStdDevThreshold = SafeParseDouble(this["Self test constants", "MirrorStdThreshold"]);
                stcParams.MeanQualityThreshold = SafeParseDouble(this["Self test constants", "MirrorQualityThreshold"]);
                stcParams.RefArmQualityThreshold = SafeParseDouble(this["Self test constants", "RefArmQualityThreshold"]);
                stcParams.OffsetDeltaThreshold = SafeParseDouble(this["Self test constants", "MirrorOffsetThreshold"]);
                // Unlike the fields above, the fiber list is sliced directly and not guarded. With
                // no comma, the list holds one entry, which ends at the closing quote.
                string strFiberLengths = this["Hardware", "FiberLengths"];
                // Only the first comma matters here; any entries after it are not read by this
                // getter.
                int nFirstComma = strFiberLengths.IndexOf(',');
                if (nFirstComma < 0)
                {
                    nFirstComma = strFiberLengths.Length - 1;
                }
                // Starts at index 1 to skip the opening quote and takes nFirstComma - 1
                // characters. For "\"12.5, 3.0\"" the comma is at index 5, giving Substring(1, 4)
                // = "12.5"; for "\"12.5\"" the fallback index is also 5, giving the same text. A
                // bad slice yields NaN here, while the FiberLengths getter yields 0 for the same
                // entry. The slice stays in range only if the stored string has at least two
                // characters.
                stcParams.RefArmNominal = SafeParseDouble(strFiberLengths.Substring(1, nFirstComma - 1));
                stcParams.MirrorOffset = SafeParseDouble(this["Self test constants", "CurrentMirrorOffset"]);
                return stcParams;
            }
            // Writes each scalar with "R", so the getter parses back exactly the same double.
            set
            {
                this["Self test constants", "MirrorStdThreshold"]
                    = value.OffsetStdDevThreshold.ToString("R", CultureInfo.InvariantCulture);
                this["Self test constants", "MirrorQualityThreshold"]
                    = value.MeanQualityThreshold.ToString("R", CultureInfo.InvariantCulture);
                this["Self test constants", "RefArmQualityThreshold"]
                    = value.RefArmQualityThreshold.ToString("R", CultureInfo.InvariantCulture);
                this["Self test constants", "MirrorOffsetThreshold"]
                    = value.OffsetDeltaThreshold.ToString("R", CultureInfo.InvariantCulture);
                // Replaces the first length by reading the whole list, changing element 0 and
                // writing the list back. Every other entry is reformatted with F9 along the way,
                // and an entry the FiberLengths getter could not parse comes back as 0 and is
                // stored as 0.000000000.
                double[] arrDoubles = FiberLengths;
                if (arrDoubles.Length > 0)
                {
                    arrDoubles[0] = value.RefArmNominal;
                    FiberLengths = arrDoubles;
                }
                this["Self test constants", "CurrentMirrorOffset"]
                    = value.MirrorOffset.ToString("R", CultureInfo.InvariantCulture);
            }
        }


        /// <summary>
        /// Parses with the invariant culture and Float | AllowThousands, so "1,234.5" gives 1234.5
        /// and "-2.5E-3" gives -0.0025. Surrounding white space is accepted. Null, empty or
        /// malformed text returns NaN instead of throwing, so a missing entry reaches callers as
        /// NaN rather than 0.
        /// </summary>
        private double SafeParseDouble(string str)
        {
            double dParse = 0;
            if (double.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dParse))
            {
                return dParse;
            }
            else
            {
                // NaN carries through any arithmetic done with it, so a result built from a
                // missing entry is NaN as well, not a value computed as if the entry were zero.
                return double.NaN;
            }
        }

        /// <summary>
        /// Kept as one string in the Hardware section: a double-quoted list of numbers separated by
        /// ", ". For finite values the getter and setter undo each other, apart from the F9
        /// rounding the setter applies. The self-test RefArmNominal reads and writes element 0 of
        /// this same list.
        /// </summary>
        public double[] FiberLengths
        {
            get
            {
                // The first and last characters are dropped without being checked; the setter
                // writes quotes in those places. Text shorter than two characters makes Substring
                // throw.
                string strFiberLengths = this["Hardware", "FiberLengths"];
                string strSubset = strFiberLengths.Substring(1, strFiberLengths.Length - 2);
                // Splits on the comma alone. The space the setter writes after each comma stays at
                // the front of the next piece and is accepted by the leading-white allowance in
                // NumberStyles.Float. Thousands separators would be cut apart here, so
                // AllowThousands has no effect within the list. An empty body from "\"\"" splits
                // into one empty piece, so the result always has at least one element.
                string[] strLengths = strSubset.Split(new char[] { ',' });
                double[] arrFiberLengths = new double[strLengths.Length];
                for (int i = 0; i < strLengths.Length; i++)
                {
                    // The TryParse result is not checked; on failure the out slot is set to 0, so
                    // a malformed entry reads as 0 rather than NaN. Example: "\"1.5, x, 2\"" gives
                    // {1.5, 0, 2}.
                    double.TryParse(strLengths[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out arrFiberLengths[i]);
                }
                return arrFiberLengths;
            }
            // Rebuilds the whole string from the array and keeps nothing of the old value.
            // Example: {12.5, 3} is stored as "\"12.500000000, 3.000000000\"". An empty array
            // stores just the two quotes, which the getter reads back as a single 0.
            set
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("\"");
                for (int i = 0; i < value.Length; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(", ");
                    }
                    // F9 always gives nine decimals, so values are rounded at 1e-9 and large
                    // magnitudes are written out in full, not in exponent form.
                    sb.Append(value[i].ToString("F9", CultureInfo.InvariantCulture));
                }
                sb.Append("\"");
                this["Hardware", "FiberLengths"] = sb.ToString();
            }
        }
        /// <summary>
        /// Environment entries use "R" and so survive a write and read exactly; a missing or
        /// unparseable entry reads as NaN, as with every scalar property here.
        /// </summary>
        public double StandardPressure
        {
            get
            {
                return SafeParseDouble(this["Environment", "StandardPressure"]);
            }
            set
            {
                this["Environment", "StandardPressure"] = value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
        public double StandardTemperature
        {
            get
            {
                return SafeParseDouble(this["Environment", "StandardTemperature"]);
            }
            set
            {
                this["Environment", "StandardTemperature"] = value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
        public double StandardHumidity
        {
            get
            {
                return SafeParseDouble(this["Environment", "StandardHumidity"]);
            }
            set
            {
                this["Environment", "StandardHumidity"] = value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
        public double StandardHeadTemperature
        {
            get
            {
                return SafeParseDouble(this["Environment", "StandardHeadTemperature"]);
            }
            set
            {
                this["Environment", "StandardHeadTemperature"] = value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// The Calibration group matches the Standard group key for key in the same Environment
        /// section, with the same "R" formatting, and the two groups are stored independently.
        /// </summary>
        public double CalibrationPressure
        {
            get
            {
                return SafeParseDouble(this["Environment", "CalibrationPressure"]);
            }
            set
            {
                this["Environment", "CalibrationPressure"] = value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
        public double CalibrationTemperature
        {
            get
            {
                return SafeParseDouble(this["Environment", "CalibrationTemperature"]);
            }
            set
            {
                this["Environment", "CalibrationTemperature"] = value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
        public double CalibrationHumidity
        {
            get
            {
                return SafeParseDouble(this["Environment", "CalibrationHumidity"]);
            }
            set
            {
                this["Environment", "CalibrationHumidity"] = value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
        public double CalibrationHeadTemperature
        {
            get
            {
                return SafeParseDouble(this["Environment", "CalibrationHeadTemperature"]);
            }
            set
            {
                this["Environment", "CalibrationHeadTemperature"] = value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Lengths and elevations in Structure Characteristics are written with F6, so anything
        /// finer than 1e-6 is rounded away on write: 0.1234567 is stored as 0.123457.
        /// </summary>
        public double HeadLength
        {
            get
            {
                return SafeParseDouble(this["Structure Characteristics", "HeadLength"]);
            }
            set
            {
                this["Structure Characteristics", "HeadLength"] = value.ToString("F6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Expansion coefficients use E6 instead: seven significant digits in exponent form. A
        /// small value such as 0.0000115 is stored as 1.150000E-005, where F6 would have written
        /// 0.000012.
        /// </summary>
        public double HeadThermalExpansion
        {
            get
            {
                return SafeParseDouble(this["Structure Characteristics", "HeadThermalExpansion"]);
            }
            set
            {
                this["Structure Characteristics", "HeadThermalExpansion"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// HeadMinElevation and HeadMaxElevation are separate entries, each read and written on its
        /// own without reference to the other.
        /// </summary>
        public double HeadMinElevation
        {
            get
            {
                return SafeParseDouble(this["Structure Characteristics", "HeadMinElevation"]);
            }
            set
            {
                this["Structure Characteristics", "HeadMinElevation"] = value.ToString("F6", CultureInfo.InvariantCulture);
            }
        }
        public double HeadMaxElevation
        {
            get
            {
                return SafeParseDouble(this["Structure Characteristics", "HeadMaxElevation"]);
            }
            set
            {
                this["Structure Characteristics", "HeadMaxElevation"] = value.ToString("F6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// OutsideFiberLength is a single F6 value in Structure Characteristics, separate from the
        /// quoted Hardware FiberLengths list.
        /// </summary>
        public double OutsideFiberLength
        {
            get
            {
                return SafeParseDouble(this["Structure Characteristics", "OutsideFiberLength"]);
            }
            set
            {
                this["Structure Characteristics", "OutsideFiberLength"] = value.ToString("F6", CultureInfo.InvariantCulture);
            }
        }
        public double FiberThermalExpansion
        {
            get
            {
                return SafeParseDouble(this["Structure Characteristics", "FiberThermalExpansion"]);
            }
            set
            {
                this["Structure Characteristics", "FiberThermalExpansion"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Hardware frequencies use F9, nine fixed decimals, the same format FiberLengths applies
        /// to each of its elements in this section.
        /// </summary>
        public double SampleFrequency
        {
            get
            {
                return SafeParseDouble(this["Hardware", "SampleFrequency"]);
            }
            set
            {
                this["Hardware", "SampleFrequency"] = value.ToString("F9", CultureInfo.InvariantCulture);
            }
        }
        public double HzPerMeter
        {
            get
            {
                return SafeParseDouble(this["Hardware", "HzPerMeter"]);
            }
            set
            {
                this["Hardware", "HzPerMeter"] = value.ToString("F9", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// ReferenceArmFrequency is its own Hardware entry; it is not worked out from FiberLengths
        /// or HzPerMeter.
        /// </summary>
        public double ReferenceArmFrequency
        {
            get
            {
                return SafeParseDouble(this["Hardware", "ReferenceArmFrequency"]);
            }
            set
            {
                this["Hardware", "ReferenceArmFrequency"] = value.ToString("F9", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Every Scanner Model property from here to Tc writes with E6, so a value read back can
        /// differ from the one written past its seventh significant digit. Each key equals the
        /// property name, except for the Plus and Minus properties further down.
        /// </summary>
        public double A1
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A1"]);
            }
            set
            {
                this["Scanner Model", "A1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A2
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A2"]);
            }
            set
            {
                this["Scanner Model", "A2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A3
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A3"]);
            }
            set
            {
                this["Scanner Model", "A3"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// The raw key table feeds Ax and Ay from "Ax" and "Ay", but Ax_s and Ay_s from the
        /// lower-case "ax_s" and "ay_s".
        /// </summary>
        public double Ax
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "Ax"]);
            }
            set
            {
                this["Scanner Model", "Ax"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double Ay
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "Ay"]);
            }
            set
            {
                this["Scanner Model", "Ay"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double D1
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "D1"]);
            }
            set
            {
                this["Scanner Model", "D1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double D2
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "D2"]);
            }
            set
            {
                this["Scanner Model", "D2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Scanner Model X0 and Y0 share key names with ScannerModelSSG_X0 and ScannerModelSSG_Y0
        /// but live in another section, so the two pairs never overwrite each other.
        /// </summary>
        public double X0
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "X0"]);
            }
            set
            {
                this["Scanner Model", "X0"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double Y0
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "Y0"]);
            }
            set
            {
                this["Scanner Model", "Y0"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// The _s variants are separate keys; nothing here links them to the values without the
        /// suffix.
        /// </summary>
        public double A1_s
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A1_s"]);
            }
            set
            {
                this["Scanner Model", "A1_s"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A2_s
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A2_s"]);
            }
            set
            {
                this["Scanner Model", "A2_s"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A3_s
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A3_s"]);
            }
            set
            {
                this["Scanner Model", "A3_s"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double Ax_s
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "Ax_s"]);
            }
            set
            {
                this["Scanner Model", "Ax_s"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double Ay_s
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "Ay_s"]);
            }
            set
            {
                this["Scanner Model", "Ay_s"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double D2_s
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "D2_s"]);
            }
            set
            {
                this["Scanner Model", "D2_s"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// A1_A1 through A1_B6 are filled from lower-case raw keys such as "a1_a1" and are stored
        /// as neighbouring A/B pairs.
        /// </summary>
        public double A1_A1
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A1_A1"]);
            }
            set
            {
                this["Scanner Model", "A1_A1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A1_B1
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A1_B1"]);
            }
            set
            {
                this["Scanner Model", "A1_B1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A1_A2
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A1_A2"]);
            }
            set
            {
                this["Scanner Model", "A1_A2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A1_B2
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A1_B2"]);
            }
            set
            {
                this["Scanner Model", "A1_B2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A1_A2_s
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A1_A2_s"]);
            }
            set
            {
                this["Scanner Model", "A1_A2_s"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A1_B2_s
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A1_B2_s"]);
            }
            set
            {
                this["Scanner Model", "A1_B2_s"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A1_A3
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A1_A3"]);
            }
            set
            {
                this["Scanner Model", "A1_A3"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A1_B3
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A1_B3"]);
            }
            set
            {
                this["Scanner Model", "A1_B3"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A1_A4
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A1_A4"]);
            }
            set
            {
                this["Scanner Model", "A1_A4"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A1_B4
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A1_B4"]);
            }
            set
            {
                this["Scanner Model", "A1_B4"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A1_A5
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A1_A5"]);
            }
            set
            {
                this["Scanner Model", "A1_A5"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A1_B5
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A1_B5"]);
            }
            set
            {
                this["Scanner Model", "A1_B5"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A1_A6
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A1_A6"]);
            }
            set
            {
                this["Scanner Model", "A1_A6"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A1_B6
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A1_B6"]);
            }
            set
            {
                this["Scanner Model", "A1_B6"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// A2_A1 and A2_B1 have no row in the raw key table, so FillFromRawDataDictionary leaves
        /// them unchanged; they change only through direct assignment or XmlDeserialize.
        /// </summary>
        public double A2_A1
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A2_A1"]);
            }
            set
            {
                this["Scanner Model", "A2_A1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A2_B1
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A2_B1"]);
            }
            set
            {
                this["Scanner Model", "A2_B1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A2_A3
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A2_A3"]);
            }
            set
            {
                this["Scanner Model", "A2_A3"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A2_B3
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A2_B3"]);
            }
            set
            {
                this["Scanner Model", "A2_B3"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A2_A5
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A2_A5"]);
            }
            set
            {
                this["Scanner Model", "A2_A5"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A2_B5
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A2_B5"]);
            }
            set
            {
                this["Scanner Model", "A2_B5"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A3_A1
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A3_A1"]);
            }
            set
            {
                this["Scanner Model", "A3_A1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A3_B1
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A3_B1"]);
            }
            set
            {
                this["Scanner Model", "A3_B1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A3_A2
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A3_A2"]);
            }
            set
            {
                this["Scanner Model", "A3_A2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A3_B2
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A3_B2"]);
            }
            set
            {
                this["Scanner Model", "A3_B2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A3_A2_s
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A3_A2_s"]);
            }
            set
            {
                this["Scanner Model", "A3_A2_s"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A3_B2_s
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A3_B2_s"]);
            }
            set
            {
                this["Scanner Model", "A3_B2_s"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// The raw table spells the keys for A3_A3 through A3_B6 with an upper-case prefix
        /// ("A3_a3"), unlike the "a3_a1" style used for the A3 entries above.
        /// </summary>
        public double A3_A3
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A3_A3"]);
            }
            set
            {
                this["Scanner Model", "A3_A3"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A3_B3
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A3_B3"]);
            }
            set
            {
                this["Scanner Model", "A3_B3"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A3_A4
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A3_A4"]);
            }
            set
            {
                this["Scanner Model", "A3_A4"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A3_B4
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A3_B4"]);
            }
            set
            {
                this["Scanner Model", "A3_B4"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A3_A5
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A3_A5"]);
            }
            set
            {
                this["Scanner Model", "A3_A5"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A3_B5
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A3_B5"]);
            }
            set
            {
                this["Scanner Model", "A3_B5"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A3_A6
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A3_A6"]);
            }
            set
            {
                this["Scanner Model", "A3_A6"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double A3_B6
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A3_B6"]);
            }
            set
            {
                this["Scanner Model", "A3_B6"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double D2_A1
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "D2_A1"]);
            }
            set
            {
                this["Scanner Model", "D2_A1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double D2_B1
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "D2_B1"]);
            }
            set
            {
                this["Scanner Model", "D2_B1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// D2_A2 and D2_B2 also have no raw table row; of the D2 pairs, only D2_A1 and D2_B1 are
        /// filled from the raw dictionary.
        /// </summary>
        public double D2_A2
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "D2_A2"]);
            }
            set
            {
                this["Scanner Model", "D2_A2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double D2_B2
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "D2_B2"]);
            }
            set
            {
                this["Scanner Model", "D2_B2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// The Az_ entries come in C/S pairs by suffix. Each is its own E6 key, and the raw table
        /// maps each one under an identical name.
        /// </summary>
        public double Az_AzC
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "Az_AzC"]);
            }
            set
            {
                this["Scanner Model", "Az_AzC"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double Az_AzS
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "Az_AzS"]);
            }
            set
            {
                this["Scanner Model", "Az_AzS"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double Az_AzC_s
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "Az_AzC_s"]);
            }
            set
            {
                this["Scanner Model", "Az_AzC_s"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double Az_AzS_s
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "Az_AzS_s"]);
            }
            set
            {
                this["Scanner Model", "Az_AzS_s"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double Az_2AzC
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "Az_2AzC"]);
            }
            set
            {
                this["Scanner Model", "Az_2AzC"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double Az_2AzS
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "Az_2AzS"]);
            }
            set
            {
                this["Scanner Model", "Az_2AzS"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double Az_3AzC
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "Az_3AzC"]);
            }
            set
            {
                this["Scanner Model", "Az_3AzC"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double Az_3AzS
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "Az_3AzS"]);
            }
            set
            {
                this["Scanner Model", "Az_3AzS"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double Az_4AzC
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "Az_4AzC"]);
            }
            set
            {
                this["Scanner Model", "Az_4AzC"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double Az_4AzS
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "Az_4AzS"]);
            }
            set
            {
                this["Scanner Model", "Az_4AzS"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double Az_5AzC
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "Az_5AzC"]);
            }
            set
            {
                this["Scanner Model", "Az_5AzC"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double Az_5AzS
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "Az_5AzS"]);
            }
            set
            {
                this["Scanner Model", "Az_5AzS"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double Az_6AzC
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "Az_6AzC"]);
            }
            set
            {
                this["Scanner Model", "Az_6AzC"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double Az_6AzS
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "Az_6AzS"]);
            }
            set
            {
                this["Scanner Model", "Az_6AzS"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// The El_ entries follow the same C/S pattern, and every one of them has a row in the raw
        /// table.
        /// </summary>
        public double El_2AzC
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "El_2AzC"]);
            }
            set
            {
                this["Scanner Model", "El_2AzC"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double El_2AzS
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "El_2AzS"]);
            }
            set
            {
                this["Scanner Model", "El_2AzS"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double El_2AzC_s
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "El_2AzC_s"]);
            }
            set
            {
                this["Scanner Model", "El_2AzC_s"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double El_2AzS_s
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "El_2AzS_s"]);
            }
            set
            {
                this["Scanner Model", "El_2AzS_s"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double El_4AzC
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "El_4AzC"]);
            }
            set
            {
                this["Scanner Model", "El_4AzC"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double El_4AzS
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "El_4AzS"]);
            }
            set
            {
                this["Scanner Model", "El_4AzS"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double El_6AzC
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "El_6AzC"]);
            }
            set
            {
                this["Scanner Model", "El_6AzC"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double El_6AzS
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "El_6AzS"]);
            }
            set
            {
                this["Scanner Model", "El_6AzS"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double El_ElS
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "El_ElS"]);
            }
            set
            {
                this["Scanner Model", "El_ElS"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double El_ElC
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "El_ElC"]);
            }
            set
            {
                this["Scanner Model", "El_ElC"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double El_ElS_s
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "El_ElS_s"]);
            }
            set
            {
                this["Scanner Model", "El_ElS_s"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double El_ElC_s
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "El_ElC_s"]);
            }
            set
            {
                this["Scanner Model", "El_ElC_s"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// The stored key is "A+", while the property name and the XML attribute are A_Plus, so the
        /// store and the serialized XML name the same value differently. The raw key "A_plus"
        /// reaches this property through the table.
        /// </summary>
        public double A_Plus
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A+"]);
            }
            set
            {
                this["Scanner Model", "A+"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double B_Plus
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "B+"]);
            }
            set
            {
                this["Scanner Model", "B+"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double D_Plus
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "D+"]);
            }
            set
            {
                this["Scanner Model", "D+"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// The Minus keys use a hyphen the same way, so A_Minus is stored under "A-".
        /// </summary>
        public double A_Minus
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "A-"]);
            }
            set
            {
                this["Scanner Model", "A-"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double B_Minus
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "B-"]);
            }
            set
            {
                this["Scanner Model", "B-"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double C_Minus
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "C-"]);
            }
            set
            {
                this["Scanner Model", "C-"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double D_Minus
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "D-"]);
            }
            set
            {
                this["Scanner Model", "D-"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Tc is the last Scanner Model entry and the last row of the raw key table.
        /// </summary>
        public double Tc
        {
            get
            {
                return SafeParseDouble(this["Scanner Model", "Tc"]);
            }
            set
            {
                this["Scanner Model", "Tc"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// MercuryEncoderCorrection holds two E6 entries, and neither has a raw table row.
        /// </summary>
        public double AZ_K
        {
            get
            {
                return SafeParseDouble(this["MercuryEncoderCorrection", "AZ_K"]);
            }
            set
            {
                this["MercuryEncoderCorrection", "AZ_K"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double EL_K
        {
            get
            {
                return SafeParseDouble(this["MercuryEncoderCorrection", "EL_K"]);
            }
            set
            {
                this["MercuryEncoderCorrection", "EL_K"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// The "IR-Red laser alignment" entries use "R", so they keep their exact value when read
        /// back.
        /// </summary>
        public double AngularOffset
        {
            get
            {
                return SafeParseDouble(this["IR-Red laser alignment", "AngularOffset"]);
            }
            set
            {
                this["IR-Red laser alignment", "AngularOffset"] = value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
        public double PhaseAngle
        {
            get
            {
                return SafeParseDouble(this["IR-Red laser alignment", "PhaseAngle"]);
            }
            set
            {
                this["IR-Red laser alignment", "PhaseAngle"] = value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// These five self-test properties use the same keys as the SelfTestConstants bundle, so
        /// setting one changes what the bundle returns next, and assigning the bundle overwrites
        /// all five. MirrorQualityThreshold is the bundle's MeanQualityThreshold,
        /// MirrorOffsetThreshold its OffsetDeltaThreshold, MirrorStdThreshold its
        /// OffsetStdDevThreshold, and CurrentMirrorOffset its MirrorOffset.
        /// </summary>
        public double MirrorQualityThreshold
        {
            get
            {
                return SafeParseDouble(this["Self test constants", "MirrorQualityThreshold"]);
            }
            set
            {
                this["Self test constants", "MirrorQualityThreshold"] = value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
        public double CurrentMirrorOffset
        {
            get
            {
                return SafeParseDouble(this["Self test constants", "CurrentMirrorOffset"]);
            }
            set
            {
                this["Self test constants", "CurrentMirrorOffset"] = value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
        public double MirrorOffsetThreshold
        {
            get
            {
                return SafeParseDouble(this["Self test constants", "MirrorOffsetThreshold"]);
            }
            set
            {
                this["Self test constants", "MirrorOffsetThreshold"] = value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
        public double MirrorStdThreshold
        {
            get
            {
                return SafeParseDouble(this["Self test constants", "MirrorStdThreshold"]);
            }
            set
            {
                this["Self test constants", "MirrorStdThreshold"] = value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
        public double RefArmQualityThreshold
        {
            get
            {
                return SafeParseDouble(this["Self test constants", "RefArmQualityThreshold"]);
            }
            set
            {
                this["Self test constants", "RefArmQualityThreshold"] = value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// The two home values in SSG Encoder Model use "R", unlike the Alpha2 and Beta2 terms
        /// below, which use E6.
        /// </summary>
        public double ScannerModelSSG_AzimuthHome
        {
            get
            {
                return SafeParseDouble(this["SSG Encoder Model", "AzimuthHome"]);
            }
            set
            {
                this["SSG Encoder Model", "AzimuthHome"] = value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_ElevationHome
        {
            get
            {
                return SafeParseDouble(this["SSG Encoder Model", "ElevationHome"]);
            }
            set
            {
                this["SSG Encoder Model", "ElevationHome"] = value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// The Alpha2_ and Beta2_ terms come in S1..S4 and C1..C4 pairs. Each is a separate key,
        /// and none appears in the raw key table.
        /// </summary>
        public double ScannerModelSSG_Alpha2_S1
        {
            get
            {
                return SafeParseDouble(this["SSG Encoder Model", "Alpha2_S1"]);
            }
            set
            {
                this["SSG Encoder Model", "Alpha2_S1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Alpha2_C1
        {
            get
            {
                return SafeParseDouble(this["SSG Encoder Model", "Alpha2_C1"]);
            }
            set
            {
                this["SSG Encoder Model", "Alpha2_C1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Alpha2_S2
        {
            get
            {
                return SafeParseDouble(this["SSG Encoder Model", "Alpha2_S2"]);
            }
            set
            {
                this["SSG Encoder Model", "Alpha2_S2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Alpha2_C2
        {
            get
            {
                return SafeParseDouble(this["SSG Encoder Model", "Alpha2_C2"]);
            }
            set
            {
                this["SSG Encoder Model", "Alpha2_C2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Alpha2_S3
        {
            get
            {
                return SafeParseDouble(this["SSG Encoder Model", "Alpha2_S3"]);
            }
            set
            {
                this["SSG Encoder Model", "Alpha2_S3"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Alpha2_C3
        {
            get
            {
                return SafeParseDouble(this["SSG Encoder Model", "Alpha2_C3"]);
            }
            set
            {
                this["SSG Encoder Model", "Alpha2_C3"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Alpha2_S4
        {
            get
            {
                return SafeParseDouble(this["SSG Encoder Model", "Alpha2_S4"]);
            }
            set
            {
                this["SSG Encoder Model", "Alpha2_S4"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Alpha2_C4
        {
            get
            {
                return SafeParseDouble(this["SSG Encoder Model", "Alpha2_C4"]);
            }
            set
            {
                this["SSG Encoder Model", "Alpha2_C4"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Beta2_S1
        {
            get
            {
                return SafeParseDouble(this["SSG Encoder Model", "Beta2_S1"]);
            }
            set
            {
                this["SSG Encoder Model", "Beta2_S1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Beta2_C1
        {
            get
            {
                return SafeParseDouble(this["SSG Encoder Model", "Beta2_C1"]);
            }
            set
            {
                this["SSG Encoder Model", "Beta2_C1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Beta2_S2
        {
            get
            {
                return SafeParseDouble(this["SSG Encoder Model", "Beta2_S2"]);
            }
            set
            {
                this["SSG Encoder Model", "Beta2_S2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Beta2_C2
        {
            get
            {
                return SafeParseDouble(this["SSG Encoder Model", "Beta2_C2"]);
            }
            set
            {
                this["SSG Encoder Model", "Beta2_C2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Beta2_S3
        {
            get
            {
                return SafeParseDouble(this["SSG Encoder Model", "Beta2_S3"]);
            }
            set
            {
                this["SSG Encoder Model", "Beta2_S3"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Beta2_C3
        {
            get
            {
                return SafeParseDouble(this["SSG Encoder Model", "Beta2_C3"]);
            }
            set
            {
                this["SSG Encoder Model", "Beta2_C3"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Beta2_S4
        {
            get
            {
                return SafeParseDouble(this["SSG Encoder Model", "Beta2_S4"]);
            }
            set
            {
                this["SSG Encoder Model", "Beta2_S4"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Beta2_C4
        {
            get
            {
                return SafeParseDouble(this["SSG Encoder Model", "Beta2_C4"]);
            }
            set
            {
                this["SSG Encoder Model", "Beta2_C4"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// The ScannerModelSSG_ prefix belongs only to the property name: the keys in SSG
        /// Kinematics Model drop it, so this one is stored as "D1". That key does not clash with
        /// the Scanner Model D1 property, because the sections differ.
        /// </summary>
        public double ScannerModelSSG_D1
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "D1"]);
            }
            set
            {
                this["SSG Kinematics Model", "D1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_D2
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "D2"]);
            }
            set
            {
                this["SSG Kinematics Model", "D2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Alpha1
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Alpha1"]);
            }
            set
            {
                this["SSG Kinematics Model", "Alpha1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Alpha3
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Alpha3"]);
            }
            set
            {
                this["SSG Kinematics Model", "Alpha3"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// The DeltaTheta, Theta, Xi and DeltaZ groups each hold a _Con value plus S1..S4 and
        /// C1..C4 pairs, all as separate E6 keys.
        /// </summary>
        public double ScannerModelSSG_DeltaTheta_Con
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "DeltaTheta_Con"]);
            }
            set
            {
                this["SSG Kinematics Model", "DeltaTheta_Con"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_DeltaTheta_S1
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "DeltaTheta_S1"]);
            }
            set
            {
                this["SSG Kinematics Model", "DeltaTheta_S1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_DeltaTheta_C1
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "DeltaTheta_C1"]);
            }
            set
            {
                this["SSG Kinematics Model", "DeltaTheta_C1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_DeltaTheta_S2
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "DeltaTheta_S2"]);
            }
            set
            {
                this["SSG Kinematics Model", "DeltaTheta_S2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_DeltaTheta_C2
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "DeltaTheta_C2"]);
            }
            set
            {
                this["SSG Kinematics Model", "DeltaTheta_C2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_DeltaTheta_S3
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "DeltaTheta_S3"]);
            }
            set
            {
                this["SSG Kinematics Model", "DeltaTheta_S3"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_DeltaTheta_C3
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "DeltaTheta_C3"]);
            }
            set
            {
                this["SSG Kinematics Model", "DeltaTheta_C3"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_DeltaTheta_S4
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "DeltaTheta_S4"]);
            }
            set
            {
                this["SSG Kinematics Model", "DeltaTheta_S4"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_DeltaTheta_C4
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "DeltaTheta_C4"]);
            }
            set
            {
                this["SSG Kinematics Model", "DeltaTheta_C4"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Theta_Con
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Theta_Con"]);
            }
            set
            {
                this["SSG Kinematics Model", "Theta_Con"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Theta_S1
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Theta_S1"]);
            }
            set
            {
                this["SSG Kinematics Model", "Theta_S1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Theta_C1
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Theta_C1"]);
            }
            set
            {
                this["SSG Kinematics Model", "Theta_C1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Theta_S2
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Theta_S2"]);
            }
            set
            {
                this["SSG Kinematics Model", "Theta_S2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Theta_C2
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Theta_C2"]);
            }
            set
            {
                this["SSG Kinematics Model", "Theta_C2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Theta_S3
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Theta_S3"]);
            }
            set
            {
                this["SSG Kinematics Model", "Theta_S3"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Theta_C3
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Theta_C3"]);
            }
            set
            {
                this["SSG Kinematics Model", "Theta_C3"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Theta_S4
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Theta_S4"]);
            }
            set
            {
                this["SSG Kinematics Model", "Theta_S4"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Theta_C4
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Theta_C4"]);
            }
            set
            {
                this["SSG Kinematics Model", "Theta_C4"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_H
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "H"]);
            }
            set
            {
                this["SSG Kinematics Model", "H"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Xi_Con
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Xi_Con"]);
            }
            set
            {
                this["SSG Kinematics Model", "Xi_Con"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Xi_S1
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Xi_S1"]);
            }
            set
            {
                this["SSG Kinematics Model", "Xi_S1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Xi_C1
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Xi_C1"]);
            }
            set
            {
                this["SSG Kinematics Model", "Xi_C1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Xi_S2
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Xi_S2"]);
            }
            set
            {
                this["SSG Kinematics Model", "Xi_S2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Xi_C2
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Xi_C2"]);
            }
            set
            {
                this["SSG Kinematics Model", "Xi_C2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Xi_S3
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Xi_S3"]);
            }
            set
            {
                this["SSG Kinematics Model", "Xi_S3"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Xi_C3
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Xi_C3"]);
            }
            set
            {
                this["SSG Kinematics Model", "Xi_C3"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Xi_S4
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Xi_S4"]);
            }
            set
            {
                this["SSG Kinematics Model", "Xi_S4"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Xi_C4
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Xi_C4"]);
            }
            set
            {
                this["SSG Kinematics Model", "Xi_C4"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Stored as "X0" in the kinematics section. As an XML attribute it keeps its prefixed
        /// property name, which separates it from the Scanner Model X0 attribute.
        /// </summary>
        public double ScannerModelSSG_X0
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "X0"]);
            }
            set
            {
                this["SSG Kinematics Model", "X0"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_Y0
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "Y0"]);
            }
            set
            {
                this["SSG Kinematics Model", "Y0"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// GammaSinBeta and GammaCosBeta are stored as two separate entries; neither is worked out
        /// from the other here.
        /// </summary>
        public double ScannerModelSSG_GammaSinBeta
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "GammaSinBeta"]);
            }
            set
            {
                this["SSG Kinematics Model", "GammaSinBeta"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_GammaCosBeta
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "GammaCosBeta"]);
            }
            set
            {
                this["SSG Kinematics Model", "GammaCosBeta"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_DeltaZ_Con
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "DeltaZ_Con"]);
            }
            set
            {
                this["SSG Kinematics Model", "DeltaZ_Con"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_DeltaZ_S1
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "DeltaZ_S1"]);
            }
            set
            {
                this["SSG Kinematics Model", "DeltaZ_S1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_DeltaZ_C1
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "DeltaZ_C1"]);
            }
            set
            {
                this["SSG Kinematics Model", "DeltaZ_C1"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_DeltaZ_S2
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "DeltaZ_S2"]);
            }
            set
            {
                this["SSG Kinematics Model", "DeltaZ_S2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_DeltaZ_C2
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "DeltaZ_C2"]);
            }
            set
            {
                this["SSG Kinematics Model", "DeltaZ_C2"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_DeltaZ_S3
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "DeltaZ_S3"]);
            }
            set
            {
                this["SSG Kinematics Model", "DeltaZ_S3"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_DeltaZ_C3
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "DeltaZ_C3"]);
            }
            set
            {
                this["SSG Kinematics Model", "DeltaZ_C3"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_DeltaZ_S4
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "DeltaZ_S4"]);
            }
            set
            {
                this["SSG Kinematics Model", "DeltaZ_S4"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }
        public double ScannerModelSSG_DeltaZ_C4
        {
            get
            {
                return SafeParseDouble(this["SSG Kinematics Model", "DeltaZ_C4"]);
            }
            set
            {
                this["SSG Kinematics Model", "DeltaZ_C4"] = value.ToString("E6", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Copies each dictionary value that the key table knows about into its property through
        /// that property's setter, so the value is stored in the setter's format. Dictionary keys
        /// not in the table are ignored, and table rows whose key is absent leave the current value
        /// in place. Example: {"a1": 0.5, "foo": 1} stores "5.000000E-001" under Scanner Model/A1
        /// and ignores "foo".
        /// </summary>
        public void FillFromRawDataDictionary(Dictionary<string, double> dict)
        {
            // GetLength(0) is the number of rows; column 0 holds the raw key and column 1 the
            // property name.
            for (int i = 0; i < s_strRawToProp.GetLength(0); i++)
            {
                FillEntryFromRawDataDictionary(dict, s_strRawToProp[i, 0], s_strRawToProp[i, 1]);
            }
        }

        /// <summary>
        /// Assigns dict[strKey] to the public property named strProp by reflection. A missing key,
        /// a name that matches no public property, or a property without a public setter is skipped
        /// without an error.
        /// </summary>
        private void FillEntryFromRawDataDictionary(Dictionary<string, double> dict, string strKey, string strProp)
        {
            if (dict.ContainsKey(strKey))
            {
                // The lookup uses the runtime type and the exact, case-sensitive name from the
                // table.
                PropertyInfo prop = GetType().GetProperty(strProp);
                if (prop != null)
                {
                    MethodInfo mi = prop.GetSetMethod();
                    if (mi != null)
                    {
                        // The double is boxed into the argument array, and the setter then formats
                        // and stores it just as a direct assignment would.
                        mi.Invoke(this, new object[] { dict[strKey] });
                    }
                }
            }
        }

        /// <summary>
        /// Writes one ClrCfgCompensation element whose attributes are the version plus each public
        /// double property found by reflection, each written with "R" under the invariant culture.
        /// The values are what the getters return, so an entry missing or unparseable in the store
        /// is written as "NaN". FiberLengths, SelfTestConstants and Version are not double-typed
        /// and are not written in the loop.
        /// </summary>
        public void XmlSerialize(XmlWriter xw)
        {
            xw.WriteStartElement("ClrCfgCompensation");
            // XmlDeserialize reads this attribute back and needs it to parse as an int.
            xw.WriteAttributeString("Version", Version.ToString());
            // GetProperties returns public properties in no guaranteed order, so attribute order
            // in the output can vary; readers match attributes by name, not by position.
            foreach (PropertyInfo prop in this.GetType().GetProperties())
            {
                if (prop.PropertyType == typeof(double))
                {
                    MethodInfo mi = prop.GetGetMethod();
                    // The getter reads and parses the store again, so the attribute holds whatever
                    // the store contains at this moment.
                    double dValue = (double)mi.Invoke(this, null);
                    xw.WriteAttributeString(prop.Name,
                        dValue.ToString("R", CultureInfo.InvariantCulture));
                }
            }
            xw.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader to be on a ClrCfgCompensation start element (the ClrCftCompensation
        /// spelling is also accepted). It assigns every public double property whose name appears
        /// as an attribute. Properties with no attribute keep their current values, so reading over
        /// a populated instance merges rather than resets. An attribute that is not a valid number
        /// makes double.Parse throw, and properties assigned before it stay changed.
        /// </summary>
        public void XmlDeserialize(XmlReader xr)
        {
            // Any other node type or name throws before any property is touched.
            if (xr.NodeType != XmlNodeType.Element ||
                (xr.Name != "ClrCfgCompensation" && xr.Name != "ClrCftCompensation"))
            {
                throw new Exception("Invalid XML Encountered in ClrCfgCompensation");
            }
            // The Version attribute must be present and hold an integer; without it the reader
            // stays on the element, and int.Parse then fails on the element's empty value.
            xr.MoveToAttribute("Version");
            int iVer = int.Parse(xr.Value, CultureInfo.InvariantCulture);
            foreach (PropertyInfo prop in this.GetType().GetProperties())
            {
                // Uses the same double-only filter as XmlSerialize, so the set of properties read
                // matches the set written.
                if (prop.PropertyType == typeof(double))
                {
                    // MoveToAttribute moves onto the attribute only when it exists; otherwise the
                    // property is left alone. Names match case-sensitively, so an attribute
                    // spelled "a1" would not set A1.
                    if (xr.MoveToAttribute(prop.Name))
                    {
                        MethodInfo mi = prop.GetSetMethod();
                        // Parsing with the invariant culture matches the "R" output of
                        // XmlSerialize, and a written "NaN" comes back as NaN. The setter then
                        // stores the value again in its own format, E6 or F6 for example, so the
                        // store may hold fewer digits than the XML did.
                        mi.Invoke(this, new object[] { double.Parse(xr.Value, CultureInfo.InvariantCulture) });
                    }
                }
            }
            // The reader is still on the last attribute it moved to; Read advances past this
            // element's start tag, so the caller continues with whatever follows it.
            xr.Read();
        }

        /// <summary>
        /// Declared as int, so the double-only loops in XmlSerialize and XmlDeserialize skip it,
        /// and XmlSerialize writes it on its own as the Version attribute.
        /// </summary>
        public int Version
        {
            get { return c_nVerNum; }
        }
    }

}
