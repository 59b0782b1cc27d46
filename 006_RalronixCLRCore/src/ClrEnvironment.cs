/*
 * Numbers the environment and laser-monitor channels 0 to 14 with no gaps, so a value can index a
 * 15-slot array; Undefined is -1.
 */
namespace Ralronix.CLR.Core
{
    public enum ClrEnvironment
    {
        Undefined = -1,
        AirPressure = 0,
        TemperatureAir = 1,
        TemperatureHead = 2,
        TemperatureLOOven = 3,
        Humidity = 4,
        InclinationPitch = 5,
        InclinationRoll = 6,
        TemperatureOuterOven = 7,
        IRLaserPD = 8,
        FiberLaserCurrent = 9,
        IRLaserCurrent = 10,
        IRLaserTEC = 11,
        InnerOvenTEC = 12,
        OuterOvenTEC = 13,
        FiberLaserPD = 14,
    }
}
