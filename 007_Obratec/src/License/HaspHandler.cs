namespace Obratec.License
{
	#region Using directives

	using System;
	using System.Collections;

	using Obratec.Logging;

	#endregion

	/// <summary>
	/// Reads licenses from connected HASP keys.
	/// </summary>
	public partial class HaspHandler : ILicenseHandler, IDisposable
	{
		#region Fields - Private

		[NonSerialized]
		private Log vtkLog;
		/// <summary>
		/// The Available setter puts the caller's list here, so caller and handler then share one
		/// instance.
		/// </summary>
		private ArrayList LicensesAvailable;
		private ArrayList LicensesChange;
		private ArrayList ConnectedHaspKeys;
		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread, so license checks run off
		/// the UI thread unless a SynchronizingObject is set.
		/// </summary>
		private System.Timers.Timer checkLicensesTimer;
		/// <summary>
		/// Stored as given by the CheckLicensesDelay setter.
		/// </summary>
		private int checkLicensesDelay;

		#endregion
		#region Events - Public

		/// <summary>
		/// Raised when the licenses change.
		/// </summary>
		public event LicensesChangedEventHandler Changed;

		#endregion
		#region Properties - Public

		/// <summary>
		/// Gets or sets the delay between license checks.
		/// </summary>
		public int CheckLicensesDelay { get { return this.checkLicensesDelay; } set { this.checkLicensesDelay = value; } }
		/// <summary>
		/// Gets or sets the available licenses.
		/// </summary>
		public ArrayList Available { get { return this.LicensesAvailable; } set { this.LicensesAvailable = value; } }
		/// <summary>
		/// Gets the license changes.
		/// </summary>
		public ArrayList Changes { get { return this.LicensesChange; } }

		#endregion
	}
}
