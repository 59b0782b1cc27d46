namespace Ralronix.CLR.UI.ClrCtrls
{
    partial class CalMeasurementCtrl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.groupBoxCurView = new System.Windows.Forms.GroupBox();
            this.listViewTargets = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.lblViewInstructions = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnRestartView = new System.Windows.Forms.Button();
            this.btnSkipTarget = new System.Windows.Forms.Button();
            this.btnRetryTarget = new System.Windows.Forms.Button();
            this.listViewLog = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.groupBoxCurView.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.groupBoxCurView);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.groupBox2);
            this.splitContainer1.Size = new System.Drawing.Size(648, 416);
            this.splitContainer1.SplitterDistance = 195;
            this.splitContainer1.TabIndex = 0;
            // 
            // groupBoxCurView
            // 
            this.groupBoxCurView.Controls.Add(this.listViewTargets);
            this.groupBoxCurView.Controls.Add(this.lblViewInstructions);
            this.groupBoxCurView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxCurView.Location = new System.Drawing.Point(0, 0);
            this.groupBoxCurView.Name = "groupBoxCurView";
            this.groupBoxCurView.Size = new System.Drawing.Size(644, 191);
            this.groupBoxCurView.TabIndex = 0;
            this.groupBoxCurView.TabStop = false;
            this.groupBoxCurView.Text = "Current View";
            // 
            // listViewTargets
            // 
            this.listViewTargets.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewTargets.CheckBoxes = true;
            this.listViewTargets.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5});
            this.listViewTargets.Location = new System.Drawing.Point(12, 51);
            this.listViewTargets.Name = "listViewTargets";
            this.listViewTargets.Size = new System.Drawing.Size(626, 134);
            this.listViewTargets.TabIndex = 1;
            this.listViewTargets.UseCompatibleStateImageBehavior = false;
            this.listViewTargets.View = System.Windows.Forms.View.Details;
            this.listViewTargets.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listViewTargets_ItemChecked);
            this.listViewTargets.SizeChanged += new System.EventHandler(this.listViewTargets_SizeChanged);
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Name";
            this.columnHeader3.Width = 136;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Description";
            this.columnHeader4.Width = 374;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Quality";
            this.columnHeader5.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader5.Width = 107;
            // 
            // lblViewInstructions
            // 
            this.lblViewInstructions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblViewInstructions.Location = new System.Drawing.Point(9, 20);
            this.lblViewInstructions.Name = "lblViewInstructions";
            this.lblViewInstructions.Size = new System.Drawing.Size(629, 28);
            this.lblViewInstructions.TabIndex = 0;
            this.lblViewInstructions.Text = "View Instructions\r\n(View Instructions Line2)";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnRestartView);
            this.groupBox2.Controls.Add(this.btnSkipTarget);
            this.groupBox2.Controls.Add(this.btnRetryTarget);
            this.groupBox2.Controls.Add(this.listViewLog);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox2.Location = new System.Drawing.Point(0, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(644, 213);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Measurement Log";
            // 
            // btnRestartView
            // 
            this.btnRestartView.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom));
            this.btnRestartView.Location = new System.Drawing.Point(377, 184);
            this.btnRestartView.Name = "btnRestartView";
            this.btnRestartView.Size = new System.Drawing.Size(86, 23);
            this.btnRestartView.TabIndex = 6;
            this.btnRestartView.Text = "Restart View";
            this.btnRestartView.UseVisualStyleBackColor = true;
            this.btnRestartView.Visible = false;
            this.btnRestartView.Click += new System.EventHandler(this.btnRestartView_Click);
            // 
            // btnSkipTarget
            // 
            this.btnSkipTarget.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom));
            this.btnSkipTarget.Location = new System.Drawing.Point(279, 184);
            this.btnSkipTarget.Name = "btnSkipTarget";
            this.btnSkipTarget.Size = new System.Drawing.Size(86, 23);
            this.btnSkipTarget.TabIndex = 5;
            this.btnSkipTarget.Text = "Skip Target";
            this.btnSkipTarget.UseVisualStyleBackColor = true;
            this.btnSkipTarget.Visible = false;
            this.btnSkipTarget.Click += new System.EventHandler(this.btnSkipTarget_Click);
            // 
            // btnRetryTarget
            // 
            this.btnRetryTarget.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom));
            this.btnRetryTarget.Location = new System.Drawing.Point(181, 184);
            this.btnRetryTarget.Name = "btnRetryTarget";
            this.btnRetryTarget.Size = new System.Drawing.Size(86, 23);
            this.btnRetryTarget.TabIndex = 4;
            this.btnRetryTarget.Text = "Retry Target";
            this.btnRetryTarget.UseVisualStyleBackColor = true;
            this.btnRetryTarget.Visible = false;
            this.btnRetryTarget.Click += new System.EventHandler(this.btnRetryTarget_Click);
            // 
            // listViewLog
            // 
            this.listViewLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewLog.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listViewLog.Location = new System.Drawing.Point(9, 19);
            this.listViewLog.Name = "listViewLog";
            this.listViewLog.Size = new System.Drawing.Size(629, 159);
            this.listViewLog.TabIndex = 3;
            this.listViewLog.UseCompatibleStateImageBehavior = false;
            this.listViewLog.View = System.Windows.Forms.View.Details;
            this.listViewLog.SizeChanged += new System.EventHandler(this.listViewLog_SizeChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Time";
            this.columnHeader1.Width = 74;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Activity";
            this.columnHeader2.Width = 543;
            // 
            // CalMeasurementCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "CalMeasurementCtrl";
            this.Size = new System.Drawing.Size(648, 416);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.groupBoxCurView.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.GroupBox groupBoxCurView;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ListView listViewLog;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.Label lblViewInstructions;
        private System.Windows.Forms.ListView listViewTargets;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.Button btnRestartView;
        private System.Windows.Forms.Button btnSkipTarget;
        private System.Windows.Forms.Button btnRetryTarget;
    }
}
