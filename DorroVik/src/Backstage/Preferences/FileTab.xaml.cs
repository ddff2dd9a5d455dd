using System.Windows.Controls;

namespace DorroVik.Backstage.Preferences
{
    /// <summary>
    /// Interaction logic for FileTab.xaml
    /// </summary>
    public partial class FileTab : StackPanel
    {
        /// <summary>
        /// No logic beyond loading its XAML.
        /// </summary>
        public FileTab()
        {
            this.InitializeComponent();
        }
    }
}
