using System;
using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.PlugIns.ToolingBallTargetPlugIn
{
	/// <summary>
	/// TargetDescriptor implementation.  This defines the target to the caller, and 
	/// provides methods for creating new targets, etc.
	/// </summary>
	internal class TrihedralTargetDescriptor : ITargetDescriptor
	{
		#region ITargetDescriptor Members
        /// <summary>
        /// <return>A string for the name of this target.</return>
        /// </summary>
        public string Name
		{
			get { return @"Trihedral"; }
		}

        /// <summary>
        /// <return>A localized string for the name of this target.</return>
        /// </summary>
        public string LocalizedName
		{
			get { return Localizer.GetLocalStr("TrihedralTargetName"); }
		}

        /// <summary>
        /// <return>An extended description of this target</return>
        /// </summary>
        public string Description
		{
			get { return Localizer.GetLocalStr("TrihedralTargetDescription"); }
		}

        /// <summary>
        /// <return>>The version of this target.  Format is xx,xx,xx,xx</return>
        /// </summary>
        public int[] Version
		{
			get 
			{
				return new int[]{1, 0, 0, 1};
			}
		}

        /// <summary>
        /// <return>The type of this target</return>
        /// </summary>
        public Type TargetType
		{
			get { return typeof(TrihedralTarget); }
		}

        /// <summary>
        /// <return>An array of types this Target can use for Input Geometry, or null if Input is not used.</return>
        /// </summary>
        public Type[] InputGeometryType
		{
            // Takes the same point group input as the tooling ball target but declares frame
            // output instead of points.
            get { return new Type[] { typeof(InputGeometryPointGroup) }; }
        }

        /// <summary>
        /// <return>An array of types this Target will generate, or null if no Output Geometry is produced.</return>
        /// </summary>
        public Type[] OutputGeometryType
		{
			get { return new Type[]{typeof(FrameOutputGeometry)}; }
		}

        /// <summary>
        /// <return>An array of SettingDescriptors that desribe the properties of this target, or null.</return>
        /// </summary>
        public SettingDescriptor[] Settings
		{
			// Null means no settings. Callers iterating Settings must check for null.
			get { return null; }
		}

        /// <summary>
        /// Creates an instance of this target.
        /// </summary>
        public ITarget CreateNewTargetInstance()
		{
			return new TrihedralTarget();
		}

		#endregion
	}
}
