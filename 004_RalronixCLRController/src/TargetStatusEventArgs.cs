using System;

namespace Ralronix.CLR.Controller
{
    /// <summary>
    /// Target status update for a target
    /// </summary>
    public class TargetStatusEventArgs : System.EventArgs
    {
        /// <summary>
        /// The string of the status
        /// </summary>
        public string Status;

        /// <summary>
        /// Constructor
        /// </summary>
        public TargetStatusEventArgs() { Status = ""; }

        /// <summary>
        /// Constructor
        /// </summary>
        public TargetStatusEventArgs(string status) { Status = status; }
    }
}
