/*
 * Extends the core clipping boundary for editing in the property grid. It adds an integer indexer
 * over its clipping planes, a Refresh flag, a ListChanged event and a version number for XML
 * persistence. RefreshProperties.All on the class and the indexer makes the grid redraw every
 * property when one of them changes.
 */
using System;
using System.Security;

using System.Drawing.Design;

using System.ComponentModel;
using System.Xml.Serialization;

using Obratec.Coordinates;

using Obratec.CoreLaser.Projection.Clipping;
using Obratec.LaserEdge.CustomPropertyGrid.ExpandableList;

using Obratec.LaserEdge.CustomPropertyGrid.Interfaces;

using Obratec.Repository.XmlRepository;

namespace Obratec.Application.LaserEdge.ToolPerspective
{
	/// <summary>
	/// Summary description for ClippingBoundary.
	/// </summary>
	[TypeConverter(typeof(ExpandableListConverter)),
	RefreshPropertiesAttribute(RefreshProperties.All),
	Editor(typeof(System.Drawing.Design.UITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public partial class ClippingBoundary : Obratec.CoreLaser.Projection.Clipping.ClippingBoundary, IXmlSerializable, IPersistentVersion
	{
		#region Member variables
		/// <summary>
		/// NonSerialized so attached handlers are not written out with the boundary.
		/// </summary>
		[NonSerialized()]
		private EventHandler			eventHandler;
		private bool					refresh;
		private XmlRepository			Rep;
		/// <summary>
		/// Static, so all ClippingBoundary instances share one version number, and setting Version
		/// changes it for every instance.
		/// </summary>
		private static int 				version;
		
		#endregion

		#region Constructors
		static ClippingBoundary()
		{
			version = 1;
		}


		#endregion

		public event EventHandler ListChanged;

		[RefreshPropertiesAttribute(RefreshProperties.All)]
		public ClippingPlane this[int index] 
		{
			get
			{
				// requires index to exist already
				if (index > this.ClippingPlanes.Length)
					throw new IndexOutOfRangeException("Doesn't exist");

				// GetValue returns object, so the element is cast to this namespace's
				// ClippingPlane; a plane of the base core type throws InvalidCastException.
				// Array.GetValue itself throws IndexOutOfRangeException for any index outside 0 to
				// Length-1.
				return (ClippingPlane) this.ClippingPlanes.GetValue(index);
			}
		}

		[Browsable(false),RefreshPropertiesAttribute(RefreshProperties.All)]
		public bool Refresh
		{
			get{ return refresh;}
			set{ refresh = value;}
		}

		[Browsable(false)]
		public int Version 
		{ 
			get  {    return version;} 
			set  {    version= value;} 
		}


	}
}
