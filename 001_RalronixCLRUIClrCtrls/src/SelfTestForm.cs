/*
 * Drives a SelfTest object from a dialog. Load builds it on the controller and subscribes to its
 * status events, and the Run and Stop buttons start and stop it. Each status event adds a log line
 * and refreshes the reference arm and mirror labels. The status that reports the Finished state
 * resets the buttons and sets the verdict, and a pass records LastSelfTestTime in the session.
 * Closing stops the test, removes the handler and makes the dialog result OK only for a pass.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// Runs the instrument self test (reference arm, then mirror measurements) and shows each
    /// step and the verdict of each check. A passed test is stored as the session's last self test
    /// (time and temperature). The dialog ends with OK after a pass, Cancel otherwise.
    /// </summary>
    public class SelfTestForm : CLRFormBase
    {
        /// <summary>
        /// Stays null when Load finds no controller; the Run and Stop handlers assume it is set.
        /// </summary>
        SelfTest _selfTest = null;
        /// <summary>
        /// Reset to null at every Run and set only in the Finished branch of OnSelfTestStatus, so
        /// it reflects the latest run alone.
        /// </summary>
        bool? _bPassed = null;

        public SelfTestForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Verdict of the last run: null while running, not run or aborted.
        /// </summary>
        public bool? Passed
        {
            get { return _bPassed; }
        }

        private void SelfTestForm_Load(object sender, EventArgs e)
        {
            // Without a controller no SelfTest can be built, so the controls are disabled and no
            // handler is attached.
            if (_controller == null)
            {
                EnableAllControls(false);
                return;
            }
            _selfTest = new SelfTest(_controller);
            _selfTest.OnStatus += new EventHandler<SelfTestStatusEventArgs>(OnSelfTestStatus);
        }

        private void SelfTestForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_selfTest != null)
            {
                _selfTest.Stop();
                // A newly built delegate removes the one added in Load because delegates with the
                // same target and method compare equal.
                _selfTest.OnStatus -= new EventHandler<SelfTestStatusEventArgs>(OnSelfTestStatus);
            }
            // Runs on every close path, including the Close button whose own result is Cancel:
            // only a true verdict gives OK, while null or false give Cancel.
            DialogResult = (_bPassed == true) ? DialogResult.OK : DialogResult.Cancel;
        }

        private void btnRun_Click(object sender, EventArgs e)
        {
            listLog.Items.Clear();
            lblResult.Text = "";
            lblRefArm.Text = lblMirror.Text = "";
            _bPassed = null;
            // The buttons swap only when Run reports it started; otherwise they stay as they are
            // and the verdict stays null.
            if (_selfTest.Run())
            {
                btnRun.Enabled = false;
                btnStop.Enabled = true;
            }
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            _selfTest.Stop();
        }

        /// <summary>
        /// A check not yet decided (null) shows no verdict text, so a partial status does not print
        /// a false FAILED.
        /// </summary>
        static string Verdict(bool? b)
        {
            return b == null ? "" : (b == true ? "passed" : "FAILED");
        }

        void OnSelfTestStatus(object sender, SelfTestStatusEventArgs e)
        {
            // Status may come from another thread; BeginInvoke posts the same call to the UI
            // thread without blocking the sender, and that call runs the body below.
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<SelfTestStatusEventArgs>(OnSelfTestStatus), sender, e);
                return;
            }
            listLog.Items.Add(e.StatusMessage);
            listLog.TopIndex = listLog.Items.Count - 1;

            // A NaN quality means this status carries no reference arm result, so the label keeps
            // its earlier text.
            if (!double.IsNaN(e.RefArmQuality))
                lblRefArm.Text = string.Format("Reference arm: length {0:G6}, quality {1:G4} {2}",
                    e.RefArmLength, e.RefArmQuality, Verdict(e.PassedRefArmQuality));
            // The mirror line is drawn only once at least one range sample exists.
            if (e.MirrorRangeStat != null && e.MirrorRangeStat.Count > 0)
                lblMirror.Text = string.Format("Mirror: offset {0:G4} {1}, std dev {2:G4} {3}, quality {4:G4} {5}",
                    e.MirrorRangeStat.Mean, Verdict(e.PassedMirrorOffsetDelta),
                    e.MirrorRangeStat.StandardDeviation, Verdict(e.PassedMirrorOffsetStdDev),
                    e.MirrorQualityStat.Mean, Verdict(e.PassedMirrorMeanQuality));

            if (e.State == SelfTest.State.Finished)
            {
                btnRun.Enabled = true;
                btnStop.Enabled = false;
                // A timeout or user cancel overrides the checks: with PassedOverall true but
                // TimedOut true the verdict is null, the timeout text is shown and the dialog ends
                // with Cancel.
                _bPassed = (e.UserCancel || e.TimedOut) ? null : e.PassedOverall;
                if (_bPassed == true)
                {
                    // The setter stores now and the current air temperature.
                    _controller.Session.LastSelfTestTime = DateTime.Now;
                    lblResult.ForeColor = Color.Green;
                    lblResult.Text = "Self test passed.";
                }
                else if (_bPassed == false)
                {
                    lblResult.ForeColor = Color.Red;
                    lblResult.Text = "Self test failed.";
                }
                else
                {
                    lblResult.ForeColor = Color.Red;
                    // For a null verdict a timeout is reported first, then a user stop, and
                    // otherwise the error code is looked up.
                    lblResult.Text = e.TimedOut ? GetLocalStr("TimeoutError") :
                        (e.UserCancel ? "Self test stopped." : "Self test aborted: " + ClrController.ErrorLookup(e.ErrorCode));
                }
            }
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private ListBox listLog;
        private Label lblRefArm;
        private Label lblMirror;
        private Label lblResult;
        private Button btnRun;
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

        /// <summary>
        /// btnClose is both CancelButton and a Cancel-result button, so Esc closes the dialog, and
        /// FormClosing still sets the final result.
        /// </summary>
        private void InitializeComponent()
        {
            this.listLog = new ListBox();
            this.lblRefArm = new Label();
            this.lblMirror = new Label();
            this.lblResult = new Label();
            this.btnRun = new Button();
            this.btnStop = new Button();
            this.btnClose = new Button();
            this.SuspendLayout();

            this.listLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listLog.IntegralHeight = false;
            this.listLog.Location = new Point(12, 12);
            this.listLog.Name = "listLog";
            this.listLog.Size = new Size(456, 180);

            this.lblRefArm.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblRefArm.Location = new Point(12, 198);
            this.lblRefArm.Name = "lblRefArm";
            this.lblRefArm.Size = new Size(456, 16);
            this.lblMirror.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblMirror.Location = new Point(12, 216);
            this.lblMirror.Name = "lblMirror";
            this.lblMirror.Size = new Size(456, 16);
            this.lblResult.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblResult.Font = new Font(this.Font, FontStyle.Bold);
            this.lblResult.Location = new Point(12, 236);
            this.lblResult.Name = "lblResult";
            this.lblResult.Size = new Size(456, 18);

            this.btnRun.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnRun.Location = new Point(12, 262);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new Size(75, 23);
            this.btnRun.Text = "Run";
            this.btnRun.Click += new EventHandler(this.btnRun_Click);
            this.btnStop.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnStop.Enabled = false;
            this.btnStop.Location = new Point(93, 262);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new Size(75, 23);
            this.btnStop.Text = "Stop";
            this.btnStop.Click += new EventHandler(this.btnStop_Click);
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(393, 262);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.Text = "Close";

            this.AcceptButton = this.btnRun;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(480, 296);
            this.Controls.AddRange(new Control[] { listLog, lblRefArm, lblMirror, lblResult, btnRun, btnStop, btnClose });
            this.MinimizeBox = false;
            this.Name = "SelfTestForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Self Test";
            this.Load += new EventHandler(this.SelfTestForm_Load);
            this.FormClosing += new FormClosingEventHandler(this.SelfTestForm_FormClosing);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
