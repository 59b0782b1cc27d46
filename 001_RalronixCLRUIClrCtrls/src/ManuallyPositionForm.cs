/*
 * Shows a modal prompt with a message and, while open, the tracker's current position in the
 * status bar. Load subscribes to the controller's position event and requests one reading,
 * FormClosing unsubscribes, and the Scanner menu opens the beam position dialog.
 */
using System;
using System.Windows.Forms;
using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;
using Ralronix.CLR.Comm;

namespace Ralronix.CLR.UI.ClrCtrls
{
    public partial class ManuallyPositionForm : Form
    {
        public ClrUI UI;

        /// <summary>
        /// Builds the dialog, fills message, title and UI, and blocks in ShowDialog; the result
        /// comes from the OK or Cancel button. With a null ui the form still shows, but without
        /// position updates or the menu action.
        /// </summary>
        public static DialogResult Show(string strMessage, string strTitle, ClrUI ui)
        {
            ManuallyPositionForm form = new ManuallyPositionForm();
            form.lblMessage.Text = strMessage;
            form.Text = strTitle;
            form.UI = ui;
            return form.ShowDialog();
        }

        public ManuallyPositionForm()
        {
            InitializeComponent();
            btnOK.GotFocus += new EventHandler(btn_GotFocus);
            btnCancel.GotFocus += new EventHandler(btn_GotFocus);
        }

        /// <summary>
        /// Whichever button gains focus, focus is moved to OK, so focus rests on OK.
        /// </summary>
        void btn_GotFocus(object sender, EventArgs e)
        {
            btnOK.Focus();
        }

        private void menuScannerBeamPosition_Click(object sender, EventArgs e)
        {
            if (UI != null)
            {
                UI.ShowBeamPositionFormModal();
            }
        }

        private void ManuallyPositionForm_Load(object sender, EventArgs e)
        {
            if (UI != null)
            {
                UI.Controller.OnPosition += OnPosition;
                UI.Controller.GetPosition();
            }
        }

        private void ManuallyPositionForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (UI != null)
            {
                UI.Controller.OnPosition -= OnPosition;
            }
        }

        /// <summary>
        /// The controller event may arrive off the UI thread, so the handler re-posts itself with
        /// BeginInvoke before touching the label. A failed reading leaves the label as it was; a
        /// good one shows azimuth, elevation and range converted to the user's units with their
        /// suffixes.
        /// </summary>
        void OnPosition(object sender, ClrEventArgsTxn<TxnClrPosition> e)
        {

            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<ClrEventArgsTxn<TxnClrPosition>>(OnPosition), sender, e);
                return;
            }
            if (e.Success)
            {
                DisplayFormat format = UI.Controller.Session.Prefs.DisplayFormat;
                tsLblPos.Text = String.Format(ClrUI.GetLocalStr("CurrentPositionTemplate"),
                    format.FormatAngleToString(format.AngularUnitsToUserUnits(e.Txn.Az)),
                    format.AngularUnitsSuffix,
                    format.FormatAngleToString(format.AngularUnitsToUserUnits(e.Txn.El)),
                    format.AngularUnitsSuffix,
                    format.FormatLinearToString(format.LinearUnitsToUserUnits(e.Txn.Range)),
                    format.LinearUnitsSuffix);
            }
        }
    }
}
