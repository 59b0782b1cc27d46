/*
 * Represents the mount that carries the active laser, together with its name, mount type and GPS
 * switch. A DynamicGridItemConverter shapes how the mount appears in the property grid.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Obratec.CoreLaser;
using Obratec.CoreLaser.Lasers;
using Obratec.LaserEdge.CustomPropertyGrid.DynamicGridItem;
using Obratec.DataBinding;
using Obratec.CoreLaser.Common;

namespace Obratec.Application.LaserEdge.LaserMount
{
	/// <summary>
	/// Summary description for LaserMount.
	/// </summary>
	[TypeConverter(typeof(DynamicGridItemConverter))]
	public class LaserMount : BindingSource
	{

		#region Member Variables
		private string 						_name;
		private Laser						_activeLaser;
		private MountType					_mountType;
		private bool 						_gpsEnabled;
		#endregion



		#region Properties
		public virtual string Name
		{
			get{ return(_name);}
			set{ _name = value;}
		}

		public virtual MountType Type
		{
			get{ return(_mountType);}
			set{ _mountType = value;}
		}
		
		/// <summary>
		/// Hidden from the grid because it is a whole Laser object rather than a simple value.
		/// </summary>
		[Browsable(false)]
		public virtual Laser ActiveLaser
		{
			get
			{ 
				return(_activeLaser);
			}
			
			set
			{
				// Refusing null means that once a laser has been assigned, ActiveLaser never
				// returns to null. Before the first assignment the getter still returns null.
				if (value == null)
					throw new ArgumentNullException("Active Laser cannot be set to null");

				_activeLaser = value;
			}
		}

		[Browsable(false)]
		public bool GPSEnabled
		{
			get
			{
				return _gpsEnabled;
			}
			set
			{
				_gpsEnabled = value;
			}
		}
		#endregion
	}
}
