using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Obratec.Coordinates;
using Obratec.CoreLaser.Targets;
using Obratec.Repository.XmlRepository;
using LocationOptions = Obratec.Presenter.ProjectionController.Synchronizers.LocationOptions;

using ToolTarget = Obratec.Application.LaserEdge.Tool.ToolTarget;

namespace Obratec.Application.LaserEdge.ToolPerspective
{
	public partial class LaserTarget
	{
		private int							_index;
		private LocationOptions				_laserTargetType;
		private ILaserTarget				_controlTarget;

		public LaserTarget() : this(new ToolTarget())
		{
		}

		/// <summary>
		/// A laser target for a target of the tool.
		/// </summary>
		public LaserTarget(ToolTarget toolTarget)
		{
			_toolTarget = toolTarget;
			_targetData = new LaserTargetData();
			_targetData.Name = toolTarget.Name;
			_targetData.ToolLocation = toolTarget.Location;
			_targetData.Units = toolTarget.Units;
			_locationOptions = new TargetLocationOptions();
		}

		/// <summary>
		/// A target at a galvo position in the laser's origin, reference or control target list, with the control
		/// (CoreLaser) target standing for it.
		/// </summary>
		public LaserTarget(TargetTypes types, int index, ICoord2D position) : this()
		{
			_index = index;
			if ((types & TargetTypes.Origin) == TargetTypes.Origin)
				_laserTargetType = Obratec.Presenter.ProjectionController.Synchronizers.LocationOptions.Origin;
			else if ((types & TargetTypes.Reference) == TargetTypes.Reference)
				_laserTargetType = Obratec.Presenter.ProjectionController.Synchronizers.LocationOptions.Reference;
			else
				_laserTargetType = Obratec.Presenter.ProjectionController.Synchronizers.LocationOptions.Control;

			_toolTarget.Name = _laserTargetType.ToString() + " " + index;
			_targetData.Name = _toolTarget.Name;
			_targetData.TargetType = types;
			if (position != null)
				_targetData.GalvoLocation = position;

			_controlTarget = new Obratec.CoreLaser.Targets.LaserTarget(null, _toolTarget);
			_controlTarget.GalvoLocation = position;
		}

		/// <summary>
		/// The name of the tool target.
		/// </summary>
		[Browsable(false)]
		public virtual string Name
		{
			get{ return(_toolTarget == null ? null : _toolTarget.Name);}
		}

		/// <summary>
		/// The control (CoreLaser) target standing for this target, if made for one.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public ILaserTarget ControlTarget
		{
			get{ return(_controlTarget);}
		}

		/// <summary>
		/// The list (origin, reference or control) the target is in.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public LocationOptions LaserTargetType
		{
			get{ return(_laserTargetType);}
			set{ _laserTargetType = value;}
		}

		/// <summary>
		/// The target's position in its list.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public int Index
		{
			get{ return(_index);}
			set{ _index = value;}
		}

		/// <summary>
		/// The galvo position of the target.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public ICoord2D Position
		{
			get{ return(GalvoLocation);}
		}

		/// <summary>
		/// Asks for the target to be located: raises Locating.
		/// </summary>
		public void Locate()
		{
			EventHandler handler = Locating;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// Makes the target refer to the tool's own target of its name again: read back, it holds a copy.
		/// </summary>
		public void LinkToolTarget(Obratec.Application.LaserEdge.Tool.Tool tool)
		{
			ToolTarget toolTarget = tool[Name];
			if (toolTarget != null)
				_toolTarget = toolTarget;
		}

		#region IXmlSerializable interface
		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			if (Rep == null)
				Rep = new XmlRepository();
			Rep.ReadElements(reader, this);
		}

		public void WriteXml(XmlWriter writer)
		{
			if (Rep == null)
				Rep = new XmlRepository();
			Rep.WriteElements(writer, this);
		}
		#endregion
	}
}
