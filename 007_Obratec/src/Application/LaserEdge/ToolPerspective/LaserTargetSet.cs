/*
 * Holds the laser targets for a tool perspective as a bindable list. They can be looked up by
 * position or by the name of the tool target each one refers to. It also stores minimum counts for
 * drift and calibration targets, a TargetDrifted event, a read-only flag for the property grid and
 * a version number for XML persistence.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using Obratec.Core.Debug;
using Obratec.DataBinding;
using Obratec.Exceptions;

using Obratec.CoreLaser.Targets;
using Obratec.CoreLaser.Common;
using Obratec.Application.LaserEdge.Tool;

using Obratec.LaserEdge.CustomPropertyGrid.ExpandableList;
using Obratec.LaserEdge.CustomPropertyGrid.GridItemAttributes;
using Obratec.LaserEdge.CustomPropertyGrid.Interfaces;

using Obratec.Repository.XmlRepository;

namespace Obratec.Application.LaserEdge.ToolPerspective
{
    /// <summary>
	/// Summary description for LaserTarget.
	/// </summary>
	[TypeConverter(typeof(ExpandableListConverter)), 
	ReadOnlyTest("ReadOnlyObject")]
    [Serializable()]
    public partial class LaserTargetSet : BindingList, IReadOnlyObject, IXmlSerializable, IPersistentVersion
    {
    	#region MemberVariables
    	
    	/// <summary>
    	/// Two minimum counts, one for drift-check targets and one for calibration targets; nothing
    	/// in this file reads or checks them.
    	/// </summary>
    	int minimumDriftTargets;
    	int minimumCalibrationTargets;
    	private DriftedEventHandler			_targetDrifted; 
    	private bool readOnlyObject = false;
    	private XmlRepository	Rep;
    	private static int 				version;
		#endregion

		#region Constructors
		static LaserTargetSet()
		{
			version = 1;
		}


		#endregion

        #region Events
        public event DriftedEventHandler TargetDrifted;
		#endregion

		#region Public Properties
		public LaserTarget this[int index] 
		{
			get
			{
				// requires index to exist already
				if (index > Count-1)
					throw new IndexOutOfRangeException("Doesn't exist");

				// Only indices past the end are refused here; for example, with 4 targets index 4
				// throws, and index 3 returns the last target.
				return (LaserTarget) List[index];
			}
			set
			{
				// requires index to exist already
				if (index > Count-1)
					throw new IndexOutOfRangeException("Doesn't exist");

				// Replaces an existing entry and never appends, so the list length is unchanged.
				List[index] = value;
			}
		}

		public LaserTarget this[string targetName]
		{
			get
			{
				foreach(LaserTarget target in List)
				{
					// Compares the name of each target's ToolTarget, not a name on the
					// LaserTarget, using case-sensitive equality and returning the first match. A
					// target whose ToolTarget is null throws NullReferenceException here.
					if (target.ToolTarget.Name == targetName)
						return target;
				}
				
				// A missing name throws ToolTargetNotFoundException instead of returning null, so
				// callers must catch it or be sure the name exists.
				throw new ToolTargetNotFoundException("Unable to find target name in model tool targets :" + targetName);
			}
		}

		#endregion
		
		#region IReadOnlyObject interface
		public bool ReadOnlyObject
		{
			get{ return readOnlyObject;}
			set{ readOnlyObject = value;}
		}
		#endregion
		#region IPersistentVersion
		[BrowsableAttribute(false)]
		public int Version 
		{ 
			get  {    return version;} 
			// Writes the static field, so the version changes for every LaserTargetSet.
			set  {    version= value;} 
		}
		#endregion
    }
}
