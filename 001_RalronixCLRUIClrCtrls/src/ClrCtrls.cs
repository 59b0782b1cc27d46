/*
 * Enumerations shared by the calibration controls for calibration kind and range-calibration
 * region.
 */
using System.Windows.Forms;


namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// CalMeasurementData.Init chooses which views to build by switching on these values.
    /// </summary>
    public enum CalType
    {
        Quick = 0,
        Angle = 1,
        FactoryAngle = 2,
        DataCollection = 3,
    }

    /// <summary>
    /// Members are numbered 0 to 11 in declaration order, and RANGECAL_REG_IVALID_REGION is the
    /// last.
    /// </summary>
    public enum RangeCalRegion
    {
        RANGECAL_REG_ONE            = 0,
        RANGECAL_REG_ONE_TWO        = 1,
        RANGECAL_REG_TWO            = 2,
        RANGECAL_REG_TWO_THREE      = 3,
        RANGECAL_REG_THREE          = 4,
        RANGECAL_REG_THREE_FOUR     = 5,
        RANGECAL_REG_FOUR           = 6,
        RANGECAL_REG_FOUR_FIVE      = 7,
        RANGECAL_REG_FIVE           = 8,
        RANGECAL_REG_FIVE_SIX       = 9,
        RANGECAL_REG_SIX            = 10,
        RANGECAL_REG_IVALID_REGION  = 11,
    }
}
