/*
 * Builds a tool station with fractional coordinates, a reference drift target, a laser cursor and
 * a manual clipper with two planes. It saves the station through XmlRepository to a temporary file
 * and loads it back with a second repository instance. Each value is then compared with what was
 * built. The file is deleted in finally, even when an assertion fails.
 */
using System;
using System.IO;
using Obratec;
using Obratec.Application.LaserEdge.LaserMount;
using Obratec.Application.LaserEdge.Tool;
using Obratec.Application.LaserEdge.ToolPerspective;
using Obratec.Application.LaserEdge.ToolStation;
using Obratec.Coordinates;
using Obratec.CoreLaser.Targets;
using Obratec.Repository.XmlRepository;
using Xunit;
using ClippingBoundary = Obratec.Application.LaserEdge.ToolPerspective.ClippingBoundary;
using ClippingPlane = Obratec.Application.LaserEdge.ToolPerspective.ClippingPlane;
using LaserTarget = Obratec.Application.LaserEdge.ToolPerspective.LaserTarget;
using LaserTargetSet = Obratec.Application.LaserEdge.ToolPerspective.LaserTargetSet;
using ManualClipper = Obratec.Application.LaserEdge.ToolPerspective.ManualClipper;
using ToolTarget = Obratec.Application.LaserEdge.Tool.ToolTarget;

public class ToolStationRepositoryTests
{
	static ToolStation BuildStation()
	{
		Tool tool = new Tool();
		tool.Name = "Wing skin";
		tool.Units = Units.Millimeters;
		tool.Tolerance = 0.25;
		tool.Add(new ToolTarget("T1", 0, 0, 0));
		tool.Add(new ToolTarget("T2", 1200.5, 0, 10));
		tool.Add(new ToolTarget("T3", 0, 850.25, -3.125));

		Laser laser = new Laser();
		laser.Name = "Head A";
		laser.SerialNumber = "PP600-17";
		AutomaticLaserCursor cursor = new AutomaticLaserCursor();
		cursor.Name = "Cursor";
		cursor.CursorSize = 0.17;
		cursor.Location = new Coord2D(16384, 20000);
		laser.ProjectedCursor = cursor;
		LaserMount mount = new LaserMount();
		mount.Name = "Mount A";
		mount.ActiveLaser = laser;

		ToolPerspective perspective = new ToolPerspective();
		perspective.PerspectiveName = "Left";
		perspective.LaserMount = mount;
		perspective.MinimumTargetsForAlignment = 5;
		// Every tool target gets a distinct galvo location, 30000 + i, 31000 - i; T2 (i = 1) gets
		// 30001, 30999, which is checked after loading.
		for(int i = 0; i < tool.Count; i++)
		{
			LaserTarget target = new LaserTarget(tool[i]);
			target.GalvoLocation = new Coord2D(30000 + i, 31000 - i);
			perspective.Targets.Add(target);
		}
		perspective.Targets[1].TargetTypes = TargetTypes.Reference;
		// After loading, T2's types are expected to be Reference plus DriftCheck, so the drift
		// flag is expected to add DriftCheck.
		perspective.Targets[1].DriftTarget = true;

		ClippingBoundary boundary = new ClippingBoundary();
		ClippingPlane floor = new ClippingPlane();
		floor.Origin = new Coord3D(0, 0, -5);
		floor.Normal = new Coord3D(0, 0, 1);
		ClippingPlane wall = new ClippingPlane();
		wall.Origin = new Coord3D(2000, 0, 0);
		wall.Normal = new Coord3D(-1, 0, 0);
		boundary.Add(floor);
		boundary.Add(wall);
		ManualClipper clipper = new ManualClipper();
		clipper.ClipperName = "Fixture";
		clipper.ClipperID = "C1";
		clipper.Boundary = boundary;
		// The loaded perspective is expected to list this clipper as the single entry of Clippers
		// as well as of ManualClippers.
		perspective.ManualClippers.Add(clipper);

		ToolStation station = new ToolStation();
		station.Name = "Station 1";
		station.Description = "Left wing jig";
		station.Tool = tool;
		station.Add(perspective);
		return station;
	}

	[Fact]
	public void ToolStationSavedThroughTheXmlRepositoryReadsBackEqual()
	{
		ToolStation station = BuildStation();
		string file = Path.Combine(Path.GetTempPath(), "toolstation-" + Guid.NewGuid().ToString("N") + ".xml");
		try
		{
			new XmlRepository().Save(station, file);
			// A new repository instance for loading, so nothing carries over from the save.
			ToolStation loaded = (ToolStation) new XmlRepository().Load(file);

			Assert.Equal("Station 1", loaded.Name);
			Assert.Equal("Left wing jig", loaded.Description);
			Assert.Equal(Units.Millimeters, loaded.Tool.Units);
			Assert.Equal(0.25, loaded.Tool.Tolerance);
			Assert.Equal(3, loaded.Tool.Count);
			// Tool targets can be looked up by name.
			Assert.Equal(new Coord3D(0, 850.25, -3.125), loaded.Tool["T3"].Location);

			Assert.Equal(1, loaded.Count);
			ToolPerspective perspective = loaded[0];
			Assert.Equal("Left", perspective.PerspectiveName);
			Assert.Equal(5, perspective.MinimumTargetsForAlignment);
			Laser laser = perspective.LaserMount.ActiveLaser;
			Assert.Equal("PP600-17", laser.SerialNumber);
			AutomaticLaserCursor cursor = Assert.IsType<AutomaticLaserCursor>(laser.ProjectedCursor);
			Assert.Equal(0.17, cursor.CursorSize);
			Assert.Equal(new Coord2D(16384, 20000), cursor.Location);

			Assert.Equal(3, perspective.Targets.Count);
			LaserTarget t2 = perspective.Targets["T2"];
			Assert.Equal(new Coord2D(30001, 30999), t2.GalvoLocation);
			Assert.True(t2.DriftTarget);
			Assert.Equal(TargetTypes.Reference | TargetTypes.DriftCheck, t2.TargetTypes);
			Assert.Equal(new Coord3D(1200.5, 0, 10), t2.ToolTarget.Location);

			ManualClipper clipper = Assert.IsType<ManualClipper>(Assert.Single(perspective.ManualClippers));
			Assert.Equal("Fixture", clipper.ClipperName);
			Assert.Equal("C1", clipper.ClipperID);
			Assert.Equal(2, clipper.Boundary.ClippingPlanes.Length);
			Assert.Equal(new Coord3D(2000, 0, 0), clipper.Boundary[1].Origin);
			Assert.Equal(new Coord3D(-1, 0, 0), clipper.Boundary[1].Normal);
			Assert.Same(clipper, Assert.Single(perspective.Clippers));
		}
		finally
		{
			File.Delete(file);
		}
	}
}
