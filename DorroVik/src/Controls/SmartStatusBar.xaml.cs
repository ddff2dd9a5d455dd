/*
 * Shows the current StatusInfo in a status bar. Each change of the Status property runs UpdateBar,
 * which picks an icon by status type and shows, updates or hides the progress bar. It also fills
 * the text and tooltip from the title and description and makes the panel visible; a null status
 * hides the panel. A title containing the localized software name also sets up a blinking opacity
 * animation, which starts when the panel raises Loaded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using DorroVik.StatusServices;

namespace DorroVik.Controls
{
    /// <summary>
    /// Interaction logic for SmartStatusBar.xaml
    /// </summary>
    public partial class SmartStatusBar : UserControl
    {
        /// <summary>
        /// The callback only runs on change, so the default null does not call UpdateBar and the
        /// panel starts as the XAML defines it.
        /// </summary>
        public static readonly DependencyProperty StatusProperty = 
            DependencyProperty.Register("Status", typeof(StatusInfo), typeof(SmartStatusBar), new PropertyMetadata(null, new PropertyChangedCallback(StatusChanged)));

        /// <summary>
        /// Static, so the icons are loaded once and shared by every status bar.
        /// </summary>
        internal static readonly BitmapImage IMG_Error = new BitmapImage(new Uri("..\\img\\StatusBar\\16_reject.png", UriKind.Relative));
        internal static readonly BitmapImage IMG_Warning = new BitmapImage(new Uri("..\\img\\StatusBar\\16_warning.png", UriKind.Relative));
        internal static readonly BitmapImage IMG_Busy = new BitmapImage(new Uri("..\\img\\StatusBar\\16_wait.png", UriKind.Relative));
        internal static readonly BitmapImage IMG_Success = new BitmapImage(new Uri("..\\img\\StatusBar\\16_accept.png", UriKind.Relative));
        internal static readonly BitmapImage IMG_Info = new BitmapImage(new Uri("..\\img\\StatusBar\\16_info.png", UriKind.Relative));

        /// <summary>
        /// Message maps to null, so no icon shows. Progress and Activity have no entry: UpdateBar
        /// uses the Busy icon for Progress and never reaches the lookup for Activity.
        /// </summary>
        private static readonly Dictionary<StatusInfo.StatusType, BitmapImage> dicImg = new Dictionary<StatusInfo.StatusType, BitmapImage>() 
        {
            {StatusInfo.StatusType.Busy, IMG_Busy},
            {StatusInfo.StatusType.Error, IMG_Error},
            {StatusInfo.StatusType.Info, IMG_Info},
            {StatusInfo.StatusType.Success, IMG_Success},
            {StatusInfo.StatusType.Warning, IMG_Warning},
            {StatusInfo.StatusType.Message, null}
            };

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public StatusInfo Status
        {
            get { return (StatusInfo)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        private static void StatusChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((o as SmartStatusBar)).UpdateBar();
        }

        private bool welcome;
        /// <summary>
        /// Hold the most recently built animation; labelLoaded and labelStopped act on whatever is
        /// stored here.
        /// </summary>
        private Storyboard myStoryboard;
        private DoubleAnimation myDoubleAnimation;

        public SmartStatusBar()
        {
            InitializeComponent();
            progressBar.Visibility = Visibility.Collapsed;
        }

        private void UpdateBar()
        {
            if (Status != null)
            {
                bool showMsg = false;
                // Every listed type except Activity shows the message. Activity, or any type not
                // listed, leaves the bar exactly as it was.
                switch (Status.Type)
                {
                    case StatusInfo.StatusType.Message:
                        showMsg = true;
                        break;
                    case StatusInfo.StatusType.Info:
                        showMsg = true;
                        break;
                    case StatusInfo.StatusType.Success:
                        showMsg = true;
                        break;
                    case StatusInfo.StatusType.Busy:
                        showMsg = true;
                        break;
                    case StatusInfo.StatusType.Progress:
                        showMsg = true;
                        break;
                    case StatusInfo.StatusType.Error:
                        showMsg = true;
                        break;
                    case StatusInfo.StatusType.Warning:
                        showMsg = true;
                        break;
                    case StatusInfo.StatusType.Activity:
                        break;
                }
                if (showMsg)
                {
                    if (Status.LocalizedTitle != null && Status.LocalizedTitle.Contains(Utils.StringLocalizavel("SOFTWARE_NAME")))
                    {
                        // Opacity runs from 1 to 0.1 in one second and back again. Six such
                        // iterations give about 12 seconds of blinking.
                        myDoubleAnimation = new DoubleAnimation();
                        myDoubleAnimation.From = 1;
                        myDoubleAnimation.To = 0.1;
                        myDoubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(1));
                        myDoubleAnimation.AutoReverse = true;
                        myDoubleAnimation.RepeatBehavior = new RepeatBehavior(6);
                        myStoryboard = new Storyboard();
                        myStoryboard.Children.Add(myDoubleAnimation);
                        Storyboard.SetTargetName(myDoubleAnimation, panel.Name);
                        Storyboard.SetTargetProperty(myDoubleAnimation, new PropertyPath(Panel.OpacityProperty));
                        // The storyboard is not begun here. It starts from labelLoaded when panel
                        // next raises Loaded, and each such status adds one more handler.
                        panel.Loaded += new RoutedEventHandler(labelLoaded);
                    }
                    // dicImg has no Progress key, so progress statuses reuse the Busy icon.
                    if (Status.Type == StatusInfo.StatusType.Progress)
                        imgIcon.Source = (System.Windows.Media.ImageSource)dicImg[StatusInfo.StatusType.Busy];
                    else
                        imgIcon.Source = (System.Windows.Media.ImageSource)dicImg[Status.Type];
                    // Three transitions: leaving Progress resets the bar to 0 and collapses it,
                    // entering Progress shows it with the new value, and staying in Progress only
                    // updates the value. A Progress status must be a ProgressStatus for the cast
                    // to yield its Progress.
                    if (progressBar.Visibility == Visibility.Visible && Status.Type != StatusInfo.StatusType.Progress)
                    {
                        progressBar.Value = 0;
                        progressBar.Visibility = Visibility.Collapsed;
                    }
                    else if (progressBar.Visibility == Visibility.Collapsed && Status.Type == StatusInfo.StatusType.Progress)
                    {
                        progressBar.Visibility = Visibility.Visible;
                        progressBar.Value = (Status as ProgressStatus).Progress;
                    }
                    else if (progressBar.Visibility == Visibility.Visible && Status.Type == StatusInfo.StatusType.Progress)
                    {
                        progressBar.Value = (Status as ProgressStatus).Progress;
                    }
                    // With an empty key, the LocalizedTitle string is shown; otherwise the text
                    // comes from Title.Localized. The description below uses the same choice, so
                    // Title and Description must not be null.
                    if (Status.Title.Key.Equals(string.Empty))
                    {
                        txtText.Text = Status.LocalizedTitle;
                        tpToolTip.Title = Status.LocalizedTitle;
                    }
                    else
                    {
                        txtText.Text = Status.Title.Localized;
                        tpToolTip.Title = Status.Title.Localized;
                    }
                    if (Status.Description.Key.Equals(string.Empty))
                    {
                        tpToolTip.Text = Status.LocalizedDescription;
                    }
                    else
                    {
                        tpToolTip.Text = Status.Description.Localized;
                    }

                    panel.Visibility = Visibility.Visible;
                }
            }
            else
            {
                panel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Passing isControllable as true keeps the storyboard controllable so it can be stopped
        /// later. The target name is resolved within this control.
        /// </summary>
        private void labelLoaded(object sender, RoutedEventArgs e)
        {
            // Begin the animation.
            myStoryboard.Begin(this, true);
        }

        private void labelStopped(object sender, RoutedEventArgs args)
        {
            myStoryboard.Stop();
        }
    }
}
