namespace Ralronix.CLR.Core
{
    /// <summary>
    /// Kind of configuration group held by a CfgObj and requested from the instrument. The value
    /// travels on the wire as a 4-byte int. Names that mean the same group share one value.
    /// </summary>
    public enum ConfigType
    {
        CFG_UNKNOWN = 0,
        CFG_COMPENSATION = 1,
        Compensation = CFG_COMPENSATION,
        Linearization = 2,
        CfgGroup_CPM = 3,
        CfgGroup_SensorCal = 4,
        UISettings = 5,
    }
}
