namespace Obratec.SimpleGraphics3D
{
	using System;
	using System.Reflection;

	using Microsoft.DirectX.Direct3D;

	using Obratec.Logging;

	/// <summary>
	/// Viewable clip plane.
	/// </summary>
	[Serializable]
	public partial class ClipPlane : ViewableObject, IColorable
	{
		[NonSerialized]
		private static Log vtkLog;
		/// <summary>
		/// As a ushort, the point count is capped at 65535.
		/// </summary>
		private ushort _numPoints;
		private IPlaneObject _originalObject;
		private VertexBuffer _vertexBuffer;
		private Material _material;
		private Material _selMaterial;

		static ClipPlane()
		{
			// The static constructor runs once before first use, so all instances share one log
			// named after this type.
			vtkLog = new Log(MethodBase.GetCurrentMethod().DeclaringType.ToString());
		}

		/// <summary>
		/// Gets the plane the clip plane was made from.
		/// </summary>
		public override object OriginalObject { get { return this._originalObject; } }
	}
}
