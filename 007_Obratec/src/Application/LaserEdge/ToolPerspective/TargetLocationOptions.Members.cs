/*
 * Copies a set of target search options field by field into a fresh object.
 */
namespace Obratec.Application.LaserEdge.ToolPerspective
{
	public partial class TargetLocationOptions
	{
		/// <summary>
		/// Copies the search options (without the copy's change handlers).
		/// </summary>
		public object Clone()
		{
			// Only the fields listed below are carried over; a field added to the class stays at
			// its default in the copy unless it is copied here too.
			TargetLocationOptions copy = new TargetLocationOptions();
			copy._inverseRetro = _inverseRetro;
			copy._searchSize = _searchSize;
			copy._distance = _distance;
			copy._slowSearch = _slowSearch;
			copy._searchStep = _searchStep;
			copy._bracketStep = _bracketStep;
			copy._bracketRepeat = _bracketRepeat;
			copy._bracketMinBoxSize = _bracketMinBoxSize;
			copy._scanGridSize = _scanGridSize;
			copy._fineScanBracketSize = _fineScanBracketSize;
			copy._scanMargin = _scanMargin;
			copy._laserMode = _laserMode;
			copy._sensorThreshold = _sensorThreshold;
			copy._timeout = _timeout;
			return copy;
		}
	}
}
