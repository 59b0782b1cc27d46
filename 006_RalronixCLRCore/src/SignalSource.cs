namespace Ralronix.CLR.Core
{
    /// <summary>
    /// Signal-processing setting of TxnClrSigProc; the value travels as a 4-byte int and is passed
    /// through as the instrument gives it, so no value is named here.
    /// </summary>
    public enum SignalSource
    {
    }
}
