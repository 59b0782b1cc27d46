/*
 * Starts the instrument's linearization and logs its progress. It also fetches the compensation
 * configuration to open the range calibration regions dialog. Each request returns an ID kept in
 * _nIDWaiting or _nIDConfig. The completion handlers move to the UI thread, act only on their own
 * ID and re-enable the matching button. Progress updates and sig proc replies are not filtered by
 * ID. On Load the form shows the session's most recent linearity and requests the signal
 * processing set-up; the reference mixing frequency from that reply is later passed to the regions
 * dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Ralronix.CLR.Comm;
using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// Runs the instrument's linearization and shows its progress and the most recent linearity.
    /// "Regions..." reads the fiber lengths from the compensation configuration and lists the
    /// range/LO regions (RangeCalibrationRegionsForm).
    /// </summary>
    public class LinearizationForm : CLRFormBase
    {
        /// <summary>
        /// ID of the outstanding Linearize request, or -1 when none is pending; only the completion
        /// event carrying this ID is acted on.
        /// </summary>
        int _nIDWaiting = -1;
        /// <summary>
        /// ID of the outstanding compensation-config request made by Regions.... It is tracked
        /// apart from _nIDWaiting, so a linearization and a config read can be pending at the same
        /// time.
        /// </summary>
        int _nIDConfig = -1;
        /// <summary>
        /// Reference mixing frequency from the latest successful sig proc reply, whatever its ID.
        /// It stays 0.0 until such a reply arrives and is passed to RangeCalibrationRegionsForm.
        /// </summary>
        double _rRefMixingFreq = 0.0;

        public LinearizationForm()
        {
            InitializeComponent();
        }

        protected override void OnControllerConnect()
        {
            base.OnControllerConnect();
            _controller.OnLinearization += new EventHandler<ClrEventArgsTxn<TxnClrLinearization>>(OnLinearization);
            _controller.OnLinearizationUpdate += new EventHandler<ClrEventArgsTxn<TxnClrLinearization>>(OnLinearizationUpdate);
            _controller.OnConfiguration += new EventHandler<ClrEventArgsTxn<TxnClrConfiguration>>(OnConfiguration);
            _controller.OnSigProc += new EventHandler<ClrEventArgsTxn<TxnClrSigProc>>(OnSigProc);
        }

        protected override void OnControllerDisconnect()
        {
            base.OnControllerDisconnect();
            _controller.OnLinearization -= new EventHandler<ClrEventArgsTxn<TxnClrLinearization>>(OnLinearization);
            _controller.OnLinearizationUpdate -= new EventHandler<ClrEventArgsTxn<TxnClrLinearization>>(OnLinearizationUpdate);
            _controller.OnConfiguration -= new EventHandler<ClrEventArgsTxn<TxnClrConfiguration>>(OnConfiguration);
            _controller.OnSigProc -= new EventHandler<ClrEventArgsTxn<TxnClrSigProc>>(OnSigProc);
        }

        void ShowLinearity()
        {
            double rLin = _controller.Session.MostRecentLinearity;
            // NaN means the session holds no linearity yet, and the localized unknown text is
            // shown. Otherwise, for example, 0.000123456 prints as "0.000123456  (" followed by
            // TimeMostRecentLinearity and ")".
            lblLinearity.Text = double.IsNaN(rLin) ? GetLocalStr("UnknownStr") :
                string.Format("{0:G6}  ({1})", rLin, _controller.Session.TimeMostRecentLinearity);
        }

        void OnLinearizationUpdate(object sender, ClrEventArgsTxn<TxnClrLinearization> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<ClrEventArgsTxn<TxnClrLinearization>>(OnLinearizationUpdate), sender, e);
                return;
            }
            // No ID check here: every progress update received while subscribed is appended to the
            // log.
            if (e.Txn != null)
            {
                listLog.Items.Add(string.Format("Iteration {0}: deviation {1:G6}, in tolerance {2}  {3}",
                    e.Txn.CurIteration, e.Txn.CurDeviation, e.Txn.CurInTol, e.Txn.Status));
                // Scrolls the list so the newest line is visible.
                listLog.TopIndex = listLog.Items.Count - 1;
            }
        }

        void OnLinearization(object sender, ClrEventArgsTxn<TxnClrLinearization> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<ClrEventArgsTxn<TxnClrLinearization>>(OnLinearization), sender, e);
                return;
            }
            if (e.TransID != _nIDWaiting)
                return;
            _nIDWaiting = -1;
            btnLinearize.Enabled = true;
            if (e.Success && e.Txn != null)
                listLog.Items.Add(string.Format("Finished: deviation {0:G6}  {1}", e.Txn.CurDeviation, e.Txn.Status));
            else
                listLog.Items.Add(e.Error.ErrorString);
            // The session's linearity is re-read after both success and failure.
            ShowLinearity();
        }

        void OnSigProc(object sender, ClrEventArgsTxn<TxnClrSigProc> e)
        {
            // This handler does no UI work and does not marshal; it only records the reference
            // frequency.
            if (e.Success && e.Txn != null)
                _rRefMixingFreq = e.Txn.RefMixingFreq;
        }

        void OnConfiguration(object sender, ClrEventArgsTxn<TxnClrConfiguration> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<ClrEventArgsTxn<TxnClrConfiguration>>(OnConfiguration), sender, e);
                return;
            }
            if (e.TransID != _nIDConfig)
                return;
            _nIDConfig = -1;
            btnRegions.Enabled = true;
            CfgCompensation cfg = (e.Success && e.Txn != null) ? e.Txn.ConfigData as CfgCompensation : null;
            // FiberLengths is read only when the configuration has a Hardware/FiberLengths entry;
            // otherwise the array stays null and the unknown text is logged.
            double[] arrFibers = (cfg != null && cfg["Hardware", "FiberLengths"] != null) ? cfg.FiberLengths : null;
            // The first fiber is the reference arm, the others are the LOs.
            if (arrFibers == null || arrFibers.Length < 2)
            {
                listLog.Items.Add(GetLocalStr("UnknownStr"));
                return;
            }
            // Example: fiber lengths {10, 20, 30} give a reference arm of 10, LOs {20, 30} and an
            // LO count of 2.
            double[] arrLOs = new double[arrFibers.Length - 1];
            Array.Copy(arrFibers, 1, arrLOs, 0, arrLOs.Length);
            RangeCalibrationRegionsForm frm = new RangeCalibrationRegionsForm(arrFibers[0], arrLOs, _rRefMixingFreq, arrLOs.Length);
            frm.UI = UI;
            frm.Controller = _controller;
            // The regions dialog gets this form's UI and controller and runs modally over this
            // form.
            frm.ShowDialog(this);
        }

        private void LinearizationForm_Load(object sender, EventArgs e)
        {
            if (_controller == null)
            {
                EnableAllControls(false);
                return;
            }
            ShowLinearity();
            // The returned ID is not stored. OnSigProc accepts any successful reply, so the reply
            // to this request fills _rRefMixingFreq.
            _controller.GetSigProc();
        }

        private void btnLinearize_Click(object sender, EventArgs e)
        {
            int nID = _controller.Linearize();
            if (nID < 0)
            {
                listLog.Items.Add(ClrController.ErrorLookup((ClrError)nID));
                return;
            }
            _nIDWaiting = nID;
            btnLinearize.Enabled = false;
            // The log is cleared only once the request has been accepted. On failure, the error
            // text is appended to the previous log instead.
            listLog.Items.Clear();
        }

        private void btnRegions_Click(object sender, EventArgs e)
        {
            int nID = _controller.GetConfig(ConfigType.CFG_COMPENSATION, true);
            if (nID < 0)
            {
                listLog.Items.Add(ClrController.ErrorLookup((ClrError)nID));
                return;
            }
            _nIDConfig = nID;
            // Regions... stays disabled until OnConfiguration sees the reply with this ID, which
            // prevents a second concurrent config request from this form.
            btnRegions.Enabled = false;
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private Label lblLinearity;
        private ListBox listLog;
        private Button btnLinearize;
        private Button btnRegions;
        private Button btnClose;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.lblLinearity = new Label();
            this.listLog = new ListBox();
            this.btnLinearize = new Button();
            this.btnRegions = new Button();
            this.btnClose = new Button();
            this.SuspendLayout();

            this.label1.Location = new Point(12, 12);
            this.label1.Size = new Size(130, 16);
            this.label1.Text = "Most recent linearity:";
            this.lblLinearity.Location = new Point(148, 12);
            this.lblLinearity.Name = "lblLinearity";
            this.lblLinearity.Size = new Size(260, 16);

            this.listLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listLog.IntegralHeight = false;
            this.listLog.Location = new Point(12, 36);
            this.listLog.Name = "listLog";
            this.listLog.Size = new Size(396, 160);

            this.btnLinearize.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnLinearize.Location = new Point(12, 206);
            this.btnLinearize.Name = "btnLinearize";
            this.btnLinearize.Size = new Size(90, 23);
            this.btnLinearize.Text = "Linearize";
            this.btnLinearize.Click += new EventHandler(this.btnLinearize_Click);
            this.btnRegions.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnRegions.Location = new Point(108, 206);
            this.btnRegions.Name = "btnRegions";
            this.btnRegions.Size = new Size(90, 23);
            this.btnRegions.Text = "Regions...";
            this.btnRegions.Click += new EventHandler(this.btnRegions_Click);
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(333, 206);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.Text = "Close";

            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(420, 240);
            this.Controls.AddRange(new Control[] { label1, lblLinearity, listLog, btnLinearize, btnRegions, btnClose });
            this.MinimizeBox = false;
            this.Name = "LinearizationForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Linearization";
            this.Load += new EventHandler(this.LinearizationForm_Load);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
