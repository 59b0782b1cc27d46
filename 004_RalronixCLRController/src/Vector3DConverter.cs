/*
 * Lets a property grid show and edit the I, J and K properties of an object implementing
 * IVectorConverter as text in user units. Both directions read the whole vector from the edited
 * instance, convert it with the shared DisplayFormat singleton, and pick the component by the
 * property descriptor's name. ConvertFrom also writes the changed vector back through
 * ConverterVector, so parsing updates the owning object as a side effect, and the value it returns
 * is in vector units rather than the typed units.
 */
using System;
using System.ComponentModel;
using System.Globalization;

using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Controller
{

    class Vector3DConverter : TypeConverter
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

                    // For a matching name the incoming value is not used; the component is reread
                    // from the instance so the whole vector goes through VectorUnitsToUserUnits.
                    IVectorConverter ck = context.Instance as IVectorConverter;
                    AsiVector3D v3d = ck.ConverterVector;

                    DisplayFormat df = DisplayFormat.TheInstance;
                    v3d = df.VectorUnitsToUserUnits(v3d);

                    // For any other property name d keeps the incoming value with no unit
                    // conversion.
                    if (context.PropertyDescriptor.Name == "I")
                        d = v3d.I;
                    else if (context.PropertyDescriptor.Name == "J")
                        d = v3d.J;
                    else if (context.PropertyDescriptor.Name == "K")
                        d = v3d.K;

                    return df.FormatVectorToString(d);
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

                    IVectorConverter ck = context.Instance as IVectorConverter;
                    AsiVector3D v3d = ck.ConverterVector;

                    DisplayFormat df = DisplayFormat.TheInstance;
                    v3d = df.VectorUnitsToUserUnits(v3d);

                    // Only the edited component is replaced in user units, then the whole vector
                    // is converted back and stored, and the returned component is the stored
                    // vector-unit value.
                    if (context.PropertyDescriptor.Name == "I")
                    {
                        v3d.I = d;

                        v3d = df.UserUnitsToVectorUnits(v3d);
                        ck.ConverterVector = v3d;

                        return v3d.I;
                    }
                    else if (context.PropertyDescriptor.Name == "J")
                    {
                        v3d.J = d;

                        v3d = df.UserUnitsToVectorUnits(v3d);
                        ck.ConverterVector = v3d;

                        return v3d.J;
                    }
                    else if (context.PropertyDescriptor.Name == "K")
                    {
                        v3d.K = d;

                        v3d = df.UserUnitsToVectorUnits(v3d);
                        ck.ConverterVector = v3d;

                        return v3d.K;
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

            // Reached for non-string values and for strings whose property name is not I, J or K;
            // in the latter case the parsed number is discarded and nothing is written back.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
