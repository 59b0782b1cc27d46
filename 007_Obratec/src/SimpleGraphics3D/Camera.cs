namespace Obratec.SimpleGraphics3D
{
	using Obratec.DataBinding;

	/// <summary>
	/// Base class of the cameras viewing the scene.
	/// </summary>
	public abstract class Camera : BindingSource, IMoveable, IRotatable
	{
		protected float _orthoZoom;
		/// <summary>
		/// FOV has no setter, so subclasses assign this field directly.
		/// </summary>
		protected float _fov;
		/// <summary>
		/// The clip-plane and zoom setters only store the value; none of them calls
		/// BuildProjectionMatrix.
		/// </summary>
		protected float _nearClipPlane;
		protected float _farClipPlane;
		protected float _projectionWidth;
		/// <summary>
		/// Protected with no property, so only subclasses read or write the projection size.
		/// </summary>
		protected float _projectionHeight;

		/// <summary>
		/// Creates a copy of the camera.
		/// </summary>
		public abstract object Clone();
		/// <summary>
		/// Builds the projection matrix of the camera.
		/// </summary>
		protected abstract void BuildProjectionMatrix();

		/// <summary>
		/// Gets the field of view.
		/// </summary>
		public float FOV { get { return this._fov; } }
		/// <summary>
		/// Gets or sets the near clip plane.
		/// </summary>
		public float NearClipPlane { get { return this._nearClipPlane; } set { this._nearClipPlane = value; } }
		/// <summary>
		/// Gets or sets the far clip plane.
		/// </summary>
		public float FarClipPlane { get { return this._farClipPlane; } set { this._farClipPlane = value; } }
		/// <summary>
		/// Gets or sets the zoom of the orthographic view.
		/// </summary>
		public float OrthoZoom { get { return this._orthoZoom; } set { this._orthoZoom = value; } }
	}
}
