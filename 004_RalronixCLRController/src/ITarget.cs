using System;

namespace Ralronix.CLR.Controller
{
    /// <summary>
    /// Interface for targets.
    /// </summary>
    public interface ITarget
    {
        /// <summary>
        /// Gets the target descriptor attached to this target instance
        /// </summary>
        ITargetDescriptor TargetDescriptor { get; }

        /// <summary>
        /// Starts the target on the given controller. Results arrive through the target events.
        /// </summary>
        void BeginExecute(ClrController controller);

        /// <summary>
        /// Requests that a running execution stop.
        /// </summary>
        void CancelExecution();

        /// <summary>
        /// True while an execution started by BeginExecute is running.
        /// </summary>
        bool IsExecuting { get; }

        /// <summary>
        /// Returns the target to its initial state.
        /// </summary>
        void Reset();

        /// <summary>
        /// The geometry the target works on. Its type should be one listed in the descriptor's
        /// InputGeometryType.
        /// </summary>
        TargetInputGeometry InputGeometry { get; set; }
        
        /// <summary>
        /// Sets the value of a parameter of this target by a descriptor name
        /// </summary>
        /// <param name="strName">The name of the setting</param>
        /// <param name="value">The value of the setting</param>
        void SetSettingValue(string strName, Object value);
        
        /// <summary>
        /// Gets the value of a parameter of this target by a descriptor name
        /// </summary>
        /// <param name="strName">The name of the setting</param>
        /// <returns>The value of the setting</returns>
        Object GetSettingValue(string strName); 

        /// <summary>
        /// Raised with text status updates during execution.
        /// </summary>
        event EventHandler<TargetStatusEventArgs> OnTargetStatus;

        /// <summary>
        /// Raised with partial output geometry while the target runs.
        /// </summary>
        event EventHandler<TargetOutputGeometry> OnTargetProgress;

        /// <summary>
        /// Raised once with the final output geometry, whose Error field reports success or
        /// failure.
        /// </summary>
        event EventHandler<TargetOutputGeometry> OnTargetFinished;
    }
}
