/*
 * Extends the core clipping plane so it can be edited and persisted: it adds a read-only flag, a
 * table of persistent elements and a version number. Origin and Normal are overridden only to
 * attach this namespace's Coord3DTypeConverter, which the grid uses to show and parse them. Both
 * still read and write the base values unchanged. PropertyOrder puts Origin before Normal in the
 * grid, and ReadOnlyTest points the grid at the ReadOnlyObject property to decide whether the
 * plane can be edited.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;

using Obratec.Coordinates;
using Obratec.LaserEdge.CustomPropertyGrid.GridItemAttributes;
using Obratec.LaserEdge.CustomPropertyGrid.Interfaces;
using Obratec.LaserEdge.CustomPropertyGrid.PropertyOrder;
using Obratec.Logging;
using Obratec.CoreLaser.Projection.Clipping;
using Obratec.Repository.XmlRepository;

namespace Obratec.Application.LaserEdge.ToolPerspective
{
	/// <summary>
	/// Summary description for ClippingPlane.
	/// </summary>
	[TypeConverter(typeof(Obratec.LaserEdge.CustomPropertyGrid.DynamicGridItem.DynamicGridItemConverter)),
	ReadOnlyTest("ReadOnlyObject"),
	PropertyOrder(new String[] {"Origin", "Normal"})]
	public partial class ClippingPlane : Obratec.CoreLaser.Projection.Clipping.ClippingPlane, IReadOnlyObject, IPersistentElements, IPersistentVersion, IXmlSerializable
	{
		#region Member variables
		// NonSerialized so the logger stays out of serialized planes.
		[NonSerialized()]
		private Log								vtkLog		= Log.GetLog();
		private bool			readOnlyObject = false;
		private XmlRepository	Rep;
		// The string fields hold coordinate text and a separator for the class's XML reading and
		// writing; nothing in this file uses them.
		private String OriginAsString;
		private String NormalAsString;
		private String sep;
		private	Hashtable						t;
		[NonSerialized()]
		private EventHandler			eventHandler;
		// Static, so the version is shared by every ClippingPlane.
		private static int 				version;
		#endregion

		#region Constructors

		static ClippingPlane()
		{
			version = 1;
		}
		#endregion
		
		#region ClippingPlane overriden and event
		#region Origin
		[TypeConverter(typeof(Coord3DTypeConverter))]
		public override Coord3D Origin
		{
			// Only passes the value through; the override exists to carry the TypeConverter
			// attribute.
			get{ return base.Origin;}
			set{ base.Origin = value;}
		}
		#endregion		

		#region Normal
		[TypeConverter(typeof(Coord3DTypeConverter))]
		public override Coord3D Normal
		{
			get{ return base.Normal;}
			set{ base.Normal = value;}
		}
		#endregion
		#endregion
		
		#region IReadOnlyObject interface
		[Browsable(false)]
		public bool ReadOnlyObject
		{
			get{ return readOnlyObject;}
			set{ readOnlyObject = value;}
		}
		#endregion

		public event EventHandler PropertyChanged;
	
		#region IPersistent interface
		[BrowsableAttribute(false)]
		public string[] ElementOrder
		{
			// Null means no element order is specified for persistence.
			get	{ return null;}
		}
			
		[BrowsableAttribute(false)]
		public Hashtable PersistentElements
		{
			get{ return t;}
				
			set	{ t = value;}
		}
		#endregion


		#region IPersistentVersion
		[BrowsableAttribute(false)]
		public int Version 
		{ 
			get  {    return version;} 
			// Writes the static field, so this changes the version for every plane.
			set  {    version= value;} 
		}
		#endregion
	}
}
