using System;

using Obratec.Coordinates;

namespace Obratec.Application.LaserEdge.LaserMount
{
	/// <summary>
	/// A cursor the laser projects for the user to point at targets with.
	/// </summary>
	public interface ILaserCursor
	{
		string Name { get; set; }

		Coord2D Location { get; set; }

		/// <summary>
		/// Indicates if the cursor is currently displaying or not.
		/// </summary>
		bool Displaying { get; set; }

		/// <summary>
		/// Inidicates that the users has dropped the laser cursor.
		/// </summary>
		event EventHandler Dropped;

		/// <summary>
		/// Raises Dropped; called when the projected cursor is dropped.
		/// </summary>
		void OnDropped(EventArgs e);
	}
}
