/*
 * Wraps one member of a parent object, either a property or a field, and reads or writes it
 * through reflection. When both are present the PropertyInfo always wins. A null parent makes
 * Value read null and ignores writes. Without either member the element reports an empty name, a
 * null type, no attributes and neither readable nor writable.
 */
using System;
using System.Reflection;

using Obratec.Core;
using Obratec.DataBinding;


namespace Obratec.Repository.XmlRepository
{
	public partial class PersistentElement : MarshalByRefObject, IBindingMember
	{
		#region Fields - Private

		private BindingEventSet _bindingEvents;

		private PropertyInfo _propertyInfo;
		private FieldInfo _fieldInfo;

		private string _nameInXml;

		private object _parent;

		private object[] _parameters;

		protected bool found;
		protected int revision;

		#endregion

		#region Properties - Public
		public object Parent { get { return this._parent; } }
		public string Name
		{
			get
			{
				if(this._propertyInfo != null ) return this._propertyInfo.Name;
				else if(this._fieldInfo != null) return this._fieldInfo.Name;
				return "";
			}
		}
		public string NameInXml { get { return this._nameInXml; } }
		public Type Type
		{
			get
			{
				if(this._propertyInfo != null) return this._propertyInfo.PropertyType;
				else if(this._fieldInfo != null) return this._fieldInfo.FieldType;
				return null;
			}
		}

		public object[] CustomAttributes
		{
			get
			{
				// Passing true includes attributes inherited from base declarations.
				if(this._propertyInfo != null) return this._propertyInfo.GetCustomAttributes(true);
				else if(this._fieldInfo != null) return this._fieldInfo.GetCustomAttributes(true);
				return new object[0];
			}
		}

		public bool Found { get { return this.found; } set { this.found = value; } }
		public int Revision { get { return this.revision; } }

		#endregion
		#region Properties - Public - IBindingMember Members

		public object Value
		{
			get
			{
				if(this._parent == null) return null;
				if(this._propertyInfo != null)
				{
					// _parameters are the index arguments for an indexed property; non-indexed
					// properties take null here.
					return this._propertyInfo.GetValue(this._parent, this._parameters);
				}
				else if(this._fieldInfo != null)
				{
					return this._fieldInfo.GetValue(this._parent);
				}
				else return null;
			}	
			set
			{
				// Writes are dropped without error when there is no parent.
				if(this._parent == null) return;
				if(this._propertyInfo != null)
				{
					this._propertyInfo.SetValue(this._parent, value, this._parameters);
				}
				else if(this._fieldInfo != null)
				{
					this._fieldInfo.SetValue(this._parent, value);
				}
			}
		}
		
		public bool CanRead
		{
			get
			{
				if(this._propertyInfo != null)
				{
					return this._propertyInfo.CanRead;
				}
				else if(this._fieldInfo != null)
				{
					// Any field reports readable and writable, whatever its modifiers.
					return true;
				}
				else return false;
			}
		}
		public bool CanWrite
		{
			get
			{
				if(this._propertyInfo != null)
				{
					return this._propertyInfo.CanWrite;
				}
				else if(this._fieldInfo != null)
				{
					return true;
				}
				else return false;
			}
		}
		public object[] IndexParameters
		{
			get
			{
				return this._parameters;
			}
			set
			{
				this._parameters = value;
			}
		}
		public ParameterInfo[] IndexParameterInfo
		{
			get
			{
				if(this._propertyInfo != null)
				{
					return this._propertyInfo.GetIndexParameters();
				}
				else if(this._fieldInfo != null)
				{
					// Fields take no index parameters; an element with no member returns null
					// instead.
					return new ParameterInfo[0];
				}
				else return null;
			}
		}
		public BindingEventSet Events { get { return this._bindingEvents; } }

		#endregion
	}
}
