/*
 * Turns method calls into scanner transactions and turns the replies into typed .NET events, all
 * through one Session. Each command method first runs PreconditionCheck, then builds a
 * ClrTransaction with the right ClrCode and payload and hands it to the session. Most commands
 * return an int that is either the session's transaction id or a ClrError cast to int; the Block
 * variants wait for the reply and return a ClrError. Replies come back through
 * OnReceivedTransaction, which Init subscribes to the session, and are dispatched by ClrCode and,
 * for measurements, by target type. The PVI-style requests share one reply type, so m_PVIRouting
 * records which of them was called last, and the dispatcher reads it to pick the event.
 */
using System;
using System.Resources;
using System.Reflection;
using Ralronix.CLR.Core;
using Ralronix.CLR.Comm;
using ArcSecond.Gemini.MathLibCS;

namespace Ralronix.CLR.Controller
{
	public class ClrController
	{
		/// <summary>
		/// Raised for every received transaction, whatever its code. It fires after the specific
		/// event, so it also covers codes that have no case of their own, such as StartGroup, Stop
		/// or GetSelfTestConsts.
		/// </summary>
		public event EventHandler<EventArgsClrTxn> OnClrTransaction;
		public event EventHandler<ClrEventArgsTxn<TxnClrFocusLimits>> OnFocusLimits;
		public event EventHandler<ClrEventArgsTxn<TxnClrPosition>> OnPosition;
		public event EventHandler<ClrEventArgsTxn<TxnClrChart>> OnUpdateChart;
		public event EventHandler<ClrEventArgsTxn<TxnClrScanData>> OnScanData;
		public event EventHandler<ClrEventArgsTxn<TxnClrStareScanData>> OnStareScanData;
		public event EventHandler<ClrEventArgs> OnScanDone;
		public event EventHandler<ClrEventArgs> OnGroupDone;
		public event EventHandler<ClrEventArgsTxn<TxnClrLinearization>> OnLinearizationUpdate;
		public event EventHandler<ClrEventArgsTxn<TxnClrLinearization>> OnLinearization;
		public event EventHandler<ClrEventArgsTxn<TxnClrConfiguration>> OnConfiguration;
		public event EventHandler<ClrEventArgsTxn<TxnConfigIds>> OnConfigIds;
		public event EventHandler<ClrEventArgs> OnHomed;
		public event EventHandler<ClrEventArgs> OnShutdownComplete;
		public event EventHandler<ClrEventArgsTxn<TxnLaserIntensity>> OnRedLaserIntensity;
		public event EventHandler<ClrEventArgsTxn<TxnClrEnableRedLaserFocus>> OnEnableRedLaserFocus;
		public event EventHandler<ClrEventArgsTxn<TxnClrSectionCut>> OnSectionCutDone;
		public event EventHandler<ClrEventArgsTxn<TxnClrMeasure<MeasureInputParmsPatternMetrology, MeasureAuxUserPatternMetrologyData>>> OnUserPatternMetrologyDone;
		public event EventHandler<ClrEventArgsTxn<TxnClrMeasure<MeasureInputParmsTape, MeasureAuxTapeData>>> OnTrackTapeDone;
		public event EventHandler<ClrEventArgsTxn<TxnClrMeasure>> OnMeasuredToolingBall;
		public event EventHandler<ClrEventArgsTxn<TxnClrMeasureTrihedral>> OnMeasuredTrihedral;
		public event EventHandler<ClrEventArgsTxn<TxnClrMeasure>> OnMeasuredMirror;
		public event EventHandler<ClrEventArgsTxn<TxnClrMeasure>> OnMeasuredReferenceArm;
		public event EventHandler<ClrEventArgsTxn<TxnClrMeasure>> OnMeasuredStare;
		public event EventHandler<ClrEventArgsTxn<TxnClrMeasure>> OnMeasuredEdge;
		public event EventHandler<ClrEventArgsTxn<TxnClrMeasure>> OnMeasuredEdgeSearch;
		public event EventHandler<ClrEventArgsTxn<TxnClrMeasure>> OnMeasuredHole;
		public event EventHandler<ClrEventArgsTxn<TxnClrMeasure>> OnMeasuredPVI;
		public event EventHandler<ClrEventArgsTxn<TxnClrMeasure>> OnMeasuredRetroreflector;
		public event EventHandler<ClrEventArgsTxn<TxnClrMeasure>> OnMeasuredSurfacePatch;
		public event EventHandler<ClrEventArgsTxn<TxnClrMeasure>> OnMeasuredSVIntersection;
		public event EventHandler<ClrEventArgsTxn<TxnClrMeasure>> OnMeasuredSurface;
		public event EventHandler<ClrEventArgsTxn<TxnClrSigProc>> OnSigProc;
		public event EventHandler<ClrEventArgsTxn<TxnClrEnvironment>> OnEnvironment;
		public event EventHandler<ClrEventArgsTxn<TxnClrExtProbes>> OnExtProbes;
		public event EventHandler<ClrEventArgs> OnStop;
		public event EventHandler<ClrEventArgsTxn<TxnClrCameraFocus>> OnCameraFocus;
		public event EventHandler<ClrEventArgsTxn<TxnClrCameraZoom>> OnCameraZoom;
		public event EventHandler<ClrEventArgsTxn<TxnClrCameraZoomFactor>> OnCameraZoomFactor;
		public event EventHandler<ClrEventArgsTxn<TxnClrCameraAutoFocus>> OnCameraAutoFocusEnable;
		public event EventHandler<ClrEventArgsTxn<TxnClrScannerInfo>> OnScannerInfo;
		public event EventHandler<ClrEventArgsTxn<TxnClrFocusStage>> OnSetActiveFocus;
		public event EventHandler<ClrEventArgsTxn<TxnClrFocusStage>> OnFocusStage;
		public event EventHandler<ClrEventArgsTxn<TxnVersion>> OnVersion;
		/// <summary>
		/// Raised only for chart transactions whose title equals SNRCalculator.CHART_NAME_FFT. The
		/// arguments come from SNRCalculator.CalcSNR, not from the transaction.
		/// </summary>
		public event EventHandler<SNREventArgs> OnSNRUpdate;

        /// <summary>
        /// Filled during Init from the local executable directory and from the assemblies in the
        /// session preferences; exposed read-only through the TargetCatalog property.
        /// </summary>
        private TargetCatalog _targCatalog = new TargetCatalog();
		#region Controller Methods

		/// <summary>
		/// Creates a private Session. Init must run after _sess is assigned, because it subscribes
		/// to the session's event and reads its Prefs.
		/// </summary>
		public ClrController()
		{
			_sess = new Ralronix.CLR.Comm.Session();
			Init();
		}

		/// <summary>
		/// Shares a caller-supplied session. Init adds a handler each time, so every controller
		/// built on the same session raises its own events for every reply the session receives.
		/// </summary>
		public ClrController(Ralronix.CLR.Comm.Session sess)
		{
			_sess = sess;
			this.Init();
		}

		/// <summary>
		/// Maps a ClrError to its message in the assembly's Properties.Resources, keyed by the enum
		/// member name. Returns an empty string, never null, when no entry exists under any name
		/// for that value.
		/// </summary>
		public static string ErrorLookup(ClrError err)
		{    
            // Created on first use and cached in a static field, so every ClrController instance
            // shares one ResourceManager.
            if (s_resources == null)
            {
                s_resources = new ResourceManager(
                    "Ralronix.CLR.Controller.Properties.Resources", typeof(ClrController).Assembly);
            }
            
            // ResourceManager.GetString returns null when no resource has this key, which is what
            // the alias loop below tests for.
            string msg = s_resources.GetString(err.ToString());
            // Names that share a value are aliases; the entry may be under another of them.
            foreach (string name in Enum.GetNames(typeof(ClrError)))
                if (msg == null && Enum.Parse(typeof(ClrError), name).Equals(err))
                    msg = s_resources.GetString(name);
            // Callers such as the ToolingBall quality check and ExitReady put this text straight
            // into error objects, so a missing entry yields "" rather than null.
            if (msg == null)
                return "";

            return msg;
		}
        
		/// <summary>
		/// Wires the controller to the session and fills the target catalog. Called from both
		/// constructors.
		/// </summary>
		private void Init()
		{
			// Every transaction the session reports, replies to blocking sends included if the
			// session raises them, passes through OnReceivedTransaction.
			_sess.OnReceivedTransaction += new EventHandler<TxnEventArgs>(OnReceivedTransaction);
			if(_sess.Prefs.Targets_AutoLoadAllTargetsInExeDir)
			    _targCatalog.LoadLocalTargets();

            // Each entry in the preference list is passed to LoadTargetsInAssembly in list order.
            // This runs after the optional auto-load from the executable directory.
            foreach(string s in _sess.Prefs.Targets_DllLoadList)
			    _targCatalog.LoadTargetsInAssembly(s);
		}
        #endregion

		#region Properties
		public TargetCatalog TargetCatalog { get { return _targCatalog; } }
		/// <summary>
		/// Returns the session given to or created by the constructor, so callers can reach
		/// preferences, connection state and StopAll directly.
		/// </summary>
		public Session Session { get { return _sess; } }
		#endregion

		#region Callbacks

		/// <summary>
		/// Fans each received transaction out to at most one specific event, chosen by ClrCode and
		/// sometimes by target type or payload type, then raises OnClrTransaction. Codes with no
		/// case raise only OnClrTransaction.
		/// </summary>
		private void OnReceivedTransaction(object sender, TxnEventArgs e)
		{
			// Mostly boilerplate dispatching of transactions to events.

			switch (e.Txn.ClrCode)
			{
				// Measure replies arrive in several generic payload forms. Each form is unwrapped
				// to its TxnClrMeasure base only to read TargetType and Quality; the events
				// themselves are built from the original e.Txn.
				case ClrCode.Measure:
				{
					TxnClrMeasure txnMeasure = null;
					if (e.Txn is ClrTransaction<TxnClrMeasure>)
						txnMeasure = ((ClrTransaction<TxnClrMeasure>)e.Txn).Transaction;
					else if (e.Txn is ClrTransaction<TxnClrMeasureTrihedral>)
						txnMeasure = ((ClrTransaction<TxnClrMeasureTrihedral>)e.Txn).Transaction;
					else if (e.Txn is ClrTransaction<TxnClrMeasure<MeasureInputParmsScanlines, MeasureSpiralData>>)
						txnMeasure = ((ClrTransaction<TxnClrMeasure<MeasureInputParmsScanlines, MeasureSpiralData>>)e.Txn).Transaction;
					else if (e.Txn is ClrTransaction<TxnClrMeasure<MeasureInputParmsPatternMetrology, MeasureAuxUserPatternMetrologyData>>)                        
						txnMeasure = ((ClrTransaction<TxnClrMeasure<MeasureInputParmsPatternMetrology, MeasureAuxUserPatternMetrologyData>>)e.Txn).Transaction;

					// txnMeasure stays null when the transaction is none of the four generic forms
					// tested above (an error reply, say); it then raises no specific event, like
					// target types with no case, though OnClrTransaction still fires below.
					switch (txnMeasure != null ? txnMeasure.TargetType : (TargetType)(-1))
					{
						// A tooling-ball quality below 50 is treated as a failed measurement. The
						// error code is Quality minus 100 cast to ClrError; for example, a Quality
						// of 30 gives (int)(30 - 100) = -70, which is then looked up for its text.
						case TargetType.ToolingBall:
						{
							ClrEventArgsTxn<TxnClrMeasure> args = new ClrEventArgsTxn<TxnClrMeasure>(e.Txn);
							if (txnMeasure.Quality < 50)
							{
								// Marks the shared transaction object itself as failed, not just
								// these arguments. OnClrTransaction, raised after this switch from
								// the same e.Txn, therefore also sees Success false.
								e.Txn.Success = false;
								args.Success = false;
								ClrError err = (ClrError)(int)(txnMeasure.Quality - 100);
								args.Error = new TxnError(err, ErrorLookup(err));
							}
							if (OnMeasuredToolingBall != null)
								OnMeasuredToolingBall(this, args);
						}
						break;
						// The arguments are typed for the TxnClrMeasureTrihedral payload, unlike
						// the other target types here, which use the plain TxnClrMeasure form.
						case TargetType.Trihedral:
						{
							if (OnMeasuredTrihedral != null)
								OnMeasuredTrihedral(this,
                                    new ClrEventArgsTxn<TxnClrMeasureTrihedral>(e.Txn));
						}
						break;
						case TargetType.Mirror:
						{
							if (OnMeasuredMirror != null)
								OnMeasuredMirror(this, new ClrEventArgsTxn<TxnClrMeasure>(e.Txn));
						}
						break;
						case TargetType.ReferenceArm:
						{
							if (OnMeasuredReferenceArm != null)
								OnMeasuredReferenceArm(this,
                                    new ClrEventArgsTxn<TxnClrMeasure>(e.Txn));
						}
						break;
						case TargetType.Stare:
						{
							if (OnMeasuredStare != null)
								OnMeasuredStare(this, new ClrEventArgsTxn<TxnClrMeasure>(e.Txn));
						}
						break;
						case TargetType.SVIntersection:
						{
							if (OnMeasuredSVIntersection != null)
								OnMeasuredSVIntersection(this, 
                                    new ClrEventArgsTxn<TxnClrMeasure>(e.Txn));
						}
						break;
						case TargetType.RetroReflector:
						{
							if (OnMeasuredRetroreflector != null)
								OnMeasuredRetroreflector(this, 
                                    new ClrEventArgsTxn<TxnClrMeasure>(e.Txn));
						}
						break;
						// Both surface target types, as accepted by MeasureSurfaceEx, report
						// through the same OnMeasuredSurface event.
						case TargetType.Surface:
						case TargetType.SurfaceEx:
						{
							if (OnMeasuredSurface != null)
								OnMeasuredSurface(this, 
                                    new ClrEventArgsTxn<TxnClrMeasure>(e.Txn));
						}
						break;
						// A spiral measurement completes as a scan. It raises OnScanDone, the same
						// event Scanline and Radial replies raise, rather than a measure event.
						case TargetType.Spiral:
						{
							if (OnScanDone != null)
								OnScanDone(this, new ClrEventArgs(e.Txn));
						}
						break;
						// Raised with the fully typed pattern-metrology arguments, matching the
						// payload MeasureUserPatternMetrology sends.
						case TargetType.UserPatternMetrology:
						{
							if (OnUserPatternMetrologyDone != null)
								OnUserPatternMetrologyDone(this,
                                    new ClrEventArgsTxn<TxnClrMeasure<MeasureInputParmsPatternMetrology, MeasureAuxUserPatternMetrologyData>>(e.Txn));
						}
						break;

					}
				}
				break;
				// Only two MeasureEdge payload forms are recognised: the plain TxnClrMeasure form,
				// routed by target type, and the tape form. Any other form raises only
				// OnClrTransaction.
				case ClrCode.MeasureEdge:
				{
					if (e.Txn is ClrTransaction<TxnClrMeasure>)
					{
						TxnClrMeasure txnMeasure = ((ClrTransaction<TxnClrMeasure>)e.Txn).Transaction;
						switch (txnMeasure.TargetType)
						{
							case TargetType.Edge:
							{
								if (OnMeasuredEdge != null)
									OnMeasuredEdge(this, new ClrEventArgsTxn<TxnClrMeasure>(e.Txn));
							}
							break;
							case TargetType.EdgeSearch:
							{
								if (OnMeasuredEdgeSearch != null)
									OnMeasuredEdgeSearch(this, 
                                        new ClrEventArgsTxn<TxnClrMeasure>(e.Txn));
							}
							break;
							case TargetType.Hole:
							{
								if (OnMeasuredHole != null)
									OnMeasuredHole(this, new ClrEventArgsTxn<TxnClrMeasure>(e.Txn));
							}
							break;
							// A PVI reply does not say which request produced it. m_PVIRouting
							// holds whichever of MeasurePVI, MeasureSVIntersection or
							// MeasureSurfacePointEnhanced was called last, so it decides the
							// event. Before any of them is called, the enum default PVI applies.
							case TargetType.PVI:
							{
								switch (m_PVIRouting)
								{
									case PVIRouting.PVI:
									{
										if (OnMeasuredPVI != null)
											OnMeasuredPVI(this, 
                                                new ClrEventArgsTxn<TxnClrMeasure>(e.Txn));
									}
										break;
									// SVI-routed PVI replies share OnMeasuredSVIntersection with
									// Measure-code replies of target type SVIntersection.
									case PVIRouting.SVI:
									{
										if (OnMeasuredSVIntersection != null)
											OnMeasuredSVIntersection(this, 
                                                new ClrEventArgsTxn<TxnClrMeasure>(e.Txn));
									}
										break;
									case PVIRouting.SurfacePointEnhanced:
									{
										if (OnMeasuredSurface != null)
											OnMeasuredSurface(this, 
                                                new ClrEventArgsTxn<TxnClrMeasure>(e.Txn));
									}
										break;
								}
							}
							break;
						}
					}
					else if (e.Txn is ClrTransaction<TxnClrMeasure<MeasureInputParmsTape, MeasureAuxTapeData>>)
					{
						if (OnTrackTapeDone != null)
							OnTrackTapeDone(this, 
                                new ClrEventArgsTxn<TxnClrMeasure<MeasureInputParmsTape, MeasureAuxTapeData>>(e.Txn));
					}
				}
				break;
				// Scanline and Radial replies both come from ScanLine, which picks the code from
				// the scan type. Here the session is passed on as sender instead of this, as in
				// the SectionCut and ExitReady cases.
				case ClrCode.Scanline:
				case ClrCode.Radial:
				{
					if (OnScanDone != null)
						OnScanDone(sender, new ClrEventArgs(e.Txn));
				}
				break;
				case ClrCode.Home:
				{	
					if (OnHomed != null)
						OnHomed(this, new ClrEventArgs(e.Txn));
				}
				break;
				case ClrCode.SectionCut:
				{
					if (OnSectionCutDone != null)
						OnSectionCutDone(sender, new ClrEventArgsTxn<TxnClrSectionCut>(e.Txn));
				}
				break;
				// Set and Get replies share one event. Listeners tell them apart by the
				// transaction's code, if they need to.
				case ClrCode.SetFocusLimits:
				case ClrCode.GetFocusLimits:
				{	
					if (OnFocusLimits != null)
						OnFocusLimits(this, new ClrEventArgsTxn<TxnClrFocusLimits>(e.Txn));
				}
				break;
				case ClrCode.Exit:
				{	
					if (OnShutdownComplete != null)
						OnShutdownComplete(this, new ClrEventArgs(e.Txn));
				}
				break;
				case ClrCode.Linearize:
				{	
					if (OnLinearization != null)
						OnLinearization(this, new ClrEventArgsTxn<TxnClrLinearization>(e.Txn));
				}
				break;
				case ClrCode.LinearizeDataAvailable:
				{	
					if (OnLinearizationUpdate != null)
						OnLinearizationUpdate(this, new ClrEventArgsTxn<TxnClrLinearization>(e.Txn));
				}
				break;
				// GetConfig and SetConfig replies both carry a TxnClrConfiguration and share
				// OnConfiguration.
				case ClrCode.GetConfig:
				case ClrCode.SetConfig:
				{	
					if (OnConfiguration != null)
						OnConfiguration(this, new ClrEventArgsTxn<TxnClrConfiguration>(e.Txn));
				}
				break;
				case ClrCode.GetConfigIds:
				{	
					if (OnConfigIds != null)
						OnConfigIds(this, new ClrEventArgsTxn<TxnConfigIds>(e.Txn));
				}
				break;
				case ClrCode.EndGroup:
				{	
					if (OnGroupDone != null)
						OnGroupDone(this, new ClrEventArgs(e.Txn));
				}
				break;
				// Intensity queries and changes share OnRedLaserIntensity.
				case ClrCode.GetRedLaserIntensity: 
				case ClrCode.SetRedLaserIntensity: 
				{	
					if (OnRedLaserIntensity != null)
						OnRedLaserIntensity(this, new ClrEventArgsTxn<TxnLaserIntensity>(e.Txn));
				}
				break;
				case ClrCode.SetEnableRedLaserFocus: 
				{	
					if (OnEnableRedLaserFocus != null)
						OnEnableRedLaserFocus(this, new ClrEventArgsTxn<TxnClrEnableRedLaserFocus>(e.Txn));
				}
				break;
				// The reply to GetSigProc/SetSigProc and later SigProcDataAvailable pushes reach
				// listeners through the same event.
				case ClrCode.SigProc:
				case ClrCode.SigProcDataAvailable:
				{
					if (OnSigProc != null)
						OnSigProc(this, new ClrEventArgsTxn<TxnClrSigProc>(e.Txn));
				}
				break;
				// Solicited environment readings and unsolicited data-available pushes are not
				// distinguished here.
				case ClrCode.GetEnvironment:
				case ClrCode.EnvironmentDataAvailable:
				{
					if (OnEnvironment != null)
						OnEnvironment(this, new ClrEventArgsTxn<TxnClrEnvironment>(e.Txn));
				}
				break;
				case ClrCode.GetExtProbes:
				case ClrCode.ExtProbesDataAvailable:
				{	
					if (OnExtProbes != null)
						OnExtProbes(this, new ClrEventArgsTxn<TxnClrExtProbes>(e.Txn));
				}
				break;
				// OnStop listeners always see ClrError.ExitScanner with its looked-up text,
				// whatever error the transaction carried. The arguments are only built and changed
				// when OnStop has a subscriber.
				case ClrCode.ExitReady:
				{
					if (OnStop != null)
					{ 
						ClrEventArgs args = new ClrEventArgs(e.Txn);
						args.Error.ErrorCode = ClrError.ExitScanner;
						args.Error.ErrorString = ErrorLookup(args.Error.ErrorCode);
						OnStop(sender, args);
					}
				}
				break;
				case ClrCode.SetCameraAutoFocusEnable:
				{
					if (OnCameraAutoFocusEnable != null)
						OnCameraAutoFocusEnable(this, new ClrEventArgsTxn<TxnClrCameraAutoFocus>(e.Txn));
				}
				break;
				case ClrCode.GetScannerInfo:
				{
					if (OnScannerInfo != null)
						OnScannerInfo(this, new ClrEventArgsTxn<TxnClrScannerInfo>(e.Txn));
				}
				break;
				case ClrCode.SetActiveFocus:
				{
					if (OnSetActiveFocus != null)
						OnSetActiveFocus(this, new ClrEventArgsTxn<TxnClrFocusStage>(e.Txn));
				}
				break;
				// Autofocus, explicit position commands, queries and position pushes all report
				// through OnPosition, matching the TxnClrPosition payload that AutoFocus,
				// SetPosition, MoveTo and MoveIncrement send.
				case ClrCode.Autofocus:
				case ClrCode.SetPosition: 
				case ClrCode.GetPosition: 
				case ClrCode.MoveTo:
				case ClrCode.MoveIncrement:
				case ClrCode.PositionDataAvailable: 
				{
					if (OnPosition != null)
						OnPosition(this, new ClrEventArgsTxn<TxnClrPosition>(e.Txn));
				}
				break;
				// Expects the payload to be ClrTransaction<TxnClrChart>. The direct cast throws
				// before any event is raised if it is not, and the cast runs even when nobody
				// listens.
				case ClrCode.ChartDataAvailable:
				{
					ClrTransaction<TxnClrChart> txnClrChart = (ClrTransaction<TxnClrChart>)e.Txn;

					// OnUpdateChart fires for every chart. The SNR event that follows is computed
					// only for the FFT-titled chart and uses the session preference NumSNRBins as
					// the bin count.
					if (OnUpdateChart != null)
						OnUpdateChart(this, new ClrEventArgsTxn<TxnClrChart>(e.Txn));

					// Send SNR statistics for the IR power distribution
					// to any listener with interest
					if (OnSNRUpdate != null && txnClrChart.Transaction.Title==SNRCalculator.CHART_NAME_FFT)
						OnSNRUpdate(this, SNRCalculator.CalcSNR(txnClrChart.Transaction.Y, txnClrChart.Transaction.XLabel, _sess.Prefs.NumSNRBins));
				}
				break;
				case ClrCode.ScanlineDataAvailable: 
				{
					if (OnScanData != null)
						OnScanData(this, new ClrEventArgsTxn<TxnClrScanData>(e.Txn));
				}
				break;
				case ClrCode.StareScanLineDataAvailable:
				{
					if (OnStareScanData != null)
						OnStareScanData(this, new ClrEventArgsTxn<TxnClrStareScanData>(e.Txn));
				}
				break;
				case ClrCode.SetCameraFocus:
				case ClrCode.GetCameraFocus:
				{
					if (OnCameraFocus != null)
						OnCameraFocus(this, new ClrEventArgsTxn<TxnClrCameraFocus>(e.Txn));
				}
				break;
				case ClrCode.SetCameraZoom:
				case ClrCode.GetCameraZoom:
				{
					if (OnCameraZoom != null)
						OnCameraZoom(this, new ClrEventArgsTxn<TxnClrCameraZoom>(e.Txn));
				}
				break;
				case ClrCode.SetCameraZoomFactor:
				{
					if (OnCameraZoomFactor != null)
						OnCameraZoomFactor(this, new ClrEventArgsTxn<TxnClrCameraZoomFactor>(e.Txn));
				}
				break;
				case ClrCode.FocusStage:
				case ClrCode.GetFocusStage:
				{
					if (OnFocusStage != null)
						OnFocusStage(this, new ClrEventArgsTxn<TxnClrFocusStage>(e.Txn));
				}
				break;
				case ClrCode.GetVersion:
				{
					if (OnVersion != null)
						OnVersion(this, new ClrEventArgsTxn<TxnVersion>(e.Txn));
				}
				break;
			}
			
			// Raised last, so every specific handler has run first, and any change made above,
			// such as the ToolingBall Success flag, is visible here.
			if (OnClrTransaction != null)
				OnClrTransaction(this, new EventArgsClrTxn(e.Txn));
		}
		#endregion

		#region User Command Methods

		/// <returns>Tid of transaction</returns>
		public int SetPosition(double rRange, double rAz, double rEl)
		{
			// When the precondition fails, the ClrError is returned cast to int in place of a
			// transaction id. Callers tell the two apart only by value.
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnClrPosition> txnClrPosition = new ClrTransaction<TxnClrPosition>(ClrCode.SetPosition);
			txnClrPosition.Transaction.Set(rRange, rAz, rEl);
			// The compensation flags are read from the session preferences at send time, so a
			// preference change affects only later commands.
			txnClrPosition.Transaction.Compensation = _sess.Prefs.Compensations;
			return _sess.SendTxn(txnClrPosition);
		}

		/// <returns>error code</returns>
		public Ralronix.CLR.Core.ClrError SetPositionBlock(double rRange, double rAz, double rEl)
		{
			// Same request as SetPosition, but waits for the reply and returns a ClrError instead
			// of a transaction id.
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return err;

			ClrTransaction<TxnClrPosition> txnClrPosition = new ClrTransaction<TxnClrPosition>(ClrCode.SetPosition);
			txnClrPosition.Transaction.Set(rRange, rAz, rEl);
			txnClrPosition.Transaction.Compensation = _sess.Prefs.Compensations;

			// A null reply is reported as Timeout, a TxnError reply as its own code, and any reply
			// that is neither an error nor a position as WrongTransaction.
			ClrTransaction txn = _sess.SendTxnBlock(txnClrPosition);
			if (txn == null)
				return ClrError.Timeout;
			if (txn is ClrTransaction<TxnError>)
			{
				TxnError txnErr = ((ClrTransaction<TxnError>)txn).Transaction;
				return txnErr.ErrorCode;
			}
			else if (txn is ClrTransaction<TxnClrPosition>)
			{
				ClrTransaction<TxnClrPosition> txnPos = (ClrTransaction<TxnClrPosition>)txn;
				rRange = txnPos.Transaction.Range;
				rAz = txnPos.Transaction.Az;
				rEl = txnPos.Transaction.El;
				return ClrError.NoError;
			}
			else
				return ClrError.WrongTransaction;
		}

		/// <returns>Tid of transaction</returns>
		public int MoveIncrement(double rDeltaAz, double rDeltaEl)
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnClrPosition> txnClrPosition = 
				new ClrTransaction<TxnClrPosition>(ClrCode.MoveIncrement);
			// Uses the two-argument Set overload with only the azimuth and elevation deltas; no
			// range is given.
			txnClrPosition.Transaction.Set(rDeltaAz, rDeltaEl);
			txnClrPosition.Transaction.Compensation = _sess.Prefs.Compensations;
			return _sess.SendTxn(txnClrPosition);
		}

		/// <returns>Tid of transaction</returns>
		public int MoveTo(double rAz, double rEl)
		{
			// Delegates with a speed of 0 to the three-argument overload.
			return this.MoveTo(rAz, rEl, 0);
		}

        /// <returns>Tid of transaction</returns>
		public int MoveTo(double rAz, double rEl, double rSpeed)
		{
			// Absolute move to azimuth and elevation. Unlike SetPosition, no range is sent; the
			// speed goes in the payload's Speed field.
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnClrPosition> txnClrPosition = new ClrTransaction<TxnClrPosition>(ClrCode.MoveTo);
			txnClrPosition.Transaction.Az = rAz;
			txnClrPosition.Transaction.El = rEl;
            txnClrPosition.Transaction.Speed = rSpeed;
			txnClrPosition.Transaction.Compensation = _sess.Prefs.Compensations;
			return _sess.SendTxn(txnClrPosition);
		}

		/// <returns>Error code</returns>
		public ClrError MoveToBlock(double rAz, double rEl, double rSpeed)
		{
			// Blocking form of MoveTo. It maps replies to ClrError the same way SetPositionBlock
			// does.
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return err;

			ClrTransaction<TxnClrPosition> txnClrPosition = new ClrTransaction<TxnClrPosition>(ClrCode.MoveTo);
			txnClrPosition.Transaction.Az = rAz;
			txnClrPosition.Transaction.El = rEl;
            txnClrPosition.Transaction.Speed = rSpeed;
			txnClrPosition.Transaction.Compensation = _sess.Prefs.Compensations;

			// Null means no reply arrived in time.
			ClrTransaction txn = _sess.SendTxnBlock(txnClrPosition);
			if (txn == null)
				return ClrError.Timeout;
			if (txn is ClrTransaction<TxnError>)
			{
				TxnError txnErr = ((ClrTransaction<TxnError>)txn).Transaction;
				return txnErr.ErrorCode;
			}
			else if (txn is ClrTransaction<TxnClrPosition>)
			{
				ClrTransaction<TxnClrPosition> txnPos = (ClrTransaction<TxnClrPosition>)txn;
				rAz = txnPos.Transaction.Az;
				rEl = txnPos.Transaction.El;
				return ClrError.NoError;
			}

			return ClrError.WrongTransaction;
		}


		/// <returns>Tid of transaction</returns>
		public int GetPosition()
		{
			// Requests the current position. The reply reaches listeners through OnPosition.
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnClrPosition> txnClrPosition = new ClrTransaction<TxnClrPosition>(ClrCode.GetPosition);
			txnClrPosition.Transaction.Init();
			txnClrPosition.Transaction.Compensation = _sess.Prefs.Compensations;
			return _sess.SendTxn(txnClrPosition);
		}

		/// <returns>Error code</returns>
		public ClrError GetPositionBlock(out double rRange, out double rAz, out double rEl)
		{
			// The out parameters must be set on every path, so they are zeroed first. Every early
			// return, timeout or error leaves them at 0.
			rRange =  rAz = rEl = 0;
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return err;

			ClrTransaction<TxnClrPosition> txnClrPosition = new ClrTransaction<TxnClrPosition>(ClrCode.GetPosition);
			txnClrPosition.Transaction.Init();
			txnClrPosition.Transaction.Compensation = _sess.Prefs.Compensations;

			// Only a TxnClrPosition reply fills the outputs; every other path keeps the zeros set
			// above.
			ClrTransaction txn = _sess.SendTxnBlock(txnClrPosition);
			if (txn == null)
				return ClrError.Timeout;
			if (txn is ClrTransaction<TxnError>)
			{
				TxnError txnErr = ((ClrTransaction<TxnError>)txn).Transaction;
				return txnErr.ErrorCode;
			}
			else if (txn is ClrTransaction<TxnClrPosition>)
			{
				ClrTransaction<TxnClrPosition> txnPos = (ClrTransaction<TxnClrPosition>)txn;
				rRange = txnPos.Transaction.Range;
				rAz = txnPos.Transaction.Az;
				rEl = txnPos.Transaction.El;
				return ClrError.NoError;
			}

			return ClrError.WrongTransaction;
		}

		/// <returns>Error code</returns>
		public int SetActiveFocus(LaserType lt)
		{
			// Sends only the laser type; the reply is raised as OnSetActiveFocus.
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnClrFocusStage> txnClrFocusStage = 
				new ClrTransaction<TxnClrFocusStage>(ClrCode.SetActiveFocus);
			txnClrFocusStage.Transaction.LaserType = lt;
			return _sess.SendTxn(txnClrFocusStage);
		}

		/// <returns>Error code</returns>
		public int AutoFocus()
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;
			
			ClrTransaction<TxnClrPosition> txnClrPosition = new ClrTransaction<TxnClrPosition>(ClrCode.Autofocus);
			// Unlike the other commands, the compensation here is a fixed pair of flags rather
			// than the session preference.
			txnClrPosition.Transaction.Compensation =  Compensation.ScannerFractionality | Compensation.GravitationalDeflection;
			return _sess.SendTxn(txnClrPosition);
		}

		/// <returns>Tid of transaction</returns>
		public int SetFocusLimits(double rMinLimit, double rMaxLimit)
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnClrFocusLimits> txnClrFocusLimits = 
				new ClrTransaction<TxnClrFocusLimits>(ClrCode.SetFocusLimits);
			txnClrFocusLimits.Transaction.MinLimit = rMinLimit;
			txnClrFocusLimits.Transaction.MaxLimit = rMaxLimit;
			return _sess.SendTxn(txnClrFocusLimits);
		}

		/// <returns>Tid of transaction</returns>
		public int GetFocusLimits()
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnClrFocusLimits> txnClrFocusLimits = new ClrTransaction<TxnClrFocusLimits>(ClrCode.GetFocusLimits);
			return _sess.SendTxn(txnClrFocusLimits);
		}

		/// <returns>Tid of transaction</returns>
		public int GetCameraFocus()
		{
			// Sends a code-only request through GenericTransaction; the reply raises
			// OnCameraFocus.
			return GenericTransaction(ClrCode.GetCameraFocus);
		}

		/// <returns>Tid of transaction</returns>
		public int SetCameraFocus(double rCameraFocus)
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			// The focus value goes in the payload's CameraFocus field; the reply shares
			// OnCameraFocus with GetCameraFocus.
			ClrTransaction<TxnClrCameraFocus> txnClrCameraFocus = 
				new ClrTransaction<TxnClrCameraFocus>(ClrCode.SetCameraFocus);
			txnClrCameraFocus.Transaction.CameraFocus = rCameraFocus;
			return _sess.SendTxn(txnClrCameraFocus);
		}

		/// <returns>Tid of transaction</returns>
		public int GetCameraZoom()
		{
			return GenericTransaction(ClrCode.GetCameraZoom);
		}

		/// <returns>Tid of transaction</returns>
		public int SetCameraZoom(double rCameraZoom)
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			// Set and Get zoom replies both raise OnCameraZoom.
			ClrTransaction<TxnClrCameraZoom> txnClrCameraZoom = 
				new ClrTransaction<TxnClrCameraZoom>(ClrCode.SetCameraZoom);
			txnClrCameraZoom.Transaction.CameraZoom = rCameraZoom;
			return _sess.SendTxn(txnClrCameraZoom);
		}

		/// <returns>Tid of transaction</returns>
		public int SetCameraAutoFocusEnable(bool bEnable)
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnClrCameraAutoFocus> txn = 
                new ClrTransaction<TxnClrCameraAutoFocus>(ClrCode.SetCameraAutoFocusEnable);
			txn.Transaction.AutoFocusEnabled = bEnable;
			return _sess.SendTxn(txn);
		}

		/// <returns>Tid of transaction</returns>
		public int GetConfig(ConfigType ct, bool bUseCache)
		{
			// The payload's File flag is the inverse of bUseCache: bUseCache true sends File
			// false, and false sends File true.
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnClrConfiguration> txn = new ClrTransaction<TxnClrConfiguration>(
                ClrCode.GetConfig);
			txn.Transaction.Type = ct;
			txn.Transaction.File = !bUseCache;
			return _sess.SendTxn(txn);
		}

		/// <returns>Tid of transaction</returns>
		public int SetConfig(CfgObj cfg, bool bUseCache)
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;
			
			ClrTransaction<TxnClrConfiguration> txn = 
				new ClrTransaction<TxnClrConfiguration>(ClrCode.SetConfig);
			txn.Transaction.ConfigData = cfg;
			// The type is taken from the configuration object itself, so it cannot disagree with
			// the data. A null cfg throws NullReferenceException here.
			txn.Transaction.Type = cfg.ConfigType;
			txn.Transaction.File = !bUseCache;
			return _sess.SendTxn(txn);
		}

		/// <returns>Tid of transaction</returns>
		public int GetConfigIds()
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			// Request with an empty TxnConfigIds payload; the reply raises OnConfigIds.
			ClrTransaction<TxnConfigIds> txn = new ClrTransaction<TxnConfigIds>(
                ClrCode.GetConfigIds);
			return _sess.SendTxn(txn);
		}

		/// <returns>Tid of transaction</returns>
		public int StartGroup()
		{
			// Opens a group. While the session reports InGroup, PreconditionCheck lets commands
			// through even when the session is busy.
			return GenericTransaction(ClrCode.StartGroup);
		}

		/// <returns>Tid of transaction</returns>
		public int EndGroup()
		{
			// Skips PreconditionCheck, so a group can be closed while the session is busy. Unlike
			// the other commands, a lost connection throws instead of returning
			// ClrError.Disconnected.
			if (!_sess.Connection.Connected)
				throw new Exception("Not connected!");

			ClrTransaction<TxnUnknown> txn = new ClrTransaction<TxnUnknown>(
                ClrCode.EndGroup);
			return _sess.SendTxn(txn);
		}

		/// <returns>Tid of transaction</returns>
		public int GetRedLaserIntensity()
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			// Query with an empty intensity payload; the reply shares OnRedLaserIntensity with
			// SetRedLaserIntensity.
			ClrTransaction<TxnLaserIntensity> txn = new ClrTransaction<TxnLaserIntensity>(
                ClrCode.GetRedLaserIntensity);
			return _sess.SendTxn(txn);
		}

		/// <returns>Tid of transaction</returns>
		public int SetRedLaserIntensity(int nVal)
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnLaserIntensity> txn = 
				new ClrTransaction<TxnLaserIntensity>(ClrCode.SetRedLaserIntensity);
			// The caller's value is sent unchanged; no range is enforced here.
			txn.Transaction.Intensity= nVal;
			return _sess.SendTxn(txn);
		}

		/// <returns>Tid of transaction</returns>
		public int GetVersion()
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			// The reply is raised as OnVersion.
			ClrTransaction<TxnVersion> txn = new ClrTransaction<TxnVersion>(ClrCode.GetVersion);
			return _sess.SendTxn(txn);
		}

		/// <returns>Tid of transaction</returns>
		public int HomeScanner()
		{
			// The reply raises OnHomed.
			return GenericTransaction(ClrCode.Home);
		}

		/// <returns>Tid of transaction</returns>
		public int ShutdownScanner()
		{
			// Sends the Exit code; the reply raises OnShutdownComplete, while a later ExitReady
			// raises OnStop.
			return GenericTransaction(ClrCode.Exit);
		}
        
		/// <returns>Tid of transaction</returns>
		public int GetScannerInfo()
		{
			// The reply raises OnScannerInfo.
			return GenericTransaction(ClrCode.GetScannerInfo);
		}
		
		/// <returns>Tid of transaction</returns>
		public int EnableRedLaserFocus(bool bEnable)
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;
			
			// The reply is raised as OnEnableRedLaserFocus.
			ClrTransaction<TxnClrEnableRedLaserFocus> txn = new
				ClrTransaction<TxnClrEnableRedLaserFocus>(ClrCode.SetEnableRedLaserFocus);
			txn.Transaction.Enable = bEnable;
			return _sess.SendTxn(txn);
		}

		/// <returns>Tid of transaction</returns>
		public int GetSigProc()
		{
			// Unlike most commands, no PreconditionCheck runs here or in SetSigProc, so the
			// request goes to the session whether or not it is connected or busy. Set false marks
			// it as a read.
			ClrTransaction<TxnClrSigProc> txn = 
				new ClrTransaction<TxnClrSigProc>(ClrCode.SigProc);
			txn.Transaction.Set = false;
			return _sess.SendTxn(txn);
		}

		/// <returns>Tid of transaction</returns>
		public int SetSigProc(TxnClrSigProc sig)
		{
			ClrTransaction<TxnClrSigProc> txn = 
				new ClrTransaction<TxnClrSigProc>(ClrCode.SigProc, sig);
			// Set is forced to true on the payload built from sig, so the caller's own setting of
			// that flag does not matter.
			txn.Transaction.Set = true;
			return _sess.SendTxn(txn);
		}

		/// <returns>Tid of transaction</returns>
		public int Linearize()
		{
			// Progress arrives as LinearizeDataAvailable (OnLinearizationUpdate) and completion as
			// Linearize (OnLinearization).
			return GenericTransaction(ClrCode.Linearize);
		}

		/// <returns>Tid of transaction</returns>
		public int GetSelfTestConstants()
		{
			// GetSelfTestConsts has no case in OnReceivedTransaction, so its reply surfaces only
			// through OnClrTransaction.
			return GenericTransaction(ClrCode.GetSelfTestConsts);
		}

		/// <returns>Tid of transaction</returns>
		public int GetEnvironment()
		{
			return GenericTransaction(ClrCode.GetEnvironment);
		}

		/// <returns>Tid of transaction</returns>
		public int GetExtProbes()
		{
			return GenericTransaction(ClrCode.GetExtProbes);
		}

		/// <returns>Tid of transaction</returns>
		public int MeasureToolingBall(double rRadius)
		{
			// The reply is raised as OnMeasuredToolingBall, after the quality check in
			// OnReceivedTransaction.
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnClrMeasure> txnClrMeasure = new ClrTransaction<TxnClrMeasure>(ClrCode.Measure);
			txnClrMeasure.Transaction.Init();
			txnClrMeasure.Transaction.TargetType = TargetType.ToolingBall;
			txnClrMeasure.Transaction.Radius = rRadius;
			txnClrMeasure.Transaction.Compensation = _sess.Prefs.Compensations;
			return _sess.SendTxn(txnClrMeasure);
		}

		/// <returns>error code</returns>
		public Ralronix.CLR.Core.ClrError MeasureToolingBallBlock(double rRadius, out double rRange, out double rAz, out double rEl, out double rQuality)
		{
			// The outputs are zeroed first so every failure path leaves them at 0. The reply's
			// Quality is returned as is; the under-50 check in OnReceivedTransaction is not
			// applied to this result.
			rRange = rAz = rEl = rQuality = 0;
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return err;

			ClrTransaction<TxnClrMeasure> txnClrMeasure = new ClrTransaction<TxnClrMeasure>(ClrCode.Measure);
			txnClrMeasure.Transaction.Init();
			txnClrMeasure.Transaction.TargetType = TargetType.ToolingBall;
			txnClrMeasure.Transaction.Radius = rRadius;
			txnClrMeasure.Transaction.Compensation = _sess.Prefs.Compensations;

			// The measured point comes from the first coordinate set (Range1/Az1/El1) of the
			// reply.
			ClrTransaction txn = _sess.SendTxnBlock(txnClrMeasure);
			if (txn == null)
				return ClrError.Timeout;
			if (txn is ClrTransaction<TxnError>)
			{
				TxnError txnErr = ((ClrTransaction<TxnError>)txn).Transaction;
				return txnErr.ErrorCode;
			}
			else if (txn is ClrTransaction<TxnClrMeasure>)
			{
				ClrTransaction<TxnClrMeasure> txnMeasure = (ClrTransaction<TxnClrMeasure>)txn;
				rRange = txnMeasure.Transaction.Range1;
				rAz = txnMeasure.Transaction.Az1;
				rEl = txnMeasure.Transaction.El1;
				rQuality = txnMeasure.Transaction.Quality;
				return ClrError.NoError;
			}
			return ClrError.WrongTransaction;
		}

		/// <returns>Error code</returns>
		public int MeasureTrihedral()
		{
			// Sends a plain TxnClrMeasure with the Trihedral target type under the Measure code.
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnClrMeasure> txnClrMeasure = 
				new ClrTransaction<TxnClrMeasure>(ClrCode.Measure);
			txnClrMeasure.Transaction.Init();
			txnClrMeasure.Transaction.TargetType = TargetType.Trihedral;
			txnClrMeasure.Transaction.Compensation = _sess.Prefs.Compensations;
			return _sess.SendTxn(txnClrMeasure);
		}

		/// <returns>Error code</returns>
		public int MeasureSpiralScan(
			double rLineSpacing, 
			double rPointSpacing, 
			double rRadialOffset, 
			double rStartAngle,
			double rTerminationRadius,
			int nStacking,
			bool bDoppler)
		{
			// The scan geometry goes in AuxData narrowed from double to float, so values lose
			// precision beyond float range and digits.
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnClrMeasure<MeasureInputParmsScanlines, MeasureSpiralData>> 
				txnClrMeasure = new ClrTransaction<TxnClrMeasure<MeasureInputParmsScanlines, MeasureSpiralData>>(ClrCode.Measure);
			txnClrMeasure.Transaction.Init();
			txnClrMeasure.Transaction.AuxData.LineSpacing = (float)rLineSpacing;
			txnClrMeasure.Transaction.AuxData.PointSpacing = (float)rPointSpacing;
			txnClrMeasure.Transaction.AuxData.RadialOffset = (float)rRadialOffset;
			txnClrMeasure.Transaction.AuxData.StartAngle = (float)rStartAngle;
			txnClrMeasure.Transaction.AuxData.TermRadius = (float)rTerminationRadius;
			// IsScan and the Spiral target type together make the reply complete through
			// OnScanDone rather than a measure event.
			txnClrMeasure.Transaction.AuxData.IsScan = true;
			txnClrMeasure.Transaction.TargetType = TargetType.Spiral;
			txnClrMeasure.Transaction.Compensation = _sess.Prefs.Compensations;
			txnClrMeasure.Transaction.InputParms.Stacking = nStacking;
            
            // The Doppler flag is sent as an integer target type: 1 when true, 0 when false.
            txnClrMeasure.Transaction.InputParms.TgtType = bDoppler ? 1 : 0;

			return _sess.SendTxn(txnClrMeasure);
		}
        
		/// <returns>Error code</returns>
		public int ScanLine(TxnClrScan scninfo)
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			// ScanDataModel.Normal selects the Scanline code; every other scan type selects
			// Radial. The caller's object becomes the payload, and both replies raise OnScanDone.
			ClrTransaction<TxnClrScan> txnClrScan = new ClrTransaction<TxnClrScan>(
				scninfo.ScanType == ScanDataModel.Normal ? ClrCode.Scanline : ClrCode.Radial, scninfo);
			return _sess.SendTxn(txnClrScan);
		}
        
		/// <returns>Error code</returns>
		public int MeasureMirror()
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnClrMeasure> txnClrMeasure = new ClrTransaction<TxnClrMeasure>(
				ClrCode.Measure);
			txnClrMeasure.Transaction.Init();
			txnClrMeasure.Transaction.TargetType = TargetType.Mirror;
			txnClrMeasure.Transaction.Compensation = _sess.Prefs.Compensations;
			return _sess.SendTxn(txnClrMeasure);
		}

		/// <returns>Error code</returns>
		public int MeasureReferenceArm()
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnClrMeasure> txnClrMeasure = new ClrTransaction<TxnClrMeasure>(
				ClrCode.Measure);
			txnClrMeasure.Transaction.Init();
			txnClrMeasure.Transaction.TargetType = TargetType.ReferenceArm;
			txnClrMeasure.Transaction.Compensation = _sess.Prefs.Compensations;
			return _sess.SendTxn(txnClrMeasure);
		}

		/// <returns>Error code</returns>
		public int MeasureStare()
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnClrMeasure> txnClrMeasure = new ClrTransaction<TxnClrMeasure>(
				ClrCode.Measure);
			txnClrMeasure.Transaction.Init();
			txnClrMeasure.Transaction.TargetType = TargetType.Stare;
			txnClrMeasure.Transaction.Compensation = _sess.Prefs.Compensations;
			return _sess.SendTxn(txnClrMeasure);
		}

		/// <returns>Error code</returns>
		public int MeasureEdge(
			double rRadius, 
			double rRange, 
			double rAz, 
			double rEl, 
			double rRange2, 
			double rAz2, 
			double rEl2)
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			// Edge, EdgeSearch, Hole, PVI and Tape all use the MeasureEdge code; the reply
			// dispatcher tells them apart by TargetType or payload form.
			ClrTransaction<TxnClrMeasure> txnClrMeasure =  new ClrTransaction<TxnClrMeasure>(
                ClrCode.MeasureEdge);
			txnClrMeasure.Transaction.Init();
			txnClrMeasure.Transaction.TargetType = TargetType.Edge;
			txnClrMeasure.Transaction.Radius = rRadius;
			txnClrMeasure.Transaction.Range1 = rRange;
			txnClrMeasure.Transaction.Az1 = rAz;
			txnClrMeasure.Transaction.El1 = rEl;
			txnClrMeasure.Transaction.Range2 = rRange2;
			txnClrMeasure.Transaction.Az2 = rAz2;
			txnClrMeasure.Transaction.El2 = rEl2;
			txnClrMeasure.Transaction.Compensation = _sess.Prefs.Compensations;
			return _sess.SendTxn(txnClrMeasure);
		}

		/// <returns>Error code</returns>
		public int MeasureEdgeSearch(
			double rRange, 
			double rAz, 
			double rEl, 
			double rRange2, 
			double rAz2, 
			double rEl2,
			double rTolerance,
			double rClearanceZone,
			int nStacking,
			int nMaxIter)
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			// Uses the MeasureInputParmsUser form so that tolerance, search radius, stacking and
			// iteration limit can be sent.
			ClrTransaction<TxnClrMeasure<MeasureInputParmsUser>> txnClrMeasure = 
				new ClrTransaction<TxnClrMeasure<MeasureInputParmsUser>>(ClrCode.MeasureEdge);
			txnClrMeasure.Transaction.Init();
			txnClrMeasure.Transaction.TargetType = TargetType.EdgeSearch;
			txnClrMeasure.Transaction.Range1 = rRange;
			txnClrMeasure.Transaction.Az1 = rAz;
			txnClrMeasure.Transaction.El1 = rEl;
			txnClrMeasure.Transaction.Range2 = rRange2;
			txnClrMeasure.Transaction.Az2 = rAz2;
			txnClrMeasure.Transaction.El2 = rEl2;
			txnClrMeasure.Transaction.Compensation = _sess.Prefs.Compensations;
			txnClrMeasure.Transaction.InputParms.Tolerance = rTolerance;
			// The clearance zone is carried in the SearchRadius field.
			txnClrMeasure.Transaction.InputParms.SearchRadius = rClearanceZone;
			txnClrMeasure.Transaction.InputParms.Stacking = nStacking;
            txnClrMeasure.Transaction.InputParms.MaxIter = nMaxIter;
			return _sess.SendTxn(txnClrMeasure);
		}

		/// <returns>Error code</returns>
		public int MeasureHole(
			double rRange1, 
			double rAz1, 
			double rEl1, 
			double rRange2, 
			double rAz2, 
			double rEl2, 
			double rRadius)
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			// Same layout as MeasureEdge, two points plus a radius, but with the Hole target type,
			// so the reply raises OnMeasuredHole.
			ClrTransaction<TxnClrMeasure> txnClrMeasure = new ClrTransaction<TxnClrMeasure>(
                ClrCode.MeasureEdge);
			txnClrMeasure.Transaction.Init();
			txnClrMeasure.Transaction.TargetType = TargetType.Hole;
			txnClrMeasure.Transaction.Radius = rRadius;
			txnClrMeasure.Transaction.Range1 = rRange1;
			txnClrMeasure.Transaction.Az1 = rAz1;
			txnClrMeasure.Transaction.El1 = rEl1;
			txnClrMeasure.Transaction.Range2 = rRange2;
			txnClrMeasure.Transaction.Az2 = rAz2;
			txnClrMeasure.Transaction.El2 = rEl2;
			txnClrMeasure.Transaction.Compensation = _sess.Prefs.Compensations;
			return _sess.SendTxn(txnClrMeasure);
		}

		/// <returns>Error code</returns>
		public int MeasurePVI(
			double rR, 
			double rAz, 
			double rEl, 
			double rR1, 
			double rAz1, 
			double rEl1, 
			double rBoxDimension, 
			int nStacking, 
			int nNumScanPts)
		{
			// The routing is set before the precondition check inside the helper, so it changes
			// even when nothing is sent.
			m_PVIRouting = PVIRouting.PVI;
			return MeasurePVIHelper(rR, rAz, rEl, rR1, rAz1, rEl1, rBoxDimension,
                nStacking, nNumScanPts);
		}

		/// <returns>Error code</returns>
		private int MeasurePVIHelper(
			double rR, 
			double rAz, 
			double rEl, 
			double rR1, 
			double rAz1, 
			double rEl1, 
			double rBoxDimension, 
			int nStacking, 
			int nNumScanPts)
		{
			// Shared by MeasurePVI, MeasureSVIntersection and MeasureSurfacePointEnhanced. All
			// three send the same PVI target type, so only m_PVIRouting tells their replies apart.
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnClrMeasure<MeasureInputParmsPatternMetrology>> txnClrMeasure = 
				new ClrTransaction<TxnClrMeasure<MeasureInputParmsPatternMetrology>>(
                    ClrCode.MeasureEdge);
			txnClrMeasure.Transaction.Init();
			txnClrMeasure.Transaction.TargetType = TargetType.PVI;
			txnClrMeasure.Transaction.Range1 = rR;
			txnClrMeasure.Transaction.Az1 = rAz;
			txnClrMeasure.Transaction.El1 = rEl;
			txnClrMeasure.Transaction.Range2 = rR1;
			txnClrMeasure.Transaction.Az2 = rAz1;
			txnClrMeasure.Transaction.El2 = rEl1;
			txnClrMeasure.Transaction.Compensation = _sess.Prefs.Compensations;

			// The box dimension goes in ShortSegmentLength and the scan point count in
			// PointsPerSegment of the pattern-metrology input parameters.
			txnClrMeasure.Transaction.InputParms.ShortSegmentLength = rBoxDimension;
			txnClrMeasure.Transaction.InputParms.Stacking = nStacking;
			txnClrMeasure.Transaction.InputParms.PointsPerSegment = nNumScanPts;
	
			return _sess.SendTxn(txnClrMeasure);
		}

		/// <returns>Error code</returns>
		public int MeasureSurfacePointEnhanced(
			double rRange, 
			double rAz, 
			double rEl, 
			double rBoxDimension, 
			int nStacking, 
			int nNumPoints)
		{
			m_PVIRouting = PVIRouting.SurfacePointEnhanced;
			// A single point is passed as both endpoints of the PVI request.
			return MeasurePVIHelper(rRange, rAz, rEl, rRange, rAz, rEl, rBoxDimension, nStacking, nNumPoints);
		}

		/// <returns>Error code</returns>
		public int MeasureSVIntersection(
			double rRange1, 
			double rAz1, 
			double rEl1, 
			double rRange2, 
			double rAz2, 
			double rEl2, 
			double rBoxDimension, 
			int nStacking, 
			int nNumPoints)
		{
			// The reply reaches OnMeasuredSVIntersection only if no other PVI-style call changes
			// the routing before it arrives.
			m_PVIRouting = PVIRouting.SVI;
			return MeasurePVIHelper(rRange1, rAz1, rEl1, rRange2, rAz2, rEl2, rBoxDimension, nStacking, nNumPoints);
		}

		/// <returns>Error code</returns>
		public int MeasureRetroReflector(double rRadius)
		{
			// Single-point retroreflector measurement with a radius; the reply raises
			// OnMeasuredRetroreflector.
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnClrMeasure> txnClrMeasure = 
				new ClrTransaction<TxnClrMeasure>(ClrCode.Measure);
			txnClrMeasure.Transaction.Init();
			txnClrMeasure.Transaction.TargetType = TargetType.RetroReflector;
			txnClrMeasure.Transaction.Radius = rRadius;
			txnClrMeasure.Transaction.Compensation = _sess.Prefs.Compensations;
			return _sess.SendTxn(txnClrMeasure);
		}

		/// <returns>Error code</returns>
		public int MeasureSurface()
		{
			// Always sends TargetType.Surface; MeasureSurfaceEx also allows SurfaceEx.
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnClrMeasure> txnClrMeasure = 
				new ClrTransaction<TxnClrMeasure>(ClrCode.Measure);
			txnClrMeasure.Transaction.Init();
			txnClrMeasure.Transaction.TargetType = TargetType.Surface;
			txnClrMeasure.Transaction.Compensation = _sess.Prefs.Compensations;
			return _sess.SendTxn(txnClrMeasure);
		}

		/// <returns>Error code</returns>
		public int MeasureSurfaceEx(TargetType targType)
		{
            // The target type is checked before the connection. Any type other than Surface or
            // SurfaceEx returns WrongTxnParm cast to int without sending.
            if(targType != TargetType.Surface &&
                targType != TargetType.SurfaceEx)
				return (int)ClrError.WrongTxnParm;

			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnClrMeasure> txnClrMeasure = 
				new ClrTransaction<TxnClrMeasure>(ClrCode.Measure);
			txnClrMeasure.Transaction.Init();
			txnClrMeasure.Transaction.TargetType = targType;
			txnClrMeasure.Transaction.Compensation = _sess.Prefs.Compensations;

            return _sess.SendTxn(txnClrMeasure);
		}

		/// <returns>Error code</returns>
		public int MeasureSectionCut(TxnClrSectionCut sectCut)
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			// The caller's section-cut object is the payload; the reply raises OnSectionCutDone
			// with the session as sender.
			ClrTransaction<TxnClrSectionCut> txnClrSectionCut = 
				new ClrTransaction<TxnClrSectionCut>(ClrCode.SectionCut, sectCut);
			return _sess.SendTxn(txnClrSectionCut);
		}

		/// <returns>Error code</returns>
		public int MeasureUserPatternMetrology(
			AzElRange[] pts,
			int nStacking,
			int nPointsPerSegment,
			double rShortSegmentLength)
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			// Sent under the Measure code in the same generic form the dispatcher tests for, so
			// the reply raises OnUserPatternMetrologyDone.
			ClrTransaction<TxnClrMeasure<MeasureInputParmsPatternMetrology, MeasureAuxUserPatternMetrologyData>> txnClrMeasure = 
				new ClrTransaction<TxnClrMeasure<MeasureInputParmsPatternMetrology, MeasureAuxUserPatternMetrologyData>>(ClrCode.Measure);
			txnClrMeasure.Transaction.Init();
			txnClrMeasure.Transaction.TargetType = TargetType.UserPatternMetrology;
			txnClrMeasure.Transaction.Compensation = _sess.Prefs.Compensations;
			txnClrMeasure.Transaction.InputParms.Stacking = nStacking;
			txnClrMeasure.Transaction.InputParms.PointsPerSegment = nPointsPerSegment;
			txnClrMeasure.Transaction.InputParms.ShortSegmentLength = rShortSegmentLength;
			// The caller's point array is stored in AuxData as given.
			txnClrMeasure.Transaction.AuxData.Points = pts;

			return _sess.SendTxn(txnClrMeasure);
		}

		/// <returns>Error code</returns>
		public int TrackTape(
			AzElRange aerOffTape, 
			AzElRange aerOnTape, 
			AzElRange aerStart, 
			AzElRange aerEnd, 
			double rTolerance, 
			int nStacking, 
			double rTapeWidth, 
			double rTapeThickness, 
			double rMaxSpacing, 
			double rMinSpacing, 
			double rMaxChordHeight, 
			int nNumBsplinePoint, 
			double rMinIntersectionAngle)
		{
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			// The off-tape point fills the first coordinate set and the on-tape point the second.
			// Start and end go in AuxData, and the numeric tape settings are narrowed to float.
			ClrTransaction<TxnClrMeasure<MeasureInputParmsTape, MeasureAuxTapeData>> txnClrMeasure = 
				new ClrTransaction<TxnClrMeasure<MeasureInputParmsTape, MeasureAuxTapeData>>(ClrCode.MeasureEdge);
			txnClrMeasure.Transaction.Init();
			txnClrMeasure.Transaction.TargetType = TargetType.Tape;
			txnClrMeasure.Transaction.Range1 = aerOffTape.Range;
			txnClrMeasure.Transaction.Az1 = aerOffTape.Az;
			txnClrMeasure.Transaction.El1 = aerOffTape.El;
			txnClrMeasure.Transaction.Range2 = aerOnTape.Range;
			txnClrMeasure.Transaction.Az2 = aerOnTape.Az;
			txnClrMeasure.Transaction.El2 = aerOnTape.El;
			txnClrMeasure.Transaction.Compensation = _sess.Prefs.Compensations;
			txnClrMeasure.Transaction.InputParms.Tolerance = (float)rTolerance;
			txnClrMeasure.Transaction.InputParms.Stacking = nStacking;
			txnClrMeasure.Transaction.InputParms.TapeWidth = (float)rTapeWidth;
			txnClrMeasure.Transaction.InputParms.TapeThickness = (float)rTapeThickness;
			txnClrMeasure.Transaction.InputParms.MaxSpacing = (float)rMaxSpacing;
			txnClrMeasure.Transaction.InputParms.MinSpacing = (float)rMinSpacing;
			txnClrMeasure.Transaction.InputParms.MaxChordHeight = (float)rMaxChordHeight;
			// The minimum intersection angle is carried in the payload's Radius field.
			txnClrMeasure.Transaction.Radius = rMinIntersectionAngle;
	
			txnClrMeasure.Transaction.AuxData.Start = aerStart;
			txnClrMeasure.Transaction.AuxData.End = aerEnd;

			return _sess.SendTxn(txnClrMeasure);
		}

		/// <returns>Error code</returns>
		public int Stop(int nStopTID)
		{
			// Only the connection is checked, not the busy state, so a stop can be sent while
			// another transaction is running. No dispatch case exists for Stop, so its reply
			// surfaces only through OnClrTransaction.
			if (!_sess.Connection.Connected)
				return (int)ClrError.Disconnected;

			ClrTransaction<TxnStop> txnClrStop = new ClrTransaction<TxnStop>(ClrCode.Stop);
			// The given id goes into StopTID of the stop request.
			txnClrStop.Transaction.StopTID = nStopTID;
			return _sess.SendTxn(txnClrStop);
		}

		/// <returns>Error code</returns>
		public int StopAll()
		{
			if (!_sess.Connection.Connected)
				return (int)ClrError.Disconnected;

			// Returns whatever the session's StopAll returns, after the same connection-only check
			// as Stop.
			return _sess.StopAll();
		}

		#endregion

		#region Private Utilities
		/// <returns>Tid of transaction</returns>
		private int GenericTransaction(ClrCode code)
		{
			// Code-only request with an empty TxnUnknown payload, after the usual precondition
			// check.
			ClrError err = PreconditionCheck();
			if (err != ClrError.NoError)
				return (int)err;

			ClrTransaction<TxnUnknown> txn = new ClrTransaction<TxnUnknown>(code);
			return _sess.SendTxn(txn);
		}

		/// <returns>Error code</returns>
		private ClrError PreconditionCheck()
		{
			if (!_sess.Connection.Connected)
				return ClrError.Disconnected;
			if (_sess.IsBusy && !_sess.InGroup)
				return ClrError.Busy;
			return ClrError.NoError;
		}
		#endregion

		#region Private Datamembers

		/// <summary>
		/// Assigned once in the constructor and used by every command and by the reply
		/// subscription.
		/// </summary>
		private Ralronix.CLR.Comm.Session _sess;

		/// <summary>
		/// Shared by all instances and set lazily by ErrorLookup.
		/// </summary>
		private static ResourceManager s_resources;

        /// <summary>
        /// Picks which event a PVI-target MeasureEdge reply raises.
        /// </summary>
        private enum PVIRouting
        {
            PVI,
            SVI,
            SurfacePointEnhanced
        }

        /// <summary>
        /// Starts as PVI, the enum default, until one of the PVI-style measure methods sets it.
        /// </summary>
        private PVIRouting m_PVIRouting;
        #endregion
	}
}
