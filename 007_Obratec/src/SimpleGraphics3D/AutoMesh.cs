namespace Obratec.SimpleGraphics3D
{
	using System;
	using System.Reflection;

	using Microsoft.DirectX.Direct3D;

	using Obratec.Logging;

	/// <summary>
	/// Viewable object drawn from a mesh.
	/// </summary>
	public partial class AutoMesh : ViewableObject
	{
		[NonSerialized]
		private static Log vtkLog;
		/// <summary>
		/// OriginalObject returns _originalObject, the mesh source, not this mesh.
		/// </summary>
		private Mesh _mesh;
		private Material[] _meshMaterials;
		private Texture[] _meshTextures;
		private Material _selMaterial;
		private IMeshObject _originalObject;

		static AutoMesh()
		{
			// The static constructor runs once before first use, so all instances share one log
			// named after this type.
			vtkLog = new Log(MethodBase.GetCurrentMethod().DeclaringType.ToString());
		}

		/// <summary>
		/// Gets the object the mesh was made from.
		/// </summary>
		public override object OriginalObject { get { return this._originalObject; } }
	}
}
