/*
 * Runs a WLAN hosted network as a service with a state, optional Internet Connection Sharing (ICS)
 * and a connectivity observer. The constructor loads the saved SSID and key, hooks status changes
 * and computes the first state. StartAsync and StopAsync set Starting or Stopping at once and do
 * the blocking work on a thread-pool thread. They then post UpdateNetworkStatus and the caller's
 * callback to the synchronization context captured at construction. UpdateNetworkStatus is where
 * the hosted network status maps to State, and it starts or stops the connectivity observer only
 * while a status change is pending.
 */
using System;
using System.Threading;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Atheros.Net;
using Wcct.Infrastructure;
using AthNetAgentLib;

namespace Wcct.SoftAP.Services
{
    public sealed class WlanHostedNetworkService : IWlanHostedNetworkService, IDisposable
    {
        /// <summary>
        /// Captured from the constructing thread. The Post calls in StartAsync and StopAsync need
        /// it to be non-null, so the service must be built on a thread that has a synchronization
        /// context.
        /// </summary>
        private readonly SynchronizationContext _synchronizationContext;

        private readonly WlanHostedNetwork _hostedNetwork;

        private readonly NetworkInterfaceObserver _networkInterfaceObserver;

        /// <summary>
        /// Stays null when the COM object cannot be created. IsIcsEnabled then returns null, so
        /// TryStartIcs does nothing and TryStopIcs only logs.
        /// </summary>
        private readonly AthNetSharingManager _netSharingManager;

        /// <summary>
        /// Set only by StartConectivityObserver and cleared by StopConectivityObserver;
        /// IsConnectedToNetwork reads false whenever it is null.
        /// </summary>
        private NetworkConnectionConnectivityObserver _conectivityObserver;

        /// <summary>
        /// Every status change except a secondary key change sets this, and UpdateNetworkStatus
        /// clears it when it sees a new state. Only while it is set does a state change start or
        /// stop the connectivity observer. Starting at true lets the constructor's first update act
        /// on it.
        /// </summary>
        private bool _isHostedNetworkStatusPending = true;

        private WlanHostedNetworkServiceState _state;

        public WlanHostedNetworkService(uint maxNumberOfPeers)
        {
            _synchronizationContext = SynchronizationContext.Current;
            _hostedNetwork = new WlanHostedNetwork();
            _networkInterfaceObserver = new NetworkInterfaceObserver(CanSupportNetworkInterfaceSharing);

            try
            {
                _netSharingManager = new AthNetSharingManagerClass();
            }
            catch(COMException ex)
            {
                Logging.Error("WlanHostedNetworkService -> Failed to initialize AthNetSharingManager: {0}", ex);
            }
            
            _hostedNetwork.StatusChanged += OnHostedNetworkStatusChanged;

            InitializeConnectionConfiguration(maxNumberOfPeers);

            // Computes the initial State from the live status. Because the pending flag starts
            // true, a network that is already running here also gets its connectivity observer.
            UpdateNetworkStatus();
        }

        public string Name
        {
            get;
            set;
        }

        public string Password
        {
            get;
            set;
        }

        public NetworkInterface SharingNetworkInterface
        {
            get;
            set;
        }

        public uint MaxNumberOfPeers
        {
            get;
            private set;
        }

        public WlanHostedNetworkServiceState State
        {
            get { return _state; }
            // Every assignment raises StateChanged, even with an unchanged value;
            // UpdateNetworkStatus avoids that by returning early when the state is unchanged.
            private set
            {
                _state = value;
                RaiseStateChanged();
            }
        }

        public WlanHostedNetworkPeerCollection Peers
        {
            get { return _hostedNetwork.Peers; }
        }

        public bool IsConnectedToNetwork
        {
            get 
            {
                if (_conectivityObserver == null)
                    return false;

                return _conectivityObserver.IsConnectedToInternet;
            }
        }

        public NetworkInterfaceCollection NetworkInterfaces
        {
            get { return _networkInterfaceObserver.NetworkInterfaces; }
        }

        /// <summary>
        /// Returns the hosted adapter GUID in the braced "B" form. That is the form IsIcsEnabled
        /// compares with the sharing manager's private ID and the form TryStartIcs passes to
        /// Enable.
        /// </summary>
        public string FriendlyNetworkId
        {
            get
            {
                WlanHostedNetworkStatus status = _hostedNetwork.Status;
                if (status == null)
                    return null;

                return status.IPDeviceId.ToString("B");
            }
        }

        #region Event StateChanged
        public event EventHandler StateChanged;

        private void RaiseStateChanged()
        {
            var handler = StateChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Event ConnectivityChanged
        public event EventHandler ConnectivityChanged;

        private void RaiseConnectivityChanged()
        {
            var handler = ConnectivityChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion

        public void StartAsync(AsyncResultEventHandler completeCallBack)
        {
            // Starting is allowed only from a state other than Starting, Stopping and Started,
            // such as Stopped or Unavailable. A refused call leaves State alone and reports false
            // with an InvalidOperationException, synchronously on the caller's thread.
            if (   State == WlanHostedNetworkServiceState.Starting
                || State == WlanHostedNetworkServiceState.Stopping
                || State == WlanHostedNetworkServiceState.Started)
            {
                InvalidOperationException exception = new InvalidOperationException("Invlid state to start the hosted network");

                if (completeCallBack != null)
                {
                    completeCallBack(this, false, exception);
                }

                return;
            }

            // Set before queuing, so StateChanged fires right away and any StartAsync or StopAsync
            // issued before the work ends is refused. Status changes that arrive meanwhile only
            // set the pending flag.
            State = WlanHostedNetworkServiceState.Starting;

            ThreadPool.QueueUserWorkItem(s =>
            {
                bool result = true;
                Exception exception = null;

                try
                {
                    // Applies Name, MaxNumberOfPeers and Password as they stand now, so edits made
                    // through ObservableHostedNetwork take effect on the next start.
                    var connectionSettings = new WlanHostedNetworkConnectionSettings(Name, MaxNumberOfPeers);
                    _hostedNetwork.ConnectionSettings = connectionSettings;

                    var secondaryKey = new WlanHostedNetworkSecondaryKey(Password, true, true);
                    _hostedNetwork.SecondaryKey = secondaryKey;

                    _hostedNetwork.Start();
                    // Runs only after Start succeeds. An ICS failure therefore leaves the network
                    // started but reports false with the sharing exception, which SoftAPMessageBox
                    // shows as an ICS warning for COMException and InvalidCastException.
                    TryStartIcs();
                }
                catch (Exception ex)
                {
                    result = false;
                    exception = ex;
                }

                // On the captured context, UpdateNetworkStatus replaces Starting with the state
                // mapped from the current status before the callback runs, so the callback sees
                // the recomputed State.
                _synchronizationContext.Post(o =>
                {
                    UpdateNetworkStatus();

                    if (completeCallBack != null)
                    {
                        completeCallBack(this, result, exception);
                    }
                }, null);
            });
        }

        public void StopAsync(AsyncResultEventHandler completeCallBack)
        {
            if (   State == WlanHostedNetworkServiceState.Starting
                || State == WlanHostedNetworkServiceState.Stopping
                || State == WlanHostedNetworkServiceState.Stopped)
            {
                InvalidOperationException exception = new InvalidOperationException("Invlid state to start the hosted network");
                if (completeCallBack != null)
                {
                    completeCallBack(this, false, exception);
                }

                return;
            }

            State = WlanHostedNetworkServiceState.Stopping;

            ThreadPool.QueueUserWorkItem(s =>
            {
                bool result = true;
                Exception exception = null;

                // ICS is stopped first, in its own try block, so a sharing failure does not keep
                // the hosted network from stopping. When both steps fail, the exception from Stop
                // replaces the sharing one.
                try
                {
                    TryStopIcs();
                }
                catch(Exception ex)
                {
                    result = false;
                    exception = ex;
                }

                try
                {
                    _hostedNetwork.Stop();
                }
                catch (Exception ex)
                {
                    result = false;
                    exception = ex;
                }

                _synchronizationContext.Post(o =>
                {
                    UpdateNetworkStatus();

                    if (completeCallBack != null)
                    {
                        completeCallBack(this, result, exception);
                    }
                }, null);
            });
        }

        private void InitializeConnectionConfiguration(uint maxNumberOfPeers)
        {
            MaxNumberOfPeers = maxNumberOfPeers;

            string name = null;
            try
            {
                var connectionSettings = _hostedNetwork.ConnectionSettings;

                name = connectionSettings == null ? null : connectionSettings.FriendlySsid;
            }
            catch (WlanException ex)
            {
                // For native error 1610, which is logged as a bad configuration, the machine name
                // is used instead. Any other query error leaves name null for the validation
                // below.
                if (ex.NativeErrorCode == 1610u)
                {
                    Logging.Warn("InitializeConnectionSettings -> Query the wlan hosted network connection settings failed with bad configuration.");
                    name = Environment.MachineName;
                }
                else
                {
                    Logging.Error("InitializeConnectionSettings -> Failed to query the wlan hosted network connection settings:{0}.", ex);
                }
            }

            // A name that fails validation, including one taken from the machine name, is replaced
            // by a random valid one, so Name is set on every path.
            if (NetowrkValidation.ValidateNetworkName(name))
            {
                Name = name;
            }
            else
            {
                Name = NetowrkValidation.GetRandomValidNetworkName();
            }

            try
            {
                var secondaryKey = _hostedNetwork.SecondaryKey;
                // If this query throws, Password keeps its prior value. It is not validated here;
                // CanStartNetwork in the menu model checks it before a start.
                Password = secondaryKey == null ? null : secondaryKey.KeyData;
            }
            catch (WlanException ex)
            {
                Logging.Error("InitializeConnectionSettings -> Failed to query the wlan hosted network secondaryKey:{0}.", ex);
            }
        }

        private void OnHostedNetworkStatusChanged(object sender, WlanHostedNetworkStatusChangedEventArgs e)
        {
            // Secondary key changes neither mark the status pending nor recompute State.
            if (e.Property == WlanHostedNetworkStatusChangedProperty.SecongaryKey)
                return;

            _isHostedNetworkStatusPending = true;
            // While a start or stop is in flight, the update is deferred to the worker's posted
            // UpdateNetworkStatus, which then finds the pending flag set. This keeps an
            // intermediate status from replacing Starting or Stopping early.
            if (State == WlanHostedNetworkServiceState.Starting || State == WlanHostedNetworkServiceState.Stopping)
                return;
            
            UpdateNetworkStatus();
        }

        /// <summary>
        /// Maps the status to a service state: null or Unavailable gives Unavailable, Started and
        /// Stopped map directly, and any other status keeps the current state.
        /// </summary>
        private void UpdateNetworkStatus()
        {
            WlanHostedNetworkServiceState state = _state;
            WlanHostedNetworkStatus status = _hostedNetwork.Status;
            if (status == null || status.State == WlanHostedNetworkState.Unavailable)
            {
                state = WlanHostedNetworkServiceState.Unavailable;
            }
            else if (status.State == WlanHostedNetworkState.Started)
            {
                state = WlanHostedNetworkServiceState.Started;
            }
            else if (status.State == WlanHostedNetworkState.Stopped)
            {
                state = WlanHostedNetworkServiceState.Stopped;
            }

            // An unchanged state returns before the pending flag is cleared, so the pending change
            // is kept for a later call that does see a new state. For example, Started to Started
            // leaves the observer and the flag untouched and raises no StateChanged.
            if (state == _state)
                return;

            // The observer is adjusted once per pending status. For example, Starting becoming
            // Started with the flag set creates the observer on the hosted adapter, and Started
            // becoming Stopped disposes it.
            if (_isHostedNetworkStatusPending)
            {
                _isHostedNetworkStatusPending = false;
                if (state == WlanHostedNetworkServiceState.Stopped || state == WlanHostedNetworkServiceState.Unavailable)
                {
                    StopConectivityObserver();
                }
                else if (state == WlanHostedNetworkServiceState.Started)
                {
                    StartConectivityObserver(status.IPDeviceId);
                }
            }
            
            // Set after the observer is adjusted, so StateChanged handlers that read
            // IsConnectedToNetwork see the observer that matches the new state.
            State = state;
        }

        #region StartConectivityObserver
        private void StartConectivityObserver(Guid adapterId)
        {
            // Creating an observer only when none exists keeps a single subscription. The event
            // raised here tells listeners that IsConnectedToNetwork now comes from a live
            // observer.
            if (_conectivityObserver == null)
            {
                _conectivityObserver = new NetworkConnectionConnectivityObserver(adapterId);
                _conectivityObserver.IsConnectedToInternetChanged += OnConnectivityObserverIsConnectedToInternetChanged;

                RaiseConnectivityChanged();
            }
        }

        private void OnConnectivityObserverIsConnectedToInternetChanged(object sender, EventArgs e)
        {
            RaiseConnectivityChanged();
        }
        #endregion

        #region StopConectivityObserver
        private void StopConectivityObserver()
        {
            // Unsubscribes before disposing so the disposed observer no longer feeds
            // ConnectivityChanged. The event is raised once afterwards because
            // IsConnectedToNetwork now reads false.
            if (_conectivityObserver != null)
            {
                _conectivityObserver.IsConnectedToInternetChanged -= OnConnectivityObserverIsConnectedToInternetChanged;
                _conectivityObserver.Dispose();
                _conectivityObserver = null;

                RaiseConnectivityChanged();
            }
        }
        #endregion

        #region (ICS Operate)
        /// <summary>
        /// Null means there is no sharing manager. True means the manager's private ID equals this
        /// hosted adapter's ID, ignoring case. False covers every other pairing, including sharing
        /// between other adapters.
        /// </summary>
        private bool? IsIcsEnabled
        {
            get
            {
                if (_netSharingManager == null)
                    return null;

                string publicId = null;
                string privateId = null;

                _netSharingManager.GetSharingId(ref publicId, ref privateId);

                if (string.Compare(FriendlyNetworkId, privateId, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    Logging.Info("Ignore to start ICS because it has been started already.");
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns false without touching sharing when no public interface is chosen, when sharing
        /// is already on this adapter, or when there is no manager. Otherwise it shares
        /// SharingNetworkInterface to the hosted adapter, and any exception from Enable reaches
        /// StartAsync's catch.
        /// </summary>
        private bool TryStartIcs()
        {
            if (this.SharingNetworkInterface == null)
                return false;
           
            var sharingEnabled = IsIcsEnabled;
            if (sharingEnabled == true || sharingEnabled == null)
                return false;

            _netSharingManager.Enable(this.SharingNetworkInterface.Id, this.FriendlyNetworkId);
            Logging.Info("Successfully start ICS with public adapter: {0}, private adapter: {1}", this.SharingNetworkInterface.Id, this.FriendlyNetworkId);
            return true;
        }

        private void TryStartIcsBackground()
        {
            try
            {
                var sharingEnabled = IsIcsEnabled;
                if (sharingEnabled == true || sharingEnabled == null)
                    return;
            }
            catch (Exception e)
            {
                Logging.Error("WlanHostedNetworkService.TryStartIcsBackground Failed: {0}", e);
            }
            
            ThreadPool.QueueUserWorkItem(s =>
            {
                try
                {
                    this.TryStartIcs();
                }
                catch (Exception e)
                {
                    Logging.Error("WlanHostedNetworkService.TryStartIcs Failed: {0}", e);
                }
            });
        }

        /// <summary>
        /// Disables sharing only when it is on for this hosted adapter. With no sharing manager,
        /// IsIcsEnabled is null, so this only logs and returns false.
        /// </summary>
        private bool TryStopIcs()
        {
            var sharingEnabled = this.IsIcsEnabled;
            if (sharingEnabled == true)
            {
                _netSharingManager.ForceDisable();
                Logging.Info("Successfully stop ICS on private adapter: {0}", this.FriendlyNetworkId);
                return true;
            }
            Logging.Info("Stopping ICS was ignored");
            return false;
        }

        private void TryStopIcsBackground()
        {
            try
            {
                var sharingEnabled = this.IsIcsEnabled;
                if (sharingEnabled == false || sharingEnabled == null)
                    return;
            }
            catch (Exception e)
            {
                Logging.Error("WlanHostedNetworkService.TryStopIcsBackground Failed: {0}", e);
            }

            ThreadPool.QueueUserWorkItem(s =>
            {
                try
                {
                    this.TryStopIcs();
                }
                catch (Exception e)
                {
                    Logging.Error("WlanHostedNetworkService.TryStopICS Failed: {0}", e);
                }
            });
        }

        /// <summary>
        /// Filter given to NetworkInterfaceObserver that picks the interfaces offered as sharing
        /// sources. It rejects loopback, tunnel, Bluetooth and non-PCI interfaces and the hosted
        /// adapter itself. new Guid(ni.Id) expects the Id to be a GUID string and throws
        /// FormatException otherwise.
        /// </summary>
        private bool CanSupportNetworkInterfaceSharing(NetworkInterface ni)
        {
            if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback
                || ni.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
            {
                return false;
            }

            Guid adapterId = new Guid(ni.Id);
            WlanHostedNetworkStatus status = _hostedNetwork.Status;
            // With no status, no adapter is excluded on this ground.
            if (status != null && adapterId == status.IPDeviceId)
            {
                return false;
            }

            if (ni.GetIsBluetoothDevice())
            {
                return false;
            }

            if(!ni.GetIsPCIDevice())
            {
                return false;
            }
            
            return true;
        }
        #endregion

        public void Dispose()
        {
            // The connectivity observer goes last, through StopConectivityObserver, which raises
            // ConnectivityChanged once more if one was running.
            _hostedNetwork.Dispose();
            _networkInterfaceObserver.Dispose();

            StopConectivityObserver();
        }
    }
}
