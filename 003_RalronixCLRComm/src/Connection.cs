/*
 * Holds a TCP link to one endpoint over two sockets: commands go out on the given port, and
 * incoming data is read on the next port up. Connect opens both sockets, hooks the assigned
 * TransactionParser and starts a background thread that feeds the parser whenever bytes arrive.
 * The first parsed UpdateConnected transaction marks the link as initialized and raises
 * OnInternalConnect. A failed Send and the end of the receive loop both call Disconnect, which
 * closes the sockets, clears the endpoint and raises OnDisconnect only if the link counted as
 * connected. Parser must be set before Connect.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ralronix.CLR.Core;
using System.Diagnostics;

namespace Ralronix.CLR.Comm
{
    public class Connection
    {
        private IPEndPoint _ipep;
        private string _strHostName = "";
        private Socket _sockRcv;
        private Socket _sockSnd;
        private Thread _threadRcv;
        private TransactionParser _parser;

        private bool _bReceivedUpdateConnectedMsg = false;

        public Connection()
        {
        }

        public TransactionParser Parser 
        {
            get { return _parser; }
            // Swapping the parser is refused while connected because the receive thread and the
            // event subscription both use the current one; assigning the same instance again is
            // allowed.
            set
            {
                if (_parser != value && Connected) 
                {
                    throw new Exception("Cannot change parser while connected!");
                }
                _parser = value;
            }
        }

        public bool Connected 
        {
            // The endpoint is set only at the end of a successful Connect and cleared by
            // Disconnect, so this stays false while Connect is still opening sockets.
            get { return _ipep != null; }
        }

        public bool Initialized 
        {
            get { return Connected && _bReceivedUpdateConnectedMsg; }
        }

        public IPEndPoint ConnectedEndPoint 
        {
            get { return _ipep; }
        }

        public string ConnectedHostName
        {
            get { return _strHostName; }
        }

        public void Connect(IPEndPoint ipep, string strHostName)
        {
            // Connecting again to the same endpoint does nothing; a different endpoint first tears
            // down the current link.
            if (_ipep != null && _ipep.Equals(ipep))
                return;
            else if (_ipep != null && !_ipep.Equals(ipep))
                Disconnect();

            _bReceivedUpdateConnectedMsg = false;

            try 
            {
                // open connection
                _sockSnd = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                _sockRcv = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                _sockSnd.Connect(ipep);
                // The receive socket uses the port after the send port, e.g. sending on 5000 means
                // receiving on 5001.
                IPEndPoint ipepRcv = new IPEndPoint(ipep.Address, ipep.Port + 1);
                _sockRcv.Connect(ipepRcv);

                // create read thread
                _parser.OnParsedTransaction += new EventHandler<TxnEventArgs>(OnParsedTransaction);

                _threadRcv = new Thread(new ThreadStart(ReceiveThread));
                _threadRcv.IsBackground = true;
                _threadRcv.Name = "Connection.Receive";
                
                _threadRcv.Start();

                // Assigned last, so Connected only turns true once both sockets and the thread are
                // up. If any earlier step throws, Disconnect sees no endpoint, so OnDisconnect is
                // not raised before the exception is rethrown.
                _ipep = ipep;
                _strHostName = strHostName;
            } 
            catch (Exception e) 
            {
                Disconnect();
                throw e;
            }
        }

        private void OnParsedTransaction(object sender, TxnEventArgs e)
        {
            // if this is the initial UpdateConnected txn...
            if (e.Txn.ClrCode == ClrCode.UpdateConnected)
            {
                _bReceivedUpdateConnectedMsg = true;
                // Unsubscribes after the first UpdateConnected, so later ones do not raise
                // OnInternalConnect again; removal works with a new delegate instance because
                // delegates compare by target and method.
                _parser.OnParsedTransaction -= new EventHandler<TxnEventArgs>(OnParsedTransaction);
                if (OnInternalConnect != null)
                   OnInternalConnect(this, EventArgs.Empty);
            }
        }

        public void Disconnect()
        {
            // Captured before the state is cleared, so a second call after the first (for example
            // from both Send and the receive thread) does not raise OnDisconnect again.
            bool bWasConnected = Connected;
            _bReceivedUpdateConnectedMsg = false;

            if (_sockSnd != null)
                _sockSnd.Close();
            if (_sockRcv != null)
                _sockRcv.Close();

            _sockSnd = null;
            _sockRcv = null;

            _ipep           = null;
            _strHostName    = "";
            _threadRcv      = null;
            if (bWasConnected && OnDisconnect != null)
                OnDisconnect(this, EventArgs.Empty);
        }

        public event EventHandler OnConnect;
        public event EventHandler OnInternalConnect;

        public event EventHandler OnDisconnect;

        public ClrError Send(Byte[] bytes) 
        {
            try
            {
                int sent = 0;
                // Socket.Send may accept fewer bytes than asked, so the loop resumes at the offset
                // reached until the whole array is out.
                while (sent < bytes.Length)
                    sent += _sockSnd.Send(bytes, sent, bytes.Length - sent, SocketFlags.None);   
            }
            catch(Exception e)
            {
                Trace.WriteLine(string.Format("Error sending bytes: {0}", e.Message), "Comm.Connection");
                Disconnect();
                return ClrError.GeneralSocketEerror;
            }
			return ClrError.Success;
        }

        private void ReceiveThread()
        {
            NetworkStream stm = new NetworkStream(_sockRcv);
            // Assigning the stream also resets the parser to expect the start of a header.
            _parser.Stream = stm;

            try 
            {
                while (_sockRcv.Connected) 
                {
                    if (stm.CanRead && stm.DataAvailable) 
                    {
                        if (_parser == null) 
                        {
                            throw new Exception("Connection has no transaction parser!!");
                        } 
                        else 
                        {
                            _parser.DataAvailable();
                        }
                    } 
                    else 
                    {
						// Poll with -1 blocks until the socket is readable; readable with no data
						// means the peer closed the connection, so the loop ends.
						if (_sockRcv.Poll(-1, SelectMode.SelectRead))
						{
							if(stm.DataAvailable)
								continue;
							else
								break;
						}
						
						// no data available
						try
						{
							Thread.Sleep(10);
						} 
						catch (ThreadInterruptedException) {}
                    }
                }
            } 
            catch (Exception) {}

            // Runs on this thread whenever the loop ends or anything inside it throws, so
            // OnDisconnect handlers may be called from the receive thread.
            Disconnect();
        }

        /// <summary>
        /// Raises OnConnect; unlike OnInternalConnect, nothing in this class triggers it, only a
        /// caller of this internal method.
        /// </summary>
        internal void InitializationComplete()
        {
            if (OnConnect != null)
                OnConnect(this, EventArgs.Empty);
        }
    }
}
