using System;
using System.Globalization;

namespace Obratec.Repository.XmlRepository
{
	/// <summary>
	/// Stores objects in xml documents.
	/// </summary>
	public partial class XmlRepository
	{
		#region Fields - Public

		public const string ElementName = "element";
		public const string TypeAttributeName = "type";
		public const string VersionName = "Version";
		public const string XmlVersionName = "XmlVersion";

		/// <summary>
		/// useUserOverride false keeps the user's regional number settings out of the format. The
		/// field is public, static and not readonly, so reassigning it changes formatting for every
		/// repository.
		/// </summary>
		public static CultureInfo numberFormat = new CultureInfo("", false);

		#endregion
		#region Properties - Public

		/// <summary>
		/// Gets the culture used to format numbers in the xml.
		/// </summary>
		public CultureInfo NumberFormat { get { return numberFormat; } }

		#endregion
	}

	/// <summary>
	/// Exception raised by the xml repository.
	/// </summary>
	public partial class XmlRepositoryException : Exception
	{
	}
}
