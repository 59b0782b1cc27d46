using System;
using System.Collections;
using System.ComponentModel;

using Obratec.CoreLaser.Lasers;
using Obratec.CoreLaser.Projection.Clipping;

using Obratec.Application.LaserEdge.LaserMount;

namespace Obratec.Application.LaserEdge.ToolPerspective
{
	public partial class ToolPerspective
	{
		private string								_perspectiveName;
		private LaserProjector						_laserProjector;

		public ToolPerspective()
		{
			_calibrator = new Calibrator();
			_calibrator.MinimumTargetCount = 4;
			_targets = new LaserTargetSet();
			_laserPosition = new LaserPosition();
			_clippers = new ClipperSet();
			mc = new ManualClipperList();
		}

		/// <summary>
		/// The name the tool station finds the perspective by.
		/// </summary>
		public virtual string PerspectiveName
		{
			get{ return(_perspectiveName);}
			set{ _perspectiveName = value;}
		}

		/// <summary>
		/// The projector of the perspective; its FullName finds the live projector in the laser manager.
		/// </summary>
		[Browsable(false)]
		public virtual LaserProjector LaserProjector
		{
			get{ return(_laserProjector);}
			set{ _laserProjector = value;}
		}

		/// <summary>
		/// Makes the clipper set hold the manual clippers, or none while clip zones are ignored.
		/// </summary>
		private void SetClippers(ClipperSet clippers)
		{
			ArrayList wanted = new ArrayList();
			if (!_ignoreClipZones && mc != null)
				wanted.AddRange(mc);

			bool same = clippers.Count == wanted.Count;
			for (int index = 0; same && index < wanted.Count; index++)
				same = ReferenceEquals(clippers[index], wanted[index]);
			if (same)
				return;

			clippers.Clear();
			foreach (object clipper in wanted)
				clippers.Add(clipper);
		}
	}
}
