/*
 * Drives a request–reply exchange with the instrument controller. Load asks for the list of
 * configuration groups, and picking a group asks for that group's data. Apply parses the edited
 * text into a new object and sends it. Every request passes through Send, which keeps the
 * transaction id of the one reply the form is waiting for. The two reply handlers move to the UI
 * thread, drop any reply whose id does not match, and then clear the wait.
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
    /// Lists the configuration groups the instrument offers, shows the chosen group as text and
    /// writes an edited group back. Close ends with OK; Abort ends with DialogResult.Abort, which
    /// ShowAdvancedConfigModal reports as false.
    /// </summary>
    public class AdvancedConfigForm : CLRFormBase
    {
        /// <summary>
        /// Transaction id of the one pending request, or -1 when none is pending. Each successful
        /// Send overwrites it, so a reply to an earlier request is ignored once a newer one is
        /// sent.
        /// </summary>
        int _nIDWaiting = -1;
        /// <summary>
        /// Last configuration received from the instrument. Its ConfigType picks the object type
        /// Apply builds, and null keeps Apply disabled.
        /// </summary>
        CfgObj _cfgShown = null;

        public AdvancedConfigForm()
        {
            InitializeComponent();
        }

        protected override void OnControllerConnect()
        {
            base.OnControllerConnect();
            _controller.OnConfigIds += new EventHandler<ClrEventArgsTxn<TxnConfigIds>>(OnConfigIds);
            _controller.OnConfiguration += new EventHandler<ClrEventArgsTxn<TxnClrConfiguration>>(OnConfiguration);
        }

        protected override void OnControllerDisconnect()
        {
            base.OnControllerDisconnect();
            // A new delegate for the same target and method compares equal, so this removes the
            // handler added on connect.
            _controller.OnConfigIds -= new EventHandler<ClrEventArgsTxn<TxnConfigIds>>(OnConfigIds);
            _controller.OnConfiguration -= new EventHandler<ClrEventArgsTxn<TxnClrConfiguration>>(OnConfiguration);
        }

        /// <summary>
        /// Controller calls return a transaction id, or a negative ClrError code that is shown in
        /// the status label. On an error the previously awaited id is left as it was.
        /// </summary>
        bool Send(int nID)
        {
            if (nID < 0)
            {
                lblStatus.Text = ClrController.ErrorLookup((ClrError)nID);
                return false;
            }
            _nIDWaiting = nID;
            lblStatus.Text = "";
            return true;
        }

        void OnConfigIds(object sender, ClrEventArgsTxn<TxnConfigIds> e)
        {
            if (InvokeRequired)
            {
                // Runs this handler again on the UI thread, because controls may only be touched
                // there.
                BeginInvoke(new EventHandler<ClrEventArgsTxn<TxnConfigIds>>(OnConfigIds), sender, e);
                return;
            }
            if (e.TransID != _nIDWaiting)
                return;
            _nIDWaiting = -1;
            // The list is emptied even when the request failed, so no stale groups stay
            // selectable.
            comboIds.Items.Clear();
            if (e.Success && e.Txn != null)
            {
                foreach (ConfigType ct in e.Txn.Ids)
                    comboIds.Items.Add(ct);
            }
            else
            {
                lblStatus.Text = e.Error.ErrorString;
            }
        }

        void OnConfiguration(object sender, ClrEventArgsTxn<TxnClrConfiguration> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<ClrEventArgsTxn<TxnClrConfiguration>>(OnConfiguration), sender, e);
                return;
            }
            if (e.TransID != _nIDWaiting)
                return;
            _nIDWaiting = -1;
            if (e.Success && e.Txn != null && e.Txn.ConfigData != null)
            {
                _cfgShown = e.Txn.ConfigData;
                // CRLF is turned into LF first, so the second Replace does not double it. For
                // example, "a\r\nb\nc" becomes "a\nb\nc" and then gets Environment.NewLine at both
                // breaks.
                txtConfig.Text = _cfgShown.ToString().Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
                btnApply.Enabled = true;
            }
            else
            {
                // A successful reply with no data changes no message.
                if (!e.Success)
                    lblStatus.Text = e.Error.ErrorString;
                // After a group change _cfgShown is null, so a failed fetch leaves Apply off.
                btnApply.Enabled = _cfgShown != null;
            }
        }

        private void AdvancedConfigForm_Load(object sender, EventArgs e)
        {
            // Without a controller, everything except the Close (CancelButton) is disabled.
            if (_controller == null)
            {
                EnableAllControls(false);
                return;
            }
            Send(_controller.GetConfigIds());
        }

        private void comboIds_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboIds.SelectedItem == null)
                return;
            // The old text and object are cleared first, so Apply cannot send one group's text as
            // another group.
            btnApply.Enabled = false;
            _cfgShown = null;
            txtConfig.Text = "";
            Send(_controller.GetConfig((ConfigType)comboIds.SelectedItem, false));
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            if (_cfgShown == null)
                return;
            // A fresh object of the shown type is filled from the text. _cfgShown itself is not
            // changed here.
            CfgObj cfg = TxnClrConfiguration.CreateCfgObj(_cfgShown.ConfigType);
            try
            {
                if (!cfg.FromString(txtConfig.Text))
                {
                    lblStatus.Text = cfg.ParsingError;
                    return;
                }
            }
            catch (ArgumentOutOfRangeException exc)
            {
                // A line with a name and no value.
                lblStatus.Text = exc.Message;
                return;
            }
            // Apply stays off until the instrument has answered.
            if (Send(_controller.SetConfig(cfg, false)))
                btnApply.Enabled = false;
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private ComboBox comboIds;
        private TextBox txtConfig;
        private Label lblStatus;
        private Button btnApply;
        private Button btnAbort;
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
            this.comboIds = new ComboBox();
            this.txtConfig = new TextBox();
            this.lblStatus = new Label();
            this.btnApply = new Button();
            this.btnAbort = new Button();
            this.btnClose = new Button();
            this.SuspendLayout();

            this.label1.Location = new Point(12, 15);
            this.label1.Size = new Size(120, 16);
            this.label1.Text = "Configuration group:";
            this.comboIds.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboIds.Location = new Point(138, 12);
            this.comboIds.Name = "comboIds";
            this.comboIds.Size = new Size(200, 21);
            this.comboIds.SelectedIndexChanged += new EventHandler(this.comboIds_SelectedIndexChanged);

            this.txtConfig.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtConfig.Font = new Font(FontFamily.GenericMonospace, 9F);
            this.txtConfig.Location = new Point(12, 40);
            this.txtConfig.Multiline = true;
            this.txtConfig.Name = "txtConfig";
            this.txtConfig.ScrollBars = ScrollBars.Both;
            this.txtConfig.Size = new Size(476, 270);
            this.txtConfig.WordWrap = false;

            this.lblStatus.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblStatus.ForeColor = Color.Red;
            this.lblStatus.Location = new Point(12, 316);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(476, 16);

            this.btnApply.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnApply.Enabled = false;
            this.btnApply.Location = new Point(12, 338);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new Size(75, 23);
            this.btnApply.Text = "Apply";
            this.btnApply.Click += new EventHandler(this.btnApply_Click);
            this.btnAbort.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnAbort.DialogResult = DialogResult.Abort;
            this.btnAbort.Location = new Point(332, 338);
            this.btnAbort.Name = "btnAbort";
            this.btnAbort.Size = new Size(75, 23);
            this.btnAbort.Text = "Abort";
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.OK;
            this.btnClose.Location = new Point(413, 338);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.Text = "Close";

            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(500, 372);
            this.Controls.AddRange(new Control[] { label1, comboIds, txtConfig, lblStatus, btnApply, btnAbort, btnClose });
            this.MinimizeBox = false;
            this.Name = "AdvancedConfigForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Advanced Configuration";
            this.Load += new EventHandler(this.AdvancedConfigForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
