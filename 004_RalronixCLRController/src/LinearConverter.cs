using System;
using System.ComponentModel;
using System.Globalization;

using Ralronix.CLR.Core;

namespace Ralronix.CLR.Controller
{
    /// <summary>
    /// Property-grid converter for a length held in internal units; it shows and accepts the
    /// value in the user's linear units.
    /// </summary>
    class LinearConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(System.String) && value is Double)
            {
                DisplayFormat df = DisplayFormat.TheInstance;
                return df.FormatLinearToString(df.LinearUnitsToUserUnits((Double)value));
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(System.String))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is System.String)
            {
                try
                {
                    double d = Double.Parse((string)value, culture.NumberFormat);
                    return DisplayFormat.TheInstance.UserUnitsToLinearUnits(d);
                }
                catch
                {
                    throw new ArgumentException(
                        "Can not convert '" + (string)value +
                        "' to type double");
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
