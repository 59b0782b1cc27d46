namespace Ralronix.CLR.Core
{
    /// <summary>
    /// Scanner model reported by the instrument (TxnClrScannerInfo); travels as a 4-byte int.
    /// </summary>
    public enum ScannerType
    {
        Ralronix_3d11_Mini_Scanner = 0,
        Ralronix_3d11_Large_Scanner = 1,
    }
}
