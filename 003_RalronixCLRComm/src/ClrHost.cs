using System;
using System.Net;

using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	/// <summary>
	/// An instrument as it announces itself over UDP. The announcement is 180 bytes:
	///   0  int       TCP command port P (replies and events on P+1)
	///   4  int       HostType status flags
	///   8  char[64]  host name, ASCII, NUL padded
	///   72 108 bytes zero
	/// The address is not in the packet; the listener takes it from the sender.
	/// </summary>
	public class ClrHost
	{
		public const int c_nPacketSize = 180;
		private const int c_nHostNameLen = 64;

		private IPAddress _ipAddr = IPAddress.Any;
		private int _nPort;
		private string _strHostName = "";
		private HostType _status = HostType.Undefined;

		public ClrHost(IPAddress ipAddr, int nPort, string strHostName, HostType status)
		{
			_ipAddr = ipAddr;
			_nPort = nPort;
			_strHostName = strHostName;
			_status = status;
		}

		public ClrHost(byte[] packet)
		{
			ByteUnpacker bu = new ByteUnpacker(packet);
			_nPort = bu.UnpackInt();
			_status = (HostType)bu.UnpackEnum();
			_strHostName = bu.UnpackString(c_nHostNameLen);
		}

		public IPAddress IPAddr
		{
			get { return _ipAddr; }
			set { _ipAddr = value; }
		}

		public int Port
		{
			get { return _nPort; }
		}

		public string HostName
		{
			get { return _strHostName; }
		}

		public HostType Status
		{
			get { return _status; }
			set { _status = value; }
		}

		/// <summary>
		/// The announcement packet for this host.
		/// </summary>
		public byte[] ToBytes()
		{
			BytePacker bp = new BytePacker(c_nPacketSize);
			bp.PackInt(_nPort);
			bp.PackEnum((int)_status);
			bp.PackString(_strHostName, c_nHostNameLen);
			bp.PackZeros(c_nPacketSize - bp.Location);
			return bp.Bytes();
		}
	}

	/// <summary>
	/// A host in the listener's list, with the time it was last heard.
	/// </summary>
	public class ClrHostEntry : ClrHost
	{
		private DateTime _timeArrival;

		public ClrHostEntry(ClrHost host)
			: base(host.IPAddr, host.Port, host.HostName, host.Status)
		{
			_timeArrival = DateTime.Now;
		}

		public DateTime TimeArrival
		{
			get { return _timeArrival; }
			set { _timeArrival = value; }
		}
	}
}
