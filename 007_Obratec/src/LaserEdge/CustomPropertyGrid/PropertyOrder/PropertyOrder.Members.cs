/*
 * Filters and orders an object's grid properties according to class attributes.
 * PropertyOrderConverter drops the properties PropertyHide names and sorts the rest with a
 * PropertyOrderComparer, which is fed the class's PropertyOrder list.
 * PropertyOrderLanguageConverter builds on that ordering and wraps every property in a
 * GridItemPropertyDescriptor carrying a translated display name. That descriptor forwards
 * everything to the wrapped one, except the display name and the read-only flag it was given.
 */
namespace Obratec.LaserEdge.CustomPropertyGrid.PropertyOrder
{
	#region Using directives

	using System;
	using System.Collections;
	using System.ComponentModel;

	using Obratec.Translation;

	#endregion

	public partial class PropertyHideAttribute
	{
		/// <summary>
		/// Names the properties to hide.
		/// </summary>
		public PropertyHideAttribute(params string[] hiddenProperties)
		{
			this.hiddenProperties = hiddenProperties;
		}
	}

	public partial class PropertyOrderAttribute
	{
		/// <summary>
		/// Gives the order in which properties are shown.
		/// </summary>
		public PropertyOrderAttribute(string[] propertyOrder)
		{
			this.propertyOrder = propertyOrder;
		}
	}

	public partial class PropertyOrderComparer
	{
		/// <summary>
		/// The array the lookup was last built from; a different array reference forces a rebuild.
		/// </summary>
		private string[] lookupOrder;

		public PropertyOrderComparer()
		{
		}

		public PropertyOrderComparer(string[] propertyOrder)
		{
			this.propertyOrder = propertyOrder;
		}

		/// <summary>
		/// Compares two properties (descriptors or names): named ones in the given order first, the rest by name.
		/// </summary>
		public int Compare(object x, object y)
		{
			// Listed names sort by their position, unlisted ones come after them, and ties are
			// broken by ordinal name. With order {"B","A"}, properties C, A and B sort as B, A, C.
			string nameX = NameOf(x);
			string nameY = NameOf(y);
			int indexX = this.IndexOf(nameX);
			int indexY = this.IndexOf(nameY);
			if(indexX != indexY) return indexX.CompareTo(indexY);
			return string.CompareOrdinal(nameX, nameY);
		}

		private int IndexOf(string name)
		{
			// With no order, or no name, everything is equal by index and falls back to name
			// order.
			if(this.propertyOrder == null || name == null) return int.MaxValue;
			// The table is rebuilt only when a new array is set, so one order serves many
			// comparisons cheaply.
			if(this.lookup == null || this.lookupOrder != this.propertyOrder)
			{
				this.lookup = new Hashtable();
				for(int index = 0; index < this.propertyOrder.Length; index++)
				{
					// If a name appears twice, its first position wins.
					if(!this.lookup.ContainsKey(this.propertyOrder[index])) this.lookup[this.propertyOrder[index]] = index;
				}
				this.lookupOrder = this.propertyOrder;
			}
			object found = this.lookup[name];
			// Names not listed get int.MaxValue, which places them after every listed name.
			return found == null ? int.MaxValue : (int) found;
		}

		private static string NameOf(object item)
		{
			PropertyDescriptor descriptor = item as PropertyDescriptor;
			if(descriptor != null) return descriptor.Name;
			// Non-descriptors are compared by their ToString, so plain name strings can be sorted
			// too.
			return item == null ? null : item.ToString();
		}
	}

	public partial class PropertyOrderConverter
	{
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			// Always true, so the grid offers an expand button for any value using this converter.
			return true;
		}

		/// <summary>
		/// Gets the properties of the value without the hidden ones, in the order its PropertyOrder gives.
		/// </summary>
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			return this.OrderProperties(value, TypeDescriptor.GetProperties(value, attributes));
		}

		/// <summary>
		/// Drops the properties the value's PropertyHide names and orders the rest by its PropertyOrder.
		/// </summary>
		protected PropertyDescriptorCollection OrderProperties(object value, PropertyDescriptorCollection properties)
		{
			AttributeCollection classAttributes = TypeDescriptor.GetAttributes(value);
			PropertyHideAttribute hide = (PropertyHideAttribute) classAttributes[typeof(PropertyHideAttribute)];
			PropertyOrderAttribute order = (PropertyOrderAttribute) classAttributes[typeof(PropertyOrderAttribute)];

			ArrayList shown = new ArrayList();
			foreach(PropertyDescriptor property in properties)
			{
				// Hidden properties are matched by Name, not by display name.
				if(hide != null && hide.HiddenProperties != null && Array.IndexOf(hide.HiddenProperties, property.Name) >= 0) continue;
				shown.Add(property);
			}

			if(this.comparer == null) this.comparer = new PropertyOrderComparer();
			// The shared comparer is given this object's order before each sort. Null order means
			// plain name order.
			this.comparer.PropertyOrder = order != null ? order.PropertyOrder : null;
			// Equal positions are settled by name inside the comparer, so the result does not
			// depend on the sort's stability.
			shown.Sort(this.comparer);
			return new PropertyDescriptorCollection((PropertyDescriptor[]) shown.ToArray(typeof(PropertyDescriptor)), true);
		}
	}

	public partial class PropertyOrderLanguageConverter
	{
		public PropertyOrderLanguageConverter()
		{
			this.translator = new Translator();
		}

		/// <summary>
		/// Gets the translator of the display names.
		/// </summary>
		public Translator Translator { get { return this.translator; } }

		/// <summary>
		/// Gets the ordered properties with their display names translated.
		/// </summary>
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			PropertyDescriptorCollection ordered = base.GetProperties(context, value, attributes);
			PropertyDescriptor[] translated = new PropertyDescriptor[ordered.Count];
			for(int index = 0; index < ordered.Count; index++)
			{
				// The wrapper keeps the ordered descriptor's read-only flag and changes only its
				// name.
				translated[index] = new GridItemPropertyDescriptor(ordered[index], this.translator.Translate(ordered[index].DisplayName), ordered[index].IsReadOnly);
			}
			return new PropertyDescriptorCollection(translated, true);
		}
	}

	/// <summary>
	/// A property shown under another display name or read only.
	/// </summary>
	public class GridItemPropertyDescriptor : PropertyDescriptor
	{
		private readonly PropertyDescriptor inner;
		private readonly string displayName;
		private readonly bool readOnly;

		/// <summary>
		/// The base constructor takes its name and attributes from the wrapped descriptor.
		/// </summary>
		public GridItemPropertyDescriptor(PropertyDescriptor inner, string displayName, bool readOnly) : base(inner)
		{
			this.inner = inner;
			this.displayName = displayName;
			this.readOnly = readOnly;
		}

		public override string DisplayName { get { return this.displayName; } }
		public override bool IsReadOnly { get { return this.readOnly; } }
		public override Type ComponentType { get { return this.inner.ComponentType; } }
		public override Type PropertyType { get { return this.inner.PropertyType; } }
		public override TypeConverter Converter { get { return this.inner.Converter; } }
		/// <summary>
		/// A read-only wrapper never offers reset, whatever the wrapped property allows.
		/// </summary>
		public override bool CanResetValue(object component) { return !this.readOnly && this.inner.CanResetValue(component); }
		public override object GetValue(object component) { return this.inner.GetValue(component); }
		public override void ResetValue(object component) { this.inner.ResetValue(component); }
		public override void SetValue(object component, object value)
		{
			// The read-only flag is enforced here as well, not only shown in the grid.
			if(this.readOnly) throw new InvalidOperationException(this.Name + " is read only");
			this.inner.SetValue(component, value);
		}
		public override bool ShouldSerializeValue(object component) { return this.inner.ShouldSerializeValue(component); }
		public override object GetEditor(Type editorBaseType) { return this.inner.GetEditor(editorBaseType); }
	}
}
