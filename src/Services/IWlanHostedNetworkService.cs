using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;

using Atheros.Net;

namespace Wcct.SoftAP.Services
{
    /// <summary>
    /// The event handler of asynchronous result.
    /// </summary>
    public delegate void AsyncResultEventHandler(object sender, bool result, Exception error);

    /// <summary>
    /// The interface of Wireless network service.
    /// </summary>
    public interface IWlanHostedNetworkService
    {
        /// <summary>
        /// Gets or sets the name of the service set identifier.
        /// </summary>
        /// <value>The name of the SSID of WLAN hosted network.</value>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        string Password { get; set; }

        /// <summary>
        /// Gets or sets the network interface which will be used for sharing to DFS.
        /// </summary>
        /// <value>The network interface used for sharing.</value>
        NetworkInterface SharingNetworkInterface { get; set; }

        /// <summary>
        /// Gets the state of the DFS.
        /// </summary>
        /// <value>The state of DFS.</value>
        WlanHostedNetworkServiceState State { get; }

        /// <summary>
        /// Gets the peers.
        /// </summary>
        /// <value>The peers.</value>
        WlanHostedNetworkPeerCollection Peers { get; }
        
        /// <summary>
        /// Gets a value indicating whether IsConnectedToNetwork.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is connected to the network ; otherwise, <c>false</c>.
        /// </value>
        bool IsConnectedToNetwork { get; }

        /// <summary>
        /// Gets the network interfaces.
        /// </summary>
        /// <value>The network interfaces.</value>
        NetworkInterfaceCollection NetworkInterfaces { get; }

        /// <summary>
        /// Occurs when the WLAN hosted network service's state changed.
        /// </summary>
        event EventHandler StateChanged;

        /// <summary>
        /// Occurs when the connectivity of WLAN hosted network changed.
        /// </summary>
        event EventHandler ConnectivityChanged;


        /// <summary>
        /// To start the WLAN DFS asynchronously.
        /// </summary>
        /// <param name="completeCallBack">The complete call back method.</param>
        void StartAsync(AsyncResultEventHandler completeCallBack);
            
        /// <summary>
        /// To stop the WLAN DFS asynchronously.
        /// </summary>
        /// <param name="completeCallBack">The complete call back method.</param>
        void StopAsync(AsyncResultEventHandler completeCallBack);
    }
}
