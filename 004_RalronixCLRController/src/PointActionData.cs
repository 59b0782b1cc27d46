/*
 * Holds the result of an action that measured one point: a label and error from the base plus an
 * AzElRangeQuality. X, Y and Z convert that point to Cartesian on each read, while range, azimuth
 * and elevation come straight from it. GetMeasurementPoints adds the point to the base collection,
 * and LogFileString writes it in user units after the base text.
 */
using System;
using System.ComponentModel;
using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Controller
{
	/// <summary>
	/// PointActionData
	/// </summary>
	public class PointActionData : ActionData, IPointConverter
	{		
		AzElRangeQuality _actionPoint;

		public PointActionData(string label, AzElRangeQuality ap, ClrError errorCode, string errorString) : base (label, errorCode, errorString)
		{
			_actionPoint = ap;
		}

		[Browsable(false)]
		public AzElRangeQuality ActionData { get { return _actionPoint; } set { _actionPoint = value; } }

		/// <summary>
		/// Quality comes straight from the stored point and has no setter here.
		/// </summary>
		public double Quality { get { return _actionPoint.Quality; } }

		/// <summary>
		/// get coordinates
		/// </summary>
		/// <returns></returns>
		[System.ComponentModel.TypeConverter(typeof(Point3DConverter))]
		public double X { get { return _actionPoint.ToAsiPoint3D().X; } }
		[System.ComponentModel.TypeConverter(typeof(Point3DConverter))]
		public double Y { get { return _actionPoint.ToAsiPoint3D().Y; } }
		[System.ComponentModel.TypeConverter(typeof(Point3DConverter))]
		public double Z { get { return _actionPoint.ToAsiPoint3D().Z; } }

		/// <summary>
		/// get spherical coordinates
		/// </summary>
		/// <returns></returns>
		[System.ComponentModel.TypeConverter(typeof(Ralronix.CLR.Controller.LinearConverter))]
		public double Range { get { return _actionPoint.Range; } }

		[System.ComponentModel.TypeConverter(typeof(Ralronix.CLR.Controller.AngleConverter))]
		public double Azimuth { get { return _actionPoint.Az; } }
		[System.ComponentModel.TypeConverter(typeof(Ralronix.CLR.Controller.AngleConverter))]
		public double Elevation { get { return _actionPoint.El; } }

		public override AsiPoint3DCollection GetMeasurementPoints()
		{
			AsiPoint3DCollection apts = base.GetMeasurementPoints();
			// Appending to the base collection lets derived types call this and add their own
			// points after it.
			apts.Add(_actionPoint.ToAsiPoint3D());
			return apts;
		}

		public override string LogFileString()
		{
			DisplayFormat df = DisplayFormat.TheInstance;
			AsiPoint3D userpoint = df.PointUnitsToUserUnits(this.ConverterPoint);
			// The point is converted from internal units to user units before it is formatted.
			return string.Format ("{0}, {1}, {2}, {3}", base.ToString(), userpoint.X, userpoint.Y, userpoint.Z);
		}

		/// <summary>
		/// The getter converts the stored point; the setter discards its value, so converter edits
		/// never change the result.
		/// </summary>
		[Browsable(false)]
		public AsiPoint3D ConverterPoint 
		{ 
			get 
			{ 
				return _actionPoint.ToAsiPoint3D(); 
			} 
			set 
			{
				// do nothing
			} 
		}
	}
}
