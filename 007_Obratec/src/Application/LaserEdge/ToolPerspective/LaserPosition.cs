/*
 * Holds the laser's computed position and orientation relative to the tool, plus a flag saying
 * whether that model is valid. The setters copy X, Y and Z into new Coord3D objects, so later
 * changes to the caller's object do not reach this one, and a null value throws
 * NullReferenceException. BindingSource is aliased to the Obratec type because
 * System.Windows.Forms also defines a BindingSource.
 */
using System.Windows.Forms;

using Obratec.Coordinates;
using Obratec.DataBinding;
using BindingSource = Obratec.DataBinding.BindingSource;

namespace Obratec.Application.LaserEdge.ToolPerspective
{
	/// <summary>
	/// Summary description for LaserPosition.
	/// </summary>
	public class LaserPosition : BindingSource
	{
		#region Member variables
		private Coord3D			_position;
		private Coord3D			_orientation;
		private bool			_modelValid;
		
		#endregion
		
		#region Properties
		public virtual ICoord3D Origin
		{
			get
			{
				return(_position);
			}
			set
			{
				_position = new Coord3D(value.X,value.Y,value.Z);
			}
		}
		
		public virtual ICoord3D Orientation
		{
			get{ return (_orientation);}
			set
			{ 
				_orientation = new Coord3D(value.X,value.Y,value.Z);
			}
		}

		/// <summary>
		/// Just a stored flag; setting Origin or Orientation does not change it.
		/// </summary>
		public virtual bool Valid
		{
			get
			{ 
				return(_modelValid);
			}
			set
			{ 
				_modelValid = value;
			}
		}
		#endregion
	}
}
