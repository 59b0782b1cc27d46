namespace Obratec.SimpleGraphics3D
{
	using System.Drawing;

	using Obratec.DataBinding;

	/// <summary>
	/// Viewable text label.
	/// </summary>
	public class LabelObject : BindingSource
	{
		/// <summary>
		/// Every field but _text is protected, so subclasses change the text only through the
		/// virtual Text property.
		/// </summary>
		protected Microsoft.DirectX.Direct3D.Device _device;
		protected Microsoft.DirectX.Direct3D.Mesh _mesh;
		protected Microsoft.DirectX.Direct3D.Material _material;
		protected Microsoft.DirectX.Direct3D.Material _selMaterial;
		protected float _deviation;
		protected float _extrusion;
		private string _text;
		protected Color _color;
		protected Font _font;
		/// <summary>
		/// Visible and Text are virtual, so subclasses can change what setting them does.
		/// </summary>
		protected bool _visible;
		/// <summary>
		/// Stored as given by the Scale setter.
		/// </summary>
		protected float _scale;

		/// <summary>
		/// Gets or sets the text of the label.
		/// </summary>
		public virtual string Text { get { return this._text; } set { this._text = value; } }
		/// <summary>
		/// Gets or sets the color of the label.
		/// </summary>
		public Color LabelColor { get { return this._color; } set { this._color = value; } }
		/// <summary>
		/// Gets or sets the font of the label.
		/// </summary>
		public Font LabelFont { get { return this._font; } set { this._font = value; } }
		/// <summary>
		/// Gets or sets whether the label is visible.
		/// </summary>
		public virtual bool Visible { get { return this._visible; } set { this._visible = value; } }
		/// <summary>
		/// Gets or sets the scale of the label.
		/// </summary>
		public float Scale { get { return this._scale; } set { this._scale = value; } }
	}
}
