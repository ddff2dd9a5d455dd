/*
 * Grid-based header whose Header text is a dependency property, so XAML can bind or style it; it
 * defaults to an empty string.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Backstage.Preferences
{
    /// <summary>
    /// Interaction logic for PreferencesHeader.xaml
    /// </summary>
    public partial class PreferencesHeader : Grid
    {
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(PreferencesHeader),
                new PropertyMetadata(string.Empty));

        public PreferencesHeader()
        {
            this.InitializeComponent();
        }
    }
}
