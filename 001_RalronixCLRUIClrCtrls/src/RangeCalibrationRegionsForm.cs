/*
 * A dialog that lists the autofocus regions worked out for a scanner. On Load it picks the
 * scanner's length from the LO count and puts that length into a measure transaction with the
 * reference-arm frequency. It then passes the transaction, the reference arm length and the LO
 * lengths to RangeCalHelpers.RangeToLO, which fills an AutoFocusInfo table. Each table entry
 * becomes one row. The constructor with parameters supplies these values; the parameterless one
 * leaves them at zero and null. Controller must be set before Load, because Load reads the display
 * format through it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Ralronix.CLR.Comm;
using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.UI.ClrCtrls
{
    public class RangeCalibrationRegionsForm : CLRFormBase
    {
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
            this.listViewRegions = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listViewRegions
            // 
            this.listViewRegions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewRegions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.listViewRegions.Location = new System.Drawing.Point(12, 12);
            this.listViewRegions.Name = "listViewRegions";
            this.listViewRegions.Size = new System.Drawing.Size(339, 432);
            this.listViewRegions.TabIndex = 0;
            this.listViewRegions.UseCompatibleStateImageBehavior = false;
            this.listViewRegions.View = System.Windows.Forms.View.Details;
            this.listViewRegions.Resize += new System.EventHandler(this.listViewRegions_Resize);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Region";
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Main LO";
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Secondary LO";
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Max. Range";
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(144, 451);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // RangeCalibrationRegionsForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(363, 485);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.listViewRegions);
            this.Name = "RangeCalibrationRegionsForm";
            this.Text = "Range Calibration Regions";
            this.Load += new System.EventHandler(this.RangeCalibrationRegionsForm_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView listViewRegions;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.Button btnOK;

        #region Construction
        public RangeCalibrationRegionsForm(
            double rRefArmLength,
            double[] arrLOLengths,
            double rRefArmFreq,
            int nNumLOs)
        {
            InitializeComponent();
            // Called directly so the columns get equal widths before any Resize event.
            listViewRegions_Resize(this, EventArgs.Empty);

            _rRefArmLength = rRefArmLength;
            _arrLOLengths = arrLOLengths;
            _rRefArmFreq = rRefArmFreq;
            // The LO count both selects the scanner type on Load and is passed on to RangeToLO.
            _nNumLOs = nNumLOs;
        }

        public RangeCalibrationRegionsForm()
        {
            InitializeComponent();
            listViewRegions_Resize(this, EventArgs.Empty);
        }
        #endregion

        #region Members
        double _rRefArmLength;
        double[] _arrLOLengths;
        double _rRefArmFreq;
        int _nNumLOs;
        #endregion

        #region Event Handlers
        /// <summary>
        /// Each column gets an equal share of the width less 4 pixels, using integer division; the
        /// designer width of 339 with 4 columns gives 335 / 4 = 83 each.
        /// </summary>
        private void listViewRegions_Resize(object sender, EventArgs e)
        {
            // Adjust the column widths to match window width.
            // There's some problem with overlapping of controls in
            // the items collection that i can't figure out.  This is not
            // a recommended solution unless no other choices are found.
            foreach (ColumnHeader ch in listViewRegions.Columns)
                ch.Width = (listViewRegions.Width - 4) / listViewRegions.Columns.Count;
        }

        private void RangeCalibrationRegionsForm_Load(object sender, EventArgs e)
        {
            float nScannerLength;

            TxnClrMeasure txn = new TxnClrMeasure();
            int nLo1 = 0;
            int nLo2 = 0;
            AutoFocusInfo afInfo = new AutoFocusInfo();
            ScannerType st;

            // 2 LOs select the mini scanner and 6 select the large one; any other count falls back
            // to the mini scanner.
            if (_nNumLOs == 2) st = ScannerType.Ralronix_3d11_Mini_Scanner;
            else if (_nNumLOs == 6) st = ScannerType.Ralronix_3d11_Large_Scanner;
            else st = ScannerType.Ralronix_3d11_Mini_Scanner;

            // Mini uses 24 and large uses 60; this value becomes Range1, the range handed to
            // RangeToLO.
            if (st == ScannerType.Ralronix_3d11_Mini_Scanner)
                nScannerLength = 24;
            else if (st == ScannerType.Ralronix_3d11_Large_Scanner)
                nScannerLength = 60;
            else
                nScannerLength = 24;

            txn.Range1 = nScannerLength;
            txn.RefArmMixFreq = _rRefArmFreq;

            RangeCalHelpers.RangeToLO(txn, ref nLo1, ref nLo2, _rRefArmLength, 
                _arrLOLengths, afInfo, _nNumLOs);

            DisplayFormat fmt = this.Controller.Session.Prefs.DisplayFormat;
            // One row per filled table entry; a count of zero leaves the list empty.
            for (int i = 0; i < afInfo.nNumAFEntry; i++)
            {
                ListViewItem item = new ListViewItem((i + 1).ToString());
                // LO indices in the table start at 0, so 1 is added for display, as for the region
                // number.
                item.SubItems.Add((afInfo.AFTable[i].nLOPri + 1).ToString());
                item.SubItems.Add((afInfo.AFTable[i].nLOSec + 1).ToString());
                // The maximum range is converted to the user's linear units, formatted, and
                // followed by the unit suffix.
                item.SubItems.Add(
                    String.Format("{0} {1}",
                    fmt.FormatLinearToString(fmt.LinearUnitsToUserUnits(afInfo.AFTable[i].fMaxRange)),
                    fmt.LinearUnitsSuffix));

                listViewRegions.Items.Add(item);
            }
        }
        #endregion
    }
}
