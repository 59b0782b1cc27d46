/*
 * Binds a model laser cursor to a projected control cursor. Name, location and display state flow
 * from model to control at construction and on each model change. The only flow back runs through
 * the control's Dropped event.
 */
namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives

	using System;

	using Obratec.Coordinates;
	using Obratec.DataBinding;
	using Obratec.CoreLaser.Projection.Projection2D.Controls;
	using Obratec.Application.LaserEdge.LaserMount;

	#endregion

	public partial class CursorSynchronizer
	{
		/// <summary>
		/// Shows the model cursor through the projected cursor; dropping the projected cursor moves the model
		/// cursor there and drops it.
		/// </summary>
		public CursorSynchronizer(ILaserCursor model, ICursor2D view) : base((IBindingSource) model, (IBindingSource) view)
		{
			view.Name = model.Name;
			// A null model location leaves the control's location as it was.
			if(model.Location != null) view.Location = model.Location;
			view.Displaying = model.Displaying;
			// The handler is kept in a field so DisposeResources can unsubscribe the same
			// delegate.
			this._droppedShim = new EventHandler(this.OnControlCursorDropped);
			view.Dropped += this._droppedShim;
		}

		protected override void OnModelChanged(string propertyPath, EventArgs arguments)
		{
			if(propertyPath == "Name" || propertyPath == "Location" || propertyPath == "Displaying")
				this.CopyValue(this.Model, propertyPath, this.View, propertyPath);
		}

		protected override void DisposeResources()
		{
			if(this.View != null) this.ControlCursor.Dropped -= this._droppedShim;
			base.DisposeResources();
		}

		private void OnControlCursorDropped(object sender, EventArgs e)
		{
			// The model gets a Coord2D built from the control's location before its own drop event
			// is raised, so listeners see the new location.
			this.ModelCursor.Location = new Coord2D(this.ControlCursor.Location);
			this.ModelCursor.OnDropped(e);
		}
	}
}
