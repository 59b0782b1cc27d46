/*
 * Three kinds of calibration wizard page, each reading and writing the CalData part held by the
 * base page. The settings page copies its controls into the settings part when Next is pressed
 * and, on the commit that first locks the settings, asks the measurements part to build its views.
 * A check page opens a modal dialog and decides from the dialog result or the controller's session
 * whether the check is done. The calculation page may first fetch the compensation configuration:
 * it sends the request, keeps the transaction ID in _nIDWaiting, and finishes the calculation when
 * the matching configuration event arrives.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Ralronix.CLR.Comm;
using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// Settings page of the calibration wizard: calibration type, drive files, data collection
    /// options and output files. Next reads the drive files; committing makes the settings
    /// read-only and builds the measurement views.
    /// </summary>
    public class CalSettingsCtrl : CalCtrl
    {
        /// <summary>
        /// The combo holds the enum values themselves, so SelectedItem can be set from a CalType
        /// and cast back to one.
        /// </summary>
        public CalSettingsCtrl()
        {
            InitializeComponent();
            foreach (CalType ct in Enum.GetValues(typeof(CalType)))
                comboType.Items.Add(ct);
        }

        CalSettingsData Settings
        {
            get { return (CalSettingsData)CalData; }
        }

        public override string Description
        {
            get { return GetLocalStr("CalSettingsDesc"); }
        }

        public override void OnActivating()
        {
            base.OnActivating();
            CalSettingsData s = Settings;
            comboType.SelectedItem = s.CalibrationType;
            chkSkipTrihedral.Checked = s.DataCollectionSkipTrihedral;
            // Clamps the stored count into the control's range of 1 to 36, because setting Value
            // outside that range throws. For example, a stored 0 shows as 1 and a stored 50 shows
            // as 36.
            numViews.Value = Math.Max(numViews.Minimum, Math.Min(numViews.Maximum, s.DataCollectionNbViews));
            txtParametersFile.Text = s.ParametersFile;
            txtDataLogFile.Text = s.DataLogFile;
            // Settings already committed cannot change any more.
            foreach (Control c in Controls)
                c.Enabled = !s.IsReadOnly;
        }

        /// <summary>
        /// Reads the page into the settings; false (and a message) when a drive file cannot be
        /// read.
        /// </summary>
        public override bool OnNextClicked()
        {
            CalSettingsData s = Settings;
            // Committed settings are kept as they are: no control is read back and no drive file
            // is reloaded.
            if (s.IsReadOnly)
                return true;
            // These fields are assigned before the drive files load, so they stay changed even
            // when a load then fails and the page stays where it is.
            s.CalibrationType = (CalType)comboType.SelectedItem;
            s.DataCollectionSkipTrihedral = chkSkipTrihedral.Checked;
            s.DataCollectionNbViews = (int)numViews.Value;
            s.ParametersFile = txtParametersFile.Text;
            s.DataLogFile = txtDataLogFile.Text;
            try
            {
                // An empty box skips the load and leaves the drive file the settings already hold.
                if (txtDriveFile.Text.Length > 0)
                    s.DriveFile.Load(txtDriveFile.Text);
                if (txtFBBDriveFile.Text.Length > 0)
                    s.FBBDriveFile.Load(txtFBBDriveFile.Text);
            }
            catch (Exception exc)
            {
                MessageBox.Show(this, string.Format(GetLocalStr("CalDriveFileMissing"), exc.Message), GetLocalStr("CLRError"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Returning false keeps the wizard on this page so the path can be corrected.
                return false;
            }
            return base.OnNextClicked();
        }

        public override void OnDeactivated(bool bCommit)
        {
            // Read before the base call, which sets IsReadOnly on commit. This way the views are
            // built only by the commit that first locks the settings, and not again when settings
            // that are already committed are committed a second time.
            bool bWasReadOnly = Settings.IsReadOnly;
            base.OnDeactivated(bCommit);
            if (bCommit && !bWasReadOnly)
            {
                CalData.ParentData.Measurements.Init();
            }
        }

        void Browse(TextBox txt, bool bSave)
        {
            // bSave chooses a save dialog or an open dialog; the cast lets both branches share the
            // FileDialog type.
            FileDialog dlg = bSave ? (FileDialog)new SaveFileDialog() : new OpenFileDialog();
            using (dlg)
            {
                // The dialog opens on the path already typed, and the box changes only when the
                // user confirms with OK.
                dlg.FileName = txt.Text;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    txt.Text = dlg.FileName;
            }
        }

        #region Component Designer generated code
        private Label label1, label2, label3, label4, label5, label6;
        private ComboBox comboType;
        private TextBox txtDriveFile, txtFBBDriveFile, txtParametersFile, txtDataLogFile;
        private Button btnDriveFile, btnFBBDriveFile, btnParametersFile, btnDataLogFile;
        private CheckBox chkSkipTrihedral;
        private NumericUpDown numViews;

        static Label NewLabel(string strText, int y)
        {
            Label lbl = new Label();
            lbl.Text = strText;
            lbl.Location = new Point(8, y + 3);
            lbl.Size = new Size(150, 16);
            return lbl;
        }

        TextBox NewFileBox(string strName, int y, out Button btn, bool bSave)
        {
            TextBox txt = new TextBox();
            txt.Name = strName;
            // These anchors let the box widen with the page while its browse button stays at the
            // right edge.
            txt.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txt.Location = new Point(162, y);
            txt.Size = new Size(380, 20);
            btn = new Button();
            btn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btn.Location = new Point(548, y - 1);
            btn.Size = new Size(30, 22);
            btn.Text = "...";
            // The handler captures this row's box and save flag, so each button browses for its
            // own file.
            btn.Click += delegate { Browse(txt, bSave); };
            return txt;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.label1 = NewLabel("Calibration type:", 8);
            this.comboType = new ComboBox();
            this.comboType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboType.Location = new Point(162, 8);
            this.comboType.Name = "comboType";
            this.comboType.Size = new Size(160, 21);
            this.label2 = NewLabel("Drive file:", 38);
            this.txtDriveFile = NewFileBox("txtDriveFile", 38, out btnDriveFile, false);
            this.label3 = NewLabel("FBB drive file:", 66);
            this.txtFBBDriveFile = NewFileBox("txtFBBDriveFile", 66, out btnFBBDriveFile, false);
            this.label4 = NewLabel("Data collection views:", 94);
            this.numViews = new NumericUpDown();
            this.numViews.Location = new Point(162, 94);
            this.numViews.Minimum = 1;
            this.numViews.Maximum = 36;
            this.numViews.Name = "numViews";
            this.numViews.Size = new Size(60, 20);
            this.chkSkipTrihedral = new CheckBox();
            this.chkSkipTrihedral.Location = new Point(240, 94);
            this.chkSkipTrihedral.Name = "chkSkipTrihedral";
            this.chkSkipTrihedral.Size = new Size(240, 20);
            this.chkSkipTrihedral.Text = "Skip the trihedral (data collection)";
            this.label5 = NewLabel("Parameters file:", 122);
            this.txtParametersFile = NewFileBox("txtParametersFile", 122, out btnParametersFile, true);
            this.label6 = NewLabel("Raw data log:", 150);
            this.txtDataLogFile = NewFileBox("txtDataLogFile", 150, out btnDataLogFile, true);
            this.Controls.AddRange(new Control[] {
                label1, comboType, label2, txtDriveFile, btnDriveFile, label3, txtFBBDriveFile, btnFBBDriveFile,
                label4, numViews, chkSkipTrihedral, label5, txtParametersFile, btnParametersFile,
                label6, txtDataLogFile, btnDataLogFile });
            this.Name = "CalSettingsCtrl";
            this.Size = new Size(590, 190);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }

    /// <summary>
    /// A check page of the calibration wizard: opens the linearization, self test or environment
    /// dialog. The check is done when the dialog delivered its result (a linearity, a passed self
    /// test, an environment reading); only a done check is committed.
    /// </summary>
    public class CalCheckCtrl : CalCtrl
    {
        /// <summary>
        /// EndingEnvironment uses the same dialog and button text as Environment, but its own
        /// description string.
        /// </summary>
        public enum Check
        {
            Linearization,
            SelfTest,
            Environment,
            EndingEnvironment,
        }

        Check _check;
        /// <summary>
        /// Once set to true, this stays true across visits to the page. A self test not ended with
        /// OK, or an environment check that finds no reading, sets it back to false.
        /// </summary>
        bool _bDone = false;

        public CalCheckCtrl(Check check)
        {
            // _check must be set before InitializeComponent, because the button text is built from
            // it.
            _check = check;
            InitializeComponent();
        }

        public override string Description
        {
            get { return GetLocalStr("Cal" + _check.ToString() + "Desc"); }
        }

        public override void OnActivating()
        {
            base.OnActivating();
            // A part committed earlier counts as done, so the page shows green again after the
            // user navigates back to it.
            _bDone = _bDone || CalData.IsReadOnly;
            ShowState();
        }

        void ShowState()
        {
            lblState.Text = GetLocalStr(_bDone ? "CalCheckDone" : "CalCheckNotDone");
            lblState.ForeColor = _bDone ? Color.Green : Color.Red;
        }

        public override void OnDeactivated(bool bCommit)
        {
            // A check that is not done is passed on as not committed, so its part stays writable
            // and the check can be repeated.
            base.OnDeactivated(bCommit && _bDone);
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            if (UI == null || Controller == null)
                return;
            switch (_check)
            {
                case Check.Linearization:
                    UI.ShowLinearizationFormModal();
                    if (!double.IsNaN(Controller.Session.MostRecentLinearity))
                    {
                        // The linearization page needs a CalLinearizationData part; any other type
                        // makes this cast throw.
                        CalLinearizationData lin = (CalLinearizationData)CalData;
                        lin.Linearity = Controller.Session.MostRecentLinearity;
                        lin.TimeOfLinearity = Controller.Session.TimeMostRecentLinearity;
                        _bDone = true;
                    }
                    break;
                case Check.SelfTest:
                    _bDone = UI.ShowSelfTestModal() == DialogResult.OK;
                    break;
                // Covers both Environment and EndingEnvironment; any environment reading the
                // session holds counts as done.
                default:
                    UI.ShowEnvironmentModal();
                    _bDone = Controller.Session.MostRecentEnvironment != null;
                    break;
            }
            ShowState();
        }

        #region Component Designer generated code
        private Button btnOpen;
        private Label lblState;

        private void InitializeComponent()
        {
            this.btnOpen = new Button();
            this.lblState = new Label();
            this.SuspendLayout();
            this.btnOpen.Location = new Point(8, 8);
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new Size(120, 23);
            this.btnOpen.Text = GetLocalStr("Cal" + (_check == Check.EndingEnvironment ? "Environment" : _check.ToString())) + "...";
            this.btnOpen.Click += new EventHandler(this.btnOpen_Click);
            this.lblState.Location = new Point(140, 12);
            this.lblState.Name = "lblState";
            this.lblState.Size = new Size(200, 16);
            this.Controls.Add(this.btnOpen);
            this.Controls.Add(this.lblState);
            this.Name = "CalCheckCtrl";
            this.Size = new Size(400, 60);
            this.ResumeLayout(false);
        }
        #endregion
    }

    /// <summary>
    /// Calculations page: once every earlier page is complete, fits the compensation parameters
    /// (PerformCalcs writes the parameters file, shown on the page), copies the result into the
    /// instrument's compensation configuration and sends it back. The measurements carry that
    /// configuration; when they have none yet it is read from the instrument first.
    /// </summary>
    public class CalCalculationCtrl : CalCtrl
    {
        public CalCalculationCtrl()
        {
            InitializeComponent();
        }

        CalCalculationData Calculations
        {
            get { return (CalCalculationData)CalData; }
        }

        public override string Description
        {
            get { return GetLocalStr("CalCalculationsDesc"); }
        }

        public override void OnControllerConnect()
        {
            base.OnControllerConnect();
            // The Controller setter calls OnControllerDisconnect on the old controller before
            // attaching a new one, so the handler stays subscribed to the current controller only.
            Controller.OnConfiguration += new EventHandler<ClrEventArgsTxn<TxnClrConfiguration>>(OnConfiguration);
        }

        public override void OnControllerDisconnect()
        {
            base.OnControllerDisconnect();
            // A new delegate for the same method and instance compares equal to the old one, so
            // this removes the earlier subscription.
            Controller.OnConfiguration -= new EventHandler<ClrEventArgsTxn<TxnClrConfiguration>>(OnConfiguration);
        }

        public override void OnActivating()
        {
            base.OnActivating();
            // After a successful calculation the part is read-only and cannot be run again from
            // this page.
            btnCalculate.Enabled = !CalData.IsReadOnly;
        }

        void ShowResult(bool bSuccess, string strText)
        {
            lblResult.ForeColor = bSuccess ? Color.Green : Color.Red;
            lblResult.Text = strText;
        }

        private void btnCalculate_Click(object sender, EventArgs e)
        {
            CalCalculationData calc = Calculations;
            txtReport.Text = "";
            if (!calc.ReadyForCalcs)
            {
                ShowResult(false, GetLocalStr("CalNotReadyForCalcs"));
                return;
            }
            if (calc.ParentData.Measurements.CompensationCfg == null)
            {
                // A negative return is an error code and no reply will follow; any other value is
                // the transaction ID that OnConfiguration waits for.
                _nIDWaiting = Controller.GetConfig(ConfigType.CFG_COMPENSATION, false);
                if (_nIDWaiting < 0)
                {
                    ShowResult(false, string.Format(GetLocalStr("CalCalcsFailed"), ClrController.ErrorLookup((ClrError)_nIDWaiting)));
                    return;
                }
                // The button stays disabled until the matching reply arrives, so a second click
                // cannot overwrite _nIDWaiting.
                btnCalculate.Enabled = false;
                ShowResult(true, GetLocalStr("CalReadingCompensation"));
                return;
            }
            Calculate();
        }

        void OnConfiguration(object sender, ClrEventArgsTxn<TxnClrConfiguration> e)
        {
            // The event can arrive on a thread other than the UI thread; BeginInvoke reruns this
            // handler on the UI thread before any control is touched.
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<ClrEventArgsTxn<TxnClrConfiguration>>(OnConfiguration), sender, e);
                return;
            }
            // Replies to other requests are ignored; only the ID stored by btnCalculate_Click gets
            // through.
            if (e.TransID != _nIDWaiting)
                return;
            _nIDWaiting = -1;
            btnCalculate.Enabled = true;
            if (!e.Success || !(e.Txn.ConfigData is CfgCompensation))
            {
                // A successful reply that carries a different configuration type is reported with
                // no error detail.
                ShowResult(false, string.Format(GetLocalStr("CalCalcsFailed"), e.Success ? "" : ClrController.ErrorLookup(e.Error.ErrorCode)));
                return;
            }
            // Stored on the measurements, so later clicks skip the request.
            Calculations.ParentData.Measurements.CompensationCfg = (CfgCompensation)e.Txn.ConfigData;
            Calculate();
        }

        void Calculate()
        {
            CalCalculationData calc = Calculations;
            int nRet = calc.PerformCalcs();
            if (nRet != 0)
            {
                string strText = string.Format(GetLocalStr("CalCalcsFailed"), nRet);
                // Any views that are not yet complete are named after the error code.
                string strViews = ViewsNotMeasured(calc.ParentData.Measurements);
                if (strViews.Length > 0)
                    strText += " " + string.Format(GetLocalStr("CalViewsNotMeasured"), strViews);
                ShowResult(false, strText);
                return;
            }
            // On success, the fitted values go into the stored compensation configuration, which
            // is then sent to the instrument. The part is locked here rather than on page commit.
            calc.SetCfgValues();
            Controller.SetConfig(calc.ParentData.Measurements.CompensationCfg, false);
            calc.IsReadOnly = true;
            btnCalculate.Enabled = false;
            ShowResult(true, string.Format(GetLocalStr("CalCalcsSucceeded"), calc.ParentData.Settings.ParametersFile));
            if (System.IO.File.Exists(calc.ParentData.Settings.ParametersFile))
                txtReport.Lines = System.IO.File.ReadAllLines(calc.ParentData.Settings.ParametersFile);
        }

        static string ViewsNotMeasured(CalMeasurementData meas)
        {
            List<string> listNames = new List<string>();
            // The list holds the inner views, then the outer view when there is one, then the FBB
            // views. If every view is complete the result is an empty string, and Calculate adds
            // nothing to its message.
            List<CalMeasView> listViews = new List<CalMeasView>(meas.InnerViews.ToArray());
            if (meas.OuterView != null)
                listViews.Add(meas.OuterView);
            listViews.AddRange(meas.FBBViews.ToArray());
            foreach (CalMeasView view in listViews)
            {
                if (!view.MeasurementComplete)
                    listNames.Add(view.Name);
            }
            return string.Join(", ", listNames.ToArray());
        }

        #region Component Designer generated code
        private Button btnCalculate;
        private Label lblResult;
        private TextBox txtReport;

        private void InitializeComponent()
        {
            this.btnCalculate = new Button();
            this.lblResult = new Label();
            this.txtReport = new TextBox();
            this.SuspendLayout();
            this.btnCalculate.Location = new Point(8, 8);
            this.btnCalculate.Name = "btnCalculate";
            this.btnCalculate.Size = new Size(120, 23);
            this.btnCalculate.Text = "Calculate";
            this.btnCalculate.Click += new EventHandler(this.btnCalculate_Click);
            this.lblResult.Location = new Point(8, 40);
            this.lblResult.Name = "lblResult";
            this.lblResult.Size = new Size(560, 40);
            this.txtReport.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtReport.Font = new Font(FontFamily.GenericMonospace, 8.25f);
            this.txtReport.Location = new Point(8, 84);
            this.txtReport.Multiline = true;
            this.txtReport.Name = "txtReport";
            this.txtReport.ReadOnly = true;
            this.txtReport.ScrollBars = ScrollBars.Both;
            this.txtReport.Size = new Size(560, 200);
            this.txtReport.WordWrap = false;
            this.Controls.Add(this.btnCalculate);
            this.Controls.Add(this.lblResult);
            this.Controls.Add(this.txtReport);
            this.Name = "CalCalculationCtrl";
            this.Size = new Size(580, 300);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
