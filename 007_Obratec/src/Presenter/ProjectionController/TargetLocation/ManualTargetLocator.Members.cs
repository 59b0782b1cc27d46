namespace Obratec.Presenter.ProjectionController.TargetLocation
{
	#region Using directives

	using System;
	using System.Threading;

	using Obratec.Coordinates;
	using Obratec.CoreLaser.Targets;

	#endregion

	public partial class ManualTargetLocator
	{
		#region Fields - Private

		private System.Threading.Timer _promptTimer;

		#endregion

		#region Methods - Public

		/// <summary>
		/// Starts locating the target: prompts the user at once (TargetPrompt) and, while no drop comes, again after
		/// each PromptTimeout. When the user drops the laser cursor, its position becomes the target's galvo
		/// location, the target is located and Complete is raised with the prompt's arguments.
		/// </summary>
		public void Locate()
		{
			this._completeEvent = new ManualResetEvent(false);
			this._arguments = new TargetPromptEventArgs(this._target.Name, this._target.GalvoLocation);
			this._droppedEventShim = new EventHandler(this.OnLaserDropped);
			this._laser.Dropped += this._droppedEventShim;

			if(this._promptTimeout != System.Threading.Timeout.Infinite)
				this._promptTimer = new System.Threading.Timer(new TimerCallback(this.OnPromptTimer), null, this._promptTimeout, this._promptTimeout);
			this._promptTimer_Elapsed(this, EventArgs.Empty);
		}

		#endregion

		#region Methods - Private

		private void OnPromptTimer(object state)
		{
			if(this.disposed || this._arguments.Located) return;
			this._promptTimer_Elapsed(this, EventArgs.Empty);
		}

		private void OnLaserDropped(object sender, EventArgs e)
		{
			if(this._promptTimer != null) this._promptTimer.Dispose();
			Coord2D location = this._laser.ProjectedCursor.Location;
			this._target.GalvoLocation = location;
			this._target.State = TargetState.Located;
			this._arguments.SetLocated(location);
			this._completeEvent.Set();
			this.OnComplete(this, this._arguments);
		}

		#endregion
	}
}
