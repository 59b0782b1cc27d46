namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives

	using System;
	using System.Collections;
	using System.Reflection;

	using Obratec.DataBinding;

	#endregion

	public abstract partial class SynchronizerBase
	{
		#region Fields - Private

		[NonSerialized]
		private bool _syncing;

		#endregion

		#region Construction / Initialization

		/// <summary>
		/// Creates a synchronizer whose model is set later through ModelObject.
		/// </summary>
		protected SynchronizerBase() : this(null, null)
		{
		}

		/// <summary>
		/// Creates a synchronizer between a model object and a view object, following the changes of both.
		/// </summary>
		protected SynchronizerBase(IBindingSource model, IBindingSource view)
		{
			this._bindingSyncs = new ArrayList();
			this._eventHandlerShims = new ChangedEventHandler[]
			{
				ChangedEventHandlerShim.Create(new ChangedEventHandler(this.ModelChanged)),
				ChangedEventHandlerShim.Create(new ChangedEventHandler(this.ViewChanged))
			};
			this.ModelObject = model;
			this._view = view;
			if(this._view != null) this._view.IBindingSourceEvent_Changed += this._eventHandlerShims[1];
		}

		#endregion

		#region Properties - Public

		/// <summary>
		/// Gets or sets the model object being synchronized.
		/// </summary>
		public object ModelObject
		{
			get { return this._model; }
			set
			{
				if(this._model != null) this._model.IBindingSourceEvent_Changed -= this._eventHandlerShims[0];
				this._model = (IBindingSource) value;
				if(this._model != null) this._model.IBindingSourceEvent_Changed += this._eventHandlerShims[0];
			}
		}

		#endregion

		#region Methods - Protected

		/// <summary>
		/// Adds a child synchronizer (or handler set) and returns it.
		/// </summary>
		protected object AddChild(object child)
		{
			if(!this._bindingSyncs.Contains(child)) this._bindingSyncs.Add(child);
			return child;
		}

		/// <summary>
		/// Removes a child synchronizer (or handler set).
		/// </summary>
		protected void RemoveChild(object child)
		{
			this._bindingSyncs.Remove(child);
		}

		/// <summary>
		/// Gets the position of a child.
		/// </summary>
		protected int IndexOfChild(object child)
		{
			return this._bindingSyncs.IndexOf(child);
		}

		/// <summary>
		/// Adds an object to the view list, when the view is a list.
		/// </summary>
		protected void AddView(object view)
		{
			IList list = this._view as IList;
			if(list != null && !list.Contains(view)) list.Add(view);
		}

		/// <summary>
		/// Removes an object from the view list, when the view is a list, and returns the child synchronizing it.
		/// </summary>
		protected object RemoveView(object view)
		{
			IList list = this._view as IList;
			if(list != null) list.Remove(view);
			foreach(object child in this._bindingSyncs)
			{
				if(ReferenceEquals(ViewOf(child), view)) return child;
			}
			return null;
		}

		/// <summary>
		/// Called when the model changes at a property path.
		/// </summary>
		protected virtual void OnModelChanged(string propertyPath, EventArgs arguments)
		{
		}

		/// <summary>
		/// Called when the view changes at a property path.
		/// </summary>
		protected virtual void OnViewChanged(string propertyPath, EventArgs arguments)
		{
		}

		/// <summary>
		/// Copies a value between objects by property path; does nothing where either side lacks the property.
		/// Changes made while copying are not echoed back.
		/// </summary>
		protected void CopyValue(object from, string fromPath, object to, string toPath)
		{
			if(from == null || to == null) return;
			PropertyInfo source = from.GetType().GetProperty(fromPath);
			PropertyInfo target = to.GetType().GetProperty(toPath);
			if(source == null || target == null || !source.CanRead || !target.CanWrite) return;
			object value = source.GetValue(from, null);
			if(value != null && !target.PropertyType.IsInstanceOfType(value)) return;

			bool syncing = this._syncing;
			this._syncing = true;
			try
			{
				IBindingSource bindable = to as IBindingSource;
				if(bindable != null) bindable[toPath] = value;
				else target.SetValue(to, value, null);
			}
			finally
			{
				this._syncing = syncing;
			}
		}

		/// <summary>
		/// Disposes the children that can be disposed and forgets them.
		/// </summary>
		protected void DisposeChildren()
		{
			if(this._bindingSyncs == null) return;
			foreach(object child in this._bindingSyncs)
			{
				IDisposable disposable = child as IDisposable;
				if(disposable != null) disposable.Dispose();
			}
			this._bindingSyncs.Clear();
		}

		#endregion

		#region Methods - Private

		private void ModelChanged(IBindingSource sender, string propertyPath, EventArgs arguments)
		{
			if(this._syncing) return;
			this.OnModelChanged(propertyPath, arguments);
		}

		private void ViewChanged(IBindingSource sender, string propertyPath, EventArgs arguments)
		{
			if(this._syncing) return;
			this.OnViewChanged(propertyPath, arguments);
		}

		private static object ViewOf(object child)
		{
			SynchronizerBase sync = child as SynchronizerBase;
			if(sync != null) return sync.View;
			PropertyInfo view = child == null ? null : child.GetType().GetProperty("View");
			return view == null ? null : view.GetValue(child, null);
		}

		#endregion
	}
}
