/*
 * Keeps the displayed position in step with the instrument's position replies. Each command's id
 * goes through SendCommand, and a reply with that id sets or clears the status line. The Az, El
 * and Range labels are refreshed from every successful position reply, whatever its id. Typed
 * values go from user units to instrument units through the DisplayFormat in the preferences, and
 * replies go back the same way. Load takes over the shared keyboard hook, and FormClosing hands it
 * back in the state it was found.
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
    /// Shows where the beam points and moves it: to a typed azimuth/elevation (and range, when
    /// given), or in steps with the arrow buttons and, while the form is open, with Ctrl+arrow keys
    /// through KeyboardHookClr. Values are typed and shown in the user's display units.
    /// </summary>
    public class BeamPositionForm : CLRFormBase
    {
        /// <summary>
        /// Id of the last command sent, or -1. Only the reply with this id touches the status
        /// label.
        /// </summary>
        int _nIDWaiting = -1;
        /// <summary>
        /// Whether the shared hook was on before this form enabled it, restored on closing.
        /// </summary>
        bool _bHookWasEnabled = false;
        /// <summary>
        /// MinValue makes the first key step always pass the rate check.
        /// </summary>
        DateTime _tmLastKeyMove = DateTime.MinValue;

        public BeamPositionForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read on every use, so the current preferences always apply.
        /// </summary>
        DisplayFormat Format
        {
            get { return _controller.Session.Prefs.DisplayFormat; }
        }

        #region Controller Callbacks
        protected override void OnControllerConnect()
        {
            base.OnControllerConnect();
            _controller.OnPosition += new EventHandler<ClrEventArgsTxn<TxnClrPosition>>(OnPosition);
        }

        protected override void OnControllerDisconnect()
        {
            base.OnControllerDisconnect();
            _controller.OnPosition -= new EventHandler<ClrEventArgsTxn<TxnClrPosition>>(OnPosition);
        }

        void OnPosition(object sender, ClrEventArgsTxn<TxnClrPosition> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<ClrEventArgsTxn<TxnClrPosition>>(OnPosition), sender, e);
                return;
            }
            // Replies to other commands leave the status line alone.
            if (e.TransID == _nIDWaiting)
            {
                _nIDWaiting = -1;
                if (!e.Success)
                    lblStatus.Text = string.Format(GetLocalStr("FailedToMoveToPosition"), e.Error.ErrorString);
                else
                    lblStatus.Text = "";
            }
            // Updated from any successful reply, including replies to requests this form did not
            // send.
            if (e.Success && e.Txn != null)
            {
                DisplayFormat fmt = Format;
                // Converts to user units first, then formats and adds the unit suffix.
                lblAz.Text = fmt.FormatAngleToString(fmt.AngularUnitsToUserUnits(e.Txn.Az)) + " " + fmt.AngularUnitsSuffix;
                lblEl.Text = fmt.FormatAngleToString(fmt.AngularUnitsToUserUnits(e.Txn.El)) + " " + fmt.AngularUnitsSuffix;
                lblRange.Text = fmt.FormatLinearToString(fmt.LinearUnitsToUserUnits(e.Txn.Range)) + " " + fmt.LinearUnitsSuffix;
            }
        }
        #endregion

        #region UI Callbacks
        private void BeamPositionForm_Load(object sender, EventArgs e)
        {
            if (_controller == null)
            {
                EnableAllControls(false);
                return;
            }
            DisplayFormat fmt = Format;
            // The chained assignment gives all three angle labels the same suffix.
            lblAzUnits.Text = lblElUnits.Text = lblStepUnits.Text = fmt.AngularUnitsSuffix;
            lblRangeUnits.Text = fmt.LinearUnitsSuffix;
            // The default step is ten times the hook's StepSize, converted to user units. For
            // example, a StepSize of 0.05 becomes 0.5 before conversion.
            txtStep.Text = fmt.FormatAngleToString(fmt.AngularUnitsToUserUnits(KeyboardHookClr.Instance.StepSize * 10));

            KeyboardHookClr.Instance.OnKeyboardEvent += new EventHandler<KeyboardClrEventArgs>(OnKeyboardEvent);
            // The previous state is saved before the hook is forced on, so closing can restore it.
            _bHookWasEnabled = KeyboardHookClr.Instance.Enabled;
            KeyboardHookClr.Instance.Enabled = true;

            SendCommand(_controller.GetPosition());
        }

        private void BeamPositionForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Unsubscribes before restoring the hook, so no key event reaches this closing form.
            KeyboardHookClr.Instance.OnKeyboardEvent -= new EventHandler<KeyboardClrEventArgs>(OnKeyboardEvent);
            KeyboardHookClr.Instance.Enabled = _bHookWasEnabled;
        }

        void OnKeyboardEvent(object sender, KeyboardClrEventArgs e)
        {
            // Other hook actions are ignored here.
            if (e.Action != KeyboardAction.MoveIncrement || _controller == null)
                return;
            // Held keys repeat faster than the instrument moves; BeamSteeringKeyRepeatRate (ms)
            // limits how often a step is sent.
            DateTime now = DateTime.Now;
            // With a rate of 200 ms, key events at 0, 50, 120 and 210 ms send steps only at 0 and
            // 210.
            if ((now - _tmLastKeyMove).TotalMilliseconds < _controller.Session.Prefs.BeamSteeringKeyRepeatRate)
                return;
            _tmLastKeyMove = now;
            // The hook's increments are passed as they are, without unit conversion, unlike Jog.
            SendCommand(_controller.MoveIncrement(e.AzIncrement, e.ElIncrement));
        }

        /// <summary>
        /// A negative id is an error code and is shown; otherwise its reply is awaited.
        /// </summary>
        void SendCommand(int nID)
        {
            if (nID < 0)
            {
                // Clearing the wait keeps a late reply to an earlier command from overwriting this
                // error.
                _nIDWaiting = -1;
                lblStatus.Text = string.Format(GetLocalStr("FailedToSetPosition"), ClrController.ErrorLookup((ClrError)nID));
            }
            else
            {
                _nIDWaiting = nID;
                lblStatus.Text = "";
            }
        }

        private void btnMoveTo_Click(object sender, EventArgs e)
        {
            double rAz, rEl, rRange;
            // Both angles must parse with the current culture. Otherwise nothing is sent and no
            // message appears.
            if (!double.TryParse(txtAz.Text, out rAz) || !double.TryParse(txtEl.Text, out rEl))
                return;
            DisplayFormat fmt = Format;
            rAz = fmt.UserUnitsToAngularUnits(rAz);
            rEl = fmt.UserUnitsToAngularUnits(rEl);
            // Range is optional. A parsable range uses SetPosition, and an empty or invalid one
            // moves by angle alone through MoveTo.
            if (double.TryParse(txtRange.Text, out rRange))
                SendCommand(_controller.SetPosition(fmt.UserUnitsToLinearUnits(rRange), rAz, rEl));
            else
                SendCommand(_controller.MoveTo(rAz, rEl));
        }

        void Jog(double rAzSign, double rElSign)
        {
            double rStep;
            // A non-numeric, zero or negative step sends nothing. Direction comes only from the
            // sign arguments.
            if (!double.TryParse(txtStep.Text, out rStep) || rStep <= 0)
                return;
            rStep = Format.UserUnitsToAngularUnits(rStep);
            SendCommand(_controller.MoveIncrement(rAzSign * rStep, rElSign * rStep));
        }

        /// <summary>
        /// Left and Down use negative signs, and Right and Up use positive ones.
        /// </summary>
        private void btnLeft_Click(object sender, EventArgs e) { Jog(-1, 0); }
        private void btnRight_Click(object sender, EventArgs e) { Jog(1, 0); }
        private void btnUp_Click(object sender, EventArgs e) { Jog(0, 1); }
        private void btnDown_Click(object sender, EventArgs e) { Jog(0, -1); }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            SendCommand(_controller.GetPosition());
        }
        #endregion

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBoxCurrent;
        private Label label1, label2, label3;
        private Label lblAz, lblEl, lblRange;
        private GroupBox groupBoxMove;
        private Label label4, label5, label6;
        private TextBox txtAz, txtEl, txtRange;
        private Label lblAzUnits, lblElUnits, lblRangeUnits;
        private Button btnMoveTo;
        private GroupBox groupBoxJog;
        private Label label7;
        private TextBox txtStep;
        private Label lblStepUnits;
        private Button btnLeft, btnRight, btnUp, btnDown;
        private Button btnRefresh;
        private Button btnClose;
        private Label lblStatus;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout helper: every label gets a fixed height of 16. Callers change the height
        /// afterwards where needed, as lblStatus does.
        /// </summary>
        static Label NewLabel(string strName, string strText, int x, int y, int w)
        {
            Label lbl = new Label();
            lbl.Name = strName;
            lbl.Text = strText;
            lbl.Location = new Point(x, y);
            lbl.Size = new Size(w, 16);
            return lbl;
        }

        /// <summary>
        /// A null handler makes a button with no Click handler, as used for Close, which works
        /// through DialogResult.
        /// </summary>
        static Button NewButton(string strName, string strText, int x, int y, int w, EventHandler onClick)
        {
            Button btn = new Button();
            btn.Name = strName;
            btn.Text = strText;
            btn.Location = new Point(x, y);
            btn.Size = new Size(w, 23);
            if (onClick != null)
                btn.Click += onClick;
            return btn;
        }

        static TextBox NewTextBox(string strName, int x, int y)
        {
            TextBox txt = new TextBox();
            txt.Name = strName;
            txt.Location = new Point(x, y);
            txt.Size = new Size(90, 20);
            return txt;
        }

        /// <summary>
        /// AcceptButton makes Enter trigger Move, and CancelButton makes Esc close the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // groupBoxCurrent
            // 
            this.groupBoxCurrent = new GroupBox();
            this.groupBoxCurrent.Text = "Current Position";
            this.groupBoxCurrent.Location = new Point(12, 12);
            this.groupBoxCurrent.Size = new Size(300, 86);
            this.label1 = NewLabel("label1", "Azimuth:", 10, 20, 70);
            this.label2 = NewLabel("label2", "Elevation:", 10, 40, 70);
            this.label3 = NewLabel("label3", "Range:", 10, 60, 70);
            this.lblAz = NewLabel("lblAz", "", 90, 20, 200);
            this.lblEl = NewLabel("lblEl", "", 90, 40, 200);
            this.lblRange = NewLabel("lblRange", "", 90, 60, 200);
            this.groupBoxCurrent.Controls.AddRange(new Control[] { label1, label2, label3, lblAz, lblEl, lblRange });
            // 
            // groupBoxMove
            // 
            this.groupBoxMove = new GroupBox();
            this.groupBoxMove.Text = "Move To";
            this.groupBoxMove.Location = new Point(12, 104);
            this.groupBoxMove.Size = new Size(300, 110);
            this.label4 = NewLabel("label4", "Azimuth:", 10, 22, 70);
            this.label5 = NewLabel("label5", "Elevation:", 10, 48, 70);
            this.label6 = NewLabel("label6", "Range:", 10, 74, 70);
            this.txtAz = NewTextBox("txtAz", 90, 20);
            this.txtEl = NewTextBox("txtEl", 90, 46);
            this.txtRange = NewTextBox("txtRange", 90, 72);
            this.lblAzUnits = NewLabel("lblAzUnits", "", 184, 22, 30);
            this.lblElUnits = NewLabel("lblElUnits", "", 184, 48, 30);
            this.lblRangeUnits = NewLabel("lblRangeUnits", "", 184, 74, 30);
            this.btnMoveTo = NewButton("btnMoveTo", "Move", 218, 44, 75, new EventHandler(this.btnMoveTo_Click));
            this.groupBoxMove.Controls.AddRange(new Control[] { label4, label5, label6, txtAz, txtEl, txtRange, lblAzUnits, lblElUnits, lblRangeUnits, btnMoveTo });
            // 
            // groupBoxJog
            // 
            this.groupBoxJog = new GroupBox();
            this.groupBoxJog.Text = "Step (Ctrl+arrow keys)";
            this.groupBoxJog.Location = new Point(12, 220);
            this.groupBoxJog.Size = new Size(300, 110);
            this.label7 = NewLabel("label7", "Step:", 10, 22, 40);
            this.txtStep = NewTextBox("txtStep", 54, 20);
            this.lblStepUnits = NewLabel("lblStepUnits", "", 148, 22, 30);
            this.btnUp = NewButton("btnUp", "Up", 200, 16, 50, new EventHandler(this.btnUp_Click));
            this.btnLeft = NewButton("btnLeft", "Left", 170, 44, 50, new EventHandler(this.btnLeft_Click));
            this.btnRight = NewButton("btnRight", "Right", 228, 44, 50, new EventHandler(this.btnRight_Click));
            this.btnDown = NewButton("btnDown", "Down", 200, 72, 50, new EventHandler(this.btnDown_Click));
            this.groupBoxJog.Controls.AddRange(new Control[] { label7, txtStep, lblStepUnits, btnUp, btnLeft, btnRight, btnDown });
            // 
            // lblStatus, buttons
            // 
            this.lblStatus = NewLabel("lblStatus", "", 12, 338, 300);
            this.lblStatus.Height = 48;
            this.lblStatus.ForeColor = Color.Red;
            this.btnRefresh = NewButton("btnRefresh", "Refresh", 156, 392, 75, new EventHandler(this.btnRefresh_Click));
            this.btnClose = NewButton("btnClose", "Close", 237, 392, 75, null);
            this.btnClose.DialogResult = DialogResult.Cancel;
            // 
            // BeamPositionForm
            // 
            this.AcceptButton = this.btnMoveTo;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(324, 427);
            this.Controls.AddRange(new Control[] { groupBoxCurrent, groupBoxMove, groupBoxJog, lblStatus, btnRefresh, btnClose });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BeamPositionForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Beam Position";
            this.Load += new EventHandler(this.BeamPositionForm_Load);
            this.FormClosing += new FormClosingEventHandler(this.BeamPositionForm_FormClosing);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
