namespace Obratec.LaserEdge.CustomPropertyGrid.PropertyOrder
{
	#region Using directives

	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Reflection;

	using Obratec.Logging;
	using Obratec.Translation;

	#endregion

	/// <summary>
	/// Names the properties to hide.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Interface)]
	public partial class PropertyHideAttribute : Attribute
	{
		/// <summary>
		/// Plain strings, not checked at compile time against the type's real properties;
		/// HiddenProperties returns this same array.
		/// </summary>
		private string[] hiddenProperties;

		/// <summary>
		/// Gets the hidden properties.
		/// </summary>
		public string[] HiddenProperties { get { return this.hiddenProperties; } }
	}

	/// <summary>
	/// Gives the order in which properties are shown.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Interface)]
	public partial class PropertyOrderAttribute : Attribute
	{
		/// <summary>
		/// The order is stored as names; PropertyOrder returns this same array rather than a copy.
		/// </summary>
		private string[] propertyOrder;

		/// <summary>
		/// Gets the property order.
		/// </summary>
		public string[] PropertyOrder { get { return this.propertyOrder; } }
	}

	/// <summary>
	/// Compares properties by a given order.
	/// </summary>
	public partial class PropertyOrderComparer : IComparer
	{
		/// <summary>
		/// The PropertyOrder setter only swaps this reference; it does not touch lookup.
		/// </summary>
		private string[] propertyOrder;
		/// <summary>
		/// Untyped Hashtable; keys and values come back as object.
		/// </summary>
		private Hashtable lookup;

		/// <summary>
		/// Gets or sets the property order.
		/// </summary>
		public string[] PropertyOrder { get { return this.propertyOrder; } set { this.propertyOrder = value; } }
	}

	/// <summary>
	/// Converter showing properties in a given order.
	/// </summary>
	public partial class PropertyOrderConverter : ExpandableObjectConverter
	{
		[NonSerialized]
		private static Log vtkLog;
		private PropertyOrderComparer comparer;

		static PropertyOrderConverter()
		{
			// The static constructor runs once before first use, so all converter instances share
			// this log.
			vtkLog = new Log(MethodBase.GetCurrentMethod().DeclaringType.ToString());
		}
	}

	/// <summary>
	/// Converter showing ordered properties with translated names.
	/// </summary>
	public partial class PropertyOrderLanguageConverter : PropertyOrderConverter
	{
		/// <summary>
		/// Set per instance, while the inherited log is shared by all instances.
		/// </summary>
		private Translator translator;
	}
}
