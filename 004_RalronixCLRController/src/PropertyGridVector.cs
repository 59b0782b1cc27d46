/*
 * Holds a vector as three separately settable doubles so a property grid can edit I, J and K,
 * while ConverterVector, hidden from browsing, packs them into and out of an AsiVector3D for
 * Vector3DConverter.
 */
using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Core;
using System.ComponentModel;

namespace Ralronix.CLR.Controller
{
    public class PropertyGridVector : IVectorConverter
    {
        private double _rI;
        private double _rJ;
        private double _rK;

        public double I
        {
            get
            {
                return _rI;
            }
            set
            {
                _rI = value;
            }
        }

        public double J
        {
            get
            {
                return _rJ;
            }
            set
            {
                _rJ = value;
            }
        }

        public double K
        {
            get
            {
                return _rK;
            }
            set
            {
                _rK = value;
            }
        }

        /// <summary>
        /// Returns an empty string instead of the default type name.
        /// </summary>
        public override string ToString()
        {
            return "";
        }

        #region IVectorConverter Members

        /// <summary>
        /// The getter builds a new AsiVector3D on every call; the setter copies the three
        /// components, so later changes to the given vector are not seen here.
        /// </summary>
        [Browsable(false)]
        public AsiVector3D ConverterVector
        {
            get
            {
                return new AsiVector3D(I, J, K);
            }
            set
            {
                I = value.I;
                J = value.J;
                K = value.K;
            }
        }

        #endregion
    }
}
