namespace Obratec.SimpleGraphics3D
{
	using System.Drawing;

	using Obratec.Coordinates;

	/// <summary>
	/// An object whose colour can be set.
	/// </summary>
	public interface IColorable
	{
	}

	/// <summary>
	/// An object that can be moved.
	/// </summary>
	public interface IMoveable
	{
	}

	/// <summary>
	/// An object that can be rotated.
	/// </summary>
	public interface IRotatable
	{
	}

	/// <summary>
	/// Describes a mesh to view.
	/// </summary>
	public interface IMeshObject
	{
		string Name { get; set; }
		MeshType Type { get; set; }
		string FileName { get; set; }
		ICoord3D Dimension { get; set; }
	}

	/// <summary>
	/// Describes a plane to view.
	/// </summary>
	public interface IPlaneObject
	{
		string Name { get; set; }
		ICoord3D Location { get; set; }
		ICoord3D Normal { get; set; }
		float SideSize { get; set; }
	}

	/// <summary>
	/// Describes a text to view.
	/// </summary>
	public interface ITextObject
	{
		string Name { get; set; }
		string Text { get; set; }
		Font TextFont { get; set; }
	}

	/// <summary>
	/// The directions from which the scene is viewed.
	/// </summary>
	public enum ViewType
	{
		Front,
		Top,
		Side,
		Perspective
	}

	/// <summary>
	/// The shapes of meshes.
	/// </summary>
	public enum MeshType
	{
		Box,
		Sphere,
		Cylinder,
		File
	}

	/// <summary>
	/// What dragging the mouse does to the view.
	/// </summary>
	public enum MouseAction
	{
		None,
		Rotate,
		Move,
		Zoom
	}
}
