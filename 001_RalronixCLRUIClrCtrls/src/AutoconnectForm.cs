using System;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows.Forms;

using Ralronix.CLR.Comm;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// Connects to the default system of the preferences ("IP:Port,HostName"), trying again until
    /// the connection is made, AutoConnectTimeout milliseconds have passed, or Cancel is pressed.
    /// The form closes by itself: OK when connected, Cancel otherwise, after saying why the last
    /// attempt failed when the time ran out. With no valid default system it closes at once and
    /// nothing is tried.
    /// </summary>
    public class AutoconnectForm : CLRFormBase
    {
        const int c_nRetryInterval = 500;

        Thread _thread = null;
        volatile bool _bCancel = false;
        volatile bool _bDone = false;
        string _strLastError = "";

        public AutoconnectForm()
        {
            InitializeComponent();
        }

        private void AutoconnectForm_Shown(object sender, EventArgs e)
        {
            ClrHost host = (_controller != null) ? SelectHostForm.ParseHost(_controller.Session.Prefs.DefaultCLRSystem) : null;
            if (host == null || _controller.Session.Connection.Connected)
            {
                DialogResult = _controller != null && _controller.Session.Connection.Connected ? DialogResult.OK : DialogResult.Cancel;
                Close();
                return;
            }
            lblStatus.Text = string.Format("Connecting to {0} ({1}:{2})...", host.HostName, host.IPAddr, host.Port);
            int nTimeout = _controller.Session.Prefs.AutoConnectTimeout;
            _thread = new Thread(() => ConnectWorker(host, nTimeout));
            _thread.IsBackground = true;
            _thread.Start();
        }

        void ConnectWorker(ClrHost host, int nTimeout)
        {
            DateTime tmEnd = DateTime.Now.AddMilliseconds(nTimeout);
            bool bConnected = false;
            do
            {
                try
                {
                    _controller.Session.Connection.Connect(new IPEndPoint(host.IPAddr, host.Port), host.HostName);
                    bConnected = true;
                }
                catch (Exception exc)
                {
                    _strLastError = exc.Message;
                    Thread.Sleep(c_nRetryInterval);
                }
            } while (!bConnected && !_bCancel && DateTime.Now < tmEnd);
            _bDone = true;

            try
            {
                BeginInvoke(new MethodInvoker(delegate
                {
                    if (!bConnected && !_bCancel)
                        MessageBox.Show(string.Format("{0}\n{1}", GetLocalStr("ConnectFailed"), _strLastError));
                    DialogResult = bConnected ? DialogResult.OK : DialogResult.Cancel;
                    Close();
                }));
            }
            catch (InvalidOperationException)
            {
                // The form is already gone.
            }
        }

        /// <summary>
        /// Text of the last failed attempt.
        /// </summary>
        public string LastError
        {
            get { return _strLastError; }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            _bCancel = true;
            lblStatus.Text = "Cancelling...";
            btnCancel.Enabled = false;
        }

        private void AutoconnectForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The form stays until the worker has given up, so a late connect cannot be lost.
            if (_thread != null && !_bDone)
            {
                _bCancel = true;
                e.Cancel = true;
            }
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private Label lblStatus;
        private ProgressBar progressBar1;
        private Button btnCancel;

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
            this.lblStatus = new Label();
            this.progressBar1 = new ProgressBar();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new Point(12, 12);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(330, 32);
            this.lblStatus.Text = "Connecting...";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new Point(12, 48);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(330, 16);
            this.progressBar1.Style = ProgressBarStyle.Marquee;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(140, 74);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // AutoconnectForm
            // 
            // Text before ClientSize: with ControlBox off, Mono takes a caption that comes later out of the client area.
            this.Text = "Auto Connect";
            this.ClientSize = new Size(354, 106);
            this.ControlBox = false;
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "AutoconnectForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Shown += new EventHandler(this.AutoconnectForm_Shown);
            this.FormClosing += new FormClosingEventHandler(this.AutoconnectForm_FormClosing);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
