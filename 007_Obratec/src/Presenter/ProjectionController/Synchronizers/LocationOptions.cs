namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	/// <summary>
	/// The list a laser target is in.
	/// </summary>
	public enum LocationOptions
	{
		Origin,
		Reference,
		Control
	}
}
