namespace Obratec.License
{
	#region Using directives

	using System;
	using System.Collections;

	#endregion

	/// <summary>
	/// Raised when the available licenses change.
	/// </summary>
	public delegate void LicensesChangedEventHandler(object sender, EventArgs e);

	/// <summary>
	/// The status of a license.
	/// </summary>
	public enum LicenseStatus
	{
		/// <summary>The license is present and may be used.</summary>
		Valid,
		/// <summary>No license key was found.</summary>
		NoKey,
		/// <summary>The key holds no such license.</summary>
		NotFound,
		/// <summary>The license has expired.</summary>
		Expired,
		/// <summary>All seats of the license are in use.</summary>
		NoSeats
	}

	/// <summary>
	/// Provides the licenses of the application.
	/// </summary>
	public interface ILicenseHandler
	{
		/// <summary>
		/// Raised when the licenses change.
		/// </summary>
		event LicensesChangedEventHandler Changed;

		/// <summary>
		/// Gets or sets the delay between license checks in milliseconds.
		/// </summary>
		int CheckLicensesDelay { get; set; }

		/// <summary>
		/// Gets the available licenses (LicenseInfo).
		/// </summary>
		ArrayList Available { get; }

		/// <summary>
		/// Gets the licenses changed at the last check (LicenseInfo).
		/// </summary>
		ArrayList Changes { get; }

		/// <summary>
		/// Tells whether the license with the given id may be used.
		/// </summary>
		bool IsLicensed(short id);
	}
}
