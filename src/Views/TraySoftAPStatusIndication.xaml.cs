using System.Windows.Controls;

using Atheros.Toolkit.Navigability;

namespace Wcct.SoftAP.Views
{
    /// <summary>
    /// Interaction logic for TraySoftAPStatusIndication.xaml
    /// </summary>
    [ViewRegistration("TraySoftAPStatusIndication", typeof(TraySoftAPStatusIndicationModel))]
    [ViewTags(new[] { "TrayStatusIndication" })]
    public partial class TraySoftAPStatusIndication : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TraySoftAPStatusIndication" /> class.
        /// </summary>
        public TraySoftAPStatusIndication()
        {
            InitializeComponent();
        }
    }
}
