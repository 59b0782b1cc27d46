/*
 * Shows the user's stored preferences in a two-tab dialog and writes the edited values back when
 * OK is pressed. The Load handler reads `Controller.Session.Prefs` into the controls, converting
 * stored milliseconds to seconds or minutes and the tooling ball radius into display units. The OK
 * handler reverses each conversion, has the Targets tab control save its own settings, calls
 * `SaveToReg` and closes the form. Validating handlers keep focus in a numeric box until it holds
 * a positive number. A helper button fills the default system box from a host picker.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Ralronix.CLR.Comm;
using Ralronix.CLR.Core;


namespace Ralronix.CLR.UI.ClrCtrls
{
    public class PreferencesForm : CLRFormBase
    {
        private IContainer components;
        private Button btnOK;
        private Button btnCancel;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private CheckBox chkAutoConnect;
        private TextBox txtSelfTestInterval;
        private Label label4;
        private Label label5;
        private Button btnDefaultCLRSystem;
        private TextBox txtDefaultCLRSystem;
        private Label label3;
        private TextBox txtAutoConnectTimeout;
        private Label label2;
        private Label label1;
        private CheckBox chkShowIRPowerOnConnect;
        private CheckBox chkStartVideoOnConnect;
        private CheckBox chkDoSelfTestOnConnect;
        private GroupBox groupBox3;
        private CheckBox chkDoFlipTestAfterHoming;
        private GroupBox groupBox2;
        private CheckBox chkFlipVideoHorizontal;
        private GroupBox groupBox1;
        private Label label10;
        private Label label9;
        private TextBox txtDefaultTBRadius;
        private Label label8;
        private TextBox txtDefaultStacking;
        private Label label6;
        private Label label7;
        private TextBox txtGeneralTimeout;
        private Label label11;
        private TabPage tabPage2;
        /// <summary>
        /// Fills the Targets tab; its settings are saved only through `SavePrefs` in the OK
        /// handler.
        /// </summary>
        private DiscoverableTargetsCtrl discoverableTargetsCtrl1;

        /// <summary>
        /// Only builds the controls; the preference values are filled in later by the Load handler.
        /// </summary>
        public PreferencesForm()
        {
            InitializeComponent();
        }

        private void PreferencesForm_Load(object sender, EventArgs e)
        {
            // If the form has no controller or no session, `prefs` becomes null and the else
            // branch below runs instead.
            Session session = (this.Controller != null ? this.Controller.Session : null);
            Preferences prefs = (session != null ? session.Prefs : null);
            if (prefs != null)
            {
                DisplayFormat format = prefs.DisplayFormat;

                //------------------------------------------
                // General prefs
                txtGeneralTimeout.Text = (prefs.GeneralTimeout / 1000).ToString();
                txtDefaultStacking.Text = prefs.DefaultStacking.ToString();
                // The stored radius is in linear units and is shown in the user's chosen units,
                // e.g. converted to whatever `DisplayFormat` currently selects.
                txtDefaultTBRadius.Text = format.FormatLinearToString(format.LinearUnitsToUserUnits(prefs.DefaultToolingBallRadius));
                chkDoFlipTestAfterHoming.Checked = prefs.DoFlipTestAfterHoming;

                //------------------------------------------
                // Connection prefs
                chkAutoConnect.Checked = prefs.AutoConnect;
                // Stored timeouts are in milliseconds and shown in whole seconds; integer division
                // drops the remainder, so 2500 ms shows as 2.
                txtAutoConnectTimeout.Text = (prefs.AutoConnectTimeout / 1000).ToString();

                //------------------------------------------
                // Video Prefs
                chkFlipVideoHorizontal.Checked = prefs.FlipVideoImageHorizontal;

                //------------------------------------------
                // Other Prefs
                chkDoSelfTestOnConnect.Checked = prefs.DoSelfTestOnConnect;
                chkStartVideoOnConnect.Checked = prefs.StartVideoOnConnect;
                // The interval is stored in milliseconds and shown in minutes: 300000 / 60 / 1000
                // = 5.
                txtSelfTestInterval.Text = (prefs.SelfTestInterval / 60 / 1000).ToString();
                chkShowIRPowerOnConnect.Checked = prefs.ShowIRPowerSpectrumOnConnect;
                txtDefaultCLRSystem.Text = prefs.DefaultCLRSystem;
            }
            else
            {
                // We don't have any preferences to edit. This is our way of disabling all UI
                // controls except for the close button
                foreach (Control ctrl in this.Controls)
                {
                    // Only the form's direct children are tested here, and `btnOK` is disabled so
                    // nothing can be written back; Cancel stays usable.
                    if ((ctrl is GroupBox) || (ctrl == btnOK))
                    {
                        ctrl.Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Reverses each conversion made in the Load handler, so values that were not edited
        /// round-trip to the same stored number, apart from the truncation of sub-second timeouts.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            Preferences prefs = this.Controller.Session.Prefs;
            if (prefs != null)
            {
                DisplayFormat format = prefs.DisplayFormat;

                //------------------------------------------
                // General prefs
                prefs.GeneralTimeout = int.Parse(txtGeneralTimeout.Text) * 1000;
                prefs.DefaultStacking = int.Parse(txtDefaultStacking.Text);
                prefs.DefaultToolingBallRadius = format.UserUnitsToLinearUnits(
                    double.Parse(txtDefaultTBRadius.Text));
                prefs.DoFlipTestAfterHoming = chkDoFlipTestAfterHoming.Checked;

                //------------------------------------------
                // Connection prefs
                prefs.AutoConnect = chkAutoConnect.Checked;
                int autoConnectTimeout;
                // The auto-connect box has no Validating handler, so text that does not parse
                // leaves the previously stored timeout unchanged.
                if (int.TryParse(txtAutoConnectTimeout.Text, out autoConnectTimeout))
                {
                    prefs.AutoConnectTimeout = autoConnectTimeout * 1000;
                }

                //------------------------------------------
                // Video Prefs
                prefs.FlipVideoImageHorizontal = chkFlipVideoHorizontal.Checked;

                //------------------------------------------
                // Other Prefs
                prefs.DoSelfTestOnConnect = chkDoSelfTestOnConnect.Checked;
                prefs.StartVideoOnConnect = chkStartVideoOnConnect.Checked;
                // Minutes back to milliseconds: 5 becomes 5 * 60 * 1000 = 300000.
                prefs.SelfTestInterval = int.Parse(txtSelfTestInterval.Text) * 60 * 1000;
                prefs.ShowIRPowerSpectrumOnConnect = chkShowIRPowerOnConnect.Checked;
                prefs.DefaultCLRSystem = txtDefaultCLRSystem.Text;

                // The Targets tab saves its own settings first, and then `SaveToReg` persists
                // `prefs`.
                discoverableTargetsCtrl1.SavePrefs();
                prefs.SaveToReg();
            }
            // Also runs when `prefs` is null, so the dialog still reports OK to its caller.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void txtDefaultCLRSystem_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Setting `e.Cancel` keeps focus in the box until the user enters a whole number greater
        /// than zero, e.g. "0" or "abc" is rejected.
        /// </summary>
        private void txtSelfTestInterval_Validating(object sender, CancelEventArgs e)
        {
            int result;
            if ((!int.TryParse(this.txtSelfTestInterval.Text, out result)) || (result <= 0))
            {
                MessageBox.Show(GetLocalStr("PrefsErrSelfTestInterval"), GetLocalStr("Preferences"),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                e.Cancel = true;
            }

        }

        private void txtGeneralTimeout_Validating(object sender, CancelEventArgs e)
        {
            int result;
            if ((!int.TryParse(this.txtGeneralTimeout.Text, out result)) || (result <= 0))
            {
                MessageBox.Show(GetLocalStr("PrefsErrGeneralTimeout"), GetLocalStr("Preferences"),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                e.Cancel = true;
            }
        }

        private void txtDefaultStacking_Validating(object sender, CancelEventArgs e)
        {
            int result;
            if ((!int.TryParse(this.txtDefaultStacking.Text, out result)) || (result <= 0))
            {
                MessageBox.Show(GetLocalStr("PrefsErrDefaultStacking"), GetLocalStr("Preferences"),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Same rule as the integer boxes, but it accepts any positive decimal value.
        /// </summary>
        private void txtDefaultTBRadius_Validating(object sender, CancelEventArgs e)
        {
            double result;
            if ((!double.TryParse(this.txtDefaultTBRadius.Text, out result)) || (result <= 0.0))
            {
                MessageBox.Show(GetLocalStr("PrefsErrDefaultTbRadius"), GetLocalStr("Preferences"),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Reuses the host selection dialog as a picker by relabelling its connect button. It then
        /// writes the choice in the "address:port,hostname" form that `label11` shows.
        /// </summary>
        private void btnDefaultCLRSystem_Click(object sender, EventArgs e)
        {
            SelectHostForm frm = new SelectHostForm();
            // HACK: We'll use SelectHostForm to display the most recently used systems
            frm.btnConnect.Text = GetLocalStr("Select");
            if (frm.ShowDialog() == DialogResult.OK)
            {
                ClrHost SelectedHost = frm.SelectedHost;
                // A null or empty host name is replaced by the localized unknown string, so the
                // text always has three parts.
                if ((SelectedHost.HostName == null) || (SelectedHost.HostName.Length == 0))
                {
                    this.txtDefaultCLRSystem.Text = String.Format("{0}:{1},{2}",
                        frm.SelectedHost.IPAddr.ToString(), frm.SelectedHost.Port, GetLocalStr("UnknownStr"));
                }
                else
                {
                    this.txtDefaultCLRSystem.Text = String.Format("{0}:{1},{2}",
                        frm.SelectedHost.IPAddr.ToString(), frm.SelectedHost.Port, frm.SelectedHost.HostName);
                }

            }
        }


        /// <summary>
        /// Releases the designer container, if one was created, before the base form disposes the
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out every control and wires the event handlers, including `Load`, which
        /// fills in the values. `btnCancel` carries `DialogResult.Cancel`, so pressing it closes
        /// the dialog without running any code that writes preferences.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.tabControl1 = new TabControl();
            this.tabPage1 = new TabPage();
            this.groupBox3 = new GroupBox();
            this.label10 = new Label();
            this.label9 = new Label();
            this.txtDefaultTBRadius = new TextBox();
            this.label8 = new Label();
            this.txtDefaultStacking = new TextBox();
            this.label6 = new Label();
            this.label7 = new Label();
            this.chkDoFlipTestAfterHoming = new CheckBox();
            this.txtGeneralTimeout = new TextBox();
            this.groupBox2 = new GroupBox();
            this.chkFlipVideoHorizontal = new CheckBox();
            this.groupBox1 = new GroupBox();
            this.label11 = new Label();
            this.chkAutoConnect = new CheckBox();
            this.txtSelfTestInterval = new TextBox();
            this.chkDoSelfTestOnConnect = new CheckBox();
            this.label4 = new Label();
            this.chkStartVideoOnConnect = new CheckBox();
            this.label5 = new Label();
            this.chkShowIRPowerOnConnect = new CheckBox();
            this.btnDefaultCLRSystem = new Button();
            this.label1 = new Label();
            this.txtDefaultCLRSystem = new TextBox();
            this.label2 = new Label();
            this.label3 = new Label();
            this.txtAutoConnectTimeout = new TextBox();
            this.tabPage2 = new TabPage();
            this.discoverableTargetsCtrl1 = new DiscoverableTargetsCtrl();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            base.SuspendLayout();
            this.btnOK.Anchor = AnchorStyles.Bottom;
            this.btnOK.Location = new System.Drawing.Point(0x75, 410);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(0x4b, 0x17);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += this.btnOK_Click;
            this.btnCancel.Anchor = AnchorStyles.Bottom;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(0xc6, 410);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(0x4b, 0x17);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.tabControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(0x187, 0x194);
            this.tabControl1.TabIndex = 3;
            this.tabPage1.Controls.Add(this.groupBox3);
            this.tabPage1.Controls.Add(this.groupBox2);
            this.tabPage1.Controls.Add(this.groupBox1);
            this.tabPage1.Location = new System.Drawing.Point(4, 0x16);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(0x17f, 0x176);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "General";
            this.tabPage1.UseVisualStyleBackColor = true;
            this.groupBox3.Controls.Add(this.label10);
            this.groupBox3.Controls.Add(this.label9);
            this.groupBox3.Controls.Add(this.txtDefaultTBRadius);
            this.groupBox3.Controls.Add(this.label8);
            this.groupBox3.Controls.Add(this.txtDefaultStacking);
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.chkDoFlipTestAfterHoming);
            this.groupBox3.Controls.Add(this.txtGeneralTimeout);
            this.groupBox3.Location = new System.Drawing.Point(8, 0xf2);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(368, 130);
            this.groupBox3.TabIndex = 15;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Miscellaneous";
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(0xcc, 0x5e);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(0x26, 13);
            this.label10.TabIndex = 0x15;
            this.label10.Text = "UOLM";
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(6, 0x5f);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(0x8a, 13);
            this.label9.TabIndex = 0x13;
            this.label9.Text = "Default Tooling Ball Radius:";
            this.txtDefaultTBRadius.Location = new System.Drawing.Point(0x97, 0x5b);
            this.txtDefaultTBRadius.Name = "txtDefaultTBRadius";
            this.txtDefaultTBRadius.Size = new System.Drawing.Size(0x2f, 20);
            this.txtDefaultTBRadius.TabIndex = 20;
            this.txtDefaultTBRadius.Validating += this.txtDefaultTBRadius_Validating;
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(6, 0x45);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(0x59, 13);
            this.label8.TabIndex = 0x10;
            this.label8.Text = "Default Stacking:";
            this.txtDefaultStacking.Location = new System.Drawing.Point(0x62, 0x41);
            this.txtDefaultStacking.Name = "txtDefaultStacking";
            this.txtDefaultStacking.Size = new System.Drawing.Size(0x2f, 20);
            this.txtDefaultStacking.TabIndex = 0x12;
            this.txtDefaultStacking.Validating += this.txtDefaultStacking_Validating;
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 0x2c);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(0x58, 13);
            this.label6.TabIndex = 13;
            this.label6.Text = "General Timeout:";
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(0x93, 0x2c);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(0x1b, 13);
            this.label7.TabIndex = 14;
            this.label7.Text = "sec.";
            this.chkDoFlipTestAfterHoming.AutoSize = true;
            this.chkDoFlipTestAfterHoming.Location = new System.Drawing.Point(9, 0x13);
            this.chkDoFlipTestAfterHoming.Name = "chkDoFlipTestAfterHoming";
            this.chkDoFlipTestAfterHoming.Size = new System.Drawing.Size(0x93, 0x11);
            this.chkDoFlipTestAfterHoming.TabIndex = 2;
            this.chkDoFlipTestAfterHoming.Text = "Do Flip Test After Homing";
            this.chkDoFlipTestAfterHoming.UseVisualStyleBackColor = true;
            this.txtGeneralTimeout.Location = new System.Drawing.Point(0x62, 40);
            this.txtGeneralTimeout.Name = "txtGeneralTimeout";
            this.txtGeneralTimeout.Size = new System.Drawing.Size(0x2f, 20);
            this.txtGeneralTimeout.TabIndex = 15;
            this.txtGeneralTimeout.Validating += this.txtGeneralTimeout_Validating;
            this.groupBox2.Controls.Add(this.chkFlipVideoHorizontal);
            this.groupBox2.Location = new System.Drawing.Point(8, 0xb7);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(368, 0x35);
            this.groupBox2.TabIndex = 14;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Video";
            this.chkFlipVideoHorizontal.AutoSize = true;
            this.chkFlipVideoHorizontal.Location = new System.Drawing.Point(9, 0x13);
            this.chkFlipVideoHorizontal.Name = "chkFlipVideoHorizontal";
            this.chkFlipVideoHorizontal.Size = new System.Drawing.Size(0x9a, 0x11);
            this.chkFlipVideoHorizontal.TabIndex = 1;
            this.chkFlipVideoHorizontal.Text = "Flip Video Image Horizontal";
            this.chkFlipVideoHorizontal.UseVisualStyleBackColor = true;
            this.groupBox1.Controls.Add(this.label11);
            this.groupBox1.Controls.Add(this.chkAutoConnect);
            this.groupBox1.Controls.Add(this.txtSelfTestInterval);
            this.groupBox1.Controls.Add(this.chkDoSelfTestOnConnect);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.chkStartVideoOnConnect);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.chkShowIRPowerOnConnect);
            this.groupBox1.Controls.Add(this.btnDefaultCLRSystem);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.txtDefaultCLRSystem);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.txtAutoConnectTimeout);
            this.groupBox1.Location = new System.Drawing.Point(8, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(368, 0xad);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Connection";
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(0x72, 0x83);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(199, 13);
            this.label11.TabIndex = 13;
            this.label11.Text = "(Format: IP1.IP2.IP3.IP4:Port,HostName)";
            this.chkAutoConnect.AutoSize = true;
            this.chkAutoConnect.Location = new System.Drawing.Point(6, 0x13);
            this.chkAutoConnect.Name = "chkAutoConnect";
            this.chkAutoConnect.Size = new System.Drawing.Size(91, 0x11);
            this.chkAutoConnect.TabIndex = 0;
            this.chkAutoConnect.Text = "Auto-Connect";
            this.chkAutoConnect.UseVisualStyleBackColor = true;
            this.txtSelfTestInterval.Location = new System.Drawing.Point(0x11c, 0x27);
            this.txtSelfTestInterval.Name = "txtSelfTestInterval";
            this.txtSelfTestInterval.Size = new System.Drawing.Size(0x2f, 20);
            this.txtSelfTestInterval.TabIndex = 12;
            this.txtSelfTestInterval.Validating += this.txtSelfTestInterval_Validating;
            this.chkDoSelfTestOnConnect.AutoSize = true;
            this.chkDoSelfTestOnConnect.Location = new System.Drawing.Point(6, 0x2a);
            this.chkDoSelfTestOnConnect.Name = "chkDoSelfTestOnConnect";
            this.chkDoSelfTestOnConnect.Size = new System.Drawing.Size(0x8f, 0x11);
            this.chkDoSelfTestOnConnect.TabIndex = 1;
            this.chkDoSelfTestOnConnect.Text = "Do Self-Test on Connect";
            this.chkDoSelfTestOnConnect.UseVisualStyleBackColor = true;
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(0x14d, 0x2b);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(0x1a, 13);
            this.label4.TabIndex = 11;
            this.label4.Text = "min.";
            this.chkStartVideoOnConnect.AutoSize = true;
            this.chkStartVideoOnConnect.Location = new System.Drawing.Point(6, 0x41);
            this.chkStartVideoOnConnect.Name = "chkStartVideoOnConnect";
            this.chkStartVideoOnConnect.Size = new System.Drawing.Size(0x88, 0x11);
            this.chkStartVideoOnConnect.TabIndex = 2;
            this.chkStartVideoOnConnect.Text = "Start Video on Connect";
            this.chkStartVideoOnConnect.UseVisualStyleBackColor = true;
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(0xa2, 0x2b);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(90, 13);
            this.label5.TabIndex = 10;
            this.label5.Text = "Self-Test Interval:";
            this.chkShowIRPowerOnConnect.AutoSize = true;
            this.chkShowIRPowerOnConnect.Location = new System.Drawing.Point(6, 0x58);
            this.chkShowIRPowerOnConnect.Name = "chkShowIRPowerOnConnect";
            this.chkShowIRPowerOnConnect.Size = new System.Drawing.Size(0xd0, 0x11);
            this.chkShowIRPowerOnConnect.TabIndex = 3;
            this.chkShowIRPowerOnConnect.Text = "Show IR Power Spectrum On Connect";
            this.chkShowIRPowerOnConnect.UseVisualStyleBackColor = true;
            this.btnDefaultCLRSystem.Location = new System.Drawing.Point(0x12f, 0x6c);
            this.btnDefaultCLRSystem.Name = "btnDefaultCLRSystem";
            this.btnDefaultCLRSystem.Size = new System.Drawing.Size(0x1c, 20);
            this.btnDefaultCLRSystem.TabIndex = 9;
            this.btnDefaultCLRSystem.Text = "...";
            this.btnDefaultCLRSystem.UseVisualStyleBackColor = true;
            this.btnDefaultCLRSystem.Click += this.btnDefaultCLRSystem_Click;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(0xa2, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0x74, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Auto-Connect Timeout:";
            this.txtDefaultCLRSystem.Location = new System.Drawing.Point(0x75, 0x6d);
            this.txtDefaultCLRSystem.Name = "txtDefaultCLRSystem";
            this.txtDefaultCLRSystem.Size = new System.Drawing.Size(180, 20);
            this.txtDefaultCLRSystem.TabIndex = 8;
            this.txtDefaultCLRSystem.Validating += this.txtDefaultCLRSystem_Validating;
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(0x14d, 20);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0x1b, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "sec.";
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 0x70);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(0x69, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Default CLR System:";
            this.txtAutoConnectTimeout.Location = new System.Drawing.Point(0x11c, 0x10);
            this.txtAutoConnectTimeout.Name = "txtAutoConnectTimeout";
            this.txtAutoConnectTimeout.Size = new System.Drawing.Size(0x2f, 20);
            this.txtAutoConnectTimeout.TabIndex = 6;
            this.tabPage2.Controls.Add(this.discoverableTargetsCtrl1);
            this.tabPage2.Location = new System.Drawing.Point(4, 0x16);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(0x17f, 0x176);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Targets";
            this.tabPage2.UseVisualStyleBackColor = true;
            this.discoverableTargetsCtrl1.Dock = DockStyle.Fill;
            this.discoverableTargetsCtrl1.Location = new System.Drawing.Point(0, 0);
            this.discoverableTargetsCtrl1.Name = "discoverableTargetsCtrl1";
            this.discoverableTargetsCtrl1.Size = new System.Drawing.Size(0x17f, 0x176);
            this.discoverableTargetsCtrl1.TabIndex = 0;
            this.discoverableTargetsCtrl1.UI = null;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(0x187, 440);
            base.Controls.Add(this.tabControl1);
            base.Controls.Add(this.btnCancel);
            base.Controls.Add(this.btnOK);
            base.MinimumSize = new System.Drawing.Size(0x18f, 0x1d2);
            base.Name = "PreferencesForm";
            this.Text = "Preferences";
            base.Load += this.PreferencesForm_Load;
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            base.ResumeLayout(false);
        }
    }
}
