namespace Obratec.Application.LaserEdge.ToolPerspective
{
	/// <summary>
	/// Tests whether a laser target may be made (or unmade) a drift check target.
	/// </summary>
	public delegate bool TestDriftSettingValid(LaserTarget target, bool value);

	/// <summary>
	/// Tests whether a laser target may be made (or unmade) a certification target.
	/// </summary>
	public delegate bool TestCertificationSettingValid(LaserTarget target, bool value);
}
