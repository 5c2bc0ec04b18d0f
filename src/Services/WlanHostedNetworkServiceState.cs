namespace Wcct.SoftAP.Services
{
    /// <summary>
    /// The state of the WLAN hosted network.
    /// </summary>
    public enum WlanHostedNetworkServiceState
    {
        /// <summary>
        /// The state is unavailable.
        /// </summary>
        Unavailable = 0,
        
        /// <summary>
        /// The state is starting.
        /// </summary>
        Starting = 1,

        /// <summary>
        /// The state is started.
        /// </summary>
        Started = 2,

        /// <summary>
        /// The state is stopping.
        /// </summary>
        Stopping = 3,

        /// <summary>
        /// The state is stopped.
        /// </summary>
        Stopped = 4,
    }
}
