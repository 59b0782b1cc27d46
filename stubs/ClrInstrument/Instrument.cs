// Stands in for the laser radar instrument (the CLR) on this machine, for Comm and the Controller.
// It announces itself over UDP to 127.0.0.1 the way HostBroadcastListener expects, accepts the
// command port P and the reply/event port P+1 on the loopback address, sends the connect update
// and answers each transaction from its own state: the position the last move set, the focus
// limits, the laser and camera settings, the configuration text and environment values it holds,
// and measurements of the targets of its scene (the target nearest the beam, front or back
// sight). While a client is connected it streams its six charts once a second; a stare sends
// the scan points around the beam before its result. It packs and parses with Comm's own
// classes. Not part of the product.
//
// To answer another command, add a handler to the dispatch table in RegisterHandlers (or call
// Handle from outside); a command with no handler is refused with an error reply.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Comm;
using Ralronix.CLR.Core;

namespace ClrInstrument
{
	public class Instrument
	{
		// Values the instrument starts with.
		public const uint VersionMajor = 2;
		public const uint VersionMinor = 7;
		public const uint VersionRevision = 31;
		public const double InitialRange = 5.0;
		public const double InitialAz = 0.25;
		public const double InitialEl = 0.1;
		public const double InitialMinFocus = 1.0;
		public const double InitialMaxFocus = 60.0;
		public const double InitialTemperatureAir = 21.5;
		public const double InitialTemperatureHead = 23.25;
		public const double InitialLinearity = 0.004;

		/// <summary>Elevation the scanner can reach: front sight up to +90 deg, back sight down to -270 deg.</summary>
		private const double c_rElMin = -1.5 * Math.PI;
		private const double c_rElMax = 0.5 * Math.PI;
		/// <summary>Miss distance (m) within which a measurement finds a target when no search radius is given.</summary>
		private const double c_rDefaultCapture = 0.05;
		private const double c_rRefArmLength = 0.4572;
		private const double c_rMirrorRange = 0.1524;
		private const int c_nMaxScanPoints = 2000;
		private const int c_nPointsPerFrame = 200;
		private const int c_nUdpListenerPort = 9999;
		/// <summary>The IR power spectrum is sent this often (ms) while a client is connected.</summary>
		private const int c_nChartPeriod = 1000;
		private const int c_nChartBins = 256;
		private const double c_rChartMaxRange = 60.0;
		/// <summary>Beat frequency per metre of range (kHz/m) on the spectrum's x axis.</summary>
		private const double c_rKHzPerMetre = 4.0;
		/// <summary>Beat frequency per metre of fibre or range (MHz/m) of the sweep: an arm mixes at this times its length.</summary>
		private const double c_rMHzPerMetre = 0.05;
		/// <summary>Sample rate (MHz) of the IF signal before decimation.</summary>
		private const double c_rSampleMHz = 25.0;
		/// <summary>Reference arm, then the six LOs (m), as the compensation configuration starts.</summary>
		private static readonly double[] s_arrFiberLengths = { c_rRefArmLength, 3, 6, 10, 20, 24, 40 };
		private const int c_nStarePoints = 16;
		/// <summary>Time (ms) the instrument takes to carry out a command before it answers.</summary>
		private const int c_nCommandTimeMs = 10;

		private readonly int _nPort;
		private readonly string _strHostName;
		private readonly Scene _scene;
		private readonly DateTime _timeStart = DateTime.Now;

		private readonly Dictionary<ClrCode, Action<ClrTransaction>> _handlers = new Dictionary<ClrCode, Action<ClrTransaction>>();
		private readonly object _lockSend = new object();
		private Socket _sockReply;
		private volatile bool _bStop;
		private TcpListener _lsnCommand;
		private TcpListener _lsnReply;

		// Instrument state
		private double _rRange = InitialRange, _rAz = InitialAz, _rEl = InitialEl;
		private bool _bHomed = false;
		private double _rMinFocus = InitialMinFocus, _rMaxFocus = InitialMaxFocus;
		private int _nRedIntensity = 80;
		private bool _bRedLaserFocus = false;
		private double _rCameraFocus = 0.5, _rCameraZoom = 1.0, _rCameraZoomFactor = 1.0;
		private bool _bCameraAutoFocus = false;
		private LaserType _activeFocus = (LaserType)0;
		private TxnClrSigProc _sigProc = new TxnClrSigProc();
		private TxnClrEnvironment _env = new TxnClrEnvironment();
		private TxnClrExtProbes _extProbes = new TxnClrExtProbes();
		private readonly Dictionary<ConfigType, CfgObj> _configs = new Dictionary<ConfigType, CfgObj>();

		public Instrument(int nPort, Scene scene, string strHostName)
		{
			_nPort = nPort;
			_scene = scene ?? new Scene();
			_strHostName = strHostName;

			_env[ClrEnvironment.AirPressure] = 1013.25;
			_env[ClrEnvironment.TemperatureAir] = InitialTemperatureAir;
			_env[ClrEnvironment.TemperatureHead] = InitialTemperatureHead;
			_env[ClrEnvironment.TemperatureLOOven] = 45.0;
			_env[ClrEnvironment.Humidity] = 40.0;
			_env[ClrEnvironment.TemperatureOuterOven] = 40.0;

			// TxnClrExtProbes is filled the way it is read off the wire: 16 doubles.
			BytePacker bp = new BytePacker(16 * 8);
			for (int i = 0; i < 16; i++)
				bp.PackDouble(i < 13 ? InitialTemperatureAir + 0.1 * i : 0);
			_extProbes.UnpackMainData(new ByteUnpacker(bp.Bytes()));

			_sigProc.FFTSize = 1024;
			_sigProc.Decimation = 96;
			_sigProc.Stacking = 1;

			CfgLinearization lin = new CfgLinearization();
			lin.CurrentError = InitialLinearity;
			_configs[ConfigType.Linearization] = lin;
			// An instrument not calibrated yet: every compensation coefficient 0.
			CfgCompensation comp = new CfgCompensation();
			comp.FiberLengths = s_arrFiberLengths;
			new TMapper().ToCfgCompensation(comp);
			_configs[ConfigType.CFG_COMPENSATION] = comp;
			CfgGeneric sensor = new CfgGeneric(ConfigType.CfgGroup_SensorCal);
			sensor["SensorCal", "CameraModel"] = "1";
			_configs[ConfigType.CfgGroup_SensorCal] = sensor;
			CfgGeneric cpm = new CfgGeneric(ConfigType.CfgGroup_CPM);
			cpm["CirclePointingModel", "Enable"] = "False";
			_configs[ConfigType.CfgGroup_CPM] = cpm;
			_configs[ConfigType.UISettings] = new CfgGeneric(ConfigType.UISettings);

			RegisterHandlers();
		}

		/// <summary>
		/// Adds or replaces the handler of a command code.
		/// </summary>
		public void Handle(ClrCode code, Action<ClrTransaction> handler)
		{
			_handlers[code] = handler;
		}

		#region Dispatch table

		private void RegisterHandlers()
		{
			Handle(ClrCode.StartGroup, t => Reply(t, new TxnUnknown()));
			Handle(ClrCode.EndGroup, t => Reply(t, new TxnUnknown()));
			Handle(ClrCode.TxnEnableAlarm, t => { });
			Handle(ClrCode.Stop, OnStop);
			Handle(ClrCode.Exit, t => Reply(t, new TxnUnknown()));
			Handle(ClrCode.GetSelfTestConsts, t => Reply(t, new TxnUnknown()));

			Handle(ClrCode.GetVersion, OnGetVersion);
			Handle(ClrCode.GetScannerInfo, OnGetScannerInfo);
			Handle(ClrCode.GetEnvironment, t => Reply(t, _env));
			Handle(ClrCode.GetExtProbes, t => Reply(t, _extProbes));
			Handle(ClrCode.GetConfig, OnGetConfig);
			Handle(ClrCode.SetConfig, OnSetConfig);
			Handle(ClrCode.GetConfigIds, OnGetConfigIds);
			Handle(ClrCode.SigProc, OnSigProc);
			Handle(ClrCode.Linearize, OnLinearize);

			Handle(ClrCode.GetPosition, t => Reply(t, CurrentPosition(t)));
			Handle(ClrCode.SetPosition, OnSetPosition);
			Handle(ClrCode.MoveTo, OnMoveTo);
			Handle(ClrCode.MoveIncrement, OnMoveIncrement);
			Handle(ClrCode.Autofocus, OnAutofocus);
			Handle(ClrCode.Home, OnHome);
			Handle(ClrCode.GetFocusLimits, t => Reply(t, FocusLimits()));
			Handle(ClrCode.SetFocusLimits, OnSetFocusLimits);

			Handle(ClrCode.GetRedLaserIntensity, t => Reply(t, new TxnLaserIntensity(_nRedIntensity)));
			Handle(ClrCode.SetRedLaserIntensity, OnSetRedLaserIntensity);
			Handle(ClrCode.SetEnableRedLaserFocus, OnSetEnableRedLaserFocus);
			Handle(ClrCode.GetCameraFocus, t => Reply(t, CameraFocus()));
			Handle(ClrCode.SetCameraFocus, OnSetCameraFocus);
			Handle(ClrCode.GetCameraZoom, t => Reply(t, CameraZoom()));
			Handle(ClrCode.SetCameraZoom, OnSetCameraZoom);
			Handle(ClrCode.SetCameraZoomFactor, OnCameraZoomFactor);
			Handle(ClrCode.SetCameraAutoFocusEnable, OnSetCameraAutoFocus);
			Handle(ClrCode.SetActiveFocus, OnFocusStage);
			Handle(ClrCode.FocusStage, OnFocusStage);
			Handle(ClrCode.GetFocusStage, OnFocusStage);

			Handle(ClrCode.Measure, OnMeasure);
			Handle(ClrCode.MeasureEdge, OnMeasureEdge);
			Handle(ClrCode.Scanline, OnScan);
			Handle(ClrCode.Radial, OnScan);
			Handle(ClrCode.SectionCut, OnSectionCut);
		}

		private void Dispatch(ClrTransaction txn)
		{
			Console.WriteLine("{0:HH:mm:ss.fff} <- {1} ({2}) id {3}", DateTime.Now, txn.ClrCode, (int)txn.ClrCode, txn.TransID);
			Action<ClrTransaction> handler;
			if (!_handlers.TryGetValue(txn.ClrCode, out handler))
			{
				Refuse(txn, ClrError.UNKNOWN, string.Format("Unknown command {0}", (int)txn.ClrCode));
				return;
			}
			try
			{
				Thread.Sleep(c_nCommandTimeMs);
				handler(txn);
			}
			catch (Exception ex)
			{
				Refuse(txn, ClrError.INTERNAL, ex.Message);
			}
		}

		#endregion

		#region Handlers

		private void OnStop(ClrTransaction txn)
		{
			// Every command is answered before the next is read, so nothing is left running; the
			// stop is answered and the instrument reports that it stopped.
			Reply(txn, new TxnUnknown());
			Event(ClrCode.ExitReady, new TxnUnknown());
		}

		private void OnGetVersion(ClrTransaction txn)
		{
			TxnVersion v = new TxnVersion();
			v.MajorVersion = VersionMajor;
			v.MinorVersion = VersionMinor;
			v.Revision = VersionRevision;
			v.VerType = TxnVersion.VersionType.Release;
			Reply(txn, v);
		}

		private void OnGetScannerInfo(ClrTransaction txn)
		{
			TxnClrScannerInfo info = new TxnClrScannerInfo();
			info.ScannerType = ScannerType.Ralronix_3d11_Large_Scanner;
			info.MceRev = 3;
			Reply(txn, info);
		}

		private void OnGetConfig(ClrTransaction txn)
		{
			TxnClrConfiguration req = Payload<TxnClrConfiguration>(txn);
			TxnClrConfiguration cfg = new TxnClrConfiguration();
			cfg.Type = req.Type;
			cfg.File = req.File;
			CfgObj obj;
			if (!_configs.TryGetValue(req.Type, out obj))
				obj = TxnClrConfiguration.CreateCfgObj(req.Type);
			cfg.ConfigData = obj;
			Reply(txn, cfg);
		}

		private void OnSetConfig(ClrTransaction txn)
		{
			TxnClrConfiguration req = Payload<TxnClrConfiguration>(txn);
			if (req.ConfigData == null)
			{
				Refuse(txn, ClrError.INVALIDARG, "No configuration text");
				return;
			}
			_configs[req.Type] = req.ConfigData;
			Reply(txn, req);
		}

		private void OnGetConfigIds(ClrTransaction txn)
		{
			TxnConfigIds ids = new TxnConfigIds();
			ids.Ids = new List<ConfigType>(_configs.Keys).ToArray();
			Reply(txn, ids);
		}

		private void OnSigProc(ClrTransaction txn)
		{
			TxnClrSigProc req = Payload<TxnClrSigProc>(txn);
			if (req.Set)
				_sigProc = req;
			_sigProc.Set = req.Set;
			SetMixingFreqs(BeamRange(out _));
			Reply(txn, _sigProc);
		}

		private void OnLinearize(ClrTransaction txn)
		{
			CfgLinearization lin = _configs[ConfigType.Linearization] as CfgLinearization;
			double rDev = (lin != null && !double.IsNaN(lin.CurrentError)) ? lin.CurrentError : InitialLinearity;
			TxnClrLinearization upd = null;
			for (int i = 1; i <= 3; i++)
			{
				rDev /= 2;
				upd = new TxnClrLinearization();
				upd.CurDeviation = (float)rDev;
				upd.CurIteration = i;
				upd.CurInTol = rDev < 0.001 ? 1 : 0;
				upd.Status = string.Format("Iteration {0}", i);
				Event(ClrCode.LinearizeDataAvailable, upd);
			}
			if (lin != null)
				lin.CurrentError = rDev;
			upd.Status = "Done";
			Reply(txn, upd);
		}

		private void OnSetPosition(ClrTransaction txn)
		{
			TxnClrPosition p = Payload<TxnClrPosition>(txn);
			// A range of 0 keeps the focus where it is.
			MoveBeam(txn, p.Range != 0 ? p.Range : _rRange, p.Az, p.El);
		}

		private void OnMoveTo(ClrTransaction txn)
		{
			TxnClrPosition p = Payload<TxnClrPosition>(txn);
			MoveBeam(txn, _rRange, p.Az, p.El);
		}

		private void OnMoveIncrement(ClrTransaction txn)
		{
			TxnClrPosition p = Payload<TxnClrPosition>(txn);
			MoveBeam(txn, _rRange, _rAz + p.Az, _rEl + p.El);
		}

		private void OnAutofocus(ClrTransaction txn)
		{
			// Focus on the target the beam sees, if any.
			double rMiss;
			SceneTarget tgt = _scene.NearestToBeam(_rAz, _rEl, out rMiss);
			if (tgt != null && rMiss <= c_rDefaultCapture)
				MoveBeam(txn, new AzElRange(tgt.Position).Range, _rAz, _rEl);
			else
				Reply(txn, CurrentPosition(txn));
		}

		private void OnHome(ClrTransaction txn)
		{
			_rAz = 0;
			_rEl = 0;
			_bHomed = true;
			Reply(txn, new TxnUnknown());
		}

		private void MoveBeam(ClrTransaction txn, double rRange, double rAz, double rEl)
		{
			if (rEl < c_rElMin || rEl > c_rElMax)
			{
				Refuse(txn, ClrError.INVALIDARG, string.Format(CultureInfo.InvariantCulture, "Elevation {0} rad is outside the scanner's travel", rEl));
				return;
			}
			if (rRange < _rMinFocus || rRange > _rMaxFocus)
			{
				Refuse(txn, ClrError.INVALIDARG, string.Format(CultureInfo.InvariantCulture, "Range {0} m is outside the focus limits", rRange));
				return;
			}
			_rRange = rRange;
			_rAz = rAz;
			_rEl = rEl;
			Reply(txn, CurrentPosition(txn));
		}

		private void OnSetFocusLimits(ClrTransaction txn)
		{
			TxnClrFocusLimits req = Payload<TxnClrFocusLimits>(txn);
			if (req.MinLimit <= 0 || req.MinLimit >= req.MaxLimit)
			{
				Refuse(txn, ClrError.INVALIDARG, "Focus limits must satisfy 0 < min < max");
				return;
			}
			_rMinFocus = req.MinLimit;
			_rMaxFocus = req.MaxLimit;
			Reply(txn, FocusLimits());
		}

		private void OnSetRedLaserIntensity(ClrTransaction txn)
		{
			_nRedIntensity = Payload<TxnLaserIntensity>(txn).Intensity;
			Reply(txn, new TxnLaserIntensity(_nRedIntensity));
		}

		private void OnSetEnableRedLaserFocus(ClrTransaction txn)
		{
			_bRedLaserFocus = Payload<TxnClrEnableRedLaserFocus>(txn).Enable;
			TxnClrEnableRedLaserFocus r = new TxnClrEnableRedLaserFocus();
			r.Enable = _bRedLaserFocus;
			Reply(txn, r);
		}

		private void OnSetCameraFocus(ClrTransaction txn)
		{
			_rCameraFocus = Payload<TxnClrCameraFocus>(txn).CameraFocus;
			Reply(txn, CameraFocus());
		}

		private void OnSetCameraZoom(ClrTransaction txn)
		{
			_rCameraZoom = Payload<TxnClrCameraZoom>(txn).CameraZoom;
			Reply(txn, CameraZoom());
		}

		private void OnCameraZoomFactor(ClrTransaction txn)
		{
			TxnClrCameraZoomFactor r = new TxnClrCameraZoomFactor();
			r.CameraZoomFactor = _rCameraZoomFactor;
			Reply(txn, r);
		}

		private void OnSetCameraAutoFocus(ClrTransaction txn)
		{
			_bCameraAutoFocus = Payload<TxnClrCameraAutoFocus>(txn).AutoFocusEnabled;
			TxnClrCameraAutoFocus r = new TxnClrCameraAutoFocus();
			r.AutoFocusEnabled = _bCameraAutoFocus;
			Reply(txn, r);
		}

		private void OnFocusStage(ClrTransaction txn)
		{
			if (txn.ClrCode != ClrCode.GetFocusStage)
				_activeFocus = Payload<TxnClrFocusStage>(txn).LaserType;
			TxnClrFocusStage r = new TxnClrFocusStage();
			r.LaserType = _activeFocus;
			Reply(txn, r);
		}

		/// <summary>
		/// Measure: the request comes back with the result filled in, as the same payload type.
		/// </summary>
		private void OnMeasure(ClrTransaction txn)
		{
			TxnClrMeasure m = MeasurePayload(txn);
			switch (m.TargetType)
			{
				case TargetType.ReferenceArm:
					SetResult(m, new AzElRange(_rAz, _rEl, c_rRefArmLength), 100);
					break;
				case TargetType.Mirror:
					SetResult(m, new AzElRange(_rAz, _rEl, c_rMirrorRange), 100);
					break;
				case TargetType.Spiral:
					MeasureSpiral(m, (TxnClrMeasure<MeasureInputParmsScanlines, MeasureSpiralData>)m);
					break;
				case TargetType.PatternMetrology:
					MeasurePattern(m, (TxnClrMeasure<MeasureInputParmsPatternMetrology, MeasureAuxUserPatternMetrologyData>)m);
					break;
				case TargetType.Stare:
					StreamStare();
					MeasureTarget(m);
					break;
				default:
					MeasureTarget(m);
					break;
			}
			Send(txn);
		}

		private void OnMeasureEdge(ClrTransaction txn)
		{
			TxnClrMeasure m = MeasurePayload(txn);
			TxnClrMeasure<MeasureInputParmsTape, MeasureAuxTapeData> tape = m as TxnClrMeasure<MeasureInputParmsTape, MeasureAuxTapeData>;
			if (tape != null)
			{
				int n = tape.InputParms.MaxSpacing > 0
					? PointCount(tape.AuxData.Start, tape.AuxData.End, tape.InputParms.MaxSpacing)
					: 20;
				StreamLine(tape.AuxData.Start, tape.AuxData.End, n);
				SetResult(m, tape.AuxData.End, 100);
			}
			else
			{
				MeasureTarget(m);
			}
			Send(txn);
		}

		private void OnScan(ClrTransaction txn)
		{
			TxnClrScan scan = Payload<TxnClrScan>(txn);
			AzElRange p1 = new AzElRange(scan.Az1, scan.El1, scan.Range1);
			AzElRange p2 = new AzElRange(scan.Az2, scan.El2, scan.Range2);
			int n = c_nMaxScanPoints;
			if (scan.ScanRate > 0)
			{
				double angle = Angle(p1, p2);
				n = (int)Math.Ceiling(angle / scan.ScanRate * scan.DataRate) + 1;
			}
			StreamLine(p1, p2, Math.Max(2, Math.Min(n, c_nMaxScanPoints)));
			_rAz = p2.Az;
			_rEl = p2.El;
			Send(txn);
		}

		private void OnSectionCut(ClrTransaction txn)
		{
			TxnClrSectionCut cut = Payload<TxnClrSectionCut>(txn);
			int n = cut.MoveIncrementDist > 0 ? PointCount(cut.ScanStart, cut.ScanEnd, cut.MoveIncrementDist) : 10;
			if (cut.MaxPointsToMeasure > 0)
				n = Math.Min(n, cut.MaxPointsToMeasure);
			StreamLine(cut.ScanStart, cut.ScanEnd, Math.Max(2, n));
			Send(txn);
		}

		#endregion

		#region Measurement

		/// <summary>
		/// The target nearest the beam, in the sight (front or back) the beam is in. The beam points
		/// at the request's nominal point when it gives one, else where the last move left it.
		/// </summary>
		private void MeasureTarget(TxnClrMeasure m)
		{
			double rAz = _rAz, rEl = _rEl, rRange = _rRange;
			if (m.Range1 > 0)
			{
				rAz = m.Az1;
				rEl = m.El1;
				rRange = m.Range1;
			}
			double rCapture = m.Radius > 0 ? m.Radius : c_rDefaultCapture;
			double rMiss;
			SceneTarget tgt = _scene.NearestToBeam(rAz, rEl, out rMiss);
			if (tgt == null || rMiss > rCapture)
			{
				SetResult(m, new AzElRange(rAz, rEl, rRange), 0);
				return;
			}
			AzElRange aer = new AzElRange(tgt.Position);
			if (Math.Cos(rEl) < 0)
				aer = aer.Flip();
			SetResult(m, _scene.Reading(aer), 100 - 50 * rMiss / rCapture);
			TxnClrMeasureTrihedral tri = m as TxnClrMeasureTrihedral;
			if (tri != null)
			{
				tri.Alpha = tgt.Alpha;
				tri.Beta = tgt.Beta;
				tri.Gamma = tgt.Gamma;
			}
		}

		private void SetResult(TxnClrMeasure m, AzElRange aer, double rQuality)
		{
			m.Range1 = aer.Range;
			m.Az1 = aer.Az;
			m.El1 = aer.El;
			m.Quality = rQuality;
			m.TimeStamp = (float)(DateTime.Now - _timeStart).TotalSeconds;
		}

		/// <summary>
		/// A spiral around the beam in the plane across it, at the range of the target the beam
		/// sees (or the focus range): radius grows by LineSpacing per turn, points PointSpacing apart,
		/// out to TermRadius.
		/// </summary>
		private void MeasureSpiral(TxnClrMeasure m, TxnClrMeasure<MeasureInputParmsScanlines, MeasureSpiralData> spiral)
		{
			MeasureSpiralData s = spiral.AuxData;
			MeasureTarget(m);
			double rRange = m.Quality > 0 ? m.Range1 : _rRange;
			List<AzElRangeVectorQuality> pts = new List<AzElRangeVectorQuality>();
			double r = Math.Max(0, s.RadialOffset);
			double theta = s.StartAngle;
			while (s.PointSpacing > 0 && s.LineSpacing > 0 && r <= s.TermRadius && pts.Count < c_nMaxScanPoints)
			{
				double rAz = _rAz + r * Math.Cos(theta) / (rRange * Math.Max(Math.Abs(Math.Cos(_rEl)), 1e-6));
				double rEl = _rEl + r * Math.Sin(theta) / rRange;
				pts.Add(new AzElRangeVectorQuality(new AzElRange(rAz, rEl, rRange), new AzElRange(), 100));
				double dTheta = s.PointSpacing / Math.Max(r, s.PointSpacing);
				theta += dTheta;
				r += s.LineSpacing * dTheta / (2 * Math.PI);
			}
			StreamPoints(pts);
		}

		/// <summary>
		/// User pattern: each given point is measured where it is given.
		/// </summary>
		private void MeasurePattern(TxnClrMeasure m, TxnClrMeasure<MeasureInputParmsPatternMetrology, MeasureAuxUserPatternMetrologyData> pattern)
		{
			List<AzElRangeVectorQuality> pts = new List<AzElRangeVectorQuality>();
			if (pattern.AuxData.Points != null)
			{
				foreach (AzElRange aer in pattern.AuxData.Points)
					pts.Add(new AzElRangeVectorQuality(new AzElRange(aer), new AzElRange(), 100));
			}
			StreamPoints(pts);
			if (pts.Count > 0)
				SetResult(m, pts[pts.Count - 1].Point, 100);
		}

		/// <summary>
		/// n points evenly spaced on the straight line from p1 to p2, sent as scan data.
		/// </summary>
		private void StreamLine(AzElRange p1, AzElRange p2, int n)
		{
			AsiPoint3D a = p1.ToAsiPoint3D();
			AsiPoint3D b = p2.ToAsiPoint3D();
			List<AzElRangeVectorQuality> pts = new List<AzElRangeVectorQuality>();
			for (int i = 0; i < n; i++)
			{
				double t = n > 1 ? (double)i / (n - 1) : 0;
				AsiPoint3D p = new AsiPoint3D(a.X + t * (b.X - a.X), a.Y + t * (b.Y - a.Y), a.Z + t * (b.Z - a.Z));
				pts.Add(new AzElRangeVectorQuality(new AzElRange(p), new AzElRange(), 100));
			}
			StreamPoints(pts);
		}

		private void StreamPoints(List<AzElRangeVectorQuality> pts)
		{
			for (int i = 0; i < pts.Count; i += c_nPointsPerFrame)
			{
				TxnClrScanData data = new TxnClrScanData();
				data.ScanData = pts.GetRange(i, Math.Min(c_nPointsPerFrame, pts.Count - i)).ToArray();
				Event(ClrCode.ScanlineDataAvailable, data);
			}
		}

		private static int PointCount(AzElRange p1, AzElRange p2, double rSpacing)
		{
			double rDist = p1.ToAsiPoint3D().Distance(p2.ToAsiPoint3D());
			return (int)Math.Min(c_nMaxScanPoints, Math.Ceiling(rDist / rSpacing) + 1);
		}

		private static double Angle(AzElRange p1, AzElRange p2)
		{
			AsiPoint3D a = new AzElRange(p1.Az, p1.El, 1).ToAsiPoint3D();
			AsiPoint3D b = new AzElRange(p2.Az, p2.El, 1).ToAsiPoint3D();
			double cos = a.X * b.X + a.Y * b.Y + a.Z * b.Z;
			return Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
		}

		#endregion

		#region State as payloads

		private TxnClrPosition CurrentPosition(ClrTransaction request)
		{
			TxnClrPosition p = new TxnClrPosition();
			p.Set(_rRange, _rAz, _rEl);
			p.IsHomed = _bHomed;
			TxnClrPosition req = Payload<TxnClrPosition>(request);
			if (req != null)
				p.Compensation = req.Compensation;
			return p;
		}

		private TxnClrFocusLimits FocusLimits()
		{
			TxnClrFocusLimits l = new TxnClrFocusLimits();
			l.MinLimit = _rMinFocus;
			l.MaxLimit = _rMaxFocus;
			return l;
		}

		private TxnClrCameraFocus CameraFocus()
		{
			TxnClrCameraFocus f = new TxnClrCameraFocus();
			f.CameraFocus = _rCameraFocus;
			return f;
		}

		private TxnClrCameraZoom CameraZoom()
		{
			TxnClrCameraZoom z = new TxnClrCameraZoom();
			z.CameraZoom = _rCameraZoom;
			return z;
		}

		#endregion

		#region Sending

		private static T Payload<T>(ClrTransaction txn) where T : Txn, new()
		{
			ClrTransaction<T> typed = txn as ClrTransaction<T>;
			return typed != null ? typed.Transaction : null;
		}

		/// <summary>
		/// The measure payload of any of the measure transaction types the parser builds.
		/// </summary>
		private static TxnClrMeasure MeasurePayload(ClrTransaction txn)
		{
			PropertyInfo pi = txn.GetType().GetProperty("Transaction");
			return (TxnClrMeasure)pi.GetValue(txn, null);
		}

		private void Reply<T>(ClrTransaction request, T payload) where T : Txn, new()
		{
			ClrTransaction<T> txn = new ClrTransaction<T>(request.ClrCode, payload);
			txn.TransID = request.TransID;
			Send(txn);
		}

		private void Event<T>(ClrCode code, T payload) where T : Txn, new()
		{
			Send(new ClrTransaction<T>(code, payload));
		}

		private void Refuse(ClrTransaction request, ClrError err, string strMessage)
		{
			ClrTransaction<TxnError> txn = new ClrTransaction<TxnError>(request.ClrCode, new TxnError(err, strMessage));
			txn.TransID = request.TransID;
			txn.Success = false;
			Send(txn);
		}

		private void Send(ClrTransaction txn)
		{
			byte[] bytes = txn.ToBytes();
			lock (_lockSend)
			{
				Socket sock = _sockReply;
				if (sock == null)
					return;
				int nSent = 0;
				while (nSent < bytes.Length)
					nSent += sock.Send(bytes, nSent, bytes.Length - nSent, SocketFlags.None);
			}
			Console.WriteLine("{0:HH:mm:ss.fff} -> {1}{2} id {3}", DateTime.Now, txn.ClrCode, txn.Success ? "" : " (error)", txn.TransID);
		}

		#endregion

		/// <summary>
		/// Range of the target the beam sees (bHit), or the focus range when it sees none.
		/// </summary>
		private double BeamRange(out bool bHit)
		{
			double rMiss;
			SceneTarget tgt = _scene.NearestToBeam(_rAz, _rEl, out rMiss);
			bHit = tgt != null && rMiss <= c_rDefaultCapture;
			return bHit ? new AzElRange(tgt.Position).Range : _rRange;
		}

		/// <summary>
		/// Each arm mixes at the beat of its fibre length: the reference arm, signal 1 and 2 the two
		/// LOs nearest the range (the LOs follow the reference arm in the compensation
		/// configuration's FiberLengths, or the ones it started with).
		/// </summary>
		private void SetMixingFreqs(double rRange)
		{
			double[] arrFibers = s_arrFiberLengths;
			CfgCompensation comp = _configs[ConfigType.CFG_COMPENSATION] as CfgCompensation;
			if (comp != null && comp["Hardware", "FiberLengths"] != null && comp.FiberLengths.Length > 2)
				arrFibers = comp.FiberLengths;
			double[] arrLOs = arrFibers.Skip(1).OrderBy(l => Math.Abs(l - rRange)).ToArray();
			_sigProc.RefMixingFreq = c_rMHzPerMetre * arrFibers[0];
			_sigProc.Sig1MixingFreq = c_rMHzPerMetre * arrLOs[0];
			_sigProc.Sig2MixingFreq = c_rMHzPerMetre * arrLOs[1];
		}

		/// <summary>
		/// The stare's scan points: a ring around the beam, half the capture radius from it at the
		/// range the beam sees, each at the range of the scene target nearest that direction with
		/// the quality a measurement there would have (0 and the focus range when none is in reach).
		/// </summary>
		private void StreamStare()
		{
			double rRange = BeamRange(out _);
			TxnClrStareScanData data = new TxnClrStareScanData();
			data.ScanData = new AzElRangeQuality[c_nStarePoints];
			for (int i = 0; i < c_nStarePoints; i++)
			{
				double theta = 2 * Math.PI * i / c_nStarePoints, rMiss;
				double rAz = _rAz + 0.5 * c_rDefaultCapture * Math.Cos(theta) / (rRange * Math.Max(Math.Abs(Math.Cos(_rEl)), 1e-6));
				double rEl = _rEl + 0.5 * c_rDefaultCapture * Math.Sin(theta) / rRange;
				SceneTarget tgt = _scene.NearestToBeam(rAz, rEl, out rMiss);
				bool bHit = tgt != null && rMiss <= c_rDefaultCapture;
				data.ScanData[i] = new AzElRangeQuality(bHit ? new AzElRange(tgt.Position).Range : _rRange, rAz, rEl,
					bHit ? 100 - 50 * rMiss / c_rDefaultCapture : 0);
			}
			Event(ClrCode.StareScanData, data);
		}

		/// <summary>
		/// The charts the instrument streams, from the range the beam sees (a target, or the focus
		/// range with no target and a low signal): the IR power spectrum, a noise floor near -90 dB
		/// over 0..60 m of range (as beat frequency) with a 40 dB peak at that range, the x label
		/// carrying it, "Frequency kHz (r m)"; the IF waveform at the beat against signal 1's LO,
		/// sampled at 25 MHz over the decimation; the focus stage's step response from the near
		/// focus limit to the range; and the IF's instantaneous frequency over the up and down
		/// sweeps, rippling by the linearity error.
		/// </summary>
		private TxnClrChart[] Charts()
		{
			bool bHit;
			double rRange = BeamRange(out bHit);
			SetMixingFreqs(rRange);
			double rBeat = Math.Abs(c_rMHzPerMetre * rRange - _sigProc.Sig1MixingFreq);
			double rRate = c_rSampleMHz / Math.Max(1u, _sigProc.Decimation);
			CfgLinearization lin = _configs[ConfigType.Linearization] as CfgLinearization;
			double rLin = (lin != null && !double.IsNaN(lin.CurrentError)) ? lin.CurrentError : InitialLinearity;
			return new TxnClrChart[] {
				Chart("IR Power (P-U)", string.Format(CultureInfo.InvariantCulture, "Frequency kHz ({0:F3} m)", rRange), "Power dB",
					i => c_rChartMaxRange * i / c_nChartBins * c_rKHzPerMetre,
					i => -90.0 + 2.0 * Math.Sin(0.7 * i) + (bHit ? 40.0 * Math.Exp(-Math.Pow((c_rChartMaxRange * i / c_nChartBins - rRange) / 0.3, 2)) : 0)),
				Chart("Waveform", "Time us", "Amplitude V", i => i / rRate,
					i => (bHit ? 1.0 : 0.01) * Math.Cos(2 * Math.PI * rBeat * i / rRate)),
				Chart("Step Response", "Time ms", "Focus m", i => 0.2 * i,
					i => _rMinFocus + (rRange - _rMinFocus) * (1 - Math.Exp(-0.2 * i / 8) * Math.Cos(0.2 * i / 2))),
				Chart("Up Sweep IFM", "Time us", "Frequency MHz", i => i / rRate,
					i => rBeat * (1 + rLin * Math.Sin(6 * Math.PI * i / c_nChartBins))),
				Chart("Down Sweep IFM", "Time us", "Frequency MHz", i => i / rRate,
					i => rBeat * (1 - rLin * Math.Sin(6 * Math.PI * i / c_nChartBins))) };
		}

		private static TxnClrChart Chart(string strTitle, string strXLabel, string strYLabel, Func<int, double> x, Func<int, double> y)
		{
			TxnClrChart chart = new TxnClrChart();
			chart.Title = strTitle;
			chart.XLabel = strXLabel;
			chart.YLabel = strYLabel;
			chart.AutoScale = true;
			chart.ChartType = ChartType.XY;
			chart.X = new float[c_nChartBins];
			chart.Y = new float[c_nChartBins];
			for (int i = 0; i < c_nChartBins; i++)
			{
				chart.X[i] = (float)x(i);
				chart.Y[i] = (float)y(i);
			}
			return chart;
		}

		#region Connection

		/// <summary>
		/// Announces the instrument and serves one client at a time until Stop is called.
		/// </summary>
		public void Run()
		{
			_lsnCommand = new TcpListener(IPAddress.Loopback, _nPort);
			_lsnReply = new TcpListener(IPAddress.Loopback, _nPort + 1);
			_lsnCommand.Start();
			_lsnReply.Start();

			Thread threadAnnounce = new Thread(Announce);
			threadAnnounce.IsBackground = true;
			threadAnnounce.Start();
			Console.WriteLine("Laser radar stand-in '{0}' on 127.0.0.1 ports {1} and {2}, {3} scene target(s)",
				_strHostName, _nPort, _nPort + 1, _scene.Targets.Count);

			while (!_bStop)
			{
				Socket sockCommand, sockReply;
				try
				{
					sockCommand = _lsnCommand.AcceptSocket();
					sockReply = _lsnReply.AcceptSocket();
				}
				catch (SocketException)
				{
					break;
				}
				Serve(sockCommand, sockReply);
			}
		}

		public void Stop()
		{
			_bStop = true;
			if (_lsnCommand != null)
				_lsnCommand.Stop();
			if (_lsnReply != null)
				_lsnReply.Stop();
		}

		private void Serve(Socket sockCommand, Socket sockReply)
		{
			Console.WriteLine("Client connected from {0}", sockCommand.RemoteEndPoint);
			lock (_lockSend)
				_sockReply = sockReply;
			TransactionParser parser = new TransactionParser();
			parser.OnParsedTransaction += delegate(object sender, TxnEventArgs e) { Dispatch(e.Txn); };
			parser.Stream = new NetworkStream(sockCommand);

			// Connection.Connect records the end point only after its receive thread starts, so
			// the connect update waits a little.
			Thread.Sleep(200);
			try
			{
				Event(ClrCode.UpdateConnected, new TxnUnknown());
				DateTime tmChart = DateTime.MinValue;
				while (!_bStop)
				{
					if ((DateTime.Now - tmChart).TotalMilliseconds >= c_nChartPeriod)
					{
						tmChart = DateTime.Now;
						foreach (TxnClrChart chart in Charts())
							Event(ClrCode.ChartDataAvailable, chart);
					}
					if (!sockCommand.Poll(200000, SelectMode.SelectRead))
						continue;
					if (sockCommand.Available == 0)
						break; // the client closed the connection
					parser.DataAvailable();
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Connection ended: {0}", ex.Message);
			}
			lock (_lockSend)
				_sockReply = null;
			sockCommand.Close();
			sockReply.Close();
			Console.WriteLine("Client disconnected");
		}

		/// <summary>
		/// Announces the instrument to listeners on this machine once a second.
		/// </summary>
		private void Announce()
		{
			using (Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
			{
				IPEndPoint ipep = new IPEndPoint(IPAddress.Loopback, c_nUdpListenerPort);
				byte[] packet = new ClrHost(IPAddress.Loopback, _nPort, _strHostName, HostType.Available).ToBytes();
				while (!_bStop)
				{
					try
					{
						sock.SendTo(packet, ipep);
					}
					catch (SocketException)
					{
						// nobody listening yet
					}
					Thread.Sleep(1000);
				}
			}
		}

		#endregion
	}
}
