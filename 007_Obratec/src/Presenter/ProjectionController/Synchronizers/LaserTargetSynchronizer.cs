namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives
	using System;
	using System.Collections;
	using System.Windows.Forms;

	using Obratec.Coordinates;
	using Obratec.CoreLaser.Targets;
	using Obratec.DataBinding;

	using Obratec.Application.LaserEdge.ToolPerspective;
	using LaserTarget = Obratec.Application.LaserEdge.ToolPerspective.LaserTarget;
	#endregion

	/// <summary>
	/// Provides a simple dynamic synchronization object wherein
	/// all changes made to the lead list are reflected in the synced list and 
	/// changes to the synced list are reflected in the lead list IF a destination
	/// and a conversion routine are provided.  
	/// </summary>
	public partial class LaserTargetSynchronizer : SynchronizerBase
	{
		#region Member Variables

		/// <summary>
		/// Untyped list; entries come back as object. ModelLaserTarget and ViewLaserTarget are
		/// direct casts of Model and View, so a wrong type throws InvalidCastException, and both
		/// return null after disposal.
		/// </summary>
		private ArrayList _locationOptionSyncs;
		private EventHandler _locatingEventShim;
		private Obratec.Coordinates.IDisplayList2D _displayList;

		#endregion

		#region Properties - Public

		/// <summary>
		/// Gets the laser target object from the model.
		/// </summary>
		public LaserTarget ModelLaserTarget { get { return (LaserTarget) this.Model; } }
		/// <summary>
		/// Gets the laser target object from the view.
		/// </summary>
		public ILaserTarget ViewLaserTarget { get { return (ILaserTarget) this.View; } }

		#endregion
	}
}
