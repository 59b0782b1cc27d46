/*
 * Presents one target as seen by the laser. It pairs the tool target it stands for with its
 * measured data, which lives in a LaserTargetData held in _targetData. State, galvo location,
 * image, target types and position error all read and write through that data object, so it must
 * exist before any of them is used. Two boolean views over TargetTypes keep the certification and
 * drift-check roles mutually exclusive. The class also carries a display icon, location search
 * options, a Locating event and read-only and persistence support for the property grid.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Xml.Serialization;

using Obratec.Debugging;
using Obratec.Coordinates;
using Obratec.Logging;

using Obratec.CoreLaser.Lasers;
using Obratec.CoreLaser.Projection.Projection2D.Controls;
using Obratec.CoreLaser.Targets;

using Obratec.DataBinding;
using Obratec.Exceptions;

using Obratec.Application.LaserEdge.Tool;

using Obratec.LaserEdge.CustomPropertyGrid.ExpandableList;
using Obratec.LaserEdge.CustomPropertyGrid.GridItemAttributes;
using Obratec.LaserEdge.CustomPropertyGrid.Interfaces;
using Obratec.LaserEdge.CustomPropertyGrid.PropertyOrder;

using Obratec.LaserEdge.CustomPropertyGrid.DynamicGridItem;

using Obratec.Repository.XmlRepository;
using BindingSource = Obratec.DataBinding.BindingSource;
using ToolTarget = Obratec.Application.LaserEdge.Tool.ToolTarget;


namespace Obratec.Application.LaserEdge.ToolPerspective
{
	/// <summary>
	/// Summary description for LaserTargets.
	/// </summary>
	[TypeConverter(typeof(DynamicGridItemConverter)),
	 DisplayNameProperty("Name"),
	 ReadOnlyTest("ReadOnlyObject"),
	 PropertyOrder(new string[]{"Name", "ToolTarget","GalvoLocation", "State", "TargetTypes"}),
	 Serializable()]
	public partial class LaserTarget: BindingSource, IReadOnlyObject , IXmlSerializable, IPersistentElements, IPersistentVersion
	{		
		#region Member variables
		const  int scale				= 200;
		[NonSerialized()]
		private Log							vtkLog						= Log.GetLog();
		// Public delegate fields that callers can set to check drift and certification settings;
		// nothing in this file calls them.
		public TestDriftSettingValid		driftTestFunction;
		public TestCertificationSettingValid		certificationTestFunction;
        
		private TextIcon2D					_targetIcon;
		private bool						_displayLocation;
		private LaserTargetData				_targetData;
		private TargetLocationOptions		_locationOptions;		
		
		private ToolTarget					_toolTarget;
		// The stored galvo location and target state are NonSerialized, so they are lost when the
		// target is serialized.
		[NonSerialized()]
		private Coord2D						_storedGalvoLocation;
		
		[NonSerialized()]
		private TargetState					_storedTargetState;
		private EventHandler				_locatingEvent; 
		private bool						readOnlyObject = false;
		
		
		private XmlRepository	Rep;
		private string LocationAsString;
		private string sep;
		private	Hashtable						t;
		private static int 				version;
		#endregion

		#region Constructors
		static LaserTarget()
		{
			version = 1;
		}
		#endregion

		#region Public Properties
		// The setter is absent as well as the grid edit, so the tool target can only be set from
		// inside the class.
		[ReadOnly(true)]
		public virtual ToolTarget ToolTarget
		{
			get
			{
				return(_toolTarget);
			}

		}
        
		[ReadOnly(true)]
		public virtual TargetState State
		{
			// Forwards to _targetData, so it throws NullReferenceException while no data object is
			// attached.
			get{ return(_targetData.State);}
			set
			{
				_targetData.State = value;
			}
		}

		[Browsable(false)]
		public virtual ICoord2D GalvoLocation
		{
			set{ _targetData.GalvoLocation = value;}
			get
			{
				// The null check returns the same value the next line would; in both cases the
				// data object's galvo location is returned as is.
				if (_targetData.GalvoLocation == null)
					return(null);
			
				return(_targetData.GalvoLocation);
			}
		}	
		
		[ReadOnly(true)] 
		public virtual Coord2D GalvoPosition
		{
			get
			{
				// Wraps the data's galvo location in a new Coord2D on each read, so editing the
				// returned object does not move the target.
				return new Coord2D(_targetData.GalvoLocation);
			}
		}
		
		[Browsable(false)]
		public virtual Image Image
		{
			get
			{
				// Goes through two references, _targetData and its Image, so it throws
				// NullReferenceException if either is null.
				return(_targetData.Image.Image);
			}
		}
		
		
		
		[Obsolete("This property has been provided for data binding only.")]
		[BrowsableAttribute(false)] 
		public ITargetImage ImageData
		{
			get{ return(_targetData.Image);}
			set
			{ 
				_targetData.Image = value;
			}
		}

		[Browsable(false)]
		public virtual TargetTypes TargetTypes
		{
			get{ return(_targetData.TargetType);}
			set
			{ 
				_targetData.TargetType = value;
			}
		}

		public bool CertificationTarget
		{
			// Tests only the Certification bit, so this stays true even if other TargetTypes bits
			// are also set.
			get { return ((TargetTypes & TargetTypes.Certification) == TargetTypes.Certification) ; }
			// Setting true clears DriftCheck and sets Certification. For example, with DriftCheck
			// set, (DriftCheck & ~DriftCheck) | Certification leaves only Certification, and
			// DriftTarget becomes false. Setting false clears only the Certification bit.
			set { if (value) { TargetTypes = (TargetTypes & ~TargetTypes.DriftCheck) | TargetTypes.Certification; }
				else { TargetTypes = TargetTypes & ~TargetTypes.Certification; } }
		}
		
		public bool DriftTarget
		{
			get { return ((TargetTypes & TargetTypes.DriftCheck) == TargetTypes.DriftCheck); }
			// Mirrors CertificationTarget: setting true clears Certification and sets DriftCheck,
			// and setting false clears DriftCheck and leaves every other bit alone.
			set { if (value) { TargetTypes = (TargetTypes & ~TargetTypes.Certification) | TargetTypes.DriftCheck; } else { TargetTypes = TargetTypes & ~TargetTypes.DriftCheck; } }
		}


		[Browsable(false)]
		public virtual TargetPositionError PositionError
		{
			get{ return(_targetData.PositionError);}
			set{ _targetData.PositionError = value;}					
		}

		[Browsable(false)]
		public virtual bool DisplayLocation
		{
			get{ return(_displayLocation);}
			set{ _displayLocation = value;}
		}

		[Browsable(false)]
		public virtual TextIcon2D Icon
		{
			get{ return(_targetIcon);}
			set{ _targetIcon = value;}
		}

		[Browsable(false)]
		public virtual TargetLocationOptions LocationOptions
		{
			get{ return(_locationOptions);}
			set
			{ 
				_locationOptions = value;
			}
		}	

		[Browsable(false)]
		public LaserTargetData Data
		{
			// Returns the data object itself, so changes made through it show up in this target's
			// forwarding properties.
			get{ return(_targetData);}
		}
		
		public event EventHandler Locating;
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
			// Writes the static field, so this changes the version for every LaserTarget.
			set  {    version= value;} 
		}
		#endregion
	}
}
