using System.Windows.Controls;

using Atheros.Toolkit.Navigability;

namespace Wcct.SoftAP
{
    /// <summary>
    /// Interaction logic for SoftAPNavigationItemView.xaml
    /// </summary>
    [ViewTags(new[] { "NavigationItem" })]
    [ViewRegistration("SoftAPNavigationItemView")]
    [ViewSortHint("4")]
    public partial class SoftAPNavigationItemView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SoftAPNavigationItemView" /> class.
        /// </summary>
        public SoftAPNavigationItemView()
        {
            // The view has no content of its own; its attributes register it as a navigation item
            // with sort hint 4.
            InitializeComponent();
        }
    }
}
