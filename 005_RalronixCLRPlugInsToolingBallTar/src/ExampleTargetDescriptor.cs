using System;
using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.PlugIns.ToolingBallTargetPlugIn
{
	/// <summary>
	/// TargetDescriptor implementation.  This defines the target to the caller, and 
	/// provides methods for creating new targets, etc.
	/// </summary>
	internal class ExampleTargetDescriptor : ITargetDescriptor
	{
		/// <summary>
		/// The setting entries are the same as those of the VG descriptor. Only name, version,
		/// input type and target type differ.
		/// </summary>
		private SettingDescriptor[] _settings = new SettingDescriptor[8];  // our setting descriptors

		/// <summary>
		/// Constructor for ExampleTargetDescriptor
		/// </summary>
		public ExampleTargetDescriptor()
		{
			// initialize our settings
			_settings[0] = new SettingDescriptor(
				"DoubleSetting",
				"A Double Setting",
				"Some example setting that is a double",
				typeof(double),
				SettingDescriptor.SettingUnitType.None,
				1d);

			_settings[1] = new SettingDescriptor(
				"LengthSetting",
				"A Length Setting",
				"Some example setting that is a length",
				typeof(double),
				SettingDescriptor.SettingUnitType.Length,
				2d);

			_settings[2] = new SettingDescriptor(
				"AngleSetting",
				"An Angle Setting",
				"Some example setting that is an angle",
				typeof(double),
				SettingDescriptor.SettingUnitType.Angle,
				3d);

			_settings[3] = new SettingDescriptor(
				"TemperatureSetting",
				"A Temperature Setting",
				"Some example setting that is a temperature",
				typeof(double),
				SettingDescriptor.SettingUnitType.Temperature,
				4d);

			_settings[4] = new SettingDescriptor(
				"PressureSetting",
				"A Pressure Setting",
				"Some example setting that is a pressure",
				typeof(double),
				SettingDescriptor.SettingUnitType.Pressure,
				5d);

			_settings[5] = new SettingDescriptor(
				"BooleanSetting",
				"A Boolean Setting",
				"Some example setting that is a boolean",
				typeof(Boolean),
				SettingDescriptor.SettingUnitType.None,
				true);

			_settings[6] = new SettingDescriptor(
				"IntegerSetting",
				"An Integer Setting",
				"Some example setting that is an integer",
				typeof(Int32),
				SettingDescriptor.SettingUnitType.None,
				123);

			_settings[7] = new SettingDescriptor(
				"StringSetting",
				"A String Setting",
				"Some example setting that is a string",
				typeof(System.String),
				SettingDescriptor.SettingUnitType.None,
				"Blah");
		}

		#region ITargetDescriptor Members
		/// <summary>
		/// <return>A string for the name of this target.</return>
		/// </summary>
		public string Name
		{
			// The fixed identifier must stay distinct from the other descriptors in this plug-in.
			get { return @"ExampleP2P"; }
		}

		/// <summary>
		/// <return>A localized string for the name of this target.</return>
		/// </summary>
		public string LocalizedName
		{
			get { return Localizer.GetLocalStr("ExampleTargetNameP2P"); }
		}

		/// <summary>
		/// <return>An extended description of this target</return>
		/// </summary>
		public string Description
		{
			get { return Localizer.GetLocalStr("ExampleTargetDescription"); }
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
			get { return typeof(ExampleTarget); }
		}

		/// <summary>
		/// <return>An array of types this Target can use for Input Geometry, or null if Input is not used.</return>
		/// </summary>
		public Type[] InputGeometryType
		{
            // Accepts point-to-point input rather than the vector groups the VG descriptor takes.
            get { return new Type[] { typeof(InputGeometryPointToPoint) }; }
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
			get { return _settings; }
		}

		/// <summary>
		/// Creates an instance of this target.
		/// </summary>
		public ITarget CreateNewTargetInstance()
		{
			return new ExampleTarget();
		}

		#endregion
	}
}
