namespace Obratec.SimpleGraphics3D.Helper
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Base class turning mouse input on a view into actions.
	/// </summary>
	public abstract class MouseInterpretor
	{
		protected Control _viewForm;
		protected Viewer3D _viewer3D;
		protected MouseAction _action;
		protected MouseButtons _curButton;
		protected Point downPosition;
		protected Point curPosition;

		/// <summary>
		/// Each subclass must implement all four handlers; the fields above are protected so those
		/// handlers can update them.
		/// </summary>
		protected abstract void _viewForm_MouseDown(object sender, MouseEventArgs e);
		protected abstract void _viewForm_MouseUp(object sender, MouseEventArgs e);
		protected abstract void _viewForm_MouseMove(object sender, MouseEventArgs e);
		protected abstract void _viewForm_DoubleClick(object sender, EventArgs e);

		/// <summary>
		/// Gets or sets the current mouse action.
		/// </summary>
		public MouseAction Action { get { return this._action; } set { this._action = value; } }
	}
}
