namespace Obratec.Presenter.ProjectionController.TargetLocation
{
	/// <summary>
	/// Handles the prompt asking the user to locate a target.
	/// </summary>
	public delegate void TargetPromptHandler(object sender, TargetPromptEventArgs e);
}
