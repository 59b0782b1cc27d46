namespace Obratec.Presenter.ProjectionController.TargetLocation
{
	#region Using directives

	using System.Windows.Forms;

	using Obratec.Coordinates;

	#endregion

	public partial class TargetPromptEventArgs
	{
		/// <summary>
		/// Creates the prompt for a target expected near a position.
		/// </summary>
		public TargetPromptEventArgs(string targetName, ICoord2D position)
		{
			this._targetName = targetName;
			this._position = position == null ? null : new Coord2D(position);
			this._response = DialogResult.None;
		}

		/// <summary>
		/// Records where the target was located.
		/// </summary>
		internal void SetLocated(ICoord2D position)
		{
			this._position = new Coord2D(position);
			this._located = true;
		}
	}
}
