using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using Ralronix.CLR.Core;


namespace Ralronix.CLR.Comm{
    // CLR Session class
    //
    // Defines:
    //      Session instance for user interaction with CLR
    //
    // Includes:
    //      - private members
    //          _connection:        Connection instance for communication with CLR over TCP/IP
    //          _idGen:             Transaction ID generator
    //          _bInGroup:          Indicates that we've sent an "in-group" txn to CLR, requiring "end-of-group" txn to terminate
    //          _prefs:             Various preferences
    //          _parser:            TransactionParser instance to parse incoming CLR transactions
    //          _listActiveTransIDs:List of transaction ID's of all "in-progress" CLR transactions
    //      - public members
    //          Connection:         Public method of retrieving _connection member
    //          Prefs:              Public method of retrieving _prefs member
    //      - Methods
    //          GenerateLogFileName     Generate log fill name and if necessary create directories
    //          StopAll                 stop current in progress transactions
    //          SendTxn                 send a txn over the current connection
    //          OnParsedTransaction     Called when txn is received from CLR
    //          OnDisconnect            Called when disconnected from CLR
    //          AddToListOfIds          Adds specified id to list of active ids
    //          RemoveFromListOfIds     Removes specified id from list of active ids
    
    public class Session{
        
        #region Events
    
        // This event gets triggered when we receive an incoming transaction from CLR
        public event EventHandler<TxnEventArgs> OnReceivedTransaction;
        // This event gets triggered when we send an outgoing transaction to CLR
        public event EventHandler<TxnEventArgs> OnSentTransaction;
        // This event gets triggered when opened and busy
        public event EventHandler OnBusy;
        // This event gets triggered when opened and available
        public event EventHandler OnAvailable;

        #endregion
      
        #region Private members

        private Connection          _connection = new Connection();      // Connection

        private TransIdFactory      _idGen = new TransIdFactory();       // CLR transaction ID manager

        private bool                _bInGroup;                           // Indicates in-group, so will require enter-group to terminate

        private Preferences         _prefs = new Preferences();          // Various preferences

        private TransactionParser   _parser = new TransactionParser();   // Instance of TransactionParser to parse iconing transactions

        private List<int>           _listActiveTransIDs =                // List of active (in progress) transactions
                                    new List<int>();

        private ClrHost             _hostConnectedTo = null;             // Host this session is connected to

        private bool            _bInitialzingStateVariables = false; // During the initial connection, this is set to true while we query the CLR
                                                                     // to make sure we retrieve it's queryable variables
        private double          _rMostRecentLinearity = Double.NaN;  // Most recently received linearity value
        private DateTime        _timeMostRecentLinearity = DateTime.Now; // Time most recent linearity message received
        private double          _rTempLastFlipTest = 0;              // Temperature when last Flip Test was run
        private double          _rTempLastSelfTest = 0;              // Temperature when last Self Test was run

        private DateTime        _timeMostRecentEnvironment = DateTime.Now;  // Most recent time received environment msg
        private TxnClrEnvironment _envMostRecentEnvironment = null;         // Most recently received environment data
        private DateTime        _timeMostRecentExtProbes = DateTime.Now;  // Most recent time received ext probe msg
        private TxnClrExtProbes   _envMostRecentExtProbes = null;           // Most recently received ext probe data

        private DateTime           _timeLastFlipTest = DateTime.MinValue; // The last time the Flip Test was performed
        private DateTime           _timeLastSelfTest = DateTime.MinValue; // The last time the Self Test was performed
        private DateTime           _timeLastLOSepAdjustment = DateTime.MinValue; // The last time the LO SEP Adjustment was performed

        private Int32              _nTxnIdWaiting = -1;                 // Waiting on this txn id to return   
        private TxnVersion         _txnVersion = null;                  // CLR Txn interface version  
        private ClrTransaction     _txnBlockedReply = null;             // Blocked wait returns this txn

        public UserLevel           _userLevel;                          // Current user level

        #endregion

        #region Public methods
        /// <summary>
        /// Wires the parser into the connection and hooks both connect and disconnect to OnConnect,
        /// which tells the two apart by checking Connection.Connected.
        /// </summary>
        public Session()
        {
            _connection.Parser = _parser;
            _parser.OnParsedTransaction += new EventHandler<TxnEventArgs>(this.OnParsedTransaction);
            _connection.OnConnect += new EventHandler(OnConnect);
            _connection.OnDisconnect += new EventHandler(OnConnect);
            _connection.OnInternalConnect += new EventHandler(_connection_OnInternalConnect);
        }

        /// <summary>
        /// On an internal connect, queries version, position, laser intensity, environment, probes
        /// and linearization config inside one enter/exit group. The group lets SendTxn accept each
        /// query while the earlier ones are still active.
        /// </summary>
        void _connection_OnInternalConnect(object sender, EventArgs e)
        {
            if (_connection.Connected)
            {
                // The cached version is cleared so that Version returns null until the new
                // TxnVersion reply arrives.
                _txnVersion = null;

                // Request several queryable state variables
                _bInitialzingStateVariables = true;
                // Enter-group must go first: SendTxn sets _bInGroup on it, and without that the
                // second query would be refused as busy.
                ClrTransaction<TxnUnknown> tu1 = new ClrTransaction<TxnUnknown>(ClrCode.TxnEnterGroup);
                SendTxn(tu1);
                ClrTransaction<TxnVersion> tv1 = new ClrTransaction<TxnVersion>(ClrCode.TxnVersion);
                SendTxn(tv1);
                ClrTransaction<TxnClrPosition> tp1 = new ClrTransaction<TxnClrPosition>(ClrCode.TxnNewPositionClr);
                tp1.Transaction.Init();
                tp1.Transaction.Compensation = Prefs.Compensations;
                SendTxn(tp1);
                ClrTransaction<TxnLaserIntensity> tl1 = new ClrTransaction<TxnLaserIntensity>(ClrCode.TxnLaserIntensity);
                SendTxn(tl1);
                ClrTransaction<TxnUnknown> tul = new ClrTransaction<TxnUnknown>(ClrCode.TxnQryEnvData);
                SendTxn(tul);
                ClrTransaction<TxnUnknown> tu2 = new ClrTransaction<TxnUnknown>(ClrCode.TxnQryEnvProbe);
                SendTxn(tu2);
                ClrTransaction<TxnClrConfiguration> tc1 = new ClrTransaction<TxnClrConfiguration>(ClrCode.TxnConfiguration);
                tc1.Transaction.Type = ConfigType.Linearization;
                tc1.Transaction.File = true;
                SendTxn(tc1);
                // The reply to this exit-group ends the initialization in OnParsedTransaction,
                // which then calls InitializationComplete on the connection.
                ClrTransaction<TxnUnknown> tu3 = new ClrTransaction<TxnUnknown>(ClrCode.TxnExitGroup);
                SendTxn(tu3);
            }
        }

        // Expose _connection to user
        public Connection Connection
        {
            get { return _connection; }
        }

        // Busy while any transaction is in progress
        public bool IsBusy
        {
            get { return (_listActiveTransIDs.Count > 0); }
        }

        // Create an array from the tranasactions IDs
        public Int32[] ActiveTransIDs
        {
            get { return _listActiveTransIDs.ToArray(); }
        }
       
        // Just return value in member variable _bInGroup
        public bool InGroup
        {
            get{ return _bInGroup; }
        }

        // Just return a reference to member _prefs
        public Preferences Prefs
        {
            get { return _prefs; }
        }

        // Get the most recently parsed linearization data
        public double MostRecentLinearity
        {
            get{ return _rMostRecentLinearity; }
        }

        // Get the time when most recent linearization msg was received
        public DateTime TimeMostRecentLinearity
        {
            get { return _timeMostRecentLinearity; }
        }

        // Get most recently received environment data
        public TxnClrEnvironment MostRecentEnvironment
        {
            get { return _envMostRecentEnvironment; }
        }

        // Get time Most recently received environment data
        public DateTime TimeMostRecentEnvironment
        {
            get { return _timeMostRecentEnvironment; }
        }

        // Get most recently received external ambient probe data
        public TxnClrExtProbes MostRecentExtProbes
        {
            get { return _envMostRecentExtProbes; }
        }

        // Get time most recently received external ambient probe data
        public DateTime TimeMostRecentExtProbes
        {
            get { return _timeMostRecentExtProbes; }
        }

        // User Settable State variables
        // Get the last CLR connection time;
        public DateTime LastConnectTime
        {
            // The setter ignores the assigned value and always stores DateTime.Now, keyed in the
            // registry by the connected host's IP and port.
            get { return RegCLRGetTime("LastConnectTime"); }
            set 
            { 
                RegCLRStoreTime("LastConnectTime", DateTime.Now);
            }
        }
 
        public DateTime LastFlipTestTime
        {
            get { return RegCLRGetTime("LastFlipTestTime"); }
            // Stores the current time and the latest air temperature, or 0 when no environment
            // data has arrived, whatever value is assigned.
            set
            {
                RegCLRStoreTime("LastFlipTestTime", DateTime.Now);
                double rTemp = MostRecentEnvironment != null ? MostRecentEnvironment.TemperatureAir : 0;
                RegCLRStoreDouble("LastFlipTestTemp", rTemp);
            }
        }

        public double LastFlipTestTemp
        {
            get { return RegCLRGetDouble("LastFlipTestTemp"); }
        }

        public DateTime LastSelfTestTime
        {
            get { return RegCLRGetTime("LastSelfTestTime"); }
            // Same as LastFlipTestTime: the assigned value is ignored, and now plus the current
            // air temperature (0 if unknown) is stored.
            set
            {
                RegCLRStoreTime("LastSelfTestTime", DateTime.Now);
                double rTemp = MostRecentEnvironment != null ? MostRecentEnvironment.TemperatureAir : 0;
                RegCLRStoreDouble("LastSelfTestTemp", rTemp);
            }
        }

        public double LastSelfTestTemp
        {
            get { return RegCLRGetDouble("LastSelfTestTemp"); }
        }

        public DateTime LastLOSepAdjustmentTime
        {
            get { return RegCLRGetTime("LastLOSepAdjTime"); }
            // The assigned value is ignored; now and the current air temperature (0 if unknown)
            // are stored under the LO Sep keys.
            set
            {
                RegCLRStoreTime("LastLOSepAdjTime", DateTime.Now);
                double rTemp = MostRecentEnvironment != null ? MostRecentEnvironment.TemperatureAir : 0;
                RegCLRStoreDouble("LastLOSepAdjTemp", rTemp);
            }
        }

        public double LastLOSepAdjustmentTemp
        {
            get { return RegCLRGetDouble("LastLOSepAdjTemp"); }
        }

        // Exposed connection info for this session
        public ClrHost Host
        {
            get
            {
                // Builds a new ClrHost on each call and returns null when not connected; the
                // registry helpers use it without a null check.
                return this.Connection.Connected
                    ? new ClrHost(this.Connection.ConnectedEndPoint.Address,
                                  this.Connection.ConnectedEndPoint.Port,
                                  this.Connection.ConnectedHostName,
                                  HostType.Available)
                    : null;
            }
        }

        // CLR interface version
        public TxnVersion Version
        {
            get
            {
                // Hands out a clone so callers cannot change the cached version.
                if (_txnVersion != null)
                    return (TxnVersion)_txnVersion.Clone();
                return null;
            }
        }

        // This method returns the file path with a "unique" name for logging download, capture, and diagnostic info
        public string GenerateLogFileName(string name, string suffix, bool bInDateDir)
        {
           
            // Figure out the directory name C:\CLR\Log
            string strDir = @"C:\CLR\Log\";
            // Date is zero-padded as yyyy-MM-dd so that names sort by date.
            string strDate = String.Format("{0:D4}-{1:D2}-{2:D2}", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            if( bInDateDir )
                strDir = strDir + strDate + @"\";

            // Make sure it exists and if not create it
            if( !Directory.Exists(strDir) )
            {
                try
                {
                    Directory.CreateDirectory(strDir);
                }
                catch (Exception)
                {
                    // If the directory can't be created, the bare file name is used, relative to
                    // the current directory.
                    strDir = "";
                }
            }

            // Now look for an unused name like C:\CLR\Log\timecapture_2008-09-17a_host_suffix
            int i= 0;
            string strFile = "";

            ClrHost host = this.Host;
            // Host name is preferred, then the IP address, then an empty string when not
            // connected.
            string strHost = host != null ? host.HostName != null ? host.HostName : host.IPAddr.ToString() : "";

            // If all 1000 names are taken, the last candidate is returned even though that file
            // exists.
            for( ; i < 1000; i++) // should never execute this many times
            {
                // Suffix letters run a..z, then aa..zz, and so on; for example i=27 gives j=1,
                // k=1, so "bb".
                int j = i/26, k = i%26;

                string strLet = String.Format("{0}", (char)('a'+k));
         
                while(j-- > 0)
                    strLet = strLet + strLet.Substring(0,1);
                strFile = String.Format("{0}_{1}{2}_{3}_{4}", name, strDate, strLet, strHost, suffix);
                             
                // See if this file already exists
                if( !File.Exists(strDir + strFile) )
                {
                    // It doesn't, we found our name get out of here
                    break;
                }

            }
            
            return strDir + strFile;
        }

        // Next available transaction ID
        public Int32 NextTxnId
        {
            get { return _idGen.Next; }
        }

        // This sends a stop transaction, aborting all remaining in-progress transactions
        public Int32 StopAll()
        {
            // Returns 0 when nothing is active; otherwise it returns the id of the last stop sent,
            // or the first negative error.
            Int32 nRetTransID = 0; // assume it all works

            lock (this)
            {
                foreach (Int32 nTransIDAbort in _listActiveTransIDs)
                {
                    // TxnStop skips the busy check and is not added to the active list, so the
                    // list is not changed while it is being iterated here.
                    nRetTransID = SendTxn(new ClrTransaction<TxnStop>(ClrCode.TxnStop, new TxnStop(nTransIDAbort)));
                    if (nRetTransID < 0)
                        return nRetTransID; // Exit if it fails
                }
            }
            return nRetTransID;
        }

        // SendTxn checks for error conditions after which it calls ClrTransaction::ToBytes() and Connection::Send() methods.
        // This method returns a zero or positive value to indicate a successful return of the transaction id which can be
        // used should this be an instance of TxnStop in order to stop a specific running transaction. It returns a negative value if it failed.
        public Int32 SendTxn(ClrTransaction txn)
        {
            // This operation better not be interrupted by another thread trying to send or
            // otherwise do things to the state variables. _bInGroup could indicate it's not
            // busy but IsBusy it would really not be. So code coming later doesn't get hamstrung
            // when the two are inconsistent.
            lock (this)
            {

                // Check for errors
                if (!_connection.Connected) // have we got a connection
                    return (Int32)ClrError.Session_NotConnected; // Return not-connected error

                // An uninitialized connection counts as busy; the initialization group itself is
                // sent before initialization finishes.
                if (!_connection.Initialized) // has the connection been initialized
                    return (Int32)ClrError.Session_Busy;

                // While a group is open, more transactions may be queued; TxnStop is always
                // allowed so that work in progress can be aborted.
                if (IsBusy && !InGroup && txn.ClrCode != ClrCode.TxnStop) // TxnStop can be sent over any other transaction
                    return (Int32)ClrError.Session_Busy; // Return busy error


                if (txn.ClrCode == ClrCode.TxnEnterGroup) // if start of group, set _bInGroup to true
                    _bInGroup = true;

                // Check txn.TransID and if not set (zero), assign the next available TransID
                if (txn.TransID == 0)
                    txn.TransID = NextTxnId;

                // Enable-alarm and stop get no completion reply, so tracking them would leave the
                // session busy forever.
                if (txn.ClrCode != ClrCode.TxnEnableAlarm && // Don't add to list unless operation not completed
                    txn.ClrCode != ClrCode.TxnStop)
                    // Add it to the list of active transations
                    AddToListOfIds(txn.TransID);

                // Send transaction data to CLR
                ClrError err = _connection.Send(txn.ToBytes());
                // On send failure the id is left in the active list and _bInGroup stays as set.
                if (err != ClrError.Success)
                    return (Int32)err;

                //Always throw an event for sending for upper level programs 
                if (OnSentTransaction != null)
                    OnSentTransaction(this, new TxnEventArgs(txn));

                // _bInGroup is cleared only after a successful send of exit-group; a failed send
                // keeps the group open.
                if (txn.ClrCode == ClrCode.TxnExitGroup) // if end of group, reset _bInGroup to false
                    _bInGroup = false;

                return txn.TransID;

            }
         
        }
        #endregion

        #region Private methods

        // This method is called when the transaction parser successfully completes a transaction
        private void OnParsedTransaction(object sender, TxnEventArgs e)
        {
            // An exit-group from the instrument also closes the group locally.
            if( e.Txn.ClrCode == ClrCode.TxnExitGroup ) // If it's an endgroup
            {
                _bInGroup = false;
                if (_bInitialzingStateVariables)
                {
                    _bInitialzingStateVariables = false;
                    // This tells the connection that the initial variable queries are complete
                    // and that the connection is complete.
                    _connection.InitializationComplete ();
                }
            } 
            if(e.Txn.ClrCode == ClrCode.TxnVersion) // If it's a version message
            {
                _txnVersion = ((ClrTransaction<TxnVersion>)(e.Txn)).Transaction;
            }
            CheckForLinearizationMsg(e.Txn);
            CheckForEnvironmentMsg(e.Txn);

            // A code counts as a reply only when all ResultReplyMask bits are set; the id is
            // removed before listeners are raised, so a listener (or a thread it wakes) may send
            // the next command at once.
            if (( e.Txn.ClrCode & ClrCode.ResultReplyMask) == ClrCode.ResultReplyMask ) // If it's a result(or reply)
            {
                // Remove from list of active ids
                RemoveFromListOfIds(e.Txn.TransID);
            }

            // Always trigger the handler for all incoming transactions
            if (OnReceivedTransaction != null)
                OnReceivedTransaction(this, e);
        }

        // Looks for linearization messages to update that state variable
        private void CheckForLinearizationMsg(ClrTransaction txn)
        {
            if (txn.ClrCode == ClrCode.TxnEnvClrLinEval)
            {
                // Get the most recent linearity
                ClrTransaction<TxnClrLinearization> txnLin = (ClrTransaction<TxnClrLinearization>)txn;
                _rMostRecentLinearity = txnLin.Transaction.CurDeviation;
                _timeMostRecentLinearity = DateTime.Now;
            }
            else if (txn.ClrCode == ClrCode.TxnConfiguration &&
                ((ClrTransaction<TxnClrConfiguration>)txn).Transaction.Type == ConfigType.Linearization) 
            {
                // Get the most recent linearity
                CfgLinearization cfg = ((ClrTransaction<TxnClrConfiguration>)txn).Transaction.ConfigData as CfgLinearization;
                if (cfg != null)
                {
                    _rMostRecentLinearity = cfg.CurrentError;
                    _timeMostRecentLinearity = DateTime.Now;
                }
            }
        }

        // Looks for environment messages to update those state variables
        private void CheckForEnvironmentMsg(ClrTransaction txn)
        {
            // Assumes both codes arrive parsed as environment transactions; any other payload type
            // makes the cast throw.
            if (txn.ClrCode == ClrCode.TxnEnvRequest || (txn.ClrCode == ClrCode.TxnQryEnvData) )
            {
                // Get the most recent environment data
                ClrTransaction<TxnClrEnvironment> txnEnv = (ClrTransaction<TxnClrEnvironment>)txn;
                _envMostRecentEnvironment = txnEnv.Transaction;
                _timeMostRecentEnvironment = DateTime.Now;
            }
            else if (txn.ClrCode == ClrCode.TxnEnvExternalProbesResp || (txn.ClrCode == ClrCode.TxnQryEnvProbe))
            {
                // Get the most recent external probe data
                ClrTransaction<TxnClrExtProbes> txnEnv = (ClrTransaction<TxnClrExtProbes>)txn;
                _envMostRecentExtProbes = txnEnv.Transaction;
                _timeMostRecentExtProbes = DateTime.Now;
            }
        }

        // This method is called when the connection initially attempts to open successfully or when it disconnects
        private void OnConnect(object sender, EventArgs e)
        {
            // This operation better not be interrupted by another thread trying to send or
            // otherwise do things to the state variables. _bInGroup could indicate it's not
            // busy but IsBusy it would really not be. So code coming later doesn't get hamstrung
            // when the two are inconsistent.
            lock (this)
            {
                // Clear out list of active transactions
                _listActiveTransIDs.Clear();
                if (this.Connection.Connected)
                {
                    LastConnectTime = DateTime.Now;
                    if (OnAvailable != null)
                        OnAvailable(this, EventArgs.Empty);
                }
                else
                {
                    _txnVersion = null;
                }
            }
        }

        // Adds the specified ID to the list of active transaction IDs
        private void AddToListOfIds(Int32 nId)
        {
            // Before adding, see if this is going busy state
            bool bWasNotBusy = !IsBusy;
            // Duplicate ids are kept, so each copy needs its own reply before the session becomes
            // available.
            _listActiveTransIDs.Add(nId);
            if (bWasNotBusy && OnBusy != null)
                OnBusy(this, EventArgs.Empty);
        }

        // Removes the specified ID to the list of active transaction IDs
        private void RemoveFromListOfIds(Int32 nId)
        {
            lock (this)
            {
                // Removing an unknown id changes nothing, and OnAvailable fires only on a
                // busy-to-idle change.
                bool bWasBusy = IsBusy;
                _listActiveTransIDs.Remove(nId);
                // If no active ids remain, report that we're available again
                if (!IsBusy)
                {
                    if (bWasBusy && OnAvailable != null)
                        OnAvailable(this, EventArgs.Empty);
                }
            }
        }

        private void RegCLRStoreDouble(string strKey, double d)
        {
            // The "R" format with invariant culture round-trips the exact double, whatever the
            // regional settings.
            RegCLRStoreStr(strKey, d.ToString("R", CultureInfo.InvariantCulture));
        }

        private double RegCLRGetDouble(string strKey)
        {
            string str = RegCLRGetStr(strKey);
            double d;
            // A missing or unparsable value reads as NaN.
            if (Double.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                return d;
            else
                return Double.NaN;
        }

        private void RegCLRStoreTime(string strKey, DateTime tm)
        {
            // Time is stored as raw ticks; a missing value reads back as DateTime.MinValue.
            RegCLRStoreStr(strKey, tm.Ticks.ToString());
        }

        private DateTime RegCLRGetTime(string strKey)
        {
            string str = RegCLRGetStr(strKey);
            DateTime tm = DateTime.MinValue;
            Int64 l;
            if (Int64.TryParse(str, out l))
                tm = new DateTime(l);
            return tm;
        }

        private void RegCLRStoreStr(string strKey, string strVal)
        {
            ClrHost host = Host;
            // The key is per instrument (IP:port) under HKCU, and CreateSubKey creates it even for
            // a read.
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Ralronix\CLR\" + host.IPAddr.ToString() + ":" + host.Port.ToString());
            if (rk != null)
            {
                rk.SetValue(strKey, strVal);
                rk.Close();
            }

        }

        private string RegCLRGetStr(string strKey)
        {
            ClrHost host = Host;
            string strRetVal = "";
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Ralronix\CLR\" + host.IPAddr.ToString() + ":" + host.Port.ToString());
            if (rk != null)
            {
                object objRetVal = rk.GetValue(strKey);
                // Non-string registry values are treated as absent and give an empty string.
                if (objRetVal != null && objRetVal is string)
                    strRetVal = (string)objRetVal;
                rk.Close();
            }
            return strRetVal;
        }

        #endregion

        #region User Levels

        public UserLevel CurrentUserLevel { get { return _userLevel; } }

        // Check password and change user level if requested password matches
        public bool ChangeUserLevel(UserLevel lvlDesired, string strPassword)
        {
            // The level is left unchanged when the password check fails.
            if (Core.ChangeUserLevel.CheckChangeUserLevel(lvlDesired, strPassword))
            {
                _userLevel = lvlDesired;
                return true;
            }
            return false;
        }
        #endregion

        #region Block Call
        // Send transaction where the result is blocked for on the calling thread and
        // returned as the method return value.
        public ClrTransaction SendTxnBlock(ClrTransaction txn)
        {
            return SendTxnBlock(txn, Prefs.GeneralTimeout);
        }

        public ClrTransaction SendTxnBlock(ClrTransaction txn, int nTimeout)
        {
            // This is so far single thread single use implementation. _nTxnWaiting member in this context
            // is only valid one thread at at a time. If we ever get to where more than one thread would
            // need to block at the same time, we'd have to make these local variable to the method and 
            // count on all of them getting passed around as needed. but for now, we support only one concurrent
            // using of this method.
            if (_nTxnIdWaiting != -1 || _txnBlockedReply != null)
            {
                throw new System.Exception("Already blocking on a transaction");
            }

            // Make sure we're listening, add a call to our handler.
            this.OnReceivedTransaction += OnReceivedTransactionForBlockedCall;

            DateTime t = DateTime.Now; // time is of the essence, we need to return at nTimeout ms or earlier
            TimeSpan ts;
            // The id is assigned here rather than in SendTxn, so the handler knows which reply to
            // wait for.
            _nTxnIdWaiting = txn.TransID = NextTxnId;
            // A failed send is not detected; the loop then waits the full timeout and returns
            // null.
            SendTxn(txn);

            while (_txnBlockedReply == null)
            {
                ts = DateTime.Now - t;
                // A negative timeout waits with no limit; polling every 10 ms means the timeout
                // can run over by about that much.
                if (nTimeout >= 0 && (int)ts.TotalMilliseconds > nTimeout)
                    break; // timed out but be sure to reset our state and unhook from messages

                System.Threading.Thread.Sleep(10); // Wait a few ms to see if we get a reply from CLR
            }

            // Always reset and return
            OnReceivedTransaction -= OnReceivedTransactionForBlockedCall;
            _nTxnIdWaiting = -1;
            ClrTransaction txnRt = _txnBlockedReply;
            _txnBlockedReply = null;
            // Returns null on timeout; the state is reset either way so the next blocking call can
            // start.
            return txnRt;
        }

        private void OnReceivedTransactionForBlockedCall(object sender, TxnEventArgs e)
        {
            if (e.Txn.TransID == _nTxnIdWaiting)
            {
                _txnBlockedReply = e.Txn;
            }
        }
        #endregion
    }
}
