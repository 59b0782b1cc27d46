/*
 * Runs the flip test as a state machine driven by controller replies. Run sends MeasureToolingBall
 * (MeasuringFront). Its reply triggers SetPosition toward the flipped point (MovingToBack), that
 * reply triggers the second MeasureToolingBall (MeasuringBack), and the last reply shows the
 * result and returns to Idle. Each command's id is kept in _nIDWaiting, and a reply is taken only
 * when both its id and the step match, so late or foreign replies are dropped. Finish is the
 * single exit for success, error and cancel, and it resets the state and the buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Comm;
using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// Flip test: the beam is aimed at a tooling ball; the ball is measured in front sight, the
    /// instrument turns to the same ball in back sight (azimuth + pi, elevation -pi - El) and
    /// measures it again. Both measurements name the same point, so their distance and angle
    /// differences show the instrument's two-face error. A completed test is stored as the
    /// session's last flip test.
    /// </summary>
    public class FlipTestForm : CLRFormBase
    {
        /// <summary>
        /// Tells which reply the form is waiting for. In Idle every handler ignores incoming
        /// replies.
        /// </summary>
        enum Step
        {
            Idle,
            MeasuringFront,
            MovingToBack,
            MeasuringBack,
        }

        Step _step = Step.Idle;
        /// <summary>
        /// Id of the command in flight, or -1 when none. Stop and form closing use it to cancel
        /// that command.
        /// </summary>
        int _nIDWaiting = -1;
        /// <summary>
        /// Null until measured in the current run. Run clears both readings, so PointDifference is
        /// NaN while a test is under way.
        /// </summary>
        AzElRange _aerFront = null;
        AzElRange _aerBack = null;

        public FlipTestForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Distance in metres between the front and back sight points of the last completed
        /// test; NaN when none.
        /// </summary>
        public double PointDifference
        {
            get
            {
                if (_aerFront == null || _aerBack == null)
                    return double.NaN;
                // Both readings become 3D points compared by straight-line distance, so errors in
                // the angles and in the range all show in this one figure.
                return _aerFront.ToAsiPoint3D().Distance(_aerBack.ToAsiPoint3D());
            }
        }

        protected override void OnControllerConnect()
        {
            base.OnControllerConnect();
            _controller.OnPosition += new EventHandler<ClrEventArgsTxn<TxnClrPosition>>(OnPosition);
            _controller.OnMeasuredToolingBall += new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(OnMeasuredToolingBall);
        }

        protected override void OnControllerDisconnect()
        {
            base.OnControllerDisconnect();
            _controller.OnPosition -= new EventHandler<ClrEventArgsTxn<TxnClrPosition>>(OnPosition);
            _controller.OnMeasuredToolingBall -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(OnMeasuredToolingBall);
        }

        double Radius
        {
            // The same radius goes to both measurements and is subtracted from the range when
            // moving to back sight.
            get { return _controller.Session.Prefs.DefaultToolingBallRadius; }
        }

        void Log(string str)
        {
            listLog.Items.Add(str);
            // Scrolls so the newest line stays in view.
            listLog.TopIndex = listLog.Items.Count - 1;
        }

        /// <summary>
        /// A negative id ends the test with its error.
        /// </summary>
        bool Send(int nID, Step step)
        {
            if (nID < 0)
            {
                Finish(ClrController.ErrorLookup((ClrError)nID));
                return false;
            }
            // The step is set only once a valid id is known. A failed send goes to Finish instead
            // and leaves the form Idle.
            _nIDWaiting = nID;
            _step = step;
            return true;
        }

        void Finish(string strError)
        {
            _step = Step.Idle;
            _nIDWaiting = -1;
            // On success Finish(null) leaves lblResult as ShowResult wrote it. An error string
            // replaces that text in red.
            btnRun.Enabled = true;
            btnStop.Enabled = false;
            if (strError != null)
            {
                lblResult.ForeColor = Color.Red;
                lblResult.Text = strError;
            }
        }

        private void FlipTestForm_Load(object sender, EventArgs e)
        {
            if (_controller == null)
                EnableAllControls(false);
        }

        private void btnRun_Click(object sender, EventArgs e)
        {
            listLog.Items.Clear();
            lblResult.Text = "";
            // Clearing both readings keeps a previous run's result from mixing into this one.
            _aerFront = _aerBack = null;
            btnRun.Enabled = false;
            btnStop.Enabled = true;
            Log(string.Format(GetLocalStr("MeasuringTarget"), GetLocalStr("ToolingBall"), GetLocalStr("FrontSight")));
            Send(_controller.MeasureToolingBall(Radius), Step.MeasuringFront);
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            // Stop is sent only when a command is in flight. Finish then sets the id to -1 and the
            // step to Idle, so any reply arriving later is ignored.
            if (_nIDWaiting >= 0)
                _controller.Stop(_nIDWaiting);
            Finish(GetLocalStr("MeasurementUserCancel"));
        }

        private void FlipTestForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The command in flight is stopped before the form goes away, and the Idle step turns
            // any reply that still comes in into a no-op.
            if (_step != Step.Idle && _nIDWaiting >= 0)
                _controller.Stop(_nIDWaiting);
            _step = Step.Idle;
        }

        void OnMeasuredToolingBall(object sender, ClrEventArgsTxn<TxnClrMeasure> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(OnMeasuredToolingBall), sender, e);
                return;
            }
            // Replies to other requests, and replies that arrive after a cancel, fail this check
            // and are dropped.
            if (e.TransID != _nIDWaiting || (_step != Step.MeasuringFront && _step != Step.MeasuringBack))
                return;
            if (!e.Success || e.Txn == null)
            {
                Finish(string.Format(GetLocalStr("MeasurementError"), e.Error.ErrorString));
                return;
            }
            AzElRange aer = new AzElRange(e.Txn.Az1, e.Txn.El1, e.Txn.Range1);
            if (_step == Step.MeasuringFront)
            {
                _aerFront = aer;
                Log(string.Format(GetLocalStr("MeasuredToolingBall"), GetLocalStr("ToolingBall"), GetLocalStr("FrontSight")));
                // Aim at the same ball from the other face, short of it by the search radius.
                AzElRange aerBack = aer.Flip();
                Log(string.Format(GetLocalStr("MovingToTarget"), GetLocalStr("ToolingBall"), GetLocalStr("BackSight")));
                Send(_controller.SetPosition(aerBack.Range - Radius, aerBack.Az, aerBack.El), Step.MovingToBack);
            }
            else
            {
                // The second reading completes the test. The result is shown first, then the
                // session timestamp is set, then Finish clears the waiting state.
                _aerBack = aer;
                Log(string.Format(GetLocalStr("MeasuredToolingBall"), GetLocalStr("ToolingBall"), GetLocalStr("BackSight")));
                ShowResult();
                // The setter stores now and the current air temperature.
                _controller.Session.LastFlipTestTime = DateTime.Now;
                Finish(null);
            }
        }

        void OnPosition(object sender, ClrEventArgsTxn<TxnClrPosition> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<ClrEventArgsTxn<TxnClrPosition>>(OnPosition), sender, e);
                return;
            }
            // Only the reply to the back-sight move matters here. If it succeeded, the back
            // measurement starts.
            if (e.TransID != _nIDWaiting || _step != Step.MovingToBack)
                return;
            if (!e.Success)
            {
                Finish(string.Format(GetLocalStr("FailedToMoveToPosition"), e.Error.ErrorString));
                return;
            }
            Log(string.Format(GetLocalStr("MeasuringTarget"), GetLocalStr("ToolingBall"), GetLocalStr("BackSight")));
            Send(_controller.MeasureToolingBall(Radius), Step.MeasuringBack);
        }

        void ShowResult()
        {
            DisplayFormat fmt = _controller.Session.Prefs.DisplayFormat;
            // The back sight angles turned back to front sight, so both pairs compare directly.
            AzElRange aerBackAsFront = _aerBack.Flip();
            // IEEERemainder folds the azimuth difference into -pi..pi, so readings on either side
            // of the 0/2pi wrap give a small value. For example, 6.282185 - 0.001 = 6.281185
            // becomes about -0.002.
            double rdAz = Math.IEEERemainder(aerBackAsFront.Az - _aerFront.Az, 2 * Math.PI);
            // Elevation needs no wrap, so the difference is used as it is.
            double rdEl = aerBackAsFront.El - _aerFront.El;
            // Black replaces any red left by an earlier error.
            lblResult.ForeColor = Color.Black;
            lblResult.Text = string.Format("Difference: {0} {1} (Az {2} {3}, El {4} {5})",
                fmt.FormatLinearToString(fmt.LinearUnitsToUserUnits(PointDifference)), fmt.LinearUnitsSuffix,
                fmt.FormatAngleToString(fmt.AngularUnitsToUserUnits(rdAz)), fmt.AngularUnitsSuffix,
                fmt.FormatAngleToString(fmt.AngularUnitsToUserUnits(rdEl)), fmt.AngularUnitsSuffix);
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private ListBox listLog;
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

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.listLog = new ListBox();
            this.lblResult = new Label();
            this.btnRun = new Button();
            this.btnStop = new Button();
            this.btnClose = new Button();
            this.SuspendLayout();

            this.label1.Location = new Point(12, 9);
            this.label1.Size = new Size(456, 30);
            this.label1.Text = "Aim the beam at a tooling ball, then press Run. The ball is measured in front sight and again in back sight.";

            this.listLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listLog.IntegralHeight = false;
            this.listLog.Location = new Point(12, 42);
            this.listLog.Name = "listLog";
            this.listLog.Size = new Size(456, 130);

            this.lblResult.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblResult.Font = new Font(this.Font, FontStyle.Bold);
            this.lblResult.Location = new Point(12, 178);
            this.lblResult.Name = "lblResult";
            this.lblResult.Size = new Size(456, 18);

            this.btnRun.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnRun.Location = new Point(12, 204);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new Size(75, 23);
            this.btnRun.Text = "Run";
            this.btnRun.Click += new EventHandler(this.btnRun_Click);
            this.btnStop.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnStop.Enabled = false;
            this.btnStop.Location = new Point(93, 204);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new Size(75, 23);
            this.btnStop.Text = "Stop";
            this.btnStop.Click += new EventHandler(this.btnStop_Click);
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(393, 204);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.Text = "Close";

            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(480, 238);
            this.Controls.AddRange(new Control[] { label1, listLog, lblResult, btnRun, btnStop, btnClose });
            this.MinimizeBox = false;
            this.Name = "FlipTestForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Flip Test";
            this.Load += new EventHandler(this.FlipTestForm_Load);
            this.FormClosing += new FormClosingEventHandler(this.FlipTestForm_FormClosing);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
