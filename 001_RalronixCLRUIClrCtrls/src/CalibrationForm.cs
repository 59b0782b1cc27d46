using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// Calibration wizard. The tree lists one node per page (settings, the checks before
    /// measuring, measurements, the ending environment check, calculations); the page of the
    /// selected node is shown on the right. Next asks the page (OnNextClicked), then moves to the
    /// next view node of the page, or commits the page and moves to the following one. While a
    /// page is busy (SetControlsBusy) the tree and Close are locked. File > Import Raw Data loads
    /// a raw data log into the measurement views.
    /// </summary>
    public class CalibrationForm : CLRFormBase
    {
        CalibrationData _data = new CalibrationData();
        List<CalTreeNode> _listPages = new List<CalTreeNode>();
        CalTreeNode _ctnActive = null;
        CalMeasurementCtrl _ctrlMeasurement;
        bool _bInitialized = false;

        public CalibrationForm()
        {
            InitializeComponent();

            // The order of the AddPage calls is the order of the tree nodes and of the steps taken
            // by Next.
            AddPage(GetLocalStr("CalSettings"), _data.Settings, new CalSettingsCtrl());
            AddPage(GetLocalStr("CalLinearization"), _data.Linearization, new CalCheckCtrl(CalCheckCtrl.Check.Linearization));
            AddPage(GetLocalStr("CalSelfTest"), _data.SelfTest, new CalCheckCtrl(CalCheckCtrl.Check.SelfTest));
            AddPage(GetLocalStr("CalEnvironment"), _data.Environment, new CalCheckCtrl(CalCheckCtrl.Check.Environment));
            _ctrlMeasurement = new CalMeasurementCtrl();
            AddPage(GetLocalStr("CalMeasurements"), _data.Measurements, _ctrlMeasurement);
            // The calculations need the ending environment check (CalCalculationData.ReadyForCalcs),
            // so that page comes before them.
            AddPage(GetLocalStr("CalEndingEnvironment"), _data.EndingEnvironment, new CalCheckCtrl(CalCheckCtrl.Check.EndingEnvironment));
            AddPage(GetLocalStr("CalCalculations"), _data.Calculations, new CalCalculationCtrl());
        }

        /// <summary>
        /// The calibration being made; it exists from construction on.
        /// </summary>
        public CalibrationData Data
        {
            get { return _data; }
        }

        void AddPage(string strName, CalData calData, CalCtrl ctrl)
        {
            CalTreeNode ctn = new CalTreeNode(strName, calData, ctrl);
            treeViewPages.Nodes.Add(ctn);
            ctrl.CalData = calData;
            ctrl.TreeNode = ctn;
            // Pages get the shared Next and Close buttons so that they can relabel, enable or lock
            // them.
            ctrl.NextButton = btnNext;
            ctrl.CloseButton = btnClose;
            ctrl.Dock = DockStyle.Fill;
            // Every page starts hidden; only the active page is made visible.
            ctrl.Visible = false;
            panelPage.Controls.Add(ctrl);
            _listPages.Add(ctn);
        }

        /// <summary>
        /// The page node of a node: the node itself, or the page above a view node.
        /// </summary>
        static CalTreeNode PageOf(TreeNode node)
        {
            while (node != null && node.Parent != null)
                node = node.Parent;
            return node as CalTreeNode;
        }

        public void SetControlsBusy(bool bBusy)
        {
            treeViewPages.Enabled = !bBusy;
            btnClose.Enabled = !bBusy;
            // The menu is locked too, so a raw data import cannot run while a page is busy.
            menuStrip1.Enabled = !bBusy;
            UseWaitCursor = bBusy;
        }

        protected override void OnControllerConnect()
        {
            base.OnControllerConnect();
            foreach (CalTreeNode ctn in _listPages)
                ctn.CalCtrl.Controller = _controller;
        }

        protected override void OnControllerDisconnect()
        {
            base.OnControllerDisconnect();
            foreach (CalTreeNode ctn in _listPages)
                ctn.CalCtrl.Controller = null;
        }

        private void CalibrationForm_Load(object sender, EventArgs e)
        {
            // The title is set once on Load, so CalibrationType must be set before the form is
            // shown.
            Text = GetLocalStr(_data.Settings.CalibrationType == CalType.Quick ? "QuickCalibration" : "Calibration");
            foreach (CalTreeNode ctn in _listPages)
            {
                ctn.CalCtrl.UI = UI;
                ctn.CalCtrl.OnInitialized();
            }
            // Selections made while the pages initialize are ignored. The assignment below raises
            // AfterSelect, which activates the first page without committing.
            _bInitialized = true;
            treeViewPages.ExpandAll();
            treeViewPages.SelectedNode = _listPages[0];
        }

        private void treeViewPages_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (!_bInitialized)
                return;
            CalTreeNode ctnPage = PageOf(e.Node);
            // Moving between view nodes of the active page does not reactivate it.
            if (ctnPage == null || ctnPage == _ctnActive)
                return;
            ActivatePage(ctnPage, false);
        }

        /// <summary>
        /// Leaves the active page (committing it when asked) and shows the given one. A page that
        /// refuses to be left stays active.
        /// </summary>
        bool ActivatePage(CalTreeNode ctnPage, bool bCommit)
        {
            if (_ctnActive != null)
            {
                if (!_ctnActive.CalCtrl.OnDeactivating(bCommit))
                {
                    // Reselecting the active node raises AfterSelect, which returns because that
                    // page is still active.
                    treeViewPages.SelectedNode = _ctnActive;
                    return false;
                }
                _ctnActive.CalCtrl.Visible = false;
                _ctnActive.CalCtrl.OnDeactivated(bCommit);
            }
            // _ctnActive is set before the tree selection changes below, so the AfterSelect raised
            // there returns at once.
            _ctnActive = ctnPage;
            // Shared controls go back to their defaults before OnActivating, so each page starts
            // clean and may change them.
            menuMeasurement.Visible = false;
            btnNext.Text = GetLocalStr("NextArrow");
            btnNext.Enabled = true;
            ctnPage.CalCtrl.Visible = true;
            ctnPage.CalCtrl.OnActivating();
            lblDescription.Text = ctnPage.CalCtrl.Description;
            // A view node already selected within this page is kept. Only activation by Next moves
            // the selection to the page node.
            if (PageOf(treeViewPages.SelectedNode) != ctnPage)
                treeViewPages.SelectedNode = ctnPage;
            UpdateNodeStates();
            return true;
        }

        /// <summary>
        /// Completed pages are shown in gray.
        /// </summary>
        void UpdateNodeStates()
        {
            foreach (CalTreeNode ctn in _listPages)
                ctn.ForeColor = ctn.CalData.IsReadOnly ? SystemColors.GrayText : SystemColors.WindowText;
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            if (_ctnActive == null || !_ctnActive.CalCtrl.OnNextClicked())
                return;
            TreeNode nodeView = treeViewPages.SelectedNode;
            // Next first walks through the view nodes of the active page before it leaves the
            // page.
            if (nodeView != null && nodeView.Parent == _ctnActive && nodeView.NextNode != null)
            {
                treeViewPages.SelectedNode = nodeView.NextNode;
                return;
            }
            // On the last page the page is committed in place and stays active, since there is no
            // page to move to.
            int nIndex = _listPages.IndexOf(_ctnActive);
            if (nIndex + 1 < _listPages.Count)
            {
                ActivatePage(_listPages[nIndex + 1], true);
            }
            else if (_ctnActive.CalCtrl.OnDeactivating(true))
            {
                _ctnActive.CalCtrl.OnDeactivated(true);
                UpdateNodeStates();
                lblDescription.Text = _ctnActive.CalCtrl.Description;
            }
        }

        /// <summary>
        /// Replaces the measurement views by those of a raw data log (CalMeasurementData.LoadRawData)
        /// and shows them on the measurements page.
        /// </summary>
        private void menuImportRawData_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.FileName = _data.Settings.DataLogFile;
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                using (System.IO.StreamReader sr = new System.IO.StreamReader(dlg.FileName))
                {
                    // Reset runs first so that the log replaces the current measurement views
                    // rather than adding to them.
                    _data.Measurements.Reset();
                    _data.Measurements.LoadRawData(sr);
                }
            }
            // Removing the selected view nodes moves the selection; the active page stays.
            _bInitialized = false;
            _ctrlMeasurement.OnInitialized();
            _bInitialized = true;
            treeViewPages.ExpandAll();
            treeViewPages.SelectedNode = _ctnActive;
            UpdateNodeStates();
        }

        private void menuResetMeasurement_Click(object sender, EventArgs e)
        {
            _ctrlMeasurement.OnResetMeasurement();
        }

        private void menuResetAllMeasurements_Click(object sender, EventArgs e)
        {
            _ctrlMeasurement.OnResetAllMeasurements();
        }

        private void CalibrationForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_ctnActive != null)
            {
                // The result of OnDeactivating is ignored, so a page cannot stop the form from
                // closing; it is left without committing.
                _ctnActive.CalCtrl.OnDeactivating(false);
                _ctnActive.CalCtrl.OnDeactivated(false);
            }
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem menuFile;
        private ToolStripMenuItem menuImportRawData;
        public ToolStripMenuItem menuMeasurement;
        private ToolStripMenuItem menuResetMeasurement;
        private ToolStripMenuItem menuResetAllMeasurements;
        private SplitContainer splitContainer1;
        private TreeView treeViewPages;
        private Label lblDescription;
        private Panel panelPage;
        private Button btnNext;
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
            this.menuStrip1 = new MenuStrip();
            this.menuFile = new ToolStripMenuItem();
            this.menuImportRawData = new ToolStripMenuItem();
            this.menuMeasurement = new ToolStripMenuItem();
            this.menuResetMeasurement = new ToolStripMenuItem();
            this.menuResetAllMeasurements = new ToolStripMenuItem();
            this.splitContainer1 = new SplitContainer();
            this.treeViewPages = new TreeView();
            this.lblDescription = new Label();
            this.panelPage = new Panel();
            this.btnNext = new Button();
            this.btnClose = new Button();
            this.menuStrip1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] { this.menuFile, this.menuMeasurement });
            this.menuStrip1.Name = "menuStrip1";
            this.menuFile.DropDownItems.AddRange(new ToolStripItem[] { this.menuImportRawData });
            this.menuFile.Name = "menuFile";
            this.menuFile.Text = "File";
            this.menuImportRawData.Name = "menuImportRawData";
            this.menuImportRawData.Text = "Import Raw Data...";
            this.menuImportRawData.Click += new EventHandler(this.menuImportRawData_Click);
            this.menuMeasurement.DropDownItems.AddRange(new ToolStripItem[] { this.menuResetMeasurement, this.menuResetAllMeasurements });
            this.menuMeasurement.Name = "menuMeasurement";
            this.menuMeasurement.Text = "Measurement";
            this.menuMeasurement.Visible = false;
            this.menuResetMeasurement.Name = "menuResetMeasurement";
            this.menuResetMeasurement.Text = "Reset Measurement";
            this.menuResetMeasurement.Click += new EventHandler(this.menuResetMeasurement_Click);
            this.menuResetAllMeasurements.Name = "menuResetAllMeasurements";
            this.menuResetAllMeasurements.Text = "Reset All Measurements";
            this.menuResetAllMeasurements.Click += new EventHandler(this.menuResetAllMeasurements_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.FixedPanel = FixedPanel.Panel1;
            this.splitContainer1.Location = new Point(0, 24);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Size = new Size(844, 494);
            this.splitContainer1.SplitterDistance = 180;
            this.splitContainer1.Panel1.Controls.Add(this.treeViewPages);
            this.splitContainer1.Panel2.Controls.Add(this.panelPage);
            this.splitContainer1.Panel2.Controls.Add(this.lblDescription);
            this.splitContainer1.Panel2.Controls.Add(this.btnNext);
            this.splitContainer1.Panel2.Controls.Add(this.btnClose);
            // 
            // treeViewPages
            // 
            this.treeViewPages.Dock = DockStyle.Fill;
            this.treeViewPages.HideSelection = false;
            this.treeViewPages.Name = "treeViewPages";
            this.treeViewPages.AfterSelect += new TreeViewEventHandler(this.treeViewPages_AfterSelect);
            // 
            // lblDescription
            // 
            this.lblDescription.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblDescription.Location = new Point(6, 6);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new Size(648, 32);
            // 
            // panelPage
            // 
            this.panelPage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panelPage.Location = new Point(6, 40);
            this.panelPage.Name = "panelPage";
            this.panelPage.Size = new Size(648, 416);
            // 
            // btnNext
            // 
            this.btnNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnNext.Location = new Point(498, 462);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new Size(75, 23);
            this.btnNext.Text = "Next >";
            this.btnNext.Click += new EventHandler(this.btnNext_Click);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(579, 462);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.Text = "Close";
            this.btnClose.Click += new EventHandler(delegate { this.Close(); });
            // 
            // CalibrationForm
            // 
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(844, 518);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "CalibrationForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Calibration";
            this.Load += new EventHandler(this.CalibrationForm_Load);
            this.FormClosing += new FormClosingEventHandler(this.CalibrationForm_FormClosing);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
