/*
 * Holds the settings that drive a calibration run: the minimum target count, refinement level and
 * tolerance, error tolerance, timeout, tool units and a force flag. Each property only reads or
 * writes its own private field, with no checks or notifications here.
 * ToolPerspective.MinimumTargetsForAlignment reads and writes MinimumTargetCount through this
 * object and raises values below 4 to 4.
 */
using System;


using Obratec.Debugging;
using Obratec.DataBinding;
using Obratec.CoreLaser.Common;



namespace Obratec.Application.LaserEdge.LaserMount
{
	/// <summary>
	/// Summary description for Calibrator.
	/// </summary>
	public class Calibrator : BindingSource
	{
		private int				_minimumTargetCount;
		private double 			_refinementTolerance;
		private double 			_errorTolerance;
		private int				_timeout;
		private Units			_toolUnits;
		private int				_refineLevel;
		private bool			_forceCalibrate;

		/// <summary>
		/// Accepts any value here, including zero or negatives; the floor of 4 applies only when
		/// the count is written through ToolPerspective.MinimumTargetsForAlignment.
		/// </summary>
		public virtual int MinimumTargetCount
		{
			get{ return(_minimumTargetCount);}
			set{ _minimumTargetCount = value;}
		}

		public bool ForceCalibrate
		{
			get{ return(_forceCalibrate);}
			set{ _forceCalibrate = value;}
		}

		public int RefinementLevel
		{
			get{ return(_refineLevel);}
			set{ _refineLevel = value;}
		}
		
		public double RefinementTolerance
		{
			get{ return(_refinementTolerance);}
			set{ _refinementTolerance = value;}
		}

		public virtual Units Units
		{
			get{ return(_toolUnits);}
			set
			{
				_toolUnits = value;
			}
		}

		public double ErrorTolerance
		{
			get{ return(_errorTolerance);}
			set{ _errorTolerance = value;}
		}

		public int Timeout
		{
			get{ return(_timeout);}
			set{ _timeout = value;}
		}

		public event EventHandler Calibrating;
	}
}
