/*
 * Holds a point as three separately settable doubles so a property grid can edit X, Y and Z, while
 * ConverterPoint, hidden from browsing, packs them into and out of an AsiPoint3D for
 * Point3DConverter.
 */
using ArcSecond.Gemini.MathLibCS;
using System.ComponentModel;

namespace Ralronix.CLR.Controller
{
    public class PropertyGridPoint : IPointConverter
    {
        private double _rX;
        private double _rY;
        private double _rZ;

        public double X
        {
            get
            {
                return _rX;
            }
            set
            {
                _rX = value;
            }
        }

        public double Y
        {
            get
            {
                return _rY;
            }
            set
            {
                _rY = value;
            }
        }

        public double Z
        {
            get
            {
                return _rZ;
            }
            set
            {
                _rZ = value;
            }
        }

        /// <summary>
        /// Returns an empty string instead of the default type name.
        /// </summary>
        public override string ToString()
        {
            return "";
        }

        #region IPointConverter Members

        /// <summary>
        /// The getter builds a new AsiPoint3D on every call; the setter copies the three
        /// coordinates, so later changes to the given point are not seen here.
        /// </summary>
        [Browsable(false)]
        public AsiPoint3D ConverterPoint
        {
            get
            {
                return new AsiPoint3D(X, Y, Z);
            }
            set
            {
                X = value.X;
                Y = value.Y;
                Z = value.Z;
            }
        }
        #endregion
    }
}
