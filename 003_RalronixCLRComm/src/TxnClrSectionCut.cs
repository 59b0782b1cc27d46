/*
 * Describes a section-cut scan: a cutting plane given by a normal and a point, a scan path from
 * start to end, and limits on quality, spacing, chord height and point count. PackMainData writes
 * the four points as azimuth, elevation and range, then the scalar settings, and UnpackMainData
 * reads them back in that same order into fresh point objects.
 */
using System;

using Ralronix.CLR.Core;
using AzElRange = ArcSecond.Gemini.MathLibCS.AzElRange;

namespace Ralronix.CLR.Comm
{
	/// <summary> Measurement </summary>
	public class TxnClrSectionCut : Txn
    {
        /// <summary>
        /// Twelve doubles give 96 bytes, the quality threshold adds 8, and six 4-byte fields add
        /// 24, for 128 bytes in all.
        /// </summary>
        private const int c_nBinarySize =
            3 * sizeof(double) +	// normal
            3 * sizeof(double) +	// planar point
            3 * sizeof(double) +	// scan start
            3 * sizeof(double) +	// scan end
            sizeof(double) +				// quality threshold
            sizeof(float) +					// spare1 (was post search range)
			sizeof(int) +					// compensation
            sizeof(float) +					// interval spacing
			sizeof(float) +					// chord height
			sizeof(float) +					// max contig low quality
			sizeof(int);					// max points to measure


		// Standard inputs
		public AzElRange PlaneNormal		{ [System.Diagnostics.DebuggerStepThroughAttribute()] get { return(_aerPlaneNormal); } [System.Diagnostics.DebuggerStepThroughAttribute()] set { _aerPlaneNormal = value;} }
		public AzElRange PlanePoint			{ [System.Diagnostics.DebuggerStepThroughAttribute()] get { return(_aerPlanePoint); } [System.Diagnostics.DebuggerStepThroughAttribute()] set { _aerPlanePoint = value;} }
		public AzElRange ScanStart			{ [System.Diagnostics.DebuggerStepThroughAttribute()] get { return(_aerScanStart); } [System.Diagnostics.DebuggerStepThroughAttribute()] set { _aerScanStart = value;} }
		public AzElRange ScanEnd			{ [System.Diagnostics.DebuggerStepThroughAttribute()] get { return(_aerScanEnd); } [System.Diagnostics.DebuggerStepThroughAttribute()] set { _aerScanEnd = value;} }
		public double QualityThreshold		{ [System.Diagnostics.DebuggerStepThroughAttribute()] get {	return(_dQualityThreshold);	} [System.Diagnostics.DebuggerStepThroughAttribute()] set	{	_dQualityThreshold	=	value;	} }
		/// <summary>
		/// Spare1 is still packed and unpacked, so the fields after it keep their offsets.
		/// </summary>
		public float Spare1					{ [System.Diagnostics.DebuggerStepThroughAttribute()] get {	return(_fSpare1);	} [System.Diagnostics.DebuggerStepThroughAttribute()] set	{	_fSpare1	=	value;	} }
		public Compensation Compensation	{ [System.Diagnostics.DebuggerStepThroughAttribute()] get {	return(_compensation);	} [System.Diagnostics.DebuggerStepThroughAttribute()] set	{	_compensation	=	value;	} }
        public float MoveIncrementDist      { [System.Diagnostics.DebuggerStepThroughAttribute()] get {	return(_fMoveIncrementDist);	} [System.Diagnostics.DebuggerStepThroughAttribute()] set	{	_fMoveIncrementDist	=	value;	} }
        public float ChordHeightLimit       { [System.Diagnostics.DebuggerStepThroughAttribute()] get {	return(_fChordHeightLimit);	} [System.Diagnostics.DebuggerStepThroughAttribute()] set	{	_fChordHeightLimit	=	value;	} }
        public float MaxContigLowQual       { [System.Diagnostics.DebuggerStepThroughAttribute()] get {	return(_fMaxContigLowQual);	} [System.Diagnostics.DebuggerStepThroughAttribute()] set	{	_fMaxContigLowQual	=	value;	} }
        public int MaxPointsToMeasure       { [System.Diagnostics.DebuggerStepThroughAttribute()] get {	return(_nMaxPointsToMeasure);	} [System.Diagnostics.DebuggerStepThroughAttribute()] set	{	_nMaxPointsToMeasure	=	value;	} }


        /// <summary>
        /// The points start as new objects, so the null checks in PackMainData only come into play
        /// once a caller assigns null.
        /// </summary>
        private AzElRange _aerPlaneNormal = new AzElRange();
        private AzElRange _aerPlanePoint = new AzElRange();
        private AzElRange _aerScanStart = new AzElRange();
        private AzElRange _aerScanEnd = new AzElRange();
		private double _dQualityThreshold;
		private float _fSpare1;
        private Compensation _compensation;
        private float _fMoveIncrementDist;
        private float _fChordHeightLimit;
        private float _fMaxContigLowQual;
        private int _nMaxPointsToMeasure;

		public override void  PackMainData(BytePacker bp)
        {
            // A null point is written as three zero doubles, keeping its block at 24 bytes so
            // every later field stays at its offset.
            bp.PackDouble(PlaneNormal == null? 0 : PlaneNormal.Az);
			bp.PackDouble(PlaneNormal == null? 0 : PlaneNormal.El);
			bp.PackDouble(PlaneNormal == null? 0 : PlaneNormal.Range);

			bp.PackDouble(PlanePoint == null? 0 : PlanePoint.Az);
			bp.PackDouble(PlanePoint == null? 0 : PlanePoint.El);
			bp.PackDouble(PlanePoint == null? 0 : PlanePoint.Range);

			bp.PackDouble(ScanStart == null? 0 : ScanStart.Az);
			bp.PackDouble(ScanStart == null? 0 : ScanStart.El);
			bp.PackDouble(ScanStart == null? 0 : ScanStart.Range);

			bp.PackDouble(ScanEnd == null? 0 : ScanEnd.Az);
			bp.PackDouble(ScanEnd == null? 0 : ScanEnd.El);
			bp.PackDouble(ScanEnd == null? 0 : ScanEnd.Range);

            // Scalar settings follow in the order c_nBinarySize lists them; the label interval
            // spacing there corresponds to MoveIncrementDist.
            bp.PackDouble(QualityThreshold);
            bp.PackFloat(Spare1);
			// The compensation enum travels as its integer value and is cast back on unpack.
			bp.PackEnum((int) Compensation);
            bp.PackFloat (MoveIncrementDist);
            bp.PackFloat (ChordHeightLimit);
            bp.PackFloat (MaxContigLowQual);
            bp.PackInt(MaxPointsToMeasure);
        }

		public override void  UnpackMainData(ByteUnpacker bu)
        {
            // Fresh point objects are allocated before reading, so points a caller assigned
            // earlier are replaced rather than overwritten in place.
            PlaneNormal = new AzElRange();
            PlanePoint = new AzElRange();
            ScanStart = new AzElRange();
            ScanEnd = new AzElRange();

			// Each point is read as azimuth, elevation, range, matching the order PackMainData
			// writes, not the range-first order of the point blocks in the other files here.
			PlaneNormal.Az = bu.UnpackDouble();
			PlaneNormal.El = bu.UnpackDouble();
			PlaneNormal.Range = bu.UnpackDouble();

			PlanePoint.Az = bu.UnpackDouble();
			PlanePoint.El = bu.UnpackDouble();
			PlanePoint.Range = bu.UnpackDouble();

			ScanStart.Az = bu.UnpackDouble();
			ScanStart.El = bu.UnpackDouble();
			ScanStart.Range = bu.UnpackDouble();

			ScanEnd.Az = bu.UnpackDouble();
			ScanEnd.El = bu.UnpackDouble();
			ScanEnd.Range = bu.UnpackDouble();

			QualityThreshold = bu.UnpackDouble();
			Spare1 = bu.UnpackFloat();
			// Any integer received is cast to Compensation as is, so a value with no named member
			// comes through as an unnamed enum value.
			Compensation = (Compensation) bu.UnpackEnum();
            MoveIncrementDist = bu.UnpackFloat();
            ChordHeightLimit = bu.UnpackFloat();
            MaxContigLowQual = bu.UnpackFloat();
            // Last field; c_nBinarySize lists the fields in this same order, so a new field
            // belongs in both.
            MaxPointsToMeasure = bu.UnpackInt();
		}
	}

}
