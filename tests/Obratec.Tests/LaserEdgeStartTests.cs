/*
 * Tests the LaserEdge main window, built for each test with a HaspHandler and a temporary model
 * path. Dispose closes and disposes the window, then disposes the license handler and deletes the
 * file. The tests call the window's model, synchronizer, target-location and 3D-view jobs
 * directly. Values are edited through TypeIntoGrid, which sets them through the PropertyGrid's
 * items the way a user's edit does. Where a job shows a message box, a WinForms Timer closes it
 * from inside the modal loop.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Obratec.Application.LaserEdge;
using Obratec.Application.LaserEdge.LaserMount;
using Obratec.Application.LaserEdge.ToolPerspective;
using Obratec.Coordinates;
using Obratec.CoreLaser.Lasers;
using Obratec.CoreLaser.Targets;
using Obratec.License;
using Obratec.Presenter.ProjectionController.TargetLocation;
using Obratec.SimpleGraphics3D;
using Xunit;
using LaserTarget = Obratec.Application.LaserEdge.ToolPerspective.LaserTarget;

/// <summary>
/// The jobs of LaserEdge's start. With no key the start offers none of them (first test); the others begin behind
/// the license check, calling the main window's jobs as its menus do.
/// </summary>
public class LaserEdgeStartTests : IDisposable
{
	/// <summary>
	/// Handed to the form and disposed after it in Dispose.
	/// </summary>
	readonly HaspHandler licenses = new HaspHandler(3600000);
	readonly MainForm form;
	/// <summary>
	/// A GUID in "N" format (32 hex digits, no hyphens) gives every test its own model file.
	/// </summary>
	readonly string file = Path.Combine(Path.GetTempPath(), "laseredge-" + Guid.NewGuid().ToString("N") + ".xml");

	public LaserEdgeStartTests()
	{
		// The form receives the file path; the first test shows that the file is not opened
		// without a license.
		this.form = new MainForm(this.licenses, this.file);
	}

	public void Dispose()
	{
		this.form.Close();
		this.form.Dispose();
		this.licenses.Dispose();
		File.Delete(this.file);
	}

	/// <summary>Types a value into the grid item of a property of the object the grid shows, as the user does.</summary>
	static void TypeIntoGrid(PropertyGrid grid, object shown, string property, string text)
	{
		// Selecting the object rebuilds the grid's items. The walk up from SelectedGridItem
		// reaches the root, so Find can search every category.
		grid.SelectedObject = shown;
		GridItem item = grid.SelectedGridItem;
		while(item.Parent != null) item = item.Parent;
		item = Find(item, property);
		// The property's own TypeConverter parses the text with the invariant culture (for example
		// "6" to the int 6). The descriptor then sets the value on the shown object.
		item.PropertyDescriptor.SetValue(shown, item.PropertyDescriptor.Converter.ConvertFromInvariantString(text));
	}

	static GridItem Find(GridItem item, string label)
	{
		// A depth-first search that returns the first item in pre-order whose label matches, or
		// null when none does.
		if(item.Label == label) return item;
		foreach(GridItem child in item.GridItems)
		{
			GridItem found = Find(child, label);
			if(found != null) return found;
		}
		return null;
	}

	[Fact]
	public void WithoutAKeyTheStartShowsNotLicensedAndOffersNoJob()
	{
		Assert.StartsWith("Not licensed", this.form.StatusText);
		Assert.Null(this.form.ToolStation);	// the file given was not opened
		Assert.False(this.form.PropertyGrid.Enabled);
		// Collects the texts of the enabled drop-down items across all top-level menus; OfType
		// leaves out separators and other non-menu items.
		string[] enabled = this.form.MainMenuStrip.Items.Cast<ToolStripMenuItem>().SelectMany(menu => menu.DropDownItems.OfType<ToolStripMenuItem>())
			.Where(item => item.Enabled).Select(item => item.Text).ToArray();
		Assert.Equal(new[] { "E&xit" }, enabled);
	}

	[Fact]
	public void ModelEditedInTheGridIsSavedAndReopenedWithTheEdits()
	{
		// The new model is expected to hold four tool targets, four perspective targets and a
		// manual clipper with two clipping planes.
		this.form.NewModel();
		ToolPerspective perspective = this.form.ToolStation[0];
		TypeIntoGrid(this.form.PropertyGrid, perspective, "MinimumTargetsForAlignment", "6");
		TypeIntoGrid(this.form.PropertyGrid, perspective.LaserMount.ActiveLaser, "SerialNumber", "PP-42");
		this.form.SaveModel(this.file);

		// Reopening builds new objects, so perspective is fetched again after the reload is
		// checked.
		this.form.OpenModel(this.file);
		Assert.NotSame(perspective, this.form.ToolStation[0]);
		perspective = this.form.ToolStation[0];
		Assert.Equal(6, perspective.MinimumTargetsForAlignment);
		Assert.Equal("PP-42", perspective.LaserMount.ActiveLaser.SerialNumber);
		Assert.IsType<AutomaticLaserCursor>(perspective.LaserMount.ActiveLaser.ProjectedCursor);
		Assert.Equal(4, this.form.ToolStation.Tool.Count);
		Assert.Equal(4, perspective.Targets.Count);
		Assert.Equal(2, ((ManualClipper) perspective.ManualClippers[0]).Boundary.ClippingPlanes.Length);
		// After opening, the grid shows the whole station.
		Assert.Same(this.form.ToolStation, this.form.PropertyGrid.SelectedObject);

		// Truncated XML, so the next OpenModel fails.
		File.WriteAllText(this.file, "<element type=");
		string box = null;
		using(Timer user = new Timer())
		{	// the user closes the message box
			// ToArray copies the matching forms first, because closing a form changes
			// Application.OpenForms while it is being enumerated.
			user.Tick += delegate { foreach(Form shown in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray()) { box = shown.Text; shown.Close(); } };
			user.Start();
			// Fails on the bad file and shows a message box titled "Open", which the timer records
			// and closes.
			this.form.OpenModel(this.file);
		}
		Assert.Equal("Open", box);
		// A failed open keeps the model that was loaded before.
		Assert.Same(perspective, this.form.ToolStation[0]);
	}

	[Fact]
	public void SynchronizersPushTheReopenedModelToTheProjectorAndFollowTheGrid()
	{
		this.form.NewModel();
		this.form.SaveModel(this.file);
		this.form.OpenModel(this.file);
		ToolPerspective perspective = this.form.ToolStation[0];

		this.form.StartSynchronizers();
		// The projector is looked up in LaserManager by the perspective's projector FullName.
		LaserProjector projector = (LaserProjector) this.form.LaserManager.ResourceObject(perspective.LaserProjector.FullName);
		Assert.Equal(new[] { "T1", "T2", "T3", "T4" }, projector.Targets.Cast<ILaserTarget>().Select(t => t.Name).ToArray());
		Assert.Single(projector.ManualClippers);
		Assert.Contains("Synchronized with " + perspective.LaserProjector.FullName, this.form.StatusText);

		// A rename on the tool target is expected to reach the tool, the perspective's target and
		// the projector's target.
		TypeIntoGrid(this.form.PropertyGrid, perspective.Targets[1].ToolTarget, "Name", "T2b");
		Assert.Equal("T2b", this.form.ToolStation.Tool[1].Name);
		Assert.Equal("T2b", perspective.Targets[1].Name);
		Assert.Equal("T2b", projector.Targets[1].Name);

		Assert.False(projector.GetCursor().Displaying);
		TypeIntoGrid(this.form.PropertyGrid, perspective.LaserMount.ActiveLaser.ProjectedCursor, "Displaying", "True");
		Assert.True(projector.GetCursor().Displaying);
	}

	[Fact]
	public void ManualLocationCancelledLeavesTheTargetUnlocatedAndAnsweredOkLocatesIt()
	{
		this.form.NewModel();
		this.form.StartSynchronizers();
		LaserTarget target = this.form.ToolStation[0].Targets["T2"];

		// A Cancel answer leaves the target unlocated and ends the status text with "Target T2 not
		// located."
		this.form.LocateTarget(target, delegate(object sender, TargetPromptEventArgs e) { e.Response = DialogResult.Cancel; });
		Assert.NotEqual(TargetState.Located, target.State);
		Assert.EndsWith("Target T2 not located.", this.form.StatusText);

		string prompted = null;
		// With an OK answer the handler also records which target name was prompted.
		this.form.LocateTarget(target, delegate(object sender, TargetPromptEventArgs e) { prompted = e.TargetName; e.Response = DialogResult.OK; });
		Assert.Equal("T2", prompted);
		Assert.Equal(TargetState.Located, target.State);
		Assert.Equal(new Coord2D(32768, 32768), target.GalvoLocation);
		// The status text gives the located galvo X and Y, separated by ", ".
		Assert.EndsWith("Target T2 located at 32768, 32768.", this.form.StatusText);
	}

	[Fact]
	public void ThreeDViewOpensWithTheTargetsTheLaserAndTheClipPlanes()
	{
		this.form.NewModel();
		// The view is disposed by the using block.
		using(Form view = this.form.Open3DView())
		{
			Viewer3D viewer = Assert.IsType<Viewer3D>(Assert.Single(view.Controls.Cast<Control>()));
			Assert.True(view.Visible);
			// Each viewable object wraps either a mesh (targets and laser) or a plane (clipper
			// planes). The expected order is targets, then laser, then each clipper's planes.
			string[] names = viewer.Objects.Cast<ViewableObject>().Select(o => o.OriginalObject is IMeshObject
				? ((IMeshObject) o.OriginalObject).Name : ((IPlaneObject) o.OriginalObject).Name).ToArray();
			Assert.Equal(new[] { "T1", "T2", "T3", "T4", "Laser 1", "Clipper 1 1", "Clipper 1 2" }, names);
		}
	}
}
