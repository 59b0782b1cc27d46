/*
 * Ties a model laser to a laser projector through child synchronizers for both galvos, the
 * projected menu and, when present, the projected cursor. Model changes replace the cursor
 * synchronizer or push dynamic timing to the projector. Dispose tears the children down before the
 * base.
 */
namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives

	using System;
	using System.Collections;

	using Obratec.CoreLaser.Lasers;
	using Obratec.DataBinding;
	using Obratec.Logging;
	using Obratec.CoreLaser.Projection.Projection2D.Controls;

	using Obratec.Application.LaserEdge.LaserMount;

	#endregion

	public partial class LaserSynchronizer
	{
		/// <summary>
		/// Synchronizes the laser with the projector: its galvos, projected menu and projected cursor, and its
		/// dynamic timing.
		/// </summary>
		public LaserSynchronizer(Laser model, LaserProjector view) : base(model, view)
		{
			this.vtkLog = new Log(typeof(LaserSynchronizer).FullName);
			this._galvoSyncs = new ArrayList();
			this._galvoSyncs.Add(this.AddChild(new GalvoSynchronizer(model.GalvoX, view.GalvoX)));
			this._galvoSyncs.Add(this.AddChild(new GalvoSynchronizer(model.GalvoY, view.GalvoY)));

			this._controlMenu = view.ProjectedMenu;
			this._menuSync = (MenuSynchronizer) this.AddChild(new MenuSynchronizer(model.ProjectedMenu, view.ProjectedMenu));

			// The control cursor is fetched once and reused each time the model's cursor is
			// replaced.
			this._controlCursor = view.GetCursor();
			if(model.ProjectedCursor != null)
				this._cursorSync = (CursorSynchronizer) this.AddChild(new CursorSynchronizer(model.ProjectedCursor, this._controlCursor));

			if(model.UseDynamicTiming) view.DynTiming = model.DynamicTimingData;
		}

		protected override void OnModelChanged(string propertyPath, EventArgs arguments)
		{
			if(propertyPath == "ProjectedCursor")
			{
				if(this._cursorSync != null)
				{
					// The old binding is removed and disposed first, so the control cursor is
					// never tied to two model cursors.
					this.RemoveChild(this._cursorSync);
					this._cursorSync.Dispose();
					this._cursorSync = null;
				}
				if(this.ModelLaser.ProjectedCursor != null)
					this._cursorSync = (CursorSynchronizer) this.AddChild(new CursorSynchronizer(this.ModelLaser.ProjectedCursor, this._controlCursor));
			}
			else if(propertyPath == "UseDynamicTiming" || propertyPath == "DynamicTimingData")
			{
				// Turning dynamic timing off clears the projector's timing; at construction it is
				// set only when it is on.
				this.ControlLaser.DynTiming = this.ModelLaser.UseDynamicTiming ? this.ModelLaser.DynamicTimingData : null;
			}
		}

		protected override void DisposeResources()
		{
			this.DisposeChildren();
			base.DisposeResources();
		}
	}
}
