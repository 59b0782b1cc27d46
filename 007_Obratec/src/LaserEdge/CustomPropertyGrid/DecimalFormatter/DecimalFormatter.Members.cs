namespace Obratec.LaserEdge.CustomPropertyGrid.DecimalFormatter
{
	#region Using directives

	using System;
	using System.ComponentModel;
	using System.Globalization;

	#endregion

	public partial class DecimalFormatterAttribute
	{
		/// <summary>
		/// Marks a property with the number of decimal places to show.
		/// </summary>
		public DecimalFormatterAttribute(short places)
		{
			this.places = places;
		}
	}

	public partial class DecimalFormatterConverter
	{
		/// <summary>
		/// Formats a number with the decimal places of the property's DecimalFormatter (two without one).
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if(destinationType == typeof(string) && value != null && (value is double || value is float || value is decimal))
			{
				short places = 2;
				if(context != null && context.PropertyDescriptor != null)
				{
					DecimalFormatterAttribute formatter = (DecimalFormatterAttribute) context.PropertyDescriptor.Attributes[typeof(DecimalFormatterAttribute)];
					if(formatter != null) places = formatter.DecimalPlaces;
				}
				return ((IFormattable) value).ToString("F" + places, culture);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		/// <summary>
		/// Reads a number back into the property's type.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			if(text != null)
			{
				Type type = context != null && context.PropertyDescriptor != null ? context.PropertyDescriptor.PropertyType : typeof(double);
				if(type == typeof(decimal)) return decimal.Parse(text.Trim(), NumberStyles.Number, culture);
				if(type == typeof(float)) return float.Parse(text.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, culture);
				return double.Parse(text.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, culture);
			}
			return base.ConvertFrom(context, culture, value);
		}
	}
}
