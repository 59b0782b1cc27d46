/*
 * Passes a selection on the view menu to the model menu by the selected icon's name, hooking the
 * view's Selected event on construction and unhooking it in DisposeResources.
 */
namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives

	using System;

	using Obratec.DataBinding;
	using Obratec.CoreLaser.Projection.Projection2D.Controls;

	#endregion

	public partial class MenuSynchronizer
	{
		/// <summary>
		/// Kept so that disposal removes the same delegate the constructor added.
		/// </summary>
		private EventHandler _selectedShim;

		/// <summary>
		/// Passes a selection made at the projected menu on to the model menu.
		/// </summary>
		public MenuSynchronizer(Menu2D model, Menu2D view) : base(model, view)
		{
			this._selectedShim = new EventHandler(this.OnControlMenuSelected);
			view.Selected += this._selectedShim;
		}

		protected override void DisposeResources()
		{
			if(this.View != null) this.ControlMenu.Selected -= this._selectedShim;
			base.DisposeResources();
		}

		private void OnControlMenuSelected(object sender, EventArgs e)
		{
			((Menu2D) this.ModelMenu).Select(this.ControlMenu.SelectedIconName);
		}
	}
}
