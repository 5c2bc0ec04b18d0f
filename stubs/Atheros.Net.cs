// Stand-in for the Wi-Fi hosted-network API and the machine's network adapters (Atheros.Net): a
// simulated device that behaves as Windows does. The hosted network is one per machine; each
// WlanHostedNetwork is a handle on it. SimulatedDevice is the device's side, for the example and
// the tests only: peers join and leave, the radio goes off and on, adapters come and go.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;

namespace Atheros.Net
{
    public enum WlanHostedNetworkState
    {
        Unavailable,
        Stopped,
        Started,
    }

    public enum WlanHostedNetworkStatusChangedProperty
    {
        State,
        PeerState,
        RadioState,
        SecongaryKey,
    }

    /// <summary>
    /// A failure of the hosted-network API, with its Windows error code.
    /// </summary>
    public class WlanException : Win32Exception
    {
        public WlanException(int nativeErrorCode, string message)
            : base(nativeErrorCode, message)
        {
        }
    }

    public class WlanHostedNetworkConnectionSettings
    {
        public WlanHostedNetworkConnectionSettings(string ssid, uint maxNumberOfPeers)
        {
            FriendlySsid = ssid;
            MaxNumberOfPeers = maxNumberOfPeers;
        }

        public string FriendlySsid { get; }

        public uint MaxNumberOfPeers { get; }
    }

    public class WlanHostedNetworkSecondaryKey
    {
        public WlanHostedNetworkSecondaryKey(string keyData, bool isPassPhrase, bool isPersistent)
        {
            KeyData = keyData;
            IsPassPhrase = isPassPhrase;
            IsPersistent = isPersistent;
        }

        public string KeyData { get; }

        public bool IsPassPhrase { get; }

        public bool IsPersistent { get; }
    }

    public class WlanHostedNetworkStatus
    {
        internal WlanHostedNetworkStatus(WlanHostedNetworkState state, Guid ipDeviceId)
        {
            State = state;
            IPDeviceId = ipDeviceId;
        }

        public WlanHostedNetworkState State { get; }

        /// <summary>
        /// Gets the id of the hosted network's own virtual adapter.
        /// </summary>
        public Guid IPDeviceId { get; }
    }

    public class WlanHostedNetworkStatusChangedEventArgs : EventArgs
    {
        public WlanHostedNetworkStatusChangedEventArgs(WlanHostedNetworkStatusChangedProperty property)
        {
            Property = property;
        }

        public WlanHostedNetworkStatusChangedProperty Property { get; }
    }

    /// <summary>
    /// The MAC addresses of the connected peers.
    /// </summary>
    public class WlanHostedNetworkPeerCollection : ObservableCollection<string>
    {
    }

    public class NetworkInterfaceCollection : ObservableCollection<NetworkInterface>
    {
    }

    /// <summary>
    /// A handle on the machine's hosted network.
    /// </summary>
    public sealed class WlanHostedNetwork : IDisposable
    {
        private const int ERROR_INVALID_PARAMETER = 87;
        private const int ERROR_BAD_CONFIGURATION = 1610;
        private const int ERROR_INVALID_STATE = 5023;

        public WlanHostedNetwork()
        {
            lock (SimulatedDevice.Sync)
            {
                SimulatedDevice.Handles.Add(this);
            }
        }

        public event EventHandler<WlanHostedNetworkStatusChangedEventArgs> StatusChanged;

        public WlanHostedNetworkConnectionSettings ConnectionSettings
        {
            get
            {
                var settings = SimulatedDevice.ConnectionSettings;
                if (settings == null)
                {
                    throw new WlanException(ERROR_BAD_CONFIGURATION, "The hosted network has no settings.");
                }

                return settings;
            }
            set
            {
                if (value == null || string.IsNullOrEmpty(value.FriendlySsid) || value.FriendlySsid.Length > 32
                    || value.MaxNumberOfPeers < 1 || value.MaxNumberOfPeers > 100)
                {
                    throw new WlanException(ERROR_INVALID_PARAMETER, "The connection settings are not valid.");
                }

                SimulatedDevice.ConnectionSettings = value;
            }
        }

        public WlanHostedNetworkSecondaryKey SecondaryKey
        {
            get { return SimulatedDevice.SecondaryKey; }
            set
            {
                if (value == null || value.KeyData == null
                    || (value.IsPassPhrase && (value.KeyData.Length < 8 || value.KeyData.Length > 63)))
                {
                    throw new WlanException(ERROR_INVALID_PARAMETER, "The key is not valid.");
                }

                SimulatedDevice.SecondaryKey = value;
                SimulatedDevice.RaiseStatusChanged(WlanHostedNetworkStatusChangedProperty.SecongaryKey);
            }
        }

        /// <summary>
        /// Gets the network's status; null while the network is unavailable, as there is none to query.
        /// </summary>
        public WlanHostedNetworkStatus Status
        {
            get
            {
                WlanHostedNetworkState state = SimulatedDevice.State;
                return state == WlanHostedNetworkState.Unavailable
                    ? null
                    : new WlanHostedNetworkStatus(state, SimulatedDevice.HostedNetworkAdapterId);
            }
        }

        public WlanHostedNetworkPeerCollection Peers
        {
            get { return SimulatedDevice.Peers; }
        }

        public void Start()
        {
            lock (SimulatedDevice.Sync)
            {
                if (SimulatedDevice.State == WlanHostedNetworkState.Unavailable)
                {
                    throw new WlanException(ERROR_INVALID_STATE, "The radio is off.");
                }

                if (SimulatedDevice.ConnectionSettings == null || SimulatedDevice.SecondaryKey == null)
                {
                    throw new WlanException(ERROR_BAD_CONFIGURATION, "The hosted network has no settings or key.");
                }

                if (SimulatedDevice.State == WlanHostedNetworkState.Started)
                {
                    return;
                }

                SimulatedDevice.State = WlanHostedNetworkState.Started;
            }

            SimulatedDevice.RaiseStatusChanged(WlanHostedNetworkStatusChangedProperty.State);
        }

        public void Stop()
        {
            lock (SimulatedDevice.Sync)
            {
                if (SimulatedDevice.State != WlanHostedNetworkState.Started)
                {
                    return;
                }

                SimulatedDevice.State = WlanHostedNetworkState.Stopped;
            }

            SimulatedDevice.Peers.Clear();
            SimulatedDevice.RaiseStatusChanged(WlanHostedNetworkStatusChangedProperty.State);
        }

        public void Dispose()
        {
            lock (SimulatedDevice.Sync)
            {
                SimulatedDevice.Handles.Remove(this);
            }
        }

        internal void OnStatusChanged(WlanHostedNetworkStatusChangedEventArgs e)
        {
            var handler = StatusChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }

    /// <summary>
    /// A simulated adapter of the machine.
    /// </summary>
    public sealed class SimulatedNetworkInterface : NetworkInterface
    {
        /// <summary>
        /// Only Id, Name, Description, NetworkInterfaceType and OperationalStatus are overridden.
        /// Other NetworkInterface members, such as GetIPProperties, keep the base class body, which
        /// throws NotImplementedException, whereas a real Windows adapter answers them.
        /// </summary>
        public SimulatedNetworkInterface(string id, string name, NetworkInterfaceType type, OperationalStatus status,
            bool isPCIDevice, bool isBluetoothDevice)
        {
            Id = id;
            Name = name;
            NetworkInterfaceType = type;
            OperationalStatus = status;
            IsPCIDevice = isPCIDevice;
            IsBluetoothDevice = isBluetoothDevice;
        }

        public override string Id { get; }

        public override string Name { get; }

        public override string Description
        {
            // The description repeats the name, whereas on Windows an adapter's description is its
            // hardware's own text and differs from the connection name.
            get { return Name; }
        }

        public override NetworkInterfaceType NetworkInterfaceType { get; }

        public override OperationalStatus OperationalStatus { get; }

        public bool IsPCIDevice { get; }

        public bool IsBluetoothDevice { get; }
    }

    /// <summary>
    /// What Windows tells of an adapter beside NetworkInterface.
    /// </summary>
    public static class NetworkInterfaceExtensions
    {
        public static bool GetIsActive(this NetworkInterface networkInterface)
        {
            return networkInterface.OperationalStatus == OperationalStatus.Up;
        }

        public static bool GetIsBluetoothDevice(this NetworkInterface networkInterface)
        {
            var adapter = networkInterface as SimulatedNetworkInterface;
            return adapter != null && adapter.IsBluetoothDevice;
        }

        public static bool GetIsPCIDevice(this NetworkInterface networkInterface)
        {
            var adapter = networkInterface as SimulatedNetworkInterface;
            return adapter != null && adapter.IsPCIDevice;
        }
    }

    /// <summary>
    /// The machine's adapters that pass the filter, kept current as adapters come and go.
    /// </summary>
    public sealed class NetworkInterfaceObserver : IDisposable
    {
        private readonly Func<NetworkInterface, bool> _filter;

        public NetworkInterfaceObserver(Func<NetworkInterface, bool> filter)
        {
            _filter = filter;
            NetworkInterfaces = new NetworkInterfaceCollection();
            foreach (NetworkInterface adapter in SimulatedDevice.Adapters.Where(filter))
            {
                NetworkInterfaces.Add(adapter);
            }

            SimulatedDevice.AdapterChanged += OnAdapterChanged;
        }

        public NetworkInterfaceCollection NetworkInterfaces { get; }

        private void OnAdapterChanged(NetworkInterface adapter, bool added)
        {
            if (!added)
            {
                NetworkInterfaces.Remove(adapter);
            }
            else if (_filter(adapter))
            {
                NetworkInterfaces.Add(adapter);
            }
        }

        public void Dispose()
        {
            SimulatedDevice.AdapterChanged -= OnAdapterChanged;
        }
    }

    /// <summary>
    /// Whether an adapter reaches the internet: so while connection sharing shares an active
    /// adapter of the machine to it.
    /// </summary>
    public sealed class NetworkConnectionConnectivityObserver : IDisposable
    {
        private readonly string _adapterId;
        private bool _isConnectedToInternet;

        public NetworkConnectionConnectivityObserver(Guid adapterId)
        {
            _adapterId = adapterId.ToString("B");
            _isConnectedToInternet = IsConnectedToInternet;
            SimulatedDevice.AdapterChanged += OnAdapterChanged;
            SimulatedDevice.SharingChanged += OnSharingChanged;
        }

        public event EventHandler IsConnectedToInternetChanged;

        public bool IsConnectedToInternet
        {
            get { return SimulatedDevice.IsSharedTo(_adapterId); }
        }

        private void OnAdapterChanged(NetworkInterface adapter, bool added)
        {
            OnSharingChanged();
        }

        private void OnSharingChanged()
        {
            bool isConnectedToInternet = IsConnectedToInternet;
            if (isConnectedToInternet != _isConnectedToInternet)
            {
                _isConnectedToInternet = isConnectedToInternet;
                var handler = IsConnectedToInternetChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        public void Dispose()
        {
            SimulatedDevice.AdapterChanged -= OnAdapterChanged;
            SimulatedDevice.SharingChanged -= OnSharingChanged;
        }
    }

    /// <summary>
    /// The simulated machine: its hosted network, its adapters and its one connection-sharing pair.
    /// At first the radio is on, the network Stopped and never configured.
    /// </summary>
    public static class SimulatedDevice
    {
        /// <summary>
        /// The id of the hosted network's own virtual adapter.
        /// </summary>
        public static readonly Guid HostedNetworkAdapterId = new Guid("{4F1D2C61-8E5B-4A37-9C02-3B7E6A9D5F10}");

        internal static readonly object Sync = new object();
        internal static readonly List<WlanHostedNetwork> Handles = new List<WlanHostedNetwork>();
        internal static WlanHostedNetworkConnectionSettings ConnectionSettings;
        internal static WlanHostedNetworkSecondaryKey SecondaryKey;
        internal static WlanHostedNetworkState State;
        internal static WlanHostedNetworkPeerCollection Peers;
        internal static string SharingPublicId;
        internal static string SharingPrivateId;
        private static List<NetworkInterface> _adapters;

        static SimulatedDevice()
        {
            Reset();
        }

        internal static event Action<NetworkInterface, bool> AdapterChanged;

        internal static event Action SharingChanged;

        /// <summary>
        /// Gets the machine's adapters: a PCI Wi-Fi adapter not connected, a wired PCI adapter
        /// connected, the Bluetooth adapter of the same PCI card, a loopback, a tunnel and the
        /// hosted network's virtual adapter.
        /// </summary>
        public static IList<NetworkInterface> Adapters
        {
            get
            {
                lock (Sync)
                {
                    return _adapters.ToList();
                }
            }
        }

        /// <summary>
        /// Puts the machine back as it is at first, with no handle or observer attached.
        /// </summary>
        public static void Reset()
        {
            lock (Sync)
            {
                Handles.Clear();
                AdapterChanged = null;
                SharingChanged = null;
                ConnectionSettings = null;
                SecondaryKey = null;
                State = WlanHostedNetworkState.Stopped;
                Peers = new WlanHostedNetworkPeerCollection();
                SharingPublicId = null;
                SharingPrivateId = null;
                _adapters = new List<NetworkInterface>
                {
                    new SimulatedNetworkInterface("{8A6C3E12-5D47-4B9F-A1E0-7C2B9D4F6E31}", "Wi-Fi",
                        NetworkInterfaceType.Wireless80211, OperationalStatus.Down, true, false),
                    new SimulatedNetworkInterface("{2D9B7F40-13C6-4E8A-B5D2-0F6A1C3E9B72}", "Ethernet",
                        NetworkInterfaceType.Ethernet, OperationalStatus.Up, true, false),
                    new SimulatedNetworkInterface("{C3E58A91-7B20-4D6F-8E14-5A9F2B7D0C63}", "Bluetooth Network Connection",
                        NetworkInterfaceType.Ethernet, OperationalStatus.Down, true, true),
                    new SimulatedNetworkInterface("{0B4F6D28-9E31-4A75-B8C6-2D1E7F5A3B94}", "Loopback Pseudo-Interface 1",
                        NetworkInterfaceType.Loopback, OperationalStatus.Up, false, false),
                    new SimulatedNetworkInterface("{7E2A9C53-4F18-4B6D-9A07-E3C5B1D8F426}", "Teredo Tunneling Pseudo-Interface",
                        NetworkInterfaceType.Tunnel, OperationalStatus.Up, false, false),
                    new SimulatedNetworkInterface(HostedNetworkAdapterId.ToString("B").ToUpperInvariant(), "Local Area Connection* 2",
                        NetworkInterfaceType.Wireless80211, OperationalStatus.Up, false, false),
                };
            }
        }

        /// <summary>
        /// A peer asks to join; refused unless the network is Started with room for one more.
        /// </summary>
        public static bool JoinPeer(string macAddress)
        {
            lock (Sync)
            {
                if (State != WlanHostedNetworkState.Started
                    || Peers.Count >= ConnectionSettings.MaxNumberOfPeers
                    || Peers.Contains(macAddress))
                {
                    return false;
                }
            }

            Peers.Add(macAddress);
            RaiseStatusChanged(WlanHostedNetworkStatusChangedProperty.PeerState);
            return true;
        }

        public static bool LeavePeer(string macAddress)
        {
            if (!Peers.Remove(macAddress))
            {
                return false;
            }

            RaiseStatusChanged(WlanHostedNetworkStatusChangedProperty.PeerState);
            return true;
        }

        /// <summary>
        /// The radio off makes the network Unavailable and drops the peers; on again, it is Stopped.
        /// </summary>
        public static void SetRadio(bool isOn)
        {
            lock (Sync)
            {
                if (isOn == (State != WlanHostedNetworkState.Unavailable))
                {
                    return;
                }

                State = isOn ? WlanHostedNetworkState.Stopped : WlanHostedNetworkState.Unavailable;
            }

            Peers.Clear();
            RaiseStatusChanged(WlanHostedNetworkStatusChangedProperty.RadioState);
        }

        public static void AddAdapter(NetworkInterface adapter)
        {
            lock (Sync)
            {
                _adapters.Add(adapter);
            }

            AdapterChanged?.Invoke(adapter, true);
        }

        public static void RemoveAdapter(NetworkInterface adapter)
        {
            lock (Sync)
            {
                _adapters.Remove(adapter);
            }

            AdapterChanged?.Invoke(adapter, false);
        }

        internal static void SetSharing(string publicId, string privateId)
        {
            lock (Sync)
            {
                SharingPublicId = publicId;
                SharingPrivateId = privateId;
            }

            SharingChanged?.Invoke();
        }

        internal static bool IsSharedTo(string privateId)
        {
            lock (Sync)
            {
                NetworkInterface shared = FindAdapter(SharingPublicId);
                return string.Equals(SharingPrivateId, privateId, StringComparison.OrdinalIgnoreCase)
                    && shared != null && shared.GetIsActive();
            }
        }

        /// <summary>
        /// Finds the machine's adapter with the id, in any case; null when there is none.
        /// </summary>
        internal static NetworkInterface FindAdapter(string id)
        {
            lock (Sync)
            {
                return _adapters.FirstOrDefault(a => string.Equals(a.Id, id, StringComparison.OrdinalIgnoreCase));
            }
        }

        internal static void RaiseStatusChanged(WlanHostedNetworkStatusChangedProperty property)
        {
            WlanHostedNetwork[] handles;
            lock (Sync)
            {
                handles = Handles.ToArray();
            }

            var e = new WlanHostedNetworkStatusChangedEventArgs(property);
            foreach (WlanHostedNetwork handle in handles)
            {
                handle.OnStatusChanged(e);
            }
        }
    }
}
