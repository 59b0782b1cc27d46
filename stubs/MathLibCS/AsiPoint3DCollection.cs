// Stands in for the outside geometry library (MathLibCS) used by the laser radar parts:
// an ordered list of points.
using System.Collections.Generic;

namespace ArcSecond.Gemini.MathLibCS
{
    public class AsiPoint3DCollection : List<AsiPoint3D>
    {
    }
}
