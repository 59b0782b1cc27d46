/*
 * Builds the list of properties the grid shows for an object, and decides at call time whether
 * each one is shown, whether it is read only and what name it carries. GetProperties takes the
 * base converter's properties and runs reflection tests on the shown object through TestProperty
 * and CallTest. It wraps a property in a GridItemPropertyDescriptor only when its read-only state
 * or its name differs from the descriptor's own. ConvertTo uses the same property lookup to show
 * the object by one of its property values.
 */
namespace Obratec.LaserEdge.CustomPropertyGrid.DynamicGridItem
{
	#region Using directives

	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Globalization;
	using System.Reflection;

	using Obratec.Translation;
	using Obratec.LaserEdge.CustomPropertyGrid.GridItemAttributes;
	using Obratec.LaserEdge.CustomPropertyGrid.PropertyOrder;

	#endregion

	public partial class DynamicGridItemConverter
	{
		public DynamicGridItemConverter()
		{
			// Each converter owns its own translator, which GetProperties uses to translate
			// display names.
			this.translator = new Translator();
		}

		/// <summary>
		/// Gets the ordered properties of the value as they stand now: properties whose ShowIf or VisibleTest
		/// property is false are left out, and properties are read only while the item's ReadOnlyTest property,
		/// the property's own ReadOnlyTest or its ReadOnlyFunctionTest says so.
		/// </summary>
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			PropertyDescriptorCollection ordered = base.GetProperties(context, value, attributes);
			ReadOnlyTestAttribute itemReadOnly = (ReadOnlyTestAttribute) TypeDescriptor.GetAttributes(value)[typeof(ReadOnlyTestAttribute)];
			// An item-level ReadOnlyTest makes every property read only. TestProperty yields false
			// when the named property is missing or is not a bool.
			bool allReadOnly = itemReadOnly != null && TestProperty(value, itemReadOnly.PropertyToTest);

			ArrayList shown = new ArrayList();
			foreach(PropertyDescriptor property in ordered)
			{
				ShowIfAttribute showIf = (ShowIfAttribute) property.Attributes[typeof(ShowIfAttribute)];
				// A property is hidden unless its test property reads exactly true, so a missing
				// or non-bool test property also hides it.
				if(showIf != null && !TestProperty(value, showIf.PropertyToTest)) continue;
				VisibleTestAttribute visible = (VisibleTestAttribute) property.Attributes[typeof(VisibleTestAttribute)];
				if(visible != null && !TestProperty(value, visible.PropertyToTest)) continue;

				// The tests below can only turn read-only on, never off. A descriptor that is read
				// only of itself stays read only even when every test is false.
				bool readOnly = allReadOnly || property.IsReadOnly;
				ReadOnlyTestAttribute readOnlyTest = (ReadOnlyTestAttribute) property.Attributes[typeof(ReadOnlyTestAttribute)];
				if(readOnlyTest != null && TestProperty(value, readOnlyTest.PropertyToTest)) readOnly = true;
				ReadOnlyFunctionTestAttribute functionTest = (ReadOnlyFunctionTestAttribute) property.Attributes[typeof(ReadOnlyFunctionTestAttribute)];
				// The function is looked up and called on the shown object each time the grid asks
				// for properties.
				if(functionTest != null && CallTest(value, functionTest.FunctionName, functionTest.FunctionParameters)) readOnly = true;

				string displayName = this.translator.Translate(property.DisplayName);
				DisplayNamePropertyAttribute displayNameProperty = (DisplayNamePropertyAttribute) property.Attributes[typeof(DisplayNamePropertyAttribute)];
				if(displayNameProperty != null)
				{
					object name = GetPropertyValue(value, displayNameProperty.Property);
					// A null value keeps the translated name. Any other value replaces it through
					// ToString, without translation.
					if(name != null) displayName = name.ToString();
				}

				// Unchanged descriptors are passed on as they are. For example, a property that is
				// already read only and whose name translates to itself needs no wrapper.
				if(readOnly == property.IsReadOnly && displayName == property.DisplayName) shown.Add(property);
				else shown.Add(new GridItemPropertyDescriptor(property, displayName, readOnly));
			}
			return new PropertyDescriptorCollection((PropertyDescriptor[]) shown.ToArray(typeof(PropertyDescriptor)), true);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		/// <summary>
		/// Shows an item by the value of the property its DisplayNameProperty names.
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Only strings are handled here. A null value, a missing attribute or an attribute
			// naming an absent property falls through to the base converter.
			if(destinationType == typeof(string) && value != null)
			{
				DisplayNamePropertyAttribute displayName = (DisplayNamePropertyAttribute) TypeDescriptor.GetAttributes(value)[typeof(DisplayNamePropertyAttribute)];
				if(displayName != null && value.GetType().GetProperty(displayName.Property) != null)
				{
					object name = GetPropertyValue(value, displayName.Property);
					// A null property value shows as an empty cell rather than the type name.
					if(name == null) return "";
					return TypeDescriptor.GetConverter(name).ConvertToString(context, culture, name);
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		private static object GetPropertyValue(object value, string propertyName)
		{
			// A null object, a null name or an unknown property name logs an error and returns
			// null, which callers read as "not true".
			PropertyInfo property = value == null || propertyName == null ? null : value.GetType().GetProperty(propertyName);
			if(property == null)
			{
				vtkLog.PrintError("No property " + propertyName + " on " + (value == null ? "null" : value.GetType().FullName));
				return null;
			}
			return property.GetValue(value, null);
		}

		private static bool TestProperty(object value, string propertyName)
		{
			object result = GetPropertyValue(value, propertyName);
			// Only a boxed true counts. The string "true", a null or any other type gives false.
			return result is bool && (bool) result;
		}

		private static bool CallTest(object value, string functionName, object[] parameters)
		{
			// Static and non-public methods are found too. A static method is invoked with no
			// target, and the attribute's parameters are passed as given.
			MethodInfo method = value.GetType().GetMethod(functionName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			if(method == null)
			{
				vtkLog.PrintError("No function " + functionName + " on " + value.GetType().FullName);
				return false;
			}
			object result = method.Invoke(method.IsStatic ? null : value, parameters);
			return result is bool && (bool) result;
		}
	}
}
