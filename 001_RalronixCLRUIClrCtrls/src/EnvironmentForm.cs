/*
 * Fills two list views from the controller's environment and external-probe replies, passing each
 * reply to the UI thread first. Load shows the session's cached environment at once, then Request
 * sends GetEnvironment and keeps its id in _nIDEnvironment. When the reply with that id arrives,
 * OnEnvironment sends GetExtProbes, so the form has only one command outstanding at a time. Any
 * successful environment or probe reply redraws its list, whoever asked for it. Negative ids from
 * the controller are error codes and appear in the status label.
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
    /// Shows the instrument's environment readings (air and head temperatures in the user's
    /// units, pressure, humidity, inclination, laser and oven values) and its external probes.
    /// The values are requested when the form opens and by Refresh (the probes once the environment
    /// came back), and updated whenever the instrument sends new ones.
    /// </summary>
    public class EnvironmentForm : CLRFormBase
    {
        /// <summary>
        /// Transaction id of this form's own GetEnvironment request, or -1 when there is none. It
        /// lets OnEnvironment tell its own reply apart from others and go on to the probe request.
        /// </summary>
        int _nIDEnvironment = -1;

        public EnvironmentForm()
        {
            InitializeComponent();
        }

        protected override void OnControllerConnect()
        {
            base.OnControllerConnect();
            _controller.OnEnvironment += new EventHandler<ClrEventArgsTxn<TxnClrEnvironment>>(OnEnvironment);
            _controller.OnExtProbes += new EventHandler<ClrEventArgsTxn<TxnClrExtProbes>>(OnExtProbes);
        }

        protected override void OnControllerDisconnect()
        {
            base.OnControllerDisconnect();
            _controller.OnEnvironment -= new EventHandler<ClrEventArgsTxn<TxnClrEnvironment>>(OnEnvironment);
            _controller.OnExtProbes -= new EventHandler<ClrEventArgsTxn<TxnClrExtProbes>>(OnExtProbes);
        }

        static bool IsTemperature(ClrEnvironment env)
        {
            // These four rows hold temperatures and are converted to the user's units. Every other
            // row shows the raw value.
            return env == ClrEnvironment.TemperatureAir || env == ClrEnvironment.TemperatureHead ||
                   env == ClrEnvironment.TemperatureLOOven || env == ClrEnvironment.TemperatureOuterOven;
        }

        void ShowEnvironment(TxnClrEnvironment txn)
        {
            DisplayFormat fmt = _controller.Session.Prefs.DisplayFormat;
            listViewEnv.BeginUpdate();
            listViewEnv.Items.Clear();
            // Each enum value except Undefined becomes a row named after it, so the rows follow
            // the order that Enum.GetValues returns.
            foreach (ClrEnvironment env in Enum.GetValues(typeof(ClrEnvironment)))
            {
                if (env == ClrEnvironment.Undefined)
                    continue;
                ListViewItem li = listViewEnv.Items.Add(env.ToString());
                li.Name = env.ToString();
                // For values that are not temperatures, G6 keeps six significant digits, so a raw
                // 1013.2534 shows as 1013.25.
                if (IsTemperature(env))
                    li.SubItems.Add(fmt.FormatTemperatureToString(fmt.TemperatureUnitsToUserUnits(txn[env])) + " " + fmt.TemperatureUnitsSuffix);
                else
                    li.SubItems.Add(txn[env].ToString("G6"));
            }
            listViewEnv.EndUpdate();
        }

        void OnEnvironment(object sender, ClrEventArgsTxn<TxnClrEnvironment> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<ClrEventArgsTxn<TxnClrEnvironment>>(OnEnvironment), sender, e);
                return;
            }
            // The display updates for any successful reply, not only for this form's own request.
            if (e.Success && e.Txn != null)
                ShowEnvironment(e.Txn);
            // One command at a time: the probes are asked for once the environment came back.
            if (e.TransID == _nIDEnvironment)
            {
                // The id is cleared so that a second reply with the same id cannot chain another
                // probe request. The probes are requested whether or not the environment reply
                // succeeded.
                _nIDEnvironment = -1;
                ShowError(_controller.GetExtProbes());
            }
        }

        void OnExtProbes(object sender, ClrEventArgsTxn<TxnClrExtProbes> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<ClrEventArgsTxn<TxnClrExtProbes>>(OnExtProbes), sender, e);
                return;
            }
            if (!e.Success || e.Txn == null)
                return;
            listViewProbes.BeginUpdate();
            listViewProbes.Items.Clear();
            // The list always has thirteen rows, read from indexes 0 to 12 and labelled from 1.
            for (int i = 0; i < 13; i++)
            {
                ListViewItem li = listViewProbes.Items.Add("Probe " + (i + 1).ToString());
                li.SubItems.Add(e.Txn.ExtProbeValue(i).ToString("G6"));
            }
            listViewProbes.EndUpdate();
        }

        void ShowError(int nID)
        {
            // A negative id is an error code cast to ClrError. An id of zero or more means the
            // command was sent, and it clears any earlier error.
            lblStatus.Text = nID < 0 ? ClrController.ErrorLookup((ClrError)nID) : "";
        }

        void Request()
        {
            _nIDEnvironment = _controller.GetEnvironment();
            ShowError(_nIDEnvironment);
        }

        private void EnvironmentForm_Load(object sender, EventArgs e)
        {
            if (_controller == null)
            {
                // With no controller there is nothing to request, so all controls are disabled.
                EnableAllControls(false);
                return;
            }
            // The session's cached reading fills the list right away while the fresh request is on
            // its way.
            if (_controller.Session.MostRecentEnvironment != null)
                ShowEnvironment(_controller.Session.MostRecentEnvironment);
            Request();
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            Request();
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private ListView listViewEnv;
        private ListView listViewProbes;
        private Label lblStatus;
        private Button btnRefresh;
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
            this.listViewEnv = new ListView();
            this.listViewProbes = new ListView();
            this.lblStatus = new Label();
            this.btnRefresh = new Button();
            this.btnClose = new Button();
            this.SuspendLayout();

            this.listViewEnv.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.listViewEnv.Columns.Add("Environment", 140);
            this.listViewEnv.Columns.Add("Value", 100);
            this.listViewEnv.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.listViewEnv.Location = new Point(12, 12);
            this.listViewEnv.Name = "listViewEnv";
            this.listViewEnv.Size = new Size(260, 280);
            this.listViewEnv.View = View.Details;

            this.listViewProbes.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listViewProbes.Columns.Add("External probe", 100);
            this.listViewProbes.Columns.Add("Value", 90);
            this.listViewProbes.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.listViewProbes.Location = new Point(280, 12);
            this.listViewProbes.Name = "listViewProbes";
            this.listViewProbes.Size = new Size(208, 280);
            this.listViewProbes.View = View.Details;

            this.lblStatus.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.lblStatus.ForeColor = Color.Red;
            this.lblStatus.Location = new Point(12, 302);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(300, 16);

            this.btnRefresh.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnRefresh.Location = new Point(332, 298);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new Size(75, 23);
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.Click += new EventHandler(this.btnRefresh_Click);
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(413, 298);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.Text = "Close";

            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(500, 330);
            this.Controls.AddRange(new Control[] { listViewEnv, listViewProbes, lblStatus, btnRefresh, btnClose });
            this.MinimizeBox = false;
            this.Name = "EnvironmentForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Environment";
            this.Load += new EventHandler(this.EnvironmentForm_Load);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
