namespace Obratec.LaserEdge.CustomPropertyGrid.DecimalFormatter
{
	#region Using directives

	using System;
	using System.ComponentModel;

	#endregion

	/// <summary>
	/// Marks a property with the number of decimal places to show.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public partial class DecimalFormatterAttribute : Attribute
	{
		#region Fields - Private

		/// <summary>
		/// Fixed once the attribute is built, since DecimalPlaces has no setter.
		/// </summary>
		private short places;

		#endregion
		#region Properties - Public

		/// <summary>
		/// Gets the number of decimal places.
		/// </summary>
		public short DecimalPlaces { get { return this.places; } }

		#endregion
	}

	/// <summary>
	/// Converts decimal values to and from formatted strings.
	/// </summary>
	public partial class DecimalFormatterConverter : StringConverter
	{
	}
}
