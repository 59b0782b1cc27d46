/*
 * Changes the session's user level from a dialog. The combo lists every UserLevel value and Load
 * selects the current one. OK asks the session to switch to the selected level with the typed
 * password. Acceptance closes with OK; refusal shows a message and selects the password for
 * retyping.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Ralronix.CLR.Core;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// Changes the session's user level. Basic needs no password; a higher level is granted only
    /// when Session.ChangeUserLevel accepts the password. A refused password keeps the dialog open
    /// and the level unchanged.
    /// </summary>
    public class UserLevelForm : CLRFormBase
    {
        public UserLevelForm()
        {
            InitializeComponent();
            // The items are the enum values themselves, so SelectedItem can be set from
            // CurrentUserLevel and cast back in btnOK_Click.
            foreach (UserLevel lvl in Enum.GetValues(typeof(UserLevel)))
                comboLevel.Items.Add(lvl);
        }

        private void UserLevelForm_Load(object sender, EventArgs e)
        {
            if (_controller == null)
            {
                EnableAllControls(false);
                return;
            }
            lblCurrent.Text = _controller.Session.CurrentUserLevel.ToString();
            comboLevel.SelectedItem = _controller.Session.CurrentUserLevel;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // With nothing selected OK does nothing and the dialog stays open.
            if (comboLevel.SelectedItem == null)
                return;
            UserLevel lvl = (UserLevel)comboLevel.SelectedItem;
            if (_controller.Session.ChangeUserLevel(lvl, txtPassword.Text))
            {
                // Setting DialogResult before Close makes ShowDialog return OK.
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                lblStatus.Text = "Incorrect password.";
                // Selecting the text and focusing the box lets the user type a new password over
                // the refused one.
                txtPassword.SelectAll();
                txtPassword.Focus();
            }
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private Label lblCurrent;
        private Label label2;
        private ComboBox comboLevel;
        private Label label3;
        private TextBox txtPassword;
        private Label lblStatus;
        private Button btnOK;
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
            this.label1 = new Label();
            this.lblCurrent = new Label();
            this.label2 = new Label();
            this.comboLevel = new ComboBox();
            this.label3 = new Label();
            this.txtPassword = new TextBox();
            this.lblStatus = new Label();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();

            this.label1.Location = new Point(12, 12);
            this.label1.Size = new Size(100, 16);
            this.label1.Text = "Current level:";
            this.lblCurrent.Location = new Point(118, 12);
            this.lblCurrent.Name = "lblCurrent";
            this.lblCurrent.Size = new Size(120, 16);
            this.label2.Location = new Point(12, 39);
            this.label2.Size = new Size(100, 16);
            this.label2.Text = "New level:";
            this.comboLevel.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboLevel.Location = new Point(118, 36);
            this.comboLevel.Name = "comboLevel";
            this.comboLevel.Size = new Size(140, 21);
            this.label3.Location = new Point(12, 66);
            this.label3.Size = new Size(100, 16);
            this.label3.Text = "Password:";
            this.txtPassword.Location = new Point(118, 63);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new Size(140, 20);
            this.txtPassword.UseSystemPasswordChar = true;
            this.lblStatus.ForeColor = Color.Red;
            this.lblStatus.Location = new Point(12, 90);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(246, 16);
            this.btnOK.Location = new Point(102, 112);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(183, 112);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "Cancel";

            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(270, 146);
            this.Controls.AddRange(new Control[] { label1, lblCurrent, label2, comboLevel, label3, txtPassword, lblStatus, btnOK, btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserLevelForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "User Level";
            this.Load += new EventHandler(this.UserLevelForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
