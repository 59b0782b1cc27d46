// Stand-in for the Obratec framework's projected 2D controls used by part 008 (MiraTro): 2D points and polygons,
// icons, projected cursors and the menu's icon list. They keep their state in memory; Cursor2D.Drop and
// Menu2D.Select (in CoreLaserDevices.cs) stand for the user's actions at the projection.
namespace Obratec.CoreLaser.Projection.Projection2D
{
	using System;
	using Obratec.Coordinates;

	/// <summary>A point of a 2D polygon, in galvo units.</summary>
	[Serializable]
	public class Point2D
	{
		private readonly Coord2D _location;

		public Point2D(ICoord2D location) { this._location = new Coord2D(location); }

		public ICoord2D Location { get { return this._location; } }
	}

	/// <summary>A 2D outline through points, in galvo units.</summary>
	[Serializable]
	public class Polygon2D : IPolygon2D
	{
		private readonly Point2D[] _points;

		public Polygon2D(Point2D[] points)
		{
			if(points == null) throw new ArgumentNullException("points");
			this._points = (Point2D[]) points.Clone();
		}

		public Polygon2D(ICoord2D[] points)
		{
			if(points == null) throw new ArgumentNullException("points");
			this._points = new Point2D[points.Length];
			for(int i = 0; i < points.Length; i++) this._points[i] = new Point2D(points[i]);
		}

		public Point2D[] Points { get { return (Point2D[]) this._points.Clone(); } }
	}
}

namespace Obratec.CoreLaser.Projection.Controls
{
	/// <summary>A projected cursor that stops showing after a time.</summary>
	public interface IProjectedCursor
	{
		/// <summary>Gets or sets the time (ms) after which the cursor stops showing; 0 for never.</summary>
		int TimeOut { get; set; }
	}
}

namespace Obratec.CoreLaser.Projection.Projection2D.Controls
{
	using System;
	using System.Collections;
	using Obratec.Coordinates;
	using Obratec.CoreLaser.Projection.Controls;
	using Obratec.DataBinding;

	/// <summary>A named shape of a projected menu or cursor.</summary>
	[Serializable]
	public class Icon2D
	{
		private readonly string _name;
		private readonly IPolygon2D[] _shape;
		private bool _monitorFocus = true;

		public Icon2D(string name, IPolygon2D[] shape)
		{
			this._name = name;
			this._shape = shape == null ? new IPolygon2D[0] : (IPolygon2D[]) shape.Clone();
		}

		public string Name { get { return this._name; } }
		public IPolygon2D[] Shape { get { return (IPolygon2D[]) this._shape.Clone(); } }
		/// <summary>Gets or sets whether the icon is selected by holding a hand in it.</summary>
		public bool MonitorFocus { get { return this._monitorFocus; } set { this._monitorFocus = value; } }
	}

	/// <summary>
	/// Stand-in for a projected cursor: keeps its place, icons and display state; Drop reports the user dropping it.
	/// Disposing it stops the display.
	/// </summary>
	public class Cursor2D : BindingSource, ICursor2D, IProjectedCursor
	{
		private string _name;
		private Coord2D _location = new Coord2D(32768, 32768);
		private bool _displaying;
		private int _timeOut;
		private readonly ArrayList _icons = new ArrayList();

		public string Name { get { return this._name; } set { this._name = value; } }

		public ICoord2D Location
		{
			get { return this._location; }
			set { this._location = new Coord2D(value); this.OnChanged("Location", EventArgs.Empty); }
		}

		public bool Displaying
		{
			get { return this._displaying; }
			set { this._displaying = value; this.OnChanged("Displaying", EventArgs.Empty); }
		}

		public int TimeOut { get { return this._timeOut; } set { this._timeOut = value; } }

		public Icon2D[] Icons { get { return (Icon2D[]) this._icons.ToArray(typeof(Icon2D)); } }

		public event EventHandler Dropped;

		public void Add(Icon2D icon) { this._icons.Add(icon); }

		public void IncrementLocation(Coord2D offset)
		{
			this.Location = this._location + offset;
		}

		/// <summary>Drops the cursor where it is, as the user does.</summary>
		public void Drop()
		{
			EventHandler handler = this.Dropped;
			if(handler != null) handler(this, EventArgs.Empty);
		}

		protected override void DisposeResources()
		{
			this._displaying = false;
			this.Dropped = null;
			base.DisposeResources();
		}
	}

	public partial class Menu2D
	{
		/// <summary>Gets an icon of the menu.</summary>
		public new Icon2D this[int index] { get { return (Icon2D) base[index]; } }

		/// <summary>Adds icons to the menu.</summary>
		public void AddRange(Icon2D[] icons)
		{
			foreach(Icon2D icon in icons) this.Add(icon);
		}
	}
}
