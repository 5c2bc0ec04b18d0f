using System;
using System.Runtime.InteropServices;
using Atheros.Net;
using Atheros.Toolkit;
using Wcct.SoftAP.Services;
using Wcct.SoftAP.Views;
using Xunit;

namespace Wcct.SoftAP.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void StartAppliesNamePasswordAndPeerLimitAndStopStops()
        {
            // The argument sets the peer limit, so with 2 the third join below is refused.
            var host = new TestHost(2);

            host.Start("Home_1", "secret123");

            Assert.Equal(WlanHostedNetworkServiceState.Started, host.Service.State);
            // The settings are read back through a separate WlanHostedNetwork, so Start must write
            // the name and key to the system, not only to the service.
            var system = new WlanHostedNetwork();
            Assert.Equal("Home_1", system.ConnectionSettings.FriendlySsid);
            Assert.Equal("secret123", system.SecondaryKey.KeyData);
            Assert.True(SimulatedDevice.JoinPeer("00:11:22:33:44:01"));
            Assert.True(SimulatedDevice.JoinPeer("00:11:22:33:44:02"));
            Assert.False(SimulatedDevice.JoinPeer("00:11:22:33:44:03"));

            Assert.True(host.Run(host.Service.StopAsync).Result);
            Assert.Equal(WlanHostedNetworkServiceState.Stopped, host.Service.State);
        }

        [Fact]
        public void LoadWithoutPropertiesRegistersServiceWithFourPeersAndTraySynchronizer()
        {
            // With no argument the limit is four peers, so "peer4", the fifth, is refused.
            var host = new TestHost();

            // Loading the host alone registers the tray synchronizer, before any start.
            Assert.NotNull(ServiceLocator.GetInstance<SoftAPTrayDataSynchronizer>());
            host.Start();
            for (int i = 0; i < 4; i++)
            {
                Assert.True(SimulatedDevice.JoinPeer("peer" + i));
            }

            Assert.False(SimulatedDevice.JoinPeer("peer4"));
        }

        [Fact]
        public void StartOrStopInWrongStateIsRefusedAtOnce()
        {
            var host = new TestHost();
            host.Service.Name = "Home_1";
            host.Service.Password = "secret123";

            var stopWhileStopped = host.Run(host.Service.StopAsync);
            // This start is not awaited, so the service is still starting when the next StartAsync
            // arrives. That call is refused at once, which is why startWhileStarting already holds
            // a value without any waiting.
            host.Service.StartAsync(null);
            (bool Result, Exception Error)? startWhileStarting = null;
            host.Service.StartAsync((sender, result, error) => startWhileStarting = (result, error));

            Assert.False(stopWhileStopped.Result);
            Assert.IsType<InvalidOperationException>(stopWhileStopped.Error);
            Assert.False(startWhileStarting.Value.Result);
            Assert.IsType<InvalidOperationException>(startWhileStarting.Value.Error);
            // After the first start finishes, the state is Started and another start is still
            // refused.
            host.WaitWhileBusy();
            Assert.IsType<InvalidOperationException>(host.Run(host.Service.StartAsync).Error);
        }

        [Fact]
        public void FailuresOfStartAreReportedThroughTheCallback()
        {
            var host = new TestHost();
            host.Service.Name = "Home_1";
            // A 64-character key makes the start fail with a WlanException carrying native code
            // 87, and the state stays Stopped.
            host.Service.Password = new string('k', 64);

            var tooLongKey = host.Run(host.Service.StartAsync);

            Assert.False(tooLongKey.Result);
            Assert.Equal(87, Assert.IsType<WlanException>(tooLongKey.Error).NativeErrorCode);
            Assert.Equal(WlanHostedNetworkServiceState.Stopped, host.Service.State);

            host.Service.Password = "secret123";
            host.Service.SharingNetworkInterface = TestHost.Adapter("Ethernet");
            // The adapter is removed after being assigned, so sharing fails after the network
            // itself has come up. The error is a COMException, yet the state is Started.
            SimulatedDevice.RemoveAdapter(TestHost.Adapter("Ethernet"));
            var sharingFailed = host.Run(host.Service.StartAsync);

            Assert.False(sharingFailed.Result);
            Assert.IsType<COMException>(sharingFailed.Error);
            Assert.Equal(WlanHostedNetworkServiceState.Started, host.Service.State);
        }

        [Fact]
        public void FirstNameIsTheSystemsTheMachinesOrMadeUpWhenInvalid()
        {
            Assert.Equal(Environment.MachineName, new TestHost().Service.Name);

            var host = new TestHost(configureSystem: system =>
            {
                system.ConnectionSettings = new WlanHostedNetworkConnectionSettings("Office_7", 4);
                system.SecondaryKey = new WlanHostedNetworkSecondaryKey("systemkey1", true, true);
            });

            Assert.Equal("Office_7", host.Service.Name);
            Assert.Equal("systemkey1", host.Service.Password);

            // "My Net" is treated as invalid, so a generated name of SoftAP plus one or two digits
            // replaces it and the password stays null.
            host = new TestHost(configureSystem: system =>
                system.ConnectionSettings = new WlanHostedNetworkConnectionSettings("My Net", 4));

            Assert.Matches("^SoftAP[0-9]{1,2}$", host.Service.Name);
            Assert.Null(host.Service.Password);
        }
    }
}
