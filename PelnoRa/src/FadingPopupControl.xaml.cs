/*
 * Shows a message in a popup over a given window and disables that window while the StatusFader
 * storyboard from the control's resources runs on popupBackground. StatusFader_Completed closes
 * the popup and re-enables the window stored in ParentWindow, so ShowDialogBox has to run first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DorroVik
{
    /// <summary>
    /// Interaction logic for FadingPopupControl.xaml
    /// </summary>
    public partial class FadingPopupControl : UserControl
    {

        private Window ParentWindow { get; set; }

        public FadingPopupControl()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        public void ShowDialogBox(Window parentWindow, string message)
        {
            popup.PlacementTarget = parentWindow;
            ParentWindow = parentWindow;
            popupLabel.Text = message;
            Storyboard statusFader = (Storyboard)Resources["StatusFader"];
            // The parent stays disabled until StatusFader_Completed runs, even though
            // ShowDialogBox returns right after starting the animation.
            ParentWindow.IsEnabled = false;
            FrameworkElement window = (FrameworkElement)ParentWindow.Content;

            popup.IsOpen = true;

            statusFader.Begin(popupBackground);
        }

        private void StatusFader_Completed(object sender, EventArgs e)
        {
            popup.IsOpen = false;
            ParentWindow.IsEnabled = true;
        }
    }
}
