/*
 * Star button whose StarValue and IsStarVisible are dependency properties, so XAML styles,
 * triggers and bindings can read and set them.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Welcome.Widgets.UserFeedback
{
    /// <summary>
    /// Interaction logic for Star.xaml
    /// </summary>
    public partial class Star : Button
    {
        /// <summary>
        /// Defaults to 0 until something sets it.
        /// </summary>
        public static readonly DependencyProperty StarValueProperty =
        DependencyProperty.Register("StarValue", typeof(int), typeof(Star), new PropertyMetadata(0));

        public static readonly DependencyProperty IsStarVisibleProperty =
        DependencyProperty.Register("IsStarVisible", typeof(bool), typeof(Star), new PropertyMetadata(false));
      
        public int StarValue
        {
            get { return (int)GetValue(StarValueProperty); }
            set { SetValue(StarValueProperty, value); }
        }

        /// <summary>
        /// The wrapper only forwards to SetValue, so logic placed here would not run when a binding
        /// or style sets the property directly.
        /// </summary>
        public bool IsStarVisible
        {
            get { return (bool)GetValue(IsStarVisibleProperty); }
            set
            {
                SetValue(IsStarVisibleProperty, value);
            }
        }

        public Star()
        {
            this.InitializeComponent();
        }
    }
}
