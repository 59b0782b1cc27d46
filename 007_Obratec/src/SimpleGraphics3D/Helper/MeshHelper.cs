/*
 * Describes a mesh for the 3D viewer as bindable properties: a name hidden from property grids, a
 * mesh type, a source file name and a dimension edited through a coordinate converter.
 */
namespace Obratec.SimpleGraphics3D.Helper
{
	using System.ComponentModel;

	using Obratec.Coordinates;
	using Obratec.DataBinding;

	/// <summary>
	/// Describes a mesh to view.
	/// </summary>
	public class MeshHelper : BindingSource, IMeshObject
	{
		private string _name;
		private MeshType _type;
		private Coord3D _dimension;
		private string _fileName;

		[Browsable(false)]
		public string Name { get { return this._name; } set { this._name = value; } }
		public MeshType Type { get { return this._type; } set { this._type = value; } }
		public string FileName { get { return this._fileName; } set { this._fileName = value; } }
		/// <summary>
		/// The setter casts to Coord3D, so any other ICoord3D implementation throws
		/// InvalidCastException, while null is stored as is.
		/// </summary>
		[TypeConverter(typeof(Coord3DTypeConverter))]
		public ICoord3D Dimension { get { return this._dimension; } set { this._dimension = (Coord3D) value; } }
	}
}
