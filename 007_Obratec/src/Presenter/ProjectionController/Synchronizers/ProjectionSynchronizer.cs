namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives

	using System.ComponentModel;

	using Obratec.DataBinding;
	using Obratec.Application.LaserEdge.ProjectedData;

	#endregion

	/// <summary>
	/// Provides a simple mechanism for synchronizing a display list with its 
	/// representative objects in model space with an object in view space.
	/// </summary>
	public partial class ProjectionSynchronizer : SynchronizerBase
	{
		#region Properties - Public
	
		/// <summary>
		/// Gets the object List being synchronized.
		/// </summary>
		public IProjectedData ModelList { get { return (IProjectedData) this.Model; } }
		/// <summary>
		/// Gets the synchronized Display List.
		/// </summary>
		public Obratec.DataBinding.IBindingList ViewList { get { return (Obratec.DataBinding.IBindingList) this.View; } }

		#endregion
	}
}
