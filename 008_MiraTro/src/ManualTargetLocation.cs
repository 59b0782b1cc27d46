/*
 * Lets the user locate one laser's targets by hand and then fit its model. Each table row maps to
 * laser.Targets through the index in its Tag, and the table is refilled after every Locate and
 * every failed calibration, so positions and states stay current. Selecting a row copies its galvo
 * position into the text boxes, Locate writes the typed position back and searches there, and
 * Calibrate runs the laser's fit. The outcome reaches the parent guide through its errStatus and
 * saveiLScalPts fields.
 */
namespace MiraTro
{
	using System;
	using System.Globalization;
	using System.Windows.Forms;
	using Obratec.CoreLaser.Targets;

	// Description:
	// -----------------------------------------------
	// The "Advanced" page of the guided calibration:
	// every target of the laser (or of its projector
	// frame) in a table. The user types a galvo
	// position for a target, locates it there, and
	// calibrates once enough targets are found.
	// -----------------------------------------------
	public class ManualTargetLocation : System.Windows.Forms.Form
	{
		#region Private Data Members
		private System.ComponentModel.IContainer components;
		public System.Windows.Forms.Label laserName;
		private System.Windows.Forms.ListView targetListView;
		private System.Windows.Forms.ColumnHeader targetColumn;
		private System.Windows.Forms.ColumnHeader galvoXColumn;
		private System.Windows.Forms.ColumnHeader galvoYColumn;
		private System.Windows.Forms.ColumnHeader stateColumn;
		private System.Windows.Forms.Label labelGalvoX;
		private System.Windows.Forms.Label labelGalvoY;
		private System.Windows.Forms.TextBox galvoXText;
		private System.Windows.Forms.TextBox galvoYText;
		private System.Windows.Forms.Button locateButton;
		private System.Windows.Forms.Button calibrateButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.CheckBox saveCalPtsCheck;
		private System.Windows.Forms.PictureBox targetImage;
		private System.Windows.Forms.Label statusLabel;

		private ITargetsBasedSystem laser;
		private ProjectorSet pSet;
		private string laserSerial;
		/// <summary>
		/// Receives the outcome through errStatus and saveiLScalPts.
		/// </summary>
		private GuideUserManualCal parent;
		#endregion Private Data Members

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// KeyPreview set here lets ManualTargetLocation_KeyDown see Escape while a text box or the
		/// list has focus.
		/// </summary>
		private void InitializeComponent()
		{
			this.laserName = new System.Windows.Forms.Label();
			this.targetListView = new System.Windows.Forms.ListView();
			this.targetColumn = new System.Windows.Forms.ColumnHeader();
			this.galvoXColumn = new System.Windows.Forms.ColumnHeader();
			this.galvoYColumn = new System.Windows.Forms.ColumnHeader();
			this.stateColumn = new System.Windows.Forms.ColumnHeader();
			this.labelGalvoX = new System.Windows.Forms.Label();
			this.labelGalvoY = new System.Windows.Forms.Label();
			this.galvoXText = new System.Windows.Forms.TextBox();
			this.galvoYText = new System.Windows.Forms.TextBox();
			this.locateButton = new System.Windows.Forms.Button();
			this.calibrateButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.saveCalPtsCheck = new System.Windows.Forms.CheckBox();
			this.targetImage = new System.Windows.Forms.PictureBox();
			this.statusLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.targetImage)).BeginInit();
			this.SuspendLayout();
			// 
			// laserName
			// 
			this.laserName.AutoSize = true;
			this.laserName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.laserName.Location = new System.Drawing.Point(12, 9);
			this.laserName.Name = "laserName";
			this.laserName.Size = new System.Drawing.Size(102, 16);
			this.laserName.TabIndex = 0;
			this.laserName.Text = "serial number";
			// 
			// targetListView
			// 
			this.targetListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
									this.targetColumn,
									this.galvoXColumn,
									this.galvoYColumn,
									this.stateColumn});
			this.targetListView.FullRowSelect = true;
			this.targetListView.HideSelection = false;
			this.targetListView.Location = new System.Drawing.Point(12, 33);
			this.targetListView.MultiSelect = false;
			this.targetListView.Name = "targetListView";
			this.targetListView.Size = new System.Drawing.Size(330, 180);
			this.targetListView.TabIndex = 1;
			this.targetListView.UseCompatibleStateImageBehavior = false;
			this.targetListView.View = System.Windows.Forms.View.Details;
			this.targetListView.SelectedIndexChanged += new System.EventHandler(this.targetListView_SelectedIndexChanged);
			// 
			// targetColumn
			// 
			this.targetColumn.Text = "Target";
			this.targetColumn.Width = 100;
			// 
			// galvoXColumn
			// 
			this.galvoXColumn.Text = "Galvo X";
			this.galvoXColumn.Width = 70;
			// 
			// galvoYColumn
			// 
			this.galvoYColumn.Text = "Galvo Y";
			this.galvoYColumn.Width = 70;
			// 
			// stateColumn
			// 
			this.stateColumn.Text = "State";
			this.stateColumn.Width = 80;
			// 
			// labelGalvoX
			// 
			this.labelGalvoX.AutoSize = true;
			this.labelGalvoX.Location = new System.Drawing.Point(12, 224);
			this.labelGalvoX.Name = "labelGalvoX";
			this.labelGalvoX.Size = new System.Drawing.Size(46, 13);
			this.labelGalvoX.TabIndex = 2;
			this.labelGalvoX.Text = "Galvo X";
			// 
			// galvoXText
			// 
			this.galvoXText.Location = new System.Drawing.Point(64, 221);
			this.galvoXText.Name = "galvoXText";
			this.galvoXText.Size = new System.Drawing.Size(70, 20);
			this.galvoXText.TabIndex = 3;
			// 
			// labelGalvoY
			// 
			this.labelGalvoY.AutoSize = true;
			this.labelGalvoY.Location = new System.Drawing.Point(146, 224);
			this.labelGalvoY.Name = "labelGalvoY";
			this.labelGalvoY.Size = new System.Drawing.Size(46, 13);
			this.labelGalvoY.TabIndex = 4;
			this.labelGalvoY.Text = "Galvo Y";
			// 
			// galvoYText
			// 
			this.galvoYText.Location = new System.Drawing.Point(198, 221);
			this.galvoYText.Name = "galvoYText";
			this.galvoYText.Size = new System.Drawing.Size(70, 20);
			this.galvoYText.TabIndex = 5;
			// 
			// locateButton
			// 
			this.locateButton.Location = new System.Drawing.Point(274, 218);
			this.locateButton.Name = "locateButton";
			this.locateButton.Size = new System.Drawing.Size(68, 25);
			this.locateButton.TabIndex = 6;
			this.locateButton.Text = "Locate";
			this.locateButton.UseVisualStyleBackColor = true;
			this.locateButton.Click += new System.EventHandler(this.locateButton_Click);
			// 
			// targetImage
			// 
			this.targetImage.Location = new System.Drawing.Point(12, 252);
			this.targetImage.Name = "targetImage";
			this.targetImage.Size = new System.Drawing.Size(120, 120);
			this.targetImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.targetImage.TabIndex = 7;
			this.targetImage.TabStop = false;
			// 
			// saveCalPtsCheck
			// 
			this.saveCalPtsCheck.AutoSize = true;
			this.saveCalPtsCheck.Location = new System.Drawing.Point(146, 252);
			this.saveCalPtsCheck.Name = "saveCalPtsCheck";
			this.saveCalPtsCheck.Size = new System.Drawing.Size(150, 17);
			this.saveCalPtsCheck.TabIndex = 8;
			this.saveCalPtsCheck.Text = "Save calibration points";
			this.saveCalPtsCheck.UseVisualStyleBackColor = true;
			// 
			// statusLabel
			// 
			this.statusLabel.Location = new System.Drawing.Point(146, 276);
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(196, 60);
			this.statusLabel.TabIndex = 9;
			this.statusLabel.Text = "Select a target, enter its galvo position and hit Locate.";
			// 
			// calibrateButton
			// 
			this.calibrateButton.Location = new System.Drawing.Point(146, 344);
			this.calibrateButton.Name = "calibrateButton";
			this.calibrateButton.Size = new System.Drawing.Size(110, 28);
			this.calibrateButton.TabIndex = 10;
			this.calibrateButton.Text = "Calibrate";
			this.calibrateButton.UseVisualStyleBackColor = true;
			this.calibrateButton.Click += new System.EventHandler(this.calibrateButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(267, 344);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 28);
			this.cancelButton.TabIndex = 11;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// ManualTargetLocation
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(354, 384);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.calibrateButton);
			this.Controls.Add(this.statusLabel);
			this.Controls.Add(this.saveCalPtsCheck);
			this.Controls.Add(this.targetImage);
			this.Controls.Add(this.locateButton);
			this.Controls.Add(this.galvoYText);
			this.Controls.Add(this.labelGalvoY);
			this.Controls.Add(this.galvoXText);
			this.Controls.Add(this.labelGalvoX);
			this.Controls.Add(this.targetListView);
			this.Controls.Add(this.laserName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ManualTargetLocation";
			this.Text = "Manual Target Location";
			this.TopMost = true;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ManualTargetLocation_KeyDown);
			((System.ComponentModel.ISupportInitialize)(this.targetImage)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#region Constructors
		/// <summary>
		/// laserOrFrame is the laser itself, or the projector frame of a framed projector; both
		/// carry the targets and the model that the calibration fits.
		/// </summary>
		public ManualTargetLocation(ITargetsBasedSystem laserOrFrame, ProjectorSet _pSet,
			string _laserSerial, GuideUserManualCal _parent)
		{
			laser = laserOrFrame;
			pSet = _pSet;
			laserSerial = _laserSerial;
			parent = _parent;
			// Must run before FillTargetList, which fills targetListView.
			InitializeComponent();
			FillTargetList();
		}
		#endregion Constructors

		/// <summary>
		/// One row per target; each row's Tag is the target's index in the laser's list.
		/// </summary>
		private void FillTargetList()
		{
			// Keeps the selected row across refills: if row 2 was selected and three targets
			// remain, row 2 is selected again; with no targets, nothing is.
			int selected = (targetListView.SelectedIndices.Count > 0) ? targetListView.SelectedIndices[0] : 0;
			// EndUpdate sits in finally so a target that throws while being read does not leave
			// the list frozen.
			targetListView.BeginUpdate();
			targetListView.Items.Clear();
			try
			{
				for (int i = 0; i < laser.Targets.Count; i++)
				{
					ILaserTarget target = laser.Targets[i];
					ListViewItem item = targetListView.Items.Add(target.Name);
					// Rounded to whole units in invariant culture, so 1234.6 shows as 1235.
					item.SubItems.Add(target.GalvoLocation.X.ToString("0", CultureInfo.InvariantCulture));
					item.SubItems.Add(target.GalvoLocation.Y.ToString("0", CultureInfo.InvariantCulture));
					item.SubItems.Add(target.State.ToString());
					item.Tag = i;
				}
			}
			finally
			{
				targetListView.EndUpdate();
			}
			if (selected < targetListView.Items.Count)
			{
				// This raises SelectedIndexChanged, so the text boxes are overwritten with the
				// target's current position.
				targetListView.Items[selected].Selected = true;
			}
		}

		private ILaserTarget SelectedTarget()
		{
			if (targetListView.SelectedItems.Count <= 0)
			{
				return null;
			}
			// Relies on the rows having been filled from the current target list, since the Tag
			// index goes straight into laser.Targets.
			return laser.Targets[(int)targetListView.SelectedItems[0].Tag];
		}

		private void targetListView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ILaserTarget target = SelectedTarget();
			if (target != null)
			{
				galvoXText.Text = target.GalvoLocation.X.ToString("0", CultureInfo.InvariantCulture);
				galvoYText.Text = target.GalvoLocation.Y.ToString("0", CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Moves the selected target to the typed galvo position and locates it there. A target
		/// not found is marked Invalid, so the calibration leaves it out.
		/// </summary>
		private void locateButton_Click(object sender, System.EventArgs e)
		{
			ILaserTarget target = SelectedTarget();
			if (target == null)
			{
				MessageBox.Show(this, "Please select a target to locate.");
				return;
			}
			double x, y;
			// Parsed in invariant culture, so the decimal mark is '.'; if either box fails, the
			// target is left unchanged.
			if (!double.TryParse(galvoXText.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out x) ||
				!double.TryParse(galvoYText.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			{
				MessageBox.Show(this, "Galvo positions must be numbers.");
				return;
			}
			// Written before Locate so the search works at the typed place; it stays even when the
			// search fails.
			target.GalvoLocation = new Obratec.Coordinates.Coord2D(x, y);
			try
			{
				target.Locate();
				targetImage.Image = target.Image.GetImage();
				statusLabel.Text = target.Name + " found.";
			}
			catch (Exception ex)
			{
				target.State = TargetState.Invalid;
				statusLabel.Text = target.Name + " not found: " + ex.Message;
			}
			// Shows the new position and state in the row.
			FillTargetList();
		}

		/// <summary>
		/// Calibrates from the targets as they stand. Success closes the dialog with OK and tells
		/// the guide; a failure stays here with the message shown and given to the guide.
		/// </summary>
		private void calibrateButton_Click(object sender, System.EventArgs e)
		{
			statusLabel.Text = "Calibrating...";
			// Repaints the label at once, because AutoCalibrate runs on the UI thread and blocks
			// painting until it returns.
			statusLabel.Update();
			try
			{
				laser.Calibrator.MinimumTargetCount = 4;
				laser.Model.PositionParametersLocked = false;
				// Unlike ProjectorSet's automatic calibration, prediction is off here.
				laser.EnablePrediction = false;
				laser.ResetParameters = !laser.Model.Valid;
				laser.AutoCalibrate();
			}
			catch (Exception ex)
			{
				// The dialog stays open and its result is left unset; the refill shows the target
				// states the attempt left behind.
				parent.errStatus = ex.Message;
				statusLabel.Text = ex.Message;
				FillTargetList();
				return;
			}
			parent.errStatus = "Calibration Succeeded";
			// Copied only on success.
			parent.saveiLScalPts = saveCalPtsCheck.Checked;
			this.DialogResult = DialogResult.OK;
			Close();
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			// Escape reaches here too, through ManualTargetLocation_KeyDown.
			parent.errStatus = "Manual target location cancelled";
			this.DialogResult = DialogResult.Cancel;
			Close();
		}

		private void ManualTargetLocation_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				cancelButton_Click(sender, e);
			}
		}
	}
}
