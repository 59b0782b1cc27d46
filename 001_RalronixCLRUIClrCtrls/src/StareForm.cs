/*
 * Runs one stare measurement through the controller. Measure calls MeasureStare and keeps the
 * returned transaction ID; while that ID is awaited, stare scan data events are listed as points.
 * The OnMeasuredStare event with the same ID ends the wait, resets the buttons and shows the
 * result or the error. Controller events are attached in OnControllerConnect and removed in
 * OnControllerDisconnect, and both handlers move to the UI thread before touching controls. Stop
 * and closing the form ask the controller to stop the awaited transaction.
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
    /// Stare measurement: the beam stays where it points and the instrument measures range and
    /// quality there. The stare scan points arriving meanwhile are listed, then the result.
    /// </summary>
    public class StareForm : CLRFormBase
    {
        /// <summary>
        /// -1 when no measurement is awaited; otherwise the transaction ID MeasureStare returned.
        /// </summary>
        int _nIDWaiting = -1;

        public StareForm()
        {
            InitializeComponent();
        }

        protected override void OnControllerConnect()
        {
            base.OnControllerConnect();
            // These handlers are removed by equal delegates in OnControllerDisconnect.
            _controller.OnMeasuredStare += new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(OnMeasuredStare);
            _controller.OnStareScanData += new EventHandler<ClrEventArgsTxn<TxnClrStareScanData>>(OnStareScanData);
        }

        protected override void OnControllerDisconnect()
        {
            base.OnControllerDisconnect();
            _controller.OnMeasuredStare -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(OnMeasuredStare);
            _controller.OnStareScanData -= new EventHandler<ClrEventArgsTxn<TxnClrStareScanData>>(OnStareScanData);
        }

        string FormatPoint(double rAz, double rEl, double rRange, double rQuality)
        {
            // Angles and range are converted to the user's units from the session preferences and
            // get their suffixes; quality is printed raw with one decimal, e.g. 87.26 as 87.3.
            DisplayFormat fmt = _controller.Session.Prefs.DisplayFormat;
            return string.Format("Az {0} {1}, El {2} {3}, Range {4} {5}, Quality {6:F1}",
                fmt.FormatAngleToString(fmt.AngularUnitsToUserUnits(rAz)), fmt.AngularUnitsSuffix,
                fmt.FormatAngleToString(fmt.AngularUnitsToUserUnits(rEl)), fmt.AngularUnitsSuffix,
                fmt.FormatLinearToString(fmt.LinearUnitsToUserUnits(rRange)), fmt.LinearUnitsSuffix,
                rQuality);
        }

        void OnStareScanData(object sender, ClrEventArgsTxn<TxnClrStareScanData> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<ClrEventArgsTxn<TxnClrStareScanData>>(OnStareScanData), sender, e);
                return;
            }
            // Scan data arriving while nothing is awaited is dropped; the event's transaction ID
            // is not compared here.
            if (_nIDWaiting < 0 || e.Txn == null || e.Txn.ScanData == null)
                return;
            // BeginUpdate and EndUpdate batch the adds so the list redraws once per event.
            listPoints.BeginUpdate();
            foreach (AzElRangeQuality aerq in e.Txn.ScanData)
                listPoints.Items.Add(FormatPoint(aerq.Az, aerq.El, aerq.Range, aerq.Quality));
            listPoints.EndUpdate();
            listPoints.TopIndex = listPoints.Items.Count - 1;
        }

        void OnMeasuredStare(object sender, ClrEventArgsTxn<TxnClrMeasure> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(OnMeasuredStare), sender, e);
                return;
            }
            // Only the reply to the awaited ID ends the wait; replies to other or earlier requests
            // are ignored.
            if (e.TransID != _nIDWaiting)
                return;
            // Cleared before the result is shown, so later scan data is no longer listed.
            _nIDWaiting = -1;
            btnMeasure.Enabled = true;
            btnStop.Enabled = false;
            if (e.Success && e.Txn != null)
                lblResult.Text = FormatPoint(e.Txn.Az1, e.Txn.El1, e.Txn.Range1, e.Txn.Quality);
            else
                lblResult.Text = string.Format(GetLocalStr("MeasurementError"), e.Error.ErrorString);
        }

        private void StareForm_Load(object sender, EventArgs e)
        {
            if (_controller == null)
                EnableAllControls(false);
        }

        private void btnMeasure_Click(object sender, EventArgs e)
        {
            listPoints.Items.Clear();
            lblResult.Text = "";
            int nID = _controller.MeasureStare();
            if (nID < 0)
            {
                // A negative return is an error code; nothing is awaited and the buttons stay as
                // they are.
                lblResult.Text = ClrController.ErrorLookup((ClrError)nID);
                return;
            }
            _nIDWaiting = nID;
            btnMeasure.Enabled = false;
            btnStop.Enabled = true;
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            // Stop is only requested; the wait ends when the reply for this ID arrives through
            // OnMeasuredStare.
            if (_nIDWaiting >= 0)
                _controller.Stop(_nIDWaiting);
        }

        private void StareForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing asks for a stop but does not wait for the reply.
            if (_nIDWaiting >= 0)
                _controller.Stop(_nIDWaiting);
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private ListBox listPoints;
        private Label label2;
        private Label lblResult;
        private Button btnMeasure;
        private Button btnStop;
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
            this.listPoints = new ListBox();
            this.label2 = new Label();
            this.lblResult = new Label();
            this.btnMeasure = new Button();
            this.btnStop = new Button();
            this.btnClose = new Button();
            this.SuspendLayout();

            this.label1.Location = new Point(12, 9);
            this.label1.Size = new Size(200, 16);
            this.label1.Text = "Stare scan points:";
            this.listPoints.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listPoints.IntegralHeight = false;
            this.listPoints.Location = new Point(12, 28);
            this.listPoints.Name = "listPoints";
            this.listPoints.Size = new Size(516, 150);

            this.label2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.label2.Location = new Point(12, 186);
            this.label2.Size = new Size(50, 16);
            this.label2.Text = "Result:";
            this.lblResult.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblResult.Location = new Point(64, 186);
            this.lblResult.Name = "lblResult";
            this.lblResult.Size = new Size(464, 16);

            this.btnMeasure.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnMeasure.Location = new Point(12, 210);
            this.btnMeasure.Name = "btnMeasure";
            this.btnMeasure.Size = new Size(75, 23);
            this.btnMeasure.Text = "Measure";
            this.btnMeasure.Click += new EventHandler(this.btnMeasure_Click);
            this.btnStop.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnStop.Enabled = false;
            this.btnStop.Location = new Point(93, 210);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new Size(75, 23);
            this.btnStop.Text = "Stop";
            this.btnStop.Click += new EventHandler(this.btnStop_Click);
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(453, 210);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.Text = "Close";

            this.AcceptButton = this.btnMeasure;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(540, 244);
            this.Controls.AddRange(new Control[] { label1, listPoints, label2, lblResult, btnMeasure, btnStop, btnClose });
            this.MinimizeBox = false;
            this.Name = "StareForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Stare";
            this.Load += new EventHandler(this.StareForm_Load);
            this.FormClosing += new FormClosingEventHandler(this.StareForm_FormClosing);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
