using System.ComponentModel;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Controller
{
	/// <summary>
	/// ActionData derivitive specifically for the scan action
	/// </summary>
	public class ScanActionData : ActionData
	{
        /// <summary>
        /// On an early error this is an empty list rather than real scan data.
        /// </summary>
        MList<AzElRangeQuality>	_actionPoints;

		/// <summary>
		/// Constructor for when we're done or have an error
		/// </summary>
		/// <param name="label">Label for the scan</param>
		/// <param name="ap">The resulting data</param>
		/// <param name="errorCode">Error 0=Success</param>
		/// <param name="errorString">Localized error string</param>
		public ScanActionData(string label, MList<AzElRangeQuality> ap, ClrError errorCode, string errorString)
			: base(label, errorCode, errorString)
		{
			_actionPoints = ap;
		}

		/// <summary>
		/// The resulting data from the scan
		/// </summary>
		[Browsable(true)]
		public MList<AzElRangeQuality> ScanData
		{
			get { return _actionPoints; }
			set { _actionPoints = value; }
		}

        /// <summary>
        /// Implementation of the interface
        /// </summary>
        public override ArcSecond.Gemini.MathLibCS.AsiPoint3DCollection GetMeasurementPoints()
        {
            // Scan points are appended after any points the base class supplies. A null list would
            // throw here.
            ArcSecond.Gemini.MathLibCS.AsiPoint3DCollection points = base.GetMeasurementPoints();
            foreach (AzElRangeQuality pt in _actionPoints)
                points.Add(pt.ToAsiPoint3D());

            return points;
        }
	}
}
