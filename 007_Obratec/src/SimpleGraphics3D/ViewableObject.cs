namespace Obratec.SimpleGraphics3D
{
	using System;

	using Obratec.DataBinding;

	/// <summary>
	/// Base class of the objects the viewer shows.
	/// </summary>
	[Serializable]
	public class ViewableObject : BindingSource
	{
		/// <summary>
		/// Gets the object the viewable object was made from.
		/// </summary>
		public virtual object OriginalObject { get { return null; } }
	}
}
