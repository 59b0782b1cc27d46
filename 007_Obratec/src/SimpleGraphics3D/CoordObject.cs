/*
 * Holds what is needed to draw coordinate axes: a Direct3D vertex buffer, two materials, a point
 * count, an axis length and one label per axis.
 */
namespace Obratec.SimpleGraphics3D
{
	using Microsoft.DirectX.Direct3D;

	/// <summary>
	/// Viewable coordinate axes with labels.
	/// </summary>
	public class CoordObject : ViewableObject, IColorable
	{
		private VertexBuffer _vertexBuffer;
		private Material _material;
		private Material _selMaterial;
		private int _totalPoints;
		private float axisLength;
		private LabelObject _xLabel;
		private LabelObject _yLabel;
		private LabelObject _zLabel;
	}
}
