using System;
using Obratec.Coordinates;

namespace MiraTro
{
	#region vtTransform
	/// <summary>
	/// Host-side record of a rigid transform, x' = R·x + T. The three direction vectors are the
	/// images of the x, y and z axes (the columns of R) and translation is T, the same split that
	/// Transform and ILaser3D.SetUserToolTransform use.
	/// </summary>
	public class vtTransform
	{
		public ICoord3D xDirection;
		public ICoord3D yDirection;
		public ICoord3D zDirection;
		public ICoord3D translation;

		/// <summary>
		/// Identity: unit axes and zero translation.
		/// </summary>
		public vtTransform()
		{
			this.xDirection = new Coord3D(1.0, 0.0, 0.0);
			this.yDirection = new Coord3D(0.0, 1.0, 0.0);
			this.zDirection = new Coord3D(0.0, 0.0, 1.0);
			this.translation = new Coord3D();
		}

		public vtTransform(ICoord3D xDir, ICoord3D yDir, ICoord3D zDir, ICoord3D trans)
		{
			this.xDirection = new Coord3D(xDir);
			this.yDirection = new Coord3D(yDir);
			this.zDirection = new Coord3D(zDir);
			this.translation = new Coord3D(trans);
		}

		public vtTransform(Transform xform)
			: this(xform.Direction[0], xform.Direction[1], xform.Direction[2], xform.Translation)
		{
		}

		public ICoord3D[] Directions
		{
			get { return new ICoord3D[] { this.xDirection, this.yDirection, this.zDirection }; }
		}

		public Transform ToTransform()
		{
			return new Transform(this.xDirection, this.yDirection, this.zDirection, this.translation);
		}
	}
	#endregion

	#region vtProjectorParams
	/// <summary>
	/// One projector's calibrated model, as the host saves and restores it: the serial, whether
	/// the model was valid, the model parameters (tool-to-projector pose Tx, Ty, Tz, Rx, Ry, Rz,
	/// rotations in radians) and the worst target error of the calibration that produced them.
	/// </summary>
	public class vtProjectorParams
	{
		public string serial;
		public bool modelValid;
		public double[] parameters;
		public double worstError;

		public vtProjectorParams()
		{
			this.serial = "";
			this.modelValid = false;
			this.parameters = new double[0];
			this.worstError = 0.0;
		}

		public vtProjectorParams(string serial, bool modelValid, double[] parameters, double worstError)
		{
			this.serial = serial;
			this.modelValid = modelValid;
			this.parameters = (double[])parameters.Clone();
			this.worstError = worstError;
		}
	}
	#endregion

	#region ProjectorCal
	/// <summary>
	/// Result of calibrating one projector: success, the RMS and worst target errors in galvo
	/// units, how many targets were located out of how many given, and the error message of a
	/// failed calibration.
	/// </summary>
	public class ProjectorCal
	{
		public string serial;
		public bool calibrated;
		public double rmsError;
		public double worstError;
		public int targetsLocated;
		public int targetsGiven;
		public string message;

		public ProjectorCal(string serial)
		{
			this.serial = serial;
			this.calibrated = false;
			this.rmsError = 0.0;
			this.worstError = 0.0;
			this.targetsLocated = 0;
			this.targetsGiven = 0;
			this.message = "";
		}
	}
	#endregion
}
