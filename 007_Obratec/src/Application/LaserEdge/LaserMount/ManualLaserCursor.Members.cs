using System;

using Obratec.Coordinates;

namespace Obratec.Application.LaserEdge.LaserMount
{
	public partial class ManualLaserCursor
	{
		public ManualLaserCursor()
		{
			_position = new Coord2D();
		}

		/// <summary>
		/// Raises Dropped; called when the projected cursor is dropped.
		/// </summary>
		public void OnDropped(EventArgs e)
		{
			EventHandler handler = Dropped;
			if (handler != null)
				handler(this, e);
		}
	}
}
