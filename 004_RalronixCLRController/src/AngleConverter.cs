using Ralronix.CLR.Core;

namespace Ralronix.CLR.Controller
{
    /// <summary>
    /// Property-grid converter for an angle held in internal units; it shows and accepts the
    /// value in the user's angular units.
    /// </summary>
    class AngleConverter : UserUnitsConverter
    {
        protected override string ToUserString(DisplayFormat df, double value)
        {
            return df.FormatAngleToString(df.AngularUnitsToUserUnits(value));
        }

        protected override double FromUserUnits(DisplayFormat df, double value)
        {
            return df.UserUnitsToAngularUnits(value);
        }
    }
}
