/*
 * Shows a list in the grid as an expandable row with one child row per element.
 * ExpandableListConverter turns each element into a ListItemPropertyDescriptor and shows the list
 * itself as an element count. Each descriptor takes its label from the element's
 * DisplayNameProperty, or falls back to "Item n", and hands out a converter for the element. When
 * the element's class carries ShowListProperty, that converter is a ShownPropertiesConverter,
 * which cuts the element's properties down to the named ones.
 */
namespace Obratec.LaserEdge.CustomPropertyGrid.ExpandableList
{
	#region Using directives

	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Globalization;

	using Obratec.Translation;
	using Obratec.LaserEdge.CustomPropertyGrid.GridItemAttributes;
	using Obratec.LaserEdge.CustomPropertyGrid.PropertyOrder;

	#endregion

	public partial class ExpandableListConverter
	{
		public ExpandableListConverter()
		{
			// One translator per converter; the descriptors it creates use it as well.
			this.translator = new Translator();
		}

		/// <summary>
		/// Gets one grid item per element of a list (elements whose VisibleTest property is false are left out);
		/// any other value shows its ordered properties.
		/// </summary>
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			IEnumerable list = value as IEnumerable;
			// A string is an IEnumerable of characters, so it is sent to the base converter
			// instead of being listed.
			if(list == null || value is string) return base.GetProperties(context, value, attributes);

			ArrayList items = new ArrayList();
			// The index counts every element, hidden ones included, so names match list positions.
			// For elements a, b (hidden) and c, the rows are "[0]" and "[2]".
			int index = 0;
			foreach(object item in list)
			{
				// Null elements have no attributes to test and are always shown.
				VisibleTestAttribute visible = item == null ? null : (VisibleTestAttribute) TypeDescriptor.GetAttributes(item)[typeof(VisibleTestAttribute)];
				bool show = true;
				if(visible != null)
				{
					object result = item.GetType().GetProperty(visible.PropertyToTest) == null ? null : item.GetType().GetProperty(visible.PropertyToTest).GetValue(item, null);
					// The reverse of the grid-item rule: here only a bool false hides. A missing
					// property or a non-bool value leaves the element visible.
					show = !(result is bool) || (bool) result;
				}
				if(show) items.Add(new ListItemPropertyDescriptor(value.GetType(), index, item, this.translator));
				index++;
			}
			return new PropertyDescriptorCollection((PropertyDescriptor[]) items.ToArray(typeof(PropertyDescriptor)), true);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		/// <summary>
		/// Shows a list by the number of its elements.
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if(destinationType == typeof(string) && value is IEnumerable && !(value is string))
			{
				int count = 0;
				// The list is counted by enumerating it, so any IEnumerable works, not only
				// collections with a Count.
				foreach(object item in (IEnumerable) value) count++;
				// The whole phrase, number included, is handed to the translator, for example "1
				// item", "0 items" or "3 items".
				return this.translator.Translate(count == 1 ? "1 item" : count.ToString(culture) + " items");
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

	public partial class ShowListPropertyAttribute
	{
		/// <summary>
		/// Names the properties of list items to show.
		/// </summary>
		public ShowListPropertyAttribute(params string[] properties)
		{
			// The names are matched against property Name, not against display names, by
			// ShownPropertiesConverter.
			this.properties = properties;
		}
	}

	/// <summary>
	/// A grid item standing for one element of a list, shown by its display name and expandable into its properties
	/// (only those its ShowListProperty names, if it has one).
	/// </summary>
	public class ListItemPropertyDescriptor : PropertyDescriptor
	{
		/// <summary>
		/// Reported as ComponentType, so the grid sees the list's type as the owner of each row.
		/// </summary>
		private readonly Type listType;
		private readonly int index;
		/// <summary>
		/// The element is captured when the descriptor is built; GetValue returns it whatever
		/// component is passed.
		/// </summary>
		private readonly object item;
		private readonly string displayName;

		/// <summary>
		/// The descriptor's Name is the bracketed position, for example "[2]". The label shown
		/// comes from DisplayName.
		/// </summary>
		public ListItemPropertyDescriptor(Type listType, int index, object item, Translator translator) : base("[" + index + "]", null)
		{
			this.listType = listType;
			this.index = index;
			this.item = item;
			string name = null;
			if(item != null)
			{
				DisplayNamePropertyAttribute displayNameProperty = (DisplayNamePropertyAttribute) TypeDescriptor.GetAttributes(item)[typeof(DisplayNamePropertyAttribute)];
				if(displayNameProperty != null && item.GetType().GetProperty(displayNameProperty.Property) != null)
				{
					object value = item.GetType().GetProperty(displayNameProperty.Property).GetValue(item, null);
					if(value != null) name = value.ToString();
				}
			}
			// Falls back to a one-based label: the element at index 0 becomes "Item 1" (with
			// "Item" translated).
			this.displayName = name != null ? name : translator.Translate("Item") + " " + (index + 1);
		}

		/// <summary>
		/// Gets the element's position in the list.
		/// </summary>
		public int Index { get { return this.index; } }

		public override string DisplayName { get { return this.displayName; } }
		public override Type ComponentType { get { return this.listType; } }
		/// <summary>
		/// A null element reports object, so the grid has no element type to expand.
		/// </summary>
		public override Type PropertyType { get { return this.item != null ? this.item.GetType() : typeof(object); } }
		public override bool IsReadOnly { get { return true; } }
		public override bool CanResetValue(object component) { return false; }
		public override object GetValue(object component) { return this.item; }
		public override void ResetValue(object component) { }
		/// <summary>
		/// The row itself can never be replaced, even though the element's own properties stay
		/// editable through the converter.
		/// </summary>
		public override void SetValue(object component, object value) { throw new InvalidOperationException("List elements are edited through their own properties"); }
		public override bool ShouldSerializeValue(object component) { return false; }

		public override TypeConverter Converter
		{
			get
			{
				if(this.item == null) return base.Converter;
				ShowListPropertyAttribute showList = (ShowListPropertyAttribute) TypeDescriptor.GetAttributes(this.item)[typeof(ShowListPropertyAttribute)];
				// Without ShowListProperty, or with a null name list, the element's normal
				// converter is used.
				if(showList == null || showList.Properties == null) return TypeDescriptor.GetConverter(this.item);
				// The element's own converter is kept inside, so its text and its property list
				// are still used.
				return new ShownPropertiesConverter(TypeDescriptor.GetConverter(this.item), showList.Properties);
			}
		}

		/// <summary>
		/// An item's converter showing only some of its properties.
		/// </summary>
		private class ShownPropertiesConverter : ExpandableObjectConverter
		{
			private readonly TypeConverter inner;
			private readonly string[] shown;

			public ShownPropertiesConverter(TypeConverter inner, string[] shown) { this.inner = inner; this.shown = shown; }

			public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
			{
				// Text is delegated unchanged, so only the set of child properties differs from
				// the inner converter.
				return this.inner.ConvertTo(context, culture, value, destinationType);
			}

			public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
			{
				// Falls back to the type descriptor when the inner converter offers no properties
				// of its own.
				PropertyDescriptorCollection all = this.inner.GetPropertiesSupported(context) ? this.inner.GetProperties(context, value, attributes) : TypeDescriptor.GetProperties(value, attributes);
				ArrayList kept = new ArrayList();
				// Kept properties stay in the inner converter's order, not in the order the names
				// were given. Names matching nothing are ignored.
				foreach(PropertyDescriptor property in all) if(Array.IndexOf(this.shown, property.Name) >= 0) kept.Add(property);
				return new PropertyDescriptorCollection((PropertyDescriptor[]) kept.ToArray(typeof(PropertyDescriptor)), true);
			}
		}
	}
}
