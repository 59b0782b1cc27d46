using System;
using System.Drawing;
using System.Windows.Forms;

using Ralronix.CLR.Controller;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// Base of the CLR dialogs. Setting Controller tells the form to detach from the old
    /// controller and attach to the new one; the connection's connect and disconnect events reach
    /// the form on its own thread as OnConnected and OnDisconnected. The window rectangle is kept
    /// in UI.WindowPositionList under the form's name.
    /// </summary>
    public class CLRFormBase : Form
    {
        protected ClrController _controller;
        ClrUI _ui;

        public CLRFormBase()
        {
        }

        public ClrUI UI
        {
            get { return _ui; }
            set { _ui = value; }
        }

        public ClrController Controller
        {
            get { return _controller; }
            set
            {
                if (_controller != null)
                {
                    OnControllerDisconnect();
                }
                _controller = value;
                if (_controller != null)
                {
                    OnControllerConnect();
                }
            }
        }

        protected string GetLocalStr(string strID)
        {
            return ClrUI.GetLocalStr(strID);
        }

        /// <summary>
        /// Enables or disables every control on the form except buttons that close it.
        /// </summary>
        protected virtual void EnableAllControls(bool bEnable)
        {
            foreach (Control ctrl in this.Controls)
            {
                Button btn = ctrl as Button;
                if (btn != null && (btn == this.CancelButton || btn.DialogResult == DialogResult.Cancel))
                {
                    continue;
                }
                ctrl.Enabled = bEnable;
            }
        }

        #region Controller Callbacks
        protected virtual void OnControllerConnect()
        {
            _controller.Session.Connection.OnConnect += new EventHandler(Connection_OnConnect);
            _controller.Session.Connection.OnDisconnect += new EventHandler(Connection_OnDisconnect);
        }

        protected virtual void OnControllerDisconnect()
        {
            _controller.Session.Connection.OnConnect -= new EventHandler(Connection_OnConnect);
            _controller.Session.Connection.OnDisconnect -= new EventHandler(Connection_OnDisconnect);
        }

        protected virtual void OnConnected()
        {
        }

        protected virtual void OnDisconnected()
        {
        }

        void Connection_OnConnect(object sender, EventArgs e)
        {
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(new EventHandler(Connection_OnConnect), sender, e);
                return;
            }
            OnConnected();
        }

        void Connection_OnDisconnect(object sender, EventArgs e)
        {
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(new EventHandler(Connection_OnDisconnect), sender, e);
                return;
            }
            OnDisconnected();
        }
        #endregion

        #region Window position
        protected override void OnLoad(EventArgs e)
        {
            if (_ui != null)
            {
                Rectangle rect = _ui.WindowPositionList.GetWindowPosition(this.Name);
                if (rect.Width > 0 && rect.Height > 0)
                {
                    this.StartPosition = FormStartPosition.Manual;
                    this.Bounds = rect;
                }
            }
            base.OnLoad(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (_ui != null && this.WindowState == FormWindowState.Normal)
            {
                _ui.WindowPositionList.StoreWindowPosition(this.Name, this.Bounds, true);
            }
            // The form no longer listens to the controller once it is closed.
            Controller = null;
            base.OnFormClosed(e);
        }
        #endregion
    }
}
