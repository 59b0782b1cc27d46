/*
 * Checks the type converters and editors the property grid uses. For the model types it checks
 * which properties are shown, their order and read-only state, and their display strings. It also
 * checks parsing and formatting by the decimal, minimum-target, Coord3D and Vector3 converters and
 * editor. PropertyContext and DropDownService are minimal hosts that let these run outside a real
 * grid. When the editor drops down its TextBox, DropDownService writes Typed into it, which stands
 * for what the user typed.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Microsoft.DirectX;
using Obratec.Application.LaserEdge.ToolPerspective;
using Obratec.Coordinates;
using Obratec.LaserEdge.CustomPropertyGrid.DecimalFormatter;
using Obratec.SimpleGraphics3D.Helper;
using Xunit;
using ManualClipper = Obratec.Application.LaserEdge.ToolPerspective.ManualClipper;
using ToolTarget = Obratec.Application.LaserEdge.Tool.ToolTarget;
using Coord3DTypeConverter = Obratec.Application.LaserEdge.ToolPerspective.Coord3DTypeConverter;

public class PropertyGridTests
{
	/// <summary>
	/// Filters to browsable properties, as the grid itself does.
	/// </summary>
	static readonly Attribute[] Browsable = { BrowsableAttribute.Yes };

	static string[] Names(PropertyDescriptorCollection properties)
	{
		return properties.Cast<PropertyDescriptor>().Select(p => p.DisplayName).ToArray();
	}

	[Fact]
	public void GridItemsAreOrderedHiddenNamedAndLockedAsTheModelSays()
	{
		ToolTarget target = new ToolTarget("T1", 1, 2, 3);
		TypeConverter converter = TypeDescriptor.GetConverter(target);
		// Only Name and TargetLocation are shown, in that order, and the target displays as its
		// name.
		Assert.Equal(new[] { "Name", "TargetLocation" }, Names(converter.GetProperties(null, target, Browsable)));
		Assert.Equal("T1", converter.ConvertToString(target));
		Assert.False(converter.GetProperties(null, target, Browsable)["Name"].IsReadOnly);
		// Setting ReadOnlyObject turns the Name descriptor read-only.
		target.ReadOnlyObject = true;
		Assert.True(converter.GetProperties(null, target, Browsable)["Name"].IsReadOnly);

		ManualClipper clipper = new ManualClipper();
		string[] clipperItems = Names(TypeDescriptor.GetConverter(clipper).GetProperties(null, clipper, Browsable));
		Assert.Equal(new[] { "ClipperName", "Boundary" }, clipperItems.Take(2).ToArray());
		// ClipperName and Boundary come first, and the inherited Name is hidden.
		Assert.DoesNotContain("Name", clipperItems);

		LaserTargetSet targets = new LaserTargetSet();
		targets.Add(new LaserTarget(new ToolTarget("A", 0, 0, 0)));
		targets.Add(new LaserTarget(new ToolTarget("B", 1, 0, 0)));
		TypeConverter listConverter = TypeDescriptor.GetConverter(targets);
		// The list converter shows one property per item, named after it, and displays the count,
		// here "2 items".
		Assert.Equal(new[] { "A", "B" }, Names(listConverter.GetProperties(null, targets, Browsable)));
		Assert.Equal("2 items", listConverter.ConvertToString(null, CultureInfo.InvariantCulture, targets));
	}

	class Settings
	{
		/// <summary>
		/// Three decimals: 0.12501 is shown as "0.125".
		/// </summary>
		[DecimalFormatter(3), TypeConverter(typeof(DecimalFormatterConverter))]
		public double Tolerance { get; set; }
	}

	class PropertyContext : ITypeDescriptorContext
	{
		public PropertyDescriptor PropertyDescriptor { get; set; }
		public IContainer Container { get { return null; } }
		public object Instance { get { return null; } }
		public void OnComponentChanged() { }
		public bool OnComponentChanging() { return true; }
		public object GetService(Type serviceType) { return null; }
	}

	class DropDownService : IWindowsFormsEditorService, IServiceProvider
	{
		public string Typed;
		public object GetService(Type serviceType) { return serviceType == typeof(IWindowsFormsEditorService) ? this : null; }
		public void DropDownControl(Control control) { ((TextBox) control).Text = this.Typed; }
		public void CloseDropDown() { }
		public DialogResult ShowDialog(Form dialog) { return DialogResult.None; }
	}

	[Fact]
	public void ConvertersAndEditorsGiveTheValuesTyped()
	{
		CultureInfo invariant = CultureInfo.InvariantCulture;
		// The context carries the property descriptor, so the converter can reach the property's
		// DecimalFormatter attribute.
		PropertyContext context = new PropertyContext { PropertyDescriptor = TypeDescriptor.GetProperties(typeof(Settings))["Tolerance"] };
		TypeConverter decimals = context.PropertyDescriptor.Converter;
		Assert.Equal("0.125", decimals.ConvertToString(context, invariant, 0.12501));
		Assert.Equal(2.5, decimals.ConvertFrom(context, invariant, "2.5"));

		MinimumTargetConverter minimum = new MinimumTargetConverter();
		// Below the minimum, "2" comes back as 4, while "6" is kept.
		Assert.Equal(4, minimum.ConvertFrom(null, invariant, "2"));
		Assert.Equal(6, minimum.ConvertFrom(null, invariant, "6"));

		Coord3DTypeConverter coords = new Coord3DTypeConverter();
		Assert.Equal(new Coord3D(1, 2.5, -3), coords.ConvertFrom(null, invariant, "1, 2.5, -3"));
		Assert.Equal("1, 2.5, -3", coords.ConvertTo(null, invariant, new Coord3D(1, 2.5, -3), typeof(string)));

		Vector3Editor editor = new Vector3Editor();
		// Built with the current culture's decimal and list separators, so parsing works in any
		// locale; under a culture with "." and "," it reads "1.5, 2, 3".
		DropDownService service = new DropDownService { Typed = string.Format(CultureInfo.CurrentCulture, "{0}{1} 2{1} 3", 1.5, CultureInfo.CurrentCulture.TextInfo.ListSeparator) };
		Vector3 edited = (Vector3) editor.EditValue(null, service, new Vector3(0, 0, 0));
		Assert.Equal(new Vector3(1.5f, 2, 3), edited);
		service.Typed = "not a vector";
		// Text that cannot be parsed leaves the value passed in unchanged.
		Assert.Equal(new Vector3(7, 8, 9), editor.EditValue(null, service, new Vector3(7, 8, 9)));
	}
}
