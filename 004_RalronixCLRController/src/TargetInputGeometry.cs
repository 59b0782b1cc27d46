using System;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Controller
{
    /// <summary>
    /// Defines the target input geometry base class
    /// </summary>
    public class TargetInputGeometry : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TargetInputGeometry() { }
    }
}
