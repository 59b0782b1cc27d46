namespace Obratec.SimpleGraphics3D.Helper
{
	using System;
	using System.Windows.Forms;

	public partial class SimpleMouseInterpretor
	{
		/// <summary>
		/// Interprets the mouse on a view control for a viewer.
		/// </summary>
		public SimpleMouseInterpretor(Control viewForm, Viewer3D viewer3D)
		{
			this._viewForm = viewForm;
			this._viewer3D = viewer3D;
			this._viewForm.MouseDown += new MouseEventHandler(this._viewForm_MouseDown);
			this._viewForm.MouseUp += new MouseEventHandler(this._viewForm_MouseUp);
			this._viewForm.MouseMove += new MouseEventHandler(this._viewForm_MouseMove);
			this._viewForm.DoubleClick += new EventHandler(this._viewForm_DoubleClick);
		}

		protected override void _viewForm_MouseDown(object sender, MouseEventArgs e)
		{
			this._curButton = e.Button;
			this.downPosition = new System.Drawing.Point(e.X, e.Y);
			this.curPosition = this.downPosition;
		}

		protected override void _viewForm_MouseUp(object sender, MouseEventArgs e)
		{
			this._curButton = MouseButtons.None;
		}

		/// <summary>
		/// Dragging with Zoom chosen zooms the current camera (up zooms in); any drag redraws the view.
		/// </summary>
		protected override void _viewForm_MouseMove(object sender, MouseEventArgs e)
		{
			if(this._curButton == MouseButtons.None) return;
			int dy = e.Y - this.curPosition.Y;
			this.curPosition = new System.Drawing.Point(e.X, e.Y);
			Camera camera = this._viewer3D.Cameras.CurrentViewer;
			if(this._action == MouseAction.Zoom && camera != null && dy != 0)
			{
				float zoom = camera.OrthoZoom * (float) Math.Pow(1.01, -dy);
				if(zoom > 0) camera.OrthoZoom = zoom;
			}
			this._viewer3D.Invalidate();
		}

		/// <summary>
		/// A double click ends the current mouse action.
		/// </summary>
		protected override void _viewForm_DoubleClick(object sender, EventArgs e)
		{
			this._action = MouseAction.None;
		}
	}
}
