using System.Collections;

namespace Obratec.Repository.XmlRepository
{
	/// <summary>
	/// An object naming the members the xml repository stores.
	/// </summary>
	public interface IPersistentElements
	{
		/// <summary>
		/// Gets the names of the members stored, in order; null stores every public read/write property.
		/// </summary>
		string[] ElementOrder { get; }

		/// <summary>
		/// Gets or sets the members found when the object was last stored or read (name to PersistentElement).
		/// </summary>
		Hashtable PersistentElements { get; set; }
	}

	/// <summary>
	/// An object whose stored form has a version.
	/// </summary>
	public interface IPersistentVersion
	{
		/// <summary>
		/// Gets or sets the version of the stored form.
		/// </summary>
		int Version { get; set; }
	}
}
