/*
 * Builds a tool station by hand and checks that ToolStationSynchronizer copies it onto a
 * LaserProjector registered in a ResourceManager under its FullName. The synchronizer also carries
 * a calibrator edit across. ManualTargetLocator is then checked: with an OK answer, it records the
 * projector cursor's position as the target's galvo location. A second test sets each of three
 * type combinations on a TargetSetSynchronizer and reads them back.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Obratec.Application.LaserEdge.LaserMount;
using Obratec.Application.LaserEdge.Tool;
using Obratec.Application.LaserEdge.ToolPerspective;
using Obratec.Application.LaserEdge.ToolStation;
using Obratec.Coordinates;
using Obratec.CoreLaser.Lasers;
using Obratec.CoreLaser.Targets;
using Obratec.Presenter.ProjectionController.Synchronizers;
using Obratec.Presenter.ProjectionController.TargetLocation;
using Obratec.Resources;
using Xunit;
using LaserTarget = Obratec.Application.LaserEdge.ToolPerspective.LaserTarget;
using ToolTarget = Obratec.Application.LaserEdge.Tool.ToolTarget;

public class SynchronizerTests
{
	[Fact]
	public void SynchronizedStationFollowsGridEditsAndManualLocationRecordsTheDrop()
	{
		Tool tool = new Tool();
		tool.Add(new ToolTarget("T1", 0, 0, 0));
		tool.Add(new ToolTarget("T2", 10, 0, 0));
		tool.LaserProjector = new LaserProjector("17");
		Laser laser = new Laser();
		laser.ProjectedCursor = new AutomaticLaserCursor();
		LaserMount mount = new LaserMount();
		mount.ActiveLaser = laser;
		ToolPerspective perspective = new ToolPerspective();
		perspective.PerspectiveName = "Left";
		perspective.LaserMount = mount;
		// The perspective shares the tool's projector object.
		perspective.LaserProjector = tool.LaserProjector;
		foreach(ToolTarget toolTarget in tool) perspective.Targets.Add(new LaserTarget(toolTarget));
		ToolStation station = new ToolStation();
		station.Tool = tool;
		station.Add(perspective);

		// A separate projector object with the same name; the synchronizer finds it through the
		// ResourceManager.
		LaserProjector projector = new LaserProjector("17");
		ResourceManager lasers = new ResourceManager();
		lasers.Register(projector.FullName, projector);
		ToolStationSynchronizer sync = new ToolStationSynchronizer(station, lasers);
		// After Initialize, the projector holds both tool targets.
		sync.Initialize();
		Assert.Equal(2, projector.Targets.Count);
		// Set through the property descriptor, as a grid edit is, then expected on the projector's
		// calibrator.
		TypeDescriptor.GetProperties(perspective.Calibrator)["MinimumTargetCount"].SetValue(perspective.Calibrator, 7);
		Assert.Equal(7, projector.Calibrator.MinimumTargetCount);

		LaserTarget target = perspective.Targets["T1"];
		ManualTargetLocator locator = new ManualTargetLocator(laser, target);
		TargetPromptEventArgs completed = null;
		locator.TargetPrompt += delegate(object sender, TargetPromptEventArgs e) { e.Response = DialogResult.OK; };
		// The Complete event's arguments are cast to TargetPromptEventArgs to read Located.
		locator.Complete += delegate(object sender, EventArgs e) { completed = (TargetPromptEventArgs) e; };
		// The cursor's position before Locate is the location recorded for the target.
		projector.GetCursor().Location = new Coord2D(1000, 2000);
		locator.Locate();	// answered OK: the cursor is shown, and the stand-in's user drops it

		Assert.NotNull(completed);
		Assert.True(completed.Located);
		Assert.Equal(new Coord2D(1000, 2000), target.GalvoLocation);
		Assert.Equal(TargetState.Located, target.State);
		sync.Dispose();
	}

	[Fact]
	public void TargetTypesOfATargetSetChangeWhileItsTargetsAreRelinked()
	{
		// From origin, control and reference targets, each change of types converts one target.
		foreach(TargetTypes change in new TargetTypes[] { TargetTypes.Origin | TargetTypes.Reference, TargetTypes.Origin | TargetTypes.Control, TargetTypes.Origin })
		{
			Obratec.Application.LaserEdge.ToolPerspective.LaserTargetSet targets = new Obratec.Application.LaserEdge.ToolPerspective.LaserTargetSet();
			TargetTypes[] types = { TargetTypes.Origin, TargetTypes.Control, TargetTypes.Reference };
			for(int i = 0; i < types.Length; i++)
			{
				LaserTarget target = new LaserTarget(new ToolTarget("T" + i, 10 * i, 0, 0));
				target.TargetTypes = types[i];
				targets.Add(target);
			}
			LaserProjector projector = new LaserProjector("17");
			// The last argument is passed as null.
			TargetSetSynchronizer sync = new TargetSetSynchronizer(targets, projector, projector.Targets, null);

			sync.TargetTypes = change;

			Assert.Equal(change, sync.TargetTypes);
			sync.Dispose();
		}
	}
}
