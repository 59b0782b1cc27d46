namespace Ralronix.CLR.Core
{
    public enum ChartType
    {
        /// <summary>
        /// Undefined is 0, so a field that was never set reads as Undefined, not as a real chart
        /// kind.
        /// </summary>
        Undefined = 0,
        XYPairs = 1,
        XY = 2,
        X = 3,
        Y = 4,
        /// <summary>
        /// Reset is a chart kind in its own right, not a plot layout.
        /// </summary>
        Reset = 5,
        /// <summary>
        /// All X values, then all Y values (TxnClrChart).
        /// </summary>
        YOutOfRange = 6,
    }
}
