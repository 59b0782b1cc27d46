/*
 * Lets a property grid show and edit the Rx, Ry and Rz angles of an object implementing
 * IRotationConverter as text in user angle units. Both directions read the whole rotation matrix
 * from the edited instance and premultiply it by the transpose of the DisplayFormat
 * coordinate-system matrix, so angles are shown and edited relative to that frame. ConvertFrom
 * sets the chosen angle on the frame-relative matrix, multiplies it back by the coordinate-system
 * matrix and stores the product through ConverterMatrix, updating the owning object as a side
 * effect of parsing.
 */
using System;
using System.ComponentModel;
using System.Globalization;

using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Controller
{
    class RotationConverter : TypeConverter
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

                    // For a matching name the incoming value is not used; the angle is read from
                    // the stored matrix after it is expressed in the display frame.
                    IRotationConverter ck = context.Instance as IRotationConverter;
                    AsiRotationMatrix rotMat = ck.ConverterMatrix;

                    DisplayFormat df = DisplayFormat.TheInstance;
                    rotMat = df.CoordinateSystem.Matrix.Transpose().Multiply(rotMat);

                    // For any other property name d keeps the incoming value with no unit
                    // conversion.
                    if (context.PropertyDescriptor.Name == "Rx")
                        d = df.AngularUnitsToUserUnits(rotMat.Rx);
                    else if (context.PropertyDescriptor.Name == "Ry")
                        d = df.AngularUnitsToUserUnits(rotMat.Ry);
                    else if (context.PropertyDescriptor.Name == "Rz")
                        d = df.AngularUnitsToUserUnits(rotMat.Rz);

                    return df.FormatAngleToString(d);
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

                    IRotationConverter ck = context.Instance as IRotationConverter;
                    AsiRotationMatrix rotMat = ck.ConverterMatrix;

                    DisplayFormat df = DisplayFormat.TheInstance;
                    // The angle is set in the display-frame form computed here, which is then
                    // multiplied back by the display coordinate system's matrix before storing.
                    rotMat = df.CoordinateSystem.Matrix.Transpose().Multiply(rotMat);

                    if (context.PropertyDescriptor.Name == "Rx")
                    {
                        // The typed value is converted from display units back to internal units
                        // before being stored as the angle.
                        rotMat.Rx = df.UserUnitsToAngularUnits(d);
                        ck.ConverterMatrix = df.CoordinateSystem.Matrix.Multiply(rotMat);
                        // The returned angle is in internal angular units and is read from the
                        // frame-relative matrix, not from the product just stored.
                        return rotMat.Rx;
                    }
                    else if (context.PropertyDescriptor.Name == "Ry")
                    {
                        rotMat.Ry = df.UserUnitsToAngularUnits(d);
                        ck.ConverterMatrix = df.CoordinateSystem.Matrix.Multiply(rotMat);
                        return rotMat.Ry;
                        
                    }
                    else if (context.PropertyDescriptor.Name == "Rz")
                    {
                        rotMat.Rz = df.UserUnitsToAngularUnits(d);
                        ck.ConverterMatrix = df.CoordinateSystem.Matrix.Multiply(rotMat);
                        return rotMat.Rz;
                       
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

            // Reached for non-string values and for strings whose property name is not Rx, Ry or
            // Rz; in the latter case the parsed number is discarded and nothing is written back.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
