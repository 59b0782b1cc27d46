namespace Obratec.LaserEdge.CustomPropertyGrid.Interfaces
{
	/// <summary>
	/// An object the property grid can show as read only.
	/// </summary>
	public interface IReadOnlyObject
	{
		/// <summary>
		/// Gets or sets whether the object is read only.
		/// </summary>
		bool ReadOnlyObject { get; set; }
	}
}
