namespace Obratec.LaserEdge.CustomPropertyGrid.ExpandableList
{
	#region Using directives

	using System;
	using System.Reflection;

	using Obratec.Logging;
	using Obratec.Translation;
	using Obratec.LaserEdge.CustomPropertyGrid.PropertyOrder;

	#endregion

	/// <summary>
	/// Converter showing a list as expandable grid items.
	/// </summary>
	public partial class ExpandableListConverter : PropertyOrderConverter
	{
		#region Fields - Private

		[NonSerialized]
		private static Log vtkLog;
		/// <summary>
		/// Set per converter instance, unlike the log, which is shared.
		/// </summary>
		private Translator translator;

		#endregion

		#region Construction / Initialization

		static ExpandableListConverter()
		{
			// The static constructor runs once before first use, so all instances share one log
			// named after this type.
			vtkLog = new Log(MethodBase.GetCurrentMethod().DeclaringType.ToString());
		}

		#endregion
	}

	/// <summary>
	/// Names the properties of list items to show.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
	public partial class ShowListPropertyAttribute : Attribute
	{
		#region Fields - Private

		/// <summary>
		/// Properties returns this same array, so a caller who changes its elements changes the
		/// attribute's list for everyone.
		/// </summary>
		private string[] properties;

		#endregion
		#region Properties - Public

		/// <summary>
		/// Gets the properties to show.
		/// </summary>
		public string[] Properties { get { return this.properties; } }

		#endregion
	}
}
