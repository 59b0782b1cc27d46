namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives

	using System.Collections;
	using System;

	using Obratec.DataBinding;
	using Obratec.Repository;

	#endregion

	/// <summary>
	/// Provides a base class for data binding synchronizers.
	/// </summary>
	public abstract partial class SynchronizerBase : BindingSource, IDisposable
	{
		# region Fields - Private

		private IBindingSource _model;
		private IBindingSource _view;

		private ArrayList _bindingSyncs;

		/// <summary>
		/// Two entries: index 0 is the handler on the model's Changed event, index 1 the handler on
		/// the view's.
		/// </summary>
		private ChangedEventHandler[] _eventHandlerShims;

		#endregion

		#region Construction / Initialization
		/// <summary>
		/// Destructor
		/// </summary>
		~SynchronizerBase()
		{
			this.disposed = true;
			// Exceptions are caught here because an exception escaping a finalizer ends the
			// process.
			try
			{
				this.Dispose();
			}
			catch(Exception e) 
			{
				this.WriteVerbose(this.ClassType, Obratec.ErrorManager.ErrorManager.GetMethodName(), "Exception:" + e.ToString());
			}
		}
		#endregion

		#region Dispose

		/// <summary>
		/// Unhooks the model and view change handlers and releases them.
		/// </summary>
		protected override void DisposeResources()
		{
			// This drops every subscriber to this object's own Changed event. Order matters below:
			// each handler is detached while Model or View still holds its reference, and clearing
			// the fields first would leave the handlers attached.
			this._IBindingSourceEvent_Changed = null;
			// Shim 0 must be the handler that was hooked on the model and shim 1 the one hooked on
			// the view.
			if(this.Model != null) this.Model.IBindingSourceEvent_Changed -= this._eventHandlerShims[0];
			this._model = null;
			if(this.View != null) this.View.IBindingSourceEvent_Changed -= this._eventHandlerShims[1];
			this._view = null;
			// A repeat call does not index this cleared array, because Model and View are null by
			// then.
			this._eventHandlerShims = null;
		}
		#endregion

		#region Methods - Protected

		/// <summary>
		/// Gets the model object for the synchronization.
		/// </summary>
		protected IBindingSource Model { get { return this._model; } }
		/// <summary>
		/// Gets the view object for the synchronization.
		/// </summary>
		protected IBindingSource View { get { return this._view; } }
		/// <summary>
		/// Gets the child syncs associated with this sync.
		/// </summary>
		protected IList BindingSyncs { get { return this._bindingSyncs; } }

		#endregion
 }
}
