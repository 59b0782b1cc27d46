using System.ComponentModel;
using System.Globalization;

namespace Obratec.Application.LaserEdge.ToolPerspective
{
	public partial class MinimumTargetConverter
	{
		/// <summary>
		/// Reads a target count; counts below the minimum of 4 become 4.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			int count = (int) base.ConvertFrom(context, culture, value);
			return count < minTargets ? minTargets : count;
		}
	}
}
