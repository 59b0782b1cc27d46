/*
 * Walks a user through a four-point calibration of a laser projector. For each of the first four
 * targets the user either steers a projected cursor with the mouse and clicks, or drops a tracking
 * cursor and confirms the locate result through a projected Yes/No/Retry menu. currentTargetIndex
 * counts confirmed targets and is shared by both paths; reaching 4 resets it and runs
 * UpdateModelAndRunFullCal, which calibrates on those four targets alone, then predicts the rest
 * from the model and calibrates again on the full set. Mouse placement is gated by mouseCaptured,
 * and tracking re-enters TrackingToLocate from the cursor's Dropped event. Success sets
 * DialogResult to OK and closes the form.
 */
namespace MiraTro
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using System.ComponentModel;
	using Obratec.CoreLaser.Projection.Projection3D;
	using Obratec.CoreLaser.Projection.Projection2D.Controls;
	using Obratec.CoreLaser.Targets;
	using Obratec.CoreLaser.Lasers;
	using Obratec.CoreLaser.Lasers.ParallelProjectors;
	using Obratec.CoreLaser.Projection.Projection2D;

	public class GuideUserManualCal : System.Windows.Forms.Form
	{
		#region Private Data Members
		private System.ComponentModel.IContainer components;
		public System.Windows.Forms.Label laserName;
		private System.Windows.Forms.Button buttonNext;
		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.Label currentPtID;
		private System.Windows.Forms.Button buttonAdvanced;
		private System.Windows.Forms.RadioButton trackingRadio;
		private System.Windows.Forms.RadioButton cursorRadio;
		private System.Windows.Forms.Label labelCursorSpeed;
		private System.Windows.Forms.TrackBar trackBarCursorSpeed;
		private System.Windows.Forms.PictureBox targetImage;
		private System.Windows.Forms.Label targetImageLabel;

		/// <summary>
		/// Projects the Yes/No/Retry menus and returns the user's choice.
		/// </summary>
		private ProjectorSet pSet;

		private ITargetsBasedSystem laser;
		private string laserSerial;
		
		/// <summary>
		/// State for mouse placement: a copy of the current target and the cursor the mouse steers.
		/// Both are cleared when the placement ends by click, Escape or deactivation.
		/// </summary>
		protected ICursor2D testCursor;
		protected ILaserTarget testTarget;
		/// <summary>
		/// Index into laser.Targets of the target being placed, counting up from 0; reaching 4
		/// starts calibration and resets it to 0.
		/// </summary>
		protected int currentTargetIndex;

		/// <summary>
		/// True while the form holds mouse capture with the system pointer hidden; MouseMove,
		/// MouseDown, KeyDown and Deactivate act on the test cursor only while it is set.
		/// </summary>
		protected bool mouseCaptured;
		/// <summary>
		/// Client point the pointer is warped back to after each move; set when mouse placement
		/// starts.
		/// </summary>
		protected System.Drawing.Point mousePosition;

		/// <summary>
		/// Scale for the unit-sized menu icon outlines below, so each icon spans about 700 galvo
		/// units.
		/// </summary>
		protected static readonly double trackSize = 700;

		#region Manual Calibration Icons
		/// <summary>
		/// Icon outlines in unit coordinates, turned into closed polygons by GetPolygon2D and
		/// scaled by trackSize.
		/// </summary>
		protected static readonly double[] yes_x = new double[] {0,0.25,0.5,0.75,1,0.75,0.5,0.25};
		protected static readonly double[] yes_y = new double[] {0.66,1,0.66,0.33,0,0.33,0.66,1};
		
		protected static readonly double[] again_x = new double[] {0,0.15,0.5,0.85,1,0.85,0.5,0.15};
		protected static readonly double[] again_y = new double[] {0.5,0.85,1,0.85,0.5,0.15,0,0.15};

		protected static readonly double[] no_x = new double[] {0.5,0,0.5,0,0.5,1,0.5,1};
		protected static readonly double[] no_y = new double[] {0.5,1,0.5,0,0.5,1,0.5,0};

		protected static readonly double[] box_x = new double[] {-0.5,0.5,0.5,0,0.5,-0.5};
		protected static readonly double[] box_y = new double[] {-0.5,-0.5,0.5,0,0.5,0.5};

		protected readonly double[] array_x = new double[] {2,0,1,1};
		protected readonly double[] array_y = new double[] {0,0,0.5,0};
		#endregion Manual Calibration Icons

		/// <summary>
		/// State for tracking placement: a copy of the current target and the draggable cursor
		/// whose Dropped event re-runs TrackingToLocate.
		/// </summary>
		protected ICursor2D tkCursor;
		protected ILaserTarget tkTarget;
		protected LocatorCursorType cursorType;

		/// <summary>
		/// Last calibration outcome, public so the caller can read it after the form closes; also
		/// shown in statusLabel.
		/// </summary>
		public string errStatus;

		public bool saveiLScalPts;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Hides and disposes any tracking cursor so it is not left projecting after the
				// form goes away.
				ReleaseTrackingCursor();
			}
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GuideUserManualCal));
			this.laserName = new System.Windows.Forms.Label();
			this.buttonNext = new System.Windows.Forms.Button();
			this.statusLabel = new System.Windows.Forms.Label();
			this.currentPtID = new System.Windows.Forms.Label();
			this.buttonAdvanced = new System.Windows.Forms.Button();
			this.trackingRadio = new System.Windows.Forms.RadioButton();
			this.cursorRadio = new System.Windows.Forms.RadioButton();
			this.labelCursorSpeed = new System.Windows.Forms.Label();
			this.trackBarCursorSpeed = new System.Windows.Forms.TrackBar();
			this.targetImage = new System.Windows.Forms.PictureBox();
			this.targetImageLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.trackBarCursorSpeed)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.targetImage)).BeginInit();
			this.SuspendLayout();
			// 
			// laserName
			// 
			this.laserName.AccessibleName = "";
			this.laserName.AutoSize = true;
			this.laserName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.laserName.Location = new System.Drawing.Point(21, 9);
			this.laserName.Name = "laserName";
			this.laserName.Size = new System.Drawing.Size(102, 16);
			this.laserName.TabIndex = 26;
			this.laserName.Text = "serial number";
			// 
			// buttonNext
			// 
			this.buttonNext.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonNext.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.buttonNext.Location = new System.Drawing.Point(24, 37);
			this.buttonNext.Name = "buttonNext";
			this.buttonNext.Size = new System.Drawing.Size(57, 42);
			this.buttonNext.TabIndex = 28;
			this.buttonNext.Text = ">>";
			this.buttonNext.UseVisualStyleBackColor = true;
			this.buttonNext.MouseLeave += new System.EventHandler(this.buttonNext_MouseLeave);
			this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
			this.buttonNext.MouseHover += new System.EventHandler(this.buttonNext_MouseHover);
			// 
			// statusLabel
			// 
			this.statusLabel.AutoSize = true;
			this.statusLabel.CausesValidation = false;
			this.statusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.statusLabel.Location = new System.Drawing.Point(14, 84);
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(130, 15);
			this.statusLabel.TabIndex = 29;
			this.statusLabel.Text = "Hit >> to Locate Target";
			// 
			// currentPtID
			// 
			this.currentPtID.AutoSize = true;
			this.currentPtID.BackColor = System.Drawing.SystemColors.ActiveCaption;
			this.currentPtID.Font = new System.Drawing.Font("Microsoft Sans Serif", 27.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.currentPtID.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.currentPtID.Location = new System.Drawing.Point(98, 37);
			this.currentPtID.Name = "currentPtID";
			this.currentPtID.Size = new System.Drawing.Size(62, 42);
			this.currentPtID.TabIndex = 30;
			this.currentPtID.Text = "10";
			// 
			// buttonAdvanced
			// 
			this.buttonAdvanced.Location = new System.Drawing.Point(85, 362);
			this.buttonAdvanced.Name = "buttonAdvanced";
			this.buttonAdvanced.Size = new System.Drawing.Size(87, 28);
			this.buttonAdvanced.TabIndex = 31;
			this.buttonAdvanced.Text = "Advanced";
			this.buttonAdvanced.UseVisualStyleBackColor = true;
			this.buttonAdvanced.Click += new System.EventHandler(this.buttonAdvanced_Click);
			// 
			// trackingRadio
			// 
			this.trackingRadio.AutoSize = true;
			this.trackingRadio.Location = new System.Drawing.Point(105, 148);
			this.trackingRadio.Name = "trackingRadio";
			this.trackingRadio.Size = new System.Drawing.Size(67, 17);
			this.trackingRadio.TabIndex = 35;
			this.trackingRadio.TabStop = true;
			this.trackingRadio.Text = "Tracking";
			this.trackingRadio.UseVisualStyleBackColor = true;
			this.trackingRadio.CheckedChanged += new System.EventHandler(this.trackingRadio_CheckedChanged);
			// 
			// cursorRadio
			// 
			this.cursorRadio.AutoSize = true;
			this.cursorRadio.Checked = true;
			this.cursorRadio.Location = new System.Drawing.Point(105, 125);
			this.cursorRadio.Name = "cursorRadio";
			this.cursorRadio.Size = new System.Drawing.Size(55, 17);
			this.cursorRadio.TabIndex = 34;
			this.cursorRadio.TabStop = true;
			this.cursorRadio.Text = "Cursor";
			this.cursorRadio.UseVisualStyleBackColor = true;
			this.cursorRadio.CheckedChanged += new System.EventHandler(this.cursorRadio_CheckedChanged);
			// 
			// labelCursorSpeed
			// 
			this.labelCursorSpeed.AutoSize = true;
			this.labelCursorSpeed.Location = new System.Drawing.Point(23, 155);
			this.labelCursorSpeed.Name = "labelCursorSpeed";
			this.labelCursorSpeed.Size = new System.Drawing.Size(71, 13);
			this.labelCursorSpeed.TabIndex = 33;
			this.labelCursorSpeed.Text = "Cursor Speed";
			// 
			// trackBarCursorSpeed
			// 
			this.trackBarCursorSpeed.Cursor = System.Windows.Forms.Cursors.Hand;
			this.trackBarCursorSpeed.Location = new System.Drawing.Point(12, 118);
			this.trackBarCursorSpeed.Name = "trackBarCursorSpeed";
			this.trackBarCursorSpeed.Size = new System.Drawing.Size(87, 45);
			this.trackBarCursorSpeed.TabIndex = 32;
			// 
			// targetImage
			// 
			this.targetImage.InitialImage = ((System.Drawing.Image)(resources.GetObject("targetImage.InitialImage")));
			this.targetImage.Location = new System.Drawing.Point(15, 182);
			this.targetImage.Name = "targetImage";
			this.targetImage.Size = new System.Drawing.Size(148, 150);
			this.targetImage.TabIndex = 36;
			this.targetImage.TabStop = false;
			// 
			// targetImageLabel
			// 
			this.targetImageLabel.AutoSize = true;
			this.targetImageLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.targetImageLabel.Location = new System.Drawing.Point(12, 335);
			this.targetImageLabel.Name = "targetImageLabel";
			this.targetImageLabel.Size = new System.Drawing.Size(35, 13);
			this.targetImageLabel.TabIndex = 37;
			this.targetImageLabel.Text = "label1";
			// 
			// GuideUserManualCal
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(180, 397);
			this.Controls.Add(this.targetImageLabel);
			this.Controls.Add(this.targetImage);
			this.Controls.Add(this.trackingRadio);
			this.Controls.Add(this.cursorRadio);
			this.Controls.Add(this.labelCursorSpeed);
			this.Controls.Add(this.trackBarCursorSpeed);
			this.Controls.Add(this.buttonAdvanced);
			this.Controls.Add(this.currentPtID);
			this.Controls.Add(this.statusLabel);
			this.Controls.Add(this.buttonNext);
			this.Controls.Add(this.laserName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GuideUserManualCal";
			this.Text = "Guided Calibration";
			this.TopMost = true;
			this.Deactivate += new System.EventHandler(this.GuideUserManualCal_Deactivate);
			this.Validated += new System.EventHandler(this.GuideUserManualCal_Validated);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.GuideUserManualCal_MouseMove);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.GuideUserManualCal_KeyDown);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.GuideUserManualCal_MouseDown);
			((System.ComponentModel.ISupportInitialize)(this.trackBarCursorSpeed)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.targetImage)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion Private Data Members

		#region Constructors
		public GuideUserManualCal(ITargetsBasedSystem _laser,
			ProjectorSet _pSet, string _laserSerial)
		{
			// Fields are set before InitializeComponent so later code can rely on them. If fewer
			// than four targets exist, only a message is shown; the form is still built.
			pSet = _pSet;
			laser = _laser;
			laserSerial = _laserSerial;
			errStatus = "";
			saveiLScalPts = false;
			mousePosition = new System.Drawing.Point();
			InitializeComponent();
			// Default cursor speed; MouseMove multiplies each pointer offset by this value.
			this.trackBarCursorSpeed.Value = 4;
			this.targetImage.SizeMode = PictureBoxSizeMode.StretchImage;
			this.targetImageLabel.Text = "";
			if (laser.Targets.Count < 4)
			{
				DisplayMessage("Fewer than 4 targets defined.\nCannot run guided calibration.",
					"Not Enough Targets");
			}
			else
			{
				// Shows the name of target 0 in currentPtID.
				UpdateTargetIndex();
			}
		}
		#endregion Constructors

		protected void DisplayMessage(string msg, string title)
		{
			MessageBox.Show(this, msg, title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		private bool GuideNextTarget()
		{
			// An index past the end, for example after all targets are used, does nothing and
			// returns false.
			if (laser.Targets.Count <= currentTargetIndex)
			{
				return false;
			}

			ILaserTarget target = laser.Targets[currentTargetIndex];
			if (target != null)
			{
				// A galvo location whose magnitude is under 100 is replaced with (16384, 16384)
				// before locating starts. This writes into the stored target itself.
				if (target.GalvoLocation.Magnitude < 100)
				{
					target.GalvoLocation = new Obratec.Coordinates.Coord2D((16384),(16384));
				}

				statusLabel.Text = "Locating Target...";
				statusLabel.Update();
				// MouseDirect and MouseDisplay use the mouse, Tracking uses the camera. Any other
				// cursor type returns false and does nothing.
				if (cursorType == LocatorCursorType.MouseDirect ||
					cursorType == LocatorCursorType.MouseDisplay)
				{
					return UseMouseToLocate();
				}
				if (cursorType == LocatorCursorType.Tracking)
				{
					return UseCursorToLocate();
				}
			}
			return false;
		}

		/// <summary>
		/// Takes and image of where the target is expected to be.
		/// If the target is found, it will appear in the middle of the 
		/// resulting image. Otherwise, the laser target image will indicate
		/// the target was not found.
		/// </summary>
		protected virtual bool LocateTarget()
		{
			ILaserTarget target = laser.Targets[currentTargetIndex];
			try
			{
				// Returns false if locating, reading the image or updating the labels throws. In
				// that case the picture keeps showing the previous target.
				target.Locate();
				targetImage.Image = target.Image.GetImage();
				targetImageLabel.Text = target.Name;
				targetImage.Update();
				targetImageLabel.Update();
			}
			catch (Exception)
			{
				// No error/popup here because the user is allowed to attempt
				// to locate a target that is expected to be off camera.
				return false;
			}
			return true;
		}
		/// <summary>
		/// Takes and image of where the target is expected to be.
		/// If the target is found, it will appear in the middle of the 
		/// resulting image. Otherwise, the laser target image will indicate
		/// the target was not found.
		/// </summary>
		protected virtual bool LocateTarget(ILaserTarget target)
		{
			// Unlike the overload above, only a failure of Locate counts as not found. An
			// exception from reading the image is not caught here and reaches the caller.
			bool found = true;
			try
			{
				target.Locate();
			}
			catch (Exception)
			{
				found = false; 
				// No error/popup here because the user is allowed to attempt
				// to locate a target that is expected to be off camera.
			}
			if (found)
			{
				targetImage.Image = target.Image.GetImage();
				targetImageLabel.Text = target.Name;
				targetImage.Update();
				targetImageLabel.Update();
			}
			return found;
		}

		protected bool UseMouseToLocate()
		{
			// A second press of >> while the mouse is already captured returns false and leaves
			// the running placement alone.
			if (!mouseCaptured)
			{
				try
				{
					mousePosition = PointToClient(System.Windows.Forms.Control.MousePosition);
					// Creation of a temporary laser target for the mouse cursor to use.
					testTarget = laser.Laser2D.CreateLaserTarget(
						new ToolTarget("test", new Obratec.Coordinates.Coord3D()));
					ILaserTarget target = laser.Targets[currentTargetIndex];
					// The test target copies the tool location and galvo location of the current
					// target, so moving the cursor never changes the stored target until MouseDown
					// writes the result back.
					testTarget = laser.Laser2D.CreateLaserTarget(
						new ToolTarget("test", new Obratec.Coordinates.Coord3D(target.ToolLocation)));
					testTarget.GalvoLocation = target.GalvoLocation;
					if (testTarget.GalvoLocation.Magnitude < 100)
					{
						testTarget.GalvoLocation = new Obratec.Coordinates.Coord2D((16384),(16384));
					}

					// CreateCursor handles its own failures, so true here means the test target
					// was built, not that the mouse was captured.
					CreateCursor();
				}
				catch (Exception e)
				{
					DisplayMessage(e.Message, "Error");
					return false;
				}
				return true;
			}
			return false;
		}

		protected bool UseCursorToLocate()
		{
			try
			{
				ILaserTarget target = laser.Targets[currentTargetIndex];
				tkTarget = laser.Laser2D.CreateLaserTarget(
					new ToolTarget(target.Name, new Obratec.Coordinates.Coord3D(target.ToolLocation)));
				tkTarget.GalvoLocation = target.GalvoLocation;
				// If either axis lies outside the galvo's range, both coordinates are replaced by
				// (20000, 15000). For example, an X below GalvoX.MinimumPosition resets Y as well.
				if (tkTarget.GalvoLocation.X < tkTarget.Laser.GalvoX.MinimumPosition ||
					tkTarget.GalvoLocation.X > tkTarget.Laser.GalvoX.MaximumPosition ||
					tkTarget.GalvoLocation.Y < tkTarget.Laser.GalvoY.MinimumPosition ||
					tkTarget.GalvoLocation.Y > tkTarget.Laser.GalvoY.MaximumPosition)
				{
					tkTarget.GalvoLocation = new Obratec.Coordinates.Coord2D((20000),(15000));
				}

				if (tkTarget != null)
				{
					// firstRun is true, so a failed first locate goes straight to the draggable
					// cursor without showing a menu.
					TrackingToLocate(true);
					return true;
				}
			}
			catch (Exception e)
			{
				DisplayMessage(e.Message, "Error");
			}
			return false;
		}

		protected void TrackingToLocate(bool firstRun)
		{
			if (tkTarget == null)
			{
				return;
			}
			// The loop ends only when retry is set. It repeats only when a locate fails on a later
			// run and the No/Retry menu returns a string that matches no case.
			bool retry = false;
			do
			{
				if (LocateTarget(tkTarget))
				{
					switch (ShowYesNoRetryMenu(tkTarget))
					{
						case "Yes":
							tkTarget.State = TargetState.Calibrated;
							// Only Yes advances the index. No and an empty choice keep it, so the
							// same target is offered again.
							currentTargetIndex++;
							break;
						case "No":
							tkTarget.State = TargetState.Invalid;
							break;
						case "Retry Tracking":
							retry = true;
							break;
						case "":
							MessageBox.Show(this, "No response from Yes/No/Retry menu, canceling.");
							break;
					}
					if (retry)
					{
						// Retry leaves the loop without releasing anything and falls through to
						// projecting a fresh draggable cursor.
						break;
					}
					ReleaseTrackingCursor();

					// Example: the fourth Yes raises the index from 3 to 4, which resets it to 0
					// and starts calibration. Three Yes answers show "3 of 4 done".
					if (currentTargetIndex >= 4)
					{
						currentTargetIndex = 0;
						statusLabel.Text = "Calibrating...";
						statusLabel.Update();
						UpdateModelAndRunFullCal();
					}
					else
					{
						statusLabel.Text = String.Format("{0} of 4 done", currentTargetIndex);
						statusLabel.Update();
						UpdateTargetIndex();
					}
					return;
				}
				else if (firstRun)
				{
					retry = true;
				}
				else
				{
					switch(ShowNoRetryMenu(tkTarget))
					{
						case "No":
							tkTarget.State = TargetState.Invalid;
							return;
						case "Retry Tracking":
							retry = true;
							break;
						case "":
							MessageBox.Show(this, "No response from No/Retry menu, canceling.");
							return;
					}
				}
			}
			while (!retry);

			// Reached only with retry set. Any earlier tracking cursor is removed first, so only
			// one is displayed and subscribed at a time.
			ReleaseTrackingCursor();
			try
			{
				// If the projector is not a ParallelProjector, the cast throws and tkCursor stays
				// null. The null access in the next block is then swallowed too, and no cursor
				// appears.
				tkCursor = ((ParallelProjector)tkTarget.Laser).GetDirectCursor();
				((ParallelProjectorCursor2D)tkCursor).PulseDelay = 50;
				((ParallelProjectorCursor2D)tkCursor).CursorSize = 0.17;
				((ParallelProjectorCursor2D)tkCursor).ProjectingDistance = 10;
			}
			catch (Exception) {}
			// Create a cursor that is movable by the user.
			try
			{
				tkCursor.Name = tkTarget.Name;
				tkCursor.Location = new Obratec.Coordinates.Coord2D(tkTarget.GalvoLocation);
				tkCursor.Displaying = true;
				// Dropping the cursor copies its location into tkTarget and re-runs
				// TrackingToLocate with firstRun false, so from then on a failed locate shows the
				// No/Retry menu.
				tkCursor.Dropped += Obratec.DataBinding.EventHandlerShim.Create(new EventHandler(OnTrackingCursorDropped));
			}
			catch (Exception) {}
		}

		/// <summary>
		/// Every step sits in the try block, so a failure part way through leaves tkCursor set.
		/// </summary>
		private void ReleaseTrackingCursor()
		{
			if (tkCursor != null)
			{
				try
				{
					tkCursor.Displaying = false;
					tkCursor.Dropped -= Obratec.DataBinding.EventHandlerShim.Create(new EventHandler(OnTrackingCursorDropped));
					if (tkCursor is IDisposable)
					{
						((IDisposable)tkCursor).Dispose();
					}
					tkCursor = null;
				}
				catch (Exception) {}
			}
		}

		protected void OnTrackingCursorDropped(object sender, EventArgs e)
		{
			ICursor2D cursor = sender as ICursor2D;
			// The drop location becomes the new galvo guess for the tracked copy before locating
			// again.
			tkTarget.GalvoLocation = cursor.Location;
			TrackingToLocate(false);
		}

		protected static Polygon2D[] GetPolygon2D(double[] xValues, double[] yValues, double scale)
		{
			// Builds n+1 points with the last vertex placed first, so the outline starts where it
			// ends and closes. Example: yes_x and yes_y have 8 entries and give 9 points; point 0
			// is (0.25, 1) * 700 = (175, 700). yValues must be at least as long as xValues, and an
			// empty array throws on index -1.
			Point2D[] points = new Point2D[xValues.Length+1];

			for (int i=0; i<xValues.Length; i++)
			{
				points[i+1] = new Point2D(new Obratec.Coordinates.Coord2D(xValues[i],yValues[i])*scale);
			}
			points[0] = new Point2D(new Obratec.Coordinates.Coord2D(xValues[xValues.Length-1],yValues[xValues.Length-1])*scale);
			Polygon2D[] poly = new Polygon2D[1];
			poly[0] = new Polygon2D(points);
			return poly;
		}

		protected string ShowYesNoRetryMenu(ILaserTarget target)
		{
			Menu2D menu = target.Laser.GetProjectedMenu() as Menu2D;
			// The menu is drawn 100 units along each axis from the target's galvo location, so it
			// sits beside the spot being judged.
			menu.Origin = new Obratec.Coordinates.Coord2D(100,100) + target.GalvoLocation;
			// Yes
			Icon2D yes = new Icon2D("Yes", GetPolygon2D(yes_x, yes_y, trackSize));
			// Again
			Icon2D retry = new Icon2D("Retry Tracking", GetPolygon2D(again_x, again_y, trackSize));
			// No
			Icon2D no = new Icon2D("No", GetPolygon2D(no_x, no_y, trackSize));
			// The icon names are the strings the caller's switch matches, so renaming an icon
			// changes which case runs.
			menu.AddRange(new Icon2D[] {yes, no, retry});
			string choice = "";
			// choice starts as "" and stays so when the menu returns no selection; callers treat
			// "" as cancel.
			pSet.Project2DMenu(menu,laserSerial + "  " + target.Name + " Found", ref choice);
			// Regain focus from menu
			this.Focus();
			menu.Dispose();
			return choice;
		}

		protected string ShowNoRetryMenu(ILaserTarget target)
		{
			Menu2D menu = target.Laser.GetProjectedMenu() as Menu2D;
			menu.Origin = new Obratec.Coordinates.Coord2D(100,100) + target.GalvoLocation;
			// No
			Icon2D no = new Icon2D("No", GetPolygon2D(no_x, no_y, trackSize));
			// Again
			Icon2D retry = new Icon2D("Retry Tracking", GetPolygon2D(again_x, again_y, trackSize));
			// Same layout as the Yes/No/Retry menu but without Yes, for a failed locate.
			menu.AddRange(new Icon2D[] {no, retry});
			string choice = "";
			pSet.Project2DMenu(menu,laserSerial + "  " + target.Name + " Failed", ref choice);
			// Regain focus from menu
			this.Focus();
			menu.Dispose();
			return choice;
		}

		protected virtual void CreateCursor()
		{
			try
			{
				// Create a display list for the cursor
				if (cursorType == LocatorCursorType.MouseDisplay)
				{
					this.testCursor = testTarget.Laser.GetCursor();
					this.testCursor.Location = new Obratec.Coordinates.Coord2D(testTarget.GalvoLocation);
					// A plus sign 200 units across, drawn as one stroke from the centre out along
					// X and back, then along Y.
					Obratec.Coordinates.IPolygon2D polygon = new Polygon2D(new Obratec.Coordinates.ICoord2D[]{
																							 new Obratec.Coordinates.Coord2D(0,0),
																							 new Obratec.Coordinates.Coord2D(-100,0),
																							 new Obratec.Coordinates.Coord2D(100,0),
																							 new Obratec.Coordinates.Coord2D(0,0),
																							 new Obratec.Coordinates.Coord2D(0,-100),
																							 new Obratec.Coordinates.Coord2D(0,100)});
					Icon2D icon = new Icon2D("Cross Icon", new Obratec.Coordinates.IPolygon2D[]{polygon});
					icon.MonitorFocus = false;
					((Cursor2D)this.testCursor).Add(icon);
				}
				else if (cursorType == LocatorCursorType.MouseDirect)
				{
					this.testCursor = ((ParallelProjector)testTarget.Laser).GetDirectMouseCursor();
					this.testCursor.Location = new Obratec.Coordinates.Coord2D(testTarget.GalvoLocation);
				}
				(testCursor as Obratec.CoreLaser.Projection.Controls.IProjectedCursor).TimeOut = 60000; // 1 minute
				// Capturing the mouse and hiding the pointer sends every move to this form;
				// MouseMove then drives the projected cursor.
				Capture = true;
				System.Windows.Forms.Cursor.Hide(); // Hide the cursor
				mouseCaptured = true;
			}
			catch (Exception ex)
			{
				// On failure, capture is released and the pointer restored, so the form is not
				// left with a hidden pointer.
				MessageBox.Show(this,ex.Message,"Error",MessageBoxButtons.OK,MessageBoxIcon.Hand);
				mouseCaptured = false;
				System.Windows.Forms.Cursor.Show();
				Capture = false;
			}
		}

		private void GuideUserManualCal_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Escape cancels a mouse placement without changing currentTargetIndex, so the same
			// target is offered again. The tracking cursor is only released here when the mouse
			// was also captured, since the outer test requires it.
			if (e.KeyCode.ToString() == "Escape" && mouseCaptured)
			{
				try
				{
					if (mouseCaptured)
					{
						mouseCaptured = false;
						System.Windows.Forms.Cursor.Show();
						Capture = false;

						testCursor.Displaying = false;
						testTarget = null;
						if (testCursor is IDisposable)
						{
							((IDisposable)testCursor).Dispose();
						}
						testCursor = null;
						statusLabel.Text = String.Format("{0} of 4 done", currentTargetIndex);
						statusLabel.Update();
					}
					if (tkCursor != null)
					{
						tkCursor.Displaying = false;
						tkCursor.Dropped -= Obratec.DataBinding.EventHandlerShim.Create(new EventHandler(OnTrackingCursorDropped));
						if (tkCursor is IDisposable)
						{
							((IDisposable)tkCursor).Dispose();
						}
						tkCursor = null;
						statusLabel.Text = String.Format("{0} of 4 done", currentTargetIndex);
						statusLabel.Update();
					}
				}
				catch (Exception) {}
			}
		}
		private void GuideUserManualCal_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (mouseCaptured)
			{
				try
				{
					// The pointer is warped back to the stored point after every move, so its
					// distance from that point is the offset since the last event. The cursor moves
					// by that offset times the speed setting: 5 pixels right at speed 4 moves it 20
					// units. The offset is read from the pointer itself, not from the event: Mono
					// raises a move after each warp that repeats the event's old position. A move
					// with a zero offset is skipped and warps nothing.
					System.Drawing.Point pointer = PointToClient(System.Windows.Forms.Control.MousePosition);
					Obratec.Coordinates.Coord2D loc = new Obratec.Coordinates.Coord2D(pointer.X - mousePosition.X, pointer.Y - mousePosition.Y);
					if (loc.Magnitude > 0)
					{
						System.Windows.Forms.Cursor.Position = PointToScreen(mousePosition);
						testCursor.IncrementLocation(loc*(trackBarCursorSpeed.Value));
					}
				}
				catch (Exception) {}
			}
		}

		private void GuideUserManualCal_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (mouseCaptured)
			{
				mouseCaptured = false;
				System.Windows.Forms.Cursor.Show();
				Capture = false;
				// The cursor position is written into the stored target itself, not the test copy.
				// The index advances only if locating at that spot succeeds.
				ILaserTarget target = laser.Targets[currentTargetIndex];
				target.GalvoLocation = testCursor.Location;
				testCursor.Displaying = false;
				if (LocateTarget(target))
				{
					currentTargetIndex++;
				}
				testTarget = null;
				if (testCursor is IDisposable)
				{
					((IDisposable)testCursor).Dispose();
				}
				testCursor = null;
			}

			// This check runs on every click on the form, captured or not. Example: the fourth
			// successful placement takes the index from 3 to 4, which resets it to 0 and starts
			// calibration.
			if (this.currentTargetIndex >= 4)
			{
				this.currentTargetIndex = 0;
				statusLabel.Text = "Calibrating...";
				statusLabel.Update();
				UpdateModelAndRunFullCal();
			}
			else
			{
				statusLabel.Text = String.Format("{0} of 4 done", currentTargetIndex);
				statusLabel.Update();
			}
			UpdateTargetIndex();
		}

		private void GuideUserManualCal_Validated(object sender, System.EventArgs e)
		{}

		private void buttonNext_MouseHover(object sender, System.EventArgs e)
		{}

		private void buttonNext_MouseLeave(object sender, System.EventArgs e)
		{}

		private void buttonNext_Click(object sender, System.EventArgs e)
		{
			GuideNextTarget();
		}
		private void UpdateTargetIndex()
		{
			if (laser.Targets.Count <= currentTargetIndex)
			{
				return;
			}

			ILaserTarget target = laser.Targets[currentTargetIndex];
			// Shows the tool target's name for the current index; past the end, the label keeps
			// its old text.
			currentPtID.Text = target.ToolTarget.Name;
		}

		private void UpdateModelAndRunFullCal()
		{
			// Disabled while calibrating and re-enabled on every failure path. After success, the
			// form closes instead.
			currentPtID.Enabled = false;
			int count = laser.Targets.Count;
			// Snapshot of the full target list, used to restore it when the four-target
			// calibration fails and to rebuild it afterwards.
			ILaserTarget[] originals = new ILaserTarget[count];
			for (int i=0; i<count; i++)
			{
				originals[i] = laser.Targets[i];
			}
			LaserTargetSet prelimPts = new LaserTargetSet();
			for (int i=0; i<4; i++)
			{
				prelimPts.Add(laser.Targets[i]);
			}

			ILaserTarget[] prelimTargets = new ILaserTarget[4];
			for (int i=0; i<4; i++)
			{
				// When the model is already valid, each of the four targets gets its galvo
				// location predicted from its tool location, replacing the placed value. A failed
				// prediction keeps the placed value.
				if (laser.Model.Valid)
				{
					try
					{
						prelimPts[i].GalvoLocation = laser.Model.ToolToGalvo(
							prelimPts[i].ToolTarget.Location);
					}
					catch (Exception) {}
				}
				prelimTargets[i] = prelimPts[i];
			}

			try
			{
				statusLabel.Text = "Running Partial Calibration...";
				statusLabel.Update();

				// Partial calibration
				laser.Targets.BeginUpdate();
				// The laser temporarily holds only the four placed targets, so the first
				// AutoCalibrate fits the model to them alone.
				laser.Targets.Clear();
				laser.Targets.AddRange(prelimTargets);
				laser.Targets.EndUpdate();

				// Allows a fit from just four targets with position parameters unlocked and
				// parameters reset, giving a rough model for the next steps.
				laser.Calibrator.MinimumTargetCount = 4;
				laser.Model.PositionParametersLocked = false;
				laser.EnablePrediction = true;
				laser.ResetParameters = true;
				laser.AutoCalibrate();
			}
			catch (Exception e)
			{
				// Error on initial Calibration
				laser.Targets.Clear();
				laser.Targets.AddRange(originals);
				laser.Targets.EndUpdate();

				errStatus = e.Message;
				statusLabel.Text = errStatus;
				MessageBox.Show(e.Message, "4-Point Calibration Error");
				currentPtID.Enabled = true;
				return;
			}

			// Write back the targets with the predicted values from the model.
			try
			{
				for (int i=0; i<4; i++)
				{
					// The first four entries of the snapshot are replaced by the calibrated
					// targets and marked Calibrated before the full list is restored.
					originals[i] = prelimPts[i];
					originals[i].State = TargetState.Calibrated;
				}

				laser.Targets.BeginUpdate();
				laser.Targets.Clear();
				laser.Targets.AddRange(originals);
				laser.Targets.EndUpdate();
			}
			catch (Exception e)
			{
				errStatus = e.Message;
				statusLabel.Text = errStatus;
				MessageBox.Show(e.Message,"Error Updating Targets");
				currentPtID.Enabled = true;
				return;
			}
			try
			{
				statusLabel.Text = "Running Full Calibration...";
				statusLabel.Update();

				// Targets beyond the first four get galvo locations predicted by the rough model,
				// so the second AutoCalibrate runs over the whole set.
				UpdateLaserTargetsUsingModel();
				laser.AutoCalibrate();
			}
			catch (Exception e)
			{
				errStatus = e.Message;
				statusLabel.Text = errStatus;
				MessageBox.Show(e.Message, "Calibration Error");
				currentPtID.Enabled = true;
				return;
			}
			// DialogResult OK tells the caller calibration succeeded; errStatus holds the message
			// either way.
			this.DialogResult = DialogResult.OK;
			this.errStatus = "Calibration Succeeded";
			statusLabel.Text = errStatus;
			Close();
		}

		private void UpdateLaserTargetsUsingModel()
		{
			// Without a valid model there is nothing to predict, and the targets keep their galvo
			// locations.
			if (!laser.Model.Valid)
			{
				return;
			}
			laser.Targets.BeginUpdate();
			try
			{
				int count = laser.Targets.Count;
				// Starts at 4 because the first four were just calibrated. Example: with 10
				// targets, indices 4 to 9 are updated. An exception stops the rest, but EndUpdate
				// still runs.
				for (int i=4; i<count; i++)
				{
					laser.Targets[i].GalvoLocation = laser.Model.ToolToGalvo(laser.Targets[i].ToolTarget.Location);
				}
			}
			catch (Exception) {}
			finally
			{
				laser.Targets.EndUpdate();
			}
		}

		private void GuideUserManualCal_Deactivate(object sender, System.EventArgs e)
		{
			// Losing activation ends a mouse placement like Escape does, so the pointer is shown
			// again and capture released. The index is not changed.
			if (mouseCaptured)
			{
				try
				{
					mouseCaptured = false;
					System.Windows.Forms.Cursor.Show();
					Capture = false;

					testCursor.Displaying = false;
					testTarget = null;
					if (testCursor is IDisposable)
					{
						((IDisposable)testCursor).Dispose();
					}
					testCursor = null;
					statusLabel.Text = String.Format("{0} of 4 done", currentTargetIndex);
					statusLabel.Update();
				}
				catch (Exception) {}
			}
		}

		private void buttonAdvanced_Click(object sender, System.EventArgs e)
		{
			// The advanced dialog gets the laser, or its frame when the projector has one. This
			// form stays hidden until the dialog closes.
			this.Hide();
			DialogResult result = DialogResult.None;
			ILaser2D laserModule = laser.Laser2D;
			if (laserModule.ProjectorFrame == null)
			{
				ManualTargetLocation dlg = new ManualTargetLocation(laser, pSet, laserSerial, this);
				dlg.laserName.Text = "Projector " + laserModule.Name;
				result = dlg.ShowDialog();
			}
			else
			{
				ILaserFrame frame = laserModule.ProjectorFrame;
				ManualTargetLocation dlg = new ManualTargetLocation(frame, pSet, laserSerial, this);
				dlg.laserName.Text = "Framed Projector " + laserModule.Name;
				result = dlg.ShowDialog();
			}
			// errStatus is public, so the status label shows whatever value it holds when the
			// dialog returns.
			statusLabel.Text = this.errStatus;
			Show();
			// An OK from the advanced dialog closes this form with the same result. Otherwise the
			// guided sequence restarts at target 0.
			if (result == DialogResult.OK)
			{
				this.DialogResult = result;
				Close();
			}
			currentTargetIndex = 0;
			UpdateTargetIndex();
		}

		private void cursorRadio_CheckedChanged(object sender, System.EventArgs e)
		{
			// Cursor mode uses the direct mouse cursor, whose motion is scaled by the speed bar,
			// so the bar is enabled.
			this.cursorType = LocatorCursorType.MouseDirect;
			trackBarCursorSpeed.Enabled = true;
			labelCursorSpeed.Enabled = true;
		}

		private void trackingRadio_CheckedChanged(object sender, System.EventArgs e)
		{
			this.cursorType = LocatorCursorType.Tracking;
			// Tracking placement does not use the speed bar, so it and its label are disabled.
			trackBarCursorSpeed.Enabled = false;
			labelCursorSpeed.Enabled = false;
		}
	}
}
