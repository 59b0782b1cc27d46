/*
 * Hosts native video in a form. On load it passes the window handle to the video library to start
 * it, and on closing it stops the video and removes its event handlers. The controller constructor
 * subscribes to configuration and keyboard events and requests the UI settings configuration.
 * Configuration events are moved to the UI thread before a message box is shown, and keyboard move
 * events set the video rotation. The parameterless constructor only builds the layout.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ralronix.CLR.Controller;
using Ralronix.CLR.Comm;
using Ralronix.CLR.Core;
using System.Diagnostics;

namespace Ralronix.CLR.UI.ClrCtrls
{
    public partial class VideoAccessForm : Form
    {
        ClrController _controller;
        /// <summary>
        /// Holds the request id returned by GetConfig, and stays -1 when the parameterless
        /// constructor is used.
        /// </summary>
        int _nIDWaiting = -1;

        [DllImport("video.dll", CharSet = CharSet.Auto)]
        static extern public void PauseVideo();

        [DllImport("video.dll", CharSet = CharSet.Auto)]
        static extern public int StartVideo(IntPtr handle, bool flipHorizontal, bool invertedScanner);

        [DllImport("video.dll", CharSet = CharSet.Auto)]
        static extern public void CloseVideo();

        [DllImport("video.dll", CharSet = CharSet.Auto)]
        static extern public void SetRotation(double rotation);

        public VideoAccessForm(ClrController controller)
        {
            InitializeComponent();
            _controller = controller;
            // Both handlers keep this form referenced from the controller and from the shared
            // keyboard hook until the form closes and removes them.
            _controller.OnConfiguration += new EventHandler<ClrEventArgsTxn<TxnClrConfiguration>>(OnConfiguration);
            KeyboardHookClr.Instance.OnKeyboardEvent += new EventHandler<KeyboardClrEventArgs>(OnKeyboardEvent);
            _nIDWaiting = _controller.GetConfig(ConfigType.UISettings, true);
        }

        void OnKeyboardEvent(object sender, KeyboardClrEventArgs e)
        {
            Trace.WriteLine(string.Format("{0} {1} {2}", e.Action.ToString(), e.AzIncrement.ToString(), e.ElIncrement.ToString()));
            if (e.Action == KeyboardAction.MoveIncrement)
            {
                // The rotation passed is always 0, whatever increments the event carries.
                double currentAz = 0;
                Trace.WriteLine($"Current Az: {currentAz}");
                SetRotation(currentAz);
            }
        }

        void OnConfiguration(object sender, ClrEventArgsTxn<TxnClrConfiguration> e)
        {
            // Controller events can arrive off the UI thread. BeginInvoke queues the same call on
            // the UI thread without blocking the sender, and the queued call then passes this
            // check.
            if (InvokeRequired)
            {
                EventHandler<ClrEventArgsTxn<TxnClrConfiguration>> d =
                    (object s, ClrEventArgsTxn<TxnClrConfiguration> e1) =>
                    {
                        OnConfiguration(s, e1);
                    };
                BeginInvoke(d, sender, e);
                return;
            }
            System.Windows.Forms.MessageBox.Show("GotConfiguration...");
        }

        /// <summary>
        /// The finalizer and FormClosing remove the same handlers. The null check covers forms
        /// built with the parameterless constructor.
        /// </summary>
        ~VideoAccessForm()
        {
            KeyboardHookClr.Instance.OnKeyboardEvent -= OnKeyboardEvent;
            if (_controller != null)
                _controller.OnConfiguration -= OnConfiguration;
        }

        private void VideoAccessForm_Load(object sender, EventArgs e)
        {
            bool flipHorizontal = true;
            bool invertedScanner = false;

            // Load runs once the window handle exists, which StartVideo receives along with the
            // two display flags.
            int err = StartVideo(Handle, flipHorizontal, invertedScanner);
        }

        private void VideoAccessForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            MessageBox.Show("Unloading form...");
            // Runs on every close request, since this handler never cancels the close.
            CloseVideo();
            KeyboardHookClr.Instance.OnKeyboardEvent -= OnKeyboardEvent;
            if (_controller != null)
                _controller.OnConfiguration -= OnConfiguration;
        }

        private bool IsDirectX9cOrAbove()
        {
            return true;
        }

        private void RestorePreviousWindowPosition()
        {
        }

        private void SetCrosshairColor()
        {
        }
        private bool LoadCameraConfiguration()
        {
            return false;
        }
        public VideoAccessForm()
        {
            InitializeComponent();
        }
    }
}
