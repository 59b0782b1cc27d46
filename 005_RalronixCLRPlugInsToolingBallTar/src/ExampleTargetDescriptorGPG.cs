using System;
using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.PlugIns.ToolingBallTargetPlugIn
{
	/// <summary>
	/// TargetDescriptor implementation.  This defines the target to the caller, and 
	/// provides methods for creating new targets, etc.
	/// </summary>
	internal class ExampleTargetDescriptorGPG : ITargetDescriptor
	{
		#region ITargetDescriptor Members
		/// <summary>
		/// <return>A string for the name of this target.</return>
		/// </summary>
		public string Name
		{
			// Name is the fixed identifier. LocalizedName is only for display and varies with the
			// resource language.
			get { return @"ExampleGPG"; }
		}

		/// <value>A localized string for the name of this target.</value>
		public string LocalizedName
		{
			get { return Localizer.GetLocalStr("ExampleTargetNameGPG"); }
		}

		/// <value>An extended description of this target</value>
		public string Description
		{
			get { return Localizer.GetLocalStr("ExampleTargetDescriptionGPG"); }
		}

		/// <value>The version of this target.  Format is xx,xx,xx,xx</value>
		public int[] Version
		{
			get 
			{
				// A new array is returned on each call, so callers cannot change the version held
				// here.
				return new int[]{1, 0, 1, 1};
			}
		}

		/// <summary>
		/// <return>The type of this target</return>
		/// </summary>
		public Type TargetType
		{
			get { return typeof(ExampleTargetGPG); }
		}

		/// <summary>
		/// <return>An array of types this Target can use for Input Geometry, or null if Input is not used.</return>
		/// </summary>
		public Type[] InputGeometryType
		{
            // Must name the same type the InputGeometry setter checks, or planners would supply
            // input the target rejects.
            get { return new Type[] { typeof(InputGeometryGroupPointGroup) }; }
		}

		/// <summary>
		/// <return>An array of types this Target will generate, or null if no Output Geometry is produced.</return>
		/// </summary>
		public Type[] OutputGeometryType
		{
			get { return new Type[]{typeof(VectorOutputGeometry)}; }
		}


		/// <summary>
		/// <return>An array of SettingDescriptors that desribe the properties of this target, or null.</return>
		/// </summary>
		public SettingDescriptor[] Settings
		{
			// Null means no settings. Callers iterating Settings, as Reset does in other targets,
			// must check for null.
			get { return null; }
		}

		/// <summary>
		/// Creates an instance of this target.
		/// </summary>
		public ITarget CreateNewTargetInstance()
		{
			return new ExampleTargetGPG();
		}

		#endregion
	}
}
