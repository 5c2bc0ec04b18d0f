/*
 * Keeps the tray in step with the hosted network. The service is listed as a tray activity while
 * at least one peer is connected, and the application close is held back or extended while the
 * network is busy or running. UpdateActivity runs from the constructor and on every peer
 * collection change, and Unload removes both subscriptions.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using Wcct.Infrastructure;
using Atheros.Toolkit;
using Atheros.Net;
using Wcct.SoftAP.Services;

namespace Wcct.SoftAP.Views
{
    public sealed class SoftAPTrayDataSynchronizer : ObservableHostedNetwork, IUnloadable
    {
        /// <summary>
        /// Non-null exactly while the service is registered with the tray, so each transition adds
        /// or removes it at most once. For example, peers going 0 to 1 to 2 add it once, and
        /// dropping back to 0 removes it once.
        /// </summary>
        private IWlanHostedNetworkService _activity;

        public SoftAPTrayDataSynchronizer()
        {
            ((INotifyCollectionChanged)this.NetworkPeers).CollectionChanged += OnObservableNetworkPeersCollectionChanged;
            UpdateActivity();

            IAppClosable appClosable = ServiceLocator.GetInstance<IAppClosable>();
            appClosable.Closing += OnAppClosableClosing;
        }

        private void OnObservableNetworkPeersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateActivity();
        }

        private void UpdateActivity()
        {
            ITrayDataService trayDataService = ServiceLocator.GetInstance<ITrayDataService>();

            if (this.NetworkPeers.Count > 0)
            {
                if (_activity == null)
                {
                    trayDataService.AddActivity(_hostedNetworkService);
                    _activity = _hostedNetworkService;
                }
            }
            else if (_activity != null)
            {
                trayDataService.RemoveActivity(_activity);
                _activity = null;
            }
        }

        /// <summary>
        /// Detaches once the close goes on, so this handler adds its task at most once; a refused
        /// close stays attached, so the close retried later is handled again.
        /// </summary>
        private void OnAppClosableClosing(object sender, CancelEventArgs e)
        {
            IAppClosable appClosable = (IAppClosable)sender;
            IWlanHostedNetworkService hostedNetworkService = ServiceLocator.GetInstance<IWlanHostedNetworkService>();
            // A close during Starting or Stopping is cancelled, and this handler stays attached.
            // During Started, a task is added that stops the network before the close finishes. In
            // any other state the close goes on with no task.
            switch (hostedNetworkService.State)
            {
                case WlanHostedNetworkServiceState.Starting:
                case WlanHostedNetworkServiceState.Stopping:
                    e.Cancel = true;
                    return;
                case WlanHostedNetworkServiceState.Started:
                    appClosable.AddClosableTask(OnCloseApplication);
                    break;
            }

            appClosable.Closing -= OnAppClosableClosing;
        }

        /// <summary>
        /// completeAction runs whatever StopAsync reports, including a refused stop, so a failed
        /// stop does not hold up the close.
        /// </summary>
        private void OnCloseApplication(Action completeAction)
        {
            Logging.Info("SoftAPTrayDataSynchronizer -> OnCloseApplication");
            IWlanHostedNetworkService hostedNetworkService = ServiceLocator.GetInstance<IWlanHostedNetworkService>();
            hostedNetworkService.StopAsync((object sender, bool result, Exception error) =>
                {
                    completeAction.Invoke();
                });
        }

        public void Unload()
        {
            ((INotifyCollectionChanged)this.NetworkPeers).CollectionChanged -= OnObservableNetworkPeersCollectionChanged;
            ServiceLocator.GetInstance<IAppClosable>().Closing -= OnAppClosableClosing;
        }
    }
}
