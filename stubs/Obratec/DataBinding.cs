// Stand-in for the Obratec framework's Obratec.DataBinding namespace: bindable objects and lists that raise a
// change event naming the property path that changed, get and set values by property path, and keep named
// event lists. The change event has two names (IBindingSourceEvent_Changed and PropertyChanged) over one list.
namespace Obratec.DataBinding
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Reflection;

	/// <summary>Raised when the value at a property path of a binding source changes.</summary>
	public delegate void ChangedEventHandler(IBindingSource sender, string propertyPath, EventArgs arguments);

	/// <summary>An object whose values can be read and written by property path and that reports changes.</summary>
	public interface IBindingSource
	{
		/// <summary>Raised when a value changes; the same list as PropertyChanged.</summary>
		event ChangedEventHandler IBindingSourceEvent_Changed;
		/// <summary>Raised when a value changes; the same list as IBindingSourceEvent_Changed.</summary>
		event ChangedEventHandler PropertyChanged;
		/// <summary>Gets or sets the value at a property path such as "Resources.Available".</summary>
		object this[string propertyPath] { get; set; }
	}

	/// <summary>A binding source holding a list.</summary>
	public interface IBindingList : IBindingSource, IList
	{
	}

	/// <summary>A member (property or field) of an object reached through binding.</summary>
	public interface IBindingMember
	{
		object Value { get; set; }
		bool CanRead { get; }
		bool CanWrite { get; }
		object[] IndexParameters { get; set; }
		ParameterInfo[] IndexParameterInfo { get; }
		BindingEventSet Events { get; }
	}

	/// <summary>The events bound to a binding member.</summary>
	[Serializable]
	public class BindingEventSet
	{
	}

	/// <summary>
	/// Base of bindable objects: values by property path, a change event, named events, and disposal.
	/// </summary>
	[Serializable]
	public class BindingSource : IBindingSource, IDisposable
	{
		#region Fields

		[NonSerialized]
		protected ChangedEventHandler _IBindingSourceEvent_Changed;
		[NonSerialized]
		private Hashtable _namedEvents;
		[NonSerialized]
		private Hashtable _valueChangedHooks;
		[NonSerialized]
		private bool _resourcesReleased;
		protected bool disposed;

		#endregion

		#region Events

		/// <summary>Raised when the value at a property path changes.</summary>
		public event ChangedEventHandler IBindingSourceEvent_Changed
		{
			add { this._IBindingSourceEvent_Changed += value; this.HookDescriptorChanges(); }
			remove { this._IBindingSourceEvent_Changed -= value; }
		}

		/// <summary>Raised when the value at a property path changes (the same event as IBindingSourceEvent_Changed).</summary>
		public event ChangedEventHandler PropertyChanged
		{
			add { this.IBindingSourceEvent_Changed += value; }
			remove { this.IBindingSourceEvent_Changed -= value; }
		}

		#endregion

		#region Properties

		/// <summary>Gets the run-time type of this object.</summary>
		protected Type ClassType { get { return this.GetType(); } }

		/// <summary>Gets or sets the value at a property path; setting raises the change event with that path.</summary>
		[Browsable(false)]
		public virtual object this[string propertyPath, object[] parameters]
		{
			get
			{
				object owner;
				PropertyInfo property = ResolvePath(this, propertyPath, out owner);
				return property.GetValue(owner, IndexArguments(property, parameters));
			}
			set
			{
				object owner;
				PropertyInfo property = ResolvePath(this, propertyPath, out owner);
				property.SetValue(owner, value, IndexArguments(property, parameters));
				this.OnChanged(propertyPath, EventArgs.Empty);
			}
		}

		object IBindingSource.this[string propertyPath]
		{
			get { return this[propertyPath, null]; }
			set { this[propertyPath, null] = value; }
		}

		#endregion

		#region Methods

		/// <summary>Prepares the object once it is set up; does nothing here.</summary>
		public virtual void Initialize()
		{
		}

		/// <summary>Raises the change event for a property path.</summary>
		protected virtual void OnChanged(string propertyPath, EventArgs arguments)
		{
			ChangedEventHandler handler = this._IBindingSourceEvent_Changed;
			if(handler != null) handler(this, propertyPath, arguments);
		}

		/// <summary>Adds a handler to a named event.</summary>
		protected void InnerAdd(string eventName, Delegate handler)
		{
			if(this._namedEvents == null) this._namedEvents = new Hashtable();
			this._namedEvents[eventName] = Delegate.Combine((Delegate) this._namedEvents[eventName], handler);
		}

		/// <summary>Removes a handler from a named event.</summary>
		protected void InnerRemove(string eventName, Delegate handler)
		{
			if(this._namedEvents == null) return;
			this._namedEvents[eventName] = Delegate.Remove((Delegate) this._namedEvents[eventName], handler);
		}

		/// <summary>Writes a trace line for this object.</summary>
		protected void WriteVerbose(Type type, string method, string text)
		{
			Trace.WriteLine((type != null ? type.FullName : "") + "." + method + ": " + text, "Verbose");
		}

		/// <summary>Writes an exception to the trace.</summary>
		protected void WriteException(Type type, string method, Exception exception)
		{
			Trace.WriteLine((type != null ? type.FullName : "") + "." + method + ": " + exception, "Exception");
		}

		#endregion

		#region Dispose

		/// <summary>Releases the object's resources once.</summary>
		public void Dispose()
		{
			if(this._resourcesReleased) return;
			this._resourcesReleased = true;
			this.UnhookDescriptorChanges();
			this.DisposeResources();
			this.disposed = true;
			GC.SuppressFinalize(this);
		}

		/// <summary>Releases the handlers held; derived classes release their own resources.</summary>
		protected virtual void DisposeResources()
		{
			this._IBindingSourceEvent_Changed = null;
			this._namedEvents = null;
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Follows the changes made through the component model (as a property grid makes them), so they raise the
		/// change event too.
		/// </summary>
		private void HookDescriptorChanges()
		{
			if(this._valueChangedHooks != null || this._resourcesReleased) return;
			this._valueChangedHooks = new Hashtable();
			foreach(PropertyDescriptor descriptor in TypeDescriptor.GetProperties(this.GetType()))
			{
				if(descriptor.IsReadOnly) continue;
				string name = descriptor.Name;
				EventHandler hook = delegate(object sender, EventArgs e) { this.OnChanged(name, e); };
				descriptor.AddValueChanged(this, hook);
				this._valueChangedHooks[descriptor] = hook;
			}
		}

		private void UnhookDescriptorChanges()
		{
			if(this._valueChangedHooks == null) return;
			foreach(DictionaryEntry entry in this._valueChangedHooks)
				((PropertyDescriptor) entry.Key).RemoveValueChanged(this, (EventHandler) entry.Value);
			this._valueChangedHooks = null;
		}

		/// <summary>Finds the property at the end of a dotted path and the object that holds it.</summary>
		internal static PropertyInfo ResolvePath(object root, string propertyPath, out object owner)
		{
			if(propertyPath == null || propertyPath.Length == 0) throw new ArgumentException("Empty property path", "propertyPath");
			string[] names = propertyPath.Split('.');
			owner = root;
			for(int i = 0; ; i++)
			{
				if(owner == null) throw new NullReferenceException("Property path " + propertyPath + " reaches null before " + names[i]);
				PropertyInfo property = FindProperty(owner.GetType(), names[i], i == names.Length - 1);
				if(property == null) throw new MissingMemberException(owner.GetType().FullName, names[i]);
				if(i == names.Length - 1) return property;
				owner = property.GetValue(owner, null);
			}
		}

		private static PropertyInfo FindProperty(Type type, string name, bool last)
		{
			for(Type t = type; t != null; t = t.BaseType)
			{
				foreach(PropertyInfo property in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
				{
					if(property.Name == name && (last || property.GetIndexParameters().Length == 0)) return property;
				}
			}
			return null;
		}

		private static object[] IndexArguments(PropertyInfo property, object[] parameters)
		{
			if(property.GetIndexParameters().Length == 0) return null;
			return parameters;
		}

		#endregion
	}

	/// <summary>A bindable list; changes to the list raise the change event with the path "List".</summary>
	[Serializable]
	public class BindingList : BindingSource, IBindingList
	{
		private ArrayList _list = new ArrayList();

		/// <summary>Gets the list held.</summary>
		protected IList List { get { return this._list; } }

		[Browsable(false)]
		public virtual int Count { get { return this._list.Count; } }
		[Browsable(false)]
		public virtual bool IsFixedSize { get { return false; } }
		[Browsable(false)]
		public virtual bool IsReadOnly { get { return false; } }
		[Browsable(false)]
		public virtual bool IsSynchronized { get { return this._list.IsSynchronized; } }
		[Browsable(false)]
		public virtual object SyncRoot { get { return this._list.SyncRoot; } }

		public virtual object this[int index]
		{
			get { return this._list[index]; }
			set
			{
				this._list[index] = value;
				this.OnChanged("List", new ListChangedEventArgs(ListChangedType.ItemChanged, index));
			}
		}

		public virtual int Add(object value)
		{
			int index = this._list.Add(value);
			this.OnChanged("List", new ListChangedEventArgs(ListChangedType.ItemAdded, index));
			return index;
		}

		public virtual void Insert(int index, object value)
		{
			this._list.Insert(index, value);
			this.OnChanged("List", new ListChangedEventArgs(ListChangedType.ItemAdded, index));
		}

		public virtual void Remove(object value)
		{
			int index = this._list.IndexOf(value);
			if(index < 0) return;
			this.RemoveAt(index);
		}

		public virtual void RemoveAt(int index)
		{
			this._list.RemoveAt(index);
			this.OnChanged("List", new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
		}

		public virtual void Clear()
		{
			this._list.Clear();
			this.OnChanged("List", new ListChangedEventArgs(ListChangedType.Reset, -1));
		}

		public bool Contains(object value) { return this._list.Contains(value); }
		public int IndexOf(object value) { return this._list.IndexOf(value); }
		public void CopyTo(Array array, int index) { this._list.CopyTo(array, index); }
		public IEnumerator GetEnumerator() { return this._list.GetEnumerator(); }
	}

	/// <summary>
	/// Wraps a change handler in a forwarding object; the same handler always gets the same shim, so a shim
	/// made again can unhook the first.
	/// </summary>
	public class ChangedEventHandlerShim : MarshalByRefObject
	{
		private static readonly Hashtable shims = new Hashtable();
		private readonly ChangedEventHandler _handler;

		private ChangedEventHandlerShim(ChangedEventHandler handler) { this._handler = handler; }

		/// <summary>Gets the shim delegate for a handler.</summary>
		public static ChangedEventHandler Create(ChangedEventHandler handler)
		{
			if(handler == null) return null;
			lock(shims)
			{
				ChangedEventHandler shim = (ChangedEventHandler) shims[handler];
				if(shim == null)
				{
					shim = new ChangedEventHandler(new ChangedEventHandlerShim(handler).Invoke);
					shims[handler] = shim;
				}
				return shim;
			}
		}

		/// <summary>Forwards the event to the wrapped handler.</summary>
		public void Invoke(IBindingSource sender, string propertyPath, EventArgs arguments)
		{
			this._handler(sender, propertyPath, arguments);
		}
	}
}
