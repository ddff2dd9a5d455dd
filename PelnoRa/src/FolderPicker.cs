/*
 * A Grid base holding the dependency properties that ImageFolderPicker and TextFolderPicker share:
 * a label Text, a file extension Filter and the HasFolder mode switch.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroVik
{
    public class FolderPicker : Grid
    {
        public static readonly DependencyProperty LocalizedContentProperty = DependencyProperty.Register("LocalizedContent", typeof(object), typeof(FolderPicker), new PropertyMetadata(string.Empty));

        public object LocalizedContent
        {
            get { return GetValue(LocalizedContentProperty); }
            set { SetValue(LocalizedContentProperty, value); }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(FolderPicker), new PropertyMetadata("Path: "));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Filter is an extension with no dot or wildcard; both pickers format it into "*.{0}", so
        /// the default "*" gives "*.*" and "png" gives "*.png".
        /// </summary>
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(string), typeof(FolderPicker), new PropertyMetadata("*"));

        public string Filter
        {
            get { return (string)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        /// <summary>
        /// TextFolderPicker reads HasFolder to choose a folder browser over a file dialog, and to
        /// check typed text with Directory.Exists instead of File.Exists.
        /// </summary>
        public static readonly DependencyProperty HasFolderProperty = DependencyProperty.Register("HasFolder", typeof(bool), typeof(FolderPicker), new PropertyMetadata(false));

        public bool HasFolder
        {
            get { return (bool)GetValue(HasFolderProperty); }
            set { SetValue(HasFolderProperty, value); }
        }
    }
}
