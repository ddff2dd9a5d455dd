/*
 * Hosts startup preferences; committing a preference here calls Recent.AddToRecent with null.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Backstage.Preferences
{
    /// <summary>
    /// Interaction logic for InitializationTab.xaml
    /// </summary>
    public partial class InitializationTab : StackPanel
    {
        public InitializationTab()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The committed value passed as sender is ignored.
        /// </summary>
        private void PreferenceItem_CommittedPreference(object sender)
        {
            Recent.AddToRecent(null);
        }
    }
}
