/*
 * Describes one physical laser for the mount: its identity (name, serial number, manufacture
 * date), the X and Y galvos, its parameter set, dynamic timing data and the switch that turns it
 * on, its certification history, and the menu and cursor it projects. Most of the hardware members
 * carry Browsable(false), so the property grid shows only the identity fields and the ShowCenter
 * and ShowArea flags. Only the ProjectedCursor setter checks its input; every other accessor
 * passes its field through unchanged.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Obratec.Core.Debug;
using Obratec.Core.XmlConversion;
using Obratec.Core.XmlConversion.XmlMapping;
using Obratec.CoreLaser.Calibration;
using Obratec.CoreLaser.Lasers;
using Obratec.CoreLaser.Lasers.ParallelProjectors.GalvoTiming.DynamicTiming.Processing;
using Obratec.Coordinates;
using Obratec.CoreLaser.Targets;
using Obratec.DataBinding;
using Obratec.Logging;
using Obratec.CoreLaser.Common;


namespace Obratec.Application.LaserEdge.LaserMount
{
	/// <summary>
	/// Summary description for Laser.
	/// </summary>
	public partial class Laser : BindingSource
	{

		#region Member Variables
		/// <summary>
		/// Marked NonSerialized so the shared log instance is not written out along with the laser.
		/// </summary>
		[NonSerialized()]
		private Log							vtkLog								= Log.GetLog();
		private string 						_name;
		private string					_serialNumber;
		private double						_temperature;
		private DateTime					_manufactureDate;
		
		private bool						_useDynamicTiming;
		
		/// <summary>
		/// Indexed by StandAloneLaserHead.x and StandAloneLaserHead.y through GalvoX and GalvoY, so
		/// the array needs an entry at both indices.
		/// </summary>
		private LaserGalvo[]		_galvos;
		private LaserParameterSet			_laserParameters;
		private DynTimingData		_dynamicTimingData;
		private CertificationHistory		_certificationHistory;
		private bool						_showCenter;
		private bool						_showArea;
		
		private LaserMenu 					_projectedMenu;


		private ILaserCursor				_projectedCursor;
		#endregion

		#region Properties
		public virtual string Name
		{
			get{ return(_name);}
			set{ _name = value;}
		}

		public virtual string SerialNumber
		{
			get{ return(_serialNumber);}
			set
			{
				_serialNumber = value;
			}			
		}

		/// <summary>
		/// ReadOnly(true) only stops editing in the property grid; code can still assign the date
		/// through the setter.
		/// </summary>
		[Editor(typeof(System.Drawing.Design.UITypeEditor), typeof(System.Drawing.Design.UITypeEditor)), 
		 TypeConverter(typeof(System.ComponentModel.DateTimeConverter)), ReadOnly(true)]
		public virtual DateTime ManufactureDate
		{
			get{ return(_manufactureDate);}
			set{ _manufactureDate = value;}
		}

		[Obsolete("Not actually connected to anything right now")]
		public virtual double Temperature
		{
			get{ return(_temperature);}
			set{ _temperature = value;}
		}

		/// <summary>
		/// Browsable(false) keeps the galvo out of the property grid. The getter throws if _galvos
		/// is null or too short for the index.
		/// </summary>
		[Browsable(false)]
		public virtual LaserGalvo GalvoX
		{
			get
			{ 
				return(_galvos[StandAloneLaserHead.x]);
			}
		}

		[Browsable(false)]
		public virtual LaserGalvo GalvoY
		{
			get
			{
				return(_galvos[StandAloneLaserHead.y]);
			}
		}

		[Browsable(false)]
		public virtual DynTimingData DynamicTimingData
		{
			get{ return(_dynamicTimingData);}
			set
			{
				_dynamicTimingData = value;
			}
		}

		[Browsable(false)]
		public virtual bool UseDynamicTiming
		{
			get{ return(_useDynamicTiming);}
			set{ _useDynamicTiming = value;}
		}

		[Browsable(false)]
		public virtual LaserParameterSet Parameters
		{
			get{ return(_laserParameters);}
			set{ _laserParameters = value;}
		}
		
		[Browsable(false)]
		public virtual CertificationHistory CertificationHistory
		{
			// There is no setter, so the history object can only be changed through its own
			// members, not replaced.
			get{return(_certificationHistory);}
		}

		[Browsable(false)]
		public virtual LaserMenu ProjectedMenu
		{
			get{ return(_projectedMenu);}
		}
	
		[BrowsableAttribute(false)]
		public virtual ILaserCursor ProjectedCursor
		{
			get{ return(_projectedCursor);}
			set
			{
				// The check compares exact runtime types, so a class derived from
				// AutomaticLaserCursor or ManualLaserCursor is also refused. Null skips the check
				// and clears the cursor. For example, a ManualLaserCursor is stored, and any other
				// ILaserCursor throws before the field changes.
				if (value != null && value.GetType() != typeof(AutomaticLaserCursor) && value.GetType() != typeof(ManualLaserCursor) )
					throw new Exception("Cursor Type : " + value.GetType().ToString() + " is not a valid projections cursor for use with a PP 600");
					
				_projectedCursor = value;
			}
		}

		public virtual bool ShowCenter
		{
			get{ return(_showCenter);}
			set{ _showCenter = value;}
		}

		public virtual bool ShowArea
		{
			get{ return(_showArea);}
			set{ _showArea = value;}
		}
		#endregion
		
	}
}
