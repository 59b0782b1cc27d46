using System;
using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Core;
using Ralronix.CLR.Comm;

namespace Ralronix.CLR.Controller
{
	/// <summary>
	/// Contains common conversion and quality data to make conversion code between LS-Pro and CLR simple
	/// </summary>
	public class FrameQuality : AsiABGTransformationMatrix
	{
		/// <summary>
		/// NaN until a constructor sets it, so an unset quality is distinguishable from a real
		/// zero.
		/// </summary>
		public double Quality = Double.NaN;
		public FrameQuality(AsiABGTransformationMatrix tfm, double qual) : base (tfm)
		{
			Quality = qual;
		}
		/// <summary>
		/// Same frame built from a Cartesian origin instead of an existing matrix.
		/// </summary>
		public FrameQuality(AsiPoint3D pt, double alpha, double beta, double gamma, double qual) : base (pt.X, pt.Y, pt.Z, alpha, beta, gamma)
		{
			Quality = qual;
		}
		public FrameQuality(AzElRange aer, double alpha, double beta, double gamma, double qual) : base (aer, alpha, beta, gamma)
		{
			Quality = qual;
		}
	}
}
