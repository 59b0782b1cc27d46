/*
 * Holds the user-editable settings of a line scan between two az/el/range points and builds the
 * TxnClrScan that is sent to the controller. Properties expose each field to a property grid.
 * ConvertTo copies them into a new transaction and derives ScanRate from the requested point
 * spacing through CalcScanRate. It then either keeps the metrology and PVI settings or clears them
 * for a plain data scan.
 */
namespace Ralronix.CLR.Controller
{
	using System;
	using System.Drawing.Design;
	using System.Windows.Forms;	
	using System.ComponentModel;
	using Ralronix.CLR.Core;
	using Ralronix.CLR.Comm;

	public class UserScanLine
	{
		private double _rAzimuth1;
		private double _rElevation1;
		private double _rRange1;
		private double _rAzimuth2;
		private double _rElevation2;
		private double _rRange2;
		private double _rPointSpacing;
		private double _rFreq;
		private int _nTracking;
		private double _rTrackingValue;
		private int _nFocus;
		private double _rFocusValue;
		private int _nStacking=1;
		private int _nDecimation = 96;
		private bool _bDoppler = true;
		private Compensation _eCompensation = Compensation.WHOLE_PATH;
		private FilterType _eFilterType = FilterType.MEDIAN;
		private int _nFilterValue = 1;
		private TargetType _targetType = TargetType.UNKNOWN;

		/// <summary>
		/// The Metrology-PVI properties store their values directly in this object. ConvertTo
		/// copies them to the transaction only when called with metrology true.
		/// </summary>
		private MeasureInputParmsPatternMetrology _pviParams = new MeasureInputParmsPatternMetrology();
	

		public UserScanLine(){}


		/// <summary>
		/// The endpoint, compensation, decimation, doppler, filter and stacking fields are copied
		/// first because CalcScanRate reads the ranges and angles back from xscan.
		/// </summary>
		public TxnClrScan ConvertTo(bool metrology)
		{
			TxnClrScan xscan = new Ralronix.CLR.Comm.TxnClrScan();
			xscan.Az1 = _rAzimuth1;
			xscan.Az2 =_rAzimuth2;
			xscan.Compensation = _eCompensation;
			xscan.Decimation = _nDecimation;
			xscan.Doppler =_bDoppler;
			xscan.El1 =_rElevation1;
			xscan.El2 =_rElevation2;
			xscan.FilterType =_eFilterType;
			xscan.FilterValue =_nFilterValue;
			xscan.Range1 =_rRange1;
			xscan.Range2 =_rRange2;
			xscan.Stacking =_nStacking;
			// Must follow the endpoint assignments. With zero spacing, ScanRate keeps whatever
			// value the new TxnClrScan already holds.
			CalcScanRate(_rPointSpacing,xscan);
			// Set for metrology scans and replaced by DATA_ONLY below otherwise.
			xscan.ScanType = ScanDataModel.DATA_PLUS_Q;
			// Freq is sent from the Freq property's own field.
			xscan.Freq =_rFreq;
			xscan.Tracking =_nTracking;
			xscan.TrackingValue =_rTrackingValue;
			xscan.TargetType =_targetType;
			xscan.Focus =_nFocus;
			xscan.FocusValue =_rFocusValue;
			// Non-metrology scans send zero or UNKNOWN for every metrology field, whatever the
			// properties hold, and carry no PVI settings.
			if(metrology == false)
			{
				xscan.ScanType = ScanDataModel.DATA_ONLY;
				xscan.Freq = 0;
				xscan.Tracking =0;
				xscan.TrackingValue =0;
				xscan.TargetType =TargetType.UNKNOWN;
				xscan.Focus =0;
				xscan.FocusValue =0;
			}
			else
			{
				xscan.PVIParams.BoxDimension =_pviParams.BoxDimension;
				xscan.PVIParams.Stacking =_pviParams.Stacking;
				xscan.PVIParams.PointsPerSegment =_pviParams.PointsPerSegment;
			}
			return xscan;
		}//ConvertTo

		/// <summary>
		/// Wraps an angle into the range (0, 2π]: 7 becomes 7 − 2π ≈ 0.717, −π/2 becomes 3π/2, and
		/// 0 becomes 2π because the lower loop also rejects 0.
		/// </summary>
		double MakeAng0to2PI( double rad )
		{
					         
			double xpi = 2.0 * Math.PI;
				
			while( rad > xpi)
				rad -= xpi;
				
			while( rad <= 0.0 )
				rad += xpi;

			return rad;
		}//MakeAng0to2PI


		#region properties

		[Category("StartPoint"),Description("The range1 value"),
		TypeConverter(typeof(Ralronix.CLR.Controller.LinearConverter))]
		public double Range1
		{
			set{_rRange1 = value;}
			get{return _rRange1;}
		}//Range1


		[Category("StartPoint"),Description("The azimuth1 value"),
		TypeConverter(typeof(Ralronix.CLR.Controller.AngleConverter))]
		public double Azimuth1
		{
			set{_rAzimuth1 = value;}
			get{return _rAzimuth1;}
		}//Azimuth1

		[Category("StartPoint"),Description("The elevation1 value"),
		TypeConverter(typeof(Ralronix.CLR.Controller.AngleConverter))]
		public double Elevation1
		{
			set{_rElevation1 = value;}
			get{return _rElevation1;}
		}//Elevation1

		[Category("EndPoint"),Description("The range2 value"),
		TypeConverter(typeof(Ralronix.CLR.Controller.LinearConverter))]
		public double Range2
		{
			set{_rRange2 = value;}
			get{return _rRange2;}
		}//Range2

		[Category("EndPoint"),Description("The azimuth2 value"),
		TypeConverter(typeof(Ralronix.CLR.Controller.AngleConverter))]
		public double Azimuth2
		{
			set{_rAzimuth2 = value;}
			get{return _rAzimuth2;}
		}//Azimuth2

		[Category("EndPoint"),Description("The elevation2 value"),
		TypeConverter(typeof(Ralronix.CLR.Controller.AngleConverter))]
		public double Elevation2
		{
			set{_rElevation2 = value;}
			get{return _rElevation2;}
		}//Elevation2

		[Category("Parameters"),Description("The angular point spacing requested"),
		TypeConverter(typeof(Ralronix.CLR.Controller.AngleConverter))]
		public double PointSpacing
		{
			set{_rPointSpacing = value;}
			get{return _rPointSpacing;}
		}//PointSpacing

		
		[Category("Parameters"),Description("The stacking value")]
		public int Stacking
		{
			set{_nStacking = value;}
			get{return _nStacking;}
		}//Stacking

		[Category("Parameters"),Description("The decimation value")]
		public int Decimation
		{
			set{_nDecimation = value;}
			get{return _nDecimation;}
		}//Decimation

		[Category("Parameters"),Description("Whether or not to use doppler during the scan"),
		TypeConverter(typeof(Ralronix.CLR.Controller.BooleanConverter))]
		public bool Doppler
		{
			set{_bDoppler =value;}
			get{return _bDoppler;}
		}//Doppler

		[Category("Parameters"),Description("The compensation type")]
		public Compensation CompensationType
		{
			set{_eCompensation = value;}
			get{return _eCompensation;}
		}//CompensationType

		[Category("Parameters"),Description("The filter type")]
		public FilterType FilterType
		{
			set{_eFilterType = value;}
			get{return _eFilterType;}
		}//FilterType

		[Category("Parameters"),Description("The filter value")]
		public int FilterValue
		{
			set{_nFilterValue = value;}
			get{return _nFilterValue;}
		}//FilterValue
		
		[Category("Metrology"),Description("Frequency for metrology scan")]
		public double Freq
		{
			set{_rFreq = value;}
			get{return _rFreq;}
		}//Freq

		[Category("Metrology"),Description("Tracking for metrology scan")]
		public int Tracking
		{
			set{_nTracking = value;}
			get{return _nTracking;}
		}//Tracking

		[Category("Metrology"),Description("Tracking value for metrology scan")]
		public double TrackingValue
		{
			set{_rTrackingValue =value;}
			get{return _rTrackingValue;}
		}//TrackingValue

		[Category("Metrology"),Description("Target type for metrology scan")]
		public TargetType TargetType
		{
			set{_targetType =value;}
			get{return _targetType;}
		}//TargetType

		[Category("Metrology"),Description("Focus for metrology scan")]
		public int Focus
		{
			set{_nFocus = value;}
			get{return _nFocus;}
		}//Focus

		[Category("Metrology"),Description("Focus value for metrology scan")]
		public double FocusValue
		{
			set{_rFocusValue = value;}
			get{return _rFocusValue;}
		}//FocusValue

		[Category("Metrology-PVI"),Description("Box dimension (only valid for metrology and PVI target)")]
		public double BoxDimension
		{
			set{_pviParams.BoxDimension = value;}
			get{return _pviParams.BoxDimension;}
		}//BoxDimension

		[Category("Metrology-PVI"),Description("Stacking (only valid for metrology and PVI target)")]
		public int PVIStacking
		{
			set{_pviParams.Stacking = value;}
			get{return _pviParams.Stacking;}
		}//PVIStacking
		

		[Category("Metrology-PVI"),Description("Number of points (only valid for metrology and PVI target)")]
		public int NumPoints
		{
			set{_pviParams.PointsPerSegment = value;}
			get{return _pviParams.PointsPerSegment;}
		}//NumPoints
		#endregion properties//****************


		/// <summary>
		/// Converts both endpoints to Cartesian coordinates (x = −r·cosEl·sinAz, y = r·sinEl, z =
		/// r·cosEl·cosAz). It takes the straight distance between them and the angle between their
		/// direction vectors, and splits the distance into ceil(distance/spacing) points. The angle
		/// is divided by the time those points take at xscan.DataRate, which this class does not
		/// set. Example: ranges 10, elevations 0, Az1 0 and Az2 0.1 give distance ≈ 0.9996 and
		/// angle 0.1. Spacing 0.1 then gives 10 points, and a DataRate of 1000 gives time 0.01 and
		/// ScanRate 10.
		/// </summary>
		private void CalcScanRate(double pointSpacing, TxnClrScan xscan)
		{
			// Zero spacing would divide by zero in the point count, so the rate is left unchanged.
			if (pointSpacing == 0.0) return;

			double xDiff = -xscan.Range1 * Math.Cos(xscan.El1) * Math.Sin(xscan.Az1);
			double yDiff =  xscan.Range1 * Math.Sin(xscan.El1);
			double zDiff =  xscan.Range1 * Math.Cos(xscan.El1) * Math.Cos(xscan.Az1);
				
			
			double xDiff2 = -xscan.Range2 * Math.Cos(xscan.El2) * Math.Sin(xscan.Az2);
			double yDiff2 =  xscan.Range2 * Math.Sin(xscan.El2);
			double zDiff2 =  xscan.Range2 * Math.Cos(xscan.El2) * Math.Cos(xscan.Az2);
				
			double xComp = xDiff - xDiff2;
			double yComp = yDiff - yDiff2;
			double zComp = zDiff - zDiff2;
			double distComp = Math.Sqrt(xComp*xComp + yComp*yComp + zComp*zComp);
				
			double dist1 = xDiff*xDiff + yDiff*yDiff + zDiff*zDiff;
			double dist2 = xDiff2*xDiff2 + yDiff2*yDiff2 + zDiff2*zDiff2;

			double dotProduct = xDiff*xDiff2 + yDiff*yDiff2 + zDiff*zDiff2;
				
			// The dot product divided by the product of the two lengths gives the cosine of the
			// angle between the two directions from the origin.
			double thetaRad = Math.Acos( dotProduct / Math.Sqrt(dist1*dist2));
			// Ceiling rounds up so a partial step still counts as a point, e.g. 0.25/0.1 gives 3.
			int numPoints = (int) Math.Ceiling(  distComp / pointSpacing);

			double scanTime = numPoints / xscan.DataRate ;
						
			xscan.ScanRate = thetaRad / scanTime;
						
		}//CalcScanRate

	}//class
}//namespace
