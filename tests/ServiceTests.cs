using Atheros.Net;
using Wcct.SoftAP.Services;
using Xunit;

namespace Wcct.SoftAP.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void StartAppliesNamePasswordAndPeerLimitAndStopStops()
        {
            var host = new TestHost(2);
            host.Service.Name = "Home_1";
            host.Service.Password = "secret123";

            var started = TestHost.Run(host.Service.StartAsync);

            Assert.True(started.Result, started.Error?.ToString());
            Assert.Equal(WlanHostedNetworkServiceState.Started, host.Service.State);
            var system = new WlanHostedNetwork();
            Assert.Equal("Home_1", system.ConnectionSettings.FriendlySsid);
            Assert.Equal("secret123", system.SecondaryKey.KeyData);
            Assert.True(SimulatedDevice.JoinPeer("00:11:22:33:44:01"));
            Assert.True(SimulatedDevice.JoinPeer("00:11:22:33:44:02"));
            Assert.False(SimulatedDevice.JoinPeer("00:11:22:33:44:03"));

            Assert.True(TestHost.Run(host.Service.StopAsync).Result);
            Assert.Equal(WlanHostedNetworkServiceState.Stopped, host.Service.State);
        }
    }
}
