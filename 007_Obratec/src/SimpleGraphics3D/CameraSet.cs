namespace Obratec.SimpleGraphics3D
{
	using System.Collections;

	using Obratec.DataBinding;

	/// <summary>
	/// Holds the cameras of each view type.
	/// </summary>
	public partial class CameraSet : BindingSource
	{
		/// <summary>
		/// Write-only through ObjectsRadius.
		/// </summary>
		private float _objectsRadius;
		private bool _perspectiveCamera;
		/// <summary>
		/// Keyed by ViewType; the indexer returns null for a type with no camera, because a missing
		/// Hashtable key reads as null.
		/// </summary>
		private Hashtable _cameras;
		private Camera _currentView;
		private ViewType _curViewType;
		private float eyeDistance;

		/// <summary>
		/// Gets the camera of a view type.
		/// </summary>
		public Camera this[ViewType type] { get { return (Camera) this._cameras[type]; } }
		/// <summary>
		/// Sets the radius of the viewed objects.
		/// </summary>
		public float ObjectsRadius { set { this._objectsRadius = value; } }
		/// <summary>
		/// Gets the current camera.
		/// </summary>
		public Camera CurrentViewer { get { return this._currentView; } }
		/// <summary>
		/// Gets the view type of the current camera.
		/// </summary>
		public ViewType CurrentViewerType { get { return this._curViewType; } }
	}
}
