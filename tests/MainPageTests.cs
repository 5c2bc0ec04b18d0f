using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using AthNetAgentLib;
using Atheros.Net;
using Wcct.SoftAP.Services;
using Wcct.SoftAP.Views;
using Xunit;

namespace Wcct.SoftAP.Tests
{
    public class MainPageTests
    {
        private static SoftAPMainViewModel NavigatedPage()
        {
            var page = new SoftAPMainViewModel();
            page.OnNavigatedTo(null);
            return page;
        }

        private static (string Public, string Private) SharingPair()
        {
            string publicId = null;
            string privateId = null;
            // Both ids are filled by ref; an id stays null when no sharing is set.
            new AthNetSharingManagerClass().GetSharingId(ref publicId, ref privateId);
            return (publicId, privateId);
        }

        [Fact]
        public void StartAppliesSettingsSharesTheChosenConnectionAndSavesNameAndPassword()
        {
            var host = new TestHost();
            var page = NavigatedPage();
            page.NetworkName = "Home_1";
            page.Password = "secret123";

            page.StartNetworkCommand.Execute(null);
            host.WaitWhileBusy();

            Assert.Equal(WlanHostedNetworkServiceState.Started, page.NetworkState);
            Assert.Equal("Home_1", new WlanHostedNetwork().ConnectionSettings.FriendlySsid);
            Assert.Equal(TestHost.Adapter("Ethernet").Id, SharingPair().Public);
            // The private id names the hosted network's own adapter, so it parses back to the same
            // Guid.
            Assert.Equal(SimulatedDevice.HostedNetworkAdapterId, new Guid(SharingPair().Private));
            Assert.True(page.IsNetworkConnectedToInternet);

            // What was saved overrides what the service holds in each model made later.
            host.Service.Name = "Other";
            host.Service.Password = "otherpass";
            var later = new TraySoftAPStatusIndicationModel();
            Assert.Equal("Home_1", later.NetworkName);
            Assert.Equal("secret123", later.Password);
        }

        [Fact]
        public void StopEndsSharingOfThisNetworkOnlyAndStopsIt()
        {
            var host = new TestHost();
            var page = NavigatedPage();
            host.Start();

            page.StopNetworkCommand.Execute(null);
            host.WaitWhileBusy();

            Assert.Equal(WlanHostedNetworkServiceState.Stopped, page.NetworkState);
            Assert.Null(SharingPair().Private);

            host.Start();
            // This sets up sharing from Ethernet to an adapter other than the hosted network's.
            new AthNetSharingManagerClass().Enable(TestHost.Adapter("Ethernet").Id, "{00000000-0000-0000-0000-000000000001}");
            page.StopNetworkCommand.Execute(null);
            host.WaitWhileBusy();

            Assert.Equal(WlanHostedNetworkServiceState.Stopped, page.NetworkState);
            // The stop left that other sharing in place.
            Assert.Equal("{00000000-0000-0000-0000-000000000001}", SharingPair().Private);
        }

        [Fact]
        public void OffersSharableConnectionsAndChoosesTheFirstActive()
        {
            var host = new TestHost();

            var page = NavigatedPage();

            // Of the six adapters, Bluetooth, loopback, tunnel and the hosted network's own are
            // not offered.
            Assert.Equal(new[] { "Wi-Fi", "Ethernet" }, page.NetworkInterfaces.Select(i => i.Name));
            Assert.Equal("Ethernet", page.SharingNetworkInterface.Name);
            Assert.Same(page.SharingNetworkInterface, host.Service.SharingNetworkInterface);
        }

        [Fact]
        public void ChoiceIsLastUsedThenKeptOrReplacedAsAdaptersGo()
        {
            var host = new TestHost();
            // A choice made on one page is carried over to a page made later.
            NavigatedPage().SharingNetworkInterface = TestHost.Adapter("Wi-Fi");

            var page = NavigatedPage();
            Assert.Equal("Wi-Fi", page.SharingNetworkInterface.Name);

            SimulatedDevice.AddAdapter(new SimulatedNetworkInterface("{5A1B2C3D-0000-4000-8000-000000000005}", "USB Ethernet",
                NetworkInterfaceType.Ethernet, OperationalStatus.Up, false, false));
            // The count stays at 2 because this non-PCI adapter is not offered.
            Assert.Equal(2, page.NetworkInterfaces.Count);
            SimulatedDevice.AddAdapter(new SimulatedNetworkInterface("{5A1B2C3D-0000-4000-8000-000000000006}", "Ethernet 2",
                NetworkInterfaceType.Ethernet, OperationalStatus.Down, true, false));
            // This PCI adapter is offered although it is down.
            Assert.Equal(3, page.NetworkInterfaces.Count);
            Assert.Equal("Wi-Fi", page.SharingNetworkInterface.Name);

            SimulatedDevice.RemoveAdapter(TestHost.Adapter("Wi-Fi"));
            // When the chosen adapter goes, the first active adapter takes its place.
            Assert.Equal("Ethernet", page.SharingNetworkInterface.Name);

            SimulatedDevice.RemoveAdapter(TestHost.Adapter("Ethernet"));
            // With no active adapter left, the one that is down is chosen.
            Assert.Equal("Ethernet 2", page.SharingNetworkInterface.Name);
            Assert.Equal("Ethernet 2", host.Service.SharingNetworkInterface.Name);

            SimulatedDevice.SetRadio(false);
            SimulatedDevice.AddAdapter(new SimulatedNetworkInterface("{5A1B2C3D-0000-4000-8000-000000000007}", "Ethernet 3",
                NetworkInterfaceType.Ethernet, OperationalStatus.Up, true, false));
            // The count is Ethernet 2 plus Ethernet 3, so an adapter is still added while the
            // radio is off.
            Assert.Equal(2, page.NetworkInterfaces.Count);
        }

        [Fact]
        public void StartAndStopAreAvailableByStateAndValidity()
        {
            var host = new TestHost();
            var page = NavigatedPage();
            int requeries = 0;
            page.StartNetworkCommand.CanExecuteChanged += (sender, e) => requeries++;
            page.NetworkName = "Home_1";
            page.Password = "secret123";
            Assert.True(page.StartNetworkCommand.CanExecute(null));
            Assert.False(page.StopNetworkCommand.CanExecute(null));

            page.NetworkName = "Home 1";
            Assert.False(page.StartNetworkCommand.CanExecute(null));
            page.NetworkName = "Home_1";
            page.Password = "short";
            Assert.False(page.StartNetworkCommand.CanExecute(null));

            page.Password = "secret123";
            page.StartNetworkCommand.Execute(null);
            // While Starting, both commands are off.
            Assert.False(page.StartNetworkCommand.CanExecute(null));
            Assert.False(page.StopNetworkCommand.CanExecute(null));

            host.WaitWhileBusy();
            Assert.False(page.StartNetworkCommand.CanExecute(null));
            Assert.True(page.StopNetworkCommand.CanExecute(null));

            SimulatedDevice.SetRadio(false);
            // Unavailable enables Start again without any command being run.
            Assert.True(page.StartNetworkCommand.CanExecute(null));
            Assert.False(page.StopNetworkCommand.CanExecute(null));
            // The count is exact, so an extra raise fails the test as surely as a missing one.
            Assert.Equal(3, requeries);
        }

        [Fact]
        public void StateFollowsTheSystem()
        {
            var host = new TestHost();
            var page = NavigatedPage();
            host.Start();
            SimulatedDevice.JoinPeer("00:11:22:33:44:55");
            var changes = new List<string>();
            page.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

            SimulatedDevice.SetRadio(false);

            Assert.Equal(WlanHostedNetworkServiceState.Unavailable, page.NetworkState);
            Assert.Empty(page.NetworkPeers);
            Assert.False(page.IsNetworkConnectedToInternet);
            Assert.Contains("NetworkState", changes);

            SimulatedDevice.SetRadio(true);
            Assert.Equal(WlanHostedNetworkServiceState.Stopped, page.NetworkState);
        }

        [Fact]
        public void NetworkNameAndPasswordAreValidated()
        {
            Assert.True(NetowrkValidation.ValidateNetworkName("a"));
            // 31 characters is the longest name accepted; 32 is refused here, one below the
            // device's own limit of 32.
            Assert.True(NetowrkValidation.ValidateNetworkName(new string('a', 31)));
            Assert.False(NetowrkValidation.ValidateNetworkName(string.Empty));
            Assert.False(NetowrkValidation.ValidateNetworkName(new string('a', 32)));
            Assert.False(NetowrkValidation.ValidateNetworkName("Home 1"));
            // Eight characters is the shortest password accepted.
            Assert.True(NetowrkValidation.ValidateNetworkPassword("abcdefgh"));
            Assert.False(NetowrkValidation.ValidateNetworkPassword("abcdefg"));
            Assert.False(NetowrkValidation.ValidateNetworkPassword(null));
        }
    }
}
