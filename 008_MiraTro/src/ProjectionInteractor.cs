/*
 * Wraps a laser manager that finds projectors through a parallel-port driver and, optionally,
 * multicast, and groups leased projectors into display contexts for calibration, drift checking
 * and projection. ConnectLaserManager must run first: it builds the manager and starts the search,
 * and the manager's Resources.Available notifications then keep the list of available serials
 * current. AddDisplayContext leases the named projectors, wraps them as 3D lasers in a
 * ProjectorSet and appends it to ProjSets. Nearly every later public method finds that set again
 * by its projector list through IdentifyDisplayContext and forwards the call. Results come back as
 * bool or int codes, with some failures also shown in message boxes, and ShutDown releases sets,
 * leases and the manager in turn.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Soap;

using Obratec.Connections;
using Obratec.Connections.Network;
using Obratec.Connections.Parallel;

using Obratec.DataBinding;

using Obratec.Resources;
using Obratec.CoreLaser;
using Obratec.CoreLaser.Lasers;
using Obratec.CoreLaser.Lasers.ParallelProjectors;
using Obratec.CoreLaser.Lasers.ParallelProjectors.GalvoTiming.DynamicTiming.Processing;

using Obratec.CoreLaser.Projection;
using Obratec.CoreLaser.Projection.Clipping;

using Obratec.CoreLaser.Calibration;
using Obratec.Coordinates;

using Obratec.PersistedProjectors;
using Obratec.Connections.Multicast;
using Obratec.CoreLaser.Projection.Projection3D;


namespace MiraTro
{
    /// <summary>
    /// The context index returned by AddDisplayContext is a position in ProjSets, so it stays valid
    /// only until RemoveDisplayContext removes an earlier set.
    /// </summary>
    public class ProjectionInteractor     
    {
        /// <summary>
        /// Result codes for the auto-focus methods, returned cast to int, so with default numbering
        /// success is 0, notSupported 1, outOfRange 2 and hardwareProblem 3; a context or projector
        /// that cannot be found is also reported as hardwareProblem.
        /// </summary>
        public enum autoFocus
        {
            success,
            notSupported,
            outOfRange,
            hardwareProblem
        };

        /// <summary>
        /// Raised with true by SetupDisplayContext after a set's Setup succeeds.
        /// </summary>
        public event ReadyHandler ReadyEvent;
        /// <summary>
        /// Raised with the new count of available projectors each time the manager reports
        /// Resources.Available.
        /// </summary>
        public event ProjectionStatusHandler OnProjectionStatusChange;
        /// <summary>
        /// Raised with the numeric ID parsed from a set's name whenever that set reports a change
        /// to DistributedLists.
        /// </summary>
        public event DisplayListChangeHandler OnProjectionDone;
        /// <summary>
        /// Raised only through SendCalPtsUp, which passes the context and projector IDs through
        /// unchanged.
        /// </summary>
        public event CalPtsSentHandler OnCalPtsSent;

        /// <summary>
        /// Serial numbers, as strings, of projectors the manager currently reports; kept in step by
        /// ManagerPropertyChanged and read by the availability and lease-all methods.
        /// </summary>
        private ArrayList availableLasers = new ArrayList();
        /// <summary>
        /// ProjectorSet objects, one per display context; a set's position here is the context
        /// index used by the index-based getters and returned by AddDisplayContext.
        /// </summary>
        private ArrayList ProjSets = new ArrayList();
        /// <summary>
        /// Created once by ConnectLaserManager and null until then, which Dispose checks before
        /// touching it.
        /// </summary>
        private LaserManager manager;
        private bool alreadyConnected = false;
        /// <summary>
        /// 3D lasers leased by LeaseAllAvailableProjectors; they belong to no display context and
        /// are released only in Dispose.
        /// </summary>
        private ArrayList allProjectorLeases = new ArrayList();

        /// <summary>
        /// Ignores the result of ConnectLaserManager, so it reports true even when that setup
        /// returns false.
        /// </summary>
        public bool ConnectAndInitialize(bool allowNetworkProjectors)
        {
            ConnectLaserManager(allowNetworkProjectors);
            return true;
        }


        /// <summary>
        /// Builds the laser manager in a fixed order: pick the resource folder, find a local IP
        /// address, create the manager, optionally add multicast, then attach the parallel-port
        /// driver and start searching. Each step returns false on an exception. This must succeed
        /// before any lease or context method is used, because those call through manager.
        /// </summary>
        public bool ConnectLaserManager(bool allowNetworkProjectors)
        {
            // Once the manager has been created the flag stays set, so a repeated call returns
            // true at once without repeating the multicast or parallel setup.
            if (alreadyConnected)
            {
                return true;
            }
            // Defaults to the working directory when the fixed data folder does not exist.
            string resourcePath = ".";
            try
            {
                string filePath = @"C:\ILS Data";

                if (System.IO.Directory.Exists(filePath))
                {
                    resourcePath = filePath;
                }
            }
            catch (Exception)
            {
                return false;
            }

            string address = string.Empty;
            try
            {
                //set the multicast connection information
                NetworkConnectionInfo[] networkConnections = Obratec.Connections.NetworkConnectionInfo.GetInfo();

                // Only the first network connection is used; an empty array throws, which the
                // catch turns into false. When that connection has no address, address stays empty
                // and is passed on as is.
                NetworkConnectionInfo netConnection = networkConnections[0];
                if (netConnection != null)
                {
                    if (netConnection.IPAddresses.Length > 0)
                    {
                        address = netConnection.IPAddresses[0];
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            manager = new PersistedLaserManager(resourcePath, address);
            // Subscribing here, before BeginSearch below, means the first Resources.Available
            // report is already routed to ManagerPropertyChanged.
            manager.PropertyChanged += new ChangedEventHandler(manager_PropertyChanged);
            // Set before the optional steps, so a failure below still leaves this instance marked
            // as connected.
            alreadyConnected = true;

            try
            {
                string multicastAddressString = "225.0.1.2";
                int multicastPort = 49490;
                // Network projectors are looked for only when the caller allows them, through a
                // multicast connection bound to the local address found above.
                if (allowNetworkProjectors)
                {
                    manager.MulticastConnections.Add(new MulticastConnection(address, multicastAddressString, multicastPort));
                }
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                string parallelPortString = "LPT1";

                try
                {
                    // Parses the port name into the Address enum ignoring case, then casts it to
                    // short for the ParallelConnection constructor.
                    ParallelConnection parallelConnection = new ParallelConnection((short)Enum.Parse(typeof(Obratec.Connections.Parallel.Address), parallelPortString, true));
                    manager.LaserDrivers.Add(new ParallelLaserDriver(parallelConnection));
                    // Starts discovery; projectors appear in availableLasers later through the
                    // Resources.Available notification, not on return of this call.
                    manager.BeginSearch(true);
                }
                catch (Exception)
                {
                    // A port name not in the Address enum, or a driver that fails to build, ends
                    // setup with false after the manager already exists.
                    return false;
                }

            }
            catch(Exception)
            {
                MessageBox.Show("No \"parallelPort\" option specified in configuration file.");
                return false;
            }
            return true;
        
        }

        /// <summary>
        /// Adapter from the manager's ChangedEventHandler signature; the event arguments are
        /// dropped.
        /// </summary>
        void manager_PropertyChanged(IBindingSource sender, string propertyPath, EventArgs arguments)
        {
            ManagerPropertyChanged(sender, propertyPath);
        }

        /// <summary>
        /// Syncs availableLasers with the manager's list in two passes: append serials not yet
        /// held, then remove held serials absent from the new list. For example, held {A, B} and
        /// reported {B, C} becomes {A, B, C} and then {B, C}, so surviving entries keep their order
        /// and new ones go to the end. Other property paths are ignored.
        /// </summary>
        private void ManagerPropertyChanged(IBindingSource sender, string propertyPath)
        {
            if (propertyPath == "Resources.Available")
            {
                // Read by path through the binding source's indexer and taken as a string array.
                string[] projectors = sender["Resources.Available"] as string[];
                foreach (string v in projectors)
                {
                    if (!availableLasers.Contains(v))
                    {
                        availableLasers.Add(v);
                    }
                }
                {
                    // Iterates a copied array rather than availableLasers itself, so removing
                    // entries inside the loop does not disturb the enumeration.
                    string[] checker = GetAvailableProjectors();
                    bool foundMatch;
                    foreach (string v in checker)
                    {
                        foundMatch = false;
                        foreach (string w in projectors)
                        {
                            if (v == w)
                            {
                                foundMatch = true;
                                break;
                            }
                        }
                        if (!foundMatch)
                            availableLasers.Remove(v);
                    }
                }

                // Fires after both passes, so listeners see the final count.
                FireProjectionStatusChangedEvent();
            }
        }

        public int GetNumberofAvailableProjectors()
        {
            return availableLasers.Count;
        }

        /// <summary>
        /// Copies into a new array, so changes made by a caller to the result do not reach the
        /// stored list.
        /// </summary>
        public string[] GetAvailableProjectors()
        {
            String[] lasers = new String[availableLasers.Count];
            for (int i = 0; i < availableLasers.Count; i++)
            {
                lasers[i] = availableLasers[i] as string;
            }
            return lasers;
        }

        /// <summary>
        /// Finds the first set whose name, with surrounding square brackets trimmed, equals
        /// contextName; a set named [12] matches contextName 12. frameName is reset to an empty
        /// string first, so it is empty whenever false is returned.
        /// </summary>
        public bool GetProjectorParentFrameName(string contextName, string projectorSerial, ref string frameName)
        {
            frameName = "";
            for (int i = 0; i < ProjSets.Count; i++)
            {
                ProjectorSet projectorSet = ProjSets[i] as ProjectorSet;
                string name = projectorSet.name;
                //remove the '[' and ']' on either side of the context name.
                name = name.TrimStart('[');
                name = name.TrimEnd(']');

                if (name == contextName)
                {
                    frameName = projectorSet.GetParentFrameName(projectorSerial);
                    return true;
                }
            }
            return false;
        }

        public int GetNumberOfContexts()
        {
            return ProjSets.Count;
        }

        /// <summary>
        /// No bounds check: an idx outside ProjSets throws, and otherwise the method always returns
        /// true.
        /// </summary>
        public bool GetContextName(int idx, ref string name)
        {
            ProjectorSet projectorSet = ProjSets[idx] as ProjectorSet;
            name = projectorSet.name;

            return true;
        }

        /// <summary>
        /// idx is a position in ProjSets, as returned by AddDisplayContext; an index outside the
        /// list throws.
        /// </summary>
        public int GetNumberOfProjectorsInProjectorSet(int idx)
        {
            ProjectorSet projectorSet = ProjSets[idx] as ProjectorSet;
            return projectorSet.Count;
        }

        public String[] GetProjectorNamesFromProjSet(int idx)
        {
            ProjectorSet projectorSet = ProjSets[idx] as ProjectorSet;
            return projectorSet.GetProjectorNames();
        }

        public int GetProjectorIndexFromName(String name)
        {
            return -1;
        }

        /// <summary>
        /// True only when every serial is in availableLasers; stops at the first missing one. An
        /// empty array yields true. Comparison is exact and case-sensitive.
        /// </summary>
        public bool AreTheseProjectorsAvailable(string[] projectorsToCheck)
        {
            bool foundit = false;

            foreach (string str in projectorsToCheck)
            {
                foundit = false;
                for (int i = 0; i < availableLasers.Count; i++)
                {
                    string tmp = availableLasers[i] as string;
                    if (str == tmp)
                    {
                        foundit = true;
                        break;
                    }
                }
                if (!foundit)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Thread.Sleep(0) gives up the rest of the current time slice to other ready threads; it
        /// does not pump window messages.
        /// </summary>
        private void ProcessWaitingMessages()
        {
            Thread.Sleep(0);
        }

        /// <summary>
        /// Leases each serial through the manager; when a lease comes back null the user chooses by
        /// message box whether to retry once, skip that serial or stop. Each lease must be a
        /// ParallelProjector; any other type fails the cast, is reported and skipped. The 2D leases
        /// are then wrapped as Laser3D objects and appended to leasedLasers, which must already
        /// exist and is not cleared. Returns false when the user stops, when nothing was leased, or
        /// on an unexpected exception, in which case the leases gathered so far are disposed.
        /// </summary>
        public bool LeaseLasers(string[] serials, ref ArrayList leasedLasers)
        {
            ArrayList leases = new ArrayList();
            try
            {
                foreach (string str in serials)
                {
                    // manager is null until ConnectLaserManager has run; a call before then throws
                    // and ends in the outer catch.
                    ILaser2D laser = manager.Lease(str) as ILaser2D;
                    if (laser == null)
                    {
                        if (MessageBox.Show(string.Format("Leasing Laser {0} failed.\nDo you want to try again?", str),
                            "Laser Lease Error", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        {
                            // Declining the retry gives a second choice: carry on with the
                            // remaining serials or stop leasing.
                            if (MessageBox.Show("Do you want to continue?",
                                "Laser Lease Error", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                                return false;
                            continue;
                        }

                        laser = manager.Lease(str) as ILaser2D;
                        if (laser == null)
                        {
                            if (MessageBox.Show(string.Format("Leasing Laser {0} failed again.\nDo you want to continue?", str),
                                "Laser Lease Error", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                                return false;
                            continue;
                        }
                    }

                    try
                    {
                        // A direct cast, so a laser of another type throws InvalidCastException
                        // and the inner catch skips it without adding it.
                        ParallelProjector pj = (ParallelProjector)laser;
                        // When this is the only instance, the allowed user count is set to 20;
                        // LeaseAllAvailableProjectors uses 2 for the same case.
                        if (pj.Instances == 1)
                            pj.MaxUsers = 20;
                    
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(string.Format("LeaseLasers exception caught. message: " + ex.Message), "Error Leasing Laser", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        continue;
                    }

                    leases.Add(laser);
                }
                // If every serial was skipped, nothing is converted and false is returned.
                if (leases.Count <= 0)
                    return false;
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error Leasing Laser(s)", MessageBoxButtons.OK, MessageBoxIcon.Error);

                // Only leases already gathered are released here; the Laser3D conversion below has
                // not run yet.
                foreach (Resource res in leases)
                    res.Dispose();

                return false;
            }

            //Convert leases from ILaser2D to ILaser3D
            ILaser2D[] laser2Dleases = leases.ToArray(typeof(ILaser2D)) as ILaser2D[];
            for (int i = 0; i < laser2Dleases.Length; i++)
            {
                // CreateLocalObject builds a Laser3D around each 2D lease; ProjectorSet.AddRange
                // later takes these Laser3D objects.
                ILaser3D laser3d = (laser2Dleases[i].CreateLocalObject(typeof(Laser3D), laser2Dleases[i])) as Laser3D;
                leasedLasers.Add(laser3d as Laser3D);
            }
            return true;
        }

        /// <summary>
        /// Leases every serial currently listed as available without prompting; null leases are
        /// skipped silently. Unlike LeaseLasers, a failed ParallelProjector cast is swallowed and
        /// the laser is still kept, with MaxUsers set to 2 when it is the sole instance. The
        /// resulting Laser3D objects go into allProjectorLeases rather than a display context and
        /// are released only by Dispose.
        /// </summary>
        public bool LeaseAllAvailableProjectors()
        {
            ArrayList leases = new ArrayList();
            try
            {
                // Snapshot of availableLasers, so the loop is not affected if the list changes
                // while leasing.
                string[] lasers = new String[availableLasers.Count];
                for (int i = 0; i < availableLasers.Count; i++)
                {
                    lasers[i] = availableLasers[i] as string;
                }
                foreach (string str in lasers)
                {
                    ILaser2D laser = manager.Lease(str) as ILaser2D;
                    if (laser != null)
                    {
                        try
                        {
                            ParallelProjector pj = (ParallelProjector)laser;
                            if (pj.Instances == 1)
                                pj.MaxUsers = 2;
                        }
                        catch (Exception)
                        {
                        }
                        leases.Add(laser);
                    }
                }
                if (leases.Count <= 0)
                    return false;
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error Leasing Laser", MessageBoxButtons.OK, MessageBoxIcon.Error);
                foreach (Resource res in leases)
                    res.Dispose();

                return false;
            }

            //Convert leases from ILaser2D to ILaser3D
            ILaser2D[] laser2Dleases = leases.ToArray(typeof(ILaser2D)) as ILaser2D[];
            for (int i = 0; i < laser2Dleases.Length; i++)
            {
                // Appends to the existing list, so repeated calls accumulate more leases.
                allProjectorLeases.Add(laser2Dleases[i].CreateLocalObject(typeof(Laser3D), laser2Dleases[i]));
            }
            return true;
        }

        /// <summary>
        /// Handles a ProjectorSet's PropertyChanged; only the DistributedLists path raises
        /// OnProjectionDone.
        /// </summary>
        void OnDisplayContextListChanged(IBindingSource sender, string propertyPath, EventArgs arguments)
        {
            ProjectorSet set = sender as ProjectorSet;
            string propPath;

            propPath = "DistributedLists";

            if (propertyPath == propPath)
            {
                // The ID comes from the set's name with brackets trimmed: a set named [7] gives 7.
                // A non-numeric name makes TryParse set ID to 0, and an empty trimmed name skips
                // parsing and also leaves 0.
                double ID = 0;
                // context name should be the ID number.
                string idText = set.name.Trim('[', ']');
                if (idText.Length > 0)
                {
                    double.TryParse(idText, out ID);
                }
                FireDisplayContextListChangedEvent(ID);
            }
        }

        private void FireReadyEvent()
        {
            // Copies the delegate first, so a handler removed between the null check and the call
            // cannot cause a null reference.
            ReadyHandler tempEvent = ReadyEvent;
            
            if (tempEvent != null)
            {
                tempEvent(true);
            }
        }

        private void FireProjectionStatusChangedEvent()
        {
            ProjectionStatusHandler tempEvent = OnProjectionStatusChange;
            if (tempEvent != null)
            {
                // Passes the count of available projectors, not their names.
                tempEvent(availableLasers.Count);
            }
        }

        private void FireDisplayContextListChangedEvent(double contextName)
        {
            DisplayListChangeHandler tempEvent = OnProjectionDone;

            if (tempEvent != null)
            {
                tempEvent(contextName);
            }
        }

        /// <summary>
        /// Only raises OnCalPtsSent; no projector state is touched.
        /// </summary>
        public void SendCalPtsUp(double contextName, double projectorID)
        {
            FireCalPtsSentEvent(contextName, projectorID);
           
        }

        private void FireCalPtsSentEvent(double contextID, double projectorID)
        {
            CalPtsSentHandler tempEvent = OnCalPtsSent;

            if (tempEvent != null)
            {
                tempEvent(contextID, projectorID);
            }
        }

        public void FireProjectorDriftCalFailedEvent(String contextName, String projectorName)
        {
        }

        //TARGET AND CALIBRATION FUNCTIONS
        public bool GetParameterSets(string[] projectors, int numProjectors, ref vtProjectorParams[] projParams)
        {
            // Locates the context by its projector list and hands projParams to that set to fill;
            // false when no set matches.
            int index = -1;
            bool found = IdentifyDisplayContext(projectors, numProjectors, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            return projectorSet.GetParameterSets(ref projParams);
        }

        /// <summary>
        /// Counterpart of GetParameterSets: the matching set receives the array to apply.
        /// </summary>
        public bool SetParameterSets(string[] projectorsInContext, int numProjectorsInContext, vtProjectorParams[] projParams)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            return projectorSet.SetParameterSets(projParams);
        }

        public void LoadLaserParameters(string serial, string paramFile)
        {

        }

        /// <summary>
        /// Reads a linearity table: the first line gives table size, offset and scale, then each
        /// following line gives a theoretical and an actual value. Both are mapped to galvo
        /// positions as (value minus offset) times scale plus CenterPosition, truncated to int;
        /// with offset 10, scale 2 and center 1000, a value of 15 becomes 1010. Any error,
        /// including a short or malformed file, is swallowed.
        /// </summary>
        void LoadLinearityData(LaserGalvo galvo, string filename)
        {
            //open stream
            try
            {
                using (StreamReader reader = new StreamReader(filename))
                {
                    // Matches runs such as 12, 3.5 or .25; a minus sign is not part of a match, so
                    // values are read as unsigned.
                    string pattern = @"(\d+\.?\d*|\.\d+)";	//floating point pattern
                    MatchCollection matches = Regex.Matches(reader.ReadLine(), pattern);

                    uint table_size = uint.Parse(matches[0].Value);
                    double offset = double.Parse(matches[1].Value);
                    double scale = double.Parse(matches[2].Value);

                    int[] x_raw = new int[table_size];
                    int[] y_raw = new int[table_size];

                    for (uint i = 0; i < table_size; ++i)
                    {
                        matches = Regex.Matches(reader.ReadLine(), pattern);
                        double theoretical = double.Parse(matches[0].Value);
                        double actual = double.Parse(matches[1].Value);

                        x_raw[i] = (int)((theoretical - offset) * scale + galvo.CenterPosition);
                        y_raw[i] = (int)((actual - offset) * scale + galvo.CenterPosition);
                    }

                    // Assigned only after every line parsed, so a failure part way through leaves
                    // the galvo's previous table in place.
                    galvo.LinearityTable = new LinearityTable(x_raw, y_raw, (int)galvo.MaximumPosition);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads a response table: the first line holds the entry count and a timing delay, then
        /// one position time per line. The ResponseTable receives a 6650 Hz rate and half the
        /// delay, so a delay of 40 gives 20. Unlike LoadLinearityData, errors are not caught, so a
        /// missing or malformed file throws to the caller.
        /// </summary>
        void LoadTimingData(LaserGalvo galvo, string filename)
        {
            //open stream
            using (StreamReader reader = new StreamReader(filename))
            {
                string pattern = @"(\d+\.?\d*|\.\d+)";	//floating point pattern
                MatchCollection matches = Regex.Matches(reader.ReadLine(), pattern);

                uint table_size = uint.Parse(matches[0].Value);
                double timing_delay = double.Parse(matches[1].Value);

                double[] positionTimes = new double[table_size];
                for (uint i = 0; i < table_size; ++i)
                {
                    // Each of these lines must hold exactly one number, parsed whole rather than
                    // through the regex.
                    positionTimes[i] = double.Parse(reader.ReadLine());
                }

                // Assume: lasers run at 6650Hz
                galvo.ResponseTable = new ResponseTable(positionTimes, 6650, (timing_delay / 2));
            }
        }

        /// <summary>
        /// Loads dynamic timing data chosen by file extension: .dyn files through
        /// DynamicTimingTable.Load, .xml files through SOAP deserialization. The check is
        /// case-sensitive, so any other extension, upper-case ones included, loads nothing.
        /// Exceptions are swallowed; the laser's DynTiming is replaced only when data was loaded,
        /// and the return value says whether it was.
        /// </summary>
        private bool LoadDynTimingData(ILaser2D laser, String filename)
        {
            Obratec.CoreLaser.Lasers.ParallelProjectors.GalvoTiming.DynamicTiming.Processing.DynTimingData timingData = null;
            try
            {
                //open stream
                if (filename.EndsWith(".dyn"))
                {
                    using (StreamReader reader = new StreamReader(filename))
                    {
                        timingData = DynamicTimingTable.Load(reader);
                    }
                }
                if (filename.EndsWith(".xml"))
                {
                    using (Stream reader = File.Open(filename, FileMode.Open))
                    {
                        SoapFormatter formatter = new SoapFormatter();
                        // The as cast yields null when the file holds another type, which then
                        // counts as a failed load.
                        timingData = formatter.Deserialize(reader) as Obratec.CoreLaser.Lasers.ParallelProjectors.GalvoTiming.DynamicTiming.Processing.DynTimingData;
                    }
                }
            }
            catch (Exception) { }

            if (timingData != null)
                laser.DynTiming = timingData;

            return (timingData != null);
        }

        bool VerifyValidPersistedParameters(String serial, ref String errString)
        {
            return true;
        }

        /// <summary>
        /// Returns the set's stored name as the context ID, brackets included if it has them.
        /// </summary>
        public bool GetContextID(string[] projectors, int numProjectors, ref string contextID)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectors, numProjectors, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            contextID = projectorSet.name;
            return true;
        }

        /// <summary>
        /// Creates a display context: leases the named projectors, wraps them in a new ProjectorSet
        /// with the given name and distributor, and appends it to ProjSets, returning its index or
        /// -1 on failure. It then routes each projector's change events to the set and, for
        /// projectorsWithFrames, adds a projector frame where none exists. Every projector starts
        /// with the parent frame name WORLD.
        /// </summary>
        public int AddDisplayContext(string[] projectors, string contextID, int numProjectors, bool overLapped, string[] projectorsWithFrames, int numProjectorsWithFrames, string[] framesForProjectors, int numFrames)
        {
            int contextIndex = -1;

            try
            {
                ArrayList arLeases = new ArrayList();
                // A user who skips serials while leasing gets a context with fewer projectors;
                // those serials then fail VerifyProjector below and are reported.
                if (!LeaseLasers(projectors, ref arLeases))
                    return -1;

                if (arLeases.Count <= 0)
                    return -1;

                ProjectorSet projectorSetItem = new ProjectorSet(this);

                projectorSetItem.name = contextID;

                // Only the 3D lasers converted in LeaseLasers go into the set.
                projectorSetItem.AddRange((arLeases.ToArray(typeof(Laser3D))) as Laser3D[]);
                // Subscribed before the set is stored, so DistributedLists changes reach
                // OnDisplayContextListChanged; RemoveDisplayContext and Dispose detach it again.
                projectorSetItem.PropertyChanged += new ChangedEventHandler(OnDisplayContextListChanged);

                // One entry per projector in the set, in the same order, read back by
                // GetProjectorParentFrameName.
                projectorSetItem.parentFrameNames = new string[projectorSetItem.Count];
                for (int i = 0; i < projectorSetItem.Count; i++)
                {
                    projectorSetItem.parentFrameNames[i] = "WORLD";
                }
                // overLapped picks the distributor; SetContextOverlappedMode can switch it later.
                if (!overLapped)
                {

                    projectorSetItem.Distributor = new NormalDisplayDistributor();
                }
                else
                {
                    projectorSetItem.Distributor = new OverlappedDisplayDistributor();
                }

                

                // ArrayList.Add returns the new element's position, which becomes the context
                // index.
                contextIndex = ProjSets.Add(projectorSetItem);
            }

            catch (Exception ex)
            {
                return -1;
            }



            DisplayContext dc = (ProjSets[contextIndex] as DisplayContext);
            ProjectorSet currentSet = (ProjSets[contextIndex] as ProjectorSet);

            // numProjectors must not exceed projectors.Length, or indexing throws with no
            // surrounding catch. Each member's PropertyChanged is routed to the set's
            // LaserChangedHandler through ChangedEventHandlerShim, and a failure for one projector
            // is ignored so the rest are still hooked.
            for (int i = 0; i < numProjectors; i++)
            {
                if (!currentSet.VerifyProjector(projectors[i]))
                    MessageBox.Show(String.Format("Projector {0} is not a member of this context.", projectors[i]), "Error Adding Model Change Event Handler");
                else
                {
                    try
                    {
                        ILaser3D laser3d = dc[projectors[i]];
                        laser3d.PropertyChanged += ChangedEventHandlerShim.Create(new ChangedEventHandler(currentSet.LaserChangedHandler));
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            for (int i = 0; i < numProjectorsWithFrames; i++)
            {
                if (!currentSet.VerifyProjector(projectorsWithFrames[i]))
                {
                    MessageBox.Show(String.Format("Projector {0} is not a member of this context.", projectorsWithFrames[i]), "Error Adding Frame");
                    continue;
                }

                try
                {
                    // Reaches the 2D laser through the Laser3D wrapper, because ProjectorFrame and
                    // AddFrame are on the 2D laser.
                    ILaser2D laser = (dc[projectorsWithFrames[i]] as Laser3D).Laser2D;
                    // Only projectors without a frame get one, so an existing frame and its
                    // transform are left alone.
                    if (laser.ProjectorFrame == null)
                    {
                        ILaserFrame qpFrame = laser.AddFrame();
                        // Identity transform: unit X, Y and Z axes with zero translation, applied
                        // as the starting user tool transform.
                        Transform startLocation = new Transform(new Coord3D(1, 0, 0), new Coord3D(0, 1, 0), new Coord3D(0, 0, 1), new Coord3D(0, 0, 0));
                        dc[projectorsWithFrames[i]].SetUserToolTransform(startLocation.Direction, startLocation.Translation);
                        qpFrame.PropertyChanged += ChangedEventHandlerShim.Create(new ChangedEventHandler(currentSet.FrameChangedHandler));
                    }
                }
                catch(Exception ex)
                {
                }
    }

            return contextIndex;
        }



        /// <summary>
        /// With an empty projector list every context is disposed and ProjSets cleared. Otherwise
        /// it keeps removing the first set that matches the list until none matches, so several
        /// contexts over the same projectors are all removed. Handlers are detached before each
        /// Dispose. Returns false if disposing throws, leaving the remaining sets in place.
        /// </summary>
        public bool RemoveDisplayContext(string[] projectors, int numProjectors)
        {
            ArrayList arrProjectors = new ArrayList();
            for (int i = 0; i < numProjectors; i++)
            {
                arrProjectors.Add(projectors[i]);
            }

            if (arrProjectors.Count <= 0) //remove all projector sets
            {
                try
                {
                    foreach (ProjectorSet set in ProjSets)
                    {
                        set.PropertyChanged -= OnDisplayContextListChanged;
                        set.Dispose();
                    }
                    ProjSets.Clear();
                }
                catch (Exception ex)
                {
                    return false;
                }
                return true;
            }

            bool found = true;
            while (found)
            {
                int index = -1;
                found = IdentifyDisplayContext(projectors, numProjectors, ref index);
                if (!found)
                    break;

                try
                {
                    ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
                    projectorSet.PropertyChanged -= OnDisplayContextListChanged;
                    projectorSet.Dispose();
                    // RemoveAt shifts later sets down, so context indexes handed out earlier for
                    // those sets drop by one.
                    ProjSets.RemoveAt(index);
                }
                catch (Exception ex)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Range-checked, unlike the index getters; ReadyEvent fires only when the set's Setup
        /// reports success.
        /// </summary>
        public bool SetupDisplayContext(int idx)
        {
            if (idx < 0 || idx >= ProjSets.Count)
                return false;

            ProjectorSet projectorSet = ProjSets[idx] as ProjectorSet;
            if (projectorSet.Setup())
            {
                FireReadyEvent();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the first numProjectors serials and returns the position of the first set whose
        /// Matches accepts them; index is left unchanged when nothing matches. What counts as a
        /// match, such as whether order matters, is decided by ProjectorSet.Matches.
        /// </summary>
        public bool IdentifyDisplayContext(string[] projectors, int numProjectors, ref int index)
        {
            ArrayList arrProjectors = new ArrayList();
            for (int i = 0; i < numProjectors; i++)
            {
                arrProjectors.Add(projectors[i]);
            }

            for (int i = 0; i < ProjSets.Count; i++)
            {
                ProjectorSet projectorSet = ProjSets[i] as ProjectorSet;
                if (projectorSet.Matches(arrProjectors))
                {
                    index = i;
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// This and the calibration methods that follow share one pattern: find the context by its
        /// projector list, return false if it is absent, otherwise forward the arguments to that
        /// ProjectorSet and return its result.
        /// </summary>
        public bool CalibrateProjectorsUsingILSPtSets(bool forceManualCal, string[] projectorsInContext,
																int numProjectorsInContext, string[] projectorsToCal,
																int numProjectorsToCal, ArrayList calPtSets,
																ArrayList calPtSetSizes, vtTransform[] xForms,
																ref ProjectorCal[] projCals)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;

            return projectorSet.CalibrateProjectorsUsingILSPtSets(forceManualCal, projectorsToCal, numProjectorsToCal, calPtSets, calPtSetSizes, xForms, ref projCals);
        }

        /// <summary>
        /// Forwards to AutoCalibrateUsingPts with per-projector point sets, transforms and cal
        /// files; projCals receives the results.
        /// </summary>
        public bool CalibrateProjectorsUsingPts(string[] projectorsInContext, int numProjectorsInContext, string[] projectorsToSet, int numProjectorsToSet, vtTransform[] xForms, ArrayList calPtSets, ArrayList calPtSetSizes, string[] obratecCalFiles, ref ProjectorCal[] projCals) 
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;

            return projectorSet.AutoCalibrateUsingPts(projectorsToSet, numProjectorsToSet, xForms, calPtSets, calPtSetSizes, obratecCalFiles, ref projCals);
        }

        /// <summary>
        /// Overload that hands one flat array of calibration points to the whole context.
        /// </summary>
        public bool CalibrateProjectorsUsingPts(string[] projectors, int numProjectors, vtCalPt[] calPts, int calPtSz)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectors, numProjectors, ref index);

            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            return (projectorSet.AutoCalibrateUsingPts(calPts, calPtSz));
        }

        public bool GetProjectorCalPtsAndModel(string[] projectorsInContext, int numProjectorsInContext, string projector, ref vtCalPt[] calPts, ref vtTransform xform)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;

            return projectorSet.GetProjectorCalPtsAndModel( projector, ref calPts, ref xform);
        }

        public bool CalibrateProjectorsUsingObratecCalFiles( string[] projectorsInContext, int numProjectorsInContext, string[] projectorsToSet, int numProjectorsToSet, string[] obratecCalFiles, bool forceManualCal)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;

            return projectorSet.CalibrateProjectorsUsingObratecCalFiles( projectorsToSet, numProjectorsToSet, obratecCalFiles, forceManualCal);
        }

        /// <summary>
        /// The expected-positions file name filled in by the form is discarded; only the result and
        /// saveiLScalPts reach the caller.
        /// </summary>
        public bool PopManualCalibrationForm(string[] projectorsInContext, int numProjectorsInContext, string serial, ref bool saveiLScalPts)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;

            string expectedPositionsFileName = "";

            return projectorSet.PopManualTargetLocationForm(serial, ref expectedPositionsFileName, ref saveiLScalPts);
        }

        public bool RemoveProjectorsDriftTargets(string[] projectorsInContext, int numProjectorsInContext, string serial)
        {
            int index = - 1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;

            return projectorSet.RemoveProjectorsDriftTargets(serial);
        }

        /// <summary>
        /// Sets the set's drift checker pause state directly and reports true whenever the context
        /// is found.
        /// </summary>
        public bool SetDriftCheckerPaused( string[] projectorsInContext, int numProjectorsInContext, bool pauseState)
        {
            int index  = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);

            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            projectorSet.DriftChecker.Paused = pauseState;

            return true;
        }

        public bool SetCalAndDriftTargets(string[] projectorsInContext, int numProjectorsInContext, string[] projectorsToSet, int numProjectorsToSet, ArrayList calPtSets, ArrayList calPtSetSizes)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            return projectorSet.SetCalAndDriftTargets(projectorsToSet, numProjectorsToSet, calPtSets, calPtSetSizes);
        }

        /// <summary>
        /// Refreshes calibration targets and then drift targets for every projector in the context,
        /// keyed by each laser's serial number; does nothing if no context matches.
        /// </summary>
        public void UpdateCalAndDriftTargetsUsingModel(string[] projectorsInContext, int numProjectorsInContext)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;

            for (int i = 0; i < projectorSet.Count; i++)
            {
                projectorSet.UpdateCalTargetsUsingModel(projectorSet[i].Laser2D.SerialNumber); 
                projectorSet.UpdateDriftTargetsUsingModel(projectorSet[i].Laser2D.SerialNumber);
            }
        }

        /// <summary>
        /// All four outputs come from the set; they keep their incoming values when no context
        /// matches.
        /// </summary>
        public bool GetProjectorStatus(string[] projectorsInContext, int numProjectorsInContext, string projectorToCheck, ref bool isModelValid, ref double temperature, ref double worstError, ref double laserOnTime)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return false;


            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;

            return projectorSet.GetProjectorStatus(projectorToCheck, ref isModelValid, ref temperature,
																																							ref worstError, ref laserOnTime);
        }

        public bool GetProjectorModelState(string[] projectorsInContext, int numProjectorsInContext, string projectorToCheck, ref bool isModelValid)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            return projectorSet.GetProjectorModelState(projectorToCheck, ref isModelValid);
        }

        /// <summary>
        /// Forwards the check and its statistics outputs; outPath goes to the set unchanged.
        /// </summary>
        public bool TargetCheck(string[] projectorsInContext, int numProjectorsInContext, string[] projectorsToCheck, int numProjectorsToCheck, 
            ArrayList chkPtSets, ArrayList chkPtSetSizes, int iterations, string outPath, ref double stdDev, ref double max, ref double cpk, ref string targId)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return false;
             
            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            return projectorSet.TargetCheck(projectorsToCheck, numProjectorsToCheck, chkPtSets, chkPtSetSizes, iterations, outPath, ref stdDev, ref max, ref cpk, ref targId);

        }
        
        /// <summary>
        /// autoUpdate is passed to the set's GetTransforms as is.
        /// </summary>
        public bool GetTransforms(string[] projectors, int numProjectors, ref vtTransform[] xForms, bool autoUpdate)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectors, numProjectors, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            return projectorSet.GetTransforms(ref xForms, autoUpdate);
        }

        /// <summary>
        /// Uses the same projector list both to find the context and as the projectors whose
        /// transforms are set.
        /// </summary>
        public bool SetTransforms(string[] projectors, int numProjectors, vtTransform[] xForms, bool forProjection)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectors, numProjectors, ref index);
            if (!found)
                return false;
            
            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            return projectorSet.SetTransforms(projectors, numProjectors, xForms, forProjection);
        }

        /// <summary>
        /// Overload that finds the context with one list and sets transforms only for
        /// projectorsToSet.
        /// </summary>
        public bool SetTransforms(string[] projectorsInContext, int numProjectorsInContext, string[] projectorsToSet, int numProjectorsToSet, vtTransform[] xForms, bool forProjection)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            return projectorSet.SetTransforms(projectorsToSet, numProjectorsToSet, xForms, forProjection);
        }

        /// <summary>
        /// Forwards to the set's BeginDisplayListUpdate; EndDisplayListUpdate below is its
        /// counterpart for the same projector list.
        /// </summary>
        public bool BeginDisplayListUpdate(string[] projectors, int numProjectors)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectors, numProjectors, ref index);
            if (found)
            {
                ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
                return projectorSet.BeginDisplayListUpdate();
            }
            else
                return false;
        }

        public bool EndDisplayListUpdate(string[] projectors, int numProjectors)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectors, numProjectors, ref index);
            if (found)
            {
                ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
                return projectorSet.EndDisplayListUpdate();
            }
            else
                return false;
        }

        /// <summary>
        /// Wraps all given polygons into one Object3D using the set's polygon error tolerance and
        /// adds it to the context's display list, optionally clearing the list first. An empty
        /// projector list means all currently available projectors, which must then match an
        /// existing context. The change is bracketed by BeginUpdate and EndUpdate, and any
        /// exception during it is reported as false.
        /// </summary>
        public bool AddPolygonsToDisplayList(string[] projectors, int numProjectors, ArrayList polygons, bool clearExistingList)
        {
            ArrayList arrProjectors = new ArrayList();
            for (int i = 0; i < numProjectors; i++)
            {
                arrProjectors.Add(projectors[i]);
            }
            if (arrProjectors.Count <= 0) //use all available projectors
            {
                // projectors is replaced too, because IdentifyDisplayContext below reads that
                // array with arrProjectors.Count as its length.
                projectors = GetAvailableProjectors();
                foreach (String str in projectors)
                {
                    arrProjectors.Add(str);
                }
            }

            ProjectorSet projectorSet;
            int index = -1;
            bool found = IdentifyDisplayContext(projectors, arrProjectors.Count, ref index);
            if (found)
                projectorSet = ProjSets[index] as ProjectorSet;
            else return false;

            // Every element of polygons must be an IPolygon3D or ToArray throws; this happens
            // before the try block, so the exception reaches the caller.
            IPolygon3D[] polys = polygons.ToArray(typeof(IPolygon3D)) as IPolygon3D[];
            Object3D newobjects = new Object3D(polys);
            newobjects.ErrorTolerance = projectorSet.polygonErrorTolerance;
            ArrayList list = new ArrayList(1);
            list.Add(newobjects);

            projectorSet.DisplayList.BeginUpdate();
            bool success = true;
            try
            {
                if (clearExistingList)
                    projectorSet.DisplayList.Clear();

                projectorSet.DisplayList.AddRange((list.ToArray(typeof(IObject3D)) as IObject3D[]));
            }

            catch (Exception ex)
            {
                success = false;
            }

            finally
            {
                // In finally so the display list always leaves update mode, even when Clear or
                // AddRange throws.
                projectorSet.DisplayList.EndUpdate();
            }

            return success;
        }

        /// <summary>
        /// Collects the polygons each projector in the context is drawing, from the set's
        /// DistributedLists keyed by serial number. Two passes run over the set: the first counts
        /// polygons to size the result, the second copies them in projector order. Projectors with
        /// an invalid model or no entry are skipped in both passes. An empty projector list, an
        /// unmatched context or a zero total all give an empty array.
        /// </summary>
        public IPolygon3D[] GetProjectedPolygonsFromDisplayList(string[] projectors, int numProjectors)
        {
            ArrayList arrProjectors = new ArrayList();
            for (int i = 0; i < numProjectors; i++)
            {
                arrProjectors.Add(projectors[i]);
            }

            IPolygon3D[] polys = new IPolygon3D[0];
            if (arrProjectors.Count <= 0)
                return polys;

            ProjectorSet projectorSet;
            int index = -1;
            bool found = IdentifyDisplayContext(projectors, numProjectors, ref index);
            if (found)
                projectorSet = ProjSets[index] as ProjectorSet;
            else return polys;

            IDictionary targetDictionary = projectorSet.DistributedLists;

            //figure out how many total polygons are expected;
            int totalNumberOfPolygons = 0;
            foreach (ILaser3D laser3d in projectorSet)
            {
                if (!(laser3d.Model.Valid))
                    continue;
                IObject3D[] objs = (targetDictionary[laser3d.Laser2D.SerialNumber] as IObject3D[]);
                if (objs == null)
                    continue;
                foreach (IObject3D o in objs)
                {
                    // Counts through ICollection; two objects of 3 and 2 polygons add 5. The fill
                    // loop below relies on enumeration yielding the same number.
                    totalNumberOfPolygons += ((ICollection)o).Count;
                }
            }
            if (totalNumberOfPolygons <= 0)
                return polys;

            IPolygon3D[] retPolys = new IPolygon3D[totalNumberOfPolygons];
            int finalIndex = 0;
            foreach (ILaser3D laser3d in projectorSet)
            {
                if (!(laser3d.Model.Valid))
                    continue;
                IObject3D[] objs = (targetDictionary[laser3d.Laser2D.SerialNumber] as IObject3D[]);
                if (objs == null)
                    continue;

                foreach (IObject3D o in objs)
                {
                    foreach (IPolygon3D poly in o)
                    {
                        retPolys[finalIndex] = poly;
                        finalIndex++;
                    }
                }
            }

            return retPolys;

        }

        public bool PauseProjection(string[] projectorsInContext, int numProjectorsInContext, string[] projectorsToPause, int numProjectorsToPause)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            return projectorSet.PauseProjection(projectorsToPause, numProjectorsToPause);
        }
        public bool ResumeProjection(string[] projectorsInContext, int numProjectorsInContext, string[] projectorsToResume, int numProjectorsToResume)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            return projectorSet.ResumeProjection(projectorsToResume, numProjectorsToResume);
        }
        /// <summary>
        /// Clears every context's display list, carrying on past failures; returns false if any set
        /// threw.
        /// </summary>
        public bool ClearAllProjection()
        {
            bool success = true;

            for (int i = 0; i < ProjSets.Count; i++)
            {
                try
                {
                    ProjectorSet projectorSet = ProjSets[i] as ProjectorSet;
                    projectorSet.ClearDisplayList();
                }
                catch (Exception ex)
                {
                    success = false;
                }
            }
            return success;

        }

        /// <summary>
        /// Silent when no context matches; there is no result to report.
        /// </summary>
        public void ClearDisplayList(string[] projectors, int numProjectors)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectors, numProjectors, ref index);
            if (found)
            {
                ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
                projectorSet.ClearDisplayList();
            }
        }

        /// <summary>
        /// Overload taking position and size as separate numbers; the next one places text by an
        /// origin and two points instead.
        /// </summary>
        public bool AddTextToDisplayList(string[] projectors, int numProjectors, string text, double xPos, double yPos, double xSize, double ySize, bool alwaysShowText)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectors, numProjectors, ref index);
            if (found)
            {
                ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
                return projectorSet.AddTextToDisplayList(text, xPos, yPos, xSize, ySize, alwaysShowText);
            }
            else return false;
        }

        public bool AddTextToDisplayList(string[] projectors, int numProjectors, string text, ICoord3D origin, ICoord3D xPoint, ICoord3D yPoint, bool alwaysShowText)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectors, numProjectors, ref index);
            if (found)
            {
                ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
                return projectorSet.AddTextToDisplayList(text, origin, xPoint, yPoint, alwaysShowText);
            }
            else return false;
        }

        /// <summary>
        /// The set's extra string output is discarded.
        /// </summary>
        public bool ShowTargetLocations(string[] projectorsInContext, int numProjectorsInContext, string[] projectorsToShow, int numProjectorsToShow, ArrayList ptSets, ArrayList ptSetSizes, bool showNames, vtTransform[] xForms)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            string dummy = "";
            return projectorSet.ShowTargetLocations(projectorsToShow, numProjectorsToShow, ptSets, ptSetSizes, showNames, xForms, ref dummy);
        }

        /// <summary>
        /// Iterates every entry of projectorsToShow; numProjectorsToShow is not read. Returns true
        /// whenever the context exists.
        /// </summary>
        public bool ShowProjectionArea(string[] projectorsInContext, int numProjectorsInContext, string[] projectorsToShow, int numProjectorsToShow, bool showCenterCross)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            foreach (String s in projectorsToShow)
            {
                projectorSet.ShowArea(s, showCenterCross);
            }
            return true;
        }

        /// <summary>
        /// selection receives the choice made through the set; simulation is passed through
        /// unchanged.
        /// </summary>
        public bool ProjectMenu(string[] projectorsInContext, int numProjectorsInContext, string projector, string menuFile, vtTransform xform, ref string selection, bool simulation)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            
            return projectorSet.ProjectMenu(projector, menuFile, xform, ref selection, simulation);
        }

        /// <summary>
        /// Checks membership first, showing a message box and returning false for a serial outside
        /// the context.
        /// </summary>
        public bool SetProjectorIgnorePoorPositionReference(string[] projectorsInContext, int numProjectorsInContext, string projectorToSet, bool ignorePoorPosRef)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            if (!projectorSet.VerifyProjector(projectorToSet))
            {
                MessageBox.Show(String.Format("Could not verify projector {0}.", projectorToSet), "Ignore Poor Position Reference error");
                return false;
            }

            return projectorSet.SetProjectorIgnorePoorPositionReference(projectorToSet, ignorePoorPosRef);
        }

        /// <summary>
        /// Replaces the distributor only when its type differs from the requested mode, so
        /// repeating a call keeps the current distributor object. A distributor of any other type
        /// is left as is, and true is still returned.
        /// </summary>
        public bool SetContextOverlappedMode(string[] projectors, int numProjectors, bool overLapped)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectors, numProjectors, ref index);
            if (found)
            {
                ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
                try
                {
                    if (overLapped)
                    {
                        if (projectorSet.Distributor is NormalDisplayDistributor)
                            projectorSet.Distributor = new OverlappedDisplayDistributor();
                    }
                    else
                    {
                        if (projectorSet.Distributor is OverlappedDisplayDistributor)
                            projectorSet.Distributor = new NormalDisplayDistributor();
                    }

                }
                catch (Exception ex)
                {
                    return false;
                }
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Passes separate drift intervals for projectors without and with frames to the set.
        /// </summary>
        public bool SetContextDriftIntervals(string[] projectors, int numProjectors, int nonFrameInterval, int frameInterval)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectors, numProjectors, ref index);
            if (found)
            {
                ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
                return projectorSet.SetContextDriftIntervals(nonFrameInterval, frameInterval);
            }
            else 
                return false;
        }

        /// <summary>
        /// The polygon, text and menu tolerances go to the set in that order.
        /// </summary>
        public bool SetContextProjectionTolerances(string[] projectors, int numProjectors, double polygonTol, double textTol, double menuTol)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectors, numProjectors, ref index);
            if (found)
            {
                ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
                return projectorSet.SetContextProjectionTolerances(polygonTol, textTol, menuTol);
            }
            else
                return false;
        }

        public bool SetContextDriftAndCalTolerances(string[] projectors, int numProjectors, double driftTol, double calTol)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectors, numProjectors, ref index);
            if (found)
            {
                ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
                return projectorSet.SetContextDriftAndCalTolerances(driftTol, calTol);
            }
            else
                return false;
        }

        public bool SetContextFineSearchOption(string[] projectors, int numProjectors, bool slowScan)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectors, numProjectors, ref index);
            if (found)
            {
                ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
                return projectorSet.SetContextFineSearchOption(slowScan);
            }
            else
                return false;
        }

        public bool SetContextTargetSearchParameters(string[] projectors, int numProjectors, double boxRadius, double estimatedDistance)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectors, numProjectors, ref index);
            if (found)
            {
                ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
                return projectorSet.SetContextTargetSearchParameters(boxRadius, estimatedDistance);
            }
            else
                return false;
        }

        /// <summary>
        /// Returns true whenever the context is found; the set's call gives no result.
        /// </summary>
        public bool SetContextIgnoreFailedAutoCal(string[] projectors, int numProjectors, bool ignoreFailedAutoCal)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectors, numProjectors, ref index);
            if (found)
            {
                ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
                projectorSet.SetContextIgnoreFailedAutoCal(ignoreFailedAutoCal);
                return true;
            }
            else
                return false;
        }


        public bool GetContextIgnoreFailedAutoCal(string[] projectors, int numProjectors, ref bool isInoreFailedAutoCal)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectors, numProjectors, ref index);
            if (found)
            {
                ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
                isInoreFailedAutoCal = projectorSet.GetContextIgnoreFailedAutoCal();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Turns each ClippingPlane in planeSets into its own single-plane boundary and
        /// ManualClipper, then adds all of them to the projector's 3D laser in one call. An empty
        /// list passes an empty clipper array.
        /// </summary>
        public bool SetProjectorClippingPlanes(string[] projectorsInContext, int numProjectorsInContext, string projectorToSet, ArrayList planeSets)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            if (!projectorSet.VerifyProjector(projectorToSet))
            {
                MessageBox.Show(String.Format("Could not verify projector {0}.", projectorToSet), "Clipping Plane Error");
                return false;
            }

            ManualClipper[] clipperArray = new ManualClipper[planeSets.Count];
            for (int i = 0; i < planeSets.Count; i++)
            {
                ClippingPlane plane = planeSets[i] as ClippingPlane;
                ClippingBoundary boundary = new ClippingBoundary();
                boundary.Add(plane);
                ManualClipper clipper = new ManualClipper(boundary);
                clipperArray[i] = clipper;
            }

            ILaser3D laser3d = projectorSet[projectorToSet];
            laser3d.AddManualClippers(clipperArray, true);
            return true;
        }

        /// <summary>
        /// Like SetProjectorClippingPlanes, but each plane is built from a Coord3D[] entry of
        /// planePtSets. planePtSetSizes needs at least as many entries, each a boxed int, since it
        /// is read by index and unboxed.
        /// </summary>
        public bool SetProjectorClippingPlanesWithPtSets(
																											string[] projectorsInContext,
																											int numProjectorsInContext,
																											string projectorToSet,
																											ArrayList planePtSets,
																											ArrayList planePtSetSizes)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return false;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            if (!projectorSet.VerifyProjector(projectorToSet))
            {
                MessageBox.Show(String.Format("Could not verify projector {0}.", projectorToSet), "Clipping Plane Error");
                return false;
            }

            ManualClipper[] clipperArray = new ManualClipper[planePtSets.Count];
            for (int i = 0; i < planePtSets.Count; i++) {
                int n = (int)planePtSetSizes[i];

                Coord3D[] crd = new Coord3D[n];
                  crd =  planePtSets[i] as Coord3D[];

                ClippingPlane plane = new ClippingPlane(crd);
                ClippingBoundary boundary = new ClippingBoundary();
                boundary.Add(plane);
                ManualClipper clipper = new ManualClipper(boundary);
                clipperArray[i] = clipper;
            }

            ILaser3D laser3d = projectorSet[projectorToSet];
            laser3d.AddManualClippers(clipperArray, true);

            return true;
        }

        /// <summary>
        /// Sets a projector's beam focus distance and reports an autoFocus code. If the current
        /// distance is already within tolerance, nothing moves and success is returned; otherwise
        /// the new distance is requested and the distance reported back is checked. With tolerance
        /// 0.05: current 3.00 and requested 3.02 differ by 0.02, so success without moving;
        /// requested 4.00 with 3.90 reported back differs by 0.10, so outOfRange.
        /// </summary>
        public int SetProjectorAutoFocusParams(string[] projectorsInContext, int numProjectorsInContext, string projectorToSet, double focalDistance, double tolerance)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return (int)autoFocus.hardwareProblem;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            if (!projectorSet.VerifyProjector(projectorToSet))
            {
                MessageBox.Show(String.Format("Could not verify projector {0}.", projectorToSet), "Clipping Plane Error");
                return (int)autoFocus.hardwareProblem;
            }

            ILaser3D laser3d = projectorSet[projectorToSet];
            ILaser2D projector = projectorSet[projectorToSet].Laser2D;
            IBeamAutoFocus bAF = projector.BeamAutoFocuser;

            double distance = focalDistance;
            double delta = tolerance;

            // Checked before the try, so a projector without auto focus gets notSupported rather
            // than hardwareProblem.
            if (!bAF.HasBeamAutoFocus)
                return (int)autoFocus.notSupported;

            try
            {
                double dist = bAF.GetBeamFocusDistance();
                if (Math.Abs(dist - distance) <= delta)
                {
                    // Stored on the set, where GetProjectorAutoFocusParams reads it.
                    projectorSet.autoFocusDistanceTolerance = delta;
                    return (int)autoFocus.success;
                }
                double newDist = bAF.SetBeamFocusDistance(distance);
                if (Math.Abs(newDist - distance) > delta)
                    return (int)autoFocus.outOfRange;
                else
                    return (int)autoFocus.success;
            }
            catch
            { //bad projector
                return (int)autoFocus.hardwareProblem;
            }
        }

        /// <summary>
        /// Reads the current focus distance from the hardware and the tolerance stored on the set,
        /// using the same codes as the setter; the ref values keep their incoming values on
        /// failure.
        /// </summary>
        public int GetProjectorAutoFocusParams(string[] projectorsInContext, int numProjectorsInContext, string projectorToSet, ref double focalDistance, ref double tolerance)
        {
            int index = -1;
            bool found = IdentifyDisplayContext(projectorsInContext, numProjectorsInContext, ref index);
            if (!found)
                return (int)autoFocus.hardwareProblem;

            ProjectorSet projectorSet = ProjSets[index] as ProjectorSet;
            if (!projectorSet.VerifyProjector(projectorToSet))
            {
                MessageBox.Show(String.Format("Could not verify projector {0}.", projectorToSet), "Clipping Plane Error");
                return (int)autoFocus.hardwareProblem;
            }

            ILaser3D laser3d = projectorSet[projectorToSet];
            ILaser2D projector = projectorSet[projectorToSet].Laser2D;
            IBeamAutoFocus bAF = projector.BeamAutoFocuser;

            if (!bAF.HasBeamAutoFocus)
                return (int)autoFocus.notSupported;

            try
            {
                focalDistance = bAF.GetBeamFocusDistance();
                tolerance = projectorSet.autoFocusDistanceTolerance;
            }
            catch
            { //bad projector
                return (int)autoFocus.hardwareProblem;
            }

            return (int)autoFocus.success;
        }

        /// <summary>
        /// Releases in dependency order: display contexts first with their handlers detached, then
        /// the lease-all leases, then the manager's handler, drivers, multicast connections and
        /// finally the manager. When the manager was never created the method stops after the
        /// leases.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (ProjectorSet set in ProjSets)
                {
                    set.PropertyChanged -= OnDisplayContextListChanged;
                    set.Dispose();
                }
                ProjSets.Clear();
                // Walks backwards so the last lease is released first; entries that are not
                // IDisposable are skipped.
                for (int i = allProjectorLeases.Count - 1; i >= 0; i--)
                {
                    IDisposable leaseDisposer = allProjectorLeases[i] as IDisposable;
                    if (leaseDisposer != null)
                        leaseDisposer.Dispose();
                }
                allProjectorLeases.Clear();
                if (manager == null)
                    return;
                manager.PropertyChanged -= manager_PropertyChanged;

                foreach (ILaserDriver driver in manager.LaserDrivers)
                {
                    IDisposable disposer = driver as IDisposable;
                    if (disposer != null)
                        disposer.Dispose();
                }

                // Each multicast connection is disposed here, before the manager itself.
                foreach (MulticastConnection connection in manager.MulticastConnections)
                {
                    connection.Dispose();
                }

                manager.Dispose();
            }
        }

        /// <summary>
        /// Public teardown entry point. alreadyConnected is not reset, so a later
        /// ConnectLaserManager call returns true without creating a new manager.
        /// </summary>
        public void ShutDown()
        {
            Dispose(true);
        }

    }
}
