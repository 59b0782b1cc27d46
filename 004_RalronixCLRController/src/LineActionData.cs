/*
 * Holds the result of a two-point line measurement. The base class holds the first point with its
 * quality, and this class adds a second point as azimuth, elevation and range. Both points are
 * exposed in Cartesian and spherical form and returned by GetMeasurementPoints.
 */
using System;
using Ralronix.CLR.Core;
using ArcSecond.Gemini.MathLibCS;

namespace Ralronix.CLR.Controller
{
	/// <summary>
	/// LineActionData
	/// </summary>
	public class LineActionData : PointActionData
	{
		/// <summary>
		/// The second endpoint has no quality value of its own.
		/// </summary>
		private ArcSecond.Gemini.MathLibCS.AzElRange _point2;
		public LineActionData(string label, AzElRangeQuality  ap, AzElRange pt2, ClrError errorCode, string errorString) : base (label, ap, errorCode, errorString)
		{
			_point2 = pt2;
		}

		/// <summary>
		/// get coordinates
		/// </summary>
		/// <returns></returns>
		[System.ComponentModel.TypeConverter(typeof(Point3DConverter))]
		public double X2 { get { return _point2.ToAsiPoint3D().X; } }
		[System.ComponentModel.TypeConverter(typeof(Point3DConverter))]
		public double Y2 { get { return _point2.ToAsiPoint3D().Y; } }
		[System.ComponentModel.TypeConverter(typeof(Point3DConverter))]
		public double Z2 { get { return _point2.ToAsiPoint3D().Z; } }

		/// <summary>
		/// get spherical coordinates
		/// </summary>
		/// <returns></returns>
		[System.ComponentModel.TypeConverter(typeof(Ralronix.CLR.Controller.LinearConverter))]
		public double Range2 { get { return _point2.Range; } }

		[System.ComponentModel.TypeConverter(typeof(Ralronix.CLR.Controller.AngleConverter))]
		public double Azimuth2 { get { return _point2.Az; } }
		[System.ComponentModel.TypeConverter(typeof(Ralronix.CLR.Controller.AngleConverter))]
		public double Elevation2 { get { return _point2.El; } }

		public override AsiPoint3DCollection GetMeasurementPoints()
		{
			// The base list already ends with the first point, so the second is appended after it.
			AsiPoint3DCollection apts = base.GetMeasurementPoints();
			apts.Add(_point2.ToAsiPoint3D());
			return apts;
		}

		public override string LogFileString()
		{
			DisplayFormat df = DisplayFormat.TheInstance;
			// ConverterPoint is the first point only, so the second endpoint does not appear in
			// the log line.
			AsiPoint3D userpoint = df.PointUnitsToUserUnits(this.ConverterPoint);
			return string.Format ("{0}, {1}, {2}, {3}", base.ToString(), userpoint.X, userpoint.Y, userpoint.Z);
		}	}
}
