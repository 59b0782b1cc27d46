using System;
using Obratec.Coordinates;
using Obratec.Core.Debug;
using Obratec.DataBinding;
using Obratec.CoreLaser.Common;

namespace Obratec.Application.LaserEdge.LaserMount
{
	/// <summary>
	/// Summary description for LaserCursor.
	/// </summary>
	public partial class AutomaticLaserCursor : BindingSource, ILaserCursor
	{
		/// <summary>
		/// Settings holder for one of the two cursor types that Laser.ProjectedCursor accepts.
		/// Every setter stores its value as given, with no range check and no change notification.
		/// </summary>
		private string	_name;
		private Coord2D	_position;
		private bool		_displaying;
		/// <summary>
		/// PulseDelay and TimeOut are plain ints with no unit stated here; zero or negative values
		/// are kept unchanged.
		/// </summary>
		private int		_pulseDelay;
		private int		_timeout;
		private double	_cursorSize;
		private double	_projectingDistance;
		private Units		_units;

		#region Properties
		public virtual string Name
		{
			get{ return(_name);}
			set{ _name = value;}
		}


		public virtual Coord2D Location
		{
			get
			{
				return(_position);
			}
		  set
		  {
		  	_position = value;
		  }
		}
	

		public int TimeOut
		{
			get{ return(_timeout);}
			set{ _timeout = value;}
		}	
		
		public double CursorSize
		{
			get{ return(_cursorSize);}
			set{ _cursorSize = value;}
		}

		public double ProjectingDistance
		{
			get{ return(_projectingDistance);}
			set{ _projectingDistance = value;}
		}

		public Units Units
		{
			get{ return(_units);}
			set
			{ 
				_units = value;
			}
		}

		public int PulseDelay
		{
			get{ return(_pulseDelay);}
			set{ _pulseDelay = value;}
		}

		#endregion


		#region ILaserCursor  Members
		/// <summary>
		/// Inidicates that the users has dropped the laser cursor.
		/// </summary>
		public event EventHandler Dropped;
			
		/// <summary>
		/// Indicates if the cursor is currently displaying or not.  Not actually used internally, used by controls that wish
		/// to have the laser displaying control the function and visiblity of the control.
		/// </summary>
		public virtual bool Displaying
		{
			get{ return(_displaying);}
			set
			{
				_displaying = value;
			}
		}
		#endregion

	}
}
