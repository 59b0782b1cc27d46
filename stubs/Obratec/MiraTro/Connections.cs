// Stand-in for the Obratec framework's resources, connections, tracker frames and event shims as part 008 (MiraTro)
// uses them. No port is opened and nothing is sent: the parallel port reports the projectors listed in its
// AttachedSerials, the multicast connection only keeps its addresses (so it finds no network projector; a host's
// setting, MulticastConnection.GroupAddressSetting, points it at this machine instead of the group the caller names), and a
// FrameResource reports the pose last given to SetLocation. NetworkConnectionInfo reads this machine's interfaces.
namespace Obratec.Resources
{
	using System;

	/// <summary>A shared resource (such as a projector) that several users may lease; Dispose gives one lease back.</summary>
	public abstract class Resource : IDisposable
	{
		private readonly object _sync = new object();
		private int _instances;
		private int _maxUsers = 1;

		/// <summary>Gets how many leases are out.</summary>
		public int Instances { get { lock(this._sync) return this._instances; } }
		/// <summary>Gets or sets how many leases may be out at once.</summary>
		public int MaxUsers { get { return this._maxUsers; } set { this._maxUsers = value; } }

		/// <summary>Takes a lease; false when MaxUsers are out.</summary>
		public bool TryLease()
		{
			lock(this._sync)
			{
				if(this._instances >= Math.Max(1, this._maxUsers)) return false;
				this._instances++;
				return true;
			}
		}

		public virtual void Dispose()
		{
			lock(this._sync)
			{
				if(this._instances > 0) this._instances--;
			}
		}
	}
}

namespace Obratec.PersistedProjectors
{
	using Obratec.CoreLaser.Lasers;

	/// <summary>A laser manager with a data folder for the projectors' files and the local address it works from.</summary>
	public class PersistedLaserManager : LaserManager
	{
		private readonly string _dataPath;
		private readonly string _localAddress;

		public PersistedLaserManager(string dataPath, string localAddress)
		{
			this._dataPath = dataPath;
			this._localAddress = localAddress;
		}

		public string DataPath { get { return this._dataPath; } }
		public string LocalAddress { get { return this._localAddress; } }
	}
}

namespace Obratec.Connections
{
	using System;
	using System.Collections;
	using System.Net.NetworkInformation;
	using System.Net.Sockets;

	/// <summary>A network interface of this machine and its IPv4 addresses.</summary>
	public class NetworkConnectionInfo
	{
		private readonly string _name;
		private readonly string[] _ipAddresses;

		public NetworkConnectionInfo(string name, string[] ipAddresses)
		{
			this._name = name;
			this._ipAddresses = ipAddresses;
		}

		public string Name { get { return this._name; } }
		public string[] IPAddresses { get { return this._ipAddresses; } }

		/// <summary>Gets the interfaces that are up and have an IPv4 address; the loopback interface comes last.</summary>
		public static NetworkConnectionInfo[] GetInfo()
		{
			ArrayList result = new ArrayList();
			ArrayList loopback = new ArrayList();
			foreach(NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
			{
				if(nic.OperationalStatus != OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback) continue;
				ArrayList addresses = new ArrayList();
				foreach(UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
					if(address.Address.AddressFamily == AddressFamily.InterNetwork) addresses.Add(address.Address.ToString());
				if(addresses.Count == 0) continue;
				NetworkConnectionInfo info = new NetworkConnectionInfo(nic.Name, (string[]) addresses.ToArray(typeof(string)));
				if(nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) loopback.Add(info); else result.Add(info);
			}
			result.AddRange(loopback);
			return (NetworkConnectionInfo[]) result.ToArray(typeof(NetworkConnectionInfo));
		}
	}
}

namespace Obratec.Connections.Network
{
	/// <summary>Marks the namespace.</summary>
	public static class NamespaceMarker { }
}

namespace Obratec.Connections.Parallel
{
	using System;

	/// <summary>Port addresses of the parallel ports.</summary>
	public enum Address : short
	{
		LPT1 = 0x378,
		LPT2 = 0x278,
		LPT3 = 0x3BC
	}

	/// <summary>Stand-in for a parallel port: it opens nothing; AttachedSerials lists the projectors on it.</summary>
	public class ParallelConnection : IDisposable
	{
		/// <summary>Serial numbers of the projectors the stand-in ports report, for every port made after it is set.</summary>
		public static string[] DefaultAttachedSerials = new string[] { "10001" };

		private readonly short _portAddress;
		private string[] _attachedSerials;
		private bool _open = true;

		public ParallelConnection(short portAddress)
		{
			this._portAddress = portAddress;
			this._attachedSerials = (string[]) DefaultAttachedSerials.Clone();
		}

		public short PortAddress { get { return this._portAddress; } }
		public bool IsOpen { get { return this._open; } }

		/// <summary>Gets or sets the projectors on this port; none once the port is closed.</summary>
		public string[] AttachedSerials
		{
			get { return this._open ? this._attachedSerials : new string[0]; }
			set { this._attachedSerials = value; }
		}

		public void Dispose() { this._open = false; }
	}
}

namespace Obratec.Connections.Multicast
{
	using System;

	/// <summary>Stand-in for the multicast link to network projectors: it keeps its addresses and sends nothing.</summary>
	public class MulticastConnection : IDisposable
	{
		/// <summary>A host's setting (such as 127.0.0.1): when set, connections made after it use it as their group address.</summary>
		public static string GroupAddressSetting;

		private readonly string _localAddress;
		private readonly string _groupAddress;
		private readonly int _port;
		private bool _open = true;

		public MulticastConnection(string localAddress, string groupAddress, int port)
		{
			this._localAddress = localAddress;
			this._groupAddress = GroupAddressSetting != null ? GroupAddressSetting : groupAddress;
			this._port = port;
		}

		public string LocalAddress { get { return this._localAddress; } }
		public string GroupAddress { get { return this._groupAddress; } }
		public int Port { get { return this._port; } }
		public bool IsOpen { get { return this._open; } }

		public void Dispose() { this._open = false; }
	}
}

namespace Obratec.DataBinding
{
	using System;
	using System.Collections;

	/// <summary>
	/// Wraps an event handler in a forwarding object; the same handler always gets the same shim, so a shim made
	/// again can unhook the first.
	/// </summary>
	public class EventHandlerShim : MarshalByRefObject
	{
		private static readonly Hashtable shims = new Hashtable();
		private readonly EventHandler _handler;

		private EventHandlerShim(EventHandler handler) { this._handler = handler; }

		/// <summary>Gets the shim delegate for a handler.</summary>
		public static EventHandler Create(EventHandler handler)
		{
			if(handler == null) return null;
			lock(shims)
			{
				EventHandler shim = (EventHandler) shims[handler];
				if(shim == null)
				{
					shim = new EventHandler(new EventHandlerShim(handler).Invoke);
					shims[handler] = shim;
				}
				return shim;
			}
		}

		/// <summary>Forwards the event to the wrapped handler.</summary>
		public void Invoke(object sender, EventArgs e)
		{
			this._handler(sender, e);
		}
	}
}

namespace Obratec.Surveyor
{
	using System;
	using Obratec.DataBinding;

	/// <summary>A pose reported by a tracker: translation, rotation (radians) and whether it is moving.</summary>
	public class FrameResourceContext
	{
		public double Tx, Ty, Tz;
		public double Rx, Ry, Rz;
		public bool Moving;

		public FrameResourceContext(double tx, double ty, double tz, double rx, double ry, double rz, bool moving)
		{
			this.Tx = tx; this.Ty = ty; this.Tz = tz;
			this.Rx = rx; this.Ry = ry; this.Rz = rz;
			this.Moving = moving;
		}
	}

	/// <summary>Stand-in for a tracked frame: reports the pose last set, raising "Location" when it changes.</summary>
	public class FrameResource : BindingSource
	{
		private FrameResourceContext _location = new FrameResourceContext(0, 0, 0, 0, 0, 0, false);

		public FrameResourceContext GetLocation()
		{
			FrameResourceContext l = this._location;
			return new FrameResourceContext(l.Tx, l.Ty, l.Tz, l.Rx, l.Ry, l.Rz, l.Moving);
		}

		/// <summary>Sets the pose, as the tracker reports it.</summary>
		public void SetLocation(FrameResourceContext location)
		{
			this._location = location;
			this.OnChanged("Location", EventArgs.Empty);
		}
	}
}

// Namespaces 008 imports without using a type from them; each needs one type so the import resolves.
namespace Obratec.Shared { /// <summary>Marks the namespace.</summary>
	public static class NamespaceMarker { } }
namespace Obratec.ScaleObject { /// <summary>Marks the namespace.</summary>
	public static class NamespaceMarker { } }
namespace Obratec.Math { /// <summary>Marks the namespace.</summary>
	public static class NamespaceMarker { } }
namespace Obratec.CoreLaser.Math { /// <summary>Marks the namespace.</summary>
	public static class NamespaceMarker { } }
namespace Obratec.IO.StorageHandling { /// <summary>Marks the namespace.</summary>
	public static class NamespaceMarker { } }
namespace Obratec.CoreLaser.Projection.Projection2D.Touch { /// <summary>Marks the namespace.</summary>
	public static class NamespaceMarker { } }
