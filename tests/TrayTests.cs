using System.Collections.Generic;
using AthNetAgentLib;
using Atheros.Net;
using Wcct.SoftAP.Services;
using Wcct.SoftAP.Views;
using Xunit;

namespace Wcct.SoftAP.Tests
{
    public class TrayTests
    {
        [Fact]
        public void TrayMenuStartsAndStopsByTheSameRules()
        {
            var host = new TestHost();
            var menu = new TraySoftAPMenuItemModel();
            menu.OnNavigatedTo(null);
            menu.NetworkName = "Home_1";
            // At five characters the password is too short for the start command to be enabled.
            menu.Password = "short";
            Assert.False(menu.StartNetworkCommand.CanExecute(null));
            menu.Password = "secret123";
            // Stop is disabled while the network is stopped, just as the service refuses StopAsync
            // in that state.
            Assert.False(menu.StopNetworkCommand.CanExecute(null));

            menu.StartNetworkCommand.Execute(null);
            // The start completes asynchronously, so the test waits until the service is idle
            // before checking the state.
            host.WaitWhileBusy();

            Assert.Equal(WlanHostedNetworkServiceState.Started, menu.NetworkState);
            Assert.False(menu.StartNetworkCommand.CanExecute(null));
            menu.StopNetworkCommand.Execute(null);
            host.WaitWhileBusy();
            Assert.Equal(WlanHostedNetworkServiceState.Stopped, menu.NetworkState);
        }

        [Fact]
        public void StatusShowsStateAndInternetWhileShown()
        {
            var host = new TestHost();
            var status = new TraySoftAPStatusIndicationModel();
            status.OnNavigatedTo(null);
            host.Service.SharingNetworkInterface = TestHost.Adapter("Ethernet");
            host.Start();
            Assert.Equal(WlanHostedNetworkServiceState.Started, status.NetworkState);
            Assert.True(status.IsNetworkConnectedToInternet);
            var changes = new List<string>();
            // The handler is attached after Start, so only changes caused by ForceDisable are
            // recorded.
            status.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

            // Disabling sharing from outside changes only the internet flag. NetworkState stays
            // Started, so exactly one name is raised.
            new AthNetSharingManagerClass().ForceDisable();

            Assert.False(status.IsNetworkConnectedToInternet);
            Assert.Equal(new[] { "IsNetworkConnectedToInternet" }, changes);
        }

        [Fact]
        public void StatusRaisesChangesWhileNavigatedToOnly()
        {
            var host = new TestHost();
            var status = new TraySoftAPStatusIndicationModel();
            var changes = new List<string>();
            status.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);
            status.OnNavigatedTo(null);

            host.Start();
            Assert.Contains("NetworkState", changes);
            Assert.Contains("IsNetworkConnectedToInternet", changes);

            changes.Clear();
            // After OnNavigatedFrom, stopping the network must raise no change notifications.
            status.OnNavigatedFrom(null);
            host.Run(host.Service.StopAsync);
            Assert.Empty(changes);
        }

        [Fact]
        public void PeersMakeTheServiceATrayActivity()
        {
            var host = new TestHost();
            host.Start();

            SimulatedDevice.JoinPeer("00:11:22:33:44:55");
            // A joined peer makes the service itself the single tray activity, and stopping
            // removes it.
            Assert.Equal(new object[] { host.Service }, host.Activities);

            host.Run(host.Service.StopAsync);
            Assert.Empty(host.Activities);
        }

        [Fact]
        public void ActivityIsAddedOnceAndRemovedWithTheLastPeer()
        {
            var host = new TestHost();
            host.Start();

            SimulatedDevice.JoinPeer("00:11:22:33:44:01");
            SimulatedDevice.JoinPeer("00:11:22:33:44:02");
            Assert.Single(host.Activities);
            // Two peers add the activity once, and it stays while any peer remains.
            SimulatedDevice.LeavePeer("00:11:22:33:44:01");
            Assert.Single(host.Activities);
            SimulatedDevice.LeavePeer("00:11:22:33:44:02");
            Assert.Empty(host.Activities);
        }

        [Fact]
        public void ClosingWhenStartedStopsTheNetworkFirst()
        {
            var host = new TestHost();
            host.Start();

            // Close returns true but defers the stop to one closable task, which signals
            // completion through the callback passed to it.
            Assert.True(host.Close());
            bool calledBack = false;
            Assert.Single(host.ClosableTasks)(() => calledBack = true);
            // The test pumps until that callback fires, and only then is the state Stopped.
            host.RunUntil(() => calledBack);

            Assert.Equal(WlanHostedNetworkServiceState.Stopped, host.Service.State);
        }

        [Fact]
        public void ClosingIsRefusedWhileStartingAndNeedsNothingWhenStopped()
        {
            var host = new TestHost();
            host.Service.Name = "Home_1";
            host.Service.Password = "secret123";
            host.Service.StartAsync(null);

            // Closing is refused outright while starting. Once started, it is allowed with one
            // stopping task, and a stopped host closes with no tasks.
            Assert.False(host.Close());
            host.WaitWhileBusy();
            Assert.True(host.Close());
            Assert.Single(host.ClosableTasks);

            var stopped = new TestHost();
            Assert.True(stopped.Close());
            Assert.Empty(stopped.ClosableTasks);
        }
    }
}
