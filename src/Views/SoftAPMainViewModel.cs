using System.Collections.Specialized;
using System.Linq;
using System.Net.NetworkInformation;

using Atheros.Net;
using Atheros.Toolkit;
using Atheros.Toolkit.Navigability;
using Wcct.SoftAP.Services;

namespace Wcct.SoftAP.Views
{
    /// <summary>
    /// View model for the hosted network page; the state, name and password it checks come from the
    /// ObservableHostedNetwork base.
    /// </summary>
    public sealed class SoftAPMainViewModel : ObservableHostedNetwork, INavigationAware
    {
        #region Public Members

        /// <summary>
        /// Initializes a new instance of the <see cref="SoftAPMainViewModel"/> class.
        /// </summary>
        public SoftAPMainViewModel()
        {
            // Both commands are built here so the setters and state handlers can always call
            // RaiseCanExecuteChanged on them.
            this.StartNetworkCommand = new DelegateCommand<object>(StartNetwork, CanStartNetwork);
            this.StopNetworkCommand = new DelegateCommand<object>(StopNetwork, CanStopNetwork);
        }

        /// <summary>
        /// Gets or sets the available network interfaces.
        /// </summary>
        /// <value>The network interfaces.</value>
        public NetworkInterfaceCollection NetworkInterfaces
        {
            get
            {
                return _networkInterfaces;
            }
            private set
            {
                if (_networkInterfaces != value)
                {
                    _networkInterfaces = value;
                    RaisePropertyChanged("NetworkInterfaces");
                }
            }
        }

        /// <summary>
        /// Gets or sets the network interface to share to DFS.
        /// </summary>
        /// <value>The sharing network interface.</value>
        public NetworkInterface SharingNetworkInterface
        {
            get
            {
                return _sharingNetworkInterface;
            }

            set
            {
                if (_sharingNetworkInterface != value)
                {
                    _sharingNetworkInterface = value;

                    // A null selection is kept locally but never pushed to the service, so the
                    // service keeps its last non-null interface.
                    if (_sharingNetworkInterface != null)
                    {
                        _hostedNetworkService.SharingNetworkInterface = _sharingNetworkInterface;
                    }

                    RaisePropertyChanged("SharingNetworkInterface");
                    // Both commands are requeried whenever the shared interface changes.
                    StartNetworkCommand.RaiseCanExecuteChanged();
                    StopNetworkCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Gets the command to start DFS.
        /// </summary>
        /// <value>The start network command.</value>
        public DelegateCommand<object> StartNetworkCommand
        {
            get
            {
                return _startNetworkCommand;
            }

            private set
            {
                if (_startNetworkCommand != value)
                {
                    _startNetworkCommand = value;
                    RaisePropertyChanged("StartNetworkCommand");
                }
            }
        }

        /// <summary>
        /// Gets the command to stop the DFS.
        /// </summary>
        /// <value>The stop network command.</value>
        public DelegateCommand<object> StopNetworkCommand
        {
            get
            {
                return _stopNetworkCommand;
            }

            private set
            {
                if (_stopNetworkCommand != value)
                {
                    _stopNetworkCommand = value;
                    RaisePropertyChanged("StopNetworkCommand");
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// To start the WLAN DFS network.
        /// </summary>
        /// <param name="parameter">The parameter of command.</param>
        private void StartNetwork(object parameter)
        {
            // The result arrives later through the callback; a failure only shows a message box
            // and does not undo the saved name and password.
            _hostedNetworkService.StartAsync((sender, result, error) =>
                                    {
                                        if (!result)
                                        {
                                            SoftAPMessageBox.ShowStartError(error);
                                        }
                                    });

            // This runs right after the start is requested, not after it succeeds, so settings are
            // saved even when starting fails.
            SaveAPNamePassword();
        }

        /// <summary>
        /// Determines whether this instance [can start DFS network] the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter of command.</param>
        /// <returns>
        /// true if this instance [can start DFS network] the specified parameter; otherwise, false.
        /// </returns>
        private bool CanStartNetwork(object parameter)
        {
            // Starting is allowed from Stopped or Unavailable, and only while both the name and
            // the password pass validation.
            return ((NetworkState == WlanHostedNetworkServiceState.Stopped ||
                    NetworkState == WlanHostedNetworkServiceState.Unavailable) &&
                    NetowrkValidation.ValidateNetworkName(NetworkName) &&
                    NetowrkValidation.ValidateNetworkPassword(Password));
        }

        /// <summary>
        /// To stop the WLAN DFS.
        /// </summary>
        /// <param name="parameter">The parameter of command.</param>
        private void StopNetwork(object parameter)
        {
            _hostedNetworkService.StopAsync((sender, result, error) =>
                                    {
                                        if (!result)
                                        {
                                            SoftAPMessageBox.ShowStopError(error);
                                        }
                                    });
        }

        /// <summary>
        /// Determines whether this instance can stop DFS the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter of command.</param>
        /// <returns>
        /// true if this instance can stop DFS the specified parameter; otherwise, false.
        /// </returns>
        private bool CanStopNetwork(object parameter)
        {
            // Stopping is allowed only when fully started, not while Starting or Stopping.
            return NetworkState == WlanHostedNetworkServiceState.Started;
        }

        /// <summary>
        /// Called when this instance is navigated to.
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The collection must be assigned before UpdateSharingNetworkInterface, which queries
            // it.
            NetworkInterfaces = _hostedNetworkService.NetworkInterfaces;
            UpdateSharingNetworkInterface();

            SubscribeNetworkStatusChangedEvents();

            ((INotifyCollectionChanged)NetworkInterfaces).CollectionChanged += OnNetworkInterfacesCollectionChanged;
        }

        /// <summary>
        /// Called when this instance is navigated from.
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            ((INotifyCollectionChanged)NetworkInterfaces).CollectionChanged -= OnNetworkInterfacesCollectionChanged;
            // Handlers are removed before the collection is cleared; after this, NetworkInterfaces
            // is null until the next navigation to this view.
            UnsubscribeNetworkStatusChangedEvents();
            NetworkInterfaces = null;
        }

        /// <summary>
        /// Called when [hosted network status changed].
        /// </summary>
        protected override void OnHostedNetworkStateChanged()
        {
            base.OnHostedNetworkStateChanged();

            // The service state gates both commands, so they are requeried after every state
            // change.
            StartNetworkCommand.RaiseCanExecuteChanged();
            StopNetworkCommand.RaiseCanExecuteChanged();
        }
        #endregion

        #region Private Member

        /// <summary>
        /// Called when the network interfaces collection changed.
        /// </summary>
        /// <param name="sender">The sender of event.</param>
        /// <param name="e">The event data.</param>
        private void OnNetworkInterfacesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Picks the shared interface again whenever interfaces are added or removed.
            UpdateSharingNetworkInterface();
        }

        /// <summary>
        /// Updates the sharing network interface.
        /// </summary>
        private void UpdateSharingNetworkInterface()
        {
            // Keeps the current choice if an interface with the same Id is still present.
            NetworkInterface value = (from i in NetworkInterfaces
                                      where (SharingNetworkInterface != null &&
                                             i.Id == SharingNetworkInterface.Id)
                                      select i).FirstOrDefault();

            if (value == null)
            {
                // Falls back to the interface the service last had, matched by Id.
                var cachedSharingNetworkInterface = _hostedNetworkService.SharingNetworkInterface;
                value = (from i in NetworkInterfaces
                         where (cachedSharingNetworkInterface != null &&
                                i.Id == cachedSharingNetworkInterface.Id)
                         select i
                         ).FirstOrDefault();

                if (value == null)
                {
                    // Next prefers the first active interface, then any interface; with an empty
                    // collection the result is null.
                    value = NetworkInterfaces.FirstOrDefault(i => i.GetIsActive());
                    if (value == null)
                    {
                        value = NetworkInterfaces.FirstOrDefault();
                    }
                }
            }

            SharingNetworkInterface = value;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// The available network interfaces.
        /// </summary>
        private NetworkInterfaceCollection _networkInterfaces;

        /// <summary>
        /// The network interface to share to DFS.
        /// </summary>
        private NetworkInterface _sharingNetworkInterface;

        /// <summary>
        /// The delegate command to command of start DFS.
        /// </summary>
        private DelegateCommand<object> _startNetworkCommand;

        /// <summary>
        /// The delegate command to the command to stop DFS.
        /// </summary>
        private DelegateCommand<object> _stopNetworkCommand;
        #endregion
    }
}
