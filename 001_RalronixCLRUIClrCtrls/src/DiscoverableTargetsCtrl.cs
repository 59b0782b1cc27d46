using System;
using System.Drawing;
using System.Windows.Forms;

using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// Targets page of the preferences: which target DLLs the controller loads at start, and the
    /// targets it has loaded now. The preferences come from UI.Controller, or, with no UI, from
    /// the CLRFormBase that holds the control. SavePrefs writes the controls back only after they
    /// were filled.
    /// </summary>
    public class DiscoverableTargetsCtrl : UserControl
    {
        ClrUI _ui;
        bool _bLoaded = false;

        CheckBox chkAutoLoadAll;
        CheckBox chkPruneMissing;
        Label lblDlls;
        ListBox listDlls;
        Button btnAdd;
        Button btnRemove;
        Label lblLoaded;
        ListView listViewLoaded;

        public DiscoverableTargetsCtrl()
        {
            InitializeComponent();
        }

        public ClrUI UI
        {
            get { return _ui; }
            set { _ui = value; }
        }

        ClrController Controller
        {
            get
            {
                if (_ui != null)
                    return _ui.Controller;
                CLRFormBase frm = FindForm() as CLRFormBase;
                return frm != null ? frm.Controller : null;
            }
        }

        Preferences Prefs
        {
            get
            {
                ClrController ctl = Controller;
                return (ctl != null && ctl.Session != null) ? ctl.Session.Prefs : null;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LoadPrefs();
        }

        void LoadPrefs()
        {
            Preferences prefs = Prefs;
            if (prefs == null)
            {
                Enabled = false;
                return;
            }
            chkAutoLoadAll.Checked = prefs.Targets_AutoLoadAllTargetsInExeDir;
            chkPruneMissing.Checked = prefs.Targets_PruneMissingDllEntriesOnLoad;
            listDlls.Items.Clear();
            foreach (string strDll in prefs.Targets_DllLoadList)
                listDlls.Items.Add(strDll);

            listViewLoaded.Items.Clear();
            ClrController ctl = Controller;
            if (ctl.TargetCatalog != null)
            {
                foreach (ITargetDescriptor desc in ctl.TargetCatalog.LoadedTargets)
                {
                    ListViewItem li = listViewLoaded.Items.Add(desc.LocalizedName);
                    li.SubItems.Add(string.Join(".", Array.ConvertAll(desc.Version, v => v.ToString())));
                    li.SubItems.Add(desc.Description);
                }
            }
            _bLoaded = true;
        }

        /// <summary>
        /// Copies the controls into the preferences. The caller saves them to the registry.
        /// </summary>
        public void SavePrefs()
        {
            Preferences prefs = Prefs;
            if (!_bLoaded || prefs == null)
                return;
            prefs.Targets_AutoLoadAllTargetsInExeDir = chkAutoLoadAll.Checked;
            prefs.Targets_PruneMissingDllEntriesOnLoad = chkPruneMissing.Checked;
            prefs.Targets_DllLoadList.Clear();
            foreach (string strDll in listDlls.Items)
                prefs.Targets_DllLoadList.Add(strDll);
        }

        void btnAdd_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "Target DLL (*.dll)|*.dll";
                if (dlg.ShowDialog(this) == DialogResult.OK && !listDlls.Items.Contains(dlg.FileName))
                    listDlls.Items.Add(dlg.FileName);
            }
        }

        void btnRemove_Click(object sender, EventArgs e)
        {
            if (listDlls.SelectedIndex >= 0)
                listDlls.Items.RemoveAt(listDlls.SelectedIndex);
        }

        void InitializeComponent()
        {
            this.chkAutoLoadAll = new CheckBox();
            this.chkPruneMissing = new CheckBox();
            this.lblDlls = new Label();
            this.listDlls = new ListBox();
            this.btnAdd = new Button();
            this.btnRemove = new Button();
            this.lblLoaded = new Label();
            this.listViewLoaded = new ListView();
            this.SuspendLayout();

            this.chkAutoLoadAll.Location = new Point(8, 8);
            this.chkAutoLoadAll.Size = new Size(360, 20);
            this.chkAutoLoadAll.Text = "Load all targets in the program folder";

            this.chkPruneMissing.Location = new Point(8, 30);
            this.chkPruneMissing.Size = new Size(360, 20);
            this.chkPruneMissing.Text = "Remove missing DLLs from the list on load";

            this.lblDlls.Location = new Point(8, 56);
            this.lblDlls.Size = new Size(200, 16);
            this.lblDlls.Text = "Target DLLs to load:";

            this.listDlls.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.listDlls.Location = new Point(8, 74);
            this.listDlls.Size = new Size(280, 95);

            this.btnAdd.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnAdd.Location = new Point(296, 74);
            this.btnAdd.Size = new Size(75, 23);
            this.btnAdd.Text = "Add...";
            this.btnAdd.Click += new EventHandler(this.btnAdd_Click);

            this.btnRemove.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnRemove.Location = new Point(296, 103);
            this.btnRemove.Size = new Size(75, 23);
            this.btnRemove.Text = "Remove";
            this.btnRemove.Click += new EventHandler(this.btnRemove_Click);

            this.lblLoaded.Location = new Point(8, 176);
            this.lblLoaded.Size = new Size(200, 16);
            this.lblLoaded.Text = "Loaded targets:";

            this.listViewLoaded.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listViewLoaded.Location = new Point(8, 194);
            this.listViewLoaded.Size = new Size(363, 170);
            this.listViewLoaded.View = View.Details;
            this.listViewLoaded.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.listViewLoaded.Columns.Add("Name", 120);
            this.listViewLoaded.Columns.Add("Version", 60);
            this.listViewLoaded.Columns.Add("Description", 180);

            this.Controls.Add(this.chkAutoLoadAll);
            this.Controls.Add(this.chkPruneMissing);
            this.Controls.Add(this.lblDlls);
            this.Controls.Add(this.listDlls);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.lblLoaded);
            this.Controls.Add(this.listViewLoaded);
            this.Name = "DiscoverableTargetsCtrl";
            this.Size = new Size(383, 374);
            this.ResumeLayout(false);
        }
    }
}
