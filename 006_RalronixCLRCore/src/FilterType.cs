namespace Ralronix.CLR.Core
{
    /// <summary>
    /// Filter applied to scan data (TxnClrScan); travels as a 4-byte int.
    /// </summary>
    public enum FilterType
    {
        MEDIAN = 0,
    }
}
