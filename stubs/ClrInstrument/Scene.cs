// Stands in for the laser radar's view of the world: the targets of a scene file, which the
// instrument stand-in measures. Not part of the product.
//
// Scene file: one target per line, '#' starts a comment, fields separated by blanks:
//   name  type  x  y  z  [alpha  beta  gamma]
// type is a TargetType name (ToolingBall, Trihedral, ...); x, y, z in metres in the instrument
// frame (y up, azimuth 0 along +z, x = -R cos(El) sin(Az)); alpha, beta, gamma in radians (the
// orientation a trihedral measurement reports, default 0).
// Optional pointing errors of the instrument, one per line, named as in the calibration's
// parameter file (a1, ax, x0, d2, El_ElS, ...; radians or metres):
//   Error  name  value
// Every reading then carries them, by the compensation model of CalDriveFileMeasurement.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Core;

namespace ClrInstrument
{
	public class SceneTarget
	{
		public string Name;
		public TargetType Type;
		public AsiPoint3D Position;
		public double Alpha, Beta, Gamma;
	}

	public class Scene
	{
		private readonly List<SceneTarget> _targets = new List<SceneTarget>();
		private readonly Dictionary<string, double> _errors = new Dictionary<string, double>();
		private readonly TMapper _errorModel = new TMapper();

		public List<SceneTarget> Targets
		{
			get { return _targets; }
		}

		public static Scene Load(string strPath)
		{
			Scene scene = new Scene();
			int nLine = 0;
			foreach (string strRaw in File.ReadAllLines(strPath))
			{
				nLine++;
				string strLine = strRaw;
				int nHash = strLine.IndexOf('#');
				if (nHash >= 0)
					strLine = strLine.Substring(0, nHash);
				string[] fields = strLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (fields.Length == 0)
					continue;
				if (fields.Length == 3 && fields[0] == "Error")
				{
					scene._errors[fields[1].ToLower()] = Num(fields[2]);
					continue;
				}
				if (fields.Length != 5 && fields.Length != 8)
					throw new FormatException(string.Format("{0} line {1}: expected name type x y z [alpha beta gamma]", strPath, nLine));

				SceneTarget tgt = new SceneTarget();
				tgt.Name = fields[0];
				tgt.Type = (TargetType)Enum.Parse(typeof(TargetType), fields[1], true);
				tgt.Position = new AsiPoint3D(Num(fields[2]), Num(fields[3]), Num(fields[4]));
				if (fields.Length == 8)
				{
					tgt.Alpha = Num(fields[5]);
					tgt.Beta = Num(fields[6]);
					tgt.Gamma = Num(fields[7]);
				}
				scene._targets.Add(tgt);
			}
			scene._errorModel.FillFromRawDataDictionary(scene._errors);
			return scene;
		}

		/// <summary>
		/// What the instrument reads for a target at aer (front or back sight): aer with the
		/// scene's pointing errors put in.
		/// </summary>
		public AzElRange Reading(AzElRange aer)
		{
			if (_errors.Count == 0)
				return aer;
			CalDriveFileMeasurement m = new CalDriveFileMeasurement();
			m.AER = aer;
			m.Calibrate(false, _errorModel);
			return m.AER;
		}

		/// <summary>
		/// The target with the smallest angle to the beam pointing at (az, el), or null when the
		/// scene is empty. The beam may point in front sight or back sight.
		/// </summary>
		public SceneTarget NearestToBeam(double rAz, double rEl, out double rMiss)
		{
			AsiPoint3D dir = new AzElRange(rAz, rEl, 1.0).ToAsiPoint3D();
			SceneTarget best = null;
			double rBestAngle = double.MaxValue;
			rMiss = double.MaxValue;
			foreach (SceneTarget tgt in _targets)
			{
				AsiPoint3D p = tgt.Position;
				double r = Math.Sqrt(p.X * p.X + p.Y * p.Y + p.Z * p.Z);
				if (r == 0)
					continue;
				double cos = (p.X * dir.X + p.Y * dir.Y + p.Z * dir.Z) / r;
				double angle = Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
				if (angle < rBestAngle)
				{
					rBestAngle = angle;
					best = tgt;
					// Distance of the target centre from the beam line.
					rMiss = angle < Math.PI / 2 ? r * Math.Sin(angle) : r;
				}
			}
			return best;
		}

		private static double Num(string str)
		{
			return double.Parse(str, NumberStyles.Float, CultureInfo.InvariantCulture);
		}
	}
}
