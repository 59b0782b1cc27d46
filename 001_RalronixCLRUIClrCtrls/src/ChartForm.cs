/*
 * A window that shows one named chart and redraws it from the controller's chart transactions.
 * SetTitle keeps the culture-invariant chart name and sets the window text to its localized form,
 * and the TextChanged handler copies that text into the chart control's title. While connected,
 * OnUpdateChart moves each update onto the UI thread and applies only those whose title equals the
 * stored invariant name. Static helpers turn a chart name into a string-table ID and look up its
 * localized text.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Ralronix.CLR.Comm;
using Ralronix.CLR.Controller;

namespace Ralronix.CLR.UI.ClrCtrls
{
    public class ChartForm : CLRFormBase
    {
        #region Constants and Statics

        /// <summary>
        /// These invariant names are compared with TxnClrChart.Title and turned into string-table
        /// IDs by ChartNameToStrID, e.g. "IR Power (P-U)" becomes "IRPowerPU".
        /// </summary>
        public const string CHART_NAME_FFT = "IR Power (P-U)";
        public const string CHART_NAME_WAVEFORM = "Waveform";
        public const string CHART_NAME_STEPRESPONSE = "Step Response";
        public const string CHART_NAME_UPSWEEPIFM = "Up Sweep IFM";
        public const string CHART_NAME_DOWNSWEEPIFM = "Down Sweep IFM";

        /// <summary>
        /// The static EnumWindows callback receives only a window handle and an lParam of 0, so the
        /// search name and the result are passed through these two fields.
        /// </summary>
        static string s_strNameSearching = "";
        static int s_hwndFound = 0;

        #endregion

        #region Private Members
        /// <summary>
        /// Compared with each update's Title because the window Text holds the localized name.
        /// </summary>
        string _strCultureInvariantTitle; // Since we'll get translated within .net, this wont change
        #endregion

        #region Public Utility Functions

        /// <summary>
        /// Takes the chart name and removes characters that are not alpha
        /// numeric so I can use the name as part of a table key
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        static public string ChartNameToStrID(string str)
        {
            // Keeps only letters and digits, e.g. "Up Sweep IFM" gives "UpSweepIFM"; an empty name
            // gives an empty ID.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char ch in str)
            {
                if (char.IsLetterOrDigit(ch))
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }

        static public string GetLocalTitle(string str)
        {
            // If the ID has no resource entry, GetLocalStr returns its "<Missing String Table
            // Entry>" placeholder.
            return ClrUI.GetLocalStr(ChartNameToStrID(str));
        }

        #region FindChart stuff
        delegate bool EnumWindowsCallBack(Int32 hwnd, Int32 lParam);
        [DllImport("user32")] private static extern int EnumWindows(EnumWindowsCallBack x, int lParam);
        [DllImport("user32")] private static extern int GetWindowText(int hwnd, System.Text.StringBuilder sb, int nSize);

        /// <summary>
        /// Marked obsolete with error set to true, so any call to it fails to compile.
        /// </summary>
        [Obsolete("Now use ClrUI.FindChartNamed", true)]
        static public ChartForm FindChartNamed(IWin32Window parent, string strName)
        {
            // Convert to local strings first since we no longer support the english names
            string strNameLocalized = GetLocalTitle(strName);

            // Find parent Form
            Form fParent = parent as Form;
            if (fParent != null)
            {
                foreach (Form fOwned in fParent.OwnedForms)
                {
                    // Matches on the localized title, because that is what SetTitle puts in the
                    // window text.
                    if (fOwned.Text == strNameLocalized) return fOwned as ChartForm;
                }
            }
            else
            {
                // Find parent N/W.
                // If we are the main window, we dont appear in the OwnedForms.
                // So instead we need to do this kun-fu to find us the o/s way.
                NativeWindow nfParent = parent as NativeWindow;
                if (nfParent != null)
                {
                    s_hwndFound = 0;
                    s_strNameSearching = strNameLocalized;
                    EnumWindows(new ChartForm.EnumWindowsCallBack(FindChartNamedHelper), 0);
                    if (s_hwndFound != 0)
                    {
                        // Control.FromHandle returns null for a handle that is not a control in
                        // this process, and the cast gives null if the form is not a ChartForm.
                        return Control.FromHandle(new IntPtr(s_hwndFound)) as ChartForm;
                    }
                }
            }

            // If we didnt find anything, return null
            return null;
        }

        static private bool FindChartNamedHelper(Int32 hwnd, Int32 hwndOwnerSearchingFor)
        {
            // Ok, lets check if the title matches
            System.Text.StringBuilder sb = new System.Text.StringBuilder(256);
            // The buffer holds 256 characters, so a longer title is cut short and cannot match the
            // search name.
            GetWindowText(hwnd, sb, sb.Capacity);
            if (sb.ToString() == s_strNameSearching)
            {
                s_hwndFound = hwnd;
                return false; // stop Enum
            }
            else return true; // Keep enuming
        }
        #endregion
        #endregion


        #region Construction
        public ChartForm()
        {
            InitializeComponent();
        }
        #endregion

        #region Window/UI Functions
        /// <summary>
        /// The name of this window
        /// </summary>
        /// <param name="strChartName">Non Null, states must be one of CHART_NAME constants </param>
        public void SetTitle(string strChartName)
        {
            _strCultureInvariantTitle = strChartName; // Culture Invariant String
            // Setting Text raises TextChanged, which copies the localized title into chartCtrl.
            Text = GetLocalTitle(strChartName); // Localized Version
        }
        #endregion

        #region Controller Callbacks
        protected override void OnControllerConnect()
        {
            base.OnControllerConnect();
            _controller.OnUpdateChart += new EventHandler<ClrEventArgsTxn<TxnClrChart>>(OnUpdateChart);
        }

        protected override void OnControllerDisconnect()
        {
            base.OnControllerDisconnect();
            // A new delegate for the same target and method compares equal, so this removes the
            // handler added on connect.
            _controller.OnUpdateChart -= new EventHandler<ClrEventArgsTxn<TxnClrChart>>(OnUpdateChart);
        }
        #endregion

        #region UI Callbacks
        void OnUpdateChart(object sender, ClrEventArgsTxn<TxnClrChart> e)
        {
            if (InvokeRequired)
            {
                // Posts the same call to the UI thread and returns; on that second pass
                // InvokeRequired is false.
                BeginInvoke(new EventHandler<ClrEventArgsTxn<TxnClrChart>>(OnUpdateChart), sender, e);
                return;
            }
            // Every open chart form receives every update, so each form keeps only updates with
            // its own title.
            if (_strCultureInvariantTitle == e.Txn.Title) // Culture invariant name
            {
                chartCtrl.SetData(e.Txn);
            }
        }
        #endregion

        #region Components
        protected override void OnConnected()
        {
            base.OnConnected();
                       
            EnableAllControls(true);
        }

        protected override void OnDisconnected()
        {
            base.OnDisconnected();
            EnableAllControls(false);
        }

        private void ChartForm_TextChanged(object sender, EventArgs e)
        {
            chartCtrl.Title = Text;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.chartCtrl = new ChartCtrl();
            this.SuspendLayout();
            // 
            // chartCtrl
            // 
            this.chartCtrl.BackColor = System.Drawing.SystemColors.Window;
            this.chartCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chartCtrl.Location = new System.Drawing.Point(0, 0);
            this.chartCtrl.Name = "chartCtrl";
            this.chartCtrl.Size = new System.Drawing.Size(641, 567);
            this.chartCtrl.TabIndex = 0;
            this.chartCtrl.Title = "Title";
            this.chartCtrl.XAxisLabel = "X-Axis";
            this.chartCtrl.YAxisLabel = "Y-Axis";
            // 
            // ChartForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(641, 567);
            this.ControlBox = true;
            this.Controls.Add(this.chartCtrl);
            this.Name = "ChartForm";
            this.Text = "ChartForm";
            this.TextChanged += new System.EventHandler(this.ChartForm_TextChanged);
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private ChartCtrl chartCtrl;
    }
}
