using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Ralronix.CLR.UI.ClrCtrls
{
    public class AboutForm : CLRFormBase
	{

		private void AboutForm_Load(object sender, System.EventArgs e)
		{
            // The label text holds the literal 9999 as a placeholder, and each occurrence becomes
            // the current year as a four-digit string.
            lblCopyright.Text = lblCopyright.Text.Replace("9999",DateTime.Now.Year.ToString());
            // Every assembly in the current application domain is checked, and those loaded from
            // the global assembly cache are left out of the list.
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!asm.GlobalAssemblyCache)
                {
                    string loc = asm.Location;
                    AssemblyName asmName = new AssemblyName(asm.FullName);
                    // Assemblies whose upper-cased name contains this text are skipped.
                    if (!asmName.Name.ToUpper().Contains("MSVCM80"))
                    {
                        string name = asmName.Name;
                        string version = asmName.Version.ToString();
                        string module = asm.GetModules()[0].Name;
                        string runtime = asm.ImageRuntimeVersion;
                        ListViewItem li = listViewAsms.Items.Add(name);
                        li.SubItems.Add(version);
                        li.SubItems.Add(module);
                        li.SubItems.Add(runtime);
                    }
                }
            }

            // Without a controller or a live connection, the label keeps its designer text. The
            // short-circuit also keeps Session from being read when _controller is null.
            if (_controller != null && _controller.Session.Connection.Connected)
            {
                lblEmbeddedSoftwareVersion.Text = "";
                Comm.TxnVersion txn = _controller.Session.Version;
                // A null Version gets a localized placeholder. Otherwise MajorVersion 1,
                // MinorVersion 2 and Revision 3 give "1.2.3 " followed by the localized text for
                // VerType.
                if (txn == null)
                {
                    lblEmbeddedSoftwareVersion.Text = ClrUI.GetLocalStr("UnknownVersion");
                }
                else
                {
                    lblEmbeddedSoftwareVersion.Text = string.Format("{0}.{1}.{2} {3}", txn.MajorVersion, txn.MinorVersion, txn.Revision, ClrUI.GetLocalStr(txn.VerType.ToString()));
                }
            }
            listViewAsms_Resize(null, EventArgs.Empty);
		}

        private void listViewAsms_Resize(object sender, EventArgs e)
        {
            foreach (ColumnHeader ch in listViewAsms.Columns)
            {
                // Integer division splits the width over four columns with 2 pixels off each: a
                // 443-pixel list gives 443 / 4 - 2 = 108 per column.
                ch.Width = listViewAsms.Width / 4 - 2;
            }
        }

		#region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ListView listViewAsms;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.ColumnHeader columnHeader6;
        private System.Windows.Forms.ColumnHeader columnHeader7;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lblCopyright;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label lblEmbeddedSoftwareVersion;
        private System.Windows.Forms.Button btnClose;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.listViewAsms = new System.Windows.Forms.ListView();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.label3 = new System.Windows.Forms.Label();
            this.lblCopyright = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.lblEmbeddedSoftwareVersion = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(35, 23);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.TabIndex = 15;
            this.pictureBox1.TabStop = false;
            // 
            // listViewAsms
            // 
            this.listViewAsms.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewAsms.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader4,
            this.columnHeader5,
            this.columnHeader6,
            this.columnHeader7});
            this.listViewAsms.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewAsms.Location = new System.Drawing.Point(18, 115);
            this.listViewAsms.Name = "listViewAsms";
            this.listViewAsms.Size = new System.Drawing.Size(443, 108);
            this.listViewAsms.TabIndex = 11;
            this.listViewAsms.UseCompatibleStateImageBehavior = false;
            this.listViewAsms.View = System.Windows.Forms.View.Details;
            this.listViewAsms.Resize += new System.EventHandler(this.listViewAsms_Resize);
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Name";
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Version";
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "Module";
            // 
            // columnHeader7
            // 
            this.columnHeader7.Text = "Runtime Ver";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(98, 9);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(100, 16);
            this.label3.TabIndex = 12;
            this.label3.Text = "Laser Radar Driver";
            // 
            // lblCopyright
            // 
            this.lblCopyright.Location = new System.Drawing.Point(98, 29);
            this.lblCopyright.Name = "lblCopyright";
            this.lblCopyright.Size = new System.Drawing.Size(252, 16);
            this.lblCopyright.TabIndex = 13;
            this.lblCopyright.Text = "Copyright © Ralronix, Inc. 2003-9999";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(10, 99);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(112, 16);
            this.label1.TabIndex = 14;
            this.label1.Text = "Loaded Assemblies:";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(98, 51);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(151, 15);
            this.label4.TabIndex = 16;
            this.label4.Text = "Embedded Software Version:";
            // 
            // lblEmbeddedSoftwareVersion
            // 
            this.lblEmbeddedSoftwareVersion.Location = new System.Drawing.Point(243, 51);
            this.lblEmbeddedSoftwareVersion.Name = "lblEmbeddedSoftwareVersion";
            this.lblEmbeddedSoftwareVersion.Size = new System.Drawing.Size(151, 15);
            this.lblEmbeddedSoftwareVersion.TabIndex = 17;
            this.lblEmbeddedSoftwareVersion.Text = "Not Connected";
            // 
            // btnClose
            // 
            this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnClose.Location = new System.Drawing.Point(201, 232);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 18;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // AboutForm
            // 
            this.AcceptButton = this.btnClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(476, 267);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.lblEmbeddedSoftwareVersion);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.listViewAsms);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lblCopyright);
            this.Controls.Add(this.label1);
            this.MinimumSize = new System.Drawing.Size(484, 293);
            this.Name = "AboutForm";
            this.Text = "About";
            this.Load += new System.EventHandler(this.AboutForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

        public AboutForm()
		{
			InitializeComponent();
		}
	}
}
