using Atheros.Toolkit.Navigability;

namespace Wcct.SoftAP.Views
{
    /// <summary>
    /// The model class of TraySoftAPStatusIndication view.
    /// </summary>
    public class TraySoftAPStatusIndicationModel : ObservableHostedNetwork, INavigationAware
    {
        #region public interface

        /// <summary>
        /// Initializes a new instance of the <see cref="TraySoftAPStatusIndicationModel"/> class.
        /// </summary>
        public TraySoftAPStatusIndicationModel ()
        {
        }

        /// <summary>
        /// Called when this instance is navigated to.
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Starts receiving hosted network state updates while the tray status view is shown.
            SubscribeNetworkStatusChangedEvents();
        }

        /// <summary>
        /// Called when this instance is navigated from.
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Pairs with the subscription in OnNavigatedTo, so updates stop once the view is left.
            UnsubscribeNetworkStatusChangedEvents ();
        }

        #endregion
    }
}
