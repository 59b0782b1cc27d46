/*
 * Polls the connected HASP keys, turns each feature into a LicenseInfo and compares that snapshot
 * with the previous one to fill the change list. CheckLicenses runs once in the constructor and
 * then again on each tick of a repeating timer, which calls it on a thread pool thread. The
 * connected keys, available licenses, change list and first-check flag are shared under one lock,
 * so IsLicensed always reads a complete snapshot. Dispose stops the timer and drops the Changed
 * subscribers.
 */
namespace Obratec.License
{
	#region Using directives

	using System;
	using System.Collections;
	using System.Timers;

	using Obratec.License.Hasp;
	using Obratec.Logging;

	#endregion

	public partial class HaspHandler
	{
		#region Fields - Private

		/// <summary>
		/// Guards the key, license and change lists and checkedOnce, which the timer thread
		/// replaces while other threads call IsLicensed.
		/// </summary>
		private readonly object sync = new object();
		private bool checkedOnce;
		private bool disposed;

		#endregion
		#region Construction / Initialization

		/// <summary>
		/// Reads the licenses now and again every minute.
		/// </summary>
		public HaspHandler() : this(60000)
		{
		}

		/// <summary>
		/// Reads the licenses now and again after each delay.
		/// </summary>
		/// <param name="checkLicensesDelay">Delay between license checks in milliseconds.</param>
		public HaspHandler(int checkLicensesDelay)
		{
			this.vtkLog = new Log(typeof(HaspHandler).FullName);
			this.LicensesAvailable = new ArrayList();
			this.LicensesChange = new ArrayList();
			this.ConnectedHaspKeys = new ArrayList();
			this.checkLicensesDelay = checkLicensesDelay;

			// No handler can be attached while the constructor runs, so the Changed raised by this
			// first check reaches nobody; later checks raise Changed only when something changed.
			this.CheckLicenses();

			this.checkLicensesTimer = new Timer(checkLicensesDelay);
			this.checkLicensesTimer.AutoReset = true;
			this.checkLicensesTimer.Elapsed += new ElapsedEventHandler(this.checkLicensesTimer_Elapsed);
			this.checkLicensesTimer.Start();
		}

		#endregion
		#region Methods - Public

		/// <summary>
		/// Rereads the connected keys and their licenses, records what changed since the last check in Changes,
		/// and raises Changed after the first check and whenever something changed.
		/// </summary>
		public void CheckLicenses()
		{
			ArrayList keys = new ArrayList();
			ArrayList found = new ArrayList();
			// Keys are read outside the lock, so slow key access does not hold up IsLicensed.
			foreach(HaspKey key in HaspKey.FindKeys())
			{
				keys.Add(key.Id);
				foreach(HaspFeature feature in key.ReadFeatures())
				{
					LicenseInfo info = new LicenseInfo();
					info.Id = feature.Id;
					info.Count = feature.Count;
					info.Expire = feature.Expire;
					info.Floating = key.Floating;
					info.Source = key.Id;
					info.Status = StatusOf(feature);
					found.Add(info);
				}
			}

			bool raise;
			lock(this.sync)
			{
				ArrayList changes = new ArrayList();
				foreach(LicenseInfo info in found)
				{
					// An entry counts as new when no old entry matches on Id, Source, Status,
					// Count and Expire. For example, seats going from 5 to 4 adds the 4-seat entry
					// here and the 5-seat entry as lost below.
					if(!Contains(this.LicensesAvailable, info)) changes.Add(info);
				}
				foreach(LicenseInfo old in this.LicensesAvailable)
				{
					if(Contains(found, old)) continue;
					LicenseInfo lost = new LicenseInfo();
					lost.Id = old.Id;
					lost.Source = old.Source;
					lost.Floating = old.Floating;
					lost.Expire = old.Expire;
					// Lost entries keep the default Count and get NoKey when no key at all is
					// connected, otherwise NotFound.
					lost.Status = keys.Count == 0 ? LicenseStatus.NoKey : LicenseStatus.NotFound;
					changes.Add(lost);
				}

				this.ConnectedHaspKeys = keys;
				this.LicensesAvailable = found;
				this.LicensesChange = changes;
				raise = !this.checkedOnce || changes.Count > 0;
				this.checkedOnce = true;
			}

			if(keys.Count == 0) this.vtkLog.Info("No HASP key found: no licenses");
			LicensesChangedEventHandler handler = this.Changed;
			// The handler is copied to a local before the null test, and the event is raised only
			// after the lock is released.
			if(raise && handler != null) handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// Tells whether a license may be used: a key is connected and holds the license valid, with seats, not
		/// expired.
		/// </summary>
		public bool IsLicensed(short id)
		{
			lock(this.sync)
			{
				if(this.ConnectedHaspKeys.Count == 0) return false;
				foreach(LicenseInfo info in this.LicensesAvailable)
				{
					// Expiry is checked again against the current time, so a license stops
					// counting once it expires, before the next check runs.
					if(info.Id == id && info.Status == LicenseStatus.Valid && info.Count > 0 && info.Expire > DateTime.Now) return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Stops the license checks.
		/// </summary>
		public void Dispose()
		{
			if(this.disposed) return;
			this.disposed = true;
			this.checkLicensesTimer.Stop();
			this.checkLicensesTimer.Dispose();
			this.Changed = null;
		}

		#endregion
		#region Methods - Private

		private void checkLicensesTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				this.CheckLicenses();
				// Only a positive delay is applied, because the timer rejects an interval of zero
				// or less.
				if(this.checkLicensesDelay > 0) this.checkLicensesTimer.Interval = this.checkLicensesDelay;
			}
			catch(Exception exception)
			{
				// When a check fails, the previous lists stay in place and the timer keeps
				// running.
				this.vtkLog.PrintError("License check failed: " + exception.Message);
			}
		}

		private static LicenseStatus StatusOf(HaspFeature feature)
		{
			// The tests run in order, so a disabled feature with no seats reports NotFound, not
			// NoSeats.
			if(!feature.Enabled) return LicenseStatus.NotFound;
			if(feature.Count <= 0) return LicenseStatus.NoSeats;
			if(feature.Expire <= DateTime.Now) return LicenseStatus.Expired;
			return LicenseStatus.Valid;
		}

		private static bool Contains(ArrayList licenses, LicenseInfo info)
		{
			foreach(LicenseInfo other in licenses)
			{
				// Floating is not compared.
				if(other.Id == info.Id && other.Source == info.Source && other.Status == info.Status
					&& other.Count == info.Count && other.Expire == info.Expire) return true;
			}
			return false;
		}

		#endregion
	}
}
