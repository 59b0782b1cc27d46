/*
 * Defines a family of input-geometry holders that share the abstract TargetInputGeometry base,
 * whose protected constructor lets only subclasses be created. Each subclass exposes one public
 * list, holding single points, point pairs as arrays, vectors, or groups of point lists; its
 * parameterless constructor starts with an empty list.
 */
using System.Collections.Generic;

using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Controller
{
    public abstract class TargetInputGeometry
    {
        protected TargetInputGeometry()
        {
        }
    }

    public class InputGeometryPointGroup : TargetInputGeometry
    {
        public List<AzElRange> Points;

        public InputGeometryPointGroup()
        {
            Points = new List<AzElRange>();
        }

        /// <summary>
        /// Keeps the caller's list itself rather than a copy, so later changes through either
        /// reference are shared; a null argument leaves Points null.
        /// </summary>
        public InputGeometryPointGroup(List<AzElRange> pts)
        {
            Points = pts;
        }
    }

    public class InputGeometryPointToPoint : TargetInputGeometry
    {
        /// <summary>
        /// The length of each pair array is not checked.
        /// </summary>
        public List<AzElRange[]> PointPairs;

        public InputGeometryPointToPoint()
        {
            PointPairs = new List<AzElRange[]>();
        }

        /// <summary>
        /// Stores the caller's list itself, as the other list-taking constructors here do.
        /// </summary>
        public InputGeometryPointToPoint(List<AzElRange[]> ptPairs)
        {
            PointPairs = ptPairs;
        }

    }

    public class InputGeometryVectorGroup : TargetInputGeometry
    {
        public List<AzElRangeVector> Vectors;

        public InputGeometryVectorGroup()
        {
            Vectors = new List<AzElRangeVector>();
        }

        public InputGeometryVectorGroup(List<AzElRangeVector> vecs)
        {
            Vectors = vecs;
        }
    }

    public class InputGeometryGroupPointGroup : TargetInputGeometry
    {
        public List<List<AzElRange>> Groups;

        public InputGeometryGroupPointGroup()
        {
            Groups = new List<List<AzElRange>>();
        }

        public InputGeometryGroupPointGroup(List<List<AzElRange>> grps)
        {
            Groups = grps;
        }

    }
}
