/*
 * Names angle units; Custom sits at 100, apart from the others.
 */
namespace Ralronix.CLR.Core
{
    public enum AngularUnits
    {
        Degrees = 0,
        Radians = 1,
        Microradians = 2,
        ArcSeconds = 3,
        Custom = 100,
    }
}
