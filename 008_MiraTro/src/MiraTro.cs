/*
 * Keeps the laser's user tool transform in step with two tracked frames, the laser frame and the
 * tool frame, and offers a dialog for picking one item from a projected 2D menu. GPSTransform
 * wraps a Transform and shows it as positions, rotations in degrees or radians, and axis
 * directions. ProjectionSet listens for "Location" changes on two FrameResource objects and copies
 * each pose into its own GPSTransform. It then combines them through SetMainTransform, which
 * writes the result to the Laser3D and pauses the laser while either frame reports movement.
 * Projected2DMenuForm lists a Menu2D's item names and returns the one picked on screen or from the
 * projected menu.
 */
using System;
using System.Collections.Generic;
using Obratec.CoreLaser;
using Obratec.CoreLaser.Projection;
using Obratec.CoreLaser.Projection.Projection3D;
using Obratec.Coordinates;
using System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.Serialization.Formatters.Binary;
using Obratec.IO.StorageHandling;
using Obratec.Surveyor;
using Obratec.CoreLaser.Projection.Projection2D;
using Obratec.CoreLaser.Projection.Projection2D.Touch;
using Obratec.CoreLaser.Math;
using System.ComponentModel;
using Obratec.Resources;
using Obratec.ScaleObject;
using Obratec.Math;
using Obratec.CoreLaser.Calibration;
using System.Reflection;
using Obratec.DataBinding;
using Obratec.Logging;
using System.Windows.Forms;
using Obratec.Shared;
using Obratec.CoreLaser.Projection.Controls;

namespace MiraTro
{
	#region GPSTransform
	/// <summary>
	/// GPSTransform Support 2 Types of Rotation
	/// ConsistentRotation: Keep the same rotation laser move
	/// OtherRotation: Represent the rotation when find ConsitentRotation
	/// But in this implementation, OtherRotation set only in Designing time.
	/// Type can be changed because When you initialized the designer, 
	/// ConsitentRotation and OtherRotation can be changed
	/// </summary>
	public class GPSTransform
	{
		/// <summary>
		/// Last rotation in degrees that passed through SetInRadian, wrapped to [0, 360).
		/// ConsistentRotation uses it to choose between the two candidate rotations. It stays at
		/// zero until a degree setter runs.
		/// </summary>
		Coord3D lastSetRotation;
		/// <summary>
		/// Two candidates saved by the last ConsistentRotation read, nearest first; OtherRotation
		/// returns the second, so it only has a current value after ConsistentRotation has been
		/// read.
		/// </summary>
		Coord3D[] curRotation;
		Transform transform;
		#region Constructor
		/// <summary>
		/// Starts with unit X, Y and Z axes and zero translation, so the wrapper changes no point
		/// until a pose is set.
		/// </summary>
		public GPSTransform() {
			curRotation = new Coord3D[2]{new Coord3D(), new Coord3D()};
            transform = new Transform(
               new Coord3D(1.0, 0.0, 0.0),
               new Coord3D(0.0, 1.0, 0.0),
               new Coord3D(0.0, 0.0, 1.0),
               new Coord3D(0.0, 0.0, 0.0));
            lastSetRotation = new Coord3D();

		}

        /// <summary>
        /// Copies the translation and rotation of trans into a new Transform and seeds
        /// lastSetRotation from lastRot, so the next ConsistentRotation read favours the candidate
        /// nearest lastRot.
        /// </summary>
        public GPSTransform(Transform trans, ICoord3D lastRot) {
			curRotation = new Coord3D[2]{new Coord3D(), new Coord3D()};
            transform = new Transform(trans.Translation, trans.Rotation);
            lastSetRotation = new Coord3D(lastRot);
        }
		#endregion
		
		#region Support Static Method
		/// <summary>
		/// Only the combined Transform is carried over; the result's lastSetRotation and
		/// curRotation start at zero.
		/// </summary>
		public static GPSTransform Multiply(GPSTransform tran1, GPSTransform tran2) {
			GPSTransform rt = new GPSTransform();
			rt.transform = Transform.Multply(tran1.transform, tran2.transform);
			return rt;
		}
		
		/// <summary>
		/// Builds a fresh wrapper around Transform's ~ operator result; like Multiply, it drops
		/// lastSetRotation.
		/// </summary>
		public GPSTransform Invert() {
			GPSTransform rt = new GPSTransform();
			rt.transform = ~this.transform;
			return rt;
		}		
		#endregion
		
		[Browsable(false)]
		public Transform MainTransform {
			get { return transform; }
		}
		#region Frame Attribute
		[TypeConverter(typeof(Coord3DTypeConverter))]
		[Category("Frame Location")]
		public ICoord3D FramePosition {
			get {
				// Reads the position as the translation of the ~ transform rather than the stored
				// translation.
				return (~transform).Translation;
			}
			set {
				// Stores the negated position, rotated through RotatePoint, as the translation, so
				// the getter above reads back from ~transform.
				transform.Translation = transform.RotatePoint(new Coord3D() - value);
			}
		}

		[TypeConverter(typeof(Coord3DTypeConverter))]
		[Category("Frame Location")]
		public ICoord3D FrameRotation {
			get {
				return GetInDegrees(transform.Rotation);
			}
			set {
				// Goes through SetInRadian, which wraps the degrees and also records them in
				// lastSetRotation.
				transform.Rotation = SetInRadian(value);
			}
		}
		
		public ICoord3D FrameRadianRotation {
			get {
				return transform.Rotation;
			}
			set {
				// Takes radians as given: no wrapping, and lastSetRotation is left unchanged.
				transform.Rotation = new Coord3D(value);
			}
		}
		
		[TypeConverter(typeof(Coord3DTypeConverter))]
		[Category("Transform Matrix")]
		public ICoord3D FrameTranslation {
			get {
				return transform.Translation;
			}
			set {
				transform.Translation = new Coord3D(value);
			}
		}
		
		[Category("Transform Matrix")]
		[TypeConverter(typeof(Coord3DTypeConverter))]
		public ICoord3D FrameXDirection {
			get {
				return FrameOrientation[0];
			}
			set {
				SetAxisOrientation(value, 0);
			}
		}
		
		[Category("Transform Matrix")]
		[TypeConverter(typeof(Coord3DTypeConverter))]
		public ICoord3D FrameYDirection {
			get {
				return FrameOrientation[1];
			}
			set {
				SetAxisOrientation(value, 1);
			}
		}
		
		[Category("Transform Matrix")]
		[TypeConverter(typeof(Coord3DTypeConverter))]
		public ICoord3D FrameZDirection {
			get {
				return FrameOrientation[2];
			}
			set {
				SetAxisOrientation(value, 2);
			}
		}
		
		[Browsable(false)]
		public ICoord3D[] FrameOrientation {
			get { return transform.Direction; }
			set { transform.Direction = value; }
		}
		
		/// <summary>
		/// Axis 0, 1 and 2 are X, Y and Z; any other index is ignored. The edited array is assigned
		/// back through FrameOrientation so the change reaches the Transform's Direction setter.
		/// </summary>
		private void SetAxisOrientation(ICoord3D v, int axis) {
			ICoord3D[] axisOrient = FrameOrientation;
			if (axis >= 0 && axis <= 2) {
				axisOrient[axis] = v; 
				FrameOrientation = axisOrient;
			}
		}
		#endregion
		
		#region Tool Attribute
		[Category("Tool Location")]
		[TypeConverter(typeof(Coord3DTypeConverter))]
		public ICoord3D ToolPosition {
            // Shares its storage with FrameTranslation; the two properties are two views of one
            // value.
            get{ return transform.Translation; }
            set { transform.Translation = new Coord3D(value); }
		}
		[Category("Tool Location")]
		[TypeConverter(typeof(Coord3DTypeConverter))]
		public ICoord3D ToolRotation {
            // The tool view is the opposite rotation. Setting (30, 0, -90) stores the radians of
            // (330, 0, 90) and records (330, 0, 90) as lastSetRotation. Reading negates this and
            // wraps it, giving (30, 0, 270).
            get{ return GetInDegrees(new Coord3D() - transform.Rotation); }
            set {transform.Rotation = SetInRadian(new Coord3D() - value);}
		}
		#endregion

		#region Consistent Option
		[Category("UI Watch Rotation")]
		[TypeConverter(typeof(Coord3DTypeConverter))]
		public ICoord3D ConsistentRotation {
			get{
				// GetRotation2 gives two candidate rotations in radians; both are turned into
				// wrapped degrees before being compared.
				Coord3D[] viewPossibility = transform.GetRotation2();
				viewPossibility[0] = GetInDegrees(viewPossibility[0]);
				viewPossibility[1] = GetInDegrees(viewPossibility[1]);
				// Keeps the candidate nearer the last set rotation so the shown angles do not jump
				// between equal solutions. With last (10, 0, 0), (10, 0, 0) wins over (190, 180,
				// 180). On a tie the second candidate is taken.
				if ((viewPossibility[0] - lastSetRotation).Magnitude < (viewPossibility[1] - lastSetRotation).Magnitude) {
					curRotation[0] = viewPossibility[0];
					curRotation[1] = viewPossibility[1];
				}else {
					curRotation[0] = viewPossibility[1];
					curRotation[1] = viewPossibility[0];
				}
				return curRotation[0];
			}
			set {
				// Writes through FrameRotation, so the value becomes the new lastSetRotation and
				// steers later reads.
				FrameRotation = value;
			}
		}
		
		[TypeConverter(typeof(Coord3DTypeConverter))]
		[Category("UI Watch Rotation")]
		public ICoord3D OtherRotation {
			get {
				return curRotation[1];
			}
		}
		
		#endregion
		
		#region Handle Rotation value (degree and radian, 360 - 720)
		/// <summary>
		/// Radians to degrees, then wrapped; for example π/2 gives 90 and -π/2 gives 270.
		/// </summary>
		private Coord3D GetInDegrees(ICoord3D rot) {
			Coord3D temp = (new Coord3D(rot) * 180.0 / System.Math.PI);
			return MakeDegree360(temp);
		}
		
		private Coord3D SetInRadian(ICoord3D rot)
		{
			// Wraps first, so lastSetRotation always holds degrees in [0, 360) and the radians
			// returned match it.
			Coord3D temp = MakeDegree360(rot);
			lastSetRotation = temp; 
			return ((temp) * System.Math.PI / 180.0);
		}
		
		/// <summary>
		/// Wraps each component on its own into [0, 360) by repeated steps of 360: -30 becomes 330,
		/// 725 becomes 5 and 360 becomes 0.
		/// </summary>
		Coord3D MakeDegree360(ICoord3D rot) {
			Coord3D temp = new Coord3D(rot);
			while(temp.X < 0) {
				temp.X += 360.0; 
			}
			while(temp.X >= 360.0) {
				temp.X -= 360.0;
			}
			
			while(temp.Y < 0) {
				temp.Y += 360.0;
			}
			while(temp.Y >= 360.0) {
				temp.Y -= 360.0;
			}
			
			while(temp.Z < 0) {
				temp.Z += 360.0;
			}
			while(temp.Z >= 360.0) {
				temp.Z -= 360.0;
			}
			return temp;
		}	
		#endregion
	}
	#endregion
	
	/// <summary>
	/// Plain record for a named point; the constructor copies the location into a new Coord3D, so
	/// later edits to the caller's object do not reach it.
	/// </summary>
	public class vtCalPt {
		public string name;
		public ICoord3D location;
		public bool driftPt;
		public bool autoLocPt;
		public bool ignore;
		
		public vtCalPt(string name,
		               ICoord3D location,
		               bool isDriftPt, 
		               bool isAutoLocPt,
		               bool isIgnored) {
			this.name = name;
			this.location = new Coord3D(location);
			this.driftPt = isDriftPt;
			this.autoLocPt = isAutoLocPt;
			this.ignore = isIgnored;
		}
	}

	#region ProjectionSet
	/// <summary>
	/// ProjectionSet contain details about main frame, frame 
	/// (optional), tool, tool (optional) and the Obratec System3D.
	/// </summary>
	public class ProjectionSet
	{
		/// <summary>
		/// Static, so every ProjectionSet shares one log, and each constructor replaces it.
		/// </summary>
		static Log vtkLog;
		/// <summary>
		/// Set from the Moving flag of each resource's latest location; the laser stays paused
		/// while either this or toolMoving is true.
		/// </summary>
		bool frameMoving;
		bool toolMoving;
		#region Constructor
		public ProjectionSet(Obratec.CoreLaser.Projection.Projection3D.Laser3D laser)
		{
			this.laser = laser;
			mainTransform = new GPSTransform();
			frameTransform = new GPSTransform();
			toolTransform = new GPSTransform();
			frameMoving = false;
			toolMoving = false;
			// The log is named after the declaring type.
			vtkLog = new Log(MethodBase.GetCurrentMethod().DeclaringType.ToString());
		}
		#endregion
		Obratec.CoreLaser.Projection.Projection3D.Laser3D laser;
		GPSTransform mainTransform;
		FrameResource laserFrameResource;
		FrameResource toolFrameResource;
		GPSTransform frameTransform;
		GPSTransform toolTransform;
		#region Attribute
		public Obratec.CoreLaser.Projection.Projection3D.Laser3D Laser3D {
			get {return laser;}
		}
		public GPSTransform MainTransform {
			get {return mainTransform;}
		}
		
		public FrameResource LaserFrameResource {
			get{return laserFrameResource;}
		}
		
		public FrameResource ToolFrameResource {
			get{return toolFrameResource;}
		}
		
		public GPSTransform FrameTransform {
			get {return frameTransform;}
		}

		public GPSTransform ToolTransform {
			get {return toolTransform;}
		}
		#endregion
		
		/// <summary>
		/// moving is the Moving flag of the resource that just reported. The main transform is only
		/// recomputed and sent when that flag is false. The pause state is refreshed on every call.
		/// Any exception is shown in a message box, and the final log line is written even then or
		/// when there is no laser.
		/// </summary>
		private void SetMainTransform(bool moving) {
			try {
				if (this.laser != null){
                    if (!moving) {
                       
                        // Combines the inverse of the frame transform with the tool transform, so
                        // the laser gets the tool pose relative to the laser frame.
                        mainTransform = GPSTransform.Multiply(frameTransform.Invert(), toolTransform);
                        this.laser.SetUserToolTransform(mainTransform.FrameOrientation, mainTransform.FrameTranslation);
                        this.DebugOutPutTransforms();
                    }
				    // If the frame is still moving but the tool reports it has stopped, the
				    // transform is recomputed and the laser stays paused.
				    laser.Paused = frameMoving || toolMoving;

				}
			} catch (Exception exc) {
				MessageBox.Show("Error: " + exc.Message);
			}

			vtkLog.Info("GPS Transform set");
		}
		#region Frame System
		/// <summary>
		/// Detaches from any previous frame resource first, so replacing it never leaves two
		/// handlers firing. Then it loads the current pose in radians and subscribes. Last, it
		/// sends the combined transform, unless the resource reports movement.
		/// </summary>
		public void SetUpFrameSystem(FrameResource frame) {
			try{
				if (this.laserFrameResource != null)
				{
					this.laserFrameResource.PropertyChanged -= new ChangedEventHandler(this.FrameSystemLocationChanged);
				}
				this.laserFrameResource = frame;
				FrameResourceContext trans = this.laserFrameResource.GetLocation();
				this.frameTransform.FrameRadianRotation = new Coord3D(trans.Rx,trans.Ry,trans.Rz);
				this.frameTransform.FrameTranslation = new Coord3D(trans.Tx,trans.Ty,trans.Tz);
				this.laserFrameResource.PropertyChanged += new ChangedEventHandler(this.FrameSystemLocationChanged);
				this.frameMoving = trans.Moving;
				this.SetMainTransform(trans.Moving);
			} catch (Exception excp) { MessageBox.Show("Error: " + excp.Message); }
		}
		/// <summary>
		/// Only the "Location" property is handled; other property changes are ignored.
		/// </summary>
		private void FrameSystemLocationChanged(IBindingSource sender, string propertyPath, EventArgs arguments) {
			try{
				if (propertyPath == "Location")
				{
					FrameResourceContext trans = this.laserFrameResource.GetLocation();
					frameTransform.FrameTranslation = new Coord3D(trans.Tx,trans.Ty,trans.Tz);
					frameTransform.FrameRadianRotation = new Coord3D(trans.Rx,trans.Ry,trans.Rz);
					this.frameMoving = trans.Moving;
					this.SetMainTransform(trans.Moving);
				}
			}catch (Exception exc) { MessageBox.Show("Error: " + exc.Message); }
		}
		#endregion
		#region Tool System
		/// <summary>
		/// Same sequence as SetUpFrameSystem, applied to the tool resource and toolTransform.
		/// </summary>
		public void SetUpToolSystem(FrameResource frame) {
			try{
				if (this.toolFrameResource != null)
				{
					this.toolFrameResource.PropertyChanged -= new ChangedEventHandler(this.ToolSystemLocationChanged);
				}
				this.toolFrameResource = frame;
				FrameResourceContext trans = this.toolFrameResource.GetLocation();
				this.toolTransform.FrameRadianRotation = new Coord3D(trans.Rx,trans.Ry,trans.Rz);
				this.toolTransform.FrameTranslation = new Coord3D(trans.Tx,trans.Ty,trans.Tz);
				this.toolFrameResource.PropertyChanged += new ChangedEventHandler(this.ToolSystemLocationChanged);
				this.toolMoving = trans.Moving;
				this.SetMainTransform(trans.Moving);
			} catch (Exception excp) { MessageBox.Show("Error: " + excp.Message); }
		}
		
		private void ToolSystemLocationChanged(IBindingSource sender, string propertyPath, EventArgs arguments) {
			try{
				if (propertyPath == "Location")
				{
					FrameResourceContext trans = this.toolFrameResource.GetLocation();
					
					Coord3D   lTranslation = new Coord3D(trans.Tx,trans.Ty,trans.Tz);
					Coord3D   lRotation    = new Coord3D(trans.Rx,trans.Ry,trans.Rz); 	
					// Updates only when the tool reports movement or its translation or rotation
					// differs from the stored value. An unchanged pose from a stationary tool is
					// skipped, and toolMoving is left as it was.
					if (trans.Moving || 
					    (new Coord3D(toolTransform.FrameTranslation) != lTranslation) ||
					    (new Coord3D(toolTransform.FrameRadianRotation) != lRotation)) {
                      
						toolTransform.FrameTranslation = new Coord3D(trans.Tx,trans.Ty,trans.Tz);
						toolTransform.FrameRadianRotation = new Coord3D(trans.Rx,trans.Ry,trans.Rz);
						
					    this.toolMoving = trans.Moving;
					    this.SetMainTransform(trans.Moving);
				    }			
				}
			} catch (Exception exc) { MessageBox.Show("Error: " + exc.Message); }
		}
		#endregion
		/// <summary>
		/// Removes both event subscriptions so the resources no longer call into this object; the
		/// laser itself is not touched.
		/// </summary>
		public void Dispose() {
			if (this.toolFrameResource != null)
			{
				this.toolFrameResource.PropertyChanged -= new ChangedEventHandler(this.ToolSystemLocationChanged);
			}
			if (this.laserFrameResource != null)
			{
				this.laserFrameResource.PropertyChanged -= new ChangedEventHandler(this.FrameSystemLocationChanged);
			}
		}
		public override string ToString()
		{
			// Needs Laser3D and its Laser2D to be set; it returns the 2D laser's name.
			return this.Laser3D.Laser2D.Name;
		}


        /// <summary>
        /// Logs translation, rotation in degrees and the three axis directions for the frame, tool
        /// and main transforms, in that order.
        /// </summary>
        private void DebugOutPutTransforms()
        {
            vtkLog.Debug("Frame Translation: " + this.frameTransform.FrameTranslation.ToString());
            vtkLog.Debug("Frame Rotation: " + this.frameTransform.FrameRotation.ToString());
            vtkLog.Debug("Frame TransForm: ");
            vtkLog.Debug(this.frameTransform.FrameXDirection.ToString());
            vtkLog.Debug(this.frameTransform.FrameYDirection.ToString());
            vtkLog.Debug(this.frameTransform.FrameZDirection.ToString());

            vtkLog.Debug("Tool Translation: " + this.toolTransform.FrameTranslation.ToString());
            vtkLog.Debug("Tool Rotation: " + this.toolTransform.FrameRotation.ToString());
            vtkLog.Debug("Tool TransForm: ");
            vtkLog.Debug(this.toolTransform.FrameXDirection.ToString());
            vtkLog.Debug(this.toolTransform.FrameYDirection.ToString());
            vtkLog.Debug(this.toolTransform.FrameZDirection.ToString());

            vtkLog.Debug("Main Translation: " + this.mainTransform.FrameTranslation.ToString());
            vtkLog.Debug("Main Rotation: " + this.mainTransform.FrameRotation.ToString());
            vtkLog.Debug("Main TransForm: ");

            vtkLog.Debug(this.mainTransform.FrameXDirection.ToString());
            vtkLog.Debug(this.mainTransform.FrameYDirection.ToString());
            vtkLog.Debug(this.mainTransform.FrameZDirection.ToString());
        }
	}
	#endregion
	#region Projected2DMenuForm
	// Description:
	// -----------------------------------------------
	// This form displays the given projected 2D menu
	// as a table from which the user can select one.
	// This way the user can find out what icons a 
	// projected 2D menu contains. The selection can
	// also be made from the screen which proves very
	// convenient when dealing with menues with more
	// than two icons.
	// -----------------------------------------------

	public class Projected2DMenuForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.ListView iconIDListView;
		private System.Windows.Forms.Button selectAndCloseButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.ColumnHeader selectionID;
		Obratec.CoreLaser.Projection.Projection2D.Controls.Menu2D activeMenu;
		ProjectorSet pSet;
		/// <summary>
		/// The chosen item name; it is empty until a pick is made, and callers read it after the
		/// dialog closes.
		/// </summary>
		public string selection;

		protected override void Dispose( bool disposing )
		{
			if( disposing && ( this.components != null ) )
			{
				this.components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MiraTro.Projected2DMenuForm));
			this.labelTitle = new System.Windows.Forms.Label();
			this.iconIDListView = new System.Windows.Forms.ListView();
			this.selectionID = new System.Windows.Forms.ColumnHeader();
			this.selectAndCloseButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelTitle
			// 
			this.labelTitle.AutoSize = true;
			this.labelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelTitle.Location = new System.Drawing.Point(12, 9);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(86, 16);
			this.labelTitle.TabIndex = 0;
			this.labelTitle.Text = "Menu Items";
			// 
			// iconIDListView
			// 
			this.iconIDListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
									this.selectionID});
			this.iconIDListView.FullRowSelect = true;
			this.iconIDListView.HideSelection = false;
			this.iconIDListView.Location = new System.Drawing.Point(12, 37);
			this.iconIDListView.Name = "iconIDListView";
			this.iconIDListView.Size = new System.Drawing.Size(209, 168);
			this.iconIDListView.TabIndex = 1;
			this.iconIDListView.UseCompatibleStateImageBehavior = false;
			this.iconIDListView.View = System.Windows.Forms.View.Details;
			this.iconIDListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.iconIDListView_MouseDoubleClick);
			// 
			// selectionID
			// 
			this.selectionID.Text = "Selection ID";
			this.selectionID.Width = 200;
			// 
			// selectAndCloseButton
			// 
			this.selectAndCloseButton.Location = new System.Drawing.Point(12, 216);
			this.selectAndCloseButton.Name = "selectAndCloseButton";
			this.selectAndCloseButton.Size = new System.Drawing.Size(118, 29);
			this.selectAndCloseButton.TabIndex = 2;
			this.selectAndCloseButton.Text = "Select And Close";
			this.selectAndCloseButton.UseVisualStyleBackColor = true;
			this.selectAndCloseButton.Click += new System.EventHandler(this.selectAndCloseButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(146, 216);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 29);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// Projected2DMenuForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(233, 261);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.selectAndCloseButton);
			this.Controls.Add(this.iconIDListView);
			this.Controls.Add(this.labelTitle);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Name = "Projected2DMenuForm";
			this.Text = "Projecting 2D Menu";
			this.TopMost = true;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Projected2DMenuForm_KeyDown);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Projected2DMenuForm_FormClosed);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Each menu item's name is both the row text and the row Tag. An exception while reading
		/// the menu is swallowed and leaves the rows added so far. EndUpdate runs in finally so the
		/// list always redraws. The Selected subscription lets a pick on the projected menu close
		/// this dialog.
		/// </summary>
		public Projected2DMenuForm(Obratec.CoreLaser.Projection.Projection2D.Controls.Menu2D menu, 
                                   ProjectorSet _pSet, string title)
		{
			// does Windows Form Designer stuff
			this.InitializeComponent();
			activeMenu = menu;
			pSet = _pSet;

			// update items listed in iconIDListView
			this.labelTitle.Text = title;
			this.selection = "";
			this.iconIDListView.BeginUpdate();
			this.iconIDListView.Items.Clear();
			try{
				for(int i = 0; i < menu.Count; ++i) {
					string s = menu[i].Name;
					ListViewItem item = this.iconIDListView.Items.Add(s);
					item.Tag = s;
				}
			}catch (Exception) {
			}
			finally {
				this.iconIDListView.EndUpdate();
			}

			// hook notification for selection events
			activeMenu.Selected += new EventHandler(this.OnMenuSelected);
		}

		/// <summary>
		/// Used by every button, key and projected-menu path. The null check lets the menu be
		/// detached and disposed only once, even though FormClosed repeats the same release.
		/// </summary>
		void ClearAndClose(bool dlgOK)
		{
			if( activeMenu != null ){
				activeMenu.Selected -= new EventHandler(this.OnMenuSelected);
				activeMenu.Dispose();
				activeMenu = null;
			}
			if (dlgOK) {
			// OK marks that selection holds a choice; Cancel leaves it as it was, normally empty.
			this.DialogResult = DialogResult.OK;
			}
			else {
			this.DialogResult = DialogResult.Cancel;
			}
			this.Close();
		}

		protected virtual void OnMenuSelected(object sender, EventArgs e)
		{
			// The sender is taken as the IMenu2D whose SelectedIconName holds the picked item.
			global::Obratec.CoreLaser.Projection.Projection2D.Controls.IMenu2D menu = sender as global::Obratec.CoreLaser.Projection.Projection2D.Controls.IMenu2D;
			this.selection = menu.SelectedIconName;
            ClearAndClose(true);
		}

		/// <summary>
		/// With no row selected the dialog stays open and asks for a choice; any exception here is
		/// swallowed.
		/// </summary>
		void selectAndCloseButton_Click(object sender, EventArgs e)
		{
			// Update the tag string
			try{
				if( iconIDListView.SelectedItems.Count > 0 )
				{
					selection = iconIDListView.SelectedItems[0].Tag as string;
					ClearAndClose(true);
				}
				else
				{
					MessageBox.Show("Please select a value to return.");
				}
			 } catch (Exception) { }
		}

		void cancelButton_Click(object sender, EventArgs e)
		{
			ClearAndClose(false);
		}

		void Projected2DMenuForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// The close box releases the menu as Cancel does; the buttons have released it already.
			if( activeMenu != null ){
				activeMenu.Selected -= new EventHandler(this.OnMenuSelected);
				activeMenu.Dispose();
				activeMenu = null;
			}
		}

		void Projected2DMenuForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Compares the key's name as text; KeyPreview, set in InitializeComponent, lets the
			// form see Escape before the focused control does.
			if (e.KeyCode.ToString() == "Escape")
			{
				ClearAndClose(false);	
			}
		}

		/// <summary>
		/// Double-clicking a row works like Select And Close.
		/// </summary>
		void iconIDListView_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try{
				if( iconIDListView.SelectedItems.Count > 0)
				{
					selection = iconIDListView.SelectedItems[0].Tag as string;
					ClearAndClose(true);
				}
				else {
					MessageBox.Show("Please select an ID to return.");
				}
			}  catch (Exception) {}
		}
	}
	#endregion
}
