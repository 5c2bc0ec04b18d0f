/*
 * A view-model base that exposes the hosted network service's name, password, state, peers and
 * connectivity as bindable properties. The constructor pushes saved settings into the service.
 * SubscribeNetworkStatusChangedEvents turns the service's StateChanged and ConnectivityChanged
 * into property-change notifications, and SaveAPNamePassword writes the service's values back to
 * settings.
 */
using System;
using Atheros.Toolkit;
using Atheros.Net;
using Wcct.SoftAP.Services;

namespace Wcct.SoftAP.Views
{
    public class ObservableHostedNetwork : ObservableObject
    {
        protected readonly IWlanHostedNetworkService _hostedNetworkService;

        public ObservableHostedNetwork()
        {
            _hostedNetworkService = ServiceLocator.GetInstance<IWlanHostedNetworkService>();

            // Only non-empty saved values override the service; otherwise the name and password
            // the service loaded from the hosted network configuration stay in place.
            if (!string.IsNullOrEmpty(Settings.APName))
            {
                _hostedNetworkService.Name = Settings.APName;
            }

            if (!string.IsNullOrEmpty(Settings.Password))
            {
                _hostedNetworkService.Password = Settings.Password;
            }
        }

        #region Network Name
        public string NetworkName
        {
            get { return _hostedNetworkService.Name; }
            set
            {
                // Writes through to the service and notifies only on a real change, so binding the
                // same value back raises nothing.
                if (_hostedNetworkService.Name != value)
                {
                    _hostedNetworkService.Name = value;

                    RaisePropertyChanged("NetworkName");
                }
            }
        }
        #endregion

        #region Password
        public string Password
        {
            get { return _hostedNetworkService.Password; }
            set
            {
                if (_hostedNetworkService.Password != value)
                {
                    _hostedNetworkService.Password = value;

                    RaisePropertyChanged("Password");
                }
            }
        }
        #endregion

        #region NetworkState
        public WlanHostedNetworkServiceState NetworkState
        {
            get { return _hostedNetworkService.State; }
        }

        #endregion

        public WlanHostedNetworkPeerCollection NetworkPeers
        {
            get { return _hostedNetworkService.Peers; }
        }

        #region IsNetworkConnectedToInternet
        public bool IsNetworkConnectedToInternet
        {
            get
            {
                return _hostedNetworkService.IsConnectedToNetwork;
            }
        }
        #endregion

        /// <summary>
        /// Nothing is forwarded until a derived class calls this. Each call must be paired with
        /// UnsubscribeNetworkStatusChangedEvents to release the handlers the service holds.
        /// </summary>
        protected void SubscribeNetworkStatusChangedEvents()
        {
            _hostedNetworkService.StateChanged += OnHostedNetworkStateChanged;
            _hostedNetworkService.ConnectivityChanged += OnHostedNetworkServiceConnectivityChanged;
        }

        protected void UnsubscribeNetworkStatusChangedEvents()
        {
            _hostedNetworkService.ConnectivityChanged -= OnHostedNetworkServiceConnectivityChanged;
            _hostedNetworkService.StateChanged -= OnHostedNetworkStateChanged;
        }


        /// <summary>
        /// Raises the NetworkState notification before calling the virtual hook, so the hook runs
        /// after bindings have been told of the new state.
        /// </summary>
        private void OnHostedNetworkStateChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("NetworkState");
            OnHostedNetworkStateChanged();
        }

        protected virtual void OnHostedNetworkStateChanged()
        { }

        private void OnHostedNetworkServiceConnectivityChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("IsNetworkConnectedToInternet");
        }

        /// <summary>
        /// Stores whatever the service holds, which may be the random name or the loaded key from
        /// the service rather than values typed by the user.
        /// </summary>
        protected void SaveAPNamePassword()
        {
            Settings.APName = _hostedNetworkService.Name;
            Settings.Password = _hostedNetworkService.Password;
        }
    }
}
