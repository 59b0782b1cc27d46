/*
 * Extends the core manual clipper so it can be edited in the property grid and saved to XML. It
 * exposes the clip boundary as this namespace's ClippingBoundary and shows its Name under the
 * label ClipperName. The attributes hide Name, order ClipperName before Boundary, and use
 * ReadOnlyObject to decide whether the clipper can be edited. ClipperID can be assigned only once.
 * ElementOrder lists the members that persistence handles.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Security;

using System.Xml.Serialization;

using Obratec.Coordinates;

using Obratec.CoreLaser.Projection.Clipping;
using Obratec.LaserEdge.CustomPropertyGrid.DynamicGridItem;
using Obratec.LaserEdge.CustomPropertyGrid.ExpandableList;
using Obratec.LaserEdge.CustomPropertyGrid.GridItemAttributes;
using Obratec.LaserEdge.CustomPropertyGrid.Interfaces;
using Obratec.LaserEdge.CustomPropertyGrid.PropertyOrder;

using Obratec.Repository.XmlRepository;


namespace Obratec.Application.LaserEdge.ToolPerspective
{
	/// <summary>
	/// Summary description for ManualClipper.
	/// </summary>
	[TypeConverter(typeof(DynamicGridItemConverter)),
	ReadOnlyTest("ReadOnlyObject"),
	PropertyHide("Name"),
	PropertyOrder(new String[] {"ClipperName", "Boundary"})]
	public partial class ManualClipper : Obratec.CoreLaser.Projection.Clipping.ManualClipper, IReadOnlyObject, IPersistentElements, IPersistentVersion, IXmlSerializable
	{
		#region Member variables
		private bool			readOnlyObject = false;
		private string			name;
		[NonSerialized()]
		private EventHandler			eventHandler;
		private XmlRepository	Rep;
		private Hashtable						t;
		private static int 				version;
		#endregion

		#region Constructors
		static ManualClipper()
		{
			version = 1;
		}
		#endregion

		public event EventHandler PropertyChanged;
		
		#region ClippingBoundary overriden and event
		[TypeConverter(typeof(ClipListConverter))]
		public ClippingBoundary Boundary
		{
			// Casts the base boundary to this namespace's ClippingBoundary, so a base boundary of
			// the core type throws InvalidCastException here. The setter goes through
			// SetClipBoundary instead of writing the field directly.
			get{ return (ClippingBoundary)base.ClipBoundary;}
			set{ this.SetClipBoundary(value);}
		}		
		#endregion
		#region ManualClipper overriden and event
		[BrowsableAttribute(false)]
		public override string ClipperID
		{
			get{ return(base.ClipperID);}
			// Write-once: the value is stored only while the base ID is still null, and later
			// assignments are silently ignored. For example, setting "A" and then "B" leaves the
			// ID as "A".
			set
			{
				//only set once..
				if (base.ClipperID == null)
					base.ClipperID = value;
			}
		}	
		#endregion
	
        #region Local properties
		/// <summary>
		/// Custom property added due to PropertyOrder being unable to work with Properties and AttributesExtended properties in obratec.layeredge.customPropertyGrid
		/// </summary>
		public string ClipperName
		{
			// A plain alias for Name. It exists because Name itself is hidden from the grid by
			// PropertyHide.
			get{ return(Name);}
			set{ Name = value;}
		}		
		#endregion
		
		#region IReadOnlyObject interface
		[BrowsableAttribute(false)]
		public bool ReadOnlyObject
		{
			get{ return readOnlyObject;}
			set{ readOnlyObject = value;}
		}
		#endregion
	
		#region IPersistent interface
		[BrowsableAttribute(false)]
		public string[] ElementOrder
		{
			get
			{ 
				// Builds a new array of 12 names on every read. Unlike the null ElementOrder of
				// the other persistent classes here, it fixes the order in which these members are
				// handled.
				return new String[]{"Type","Position", "Height", "Width","ClipperID","Name",  
		
									"Boundary", "PropertyOrder","DisplayNameProperty", 
									"PropertyHide", "ReadOnlyObject",
									"Rep"};
			}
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
			// Writes the static field, so the version changes for every ManualClipper.
			set  {    version= value;} 
		}
		#endregion
	}
}
