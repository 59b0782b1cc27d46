/*
 * Asks the controller for the signal processing set-up when Run is clicked, and shows the result
 * when the matching reply arrives. The reply shows the mixing frequencies of signal 1, the
 * reference and signal 2, plus their separations. GetSigProc returns a request ID, which is kept
 * in _nIDWaiting. The OnSigProc handler is subscribed while a controller is connected; it moves to
 * the UI thread, drops replies with any other ID, re-enables Run and stamps the session's LO
 * separation adjustment on success. The sweep buttons only open the up or down sweep chart through
 * UI.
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
    /// LO separation test: reads the signal processing set-up and shows the mixing frequencies of
    /// the two signal LOs and the reference and how far apart they are; the up and down sweep
    /// charts can be opened beside it. A completed reading is stored as the session's last LO
    /// separation adjustment (time and temperature).
    /// </summary>
    public class LOSeparationTestForm : CLRFormBase
    {
        /// <summary>
        /// Transaction ID of the outstanding GetSigProc request, or -1 when none is pending.
        /// OnSigProc compares each reply against it, so replies to sig proc requests made elsewhere
        /// on the same controller are ignored.
        /// </summary>
        int _nIDWaiting = -1;

        public LOSeparationTestForm()
        {
            InitializeComponent();
        }

        protected override void OnControllerConnect()
        {
            base.OnControllerConnect();
            _controller.OnSigProc += new EventHandler<ClrEventArgsTxn<TxnClrSigProc>>(OnSigProc);
        }

        protected override void OnControllerDisconnect()
        {
            base.OnControllerDisconnect();
            _controller.OnSigProc -= new EventHandler<ClrEventArgsTxn<TxnClrSigProc>>(OnSigProc);
        }

        void OnSigProc(object sender, ClrEventArgsTxn<TxnClrSigProc> e)
        {
            if (InvokeRequired)
            {
                // Controller events may arrive off the UI thread, so the handler posts itself back
                // with BeginInvoke and does its work on the UI-thread pass.
                BeginInvoke(new EventHandler<ClrEventArgsTxn<TxnClrSigProc>>(OnSigProc), sender, e);
                return;
            }
            if (e.TransID != _nIDWaiting)
                return;
            // Clearing the ID before anything else means a second reply carrying the same ID is
            // dropped by the check above.
            _nIDWaiting = -1;
            btnRun.Enabled = true;
            if (!e.Success || e.Txn == null)
            {
                lblResult.ForeColor = Color.Red;
                lblResult.Text = e.Error.ErrorString;
                return;
            }
            TxnClrSigProc sp = e.Txn;
            lblSig1.Text = string.Format("{0:F4} MHz", sp.Sig1MixingFreq);
            lblRef.Text = string.Format("{0:F4} MHz", sp.RefMixingFreq);
            lblSig2.Text = string.Format("{0:F4} MHz", sp.Sig2MixingFreq);
            lblResult.ForeColor = Color.Black;
            // Example: signal 1 at 100.0, signal 2 at 100.5 and reference at 99.8 MHz show "LO
            // separation: 0.5000 MHz (signal 1 to reference 0.2000 MHz)". Math.Abs makes the order
            // of the two frequencies irrelevant.
            lblResult.Text = string.Format("LO separation: {0:F4} MHz (signal 1 to reference {1:F4} MHz)",
                Math.Abs(sp.Sig2MixingFreq - sp.Sig1MixingFreq), Math.Abs(sp.RefMixingFreq - sp.Sig1MixingFreq));
            // The setter stores now and the current air temperature.
            _controller.Session.LastLOSepAdjustmentTime = DateTime.Now;
        }

        private void LOSeparationTestForm_Load(object sender, EventArgs e)
        {
            if (_controller == null)
                EnableAllControls(false);
        }

        private void btnRun_Click(object sender, EventArgs e)
        {
            int nID = _controller.GetSigProc();
            // A negative return is an error code, not an ID. It is cast to ClrError to look up its
            // text, and no wait is started, so Run stays enabled.
            if (nID < 0)
            {
                lblResult.ForeColor = Color.Red;
                lblResult.Text = ClrController.ErrorLookup((ClrError)nID);
                return;
            }
            _nIDWaiting = nID;
            btnRun.Enabled = false;
        }

        private void btnUpSweep_Click(object sender, EventArgs e)
        {
            // Nothing happens when UI is null. ShowChart is called only when IsChartShown reports
            // the chart is not already open.
            if (UI != null && !UI.IsChartShown(ChartForm.CHART_NAME_UPSWEEPIFM))
                UI.ShowChart(ChartForm.CHART_NAME_UPSWEEPIFM);
        }

        private void btnDownSweep_Click(object sender, EventArgs e)
        {
            if (UI != null && !UI.IsChartShown(ChartForm.CHART_NAME_DOWNSWEEPIFM))
                UI.ShowChart(ChartForm.CHART_NAME_DOWNSWEEPIFM);
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private Label label1, label2, label3;
        private Label lblSig1, lblRef, lblSig2;
        private Label lblResult;
        private Button btnRun;
        private Button btnUpSweep;
        private Button btnDownSweep;
        private Button btnClose;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        static Label NewLabel(string strName, string strText, int x, int y, int w)
        {
            Label lbl = new Label();
            lbl.Name = strName;
            lbl.Text = strText;
            lbl.Location = new Point(x, y);
            lbl.Size = new Size(w, 16);
            return lbl;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.label1 = NewLabel("label1", "Signal 1 mixing frequency:", 12, 12, 160);
            this.label2 = NewLabel("label2", "Reference mixing frequency:", 12, 32, 160);
            this.label3 = NewLabel("label3", "Signal 2 mixing frequency:", 12, 52, 160);
            this.lblSig1 = NewLabel("lblSig1", "", 178, 12, 120);
            this.lblRef = NewLabel("lblRef", "", 178, 32, 120);
            this.lblSig2 = NewLabel("lblSig2", "", 178, 52, 120);
            this.lblResult = NewLabel("lblResult", "", 12, 78, 400);
            this.lblResult.Font = new Font(this.Font, FontStyle.Bold);

            this.btnRun = new Button();
            this.btnRun.Location = new Point(12, 104);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new Size(75, 23);
            this.btnRun.Text = "Run";
            this.btnRun.Click += new EventHandler(this.btnRun_Click);
            this.btnUpSweep = new Button();
            this.btnUpSweep.Location = new Point(93, 104);
            this.btnUpSweep.Name = "btnUpSweep";
            this.btnUpSweep.Size = new Size(100, 23);
            this.btnUpSweep.Text = "Up Sweep...";
            this.btnUpSweep.Click += new EventHandler(this.btnUpSweep_Click);
            this.btnDownSweep = new Button();
            this.btnDownSweep.Location = new Point(199, 104);
            this.btnDownSweep.Name = "btnDownSweep";
            this.btnDownSweep.Size = new Size(100, 23);
            this.btnDownSweep.Text = "Down Sweep...";
            this.btnDownSweep.Click += new EventHandler(this.btnDownSweep_Click);
            this.btnClose = new Button();
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(337, 104);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.Text = "Close";

            this.AcceptButton = this.btnRun;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(424, 138);
            this.Controls.AddRange(new Control[] { label1, label2, label3, lblSig1, lblRef, lblSig2, lblResult, btnRun, btnUpSweep, btnDownSweep, btnClose });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LOSeparationTestForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "LO Separation Test";
            this.Load += new EventHandler(this.LOSeparationTestForm_Load);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
