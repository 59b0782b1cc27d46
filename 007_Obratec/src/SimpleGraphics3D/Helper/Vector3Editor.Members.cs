/*
 * Edits a DirectX Vector3 in a property grid through a drop-down text box: GetEditStyle asks for a
 * drop-down, and EditValue shows the text through the editor service, then parses it back into a
 * new vector.
 */
namespace Obratec.SimpleGraphics3D.Helper
{
	using System;
	using System.ComponentModel;
	using System.Drawing.Design;
	using System.Globalization;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;

	using Microsoft.DirectX;

	public partial class Vector3Editor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		/// <summary>
		/// Edits a vector as "x, y, z" in a drop-down text box; text that does not read as three numbers leaves the
		/// vector as it was.
		/// </summary>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// Without the editor service, or for a value that is not a Vector3, the value is
			// returned untouched.
			IWindowsFormsEditorService service = provider == null ? null : (IWindowsFormsEditorService) provider.GetService(typeof(IWindowsFormsEditorService));
			if(service == null || !(value is Vector3)) return value;

			Vector3 vector = (Vector3) value;
			TextBox box = new TextBox();
			// With a list separator of ",", the vector (1, 2.5, 3) reads "1, 2.5, 3".
			box.Text = string.Format(CultureInfo.CurrentCulture, "{0}{3} {1}{3} {2}", vector.X, vector.Y, vector.Z, CultureInfo.CurrentCulture.TextInfo.ListSeparator);
			box.KeyDown += delegate(object sender, KeyEventArgs e) { if(e.KeyCode == Keys.Enter) service.CloseDropDown(); };
			service.DropDownControl(box);

			// Splitting on ";" too accepts either separator; a part count other than three keeps
			// the old value.
			string[] parts = box.Text.Split(new string[] { CultureInfo.CurrentCulture.TextInfo.ListSeparator, ";" }, StringSplitOptions.None);
			float x, y, z;
			if(parts.Length == 3
				&& float.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out x)
				&& float.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out y)
				&& float.TryParse(parts[2].Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out z))
			{
				return new Vector3(x, y, z);
			}
			return value;
		}
	}
}
