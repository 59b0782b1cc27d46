namespace Obratec.LaserEdge.CustomPropertyGrid.GridItemAttributes
{
	#region Using directives

	using System;

	#endregion

	/// <summary>
	/// Names the property that gives an item's display name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Interface)]
	public partial class DisplayNamePropertyAttribute : Attribute
	{
		/// <summary>
		/// A property name stored as text, so the compiler does not check it against the target
		/// type when that property is renamed.
		/// </summary>
		private string property;

		/// <summary>
		/// Gets the name of the property.
		/// </summary>
		public string Property { get { return this.property; } }
	}

	/// <summary>
	/// Names a function deciding whether a property is read only.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public partial class ReadOnlyFunctionTestAttribute : Attribute
	{
		/// <summary>
		/// Function name as text; nothing at compile time checks that such a function exists.
		/// </summary>
		private string functionToCall;
		/// <summary>
		/// FunctionParameters returns this same array, so callers share it and can alter it.
		/// </summary>
		private object[] functionParameters;

		/// <summary>
		/// Gets the name of the function to call.
		/// </summary>
		public string FunctionName { get { return this.functionToCall; } }
		/// <summary>
		/// Gets the parameters passed to the function.
		/// </summary>
		public object[] FunctionParameters { get { return this.functionParameters; } }
	}

	/// <summary>
	/// Names a property deciding whether an item is read only.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Interface)]
	public partial class ReadOnlyTestAttribute : Attribute
	{
		/// <summary>
		/// Stored as text, so renaming the tested property does not update this name.
		/// </summary>
		private string propertyToTest;

		/// <summary>
		/// Gets the name of the property to test.
		/// </summary>
		public string PropertyToTest { get { return this.propertyToTest; } }
	}

	/// <summary>
	/// Names a property deciding whether a property is shown.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public partial class ShowIfAttribute : Attribute
	{
		/// <summary>
		/// Stored as text, so renaming the tested property does not update this name.
		/// </summary>
		private string propertyToTest;

		/// <summary>
		/// Gets the name of the property to test.
		/// </summary>
		public string PropertyToTest { get { return this.propertyToTest; } }
	}

	/// <summary>
	/// Names a property deciding whether an item is visible.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Interface)]
	public partial class VisibleTestAttribute : Attribute
	{
		/// <summary>
		/// Stored as text, so renaming the tested property does not update this name.
		/// </summary>
		private string propertyToTest;

		/// <summary>
		/// Gets the name of the property to test.
		/// </summary>
		public string PropertyToTest { get { return this.propertyToTest; } }
	}
}
