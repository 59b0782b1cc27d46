/*
 * Represents one named reference point on the tool: its 3D location, units, unique ID and
 * read-only flag. It also implements the interfaces used for XML persistence and for showing it in
 * the property grid. The location is copied when it is set, so a later change to the caller's
 * coordinate object does not reach this target.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml.Serialization;

using Obratec.Coordinates;

using Obratec.CoreLaser.Targets;
using Obratec.DataBinding;
using Obratec.Exceptions;

using Obratec.LaserEdge.CustomPropertyGrid.GridItemAttributes;
using Obratec.LaserEdge.CustomPropertyGrid.Interfaces;
using Obratec.LaserEdge.CustomPropertyGrid.PropertyOrder;
using Obratec.LaserEdge.CustomPropertyGrid.DynamicGridItem;

using Obratec.Repository.XmlRepository;
using Obratec.CoreLaser.Common;

namespace Obratec.Application.LaserEdge.Tool
{
	/// <summary>
	/// Summary description for ToolTarget.
	/// </summary>
	[TypeConverter(typeof(DynamicGridItemConverter)),
	 DisplayNameProperty("Name"),
	 PropertyOrder(new string[] {"Name", "Location", "Units"}),
	 Serializable(),
	 ReadOnlyTest("ReadOnlyObject")]
	public partial class ToolTarget : BindingSource, IReadOnlyObject, IToolTarget , IXmlSerializable, IPersistentElements, IPersistentVersion
	{
		#region Member variables
		// A public delegate field that callers can set to check whether a target name is valid;
		// nothing in this file calls it.
		public TestTargetNameValid nameTestFunction;
		
		
		private	string				_name;
		
		// Kept apart from _name, so renaming a target leaves UniqueID unchanged.
		private	string				_ID;
	
		private	Coord3D				_location;
		private	Units				_units;
		private	bool				readOnlyObject = false;
		// for xml serialization
		private		XmlRepository	Rep;
		protected	String LocationAsString;
		protected	Hashtable t;
		// Static, so every ToolTarget shares a single version number.
		protected	static int	_Version;
		static ToolTarget()
		{
			// Runs once, before the first use of the type, so the shared version starts at 1.
			_Version = 1;
		}

		#endregion


		#region Class Properties
		
		[Browsable(false)]
		public virtual Units Units
		{
			get{ return(_units);}
			set{ _units = value;}
		}
		
		public	virtual string Name
		{
			get
			{ 
				 return(_name);
				
			}
			set
			{ 
				_name = value;
			}
		}
		
		[Browsable(false)]
		public virtual string UniqueID
		{
			get{ return(_ID);}
			set 
			{ 
				_ID = value;
			}
		}
		
		[Browsable(false)]
		public virtual ICoord3D Location
		{
			get{ return(_location);}
			// Builds a new Coord3D from X, Y and Z instead of keeping the given object; a null
			// value throws NullReferenceException.
			set{ _location = new Coord3D(value.X,value.Y,value.Z);}
		}
		
		
		[ReadOnly(true)]
		public virtual Coord3D TargetLocation
		{
			// Returns the same stored instance as Location, typed as Coord3D and marked read-only
			// so the grid shows it without allowing edits.
			get{ return(_location);}
		}
		
		string IToolTarget.Name
		{
			get{ return this.Name;}
		}

		ICoord3D IToolTarget.Location
		{
			get{ return this.Location;}
		}

		[BrowsableAttribute(false)]
		public bool ReadOnlyObject
		{
			get{ return readOnlyObject;}
			set{ readOnlyObject = value;}
		}
		#endregion

		#region IPersistent Interface
		[BrowsableAttribute(false)]
		public string[] ElementOrder
		{
			// Null means no element order is specified for persistence.
			get	{ return null;}
		}
			
		[BrowsableAttribute(false)]
		public Hashtable PersistentElements
		{
			get	{ return t;}
				
			set	{ t = value;}
		}
		#endregion

		#region IPersistentVersion Interface
		[BrowsableAttribute(false)]
		public  int Version
		{
			get { return _Version;}

			// Writes the static field, so setting Version on one target changes it for all
			// targets.
			set	{_Version = value;}
		}
		#endregion
	}
}
