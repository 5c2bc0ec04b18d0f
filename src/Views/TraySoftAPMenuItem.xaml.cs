using System.Windows.Controls;

using Atheros.Toolkit.Navigability;

namespace Wcct.SoftAP.Views
{
    /// <summary>
    /// Interaction logic for TraySoftAPMenuItem.xaml
    /// </summary>
    [ViewRegistration("TraySoftAPMenuItem", typeof(TraySoftAPMenuItemModel))]
    [ViewTags(new[] { "TrayContextMenuItem" })]
    public partial class TraySoftAPMenuItem : MenuItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TraySoftAPMenuItem" /> class.
        /// </summary>
        public TraySoftAPMenuItem()
        {
            // Loads the child items MiStart and MiStop declared in the XAML.
            InitializeComponent();
        }
    }
}
