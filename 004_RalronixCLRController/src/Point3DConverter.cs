/*
 * Lets a property grid show and edit the X, Y and Z properties of an object implementing
 * IPointConverter as text in user units. Both directions read the whole point from the edited
 * instance, convert it with the shared DisplayFormat singleton, and pick the coordinate by the
 * property descriptor's name. ConvertFrom also writes the changed point back through
 * ConverterPoint, so parsing updates the owning object as a side effect, and the value it returns
 * is in point units rather than the typed units.
 */
using System;
using System.ComponentModel;
using System.Globalization;

using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Controller
{
    class Point3DConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            
            if (destinationType == typeof(System.String))
            {
                if (value is Double)
                {
                    Double d = (Double)value;

                    // For a matching name the incoming value is not used; the coordinate is reread
                    // from the instance so the whole point goes through PointUnitsToUserUnits.
                    IPointConverter ck = context.Instance as IPointConverter;
                    AsiPoint3D pt3d = ck.ConverterPoint;

                    DisplayFormat df = DisplayFormat.TheInstance;
                    pt3d = df.PointUnitsToUserUnits(pt3d);

                    // For any other property name d keeps the incoming value with no unit
                    // conversion.
                    if (context.PropertyDescriptor.Name == "X")
                        d = pt3d.X;
                    else if (context.PropertyDescriptor.Name == "Y")
                        d = pt3d.Y;
                    else if (context.PropertyDescriptor.Name == "Z")
                        d = pt3d.Z;

                    return df.FormatLinearToString(d);
                }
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
                    string s = (string)value;
                    // Parsing uses the culture passed in; a null culture, context or instance
                    // fails inside the try and ends in the ArgumentException below.
                    double d = Double.Parse(s, culture.NumberFormat);

                    IPointConverter ck = context.Instance as IPointConverter;
                    AsiPoint3D pt3d = ck.ConverterPoint;

                    DisplayFormat df = DisplayFormat.TheInstance;
                    pt3d = df.PointUnitsToUserUnits(pt3d);

                    // Only the edited coordinate is replaced in user units, then the whole point
                    // is converted back and stored, and the returned coordinate is the stored
                    // point-unit value.
                    if (context.PropertyDescriptor.Name == "X")
                    {
                        pt3d.X = d;

                        pt3d = df.UserUnitsToPointUnits(pt3d);
                        ck.ConverterPoint = pt3d;

                        return pt3d.X;
                    }
                    else if (context.PropertyDescriptor.Name == "Y")
                    {
                        pt3d.Y = d;

                        pt3d = df.UserUnitsToPointUnits(pt3d);
                        ck.ConverterPoint = pt3d;

                        return pt3d.Y;
                    }
                    else if (context.PropertyDescriptor.Name == "Z")
                    {
                        pt3d.Z = d;

                        pt3d = df.UserUnitsToPointUnits(pt3d);
                        ck.ConverterPoint = pt3d;

                        return pt3d.Z;
                    }
                }
                catch
                {
                    // Every exception from the try is reported as this ArgumentException, without
                    // the original as inner exception.
                    throw new ArgumentException(
                        "Can not convert '" + (string)value +
                        "' to type double");
                }

            }

            // Reached for non-string values and for strings whose property name is not X, Y or Z;
            // in the latter case the parsed number is discarded and nothing is written back.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
