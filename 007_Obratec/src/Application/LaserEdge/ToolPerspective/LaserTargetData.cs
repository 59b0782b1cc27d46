/*
 * Holds the measured data for one target: name, state, location on the tool, location in galvo
 * coordinates, image, target types, units and position error. When a location already exists, a
 * new value is copied into the stored coordinate with SetAt instead of replacing it, so references
 * handed out earlier see the update. ToolLocation must be set before it or ToolTarget is read,
 * because its getter throws while it is unset.
 */
using System;
using System.ComponentModel;
using Obratec.CoreLaser.Projection.Projection2D.Controls;
using Obratec.LaserEdge.CustomPropertyGrid.PropertyOrder;
using Obratec.LaserEdge.CustomPropertyGrid.GridItemAttributes;
using Obratec.CoreLaser.Targets;
using Obratec.Coordinates;
using Obratec.CoreLaser.Common;
using Obratec.Application.LaserEdge.Tool;
using ToolTarget = Obratec.Application.LaserEdge.Tool.ToolTarget;



namespace Obratec.Application.LaserEdge.ToolPerspective
{
	/// <summary>
	/// Summary description for LaserTargetData.
	/// </summary>
	[Serializable()]
	public partial class LaserTargetData : ICloneable, ITarget
	{
		private string				_name;
		private TargetState			_state;
		private Coord3D			_toolLocation;
		private Coord2D			_galvoLocation;
		private ITargetImage		_imageData;
		private TargetTypes			_types;
		private Units				_units;
		private TargetPositionError	_targetError;

		#region ITarget Public Properties
		public string Name
		{
			set
			{
				_name = value;
			}
			get
			{
				return(_name);
			}
		}
                
		public TargetPositionError PositionError
		{
			get{ return(_targetError);}
			set
			{ 
				_targetError = value;
			}
		}
                
		[ReadOnly(true)]
		public ICoord3D ToolLocation
		{
			set
			{
				// The first assignment creates a Coord3D from the value. Later assignments write
				// into the existing instance, which keeps its identity for anyone already holding
				// it.
				if(_toolLocation == null)
					_toolLocation = new Coord3D(value);
				else
					_toolLocation.SetAt(value);
				
			}
			// Unlike GalvoLocation, which returns null when unset, this getter throws while no
			// tool location has been given.
			get
			{
				// this should be exposed as a read only property in the gui
				if(_toolLocation == null)
					throw new Exception("Target is to be aligned, however its toolLocation has not been specified");
			
				return(_toolLocation);
			}
		}		

		public Units Units
		{
			get
			{
				return(_units);
			}
			set
			{ 
				_units = value;
			}
		}

		public TargetTypes TargetType
		{
			get
			{ 
				return(_types);
			}
			set
			{ 
				_types = value;
			}
		}

		public ITargetImage Image
		{
			get
			{ 
				return(_imageData);
			}
			set{ _imageData = value;}
		}
		#endregion
	
		#region ITarget Private Properties
		public IToolTarget ToolTarget
		{
			// Builds a new ToolTarget on every read from Name and the three ToolLocation
			// coordinates, so it throws when ToolLocation is unset, and changes made to the
			// returned object are not kept.
			get{ return(new ToolTarget(Name, ToolLocation.X, ToolLocation.Y, ToolLocation.Z)); }
		}

		[ReadOnly(true)]
		public ICoord2D GalvoLocation
		{
			set
			{
				// Same pattern as ToolLocation: the first value creates a Coord2D, and later
				// values are copied into it with SetAt.
				if(_galvoLocation == null)
					_galvoLocation = new Coord2D(value);
				else
					_galvoLocation.SetAt(value);
			}
			get
			{ 
				// Returns null until a galvo location has been assigned.
				return(_galvoLocation);
			}
		}

		public TargetState State
		{
			get{ return(_state);}
			set{ _state = value;}
		}
		#endregion
	}
}
