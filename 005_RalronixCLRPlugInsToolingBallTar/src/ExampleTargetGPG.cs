using System;
using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;
using ArcSecond.Gemini.MathLibCS;

namespace Ralronix.CLR.PlugIns.ToolingBallTargetPlugIn
{
	/// <summary>
	/// Example Target: shows how to write a target using the IVector interface
	/// </summary>
	public class ExampleTargetGPG : ITarget
	{
		/// <summary>
		/// Shared by all instances and created on first access, as in the other targets.
		/// </summary>
		private static ExampleTargetDescriptorGPG s_desc; // descriptor object
		/// <summary>
		/// Each group holds its own list of points, and each non-empty group yields one plane.
		/// </summary>
		private InputGeometryGroupPointGroup _inputPointGroups; // input point geometry
		
		/// <summary>
		/// Fired when target has status information to pass 
		/// to the caller.
		/// </summary>
		public event EventHandler<TargetStatusEventArgs> OnTargetStatus;

		/// <summary>
		/// Fired when target has progress to report.  Typically this 
		/// is output geometry.
		/// </summary>
		public event EventHandler<TargetOutputGeometry> OnTargetProgress;

		/// <summary>
		/// Fired when target completes execution, meaning it has no 
		/// more [partial/progressive] results to pass back.  The sender 
		/// can count on seeing this event regardless of whether or 
		/// not there was an error during execution.
		/// </summary>
		public event EventHandler<TargetOutputGeometry> OnTargetFinished;

		/// <summary>
		/// Returns the Descriptor instance for this ITarget.
		/// </summary>
		public ITargetDescriptor TargetDescriptor
		{
			get
			{
				if (s_desc == null)
				{
					s_desc = new ExampleTargetDescriptorGPG();
				}

				return s_desc;
			}
		}

		// are we executing?
		private bool _bExecuting = false;
		
		/// <summary>
		/// <returns>true if this target instance is executing.</returns>
		/// </summary>
		public bool IsExecuting
		{
			get { return _bExecuting; }
		}

		/// <summary>
		/// Starts the IVector target execute asynchronously to the caller.
		/// </summary>
		/// <exception cref="System.Exception">
		/// This target throws an Exception with localized string exception text placed in it
		/// for any exception catch.
		/// </exception>
		public void BeginExecute(ClrController controller)
		{			
			// NOTE: This version of ExampleTargetGPG assumes that the input
			//	geometry has been prepopulated with grouped geometry points
			//	from some other application.  It doesn't take any point measurements 
			//	like the VG or P2P ITargets.  In this implementation, the ExampleTargetGPG 
			//	just performs a LSQ on the grouped geometry and returns a vector
			//	as a single vector output geometry. 
			TargetOutputGeometry tod = new TargetOutputGeometry();
			try
			{
				// Set inside the try, so the finally clears it even when the input check throws.
				_bExecuting = true;

				if (_inputPointGroups == null)
				{
					throw new Exception(Localizer.GetLocalStr("InvalidInput"));
				}

				int i = 1;
				// This runs on the caller's thread. BeginExecute returns only after every group is
				// fitted and all events have fired.
				foreach (System.Collections.Generic.List<AzElRange> groupOfPoints in _inputPointGroups.Groups)
				{
					AsiPoint3DCollection pts = new AsiPoint3DCollection();
					// The count in the status text includes empty groups, because i advances for
					// every group.
					SendStatus(String.Format(Localizer.GetLocalStr("ExecExampleN"), i, _inputPointGroups.Groups.Count));
					
					// just to make sure there are points in the list
					if (groupOfPoints.Count > 0)
					{
						// build the point collection to pass to a plane fitting function
						foreach (AzElRange azelr in groupOfPoints)
							pts.Add(azelr.ToAsiPoint3D());
						
						// perform a LSQ which returns a plane
						AsiPlane plane = AsiPlane.LSQ(pts);
				
						// Build the measured output geometry
						VectorOutputGeometry vod = new VectorOutputGeometry();
						// The vector runs from the fitted plane point to that point plus the plane
						// vector. Quality is fixed at 100 because nothing was measured.
						AzElRangeVectorQuality Vector = new AzElRangeVectorQuality(new AzElRange(plane.Point), new AzElRange(
							plane.Point + plane.Vector), 100);
						vod.Vectors.Add(Vector);
        			
						// send the output geometry to the client
						SendProgress(vod);        				
        			
					}					
					
					i++;					
				}
        		
			}
			catch (Exception ex)
			{
				// The finished event reports the failure as well as the caller.
				tod.Error = ClrError.FunctionExecutionCanceled2;
				tod.ErrorString = ex.Message;
				throw;
			}
			finally
			{
				try
				{
					// send status that we're finished
					SendFinished(tod);
				}
				finally
				{
					_bExecuting = false;
				}
			}		
		}

		/// <summary>
		/// Stops execution of the IVector target.
		/// </summary>
		public void CancelExecution()
		{
            // NOTE: This example target isn't very complex so there's no way
            //		to stop it early once executing starts.  In your case, you
            //		must imlement the cancel code to stop the target quickly in
            //		the event of an safety circuit or command cancellation event.
		}

		/// <summary>
		/// Resets all properties and Input to the default value,
		/// or null in the case of Input.
		/// </summary>
		/// <returns>A localized string for the name of this target.</returns>
		/// <exception cref="System.Exception">
		/// This target throws an Exception with localized string exception text placed in it
		/// for any exception catch.
		/// </exception>
		public void Reset()
		{
			if (_bExecuting)
			{
				throw new Exception(Localizer.GetLocalStr("CannotChangePropertiesWhileExecuting"));
			}

			// NOTE: This example target does not have any settings (obviously).
		}
		
		/// <summary>
		/// Gets or sets the InputGeometry for this target.  This value should
		/// be consistent with the TargetDescriptor.InputGeometryType Type in the type
		/// of geometry it accepts.
		/// </summary>
		/// <value>The geometry this target will use when planning to direct 
		/// its measuring motion.</value>
		/// <exception cref="System.Exception">
		/// This target throws an Exception with localized string exception text placed in it
		/// for any exception catch.
		/// </exception>
		public TargetInputGeometry InputGeometry
		{
			get
			{
				return _inputPointGroups;
			}
			set 
			{
				if (_bExecuting)
				{
					throw new Exception(Localizer.GetLocalStr("CannotChangePropertiesWhileExecuting"));
				}

				if (value != null)
				{
					// make sure type is correct
					if (!typeof(InputGeometryGroupPointGroup).IsAssignableFrom(value.GetType()))
					{
						throw new Exception(Localizer.GetLocalStr("InvalidInputGeometryTypeGeneral"));
					}
					_inputPointGroups = value as InputGeometryGroupPointGroup;
				}
				else
				{
					_inputPointGroups = null;
				}
			}
		}
		
		/// <summary>
		/// Sets a target property value indexed by the Name property
		/// defined in the TargetDescriptor property.
		/// 
		/// When specified value objects, make sure to use Double when
		/// setting values with Unit types of Length, Angle, Temperature or Pressure.
		/// </summary>
		/// <param name="strName"></param>
		/// <param name="value"></param>
		/// <exception cref="System.Exception">
		/// This target throws an Exception with localized string exception text placed in it
		/// for any exception catch.  Such exceptions may be thrown if the 
		/// property can not be found.
		/// </exception>
		public void SetSettingValue(string strName, object value)
		{
			// The executing check comes first, so a caller sees the busy error before the
			// unknown-name error.
			if (_bExecuting)
			{
				throw new Exception(Localizer.GetLocalStr("CannotChangePropertiesWhileExecuting"));
			}

            // NOTE: This example target does not have any settings.
            throw new Exception(Localizer.GetLocalStr("UnknownProperty"));
		}

		/// <summary>
		/// Gets a target property value indexed by the Name property
		/// defined in the TargetDescriptor property.
		/// </summary>
		/// <param name="strName"></param>
		/// <returns>The value of the setting.  Settings that have a specified
		/// Unit type in their SettingDescriptor will be reported in the current
		/// output units.  You can specify this output type via Target.OutputUnits.</returns>
		/// <exception cref="System.Exception">
		/// This target throws an Exception with localized string exception text placed in it
		/// for any exception catch.  Such exceptions may be thrown if the 
		/// property can not be found.
		/// </exception>
		public object GetSettingValue(string strName)
		{
            // NOTE: This example target does not have any settings.
            throw new Exception(Localizer.GetLocalStr("UnknownProperty"));
		}

		// event handlers
		private void SendStatus(string str)
		{
			if (OnTargetStatus != null)
			{
				OnTargetStatus(this, new TargetStatusEventArgs(str));
			}
		}

		private void SendProgress(VectorOutputGeometry vod)
		{
			if (OnTargetProgress != null)
			{
				OnTargetProgress(this, vod);
			}
		}

		private void SendFinished(TargetOutputGeometry tod)
		{
			if (OnTargetFinished != null)
			{
				// After a successful run no error code or text is set.
				OnTargetFinished(this, tod);
			}
		}
	}
}
