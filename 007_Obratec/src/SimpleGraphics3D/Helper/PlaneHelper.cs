/*
 * Describes a plane for the 3D viewer as bindable properties: a location point, a normal, and a
 * side size. Location and Normal are edited in property grids through the coordinate converter.
 */
namespace Obratec.SimpleGraphics3D.Helper
{
	using System.ComponentModel;

	using Obratec.Coordinates;
	using Obratec.DataBinding;

	/// <summary>
	/// Describes a plane to view.
	/// </summary>
	public class PlaneHelper : BindingSource, IPlaneObject
	{
		private string _name;
		private ICoord3D _location;
		private ICoord3D _normal;
		private float _sideSize;

		/// <summary>
		/// Browsable(false) keeps Name out of property grids.
		/// </summary>
		[Browsable(false)]
		public string Name { get { return this._name; } set { this._name = value; } }
		[TypeConverter(typeof(Coord3DTypeConverter))]
		public ICoord3D Location { get { return this._location; } set { this._location = value; } }
		[TypeConverter(typeof(Coord3DTypeConverter))]
		public ICoord3D Normal { get { return this._normal; } set { this._normal = value; } }
		public float SideSize { get { return this._sideSize; } set { this._sideSize = value; } }
	}
}
