// Stands in for the outside geometry library (MathLibCS) used by the laser radar parts:
// running statistics (count, mean, sample standard deviation) of added values.
using System;

namespace ArcSecond.Gemini.MathLibCS
{
    public class AsiStat
    {
        private int _count;
        private double _mean;
        private double _m2;

        public AsiStat()
        {
        }

        /// <summary>Adds one value (Welford's update).</summary>
        public void AddValue(double value)
        {
            _count++;
            double delta = value - _mean;
            _mean += delta / _count;
            _m2 += delta * (value - _mean);
        }

        public int Count
        {
            get { return _count; }
        }

        /// <summary>Mean of the values; NaN when none were added.</summary>
        public double Mean
        {
            get { return _count > 0 ? _mean : double.NaN; }
        }

        /// <summary>Sample (n - 1) standard deviation; 0 for fewer than two values.</summary>
        public double StandardDeviation
        {
            get { return _count > 1 ? Math.Sqrt(_m2 / (_count - 1)) : 0.0; }
        }
    }

    /// <summary>
    /// Statistics kept by the self test; the callers use only the members of AsiStat.
    /// </summary>
    public class AsiMedianStat : AsiStat
    {
        public AsiMedianStat()
        {
        }
    }
}
