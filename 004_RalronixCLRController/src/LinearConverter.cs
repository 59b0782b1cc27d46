using Ralronix.CLR.Core;

namespace Ralronix.CLR.Controller
{
    /// <summary>
    /// Property-grid converter for a length held in internal units; it shows and accepts the
    /// value in the user's linear units.
    /// </summary>
    class LinearConverter : UserUnitsConverter
    {
        protected override string ToUserString(DisplayFormat df, double value)
        {
            return df.FormatLinearToString(df.LinearUnitsToUserUnits(value));
        }

        protected override double FromUserUnits(DisplayFormat df, double value)
        {
            return df.UserUnitsToLinearUnits(value);
        }
    }
}
