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
	public partial class ManualLaserCursor : BindingList, ILaserCursor
	{
		/// <summary>
		/// The second cursor type that Laser.ProjectedCursor accepts. Unlike AutomaticLaserCursor
		/// it derives from BindingList and carries no timing or size settings.
		/// </summary>
		private string	_name;
		private Coord2D	_position;
		private bool		_displaying;
		
		private bool		_directcursor;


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

		#endregion


		#region ILaserCursor  Members
		/// <summary>
		/// Inidicates that the users has dropped the laser cursor.
		/// </summary>
		public event EventHandler Dropped;
			
		#region Support for runtime cursor movement

		/// <summary>
		/// boundsExist tells whether the four galvo limits below hold recorded values; all of them
		/// start at zero.
		/// </summary>
		private bool boundsExist = false;
		private double galvoXMin = 0;
		private double galvoXMax = 0;
		private double galvoYMin = 0;
		private double galvoYMax = 0;

		public bool DirectCursor
		{
			get
			{
				return this._directcursor;
			}
			set
			{
				this._directcursor = value;
			}
		}
		#endregion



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
