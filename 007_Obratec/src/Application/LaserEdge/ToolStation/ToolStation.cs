namespace Obratec.Application.LaserEdge.ToolStation
{
	using System.ComponentModel;

	using Obratec.Application;
	using Obratec.Messaging;
	using Obratec.CoreLaser;
	using Obratec.Application.LaserEdge.Tool;

	using Obratec.Application.LaserEdge.ToolPerspective;
	using Obratec.DataBinding;
	using Obratec.Core;

	/// <summary>
	/// Provides information pertinent to the tool station.
	/// </summary>
	public partial class ToolStation : BindingList
	{
		#region Member Variables
		
		/// <summary>
		/// Name and Description are protected so subclasses can assign them directly without going
		/// through the virtual setters.
		/// </summary>
		protected string _name;
		/// <summary>
		/// The ID property has no setter, so this value can only be changed from inside the class.
		/// </summary>
		private string _id;
		protected string _description;
		private Tool _tool;
		/// <summary>
		/// ToolStationSynchronizer.DisplayContext reads through this distributor, so it must be set
		/// before that property is used or a NullReferenceException follows.
		/// </summary>
		private Obratec.CoreLaser.Projection.IDisplayDistributor _displayDistro;

		#endregion

		#region Properties - Public

		/// <summary>
		/// Gets or sets the Name of the tool station.
		/// </summary>
		public virtual string Name { get { return this._name; } set { this._name = value; }}
		/// <summary>
		/// Gets the ID of the tool station.
		/// </summary>
		[Browsable(false)]
		public virtual string ID{ get { return this._id; } }
		/// <summary>
		/// Gets or sets the tool's description.
		/// </summary>
		public virtual string Description { get { return this._description; } set { this._description = value; } }
		/// <summary>
		/// Gets or sets the tool object containing the tool's asssociated information.
		/// </summary>
		[Browsable(false)]
		public virtual Tool Tool { get { return this._tool; } set { this._tool = value; } }
		/// <summary>
		/// Gets or sets the displaydistributor object containing the tool's statistic such as size and orientation.
		/// </summary>
		[Browsable(false)]
		public virtual Obratec.CoreLaser.Projection.IDisplayDistributor DisplayDistributor { get { return this._displayDistro; } set { this._displayDistro = value; } }
		/// <summary>
		/// Gets or sets a tool perspective object using its index number.
		/// </summary>
		public ToolPerspective this[int index] { get { return base[index] as ToolPerspective; } set { base[index] = value; } }

		#endregion	
		#region Properties - Overriden

		/// <summary>
		/// Gets the count of tool perspectives belonging to the tool station.
		/// </summary>
		[Browsable(false)]
		public override int Count { get { return base.Count; } }
		/// <summary>
		/// Gets whether the tool perspective list has a fixed size.
		/// </summary>
		[Browsable(false)]
		public override bool IsFixedSize { get { return base.IsFixedSize; } }
		/// <summary>
		/// Gets whether the tool perspective list is read only.
		/// </summary>
		[Browsable(false)]
		public override bool IsReadOnly { get { return base.IsReadOnly; } }
		/// <summary>
		/// Gets whether access to the tool perspective list is synchronized.
		/// </summary>
		[Browsable(false)]
		public override bool IsSynchronized { get { return base.IsSynchronized; } }
		/// <summary>
		/// Gets the object used to synchronize access to the tool perspective list.
		/// </summary>
		[Browsable(false)]
		public override object SyncRoot { get { return base.SyncRoot; } }
		/// <summary>
		/// Gets or sets the object at a property path.
		/// </summary>
		/// <param name="propertyPath">A string containing the properties in a parent-child ordered format.</param>
		/// <param name="parameters">An object containing a collection of parameter arguements.</param>
		/// <returns>object specified at the propertypath</returns>
		[Browsable(false)]
		public override object this[string propertyPath, object[] parameters]
		{
			get
			{
				// Path resolution, and what happens on an unknown path, are left entirely to the
				// base class.
				return base[propertyPath, parameters];
			}
			set
			{
				// Assignment also goes straight to the base; no extra change notification is
				// raised here.
				base[propertyPath, parameters] = value;
			}
		}

		#endregion
	}
}
