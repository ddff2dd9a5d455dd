/*
 * Defines a Grid-based element that exposes an image and a description text as dependency
 * properties, so that XAML can set, bind or style them.
 */
using System.Windows;

namespace DorroVik.Backstage.Preferences
{
    /// <summary>
    /// Interaction logic for PreferenceTabDescriptor.xaml
    /// </summary>
    public partial class PreferenceTabDescriptor : System.Windows.Controls.Grid
    {
        /// <summary>
        /// Registered with a null default, so the image stays unset until a value is assigned or
        /// bound.
        /// </summary>
        public static readonly DependencyProperty
            ImageSourceProperty = DependencyProperty.Register("ImageSource",
                typeof(System.Windows.Media.ImageSource), typeof(PreferenceTabDescriptor),
                new PropertyMetadata(null));

        public System.Windows.Media.ImageSource ImageSource
        {
            get { return (System.Windows.Media.ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// Defaults to string.Empty rather than null, so anything reading Description gets an empty
        /// string when nothing was set.
        /// </summary>
        public static readonly DependencyProperty
            DescriptionProperty = DependencyProperty.Register("Description",
                typeof(string), typeof(PreferenceTabDescriptor),
                new PropertyMetadata(string.Empty));

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// InitializeComponent builds the element tree from the paired XAML and must run before any
        /// named part is touched.
        /// </summary>
        public PreferenceTabDescriptor()
        {
            InitializeComponent();
        }
    }
}
