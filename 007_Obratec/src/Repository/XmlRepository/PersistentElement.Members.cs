using System;
using System.Reflection;

using Obratec.DataBinding;

namespace Obratec.Repository.XmlRepository
{
	public partial class PersistentElement
	{
		/// <summary>
		/// Wraps a property of an object.
		/// </summary>
		public PersistentElement(object parent, PropertyInfo property)
		{
			this._parent = parent;
			this._propertyInfo = property;
			this._nameInXml = property.Name;
			this._bindingEvents = new BindingEventSet();
			this.found = true;
		}

		/// <summary>
		/// Wraps a field of an object.
		/// </summary>
		public PersistentElement(object parent, FieldInfo field)
		{
			this._parent = parent;
			this._fieldInfo = field;
			this._nameInXml = field.Name;
			this._bindingEvents = new BindingEventSet();
			this.found = true;
		}

		/// <summary>
		/// Records the version of the stored form the element was read from.
		/// </summary>
		internal void SetRevision(int revision)
		{
			this.revision = revision;
		}
	}
}
