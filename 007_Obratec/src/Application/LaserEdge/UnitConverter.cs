using System;

namespace Obratec.Application.LaserEdge
{
	#region Public Unit Converter Class

	/// <summary>
	/// Implements a generic unit conversion class for metrid, imperial and hybrid  units of lenght.
	/// </summary>
	[Serializable]
	public sealed class UnitConverter
	{
		#region Fields - Private
		/// <summary>
		/// The public factors give the size of one foot in each unit, so feet convert by
		/// multiplying and back by dividing, e.g. 2 ft × 304.8 = 609.6 mm, and 609.6 mm ÷ 30.48 =
		/// 20 cm.
		/// </summary>
		private const double scaleTolerance = 0.0005;

		/// <summary>
		/// Exposed only through the read-only Units property.
		/// </summary>
		private Units _units;

		#endregion
		#region Fields - Public
		/// <summary>
		/// Unit conversion scaling factors for converting feet to smaller units or vise versa.
		/// </summary>
		public const double InchesPerFoot = 12;
		/// <summary>
		/// Unit conversion scaling factors for converting feet to smaller units or vise versa.
		/// </summary>
		public const double YardsPerFoot = 0.333333333;
		/// <summary>
		/// Unit conversion scaling factors for converting feet to smaller units or vise versa.
		/// </summary>
		public const double MillimetersPerFoot = 304.8;
		/// <summary>
		/// Unit conversion scaling factors for converting feet to smaller units or vise versa.
		/// </summary>
		public const double CentimetersPerFoot = 30.48;
		/// <summary>
		/// Unit conversion scaling factors for converting feet to smaller units or vise versa.
		/// </summary>
		public const double MetersPerFoot = 0.3048;
		#endregion
		#region Properties - Public
		/// <summary>
		/// Gets current unit type.
		/// </summary>
		public Units Units { get { return this._units; } }
		#endregion
  }
	#endregion
}
