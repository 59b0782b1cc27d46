/*
 * Sends GetFocusLimits on load and on Read, and SetFocusLimits on Set, one command at a time. Send
 * stores the command's id and disables the controls, and OnFocusLimits re-enables them when the
 * reply with that id arrives. A successful reply fills the fields, converted from instrument units
 * to the user's units. A failed reply, or a negative id from the controller, shows an error
 * instead.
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
    /// Reads the instrument's focus limits when it opens and sets new ones. The limits are shown
    /// and typed in the user's linear units; an empty or unreadable field sends nothing.
    /// </summary>
    public class FocusLimitsForm : CLRFormBase
    {
        /// <summary>
        /// Id of the pending command, or -1 when none. Replies with any other id are ignored.
        /// </summary>
        int _nIDWaiting = -1;

        public FocusLimitsForm()
        {
            InitializeComponent();
        }

        protected override void OnControllerConnect()
        {
            base.OnControllerConnect();
            _controller.OnFocusLimits += new EventHandler<ClrEventArgsTxn<TxnClrFocusLimits>>(OnFocusLimits);
        }

        protected override void OnControllerDisconnect()
        {
            base.OnControllerDisconnect();
            _controller.OnFocusLimits -= new EventHandler<ClrEventArgsTxn<TxnClrFocusLimits>>(OnFocusLimits);
        }

        void OnFocusLimits(object sender, ClrEventArgsTxn<TxnClrFocusLimits> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<ClrEventArgsTxn<TxnClrFocusLimits>>(OnFocusLimits), sender, e);
                return;
            }
            if (e.TransID != _nIDWaiting)
                return;
            // The id is cleared so that a repeated reply with the same id is not handled twice.
            _nIDWaiting = -1;
            EnableAllControls(true);
            if (e.Success && e.Txn != null)
            {
                DisplayFormat fmt = _controller.Session.Prefs.DisplayFormat;
                // Both fields are rewritten from the reply in the user's units, replacing whatever
                // was typed.
                txtMin.Text = fmt.FormatLinearToString(fmt.LinearUnitsToUserUnits(e.Txn.MinLimit));
                txtMax.Text = fmt.FormatLinearToString(fmt.LinearUnitsToUserUnits(e.Txn.MaxLimit));
                lblStatus.Text = "";
            }
            else
            {
                // When the reply failed, the fields keep their previous text.
                lblStatus.Text = e.Error.ErrorString;
            }
        }

        void Send(int nID)
        {
            // A negative id means the command was not sent. The controls stay enabled so the user
            // can try again.
            if (nID < 0)
            {
                lblStatus.Text = ClrController.ErrorLookup((ClrError)nID);
                return;
            }
            _nIDWaiting = nID;
            EnableAllControls(false);
        }

        private void FocusLimitsForm_Load(object sender, EventArgs e)
        {
            if (_controller == null)
            {
                EnableAllControls(false);
                return;
            }
            // Both unit labels show the same suffix, since both limits are linear values.
            lblMinUnits.Text = lblMaxUnits.Text = _controller.Session.Prefs.DisplayFormat.LinearUnitsSuffix;
            Send(_controller.GetFocusLimits());
        }

        private void btnSet_Click(object sender, EventArgs e)
        {
            double rMin, rMax;
            // TryParse uses the current culture. If either field fails to parse, the click does
            // nothing and no message is shown.
            if (!double.TryParse(txtMin.Text, out rMin) || !double.TryParse(txtMax.Text, out rMax))
                return;
            DisplayFormat fmt = _controller.Session.Prefs.DisplayFormat;
            // The typed values are converted from user units back to instrument linear units
            // before they are sent.
            Send(_controller.SetFocusLimits(fmt.UserUnitsToLinearUnits(rMin), fmt.UserUnitsToLinearUnits(rMax)));
        }

        private void btnGet_Click(object sender, EventArgs e)
        {
            Send(_controller.GetFocusLimits());
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private Label label2;
        private TextBox txtMin;
        private TextBox txtMax;
        private Label lblMinUnits;
        private Label lblMaxUnits;
        private Label lblStatus;
        private Button btnGet;
        private Button btnSet;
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
            this.label2 = new Label();
            this.txtMin = new TextBox();
            this.txtMax = new TextBox();
            this.lblMinUnits = new Label();
            this.lblMaxUnits = new Label();
            this.lblStatus = new Label();
            this.btnGet = new Button();
            this.btnSet = new Button();
            this.btnClose = new Button();
            this.SuspendLayout();

            this.label1.Location = new Point(12, 15);
            this.label1.Size = new Size(90, 16);
            this.label1.Text = "Minimum focus:";
            this.txtMin.Location = new Point(108, 12);
            this.txtMin.Name = "txtMin";
            this.txtMin.Size = new Size(100, 20);
            this.lblMinUnits.Location = new Point(212, 15);
            this.lblMinUnits.Size = new Size(40, 16);

            this.label2.Location = new Point(12, 41);
            this.label2.Size = new Size(90, 16);
            this.label2.Text = "Maximum focus:";
            this.txtMax.Location = new Point(108, 38);
            this.txtMax.Name = "txtMax";
            this.txtMax.Size = new Size(100, 20);
            this.lblMaxUnits.Location = new Point(212, 41);
            this.lblMaxUnits.Size = new Size(40, 16);

            this.lblStatus.ForeColor = Color.Red;
            this.lblStatus.Location = new Point(12, 66);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(250, 16);

            this.btnGet.Location = new Point(12, 90);
            this.btnGet.Name = "btnGet";
            this.btnGet.Size = new Size(75, 23);
            this.btnGet.Text = "Read";
            this.btnGet.Click += new EventHandler(this.btnGet_Click);
            this.btnSet.Location = new Point(93, 90);
            this.btnSet.Name = "btnSet";
            this.btnSet.Size = new Size(75, 23);
            this.btnSet.Text = "Set";
            this.btnSet.Click += new EventHandler(this.btnSet_Click);
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(187, 90);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.Text = "Close";

            this.AcceptButton = this.btnSet;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(274, 125);
            this.Controls.AddRange(new Control[] { label1, txtMin, lblMinUnits, label2, txtMax, lblMaxUnits, lblStatus, btnGet, btnSet, btnClose });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FocusLimitsForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Focus Limits";
            this.Load += new EventHandler(this.FocusLimitsForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
