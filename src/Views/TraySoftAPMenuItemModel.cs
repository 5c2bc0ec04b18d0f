/*
 * Backs the tray menu item's start and stop commands for the hosted network. Start is enabled only
 * from Stopped or Unavailable with a valid name and password, and stop only from Started. Failures
 * reported through the service callbacks open SoftAPMessageBox. State notifications are subscribed
 * only while the view is navigated to, and each state change requeries both commands.
 */
using System;
using System.Windows;
using Atheros.Toolkit;
using Atheros.Toolkit.Navigability;
using Wcct.Infrastructure;
using Atheros.Net;
using Wcct.SoftAP.Services;

namespace Wcct.SoftAP.Views
{
    public class TraySoftAPMenuItemModel : ObservableHostedNetwork, INavigationAware
    {
        private DelegateCommand<object> _startNetworkCommand;
        private DelegateCommand<object> _stopNetworkCommand;

        public TraySoftAPMenuItemModel()
        {
            StartNetworkCommand = new DelegateCommand<object>(StartNetwork, CanStartNetwork);
            StopNetworkCommand = new DelegateCommand<object>(StopNetwork, CanStopNetwork);
        }

        #region StartNetworkCommand
        public DelegateCommand<object> StartNetworkCommand
        {
            get { return _startNetworkCommand; }
            private set
            {
                if (_startNetworkCommand != value)
                {
                    _startNetworkCommand = value;
                    RaisePropertyChanged("StartNetworkCommand");
                }
            }
        }

        private void StartNetwork(object parameter)
        {
            // The callback also runs synchronously with false when the service refuses the current
            // state, so that refusal is shown the same way as a failed start.
            _hostedNetworkService.StartAsync((object sender, bool result, Exception error) =>
                {
                    if (!result)
                    {
                        SoftAPMessageBox.ShowStartError(error);
                    }
                });
        }

        private bool CanStartNetwork(object parameter)
        {
            // Name validation must pass before the password is checked. For example, a Stopped
            // network with a valid name but an invalid password leaves the command disabled.
            if((NetworkState == WlanHostedNetworkServiceState.Stopped) ||
                (NetworkState == WlanHostedNetworkServiceState.Unavailable))
            {
                if(NetowrkValidation.ValidateNetworkName(this.NetworkName))
                {
                    return NetowrkValidation.ValidateNetworkPassword(this.Password);
                }
            }
            return false;
        }
        #endregion

        #region StopNetworkCommand
        public DelegateCommand<object> StopNetworkCommand
        {
            get { return _stopNetworkCommand; }
            private set
            {
                if (_stopNetworkCommand != value)
                {
                    _stopNetworkCommand = value;
                    RaisePropertyChanged("StopNetworkCommand");
                }
            }
        }

        private void StopNetwork(object parameter)
        {
            _hostedNetworkService.StopAsync((object sender, bool result, Exception error) =>
                {
                    if (!result)
                    {
                        SoftAPMessageBox.ShowStopError(error);
                    }
                });
        }


        private bool CanStopNetwork(object parameter)
        {
            return NetworkState == WlanHostedNetworkServiceState.Started;
        }
        #endregion

        #region INavigationAware
        /// <summary>
        /// Events are forwarded only between this call and OnNavigatedFrom, so state changes
        /// requery the commands only while this view is navigated to.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            this.SubscribeNetworkStatusChangedEvents();
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            this.UnsubscribeNetworkStatusChangedEvents();
        }
        #endregion

        /// <summary>
        /// Both commands' CanExecute depends on NetworkState. For example, Stopped to Starting
        /// disables start, and the later change to Started enables stop.
        /// </summary>
        protected override void OnHostedNetworkStateChanged()
        {
            base.OnHostedNetworkStateChanged();
            this.StartNetworkCommand.RaiseCanExecuteChanged();
            this.StopNetworkCommand.RaiseCanExecuteChanged();
        }
    }
}
