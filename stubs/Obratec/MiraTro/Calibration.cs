// Stand-in for the Obratec framework's projector model and calibration (Obratec.CoreLaser.Calibration,
// Obratec.CoreLaser.Targets), used by part 008 (MiraTro). Real maths: the model maps tool coordinates to galvo
// coordinates through the projector's pose (x' = R·x + T, then galvo = centre + scale·(x'/z', y'/z')), and the
// calibrator fits that pose to located targets by Levenberg-Marquardt least squares.
namespace Obratec.CoreLaser.Calibration
{
	using System;
	using System.Collections;
	using Obratec.Coordinates;
	using Obratec.CoreLaser.Lasers;
	using Obratec.CoreLaser.Targets;
	using Obratec.DataBinding;

	/// <summary>
	/// A projector's tool-to-galvo model: the pose of the tool in the projector's frame (fitted by calibration) and
	/// the projector's fixed galvo centre, range and scale (galvo units per unit of x'/z'). Changes raise "Valid".
	/// </summary>
	public class LaserModel : BindingSource
	{
		private readonly double _centerX, _centerY, _minX, _maxX, _minY, _maxY, _scale;
		private Transform _pose = new Transform(new Coord3D(), new Coord3D());
		private bool _valid;
		private bool _positionParametersLocked;
		private double _rmsError;
		private double _worstError;

		/// <summary>A model with the laser's galvo centre and range.</summary>
		public LaserModel(ILaser2D laser, double scale)
		{
			this._centerX = laser.GalvoX.CenterPosition;
			this._centerY = laser.GalvoY.CenterPosition;
			this._minX = laser.GalvoX.MinimumPosition;
			this._maxX = laser.GalvoX.MaximumPosition;
			this._minY = laser.GalvoY.MinimumPosition;
			this._maxY = laser.GalvoY.MaximumPosition;
			this._scale = scale;
		}

		public bool Valid { get { return this._valid; } }
		/// <summary>Gets or sets whether calibration keeps the projector's position and fits its rotation only.</summary>
		public bool PositionParametersLocked { get { return this._positionParametersLocked; } set { this._positionParametersLocked = value; } }
		/// <summary>Gets the tool-to-projector pose (a copy).</summary>
		public Transform Pose { get { return Transform.Multply(this._pose, Identity()); } }
		public double Scale { get { return this._scale; } }
		public double CenterX { get { return this._centerX; } }
		public double CenterY { get { return this._centerY; } }
		/// <summary>Gets the RMS distance (galvo units) between the located targets and the model at calibration.</summary>
		public double RmsError { get { return this._rmsError; } }
		/// <summary>Gets the largest distance (galvo units) between a located target and the model at calibration.</summary>
		public double WorstError { get { return this._worstError; } }

		/// <summary>Gets the model parameters: the pose's translation Tx, Ty, Tz and rotation Rx, Ry, Rz (radians).</summary>
		public double[] Parameters
		{
			get
			{
				ICoord3D t = this._pose.Translation, r = this._pose.Rotation;
				return new double[] { t.X, t.Y, t.Z, r.X, r.Y, r.Z };
			}
		}

		/// <summary>Where the projector sends the beam to hit a tool point; throws while the model is not valid.</summary>
		public ICoord2D ToolToGalvo(ICoord3D tool)
		{
			if(!this._valid) throw new InvalidOperationException("The laser's model is not valid; calibrate it first");
			ICoord2D galvo = this.Project(this._pose, tool);
			if(galvo == null) throw new ArgumentOutOfRangeException("tool", "Point " + tool + " is behind the projector");
			return galvo;
		}

		/// <summary>Tells whether a valid model puts a tool point in front of the projector and inside the galvo range.</summary>
		public bool InRange(ICoord3D tool)
		{
			if(!this._valid) return false;
			ICoord2D g = this.Project(this._pose, tool);
			return g != null && g.X >= this._minX && g.X <= this._maxX && g.Y >= this._minY && g.Y <= this._maxY;
		}

		/// <summary>Galvo location of a tool point for a pose; null when the point is behind the projector.</summary>
		public ICoord2D Project(Transform pose, ICoord3D tool)
		{
			ICoord3D p = pose.TransformPoint(tool);
			if(p.Z <= 0) return null;
			return new Coord2D(this._centerX + this._scale * p.X / p.Z, this._centerY + this._scale * p.Y / p.Z);
		}

		/// <summary>Restores saved parameters (see Parameters); the model becomes valid.</summary>
		public void Restore(double[] parameters, double worstError)
		{
			if(parameters == null || parameters.Length != 6) throw new ArgumentException("Six model parameters are needed", "parameters");
			this.SetCalibration(new Transform(new Coord3D(parameters[0], parameters[1], parameters[2]),
				new Coord3D(parameters[3], parameters[4], parameters[5])), 0.0, worstError);
		}

		/// <summary>Marks the model as not calibrated.</summary>
		public void Invalidate()
		{
			this._valid = false;
			this.OnChanged("Valid", EventArgs.Empty);
		}

		internal void SetCalibration(Transform pose, double rmsError, double worstError)
		{
			this._pose = pose;
			this._rmsError = rmsError;
			this._worstError = worstError;
			this._valid = true;
			this.OnChanged("Valid", EventArgs.Empty);
		}

		private static Transform Identity()
		{
			return new Transform(new Coord3D(), new Coord3D());
		}
	}

	/// <summary>Calibration: locating the targets and fitting the model to them.</summary>
	public partial class NormalCalibrator
	{
		private int _locatedCount;

		/// <summary>Gets how many targets the last calibration located.</summary>
		public int LocatedCount { get { return this._locatedCount; } }

		/// <summary>
		/// Locates every target of the system and fits its model. With prediction on, each target is first sent to
		/// where the model fitted so far puts it (the fit is redone as targets come in); ResetParameters starts without
		/// the previous model. A target not found is marked Invalid; the others become Calibrated. Throws when fewer
		/// than MinimumTargetCount targets are found, when no pose fits them, or when the worst error exceeds a set
		/// ErrorTolerance.
		/// </summary>
		public void Calibrate(ITargetsBasedSystem system)
		{
			LaserModel model = system.Model;
			bool lockPosition = model.PositionParametersLocked && model.Valid;
			Transform current = (system.ResetParameters || !model.Valid) ? null : model.Pose;
			ArrayList found = new ArrayList();
			this._locatedCount = 0;

			ILaserTarget[] targets = new ILaserTarget[system.Targets.Count];
			for(int i = 0; i < targets.Length; i++) targets[i] = system.Targets[i];
			foreach(ILaserTarget target in targets)
			{
				if(system.EnablePrediction && current != null)
				{
					ICoord2D predicted = model.Project(current, target.ToolLocation);
					if(predicted != null) target.GalvoLocation = predicted;
				}
				try
				{
					target.Locate();
				}
				catch(Exception)
				{
					target.State = TargetState.Invalid;
					continue;
				}
				found.Add(target);
				if(system.EnablePrediction && found.Count >= Math.Max(this.MinimumTargetCount, 3))
				{
					Transform refit = Fit(model, found, current, lockPosition);
					if(refit != null) current = refit;
				}
			}
			this._locatedCount = found.Count;
			if(found.Count < this.MinimumTargetCount || found.Count < 3)
				throw new InvalidOperationException(string.Format("Calibration failed: {0} of {1} targets located, at least {2} needed",
					found.Count, targets.Length, Math.Max(this.MinimumTargetCount, 3)));

			Transform pose = Fit(model, found, current, lockPosition);
			if(pose == null) throw new InvalidOperationException("Calibration failed: no projector position fits the located targets");

			double sum = 0, worst = 0;
			foreach(ILaserTarget target in found)
			{
				ICoord2D g = model.Project(pose, target.ToolLocation);
				double d = Math.Sqrt((g.X - target.GalvoLocation.X) * (g.X - target.GalvoLocation.X) + (g.Y - target.GalvoLocation.Y) * (g.Y - target.GalvoLocation.Y));
				sum += d * d;
				worst = Math.Max(worst, d);
			}
			if(this.ErrorTolerance > 0 && worst > this.ErrorTolerance)
				throw new InvalidOperationException(string.Format("Calibration failed: worst target error {0:0.0} exceeds {1:0.0}", worst, this.ErrorTolerance));

			model.SetCalibration(pose, Math.Sqrt(sum / found.Count), worst);
			foreach(ILaserTarget target in found) target.State = TargetState.Calibrated;
		}

		#region Pose fit

		/// <summary>
		/// Fits the tool-to-projector pose to located targets. From a given start it refines that pose; without one (or
		/// when the refined pose fits badly) it tries views from 26 directions around the targets at 8 roll angles, at
		/// the distance their spread suggests, and keeps the best. Null when nothing fits.
		/// </summary>
		internal static Transform Fit(LaserModel model, ArrayList targets, Transform start, bool lockPosition)
		{
			int n = targets.Count;
			double[][] P = new double[n][];
			double[][] G = new double[n][];
			for(int i = 0; i < n; i++)
			{
				ILaserTarget t = (ILaserTarget) targets[i];
				P[i] = new double[] { t.ToolLocation.X, t.ToolLocation.Y, t.ToolLocation.Z };
				G[i] = new double[] { t.GalvoLocation.X, t.GalvoLocation.Y };
			}
			Problem problem = new Problem(P, G, model.CenterX, model.CenterY, model.Scale);

			double[,] bestR = null;
			double[] bestT = null;
			double bestCost = double.PositiveInfinity;
			if(start != null)
			{
				double[,] R = FromTransform(start);
				ICoord3D tr = start.Translation;
				double[] T = { tr.X, tr.Y, tr.Z };
				double cost = problem.Refine(R, T, lockPosition);
				if(cost < bestCost) { bestCost = cost; bestR = R; bestT = T; }
			}
			if(start == null || bestCost / n > 20.0 * 20.0)
			{
				foreach(double[][] view in StartViews(P, G, model.Scale))
				{
					double[,] R = new double[3, 3];
					for(int i = 0; i < 3; i++) for(int j = 0; j < 3; j++) R[i, j] = view[i][j];
					double[] T = view[3];
					if(!problem.Valid(R, T)) continue;
					double cost = problem.Refine(R, T, false);
					if(cost < bestCost) { bestCost = cost; bestR = R; bestT = T; }
				}
			}
			if(bestR == null || double.IsInfinity(bestCost)) return null;
			return new Transform(
				new Coord3D(bestR[0, 0], bestR[1, 0], bestR[2, 0]),
				new Coord3D(bestR[0, 1], bestR[1, 1], bestR[2, 1]),
				new Coord3D(bestR[0, 2], bestR[1, 2], bestR[2, 2]),
				new Coord3D(bestT[0], bestT[1], bestT[2]));
		}

		private static double[,] FromTransform(Transform t)
		{
			ICoord3D[] d = t.Direction;
			double[,] R = new double[3, 3];
			for(int j = 0; j < 3; j++) { R[0, j] = d[j].X; R[1, j] = d[j].Y; R[2, j] = d[j].Z; }
			return R;
		}

		/// <summary>Start poses: rows 0-2 are R (projector axes in tool coordinates), row 3 is T.</summary>
		private static ArrayList StartViews(double[][] P, double[][] G, double scale)
		{
			int n = P.Length;
			double[] c = new double[3];
			double[] gc = new double[2];
			for(int i = 0; i < n; i++) { for(int k = 0; k < 3; k++) c[k] += P[i][k] / n; gc[0] += G[i][0] / n; gc[1] += G[i][1] / n; }
			double st = 0, sg = 0;
			for(int i = 0; i < n; i++)
			{
				for(int k = 0; k < 3; k++) st += (P[i][k] - c[k]) * (P[i][k] - c[k]) / n;
				sg += ((G[i][0] - gc[0]) * (G[i][0] - gc[0]) + (G[i][1] - gc[1]) * (G[i][1] - gc[1])) / n;
			}
			st = Math.Sqrt(st); sg = Math.Sqrt(sg);
			double distance = (sg > 0) ? scale * st / sg : 10 * st + 1;
			distance = Math.Max(distance, 2 * st);

			ArrayList views = new ArrayList();
			for(int dx = -1; dx <= 1; dx++) for(int dy = -1; dy <= 1; dy++) for(int dz = -1; dz <= 1; dz++)
			{
				if(dx == 0 && dy == 0 && dz == 0) continue;
				double[] d = Normalize(new double[] { dx, dy, dz });
				double[] z = { -d[0], -d[1], -d[2] };
				double[] up = Math.Abs(z[2]) < 0.9 ? new double[] { 0, 0, 1 } : new double[] { 1, 0, 0 };
				double[] x0 = Normalize(Cross(up, z));
				double[] y0 = Cross(z, x0);
				double[] cam = { c[0] + d[0] * distance, c[1] + d[1] * distance, c[2] + d[2] * distance };
				for(int roll = 0; roll < 8; roll++)
				{
					double a = roll * Math.PI / 4;
					double[] x = { Math.Cos(a) * x0[0] + Math.Sin(a) * y0[0], Math.Cos(a) * x0[1] + Math.Sin(a) * y0[1], Math.Cos(a) * x0[2] + Math.Sin(a) * y0[2] };
					double[] y = Cross(z, x);
					double[] t = { -Dot(x, cam), -Dot(y, cam), -Dot(z, cam) };
					views.Add(new double[][] { x, y, z, t });
				}
			}
			return views;
		}

		private static double Dot(double[] a, double[] b) { return a[0] * b[0] + a[1] * b[1] + a[2] * b[2]; }
		private static double[] Cross(double[] a, double[] b) { return new double[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] }; }
		private static double[] Normalize(double[] a) { double m = Math.Sqrt(Dot(a, a)); return new double[] { a[0] / m, a[1] / m, a[2] / m }; }

		/// <summary>The least-squares problem: galvo residuals of tool points under a pose (R, T).</summary>
		private class Problem
		{
			private readonly double[][] _p;
			private readonly double[][] _g;
			private readonly double _cx, _cy, _s;

			public Problem(double[][] p, double[][] g, double cx, double cy, double s)
			{
				this._p = p; this._g = g; this._cx = cx; this._cy = cy; this._s = s;
			}

			public bool Valid(double[,] R, double[] T)
			{
				return this.Residuals(R, T, new double[2 * this._p.Length]);
			}

			/// <summary>Fills r with projected minus measured galvo values; false when a point is behind the projector.</summary>
			private bool Residuals(double[,] R, double[] T, double[] r)
			{
				for(int i = 0; i < this._p.Length; i++)
				{
					double[] p = this._p[i];
					double x = R[0, 0] * p[0] + R[0, 1] * p[1] + R[0, 2] * p[2] + T[0];
					double y = R[1, 0] * p[0] + R[1, 1] * p[1] + R[1, 2] * p[2] + T[1];
					double z = R[2, 0] * p[0] + R[2, 1] * p[1] + R[2, 2] * p[2] + T[2];
					if(z <= 1e-9) return false;
					r[2 * i] = this._cx + this._s * x / z - this._g[i][0];
					r[2 * i + 1] = this._cy + this._s * y / z - this._g[i][1];
				}
				return true;
			}

			/// <summary>The pose moved by a step: translation dt, rotation exp(ω) applied after R.</summary>
			private static void Step(double[,] R, double[] T, double[] delta, bool lockPosition, double[,] Rn, double[] Tn)
			{
				int o = lockPosition ? 0 : 3;
				double[,] E = Exp(delta[o], delta[o + 1], delta[o + 2]);
				for(int i = 0; i < 3; i++)
				{
					for(int j = 0; j < 3; j++) Rn[i, j] = E[i, 0] * R[0, j] + E[i, 1] * R[1, j] + E[i, 2] * R[2, j];
					Tn[i] = E[i, 0] * T[0] + E[i, 1] * T[1] + E[i, 2] * T[2] + (lockPosition ? 0 : delta[i]);
				}
			}

			/// <summary>Rotation matrix of the rotation vector (wx, wy, wz) (Rodrigues).</summary>
			private static double[,] Exp(double wx, double wy, double wz)
			{
				double th = Math.Sqrt(wx * wx + wy * wy + wz * wz);
				double a = th < 1e-12 ? 1 : Math.Sin(th) / th;
				double b = th < 1e-12 ? 0.5 : (1 - Math.Cos(th)) / (th * th);
				double[,] K = { { 0, -wz, wy }, { wz, 0, -wx }, { -wy, wx, 0 } };
				double[,] E = new double[3, 3];
				for(int i = 0; i < 3; i++)
					for(int j = 0; j < 3; j++)
					{
						double kk = K[i, 0] * K[0, j] + K[i, 1] * K[1, j] + K[i, 2] * K[2, j];
						E[i, j] = (i == j ? 1 : 0) + a * K[i, j] + b * kk;
					}
				return E;
			}

			private static double Cost(double[] r)
			{
				double c = 0;
				foreach(double v in r) c += v * v;
				return c;
			}

			/// <summary>
			/// Levenberg-Marquardt from (R, T), which are updated in place; the step turns the projector about its own
			/// axes (and moves it unless the position is locked). Returns the final sum of squares, or infinity when the
			/// start is invalid.
			/// </summary>
			public double Refine(double[,] R, double[] T, bool lockPosition)
			{
				int m = 2 * this._p.Length;
				int k = lockPosition ? 3 : 6;
				double[] r = new double[m];
				if(!this.Residuals(R, T, r)) return double.PositiveInfinity;
				double cost = Cost(r);
				double lambda = 1e-3;
				double[,] Rn = new double[3, 3];
				double[] Tn = new double[3];
				double[] rp = new double[m], rm = new double[m], rn = new double[m];
				double[,] J = new double[m, k];

				for(int iter = 0; iter < 100 && cost > 0; iter++)
				{
					double tScale = 1e-6 * (1 + Math.Abs(T[2]));
					for(int q = 0; q < k; q++)
					{
						double h = (!lockPosition && q < 3) ? tScale : 1e-7;
						double[] d = new double[k];
						d[q] = h;
						Step(R, T, d, lockPosition, Rn, Tn);
						bool okp = this.Residuals(Rn, Tn, rp);
						d[q] = -h;
						Step(R, T, d, lockPosition, Rn, Tn);
						bool okm = this.Residuals(Rn, Tn, rm);
						for(int i = 0; i < m; i++)
						{
							if(okp && okm) J[i, q] = (rp[i] - rm[i]) / (2 * h);
							else if(okp) J[i, q] = (rp[i] - r[i]) / h;
							else if(okm) J[i, q] = (r[i] - rm[i]) / h;
							else J[i, q] = 0;
						}
					}
					double[,] A = new double[k, k];
					double[] g = new double[k];
					for(int a = 0; a < k; a++)
					{
						for(int b = 0; b < k; b++)
						{
							double s = 0;
							for(int i = 0; i < m; i++) s += J[i, a] * J[i, b];
							A[a, b] = s;
						}
						double sg = 0;
						for(int i = 0; i < m; i++) sg += J[i, a] * r[i];
						g[a] = -sg;
					}

					bool improved = false;
					double[] delta = null;
					while(lambda < 1e12)
					{
						double[,] M = (double[,]) A.Clone();
						for(int a = 0; a < k; a++) M[a, a] += lambda * (A[a, a] > 0 ? A[a, a] : 1e-12);
						delta = SolveLinear(M, g);
						if(delta != null)
						{
							Step(R, T, delta, lockPosition, Rn, Tn);
							if(this.Residuals(Rn, Tn, rn))
							{
								double newCost = Cost(rn);
								if(newCost < cost)
								{
									Array.Copy(Rn, R, 9);
									Array.Copy(Tn, T, 3);
									Array.Copy(rn, r, m);
									bool converged = cost - newCost < 1e-12 * cost;
									cost = newCost;
									lambda = Math.Max(lambda / 10, 1e-12);
									improved = !converged;
									break;
								}
							}
						}
						lambda *= 10;
					}
					if(!improved) break;
				}
				return cost;
			}

			/// <summary>Solves M·x = b by Gaussian elimination with partial pivoting; null when M is singular.</summary>
			private static double[] SolveLinear(double[,] M, double[] b)
			{
				int n = b.Length;
				double[,] a = new double[n, n + 1];
				for(int i = 0; i < n; i++) { for(int j = 0; j < n; j++) a[i, j] = M[i, j]; a[i, n] = b[i]; }
				for(int col = 0; col < n; col++)
				{
					int pivot = col;
					for(int i = col + 1; i < n; i++) if(Math.Abs(a[i, col]) > Math.Abs(a[pivot, col])) pivot = i;
					if(Math.Abs(a[pivot, col]) < 1e-300) return null;
					if(pivot != col) for(int j = 0; j <= n; j++) { double tmp = a[col, j]; a[col, j] = a[pivot, j]; a[pivot, j] = tmp; }
					for(int i = col + 1; i < n; i++)
					{
						double f = a[i, col] / a[col, col];
						for(int j = col; j <= n; j++) a[i, j] -= f * a[col, j];
					}
				}
				double[] x = new double[n];
				for(int i = n - 1; i >= 0; i--)
				{
					double s = a[i, n];
					for(int j = i + 1; j < n; j++) s -= a[i, j] * x[j];
					x[i] = s / a[i, i];
				}
				return x;
			}
		}

		#endregion
	}
}

namespace Obratec.CoreLaser.Targets
{
	using System;
	using System.Drawing;
	using Obratec.CoreLaser.Calibration;
	using Obratec.CoreLaser.Lasers;

	/// <summary>A projector (or a frame seen by it) whose model is calibrated from targets.</summary>
	public interface ITargetsBasedSystem
	{
		/// <summary>Gets the targets the calibration locates.</summary>
		LaserTargetSet Targets { get; }
		/// <summary>Gets the tool-to-galvo model.</summary>
		LaserModel Model { get; }
		/// <summary>Gets the projector that locates the targets.</summary>
		ILaser2D Laser2D { get; }
		NormalCalibrator Calibrator { get; }
		/// <summary>Gets or sets whether targets are sent to the model's prediction before they are located.</summary>
		bool EnablePrediction { get; set; }
		/// <summary>Gets or sets whether the next calibration starts without the current model.</summary>
		bool ResetParameters { get; set; }
		/// <summary>Locates the targets and fits the model; throws on failure.</summary>
		void AutoCalibrate();
	}

	public partial interface ILaserTarget
	{
		/// <summary>Gets the camera image of the target's last search.</summary>
		TargetImage Image { get; }
	}

	/// <summary>Stand-in for a target camera image: a dark square with the reflection in the middle when found.</summary>
	public class TargetImage
	{
		private readonly bool _found;

		public TargetImage(bool found) { this._found = found; }

		/// <summary>Draws the image.</summary>
		public Image GetImage()
		{
			Bitmap bitmap = new Bitmap(64, 64);
			using(Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.Black);
				if(this._found) g.FillEllipse(Brushes.White, 26, 26, 12, 12);
			}
			return bitmap;
		}
	}

	public partial class LaserTarget
	{
		/// <summary>Gets the image of the last search.</summary>
		public TargetImage Image { get { return new TargetImage(this._state == TargetState.Located || this._state == TargetState.Calibrated); } }
	}
}
