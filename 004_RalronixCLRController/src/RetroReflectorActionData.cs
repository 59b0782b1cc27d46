/*
 * Point result from a retro-reflector measurement that also keeps a radius. The radius is exposed
 * through a linear converter, but LogFileString writes only the label text and the point in user
 * units.
 */
using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Controller
{
	/// <summary>
	/// RetroReflectorActionData
	/// </summary>
	public class RetroReflectorActionData  : PointActionData, IPointConverter
	{
		private double _rRadius;
		public RetroReflectorActionData (string label, AzElRangeQuality ap, double radius, ClrError errorCode, string errorString) : base (label, ap, errorCode, errorString)
		{
			_rRadius = radius;
		}

		/// <summary>
		/// get radius
		/// </summary>
		/// <returns></returns>
		[System.ComponentModel.TypeConverter(typeof(Ralronix.CLR.Controller.LinearConverter))]
		public double Radius { get { return _rRadius; } }

		public override string LogFileString()
		{
			DisplayFormat df = DisplayFormat.TheInstance;
			AsiPoint3D userpoint = df.PointUnitsToUserUnits(this.ConverterPoint);
			return string.Format ("{0}, {1}, {2}, {3}", base.ToString(), userpoint.X, userpoint.Y, userpoint.Z);
		}	}
}
