namespace Ralronix.CLR.Core
{
    /// <summary>
    /// The thresholds and nominal values the self test checks against (see
    /// CfgCompensation.SelfTestConstants). Lengths in metres.
    /// </summary>
    public class SelfTestConstants
    {
        public double OffsetStdDevThreshold;
        public double MeanQualityThreshold;
        public double RefArmQualityThreshold;
        public double OffsetDeltaThreshold;
        public double RefArmNominal;
        public double MirrorOffset;
    }
}
