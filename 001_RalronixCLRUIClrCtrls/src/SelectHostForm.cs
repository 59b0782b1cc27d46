/*
 * Lets the user pick an instrument, either from hosts heard on the network or by typing its
 * address. A HostBroadcastListener is started on Load and stopped on FormClosed; between those, a
 * timer rebuilds the list from its ActiveHosts. Selecting a row writes it into the text box, and
 * the text box is what counts: ParseHost must accept it for Connect to be enabled. btnConnect
 * parses it again to build SelectedHost before closing with OK. Double-clicking a row acts like
 * Connect.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

using Ralronix.CLR.Comm;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// Host picker: lists the instruments heard by HostBroadcastListener and takes a typed
    /// "IP:Port" (optionally ",HostName"). btnConnect closes with OK and fills SelectedHost.
    /// </summary>
    public class SelectHostForm : CLRFormBase
    {
        HostBroadcastListener _listener = new HostBroadcastListener();
        ClrHost _hostSelected = null;

        public SelectHostForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The chosen host; null until btnConnect accepted an entry.
        /// </summary>
        public ClrHost SelectedHost
        {
            get { return _hostSelected; }
        }

        /// <summary>
        /// Reads "a.b.c.d:port" or "a.b.c.d:port,HostName". Returns null for anything else.
        /// </summary>
        public static ClrHost ParseHost(string str)
        {
            if (str == null)
                return null;
            // Without a comma the name stays empty. btnConnect_Click then looks the name up among
            // the listed hosts.
            string strName = "";
            int nComma = str.IndexOf(',');
            if (nComma >= 0)
            {
                strName = str.Substring(nComma + 1).Trim();
                str = str.Substring(0, nComma);
            }
            // The split on ':' must give exactly two parts, so an IPv6 address, which contains
            // colons, returns null.
            string[] astr = str.Trim().Split(':');
            IPAddress ip;
            int nPort;
            // Accepted ports run from 1 to 65534. A port of 0 or 70000 returns null, as does any
            // text that TryParse cannot read.
            if (astr.Length != 2 || !IPAddress.TryParse(astr[0], out ip) ||
                !int.TryParse(astr[1], out nPort) || nPort <= 0 || nPort >= 65535)
                return null;
            return new ClrHost(ip, nPort, strName, HostType.Available);
        }

        private void SelectHostForm_Load(object sender, EventArgs e)
        {
            _listener.Start();
            timerRefresh.Start();
            UpdateConnectButton();
        }

        private void SelectHostForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            timerRefresh.Stop();
            _listener.Stop();
        }

        private void timerRefresh_Tick(object sender, EventArgs e)
        {
            RefreshHosts();
        }

        /// <summary>
        /// Rebuilds the list from the listener's hosts, keeping the selected entry selected.
        /// </summary>
        public void RefreshHosts()
        {
            // Items are keyed by "IP:Port" in Name, so the selection survives the rebuild even
            // when the host's name or status has changed.
            string strSelected = listViewHosts.SelectedItems.Count > 0 ? listViewHosts.SelectedItems[0].Name : null;
            // BeginUpdate and EndUpdate hold repainting while the list is cleared and refilled.
            listViewHosts.BeginUpdate();
            listViewHosts.Items.Clear();
            // The lock is taken on the collection object itself. It only excludes other code that
            // locks that same object.
            lock (_listener.ActiveHosts)
            {
                foreach (ClrHostEntry host in _listener.ActiveHosts)
                {
                    string strKey = string.Format("{0}:{1}", host.IPAddr, host.Port);
                    ListViewItem li = new ListViewItem(host.HostName);
                    li.Name = strKey;
                    li.SubItems.Add(strKey);
                    li.SubItems.Add(host.Status.ToString());
                    // The Tag holds a new ClrHost built from the entry; selection handling and
                    // btnConnect_Click's name lookup read it.
                    li.Tag = new ClrHost(host.IPAddr, host.Port, host.HostName, host.Status);
                    listViewHosts.Items.Add(li);
                    if (strKey == strSelected)
                        li.Selected = true;
                }
            }
            listViewHosts.EndUpdate();
        }

        private void listViewHosts_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listViewHosts.SelectedItems.Count > 0)
            {
                ClrHost host = (ClrHost)listViewHosts.SelectedItems[0].Tag;
                // The text includes the host name, and setting it raises TextChanged, which
                // re-evaluates whether Connect is enabled.
                txtHost.Text = string.Format("{0}:{1},{2}", host.IPAddr, host.Port, host.HostName);
            }
        }

        private void listViewHosts_DoubleClick(object sender, EventArgs e)
        {
            // Checking Enabled stops a double-click from connecting when the current text does not
            // parse.
            if (btnConnect.Enabled)
                btnConnect.PerformClick();
        }

        private void txtHost_TextChanged(object sender, EventArgs e)
        {
            UpdateConnectButton();
        }

        void UpdateConnectButton()
        {
            btnConnect.Enabled = ParseHost(txtHost.Text) != null;
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            // The text is parsed again rather than relying on the button state; on bad text the
            // method returns without closing.
            ClrHost host = ParseHost(txtHost.Text);
            if (host == null)
                return;
            // A typed address of a host that is announcing itself takes that host's name.
            if (host.HostName.Length == 0)
            {
                foreach (ListViewItem li in listViewHosts.Items)
                {
                    ClrHost heard = (ClrHost)li.Tag;
                    // Matching uses address and port only. The loop does not stop at a match, so
                    // if several items match, the last one wins.
                    if (heard.IPAddr.Equals(host.IPAddr) && heard.Port == host.Port)
                        host = heard;
                }
            }
            _hostSelected = host;
            DialogResult = DialogResult.OK;
            Close();
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private ListView listViewHosts;
        private Label label2;
        private TextBox txtHost;
        public Button btnConnect;
        private Button btnCancel;
        /// <summary>
        /// Started on Load and stopped on FormClosed. With its 500 ms interval, it rebuilds the
        /// host list twice a second.
        /// </summary>
        private Timer timerRefresh;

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
            this.components = new System.ComponentModel.Container();
            this.label1 = new Label();
            this.listViewHosts = new ListView();
            this.label2 = new Label();
            this.txtHost = new TextBox();
            this.btnConnect = new Button();
            this.btnCancel = new Button();
            this.timerRefresh = new Timer(this.components);
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(300, 16);
            this.label1.Text = "Laser radar systems on the network:";
            // 
            // listViewHosts
            // 
            this.listViewHosts.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listViewHosts.Columns.Add("Name", 150);
            this.listViewHosts.Columns.Add("Address", 140);
            this.listViewHosts.Columns.Add("Status", 90);
            this.listViewHosts.FullRowSelect = true;
            this.listViewHosts.HideSelection = false;
            this.listViewHosts.MultiSelect = false;
            this.listViewHosts.Location = new Point(12, 28);
            this.listViewHosts.Name = "listViewHosts";
            this.listViewHosts.Size = new Size(400, 150);
            this.listViewHosts.View = View.Details;
            this.listViewHosts.SelectedIndexChanged += new EventHandler(this.listViewHosts_SelectedIndexChanged);
            this.listViewHosts.DoubleClick += new EventHandler(this.listViewHosts_DoubleClick);
            // 
            // label2
            // 
            this.label2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.label2.Location = new Point(12, 188);
            this.label2.Name = "label2";
            this.label2.Size = new Size(175, 16);
            this.label2.Text = "System (IP:Port,HostName):";
            // 
            // txtHost
            // 
            this.txtHost.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtHost.Location = new Point(190, 185);
            this.txtHost.Name = "txtHost";
            this.txtHost.Size = new Size(222, 20);
            this.txtHost.TextChanged += new EventHandler(this.txtHost_TextChanged);
            // 
            // btnConnect
            // 
            this.btnConnect.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnConnect.Location = new Point(256, 215);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new Size(75, 23);
            this.btnConnect.Text = "Connect";
            this.btnConnect.Click += new EventHandler(this.btnConnect_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(337, 215);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "Cancel";
            // 
            // timerRefresh
            // 
            this.timerRefresh.Interval = 500;
            this.timerRefresh.Tick += new EventHandler(this.timerRefresh_Tick);
            // 
            // SelectHostForm
            // 
            this.AcceptButton = this.btnConnect;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(424, 250);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listViewHosts);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtHost);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.btnCancel);
            this.MinimizeBox = false;
            this.Name = "SelectHostForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Select CLR System";
            this.Load += new EventHandler(this.SelectHostForm_Load);
            this.FormClosed += new FormClosedEventHandler(this.SelectHostForm_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
