/*
 * Keeps a model laser target set and a view target set in step, and reshapes both when the enabled
 * target types change. Setting TargetTypes calls OnTargetTypeChange. That method walks a copy of
 * _targetSyncs and keeps, converts or removes each target to suit the new flags, splicing the same
 * change into the model set, the optional view laser and the _clTargets array. If Control is
 * enabled it then pads the model set with control targets up to its capacity. Last, it replaces
 * BindingSyncs and reloads the view set from the collected view targets, in the order they were
 * collected.
 */
namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives

	using System;
	using System.Collections;

	using ErrorLibrary;

	using Obratec.Core;
	using Obratec.Logging;
	using Obratec.CoreLaser.Lasers;
	using Obratec.CoreLaser.Targets;

	using Obratec.ErrorManager;
	using Obratec.Coordinates;
	using Obratec.DataBinding;
	using Obratec.Application.LaserEdge.ToolPerspective;
	using Obratec.Config;

	using LaserTarget = Obratec.Application.LaserEdge.ToolPerspective.LaserTarget;
	#endregion

	/// <summary>
	/// Provides a simple dynamic synchronization object wherein
	/// all changes made to the lead list are reflected in the synced list and 
	/// changes to the synced list are reflected in the lead list IF a destination
	/// and a conversion routine are provided.  
	/// </summary>
	public partial class TargetSetSynchronizer : SynchronizerBase
	{
		#region Member Variables

		/// <summary>
		/// Structure containing the view targetsets eventhandlers
		/// </summary>
		private ArrayList _targetSyncs;

		/// <summary>
		/// Backing field for TargetTypes; only the setter writes it.
		/// </summary>
		private	TargetTypes	_targetTypes;
		/// <summary>
		/// View laser that receives target inserts and removals; null skips those calls.
		/// </summary>
		private ILaser2D _viewLaser;

		#endregion

		#region Events - Private

		private DriftedEventHandler _targetDriftedBridge;

		#endregion

		#region Member Variables

		private IDisplayList2D _displayList;

		/// <summary>
		/// Array of view targets that the splices below grow and shrink at each changed target's
		/// model index.
		/// </summary>
		private ILaserTarget[] _clTargets;

		private EventHandler _locatingEventShim;

		/// <summary>
		/// Model set that ModelLaserTargetSet returns and that the type changes insert into and
		/// remove from.
		/// </summary>
		private Obratec.Application.LaserEdge.ToolPerspective.LaserTargetSet _modelTargets;

		/// <summary>
		/// When true, OnTargetTypeChange returns at once and leaves model and view as they are,
		/// though the setter still stores the new types.
		/// </summary>
		private bool disableViewChange;
		#endregion

		#region Properties - Public

		/// <summary>
		/// Gets or sets the TargetSet for the lasers targeting. 
		/// This includes the origin, reference points, and all control points.
		/// </summary>
		public Obratec.Application.LaserEdge.ToolPerspective.LaserTargetSet ModelLaserTargetSet { get { return this._modelTargets; } }
		/// <summary>
		/// Gets or sets the target object.
		/// </summary>
		public Obratec.CoreLaser.Targets.LaserTargetSet ViewLaserTargetSet { get { return (Obratec.CoreLaser.Targets.LaserTargetSet) this.View; } }
		/// <summary>
		/// Gets or sets the target types of the lasers targeting,
		/// i.e. the origin, reference points, and control points.
		/// </summary>
		public TargetTypes TargetTypes {
			get 
			{ 
				return this._targetTypes; 
			} 
			set 
			{ 
				// The old value is read before the field is overwritten, so the handler receives
				// both the new and the prior types.
				TargetTypes priorTypes = this.TargetTypes;
				this._targetTypes = value; 
				this.OnTargetTypeChange(this.TargetTypes, priorTypes);
			} 
		}
		#endregion
		#region Methods - Protected

		/// <summary>
		/// Gets the target syncs objects.
		/// </summary>
		protected IList TargetSyncs { get { return this._targetSyncs; } }
		/// <summary>
		/// Called when view's target type is changing.  Updates the available control points in the control target set.
		/// </summary>
		/// <param name="types">The new target types.</param>
		/// <param name="priorTypes">The target types before the change.</param>
		protected virtual void OnTargetTypeChange(TargetTypes types, TargetTypes priorTypes)
		{
			if(this.disableViewChange) return;

			int j = 0;
			bool foundOrigin = false;
			ArrayList clTargets = new ArrayList();
			ArrayList bindingSyncs = new ArrayList();
			LaserTargetSyncEventHandlers oldHandlers;

			// The walk runs over a snapshot because the branches below insert into and remove from
			// the live _targetSyncs list.
			foreach(LaserTargetSync laserTargetSync in new ArrayList(this._targetSyncs))
			{
				if((Obratec.CoreLaser.Targets.TargetTypes.Origin | Obratec.CoreLaser.Targets.TargetTypes.Reference | Obratec.CoreLaser.Targets.TargetTypes.Control) == (types & (Obratec.CoreLaser.Targets.TargetTypes.Origin | Obratec.CoreLaser.Targets.TargetTypes.Reference | Obratec.CoreLaser.Targets.TargetTypes.Control)))
				{	// We have origin, reference, and control types so just add them to the list...
					// All three types enabled, so the sync is kept unchanged and its view is
					// carried into the rebuilt list.
					this.AddChild(laserTargetSync.SyncEventHandlers);
					this.AddView(laserTargetSync.SyncEventHandlers.View);

					clTargets.Add(laserTargetSync.SyncEventHandlers.View);

					bindingSyncs.Add(laserTargetSync.SyncEventHandlers);
					continue;
				}
				else if((Obratec.CoreLaser.Targets.TargetTypes.Origin | Obratec.CoreLaser.Targets.TargetTypes.Reference) == (types & (Obratec.CoreLaser.Targets.TargetTypes.Origin | Obratec.CoreLaser.Targets.TargetTypes.Reference)))
				{	// We have just the origin and references
					// A control target is converted. Its sync is unhooked, and a new Reference
					// target with the same position, numbered Index-2, is inserted at the old
					// index into the view laser and the model set.
					if(laserTargetSync.SyncEventHandlers.Model.LaserTargetType == LocationOptions.Control)
					{
						oldHandlers = (LaserTargetSyncEventHandlers) this.RemoveView(laserTargetSync.SyncEventHandlers.View);
						this.RemoveChild(laserTargetSync.SyncEventHandlers);

						oldHandlers.Model.LaserTargetType = LocationOptions.Reference;
						LaserTarget newTarget = new LaserTarget(Obratec.CoreLaser.Targets.TargetTypes.Reference, oldHandlers.Model.Index-2, oldHandlers.Model.Position);
						if(this._viewLaser != null) this._viewLaser.InsertTarget(newTarget.ControlTarget, oldHandlers.Model.Index);
						this._modelTargets.Insert(newTarget, oldHandlers.Model.Index);

						// _clTargets grows by one at the old index. For example, with 5 syncs and
						// index 3, entries 0 to 2 are copied, the new target goes to slot 3, and
						// the 2 old entries 3 and 4 move to slots 4 and 5.
						ILaserTarget[] newTargets = new ILaserTarget[this._targetSyncs.Count+1];
						Array.Copy(this._clTargets, 0, newTargets, 0, oldHandlers.Model.Index);
						newTargets[oldHandlers.Model.Index] = newTarget.ControlTarget;
						Array.Copy(this._clTargets, oldHandlers.Model.Index, newTargets, oldHandlers.Model.Index+1, this._targetSyncs.Count - oldHandlers.Model.Index);
						this._clTargets = newTargets;

						// AddChild returns the object it added, so the new handlers can be taken
						// from its result.
						LaserTargetSyncEventHandlers newHandlers = (LaserTargetSyncEventHandlers) this.AddChild(new LaserTargetSyncEventHandlers(this.DisplayContext, newTarget, this._clTargets[oldHandlers.Model.Index]));
						this._targetSyncs.Insert(j++, newHandlers);
						this.AddView(newHandlers.View);

						j = oldHandlers.Model.Index;
						clTargets.Add(newHandlers.View);
					}
					else
					{
						// The existing reference or origin sync is kept, and j records its child
						// position.
						j = this.IndexOfChild(laserTargetSync.SyncEventHandlers);
						clTargets.Add(laserTargetSync.SyncEventHandlers.View);
					}

					bindingSyncs.Add(laserTargetSync.SyncEventHandlers);
					continue;
				}
				else if((Obratec.CoreLaser.Targets.TargetTypes.Origin | Obratec.CoreLaser.Targets.TargetTypes.Control) == (types & (Obratec.CoreLaser.Targets.TargetTypes.Origin | Obratec.CoreLaser.Targets.TargetTypes.Control)))
				{	// We have just the origin and controls
					// Mirror of the branch above: a reference target becomes a Control target
					// numbered Index+2 at the same position.
					if(laserTargetSync.SyncEventHandlers.Model.LaserTargetType == LocationOptions.Reference)
					{
						oldHandlers = (LaserTargetSyncEventHandlers) this.RemoveView(laserTargetSync.SyncEventHandlers.View);
						this.RemoveChild(laserTargetSync.SyncEventHandlers);

						oldHandlers.Model.LaserTargetType = LocationOptions.Control;
						LaserTarget newTarget = new LaserTarget(Obratec.CoreLaser.Targets.TargetTypes.Control, oldHandlers.Model.Index+2, oldHandlers.Model.Position);
						if(this._viewLaser != null) this._viewLaser.InsertTarget(newTarget.ControlTarget, oldHandlers.Model.Index);
						this._modelTargets.Insert(newTarget, oldHandlers.Model.Index);

						ILaserTarget[] newTargets = new ILaserTarget[this._targetSyncs.Count+1];
						Array.Copy(this._clTargets, 0, newTargets, 0, oldHandlers.Model.Index);
						newTargets[oldHandlers.Model.Index] = newTarget.ControlTarget;
						Array.Copy(this._clTargets, oldHandlers.Model.Index, newTargets, oldHandlers.Model.Index+1, this._targetSyncs.Count - oldHandlers.Model.Index);
						this._clTargets = newTargets;

						LaserTargetSyncEventHandlers newHandlers = (LaserTargetSyncEventHandlers) this.AddChild(new LaserTargetSyncEventHandlers(this.DisplayContext, newTarget, this._clTargets[oldHandlers.Model.Index]));
						// The new handlers go into _targetSyncs at the first position whose entry
						// is not in the current BindingSyncs, and the loop then stops.
						for(int index = 0; index < this._targetSyncs.Count; index++)
						{
							if(this.BindingSyncs.Contains(this._targetSyncs[index])) continue;

							this._targetSyncs.Insert(index, newHandlers);
							this.AddView(newHandlers.View);

							index = oldHandlers.Model.Index;
							clTargets.Add(newHandlers.View);
							break;
						}
					}
					else
					{
						j = this.IndexOfChild(laserTargetSync.SyncEventHandlers);
						clTargets.Add(laserTargetSync.SyncEventHandlers.View);
					}

					bindingSyncs.Add(laserTargetSync.SyncEventHandlers);
					continue;
				}
				else if(Obratec.CoreLaser.Targets.TargetTypes.Origin == (types & Obratec.CoreLaser.Targets.TargetTypes.Origin))
				{	// We have just the origin
					// Origin only: the first non-origin sync met starts a teardown that keeps at
					// most one target.
					if(laserTargetSync.SyncEventHandlers.Model.LaserTargetType != LocationOptions.Origin)
					{
						oldHandlers = (LaserTargetSyncEventHandlers) this.RemoveView(laserTargetSync.SyncEventHandlers.View);
						this.RemoveChild(laserTargetSync.SyncEventHandlers);

						// Walks backwards so removals don't shift entries still to be checked;
						// only entries found in BindingSyncs survive.
						for(int index = this._targetSyncs.Count; index > 0; index--)
						{
							if(this.BindingSyncs.Contains(this._targetSyncs[index-1])) continue;

							this._targetSyncs.Remove(this._targetSyncs[index-1]);
						}
						if(this._viewLaser != null) this._viewLaser.RemoveTarget(oldHandlers.Model.Index);
						this._modelTargets.Remove(oldHandlers.Model);

						ILaserTarget[] newTargets = new ILaserTarget[this._targetSyncs.Count];
						// nBefore clamps the removed index to the remaining count. For example,
						// with 3 syncs left and index 1, entry 0 is copied, entry 1 is skipped,
						// and entries 2 and 3 move to slots 1 and 2. _clTargets must hold at least
						// one more entry than the remaining syncs, or Array.Copy throws.
						int nBefore = (this._targetSyncs.Count < oldHandlers.Model.Index) ? this._targetSyncs.Count : oldHandlers.Model.Index;
						Array.Copy(this._clTargets, 0, newTargets, 0, nBefore);
						Array.Copy(this._clTargets, nBefore+1, newTargets, nBefore, this._targetSyncs.Count - nBefore);
						this._clTargets = newTargets;

						// With nothing left, a new origin numbered 0 is built at the removed
						// target's position and becomes the only target in the view laser, the
						// model set, _clTargets and _targetSyncs.
						if(this._targetSyncs.Count == 0)
						{
							oldHandlers.Model.LaserTargetType = LocationOptions.Origin;
							LaserTarget newTarget = new LaserTarget(Obratec.CoreLaser.Targets.TargetTypes.Origin, 0, oldHandlers.Model.Position);
							if(this._viewLaser != null) this._viewLaser.InsertTarget(newTarget.ControlTarget, 0);
							this._modelTargets.Insert(newTarget, 0);

							ILaserTarget[] newerTargets = new ILaserTarget[this._targetSyncs.Count+1];
							newerTargets[0] = newTarget.ControlTarget;
							this._clTargets = newerTargets;
							LaserTargetSyncEventHandlers newHandlers = (LaserTargetSyncEventHandlers) this.AddChild(new LaserTargetSyncEventHandlers(this.DisplayContext, newTarget, this._clTargets[0]));
							this._targetSyncs.Insert(0, newHandlers);
							this.AddView(newHandlers.View);

							clTargets.Add(newHandlers.View);
						}
						else
						{
							// Otherwise the first remaining sync supplies the only view target.
							clTargets.Add(((LaserTargetSyncEventHandlers) this._targetSyncs[0]).View);
						}

						bindingSyncs.Add(this.AddChild(this._targetSyncs[0]));

						// The old handlers are disposed only after their Model has been read for
						// the steps above.
						oldHandlers.Dispose();
						// The walk ends here, so in origin-only mode the rest of the snapshot is
						// never visited.
						break;
					}
					else
					{
						clTargets.Add(laserTargetSync.SyncEventHandlers.View);
						j = 1;
						foundOrigin = true;
					}
				}
			}

			// Runs after the walk in every mode that includes Control. For example, capacity 6
			// with 4 targets adds two control targets numbered 1 and 2, each placed at the display
			// target for (0,0).
			if((types & TargetTypes.Control) == TargetTypes.Control)
			{
				LaserTarget newTarget = null;
				int jump = 0;
				if(this.ModelLaserTargetSet.Capacity > this.ModelLaserTargetSet.LaserTargets.Count) for(int target = this.ModelLaserTargetSet.LaserTargets.Count; target < this.ModelLaserTargetSet.Capacity; target++)
				{
					newTarget = new LaserTarget(TargetTypes.Control, ++jump, this.DisplayContext.DisplayDistributor.DisplayTarget(new Coord2D(0,0)));
					LaserTargetSyncEventHandlers newSync = new LaserTargetSyncEventHandlers(this.DisplayContext, newTarget, newTarget.ControlTarget);
					this.ModelLaserTargetSet.Add(newTarget);
					clTargets.Add(newTarget.ControlTarget);

					this.AddView(newSync.View);
					this._targetSyncs.Add(newSync);
					bindingSyncs.Add(this.AddChild(newSync));
				}
				// The last added target becomes current; when none was added, CurTarget is left
				// unchanged.
				if(newTarget != null) this.ModelLaserTargetSet.CurTarget = newTarget;
			}

			// BindingSyncs is replaced only when at least one sync was collected; otherwise the
			// previous list stays.
			if(bindingSyncs.Count > 0)
			{
				this.BindingSyncs.Clear();
				foreach(object bindingSync in bindingSyncs) this.BindingSyncs.Add(bindingSync);
			}

			// The view set is cleared first, so it ends up holding exactly the collected targets
			// in collected order.
			this.ViewLaserTargetSet.ClearTargets();
			this.ViewLaserTargetSet.ReloadTargets((ILaserTarget[])clTargets.ToArray(typeof(ILaserTarget)));
		}

		#endregion
  }
}
