/*
 * Describes a text item for the 3D viewer as bindable properties: its string and font, plus a name
 * hidden from property grids.
 */
namespace Obratec.SimpleGraphics3D.Helper
{
	using System.ComponentModel;
	using System.Drawing;

	using Obratec.DataBinding;

	/// <summary>
	/// Describes a text to view.
	/// </summary>
	public class TextHelper : BindingSource, ITextObject
	{
		private string _name;
		private string _text;
		private Font _font;

		[Browsable(false)]
		public string Name { get { return this._name; } set { this._name = value; } }
		public string Text { get { return this._text; } set { this._text = value; } }
		public Font TextFont { get { return this._font; } set { this._font = value; } }
	}
}
