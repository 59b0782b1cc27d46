namespace Obratec.Application.LaserEdge
{
	#region Using directives

	using System;
	using System.Collections;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;

	using Obratec.Coordinates;
	using Obratec.CoreLaser.Lasers;
	using Obratec.CoreLaser.Targets;
	using Obratec.License;
	using Obratec.Resources;
	using Obratec.Repository.XmlRepository;
	using Obratec.SimpleGraphics3D;
	using Obratec.SimpleGraphics3D.Helper;
	using Obratec.Presenter.ProjectionController.Synchronizers;
	using Obratec.Presenter.ProjectionController.TargetLocation;

	#endregion

	/// <summary>
	/// Main window of LaserEdge: shows the license status and, while licensed, the tool station in a property grid,
	/// and offers its jobs: new, open and save the tool station, synchronize it with the projectors, locate a target
	/// by hand, and view it in 3D.
	/// </summary>
	public class MainForm : Form
	{
		#region Fields - Private

		private ILicenseHandler _licenses;
		private bool _licensed;
		private string _fileName;
		private ToolStation.ToolStation _toolStation;
		private ResourceManager _laserManager;
		private ToolStationSynchronizer _synchronizer;
		private ToolPerspective.LaserTarget _locating;
		private ArrayList _gridObjects;

		private ToolStripMenuItem _newItem;
		private ToolStripMenuItem _openItem;
		private ToolStripMenuItem _saveItem;
		private ToolStripMenuItem _synchronizeItem;
		private ToolStripMenuItem _locateItem;
		private ToolStripMenuItem _viewItem;
		private ComboBox _objects;
		private PropertyGrid _grid;
		private ToolStripStatusLabel _licenseLabel;
		private ToolStripStatusLabel _messageLabel;

		#endregion

		#region Construction / Initialization

		/// <summary>
		/// Creates the main window.
		/// </summary>
		/// <param name="licenses">The licenses LaserEdge is run under.</param>
		/// <param name="fileName">A tool station file to open once licensed, or null for a new tool station.</param>
		public MainForm(ILicenseHandler licenses, string fileName)
		{
			this._licenses = licenses;
			this._fileName = fileName;
			this._gridObjects = new ArrayList();
			this.InitializeComponent();

			this._licenses.Changed += new LicensesChangedEventHandler(this.OnLicensesChanged);
			ToolStationSynchronizer.EventLoaded += new ToolStationSynchronizer.LoadedHandler(this.OnToolStationLoaded);
			this.UpdateLicense();
		}

		private void InitializeComponent()
		{
			ToolStripMenuItem file = new ToolStripMenuItem("&File");
			this._newItem = new ToolStripMenuItem("&New", null, new EventHandler(this.OnNew));
			this._openItem = new ToolStripMenuItem("&Open...", null, new EventHandler(this.OnOpen));
			this._saveItem = new ToolStripMenuItem("Save &As...", null, new EventHandler(this.OnSave));
			file.DropDownItems.AddRange(new ToolStripItem[] { this._newItem, this._openItem, this._saveItem,
				new ToolStripSeparator(), new ToolStripMenuItem("E&xit", null, new EventHandler(this.OnExit)) });
			ToolStripMenuItem projectors = new ToolStripMenuItem("&Projectors");
			this._synchronizeItem = new ToolStripMenuItem("&Synchronize", null, new EventHandler(this.OnSynchronize));
			this._locateItem = new ToolStripMenuItem("&Locate Target...", null, new EventHandler(this.OnLocate));
			projectors.DropDownItems.AddRange(new ToolStripItem[] { this._synchronizeItem, this._locateItem });
			ToolStripMenuItem view = new ToolStripMenuItem("&View");
			this._viewItem = new ToolStripMenuItem("&3D View", null, new EventHandler(this.OnView3D));
			view.DropDownItems.Add(this._viewItem);
			MenuStrip menu = new MenuStrip();
			menu.Items.AddRange(new ToolStripItem[] { file, projectors, view });

			this._objects = new ComboBox();
			this._objects.Dock = DockStyle.Top;
			this._objects.DropDownStyle = ComboBoxStyle.DropDownList;
			this._objects.SelectedIndexChanged += new EventHandler(this.OnObjectSelected);
			this._grid = new PropertyGrid();
			this._grid.Dock = DockStyle.Fill;

			StatusStrip status = new StatusStrip();
			this._licenseLabel = new ToolStripStatusLabel();
			this._messageLabel = new ToolStripStatusLabel();
			status.Items.AddRange(new ToolStripItem[] { this._licenseLabel, this._messageLabel });

			this.Controls.Add(this._grid);
			this.Controls.Add(this._objects);
			this.Controls.Add(menu);
			this.Controls.Add(status);
			this.MainMenuStrip = menu;
			this.ClientSize = new Size(640, 560);
			this.Text = "LaserEdge";
		}

		#endregion

		#region Properties - Public

		/// <summary>
		/// Gets the tool station shown.
		/// </summary>
		public ToolStation.ToolStation ToolStation { get { return this._toolStation; } }
		/// <summary>
		/// Gets the laser manager holding the projectors the tool station is synchronized with.
		/// </summary>
		public ResourceManager LaserManager { get { return this._laserManager; } }
		/// <summary>
		/// Gets the property grid showing the tool station.
		/// </summary>
		public PropertyGrid PropertyGrid { get { return this._grid; } }
		/// <summary>
		/// Gets the text of the status bar: the license status, then the last message.
		/// </summary>
		public string StatusText { get { return this._licenseLabel.Text + " " + this._messageLabel.Text; } }

		#endregion

		#region Methods - Public

		/// <summary>
		/// Builds a new tool station: a tool with four targets, one perspective on it with a laser mount holding a
		/// laser with an automatic cursor, the targets, and a clipper of two planes.
		/// </summary>
		public static ToolStation.ToolStation BuildToolStation()
		{
			Tool.Tool tool = new Tool.Tool();
			tool.Name = "Tool";
			tool.Units = Units.Millimeters;
			tool.Tolerance = 0.25;
			tool.Add(new Tool.ToolTarget("T1", 0, 0, 0));
			tool.Add(new Tool.ToolTarget("T2", 1000, 0, 0));
			tool.Add(new Tool.ToolTarget("T3", 1000, 800, 0));
			tool.Add(new Tool.ToolTarget("T4", 0, 800, 50));
			tool.LaserProjector = new LaserProjector("1");

			LaserMount.Laser laser = new LaserMount.Laser();
			laser.Name = "Laser 1";
			laser.SerialNumber = "1";
			LaserMount.AutomaticLaserCursor cursor = new LaserMount.AutomaticLaserCursor();
			cursor.Name = "Cursor";
			cursor.Location = new Coord2D(32768, 32768);
			laser.ProjectedCursor = cursor;
			LaserMount.LaserMount mount = new LaserMount.LaserMount();
			mount.Name = "Mount 1";
			mount.ActiveLaser = laser;

			ToolPerspective.ToolPerspective perspective = new ToolPerspective.ToolPerspective();
			perspective.PerspectiveName = "Perspective 1";
			perspective.LaserMount = mount;
			perspective.LaserProjector = tool.LaserProjector;
			foreach(Tool.ToolTarget toolTarget in tool) perspective.Targets.Add(new ToolPerspective.LaserTarget(toolTarget));

			ToolPerspective.ClippingPlane floor = new ToolPerspective.ClippingPlane();
			floor.Origin = new Coord3D(0, 0, -10);
			floor.Normal = new Coord3D(0, 0, 1);
			ToolPerspective.ClippingPlane wall = new ToolPerspective.ClippingPlane();
			wall.Origin = new Coord3D(1200, 0, 0);
			wall.Normal = new Coord3D(-1, 0, 0);
			ToolPerspective.ClippingBoundary boundary = new ToolPerspective.ClippingBoundary();
			boundary.Add(floor);
			boundary.Add(wall);
			ToolPerspective.ManualClipper clipper = new ToolPerspective.ManualClipper();
			clipper.ClipperName = "Clipper 1";
			clipper.ClipperID = "C1";
			clipper.Boundary = boundary;
			perspective.ManualClippers.Add(clipper);

			ToolStation.ToolStation station = new ToolStation.ToolStation();
			station.Name = "Tool Station";
			station.Tool = tool;
			station.Add(perspective);
			return station;
		}

		/// <summary>
		/// Shows a new tool station.
		/// </summary>
		public void NewModel()
		{
			this._fileName = null;
			this.ShowModel(BuildToolStation());
			this.Text = "LaserEdge";
		}

		/// <summary>
		/// Opens a tool station saved through the xml repository; its perspectives' targets refer to the tool's
		/// targets, as in a new one. A file that cannot be read is reported in a message box and the model open stays.
		/// </summary>
		public void OpenModel(string fileName)
		{
			ToolStation.ToolStation station;
			try
			{
				station = (ToolStation.ToolStation) new XmlRepository().Load(fileName);
			}
			catch(Exception error)
			{
				MessageBox.Show(this, "Cannot open " + fileName + ": " + error.Message, "Open", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			foreach(ToolPerspective.ToolPerspective perspective in station)
			{
				foreach(ToolPerspective.LaserTarget target in perspective.Targets) target.LinkToolTarget(station.Tool);
			}
			this.ShowModel(station);
			this._fileName = fileName;
			this.Text = "LaserEdge - " + Path.GetFileName(fileName);
			this._messageLabel.Text = "Opened " + fileName;
		}

		/// <summary>
		/// Saves the tool station through the xml repository.
		/// </summary>
		public void SaveModel(string fileName)
		{
			new XmlRepository().Save(this._toolStation, fileName);
			this._fileName = fileName;
			this.Text = "LaserEdge - " + Path.GetFileName(fileName);
			this._messageLabel.Text = "Saved " + fileName;
		}

		/// <summary>
		/// Synchronizes the tool station with the projectors its tool and perspectives name, found in a laser
		/// manager holding a stand-in projector for each.
		/// </summary>
		public ToolStationSynchronizer StartSynchronizers()
		{
			this.StopSynchronizers();
			this._laserManager = new ResourceManager();
			this.AddProjector(this._toolStation.Tool.LaserProjector);
			foreach(ToolPerspective.ToolPerspective perspective in this._toolStation) this.AddProjector(perspective.LaserProjector);

			this._synchronizer = new ToolStationSynchronizer(this._toolStation, this._laserManager);
			this._synchronizer.Initialize();
			this.EnableJobs();
			return this._synchronizer;
		}

		/// <summary>
		/// Locates a target by hand with the laser of its perspective: the prompt handler answers the prompt; when it
		/// answers OK, the laser projects its cursor for the user to drop on the target. The result shows in the
		/// status bar.
		/// </summary>
		public ManualTargetLocator LocateTarget(ToolPerspective.LaserTarget target, TargetPromptHandler prompt)
		{
			ToolPerspective.ToolPerspective perspective = this.PerspectiveOf(target);
			ManualTargetLocator locator = new ManualTargetLocator(perspective.LaserMount.ActiveLaser, target);
			locator.TargetPrompt += prompt;
			locator.Complete += new EventHandler(this.OnLocateComplete);
			this._locating = target;
			locator.Locate();
			return locator;
		}

		/// <summary>
		/// Opens the 3D view of the tool's targets, the lasers and the clip planes.
		/// </summary>
		public Form Open3DView()
		{
			Viewer3D viewer = new Viewer3D();
			viewer.Dock = DockStyle.Fill;
			viewer.BackColor = Color.White;
			foreach(Tool.ToolTarget toolTarget in this._toolStation.Tool)
			{
				MeshHelper mesh = new MeshHelper();
				mesh.Name = toolTarget.Name;
				mesh.Type = MeshType.Sphere;
				viewer.AddObject(new AutoMesh(mesh));
			}
			foreach(ToolPerspective.ToolPerspective perspective in this._toolStation)
			{
				if(perspective.LaserMount != null && perspective.LaserMount.ActiveLaser != null)
				{
					MeshHelper mesh = new MeshHelper();
					mesh.Name = perspective.LaserMount.ActiveLaser.Name;
					mesh.Type = MeshType.Box;
					viewer.AddObject(new AutoMesh(mesh));
				}
				foreach(ToolPerspective.ManualClipper clipper in perspective.ManualClippers)
				{
					for(int index = 0; index < clipper.Boundary.ClippingPlanes.Length; index++)
					{
						PlaneHelper plane = new PlaneHelper();
						plane.Name = clipper.ClipperName + " " + (index + 1);
						plane.Location = clipper.Boundary[index].Origin;
						plane.Normal = clipper.Boundary[index].Normal;
						viewer.AddObject(new Obratec.SimpleGraphics3D.ClipPlane(plane));
					}
				}
			}

			Form view = new Form();
			view.Text = "3D View - " + this._toolStation.Name;
			view.Controls.Add(viewer);
			new SimpleMouseInterpretor(viewer, viewer);
			view.Show(this);
			return view;
		}

		#endregion

		#region Methods - Protected

		/// <summary>
		/// Stops following the licenses and the projectors.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			this._licenses.Changed -= new LicensesChangedEventHandler(this.OnLicensesChanged);
			ToolStationSynchronizer.EventLoaded -= new ToolStationSynchronizer.LoadedHandler(this.OnToolStationLoaded);
			this.StopSynchronizers();
			base.OnClosed(e);
		}

		#endregion

		#region Methods - Private

		/// <summary>
		/// Shows the license status; LaserEdge's jobs are offered only while licensed.
		/// </summary>
		private void UpdateLicense()
		{
			this._licensed = this._licenses.IsLicensed(Program.LicenseId);
			this._licenseLabel.Text = this._licensed ? "Licensed." : "Not licensed: no LaserEdge license on a HASP key.";
			this._newItem.Enabled = this._licensed;
			this._openItem.Enabled = this._licensed;
			this._objects.Enabled = this._licensed;
			this._grid.Enabled = this._licensed;
			if(this._licensed && this._toolStation == null)
			{
				if(this._fileName != null) this.OpenModel(this._fileName);
				else this.NewModel();
			}
			this.EnableJobs();
		}

		private void EnableJobs()
		{
			this._saveItem.Enabled = this._licensed && this._toolStation != null;
			this._synchronizeItem.Enabled = this._licensed && this._toolStation != null;
			this._viewItem.Enabled = this._licensed && this._toolStation != null;
			this._locateItem.Enabled = this._licensed && this._synchronizer != null;
		}

		private void ShowModel(ToolStation.ToolStation station)
		{
			this.StopSynchronizers();
			this._toolStation = station;
			this._gridObjects.Clear();
			this._objects.Items.Clear();
			this.AddGridObject("Tool Station " + station.Name, station);
			this.AddGridObject("Tool " + station.Tool.Name, station.Tool);
			foreach(ToolPerspective.ToolPerspective perspective in station)
			{
				this.AddGridObject("Perspective " + perspective.PerspectiveName, perspective);
				if(perspective.LaserMount == null) continue;
				this.AddGridObject("Laser Mount " + perspective.LaserMount.Name, perspective.LaserMount);
				LaserMount.Laser laser = perspective.LaserMount.ActiveLaser;
				if(laser == null) continue;
				this.AddGridObject("Laser " + laser.Name, laser);
				if(laser.ProjectedCursor != null) this.AddGridObject("Cursor " + laser.ProjectedCursor.Name, laser.ProjectedCursor);
			}
			this._objects.SelectedIndex = 0;
			this.EnableJobs();
		}

		private void AddGridObject(string text, object value)
		{
			this._objects.Items.Add(text);
			this._gridObjects.Add(value);
		}

		private void StopSynchronizers()
		{
			if(this._synchronizer == null) return;
			this._synchronizer.Dispose();
			this._synchronizer = null;
			this.EnableJobs();
		}

		/// <summary>
		/// Registers a stand-in projector (stubs/Obratec) under the name of the projector the model uses.
		/// </summary>
		private void AddProjector(LaserProjector modelProjector)
		{
			if(this._laserManager.ResourceObject(modelProjector.FullName) != null) return;
			LaserProjector projector = new LaserProjector(modelProjector.SerialNumber);
			projector.FullName = modelProjector.FullName;
			this._laserManager.Register(projector.FullName, projector);
		}

		private ToolPerspective.ToolPerspective PerspectiveOf(ToolPerspective.LaserTarget target)
		{
			foreach(ToolPerspective.ToolPerspective perspective in this._toolStation)
			{
				if(perspective.Targets.Contains(target)) return perspective;
			}
			return null;
		}

		private void OnLicensesChanged(object sender, EventArgs e)
		{
			if(this.IsHandleCreated) this.BeginInvoke(new MethodInvoker(this.UpdateLicense));
		}

		private void OnToolStationLoaded(object source, EventArgs args)
		{
			if(source == this._synchronizer)
				this._messageLabel.Text = "Synchronized with " + string.Join(", ", this._laserManager.Available) + ".";
		}

		private void OnObjectSelected(object sender, EventArgs e)
		{
			this._grid.SelectedObject = this._objects.SelectedIndex < 0 ? null : this._gridObjects[this._objects.SelectedIndex];
		}

		private void OnNew(object sender, EventArgs e)
		{
			this.NewModel();
		}

		private void OnOpen(object sender, EventArgs e)
		{
			using(OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = "Tool stations (*.xml)|*.xml|All files (*.*)|*.*";
				if(dialog.ShowDialog(this) == DialogResult.OK) this.OpenModel(dialog.FileName);
			}
		}

		private void OnSave(object sender, EventArgs e)
		{
			using(SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Filter = "Tool stations (*.xml)|*.xml|All files (*.*)|*.*";
				dialog.FileName = this._fileName;
				if(dialog.ShowDialog(this) == DialogResult.OK) this.SaveModel(dialog.FileName);
			}
		}

		private void OnExit(object sender, EventArgs e)
		{
			this.Close();
		}

		private void OnSynchronize(object sender, EventArgs e)
		{
			this.StartSynchronizers();
		}

		/// <summary>
		/// Locates the target selected in the grid, or else the first target of the first perspective.
		/// </summary>
		private void OnLocate(object sender, EventArgs e)
		{
			GridItem item = this._grid.SelectedGridItem;
			ToolPerspective.LaserTarget target = item != null ? item.Value as ToolPerspective.LaserTarget : null;
			if(target == null) target = this._toolStation[0].Targets[0];
			this.LocateTarget(target, new TargetPromptHandler(this.OnTargetPrompt));
		}

		private void OnTargetPrompt(object sender, TargetPromptEventArgs e)
		{
			e.Response = MessageBox.Show(this, "Move the laser cursor onto target " + e.TargetName + " and drop it there.",
				"Locate Target", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
		}

		private void OnLocateComplete(object sender, EventArgs e)
		{
			TargetPromptEventArgs result = e as TargetPromptEventArgs;
			if(result != null && result.Located)
				this._messageLabel.Text = "Target " + this._locating.Name + " located at " + result.Position + ".";
			else
				this._messageLabel.Text = "Target " + this._locating.Name + " not located.";
			this._grid.Refresh();
		}

		private void OnView3D(object sender, EventArgs e)
		{
			this.Open3DView();
		}

		#endregion
	}
}
