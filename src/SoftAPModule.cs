/*
 * Reads the peer limit from the module properties, builds the hosted network service with it, and
 * registers that service under its interface together with a tray data synchronizer.
 */
using System.Diagnostics.CodeAnalysis;

using Atheros.Toolkit;
using Atheros.Toolkit.Modularity;
using Wcct.SoftAP.Services;
using Wcct.SoftAP.Views;

namespace Wcct.SoftAP
{
    /// <summary>
    /// SoftAP module implementation
    /// </summary>
    [ModuleRegistration("SoftAP")]
    public class SoftAPModule : IModuleAware
    {
        /// <summary>
        /// Initializes the specified properties.
        /// </summary>
        /// <param name="properties">The properties.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public void Initialize(IModuleProperties properties)
        {
            // A null properties object gives the same 4-peer default that is passed to GetProperty
            // as the fallback.
            uint maxNumberOfPeers = properties == null ? 4u : properties.GetProperty<uint>("MaxNumberOfPeers", 4u);
            var hostedNetworkService = new WlanHostedNetworkService(maxNumberOfPeers);

            // The explicit type argument registers the service under IWlanHostedNetworkService
            // rather than its concrete class.
            ServiceKit.Register<IWlanHostedNetworkService>(hostedNetworkService);
            ServiceKit.Register(new SoftAPTrayDataSynchronizer());
        }
    }
}
