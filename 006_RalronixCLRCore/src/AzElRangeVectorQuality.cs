/*
 * Holds two AzElRange points as a vector plus a Quality value, which stays NaN when the
 * parameterless constructor is used.
 */
using System;

using ArcSecond.Gemini.MathLibCS;

namespace Ralronix.CLR.Core
{
    public class AzElRangeVectorQuality : AzElRangeVector
    {
        public double Quality = Double.NaN;

        public AzElRangeVectorQuality()
        {
            Point = new AzElRange();
            Point2 = new AzElRange();
        }
        public AzElRangeVectorQuality(AzElRange pt1, AzElRange pt2, double qual)
        {
            Point = pt1;
            Point2 = pt2;
            Quality = qual;
        }
        public AzElRangeVectorQuality(AsiPoint3D pt, AsiVector3D vec, double qual)
        {
            Point = new AzElRange(pt);
            // The second point is built from pt + vec, so vec is an offset from pt, not an end
            // point.
            Point2 = new AzElRange(pt + vec);
            Quality = qual;
        }
    }
}
