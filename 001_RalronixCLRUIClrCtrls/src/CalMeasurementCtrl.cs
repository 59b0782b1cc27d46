/*
 * Runs the measurement step of a calibration: it adds a tree node for each measurement view, lists
 * the selected view's targets with checkboxes that mirror completion, and starts a MeasureView
 * worker for that view. The worker's status events are marshalled onto the UI thread, written to
 * the log, and used to refresh the target list, the Next button text and the error buttons. The
 * Next button starts a run, or stops the running one. After a failed run, the Retry, Skip and
 * Restart buttons create a new worker from the last reported target number. A separate state
 * machine handles controller position replies, matched by transaction ID and watched by the
 * timeout timer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Ralronix.CLR;
using Ralronix.CLR.Controller;
using Ralronix.CLR.Comm;
using Ralronix.CLR.Core;

using MLMath = ArcSecond.Gemini.MathLibCS;

namespace Ralronix.CLR.UI.ClrCtrls
{
    public partial class CalMeasurementCtrl : CalCtrl
    {
        /// <summary>
        /// States of the position state machine driven by SetState; only the CurrentState setter
        /// changes them, and it does so asynchronously.
        /// </summary>
        private enum State
        {
            Disconnected = 0,
            Moving,
            Ready,
            Stopped,
        }
        /// <summary>
        /// Lets SetState be queued through BeginInvoke with its argument.
        /// </summary>
        private delegate void SetStateFunc(State value);

        /// <summary>
        /// Starts as Disconnected, so the first request for any other state runs its switch branch
        /// in SetState.
        /// </summary>
        private State _currentState = State.Disconnected;

        /// <summary>
        /// Tree node and view chosen in TreeView_AfterSelect; both are null while no measurement
        /// view is selected.
        /// </summary>
        private CalTreeNode _ctnSelected = null;
        private CalMeasView _cmvSelected = null;
        /// <summary>
        /// Set when a run is created and cleared in MeasurementStopped, so a non-null value means
        /// OnNextClicked must stop the run rather than start one.
        /// </summary>
        private MeasureView _measuring = null;
        /// <summary>
        /// Target index from the most recent status event; Retry resumes at this index and Skip
        /// resumes at the one after it.
        /// </summary>
        private int _nLastMeasurementNumber = 0;
        /// <summary>
        /// Set by Restart View when the first target is already measured, and consumed by the next
        /// OnNextClicked so that target's AER survives the reset.
        /// </summary>
        private bool _bPreserveTrihedralPositionOnReset = false;

        public CalMeasurementCtrl()
        {
            // The size handlers run once here so the Description and Activity columns fill the
            // designer width before the first resize.
            InitializeComponent();
            this.listViewLog_SizeChanged(this, EventArgs.Empty);
            this.listViewTargets_SizeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Casts the base data; any CalData that is not CalMeasurementData makes this cast throw.
        /// </summary>
        private CalMeasurementData MeasData
        {
            get
            {
                return (CalMeasurementData)CalData;
            }
        }

        public override CalData CalData
        {
            get
            {
                return base.CalData;
            }
            // Unhooks the old data's event before the swap and hooks the new one after it, so only
            // the current data can call OnViewsInitialized. Removal with a fresh delegate works
            // because delegates compare equal on target and method.
            set
            {
                if (MeasData != null)
                {
                    MeasData.OnViewsInitialized -= new System.EventHandler(this.OnViewsInitialized);
                }
                base.CalData = value;
                if (MeasData != null)
                {
                    MeasData.OnViewsInitialized += new System.EventHandler(this.OnViewsInitialized);
                }
            }
        }

        public override CalTreeNode TreeNode
        {
            get
            {
                return base.TreeNode;
            }
            // Same detach-then-attach pattern for the tree's AfterSelect, so selection changes are
            // handled only for the tree that holds the current node.
            set
            {
                if (TreeNode != null)
                {
                    TreeNode.TreeView.AfterSelect -= new TreeViewEventHandler(TreeView_AfterSelect);
                }
                base.TreeNode = value;
                if (TreeNode != null)
                {
                    TreeNode.TreeView.AfterSelect += new TreeViewEventHandler(TreeView_AfterSelect);
                }
            }
        }

        /// <summary>
        /// The selection is read from the tree's SelectedNode rather than from e.Node whenever the
        /// tree is available. A group node forwards selection to its first child view that is not
        /// read-only; setting SelectedNode raises AfterSelect again, and that call shows the view.
        /// </summary>
        private void TreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            this.listViewTargets.Items.Clear();
            CalTreeNode ctn = e.Node as CalTreeNode;
            if (this.TreeNode.TreeView != null)
            {
                ctn = this.TreeNode.TreeView.SelectedNode as CalTreeNode;
            }

            if (ctn != null && ctn.Tag != null && ctn.Tag is CalMeasView)
            {
                this.InitView(ctn.Tag as CalMeasView);
                _ctnSelected = ctn;
                _cmvSelected = ctn.Tag as CalMeasView;
                ((CalibrationForm)this.ParentForm).menuMeasurement.Visible = true;
            }
            else
            {
                // If no child qualifies, the loop ends and the panel falls back to the disabled
                // "no view selected" display.
                foreach (CalTreeNode node in ctn.Nodes)
                {
                    CalMeasView cmv = node.Tag as CalMeasView;
                    if (cmv != null && !cmv.IsReadOnly)
                    {
                        ctn.TreeView.SelectedNode = node;
                        return;
                    }
                }
                this.groupBoxCurView.Text = ClrUI.GetLocalStr("NoViewSelected");
                this.lblViewInstructions.Text = "";
                this.groupBoxCurView.Enabled = false;
                _cmvSelected = null;
                _ctnSelected = null;
                ((CalibrationForm)this.ParentForm).menuMeasurement.Visible = false;
            }
        }

        /// <summary>
        /// Rebuilds the target list in the same order as Targets.Measurements, because
        /// UpdateMeasList and Skip address list rows by that index. Read-only views get "Next" on
        /// the button, and unmeasured views get "Measure".
        /// </summary>
        private void InitView(CalMeasView cmv)
        {
            this.groupBoxCurView.Enabled = true;
            this.groupBoxCurView.Text = cmv.Name;
            this.lblViewInstructions.Text = GetLocalStr(cmv.IsReadOnly ? "ViewInstructionsMeasured" : "ViewInstructionsNotMeasured");
            this.listViewTargets.Items.Clear();
            foreach (CalDriveFileMeasurement meas in cmv.Targets.Measurements)
            {
                ListViewItem li = new ListViewItem(meas.TargetName);
                if (meas.TargetType == TargetType.ToolingBall)
                {
                    li.SubItems.Add(GetLocalStr("ToolingBall") + " " + GetLocalStr(meas.FrontSite ? "FrontSight" : "BackSight"));
                }
                else
                {
                    li.SubItems.Add(GetLocalStr("Trihedral"));
                }
                // NaN confidence shows as the NA string; other values are truncated, so 87.9
                // displays as "87".
                li.SubItems.Add(double.IsNaN(meas.Confidence) ? GetLocalStr("NA") : ((int)(meas.Confidence)).ToString());
                li.Tag = meas;
                this.listViewTargets.Items.Add(li);
            }
            if (cmv.IsReadOnly)
            {
                this.NextButton.Text = GetLocalStr("NextArrow");
            }
            else 
            {
                this.NextButton.Text = GetLocalStr("Measure");
            }
            // Hides any error-resolution buttons left from an earlier view and re-enables Next.
            ShowErrResolutionButtons(false);
        }

        public override void OnInitialized()
        {
            base.OnInitialized();
            // Clears the child nodes first, so the rebuild below creates a fresh node for every
            // view.
            this.TreeNode.Nodes.Clear();
            OnViewsInitialized(null, EventArgs.Empty);
        }

        /// <summary>
        /// Adds nodes in a fixed order: FBB views, then the outer view, then the inner views. Views
        /// that already have a node are skipped, so repeated init events do not create duplicates.
        /// </summary>
        private void OnViewsInitialized(object sender, EventArgs e)
        {
            this.groupBoxCurView.Enabled = true;
            foreach (CalMeasView fbb in MeasData.FBBViews)
            {
                if (this.FindNodeWithTag(fbb) == null)
                {
                    CalTreeNode ctnFBB = new CalTreeNode(fbb.Name, MeasData, this);
                    ctnFBB.Tag = fbb;
                    this.TreeNode.Nodes.Add(ctnFBB);
                }
            }
            if (MeasData.OuterView != null && this.FindNodeWithTag(MeasData.OuterView) == null)
            {
                CalTreeNode ctnViewGroupOuter = new CalTreeNode(MeasData.OuterView.Name, MeasData, this);
                ctnViewGroupOuter.Tag = MeasData.OuterView;
                this.TreeNode.Nodes.Add(ctnViewGroupOuter);
            }

            foreach (CalMeasView inner in MeasData.InnerViews)
            {
                if (this.FindNodeWithTag(inner) == null)
                {
                    CalTreeNode ctnViewInner = new CalTreeNode(inner.Name, MeasData, this);
                    ctnViewInner.Tag = inner;
                    this.TreeNode.Nodes.Add(ctnViewInner);
                }
            }
        }

        /// <summary>
        /// Compares tags by reference and searches direct children only; it returns null when no
        /// node matches.
        /// </summary>
        public CalTreeNode FindNodeWithTag(object tag)
        {
            foreach (CalTreeNode ctnT in this.TreeNode.Nodes)
            {
                if (ctnT.Tag == tag)
                {
                    return ctnT;
                }
            }
            return null;
        }

        public override string Description
        {
            get
            {
                if (!CalData.IsReadOnly)
                {
                    return GetLocalStr("MeasurementDesc");
                }
                return GetLocalStr("MeasurementDoneDesc");
            }
        }

        public override void OnControllerConnect()
        {
            base.OnControllerConnect();
            // Position replies are received only while the controller is connected; the handler is
            // removed again on disconnect.
            this.Controller.OnPosition += new EventHandler<ClrEventArgsTxn<TxnClrPosition>>(OnPosition);
        }

        public override void OnControllerDisconnect()
        {
            base.OnControllerDisconnect();
            this.Controller.OnPosition -= new EventHandler<ClrEventArgsTxn<TxnClrPosition>>(OnPosition);
        }

        public override void OnActivating()
        {
            base.OnActivating();
            this.listViewLog_SizeChanged(this, EventArgs.Empty);
            this.listViewTargets_SizeChanged(this, EventArgs.Empty);
            // Timer ticks are hooked on each activation and unhooked in OnDeactivating, so one
            // handler is attached per active period.
            this.timerTimeout.Tick += new EventHandler(timerTimeout_Tick);
        }

        public override bool OnDeactivating(bool bCommitting)
        {
            this.timerTimeout.Tick -= new EventHandler(timerTimeout_Tick);
            return base.OnDeactivating(bCommitting);
        }

        public override void OnDeactivated(bool bCommit)
        {
            base.OnDeactivated(bCommit);
            // Locks a fully measured view on leaving the page. InitView then shows the "measured"
            // instructions and the Next caption for it.
            if (_cmvSelected != null && _cmvSelected.MeasurementComplete)
            {
                _cmvSelected.IsReadOnly = true;
            }
        }

        private void listViewViews_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            e.Item.Checked = ((CalMeasView)e.Item.Tag).IsReadOnly;
        }

        private void listViewLog_SizeChanged(object sender, EventArgs e)
        {
            // The Activity column takes the rest of the width; at 629 px with a 74 px Time column
            // it gets 629 - 74 - 5 = 550.
            this.listViewLog.Columns[1].Width = this.listViewLog.Width - this.listViewLog.Columns[0].Width - 5;
        }

        private void listViewTargets_SizeChanged(object sender, EventArgs e)
        {
            // The Description column takes the leftover width; at 626 px it gets 626 - 136 - 107 -
            // 25 = 358.
            this.listViewTargets.Columns[1].Width = this.listViewTargets.Width
                - this.listViewTargets.Columns[0].Width
                - this.listViewTargets.Columns[2].Width
                - 25;
        }

        /// <summary>
        /// Returning false keeps the wizard on this node. With a run active, the click requests a
        /// stop; the Finished status then calls MeasurementStopped. With an incomplete view, the
        /// click resets its targets and starts a new run. Only a complete view, or no selected
        /// view, falls through to the base navigation.
        /// </summary>
        public override bool OnNextClicked()
        {
            ShowErrResolutionButtons(false);
            if (_measuring != null)
            {
                if (_measuring.Running)
                {
                    _measuring.Stop(); // OnMeasuringStatus should get called and see we stopped
                }
                else
                {
                    this.MeasurementStopped(); // This shouldn't happen
                }
                return false; // Already terminating the thread
            }
            if (_cmvSelected != null && !_cmvSelected.MeasurementComplete)
            {
                // The warning defaults to No; answering Yes turns the warning off for later runs.
                if (MeasData.WarnIfMeasuringBeforeChecksComplete && !MeasData.AreChecksComplete)
                {
                    if (DialogResult.Yes == MessageBox.Show(this, GetLocalStr("MeasBeforeChecksComplete"), GetLocalStr("CLRWarning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2))
                    {
                        MeasData.WarnIfMeasuringBeforeChecksComplete = false;
                    }
                    else
                    {
                        return false;
                    }
                }

                // Can it recall what the measured position was and start from there?
                bool bPreserveClrPosition = true;
                // Copies the first target's AER before Reset and writes it back afterward, so the
                // trihedral position survives a restart. The flag is cleared so only the next run
                // gets this treatment, and false is passed to Run.
                if (_bPreserveTrihedralPositionOnReset)
                {
                    MLMath.AzElRange azelPreserve = new MLMath.AzElRange(_cmvSelected.Targets.Measurements[0].AER);
                    _cmvSelected.Targets.Reset();
                    _cmvSelected.Targets.Measurements[0].AER = azelPreserve;
                    _bPreserveTrihedralPositionOnReset = false;
                    bPreserveClrPosition = false;
                }
                else
                {
                    _cmvSelected.Targets.Reset();
                }

                // FBB views always start with false passed to Run.
                if (_cmvSelected is CalMeasViewFBB)
                {
                    bPreserveClrPosition = false;
                }
                UpdateMeasList();
                this.listViewTargets.EnsureVisible(0);

                // The button becomes a Stop button and Close is disabled while the worker runs;
                // status events arrive in OnMeasuringStatus.
                _measuring = CreateMeasureView();
                ((CalibrationForm)this.ParentForm).SetControlsBusy(true);
                this.NextButton.Text = GetLocalStr("StopMeasuring");
                this.CloseButton.Enabled = false;
                _measuring.OnStatus += new EventHandler<MeasureViewStatusEventArgs>(OnMeasuringStatus);
                _measuring.Run(bPreserveClrPosition);
                return false; // Don't go to next cal node, just measure current
            }
            // Go to next cal node
            return base.OnNextClicked();
        }

        /// <summary>
        /// Releases the busy state and chooses the button caption by view completion. Clearing
        /// _measuring lets the next Next click start a new run.
        /// </summary>
        private void MeasurementStopped()
        {
            ((CalibrationForm)this.ParentForm).SetControlsBusy(false);
            if (_cmvSelected.MeasurementComplete)
            {
                this.NextButton.Text = GetLocalStr("NextArrow");
            }
            else
            {
                this.NextButton.Text = GetLocalStr("Measure");
            }
            _measuring = null;
        }

        /// <summary>
        /// Worker events can come from another thread, so the handler re-posts itself to the UI
        /// thread with BeginInvoke and returns. A multi-line status gets one log row per line, all
        /// with the same timestamp.
        /// </summary>
        private void OnMeasuringStatus(object sender, MeasureViewStatusEventArgs e)
        {
            // a result from measuring
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler<MeasureViewStatusEventArgs>(OnMeasuringStatus), sender, e);
                return;
            }

            _nLastMeasurementNumber = e.MeasurementNumber;
            DateTime now = DateTime.Now;
            string[] asStatuses = e.StatusMessage.Split('\n');
            foreach (string sStatus in asStatuses)
            {
                ListViewItem li = new ListViewItem(now.ToLongTimeString());
                li.SubItems.Add(sStatus);
                this.listViewLog.Items.Add(li);
                switch (e.Priority)
                {
                    case MeasureViewStatusEventArgs.PriorityCode.Error:
                        li.ForeColor = Color.Red;
                        break;
                    case MeasureViewStatusEventArgs.PriorityCode.Success:
                        li.ForeColor = Color.Green;
                        break;
                    // Rows that are neither errors nor successes are indented by three spaces so
                    // red and green results stand out.
                    default:
                        li.SubItems[1].Text = "   " + li.SubItems[1].Text;
                        break;
                }
                this.listViewLog.EnsureVisible(li.Index);
            }
            UpdateMeasList();
            // Shows the manual positioning dialog, stores its result on the worker, then signals
            // the worker's event so it can continue.
            if (e.Priority == MeasureViewStatusEventArgs.PriorityCode.UserInteractionRequired)
            {
                _measuring.UserInteractionResult = ManuallyPositionForm.Show(e.StatusMessage,
                    ClrUI.GetLocalStr("CLR"), this.UI);
                _measuring.EventUserInteractionFinished.Set();
            }
            if (e.State == MeasureView.State.Finished)
            {
                if (e.ErrorCode != ClrError.ZeroSuccess)
                {
                    string s;
                    // For MeasurementFailed2 the worker's own message is shown; other codes go
                    // through the controller's error lookup.
                    if (e.ErrorCode != ClrError.MeasurementFailed2)
                    {
                        s = ClrController.ErrorLookup(e.ErrorCode);
                    }
                    else
                    {
                        s = e.StatusMessage;
                    }
                    MessageBox.Show(this, string.Format(GetLocalStr("MeasurementError"), s), GetLocalStr("CLRError"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Retry and Skip are enabled only when the worker's current measurement is not
                    // 0; Restart View is always enabled.
                    ShowErrResolutionButtons(true, _measuring.CurMeasurement != 0);
                }
                if (e.TimedOut)
                {
                    MessageBox.Show(this, GetLocalStr("MeasurementTimeout"), GetLocalStr("CLRError"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                if (e.UserCancel)
                {
                    MessageBox.Show(this, GetLocalStr("MeasurementUserCancel"), GetLocalStr("CLRError"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                MeasurementStopped();
            }
            // Each event that carries new data rewrites the raw data log and backs up the parent
            // data.
            if (e.NewData)
            {
                MeasData.WriteRawDataLog(MeasData.ParentData.Settings.DataLogFile);
                MeasData.ParentData.Backup();
            }
        }

        /// <summary>
        /// Walks targets by index, so the list must have been built by InitView for this same view.
        /// A row whose check state is about to change is scrolled into view. Incomplete targets
        /// show "0" rather than NA.
        /// </summary>
        private void UpdateMeasList()
        {
            for (int i = 0; i < _cmvSelected.Targets.Measurements.Count; i++)
            {
                CalDriveFileMeasurement meas = _cmvSelected.Targets.Measurements[i];
                ListViewItem li = this.listViewTargets.Items[i];
                if (li.Checked != meas.MeasurementComplete)
                {
                    this.listViewTargets.EnsureVisible(li.Index);
                }
                if (meas.MeasurementComplete)
                {
                    li.Checked = true;
                    li.SubItems[2].Text = ((int)meas.Confidence).ToString();
                }
                else
                {
                    li.Checked = false;
                    li.SubItems[2].Text = "0";
                }
            }
        }

        /// <summary>
        /// Keeps checkboxes display-only: any toggle that disagrees with the target's completion is
        /// reverted. The revert raises this event again, but the values then match, so it stops
        /// there.
        /// </summary>
        private void listViewTargets_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            CalDriveFileMeasurement meas = e.Item.Tag as CalDriveFileMeasurement;
            if (meas != null && meas.MeasurementComplete != e.Item.Checked)
            {
                e.Item.Checked = meas.MeasurementComplete;
            }
        }

        /// <summary>
        /// Setting the current state again does nothing. Disconnected disables the controls but
        /// leaves Close usable, and both Disconnected and Ready stop the timer and clear the
        /// pending transaction ID.
        /// </summary>
        private void SetState(State value)
        {
            if (_currentState == value)
            {
                return;
            }
            _currentState = value;
            switch (_currentState)
            {
                case State.Disconnected:
                    this.timerTimeout.Enabled = false;
                    this.Cursor = Cursors.Default;
                    EnableAllControls(false);
                    EnableClose(true);
                    _nIDWaiting = -1;
                    break;
                case State.Moving:
                    {
                        CalMeasViewInner calView = _ctnSelected.PrevNode.Tag as CalMeasViewInner;
                        MLMath.AzElRange aerPrevFirstTarget = new MLMath.AzElRange(calView.Targets.Measurements[0].AER);
                        aerPrevFirstTarget.Az -= 2.0 * Math.PI / MeasData.InnerViews.Count;
                        if (aerPrevFirstTarget.Az > Math.PI)
                        {
                            aerPrevFirstTarget.Az -= 2.0 * Math.PI;
                        }
                        if (aerPrevFirstTarget.Az <= -Math.PI)
                        {
                            aerPrevFirstTarget.Az += 2.0 * Math.PI;
                        }

                        this.Cursor = Cursors.AppStarting;
                        EnableAllControls(false);

                        _nIDWaiting = MoveTo(aerPrevFirstTarget);
                    }
                    break;
                case State.Ready:
                    this.timerTimeout.Enabled = false;
                    this.Cursor = Cursors.Default;
                    EnableAllControls(true);
                    _nIDWaiting = -1;
                    break;
                case State.Stopped:
                    break;
            }
        }

        private State CurrentState
        {
            get
            {
                return _currentState;
            }
            // Always queues the change with BeginInvoke, even on the UI thread, so reading
            // CurrentState right after setting it still returns the old state.
            set
            {
                SetStateFunc ssf = new SetStateFunc(SetState);
                this.BeginInvoke(ssf, value);
            }
        }

        /// <summary>
        /// A negative result from SetPosition is treated as an error code and moves the control to
        /// Disconnected. A non-negative result is the transaction ID to wait for, and the timeout
        /// timer is armed.
        /// </summary>
        private int MoveTo(MLMath.AzElRange aer)
        {
            _nIDWaiting = this.Controller.SetPosition(aer.Range, aer.Az, aer.El);
            if (_nIDWaiting < 0)
            {
                MessageBox.Show(this, string.Format(GetLocalStr("FailedToSetPosition"), ClrController.ErrorLookup((ClrError)_nIDWaiting)), GetLocalStr("CLRError"), MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                this.CurrentState = State.Disconnected;
            }
            else
            {
                this.timerTimeout.Enabled = true;
            }
            return _nIDWaiting;
        }

        /// <summary>
        /// Marshals to the UI thread, then handles only the reply whose TransID matches the pending
        /// one; all other replies are ignored. Success is logged as a Normal status with a Stopped
        /// worker state, so it never triggers MeasurementStopped.
        /// </summary>
        private void OnPosition(object sender, ClrEventArgsTxn<TxnClrPosition> e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler<ClrEventArgsTxn<TxnClrPosition>>(OnPosition), sender, e);
                return;
            }

            if (e.TransID == _nIDWaiting)
            {
                this.timerTimeout.Enabled = false;
                if (e.Success)
                {
                    MeasureViewStatusEventArgs mvargs = new MeasureViewStatusEventArgs(GetLocalStr("MovedCLRToNextView"),
                                                                                        MeasureView.State.Stopped, 0, false, false,
                                                                                        ClrError.ZeroSuccess, MeasureViewStatusEventArgs.PriorityCode.Normal, false);
                    OnMeasuringStatus(null, mvargs);
                }
                else
                {
                    string s = string.Format(GetLocalStr("FailedToMoveToPosition"), ClrController.ErrorLookup(e.Error.ErrorCode));
                    MessageBox.Show(this, s, GetLocalStr("CLRError"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                this.CurrentState = State.Ready;
                _nIDWaiting = -1;
            }
        }

        /// <summary>
        /// Acts only while Moving. Retry re-arms the timer and keeps waiting; Cancel gives up and
        /// returns to Ready.
        /// </summary>
        protected override void timerTimeout_Tick(object sender, EventArgs e)
        {
            base.timerTimeout_Tick(sender, e);
            if (CurrentState == State.Moving)
            {
                timerTimeout.Enabled = false;
                if (DialogResult.Retry == MessageBox.Show(this, GetLocalStr("TimeoutMovingClr"), GetLocalStr("TimeoutError"), MessageBoxButtons.RetryCancel, MessageBoxIcon.Information))
                {
                    timerTimeout.Enabled = true;
                    return;
                }
                CurrentState = State.Ready;
            }
        }

        /// <summary>
        /// All three buttons share visibility, and Skip and Retry share the enabled flag. The loop
        /// walks up the parent chain and, at the first ancestor with a child Button named
        /// "btnNext", disables it while the buttons are shown. For example, (true, false) shows all
        /// three, enables only Restart View and disables Next.
        /// </summary>
        private void ShowErrResolutionButtons(bool bShow, bool bShowSkip)
        {
            this.btnRetryTarget.Visible = this.btnRestartView.Visible = this.btnSkipTarget.Visible = bShow;
            this.btnSkipTarget.Enabled = this.btnRetryTarget.Enabled = bShowSkip;
            Control o = this.Parent;
            bool bFound = false;
            while (o != null && !bFound)
            {
                foreach (Control c in o.Controls)
                {
                    if (c is Button && c.Name == "btnNext")
                    {
                        c.Enabled = !bShow;
                        bFound = true;
                        break;
                    }
                }
                o = o.Parent;
            }
        }

        private void ShowErrResolutionButtons(bool bShow)
        {
            // One-argument form: hiding hides the buttons and re-enables Next, and showing enables
            // all three.
            ShowErrResolutionButtons(bShow, bShow);
        }

        /// <summary>
        /// Starts a new worker at the target that last reported status and passes true to Run.
        /// </summary>
        private void btnRetryTarget_Click(object sender, EventArgs e)
        {
            ShowErrResolutionButtons(false);

            _measuring = CreateMeasureView();
            _measuring.CurMeasurement = _nLastMeasurementNumber;
            ((CalibrationForm)this.ParentForm).SetControlsBusy(true);
            this.NextButton.Text = GetLocalStr("StopMeasuring");
            this.CloseButton.Enabled = false;
            _measuring.OnStatus += new EventHandler<MeasureViewStatusEventArgs>(OnMeasuringStatus);
            _measuring.Run(true);
        }

        /// <summary>
        /// Marks the current target measured at its nominal point, transformed by the drive file's
        /// transform, with confidence 0. With 4 targets, a last number of 3 ends the run; a last
        /// number of 1 resumes at target 2 with false passed to Run.
        /// </summary>
        private void btnSkipTarget_Click(object sender, EventArgs e)
        {
            // set the target to nominal
            CalDriveFileMeasurement meas = _cmvSelected.Targets.Measurements[_nLastMeasurementNumber];
            MLMath.AsiPoint3D pt = new MLMath.AsiPoint3D(meas.Xnom, meas.Ynom, meas.Znom);
            pt = meas.DriveFile.Transform.Multiply(pt);
            meas.X = pt.X;
            meas.Y = pt.Y;
            meas.Z = pt.Z;
            meas.Confidence = 0.0;
            meas.MeasurementComplete = true;
            UpdateMeasList();
            ShowErrResolutionButtons(false);
            if (_nLastMeasurementNumber == _cmvSelected.Targets.Measurements.Count - 1)
            {
                MeasurementStopped();
            }
            else
            {
                _measuring = CreateMeasureView();
                _measuring.CurMeasurement = _nLastMeasurementNumber + 1;
                ((CalibrationForm)this.ParentForm).SetControlsBusy(true);
                this.NextButton.Text = GetLocalStr("StopMeasuring");
                this.CloseButton.Enabled = false;
                _measuring.OnStatus += new EventHandler<MeasureViewStatusEventArgs>(OnMeasuringStatus);
                _measuring.Run(false);
            }
        }

        /// <summary>
        /// Resets the whole view through OnNextClicked. _measuring is already null after Finished,
        /// so the click takes the reset-and-run path, unless the view is complete, in which case it
        /// navigates on.
        /// </summary>
        private void btnRestartView_Click(object sender, EventArgs e)
        {
            ShowErrResolutionButtons(false);
            if (_cmvSelected.Targets.Measurements[0].MeasurementComplete)
            {
                _bPreserveTrihedralPositionOnReset = true;
            }
            this.OnNextClicked();
        }

        /// <summary>
        /// Chooses the worker by the view's runtime type, checking inner, then outer, then FBB; any
        /// other type returns null.
        /// </summary>
        private MeasureView CreateMeasureView()
        {
            if (_cmvSelected is CalMeasViewInner)
            {
                return new MeasureInnerView(this.Controller, _cmvSelected.Targets, _cmvSelected.Name, MeasData);
            }
            if (_cmvSelected is CalMeasViewOuter)
            {
                return new MeasureOuterView(this.Controller, _cmvSelected as CalMeasViewOuter, _cmvSelected.Name, MeasData);
            }
            if (_cmvSelected is CalMeasViewFBB)
            {
                return new MeasureFBBView(this.Controller, _cmvSelected as CalMeasViewFBB, _cmvSelected.Name, MeasData);
            }
            return null;
        }

        #region UI callbacks
        /// <summary>
        /// Clears only the selected view and rebuilds its list; it does nothing when no view is
        /// selected.
        /// </summary>
        public void OnResetMeasurement()
        {
            if (_cmvSelected != null)
            {
                _cmvSelected.Clear();
                this.InitView(_cmvSelected);
            }
        }

        /// <summary>
        /// Clears all measurement data, then clears and redraws the selected view if there is one.
        /// </summary>
        public void OnResetAllMeasurements()
        {
            MeasData.Clear();
            if (_cmvSelected != null)
            {
                _cmvSelected.Clear();
                this.InitView(_cmvSelected);
            }
        }
        #endregion
    }
}
