namespace Ralronix.CLR.Core
{
    /// <summary>
    /// What a scan returns per point (TxnClrScan.ScanType); travels as a 4-byte int.
    /// </summary>
    public enum ScanDataModel
    {
        Normal = 0,
        DATA_ONLY = 1,
        DATA_PLUS_Q = 2,
    }
}
