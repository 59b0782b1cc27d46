namespace Obratec.SimpleGraphics3D
{
	// Stand-in for the Direct3D viewer control: it holds the viewed objects and cameras and draws nothing but its
	// background and the names of the objects (Managed DirectX is Windows only; see stubs/DirectX).
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Control showing viewable objects.
	/// </summary>
	public class Viewer3D : UserControl
	{
		private ArrayList _objects = new ArrayList();
		private CameraSet _cameras = new CameraSet();

		/// <summary>
		/// Gets the objects shown.
		/// </summary>
		public IList Objects { get { return this._objects; } }
		/// <summary>
		/// Gets the cameras of the view.
		/// </summary>
		public CameraSet Cameras { get { return this._cameras; } }

		/// <summary>
		/// Adds an object to the view.
		/// </summary>
		public void AddObject(ViewableObject viewable)
		{
			this._objects.Add(viewable);
			this.Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(this.BackColor);
			float y = 2;
			foreach(ViewableObject viewable in this._objects)
			{
				object original = viewable.OriginalObject;
				string text = original != null ? original.ToString() : viewable.GetType().Name;
				if(original is IMeshObject) text = ((IMeshObject) original).Type + " " + ((IMeshObject) original).Name;
				else if(original is IPlaneObject) text = "Plane " + ((IPlaneObject) original).Name;
				e.Graphics.DrawString(text, this.Font, Brushes.Black, 2, y);
				y += this.Font.Height;
			}
			base.OnPaint(e);
		}
	}
}
