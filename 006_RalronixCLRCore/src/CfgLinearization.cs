using System;
using System.Globalization;

namespace Ralronix.CLR.Core
{
    /// <summary>
    /// Typed view over the linearization configuration group. Like CfgCompensation, the value is
    /// kept as invariant-culture text by CfgGeneric and parsed on each read.
    /// </summary>
    public class CfgLinearization : CfgGeneric
    {
        public CfgLinearization()
            : base(ConfigType.Linearization)
        {
        }

        /// <summary>
        /// The error of the most recent linearization; NaN when missing or not a number.
        /// </summary>
        public double CurrentError
        {
            get
            {
                double dVal;
                if (double.TryParse(this["Linearization", "CurrentError"], NumberStyles.Float, CultureInfo.InvariantCulture, out dVal))
                {
                    return dVal;
                }
                return double.NaN;
            }
            set
            {
                this["Linearization", "CurrentError"] = value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
    }
}
