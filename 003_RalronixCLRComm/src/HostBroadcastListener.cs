namespace Ralronix.CLR.Comm {
    using Ralronix.CLR.Core;
    using MClrHostEntry = ClrHostEntry;
    using ClrHostList = Core.MList<ClrHostEntry>;

    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Diagnostics;
    using System.Threading;

    /// <summary>
    /// This class opens a set of known ports that the host broadcast talkers talk on
    /// and listens for the talkers
    /// </summary>
    public class HostBroadcastListener {
        public HostBroadcastListener() { }
        public delegate void HostStatusChangedHandler(ClrHost hst);
        /// <summary>
        /// OnHostStatus.. is fired when a new unique ClrHost has arrived or
        /// when the status of an existing host has changed
        /// </summary>
        public event HostStatusChangedHandler OnHostStatusChanged;

        private Thread _threadListener = null;
        private Timer _timerAging;
        private ClrHostList _listHosts = new ClrHostList();
        private bool _bStop = false;
        private TimeSpan _tsAgingLimit = new TimeSpan(0, 0, 6);

        /// <summary> List of active hosts </summary>
        public ClrHostList ActiveHosts { get {return _listHosts;} }

        /// <summary>
        /// If the HostBroadCastListener has been started and not stopped
        /// </summary>
        public bool IsListening { get { return _threadListener != null; } }

        /// <summary>
        /// Start listening for other clr hosts
        /// </summary>
        public void Start() {
            if (IsListening)
                return;
            
            // background thread to listen for broadcasts
            _threadListener = new Thread(new ThreadStart(Listen));
            _threadListener.IsBackground = true;
            _threadListener.Start();

            // every three seconds check for ageing that should phase out a host
            _timerAging = new Timer(new TimerCallback(PruneList));
            // The period is half the aging limit, so with the 6 second limit the list is checked
            // every 3 seconds and a silent host is dropped between 6 and 9 seconds after its last
            // broadcast.
            _timerAging.Change(
                (int) _tsAgingLimit.TotalMilliseconds/2,
                (int) _tsAgingLimit.TotalMilliseconds/2);
        }
        /// <summary>
        /// Stop listening for other clr hosts
        /// </summary>
        public void Stop() {
            if( IsListening) {
                // The listener thread polls this flag between 100 ms sleeps and clears
                // _threadListener on exit, which is what the wait loop below watches for.
                _bStop = true;
                // wait for a second at most for the background thread to exit
                // if it doesn't we'll have to resort to using Abort
                int timeOut = 10;
                // Ten polls of 100 ms give the thread about one second to leave on its own before
                // Abort is used.
                while(timeOut-- > 0) {
                    if( !IsListening )
                        break;
                    Thread.Sleep(100);
                }
                if( IsListening) {
                    _threadListener.Abort();
                    _threadListener = null;
                    Trace.WriteLine("Had to resort to aborting the "+
                        "HostBroadcastListener thread. It did not end "+
                        "peacefully");
                }
            }
            if( _timerAging != null) {
                // Stopping the timer before disposing keeps PruneList from being scheduled again
                // while the timer is torn down.
                _timerAging.Change(-1,-1);
                _timerAging.Dispose();
                _timerAging = null;
            }
        }

        // background thread function
        void Listen() {
            // broadcast ports that talkers send to
            int[] aPorts = {
                9999,
                9998
                                     };
            Socket[] aSocks = new Socket[aPorts.Length];

            // continue listening until told to stop
            _bStop = false;
            try {
                for (int i = 0; i < aPorts.Length; i++) {
                    aSocks[i] = new Socket(AddressFamily.InterNetwork,
                        SocketType.Dgram,
                        ProtocolType.Udp);
                    aSocks[i].Bind(new IPEndPoint(IPAddress.Any, aPorts[i]));
                }
            } catch( Exception ) {
                Trace.WriteLine("Unable to open sockets to listen for "+
                    "host broadcasts");
                // Clearing the thread reference makes IsListening false, so a later Start can try
                // again.
                _threadListener = null;
                return;
            }
            
            IPEndPoint  ipmask = new IPEndPoint(IPAddress.Any, 0 /* any port */);
            EndPoint senderMask = ipmask;
            // The buffer holds 184 bytes, but a datagram is handled only when at least 180 bytes
            // are waiting and at least 180 are received; a larger datagram does not fit in this
            // buffer.
            byte[] buffIn = new byte[184];

            try {
                try {
                    // Sockets are polled rather than blocked on, so the stop flag is seen within
                    // about 100 ms even when no broadcast arrives.
                    while (!_bStop) {
                        for (int i = 0; i < aSocks.Length; i++) {
                            // if an entire packet has been recevied
                            if( aSocks[i].Available >= ClrHost.c_nPacketSize &&
                                aSocks[i].ReceiveFrom(buffIn, ref senderMask) >= ClrHost.c_nPacketSize) {
                                // update list and fire any necessary events
                                ClrHost hst = new ClrHost(buffIn);
                                // The host address is taken from the sender of the datagram, not
                                // from the packet contents.
                                hst.IPAddr = ((IPEndPoint) senderMask).Address;

                                this.UpdateList(hst);
                            }
                        }
                        Thread.Sleep(100);
                    }
                } catch( Exception ex) {
                    Trace.WriteLine( String.Format(
                        "BroadcastHostListener exception: {0}", ex.Message
                        ));
                }
                // Sockets are closed whether the loop ended by the stop flag or by an exception.
                for(int i = 0; i < aSocks.Length; i++) {
                    aSocks[i].Close(); aSocks[i] = null;
                }
            } finally {
                // Always cleared on exit, which signals Stop that the thread has ended.
                _threadListener = null;
            }
        }

        /// <summary>
        /// This function does three things: (a) if a new talker has been encountered, adds it to the
        /// list (b) If a talker has a different status then the one in the list, then updates the
        /// entry in the list and fires the event to indicate a change in status (c) if the entry
        /// is one already in the list and the status is the same, just updates the time of arrival
        /// </summary>
        /// <param name="hst"></param>
        void UpdateList( ClrHost hst) {
            // Locked because PruneList runs on a timer thread and changes the same list.
            lock(_listHosts) {
                for(int i = 0; i < _listHosts.Count; i++) {
                    MClrHostEntry th = _listHosts[i];
                    // A host is identified by address and port together, so two talkers on one
                    // address stay separate entries.
                    if( hst.IPAddr.Equals(th.IPAddr) &&
                        hst.Port == th.Port ) {
                        if( th.Status != hst.Status ) {
                            th.Status = hst.Status;
                            // Copied to a local so the null check and the call use the same
                            // delegate even if a handler is removed meanwhile.
                            HostStatusChangedHandler handler = this.OnHostStatusChanged;
                            if( handler != null)
                                handler(th); // fire an event (if set by user, of course)
                        }
                        th.TimeArrival = DateTime.Now;
                        return;
                    }
                }
                // A newly added host does not fire OnHostStatusChanged; only a later status change
                // does.
                _listHosts.Add( new MClrHostEntry(hst) );
            }
        }
        /// <summary>
        /// If a talker has not been heard in a while then remove from the list
        /// </summary>
        void PruneList(object obj) {
            DateTime t = DateTime.Now;
            lock(_listHosts) {
                for(int i = 0; i < _listHosts.Count; i++) {
                    if ( t - _listHosts[i].TimeArrival > _tsAgingLimit) {
                        // The index is stepped back so the entry that slides into this slot is
                        // checked too.
                        _listHosts.RemoveAt(i--);
                    }
                }
            }
        }
    }

}
