using System;
using Ralronix.CLR.Controller;

namespace Ralronix.CLR.PlugIns.ToolingBallTargetPlugIn
{
    /// <summary>
    /// Tooling Ball TargetDescriptor.  This defines the target to the caller, and
    /// provides methods for creating new targets, etc.
    /// </summary>
    internal class ToolingBallTargetDescriptor : ITargetDescriptor
    {
        /// <summary>
        /// This value is the Radius setting default and also the initial radius of each
        /// ToolingBallTarget. Changing it changes both.
        /// </summary>
        internal const double DEFAULT_TB_RADIUS = 0.00635; // tb radius

        // our setting descriptors
        private SettingDescriptor[] _settings = new SettingDescriptor[1];

        /// <summary>
        /// Constructor for ToolingBallTargetDescriptor
        /// </summary>
        public ToolingBallTargetDescriptor()
        {
            // initialize our settings
            _settings[0] = new SettingDescriptor(
                "Radius",
                Localizer.GetLocalStr("Radius"),
                Localizer.GetLocalStr("RadiusDescription"),
                typeof(double),
                SettingDescriptor.SettingUnitType.Length,
                DEFAULT_TB_RADIUS);
        }

        #region ITargetDescriptor Members
        /// <summary>
        /// <return>A string for the name of this target.</return>
        /// </summary>
        public string Name
        {
            get { return @"ToolingBall"; }
        }

        /// <summary>
        /// <return>A localized string for the name of this target.</return>
        /// </summary>
        public string LocalizedName
        {
            get { return Localizer.GetLocalStr("ToolingBallTargetName"); }
        }

        /// <summary>
        /// <return>An extended description of this target</return>
        /// </summary>
        public string Description
        {
            get { return Localizer.GetLocalStr("ToolingBallTargetDescription"); }
        }

        /// <summary>
        /// <return>>The version of this target.  Format is xx,xx,xx,xx</return>
        /// </summary>
        public int[] Version
        {
            get
            {
                // A major field of zero marks this version below the 1.x examples.
                return new int[] { 0, 1, 0, 1 };
            }
        }

        /// <summary>
        /// <return>The type of this target</return>
        /// </summary>
        public Type TargetType
        {
            get { return typeof(ToolingBallTarget); }
        }

        /// <summary>
        /// <return>An array of types this Target can use for Input Geometry, or null if Input is not used.</return>
        /// </summary>
        public Type[] InputGeometryType
        {
            // Must match the type ToolingBallTarget's InputGeometry setter accepts.
            get { return new Type[] { typeof(InputGeometryPointGroup) }; }
        }

        /// <summary>
        /// <return>An array of types this Target will generate, or null if no Output Geometry is produced.</return>
        /// </summary>
        public Type[] OutputGeometryType
        {
            // The tooling ball target reports each point as a PointOutputGeometry.
            get { return new Type[] { typeof(PointOutputGeometry) }; }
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
            return new ToolingBallTarget();
        }

        #endregion
    }
}
