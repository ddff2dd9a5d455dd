/*
 * A Fluent ribbon toggle button that swaps its Icon and LargeIcon for alternate values while
 * checked. It also swaps Header when SwitchHeader is a non-empty string. Checked stores the
 * current values in the backup fields before applying the alternates. Unchecked restores them and
 * resets the backups to empty strings, so the two handlers must alternate, starting with Checked.
 */
using System.Windows;

namespace DorroVik.Controls
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class SwitchToggleButton : Fluent.ToggleButton
    {
        /// <summary>
        /// Typed as object but defaulting to an empty string, which the header checks compare
        /// against.
        /// </summary>
        public static readonly DependencyProperty SwitchIconProperty = DependencyProperty.Register("SwitchIcon", typeof(object), typeof(SwitchToggleButton), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty SwitchLargeIconProperty = DependencyProperty.Register("SwitchLargeIcon", typeof(object), typeof(SwitchToggleButton), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty SwitchHeaderProperty = DependencyProperty.Register("SwitchHeader", typeof(object), typeof(SwitchToggleButton), new PropertyMetadata(string.Empty));

        public object SwitchIcon
        {
            get { return GetValue(SwitchIconProperty); }
            set { SetValue(SwitchIconProperty, value); }
        }
        public object SwitchLargeIcon
        {
            get { return GetValue(SwitchLargeIconProperty); }
            set { SetValue(SwitchLargeIconProperty, value); }
        }
        public object SwitchHeader
        {
            // The cast means SwitchHeader must hold a string. Any other object throws
            // InvalidCastException here and in both handlers.
            get { return (string)GetValue(SwitchHeaderProperty); }
            set { SetValue(SwitchHeaderProperty, value); }
        }

        private object IconBackup;
        private object LargeIconBackup;
        private object HeaderBackup;

        public SwitchToggleButton()
        {
            this.Checked += SwitchToggleButton_Checked;
            this.Unchecked += SwitchToggleButton_Unchecked;
        }

        private void SwitchToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            Icon = IconBackup;
            IconBackup = string.Empty;
            LargeIcon = LargeIconBackup;
            LargeIconBackup = string.Empty;
            // Same test as in the Checked handler, so the header is restored only if it was
            // swapped, provided SwitchHeader has not changed in between.
            if ((string)SwitchHeader != string.Empty)
            {
                Header = HeaderBackup;
                HeaderBackup = string.Empty;
            }
        }

        private void SwitchToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            IconBackup = this.Icon;
            this.Icon = SwitchIcon;
            LargeIconBackup = this.LargeIcon;
            this.LargeIcon = SwitchLargeIcon;
            if ((string)SwitchHeader != string.Empty)
            {
                HeaderBackup = Header;
                Header = SwitchHeader;
            }
        }
    }
}
