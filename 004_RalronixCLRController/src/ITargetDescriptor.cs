using System;

namespace Ralronix.CLR.Controller
{
    /// <summary>
    /// Interface for objects that want to supply the type information of a target\
    /// </summary>
    public interface ITargetDescriptor
    {
        /// <summary>
        /// The name of the target
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The localized name of the target
        /// </summary>
        string LocalizedName { get; }

        /// <summary>
        /// The description of the target
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Version of the target as an array of integer parts.
        /// </summary>
        int[] Version { get; }

        /// <summary>
        /// The Type of the target
        /// </summary>
        Type TargetType { get; }

        /// <summary>
        /// The Type of the input geometry this target accepts
        /// </summary>
        Type[] InputGeometryType { get; }

        /// <summary>
        /// The ArrayList of Type of output geometries this target will fire as events
        /// </summary>
        Type[] OutputGeometryType { get; }

        /// <summary>
        /// The targets settings
        /// </summary>
        SettingDescriptor[] Settings { get; }

        /// <returns>New instance of the target</returns>
        ITarget CreateNewTargetInstance();
    }
}
