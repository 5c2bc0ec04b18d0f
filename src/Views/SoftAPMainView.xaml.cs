using System.Windows.Controls;

using Atheros.Toolkit.Navigability;

namespace Wcct.SoftAP.Views
{
    /// <summary>
    /// Interaction logic for SoftAPMainView.xaml
    /// </summary>
    [ViewRegistration("SoftAPMainView", typeof(SoftAPMainViewModel))]
    public partial class SoftAPMainView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SoftAPMainView" /> class.
        /// </summary>
        public SoftAPMainView()
        {
            InitializeComponent();
        }
    }
}
