/*
 * Holds a tool model as a bindable list of ToolTarget entries, together with the tool's name,
 * coordinate system, units, tolerance, and drift-check interval and limit. Targets are reached
 * either by position or by name. A name lookup that fails is logged and returns null instead of
 * throwing.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

using Obratec.LaserEdge.CustomPropertyGrid.GridItemAttributes;
using Obratec.LaserEdge.CustomPropertyGrid.PropertyOrder;
using Obratec.LaserEdge.CustomPropertyGrid.DynamicGridItem;


using Obratec.Logging;
using Obratec.DataBinding;

using Obratec.CoreLaser.Targets;
using Obratec.CoreLaser.Common;

namespace Obratec.Application.LaserEdge.Tool
{
	/// <summary>
	/// Summary description for Tool.
	/// </summary>
	[Serializable]
	public partial class Tool: BindingList
	{
		#region Member variables
		/// <summary>
		/// NonSerialized so the logger is left out when the tool is serialized.
		/// </summary>
		[NonSerialized()]
		private Log							vtkLog								= Log.GetLog();
		protected string								_name;
		protected CoordinateSystem				_coordinateSystem;
		protected Units							_toolUnits;
		protected double								_tolerance;
		
		private int								_driftCheckInterval;
		private double								_allowedTargetDrift;
		
		#endregion

		#region Properties

		public virtual string Name
		{
			get{ return(_name);}
			set{ _name = value;}
		}



		public virtual CoordinateSystem CoordinateSystem
		{
			get{ return(_coordinateSystem);}
			set{ _coordinateSystem = value;}
		}

		public virtual Units Units
		{
			get{ return(_toolUnits);}
			set
			{
				_toolUnits = value;
			}
		}

		public virtual double Tolerance
		{
			get{ return(_tolerance);}
			set{ _tolerance = value;}
		}

		[Browsable(false)]
		public virtual int DriftCheckInterval
		{
			get{ return(_driftCheckInterval);}
			set{ _driftCheckInterval = value;}
		}
		
		public virtual double AllowedTargetDrift
		{
			get{ return(_allowedTargetDrift);}
			set { _allowedTargetDrift = value;}
		}
		#endregion


		#region IListSource Interface

		public ToolTarget this[int index] 
		{
			get
			{
				// The stored item is cast to ToolTarget, so an item of any other type in the list
				// throws InvalidCastException here.
				return (ToolTarget) List[index];
			}
			set
			{
				// requires index to exist already
				if (index > Count-1)
					throw new IndexOutOfRangeException("Doesn't exist");

				// The check above only refuses indices past the end. For example, with 3 targets,
				// index 2 replaces the last entry and index 3 throws; the setter never adds a new
				// entry.
				List[index] = value;
			}
		}


		public ToolTarget this[string targetID]
		{
			get
			{
				// Searches in list order and returns the first target whose Name equals targetID
				// under case-sensitive string equality; any later target with the same name is
				// never returned.
				foreach(ToolTarget toolTarget in List)
				{
					if (toolTarget.Name == targetID)
						return toolTarget;
				}
				// A missing name is logged and null is returned, unlike LaserTargetSet's name
				// indexer, which throws. Callers must check the result for null.
				vtkLog.PrintError("Unable to find target ID in model tool targets :" + targetID);
				return null;
			}
		}
		
		#endregion
	}
}
