/*
 * Brings together everything needed to align one laser with one tool. It holds the laser mount,
 * the set of laser targets, the computed laser position, the calibrator, the clipper sets, the
 * manual clippers and the focus settings. MinimumTargetsForAlignment writes straight through to
 * the calibrator's MinimumTargetCount and keeps it at 4 or more. Every read or write of Clippers
 * first calls SetClippers and RefreshClippers. The AutoCalibrating event keeps its handlers
 * through BindingSource's InnerAdd and InnerRemove instead of a generated backing field.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Security;
using System.Xml.Serialization;

using Obratec.Debugging;
using Obratec.Coordinates;


using Obratec.Logging;

using Obratec.CoreLaser.Projection.Clipping;
using Obratec.CoreLaser.Projection.FocusMonitoring;
using Obratec.CoreLaser.Lasers;

using Obratec.Application.LaserEdge.Tool;
using Obratec.Application.LaserEdge.LaserMount;

using Obratec.DataBinding;
using Obratec.Exceptions;

using Obratec.LaserEdge.CustomPropertyGrid.DynamicGridItem;
using Obratec.LaserEdge.CustomPropertyGrid.ExpandableList;
using Obratec.LaserEdge.CustomPropertyGrid.GridItemAttributes;
using Obratec.LaserEdge.CustomPropertyGrid.Interfaces;
using Obratec.LaserEdge.CustomPropertyGrid.PropertyOrder;

using Obratec.Repository.XmlRepository;
using Obratec.CoreLaser.Common;

namespace Obratec.Application.LaserEdge.ToolPerspective
{
	/// <summary>
	/// Summary description for ToolPerspective.
	/// </summary>
	[Serializable(), TypeConverter(typeof(DynamicGridItemConverter)),
	 DisplayNameProperty("LaserMount")]
	public partial class ToolPerspective: BindingSource, IPersistentElements, IPersistentVersion
	{
		#region Member Variables
		public event EventHandler						EvaluatingCertificationTargets;
		/// <summary>
		/// NonSerialized so the logger is left out when the perspective is serialized.
		/// </summary>
		[NonSerialized()]
		private Log							vtkLog								= Log.GetLog();
		private LaserPosition _laserPosition;
		private ClipperSet							_clippers;		
		
		private Obratec.Application.LaserEdge.LaserMount.LaserMount	_laserMount;
		
		protected LaserTargetSet					_targets;
		
		private bool								_ignoreClipZones;
	
		/// <summary>
		/// A public field, so callers can replace or null the calibrator directly;
		/// MinimumTargetsForAlignment and Calibrator then see that change.
		/// </summary>
		public Calibrator							_calibrator;
		private FocusMode							_focusMode;
		private double								_focusSize;

		/// <summary>
		/// NonSerialized, so this empty clipper set is not kept when the perspective is serialized.
		/// </summary>
		[NonSerialized()]
		private ClipperSet							_emptySet;
		private EventHandler						_evaluateCertTargets;
		private EventHandler						_autoCalibrating;
		private ManualClipperList mc;
		private Hashtable						t;

		private static int 				version;
		#endregion

		#region Constructors
		static ToolPerspective()
		{
			version = 1;
		}
		#endregion

		#region Events
		public event EventHandler AutoCalibrating
		{
			// Handlers are stored under the key "AutoCalibrating" with InnerAdd and removed with
			// InnerRemove, so whatever raises the event must use the same key.
			add{ InnerAdd("AutoCalibrating", value);}
			remove{ InnerRemove("AutoCalibrating", value);}
		}
		#endregion
	
		#region Public Properties
		[Browsable(false)]
		public virtual FocusMode FocusMode
		{
			get{ return(_focusMode);}
			set{ _focusMode = value;}
		}

		[TypeConverter(typeof(MinimumTargetConverter))]
		public virtual int MinimumTargetsForAlignment
		{
			// Both accessors use _calibrator, so they throw NullReferenceException while no
			// calibrator is attached.
			get{ return(_calibrator.MinimumTargetCount);}
			set
			{ 
				// Clamps to a floor of 4. For example, a value of 2 stores 4 and a value of 6
				// stores 6, so the calibrator never receives fewer than 4 from this path.
				if (value < 4)
					_calibrator.MinimumTargetCount = 4;
				else
					_calibrator.MinimumTargetCount = value;
			}
		}

		[Browsable(false)]
		public virtual double FocusSize
		{
			get{ return(_focusSize);}
			set{ _focusSize = value;}
		}

		[Browsable(false)]
		public virtual bool IgnoreClipZones
		{
			get{ return(_ignoreClipZones);}
			set{ _ignoreClipZones = value;}
		}
		
		[Editor(typeof(System.Drawing.Design.UITypeEditor), typeof(System.Drawing.Design.UITypeEditor)),
		 TypeConverter(typeof(ExpandableListConverter))]
		public virtual ClipperSet Clippers
		{
			get
			{
				// Every read, including each property-grid refresh, runs SetClippers and
				// RefreshClippers before returning the set. A null _clippers throws
				// NullReferenceException at RefreshClippers.
				this.SetClippers(this._clippers);
				this._clippers.RefreshClippers();
				return(_clippers);
			}
			set
			{
				// The field is assigned before SetClippers and RefreshClippers run, so both work
				// on the new set; a null value throws at RefreshClippers after the field has
				// already changed.
				_clippers = value;
				this.SetClippers(_clippers);
				this._clippers.RefreshClippers();
			}
		}

		[Browsable(false)]
		public virtual Obratec.Application.LaserEdge.LaserMount.LaserMount LaserMount
		{
			get{ return(_laserMount);}
			set
			{ 
				_laserMount = value;
			}
		}

		[TypeConverter(typeof(ExpandableListConverter)),
		 Editor(typeof(System.Drawing.Design.UITypeEditor), typeof(System.Drawing.Design.UITypeEditor)),
		 ReadOnlyTest("ReadOnlyObject")]
		public virtual LaserTargetSet Targets
		{
			get
			{ 
				return(_targets);
			}
			set
			{ 
				_targets = value;
			}
		}		
		
		[Browsable(false)]
		public virtual LaserPosition LaserPosition
		{
			// Read-only here; the laser position object can only be replaced from inside the
			// class.
			get{ return(_laserPosition);}
		}

		[Browsable(false)]
		public virtual Calibrator Calibrator
		{
			get{ return(_calibrator);}
		}		
		
		#endregion

		#region Private properties

		[Browsable(false)]
		public ManualClipperList ManualClippers
		{
			get{ return(this.mc);}
            
			set{ this.mc = value;}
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
		public virtual Hashtable PersistentElements
		{
			get{ return t;}
				
			set	{ t =value;}
		}
		#endregion
		
		#region IPersistentVersion
		[BrowsableAttribute(false)]
		public int Version 
		{ 
			get  {    return version;} 
			// Writes the static field, so the version changes for every ToolPerspective.
			set  {    version= value;} 
		}
		#endregion
	}
}
