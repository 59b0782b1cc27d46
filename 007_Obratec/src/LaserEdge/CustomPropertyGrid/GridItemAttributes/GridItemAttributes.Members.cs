namespace Obratec.LaserEdge.CustomPropertyGrid.GridItemAttributes
{
	public partial class DisplayNamePropertyAttribute
	{
		/// <summary>
		/// Names the property that gives an item's display name.
		/// </summary>
		public DisplayNamePropertyAttribute(string property)
		{
			this.property = property;
		}
	}

	public partial class ReadOnlyFunctionTestAttribute
	{
		/// <summary>
		/// Names a function (returning bool) deciding whether a property is read only, and its parameters.
		/// </summary>
		public ReadOnlyFunctionTestAttribute(string functionToCall, params object[] functionParameters)
		{
			this.functionToCall = functionToCall;
			this.functionParameters = functionParameters;
		}
	}

	public partial class ReadOnlyTestAttribute
	{
		/// <summary>
		/// Names a bool property; while it is true the item is read only.
		/// </summary>
		public ReadOnlyTestAttribute(string propertyToTest)
		{
			this.propertyToTest = propertyToTest;
		}
	}

	public partial class ShowIfAttribute
	{
		/// <summary>
		/// Names a bool property; the property is shown only while it is true.
		/// </summary>
		public ShowIfAttribute(string propertyToTest)
		{
			this.propertyToTest = propertyToTest;
		}
	}

	public partial class VisibleTestAttribute
	{
		/// <summary>
		/// Names a bool property; the item is shown only while it is true.
		/// </summary>
		public VisibleTestAttribute(string propertyToTest)
		{
			this.propertyToTest = propertyToTest;
		}
	}
}
