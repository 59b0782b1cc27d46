namespace Obratec.Presenter.ProjectionController.TargetLocation
{
	#region Using directives

	using System;
	using System.Windows.Forms;

	using Obratec.Coordinates;

	#endregion

	/// <summary>
	/// Event arguments for prompting the user to locate a target.
	/// </summary>
	[Serializable]
	public partial class TargetPromptEventArgs : EventArgs
	{
		#region Fields - Private

		private bool _located;
		private Coord2D _position;
		private string _targetName;
		/// <summary>
		/// The only writable member: prompt handlers set it to report the choice, and
		/// ManualTargetLocator reads it after raising TargetPrompt.
		/// </summary>
		private DialogResult _response;

		#endregion
		#region Properties - Public

		/// <summary>
		/// Gets or sets the user's response to the prompt.
		/// </summary>
		public DialogResult Response { get { return this._response; } set { this._response = value; } }
		/// <summary>
		/// Gets the name of the target.
		/// </summary>
		public string TargetName { get { return this._targetName; } }
		/// <summary>
		/// Gets the position of the target.
		/// </summary>
		public ICoord2D Position { get { return this._position; } }
		/// <summary>
		/// Gets whether the target was located.
		/// </summary>
		public bool Located { get { return this._located; } }

		#endregion
	}
}
