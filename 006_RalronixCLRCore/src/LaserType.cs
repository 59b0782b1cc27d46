namespace Ralronix.CLR.Core
{
    /// <summary>
    /// Laser whose focus stage is made active (TxnClrFocusStage); the value travels as a 4-byte int
    /// and is passed through as the caller gives it, so no value is named here.
    /// </summary>
    public enum LaserType
    {
    }
}
