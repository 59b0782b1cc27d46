/*
 * Base type converter that keeps a property's value in internal units but shows it in the user's
 * units. Subclasses supply the two unit conversions, and this class wires them into the string
 * conversion paths using the shared DisplayFormat.TheInstance.
 */
using System;
using System.ComponentModel;
using System.Globalization;

using Ralronix.CLR.Core;

namespace Ralronix.CLR.Controller
{
    /// <summary>
    /// Property-grid converter for a value held in internal units; it shows and accepts the
    /// value in the user's units (AngleConverter, LinearConverter).
    /// </summary>
    abstract class UserUnitsConverter : TypeConverter
    {
        protected abstract string ToUserString(DisplayFormat df, double value);
        protected abstract double FromUserUnits(DisplayFormat df, double value);

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only a double going to string gets user-unit formatting; every other combination
            // falls through to the base converter.
            if (destinationType == typeof(System.String) && value is Double)
            {
                return ToUserString(DisplayFormat.TheInstance, (Double)value);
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
                    // Parsed with the number format of the culture passed in. The number is taken
                    // to be in user units, and FromUserUnits turns it back into internal units.
                    double d = Double.Parse((string)value, culture.NumberFormat);
                    return FromUserUnits(DisplayFormat.TheInstance, d);
                }
                catch
                {
                    // Any failure in parsing or converting comes out as this ArgumentException,
                    // which names the rejected text.
                    throw new ArgumentException(
                        "Can not convert '" + (string)value +
                        "' to type double");
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
