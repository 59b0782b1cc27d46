using System;
using System.Windows.Forms;

using Ralronix.CLR.Controller;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// One page of the calibration wizard. CalibrationForm shows the page of the selected tree
    /// node and calls its life cycle: OnInitialized once, OnActivating when it is shown,
    /// OnDeactivating/OnDeactivated when another page is chosen, and OnNextClicked for the Next
    /// button (false keeps the wizard on this page).
    /// </summary>
    public class CalCtrl : UserControl
    {
        protected System.Windows.Forms.Timer timerTimeout;
        protected int _nIDWaiting = -1;

        CalData _calData;
        CalTreeNode _treeNode;
        ClrController _controller;

        public Button NextButton;
        public Button CloseButton;
        public ClrUI UI;

        public CalCtrl()
        {
            timerTimeout = new System.Windows.Forms.Timer();
            timerTimeout.Interval = 10000;
        }

        public virtual CalData CalData
        {
            get { return _calData; }
            set { _calData = value; }
        }

        public virtual CalTreeNode TreeNode
        {
            get { return _treeNode; }
            set { _treeNode = value; }
        }

        /// <summary>
        /// Setting a controller detaches the page from the old one first, like CLRFormBase.
        /// </summary>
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
                    // The move timeout follows the general timeout preference.
                    timerTimeout.Interval = Math.Max(1, _controller.Session.Prefs.GeneralTimeout);
                    OnControllerConnect();
                }
            }
        }

        public virtual string Description
        {
            get { return ""; }
        }

        public virtual void OnInitialized()
        {
        }

        public virtual void OnControllerConnect()
        {
        }

        public virtual void OnControllerDisconnect()
        {
        }

        public virtual void OnActivating()
        {
        }

        /// <summary>
        /// Returning false keeps the page active.
        /// </summary>
        public virtual bool OnDeactivating(bool bCommitting)
        {
            return true;
        }

        /// <summary>
        /// Committing a page marks its data complete.
        /// </summary>
        public virtual void OnDeactivated(bool bCommit)
        {
            if (bCommit && _calData != null)
            {
                _calData.IsReadOnly = true;
            }
        }

        /// <summary>
        /// True lets the wizard go on to the next page.
        /// </summary>
        public virtual bool OnNextClicked()
        {
            return true;
        }

        protected virtual void timerTimeout_Tick(object sender, EventArgs e)
        {
        }

        protected string GetLocalStr(string strID)
        {
            return ClrUI.GetLocalStr(strID);
        }

        protected void EnableAllControls(bool bEnable)
        {
            foreach (Control ctrl in this.Controls)
            {
                ctrl.Enabled = bEnable;
            }
            if (NextButton != null)
            {
                NextButton.Enabled = bEnable;
            }
        }

        protected void EnableClose(bool bEnable)
        {
            if (CloseButton != null)
            {
                CloseButton.Enabled = bEnable;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timerTimeout.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
