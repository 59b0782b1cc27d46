using System.ComponentModel;

using Obratec.CoreLaser.Lasers;

namespace Obratec.Application.LaserEdge.Tool
{
	public partial class Tool
	{
		private LaserProjector					_laserProjector;

		/// <summary>
		/// The projector the tool is set up with; its FullName finds the live projector in the laser manager.
		/// </summary>
		[Browsable(false)]
		public virtual LaserProjector LaserProjector
		{
			get{ return(_laserProjector);}
			set{ _laserProjector = value;}
		}
	}
}
