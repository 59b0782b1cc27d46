namespace Obratec.Application.LaserEdge.ToolStation
{
	using System;

	public partial class ToolStation
	{
		/// <summary>
		/// Creates a tool station with a new ID.
		/// </summary>
		public ToolStation()
		{
			this._id = Guid.NewGuid().ToString();
		}
	}
}
