/*
 * Declares serializable license data: an event-argument type with no members for a disposed
 * license, and a LicenseInfo record whose fields are plain read/write properties with no
 * validation.
 */
namespace Obratec.License
{
	#region Using directives

	using System;

	#endregion

	/// <summary>
	/// Event arguments for a disposed license.
	/// </summary>
	[Serializable]
	public class LicenseDisposedEventArgs : EventArgs
	{
	}

	/// <summary>
	/// Describes a license.
	/// </summary>
	[Serializable]
	public class LicenseInfo
	{
		#region Fields - Private

		/// <summary>
		/// short, so id and count hold -32768 to 32767, and the setters store negative values
		/// unchanged.
		/// </summary>
		private short id;
		private short count;
		private LicenseStatus status;
		/// <summary>
		/// Stays DateTime.MinValue until Expire is set.
		/// </summary>
		private DateTime expire;
		private bool floating;
		private string source;

		#endregion
		#region Properties - Public

		public short Id { get { return this.id; } set { this.id = value; } }
		public short Count { get { return this.count; } set { this.count = value; } }
		public LicenseStatus Status { get { return this.status; } set { this.status = value; } }
		public DateTime Expire { get { return this.expire; } set { this.expire = value; } }
		public bool Floating { get { return this.floating; } set { this.floating = value; } }
		public string Source { get { return this.source; } set { this.source = value; } }

		#endregion
	}
}
