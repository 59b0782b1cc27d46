namespace Obratec.LaserEdge.CustomPropertyGrid.DynamicGridItem
{
	#region Using directives

	using System;
	using System.Reflection;

	using Obratec.Logging;
	using Obratec.Translation;
	using Obratec.LaserEdge.CustomPropertyGrid.PropertyOrder;

	#endregion

	/// <summary>
	/// Converter showing grid items whose visibility and naming change at run time.
	/// </summary>
	public partial class DynamicGridItemConverter : PropertyOrderConverter
	{
		#region Fields - Private

		[NonSerialized]
		private static Log vtkLog;
		private Translator translator;

		#endregion

		#region Construction / Initialization

		static DynamicGridItemConverter()
		{
			// The static constructor runs once before first use, so every instance shares one log
			// named after the declaring type.
			vtkLog = new Log(MethodBase.GetCurrentMethod().DeclaringType.ToString());
		}

		#endregion
	}
}
