using System.Windows.Controls;

namespace DorroVik.Plugins
{
    /// <summary>
    /// Interaction logic for OnlineManager.xaml
    /// </summary>
    public partial class OnlineManager : UserControl
    {
        /// <summary>
        /// Has no logic of its own; its XAML holds only an empty grid.
        /// </summary>
        public OnlineManager()
        {
            InitializeComponent();
        }
    }
}
