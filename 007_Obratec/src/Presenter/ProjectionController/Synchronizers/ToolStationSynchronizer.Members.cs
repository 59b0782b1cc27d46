namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives

	using System;

	using Obratec.CoreLaser.Lasers;
	using Obratec.Application.LaserEdge.LaserMount;

	#endregion

	public partial class ToolStationSynchronizer
	{
		/// <summary>
		/// Brings the positions of a projector's galvos to the laser of the perspective using that projector.
		/// </summary>
		private void OnGalvosPositioned(object sender, EventArgs args)
		{
			if(this._toolPerspectiveSyncs == null) return;
			LaserProjector projector = sender as LaserProjector;
			if(projector == null) return;
			foreach(ToolPerspectiveSynchronizer sync in this._toolPerspectiveSyncs)
			{
				if(sync.Laser3D.Laser2D != projector) continue;
				Obratec.Application.LaserEdge.LaserMount.LaserMount mount = sync.ToolPerspective.LaserMount;
				if(mount == null || mount.ActiveLaser == null) continue;
				mount.ActiveLaser.GalvoX.Position = projector.GalvoX.Position;
				mount.ActiveLaser.GalvoY.Position = projector.GalvoY.Position;
			}
		}

		/// <summary>
		/// Unhooks the galvo event and disposes the synchronizers of the tool and the perspectives.
		/// </summary>
		protected override void DisposeResources()
		{
			LaserGalvo.EventGalvosPositioned -= new LaserGalvo.PositionedEventHandler(this.OnGalvosPositioned);
			if(this._toolSync != null) this._toolSync.Dispose();
			if(this._toolPerspectiveSyncs != null)
			{
				foreach(ToolPerspectiveSynchronizer sync in this._toolPerspectiveSyncs) sync.Dispose();
			}
			base.DisposeResources();
		}
	}
}
