/*
 * Measures a circle by scanning a closed loop of line segments laid around a design circle, then
 * fitting the points that come back. Execute attaches handlers for the controller's scan-data,
 * group-done and stop events, opens a group, sends one ScanLine per segment from CalcScanLines and
 * then closes the group. Each scan-data event keeps the points above the quality threshold in
 * _actionPoints and reports them as progress. On group-done, an AsiCylinderEdge seeded from the
 * design circle is fitted to all kept points and reported as done. Every path that ends the action
 * detaches all three handlers before firing done.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Core;
using Ralronix.CLR.Comm;

namespace Ralronix.CLR.Controller
{
	/// <summary>
	/// CircleScanAction
	/// </summary>
	public class CircleScanAction  : Action, IPointConverter, IVectorConverter
	{
		/// <summary>
		/// Holds the id from StartGroup, then from each ScanLine, then from EndGroup; zero or
		/// negative means failure, and OnGroupDone acts only when an event's TransID equals it.
		/// </summary>
		private int _tid;
		private double _rX;
		private double _rY;
		private double _rZ;
		private double _rI;
		private double _rJ;
		private double _rK = 1;
		private double _rR = 1;
		private double _rCoverage;
		private double _rPointSpacing;
		/// <summary>
		/// A point is kept only when its quality is strictly greater than this, so a point at
		/// exactly 30.0 is dropped.
		/// </summary>
		private double _rRequiredQuality = 30.0;
		private int _nStacking = 1;
		/// <summary>
		/// Number of vertices, and so of scan lines, that CalcScanLines produces.
		/// </summary>
		private int _nLineCount = 10;
		private int _nDecimation = 96;
		private bool _bDoppler = true;
		private ClrController _controller;
		/// <summary>
		/// Collects the kept points across every scan-data event of one Execute; it is created
		/// afresh only after StartGroup returns a positive id.
		/// </summary>
		MList<AzElRangeQuality> _actionPoints;
		private string _sLabel = "CircleScan";
		
		public CircleScanAction()
		{
		}

		[Category("Parameters")]
		[Description("The required quality for returned points")]
		public double RequiredQuality
		{
			get {return _rRequiredQuality;}
			set {_rRequiredQuality = value;}
		}

		[Category("Parameters")]
		[Description("The name for the results")]
		public string Label
		{
			get {return _sLabel;}
			set {_sLabel = value;}
		}

		/// <summary>
		/// get/set Tooling Ball Center X Position
		/// </summary>
		/// <returns></returns>
		[System.ComponentModel.TypeConverter(typeof(Point3DConverter))]
		[Category("Circle Location")]
		[Description("The X position")]
		public double X
		{
			get {return _rX;}
			set {_rX = value;}
		}

		/// <summary>
		/// get/set Y position
		/// </summary>
		/// <returns></returns>
		[System.ComponentModel.TypeConverter(typeof(Point3DConverter))]
		[Category("Circle Location")]
		[Description("The Y position")]
		public double Y
		{
			get {return _rY;}
			set {_rY = value;}
		}


		/// <summary>
		/// get/set Tooling Ball Z position
		/// </summary>
		/// <returns></returns>
		[System.ComponentModel.TypeConverter(typeof(Point3DConverter))]
		[Category("Circle Location")]
		[Description("The Z position")]
		public double Z
		{
			get {return _rZ;}
			set {_rZ = value;}
		}
		/// <summary>
		/// I - The normal vector in X direction
		/// </summary>
		[System.ComponentModel.TypeConverter(typeof(Point3DConverter))]
		[Category("Circle Orientation")]
		[Description("The normal vector in X direction")]
		public double I
		{
			get {return _rI;}
			set {_rI = value;}
		}

		/// <summary>
		/// J - The normal vector in Y direction
		/// </summary>
		[System.ComponentModel.TypeConverter(typeof(Point3DConverter))]
		[Category("Circle Orientation")]
		[Description("The normal vector in Y direction")]
		public double J
		{
			get {return _rJ;}
			set {_rJ = value;}
		}

		/// <summary>
		/// K - The normal vector in Z direction
		/// </summary>
		[System.ComponentModel.TypeConverter(typeof(Point3DConverter))]
		[Category("Circle Orientation")]
		[Description("The normal vector in Z direction")]
		public double K
		{
			get {return _rK;}
			set {_rK = value;}
		}

		[System.ComponentModel.TypeConverter(typeof(LinearConverter))]
		[Category("Circle Parameters")]
		[Description("The design radius of the circle")]
		public double Radius
		{
			get {return _rR;}
			set
			{
				_rR = value;
			}

		}

		/// <summary>
		/// Angular value passed unchanged to every generated scan line; SetParameters converts it
		/// from user angular units.
		/// </summary>
		[System.ComponentModel.TypeConverter(typeof(AngleConverter))]
		[Category("Parameters")]
		[Description("The angular point spacing requested")]
		public double PointSpacing
		{
			get {return _rPointSpacing;}
			set {_rPointSpacing = value;}

		}

		/// <summary>
		/// CalcScanLines pushes even-numbered vertices out to Radius + Coverage and odd-numbered
		/// ones in to Radius - Coverage, so segments cross the circle edge.
		/// </summary>
		[Category("Parameters")]
		[Description("The distance on other side of the circle to scan")]
		[System.ComponentModel.TypeConverter(typeof(LinearConverter))]
		public double Coverage
		{
			get {return _rCoverage;}
			set {_rCoverage = value;}

		}

		/// <summary>
		/// Sets the vertex and segment count in CalcScanLines; with zero the loops do not run and
		/// no lines are sent.
		/// </summary>
		[Category("Parameters")]
		[Description("The stacking value")]
		public int LineCount
		{
			get {return _nLineCount;}
			set {_nLineCount = value;}
		}

		[Category("Parameters")]
		[Description("The stacking value")]
		public int Stacking
		{
			get {return _nStacking;}
			set {_nStacking = value;}
		}

		[Category("Parameters")]
		[Description("The decimation value")]
		public int Decimation
		{
			get {return _nDecimation;}
			set {_nDecimation = value;}
		}



		[Category("Parameters")]
		[System.ComponentModel.TypeConverter(typeof(BooleanConverter))]
		[Description("Whether or not to use doppler during the scan")]
		public bool Doppler
		{
			get {return _bDoppler;}
			set {_bDoppler = value;}
		}



		/// <summary>
		/// Handlers are attached before any command goes out, so events raised while the group is
		/// being sent already reach them.
		/// </summary>
		public override void Execute(ClrController controller)
		{
			_controller = controller;
			controller.OnScanData += new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnMeasuredUserScan);
			controller.OnGroupDone += new EventHandler<ClrEventArgs>(controller_OnGroupDone);
			controller.OnStop += new EventHandler<ClrEventArgs>(controller_OnStop);
			_tid = controller.StartGroup ();
			// A positive id means the group opened; otherwise nothing is sent and the failure
			// block below reports the id.
			if (_tid > 0)
			{
				_actionPoints = new MList<AzElRangeQuality>();
				MList<UserScanLine> scanLines = CalcScanLines();
				foreach (UserScanLine usl in scanLines)
				{
					// Each ScanLine result overwrites _tid, and a non-positive result stops
					// further lines; EndGroup is still called.
					_tid = _controller.ScanLine(usl.ConvertTo(false));
					if (_tid <= 0) 
					{
						break;
					}
				}
				int nEndTid = _controller.EndGroup();
				// EndGroup's id replaces _tid only if every line succeeded. For example, if the
				// third ScanLine returns -5, the loop breaks, EndGroup runs, _tid stays -5, and
				// (ClrError)(-5) is reported below.
				if (_tid > 0) _tid = nEndTid;
			}
			// A zero or negative id is reported as the completion here, after the handlers are
			// detached.
			if (_tid <= 0)
			{
				controller.OnScanData -= controller_OnMeasuredUserScan;
				controller.OnGroupDone -= controller_OnGroupDone;
				controller.OnStop -= controller_OnStop;
				ClrError error = (ClrError)_tid;
				ScanActionData sad = new ScanActionData (Label, _actionPoints, error, ClrController.ErrorLookup(error));
				this.FireEventDone(sad);
			}
		}

		/// <summary>
		/// A stop ends the action whatever its source: the result carries a default AsiCircle, the
		/// points collected so far and the stop event's error.
		/// </summary>
		void controller_OnStop(object sender, ClrEventArgs e)
		{
			if (_controller != null)
			{
				_controller.OnScanData -= controller_OnMeasuredUserScan;
				_controller.OnGroupDone -= controller_OnGroupDone;
				_controller.OnStop -= controller_OnStop;
			}
			// Clearing the id means no later group-done event can match this action.
			_tid = 0;
			CircleScanActionData sad = new CircleScanActionData (Label, new AsiCylinderEdge(new AsiCircle()), _actionPoints, e.Error.ErrorCode, e.Error.ErrorString);
			this.FireEventDone(sad);
		}

		void controller_OnMeasuredUserScan(object sender, ClrEventArgsTxn<TxnClrScanData> e)
		{
			// Failed transactions and ones without data are ignored, and no progress is fired for
			// them.
			if (e.Success && (e.Txn != null) && (e.Txn.ScanData != null))
			{
				// Holds only this event's kept points, while _actionPoints keeps growing over the
				// whole group.
				MList<AzElRangeQuality> progressPoints = new MList<AzElRangeQuality>();
				foreach (AzElRangeVectorQuality point in e.Txn.ScanData)
				{
					if (point.Quality > _rRequiredQuality) 
					{
						// Only the point and its quality are kept; the vector carried by
						// AzElRangeVectorQuality is not stored.
						AzElRangeQuality aerq = new AzElRangeQuality (point.Point, point.Quality);
						_actionPoints.Add(aerq);
						progressPoints.Add(aerq);
					}
				}
				ScanActionData sad = new ScanActionData (Label, progressPoints, e.Error.ErrorCode, e.Error.ErrorString);
				this.FireEventProgress(sad);
			}
		}

		void controller_OnGroupDone (object sender, ClrEventArgs e)
		{
			// The id check skips group-done events raised for other groups.
			if (_tid == e.TransID)
			{
				_tid = 0;
				if (_controller != null)
				{
					_controller.OnScanData -= controller_OnMeasuredUserScan;
					_controller.OnGroupDone -= controller_OnGroupDone;
					_controller.OnStop -= controller_OnStop;
				}
				// The design circle from the current X/Y/Z, I/J/K and radius is the starting
				// geometry that LeastSquares fits to the kept points.
				AsiCircle circ = new AsiCircle (new AsiPoint3D (this._rX, this._rY, this._rZ), new AsiVector3D (this._rI, this._rJ, this._rK), this._rR);
				AsiCylinderEdge cyl = new AsiCylinderEdge (circ);

				AsiPoint3DCollection ptcol = new AsiPoint3DCollection();
				for (int i = 0; i < _actionPoints.Count; i++) ptcol.Add (_actionPoints[i].ToAsiPoint3D());
				cyl.LeastSquares(ptcol);

				CircleScanActionData sad = new CircleScanActionData (Label, cyl, _actionPoints, e.Error.ErrorCode, e.Error.ErrorString);
				this.FireEventDone(sad);
			}
		}

		/// <summary>
		/// Needs at least 16 fields: 1 label, 2-4 center, 5-7 normal, 8 radius, 9 line count, 10
		/// coverage, 11 point spacing, 12 stacking, 13 decimation, 14 doppler, 15 quality. Field 0
		/// is not read.
		/// </summary>
		public override bool  SetParameters(string [] substrs)
		{
			bool ok = false;
			if (substrs.Length >= 16)
			{
				ok = true;
				try
				{
					// Every field is parsed into locals first, so a bad number returns false
					// before any member changes; Convert uses the current culture.
					double x = System.Convert.ToDouble(substrs[2]);
					double y = System.Convert.ToDouble(substrs[3]);
					double z = System.Convert.ToDouble(substrs[4]);
					double i = System.Convert.ToDouble(substrs[5]);
					double j = System.Convert.ToDouble(substrs[6]);
					double k = System.Convert.ToDouble(substrs[7]);
					double r = System.Convert.ToDouble(substrs[8]);
					double c = System.Convert.ToDouble(substrs[10]);
					double s = System.Convert.ToDouble(substrs[11]);
					double q = System.Convert.ToDouble(substrs[15]);
					int l = System.Convert.ToInt32(substrs[9]);
					int t = System.Convert.ToInt32(substrs[12]);
					int d = System.Convert.ToInt32(substrs[13]);
					bool b = System.Convert.ToBoolean(substrs[14]);
					this._sLabel = substrs[1];
					AsiPoint3D center = new AsiPoint3D (x, y, z);
					center = DisplayFormat.TheInstance.UserUnitsToPointUnits (center);
					this._rX = center.X;
					this._rY = center.Y;
					this._rZ = center.Z;
					AsiVector3D normal = new AsiVector3D (i, j, k);
					normal = DisplayFormat.TheInstance.UserUnitsToVectorUnits (normal);
					this._rI = normal.I;
					this._rJ = normal.J;
					this._rK = normal.K;
					this._rR = DisplayFormat.TheInstance.UserUnitsToLinearUnits (r);
					this._rCoverage = DisplayFormat.TheInstance.UserUnitsToLinearUnits (c);
					this._rPointSpacing = DisplayFormat.TheInstance.UserUnitsToAngularUnits (s);
					// Counts, quality and the doppler flag are stored as given, with no unit
					// conversion.
					this._nLineCount = l;
					this._nStacking = t;
					this._nDecimation = d;
					this._rRequiredQuality = q;
					this._bDoppler = b;
				}
                catch (System.Exception)
				{
					ok = false;
				}
			}
			return ok;
		}

		/// <summary>
		/// Builds a local frame with its origin at the center: n is the unit normal, x a unit
		/// vector perpendicular to it, and y = n × x. Vertices are laid in that frame's z = 0 plane
		/// and then transformed.
		/// </summary>
		private MList<UserScanLine> CalcScanLines ()
		{
			MList<UserScanLine> lines = new MList<UserScanLine>();
			AsiTransformationMatrix tfm = new AsiTransformationMatrix();
			AsiVector3D n = new AsiVector3D(_rI, _rJ, _rK);
			n.UnitizeThis();
			AsiVector3D x = n.PerpendicularVector();
			x.UnitizeThis();
			AsiVector3D y = n.Cross (x);
			y.UnitizeThis();
			tfm.SetTransform(new AsiPoint3D (_rX, _rY, _rZ), x, y);
			// Angle step between vertices; for 10 lines it is 2π/10, or 36°.
			double r = ((2.0 * Math.PI) / _nLineCount );
			AsiPoint3DCollection circle = new  AsiPoint3DCollection();
			int i;
			for (i = 0; i < _nLineCount; i++)
			{
				bool w = ((i % 2) != 0);
				// Example with 4 lines, R = 10 and C = 2: local vertices are (12,0), (0,8),
				// (-12,0) and (0,-8), alternating outside and inside the circle.
				double xp = Math.Cos(i*r) * (_rR + (w ? -_rCoverage : _rCoverage));
				double yp = Math.Sin (i*r) * (_rR + (w ? -_rCoverage : _rCoverage));
				AsiPoint3D p = new AsiPoint3D (xp, yp, 0);
				p = tfm.Multiply(p);
				circle.Add (p);
			}
			// Line i runs from vertex i to vertex i+1, and the last wraps back to vertex 0, giving
			// a closed loop of LineCount lines. With an odd count, the last and first vertices are
			// both outer points.
			for (i = 0; i < circle.Count; i++)
			{
				UserScanLine usl = new UserScanLine();
				AzElRange aer = new AzElRange();
				// Each Cartesian vertex is converted to azimuth, elevation and range for the
				// scan-line endpoints.
				aer.Set (circle[i]);
				usl.Azimuth1 = aer.Az;
				usl.Elevation1 = aer.El;
				usl.Range1 = aer.Range;
				if ((i + 1) < circle.Count)
				{
					aer.Set (circle[i+1]);
				}
				else
				{
					aer.Set(circle[0]);
				}
				usl.Azimuth2 = aer.Az;
				usl.Elevation2 = aer.El;
				usl.Range2 = aer.Range;
				usl.Decimation = this._nDecimation;
				usl.Doppler = this._bDoppler;
				usl.PointSpacing = this._rPointSpacing;
				usl.Stacking = this._nStacking;
				lines.Add(usl);
			}
			return lines;
		}

		/// <summary>
		/// Exposes the center as one point for IPointConverter; the setter writes X, Y and Z
		/// together, and the property is hidden from property grids.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public AsiPoint3D ConverterPoint 
		{ 
			get 
			{ 
				return new AsiPoint3D (_rX, _rY, _rZ); 
			} 
			set 
			{
				_rX = value.X;
				_rY = value.Y;
				_rZ = value.Z;
			} 
		}

		/// <summary>
		/// Exposes the normal as one vector for IVectorConverter; the setter writes I, J and K
		/// together.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public AsiVector3D ConverterVector 
		{ 
			get 
			{ 
				return new AsiVector3D (_rI, _rJ, _rK); 
			} 
			set 
			{
				_rI = value.I;
				_rJ = value.J;
				_rK = value.K;
			} 
		}

	}
}
