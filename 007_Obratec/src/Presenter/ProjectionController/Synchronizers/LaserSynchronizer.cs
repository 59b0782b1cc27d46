namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives

	using System;
	using System.Collections;

	using Obratec.Application;
	using Obratec.Config;
	using Obratec.Core;
	using Obratec.Coordinates;
	using Obratec.CoreLaser.Lasers;
	using Obratec.DataBinding;
	using Obratec.Logging;
	using Obratec.CoreLaser.Projection.Projection2D.Controls;

	using Obratec.Application.LaserEdge;
	using Obratec.Application.LaserEdge.LaserMount;

	#endregion

	/// <summary>
	/// Synchronizes the logical Laser object from the LaserEdge application with the physical IQMark laser object 
	/// from the CoreLaser dll.  This is to ensure the two appear perfectly synchronized to the user and that all
	/// changes of one call a change in the other as appropriate.
	/// </summary>
	public partial class LaserSynchronizer : SynchronizerBase
	{
		#region Fields - Private

		[NonSerialized]
		private Log vtkLog;
		/// <summary>
		/// ModelLaser and ControlLaser are direct casts of Model and View, so a wrong type throws
		/// InvalidCastException, and after DisposeResources both return null.
		/// </summary>
		private IDisplayList2D _displayList;
		private IMenu2D _controlMenu;
		private ICursor2D _controlCursor;
		/// <summary>
		/// GalvoSyncs hands out this same list typed as ICollection, which has no Add or Remove, so
		/// subclasses can count and enumerate it but not change it through that property.
		/// </summary>
		private ArrayList _galvoSyncs;
		private MenuSynchronizer _menuSync;
		private CursorSynchronizer _cursorSync;

		#endregion
		#region Properties - Public

		/// <summary>
		/// Returns the internal LaserEdge Laser object.
		/// </summary>
		public Laser ModelLaser { get { return (Laser) this.Model; } }
		/// <summary>
		/// Returns the internal CoreLaser Laser object.
		/// </summary>
		public ILaser2D ControlLaser { get { return (ILaser2D) this.View; } }

		#endregion
		#region Properties - Protected

		/// <summary>
		/// Gets the galvo sync object owned.
		/// </summary>
		protected ICollection GalvoSyncs { get { return this._galvoSyncs; } }

		#endregion
	}
}
