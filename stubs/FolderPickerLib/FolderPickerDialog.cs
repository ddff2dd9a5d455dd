// Stand-in for FolderPickerLib's FolderPickerDialog: a window where the folder is typed; OK accepts it when it exists.
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace FolderPickerLib
{
    public class FolderPickerDialog : Window
    {
        private readonly TextBox _path = new TextBox { Margin = new Thickness(4) };

        public FolderPickerDialog()
        {
            Title = "Folder";
            Width = 400;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var ok = new Button { Content = "OK", IsDefault = true, Margin = new Thickness(4), Padding = new Thickness(12, 2, 12, 2) };
            ok.Click += (s, e) =>
            {
                if (Directory.Exists(_path.Text))
                    DialogResult = true;
            };
            var cancel = new Button { Content = "Cancel", IsCancel = true, Margin = new Thickness(4), Padding = new Thickness(12, 2, 12, 2) };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            var panel = new StackPanel();
            panel.Children.Add(_path);
            panel.Children.Add(buttons);
            Content = panel;
        }

        /// <summary>
        /// The folder chosen.
        /// </summary>
        public string SelectedPath
        {
            get { return _path.Text; }
            set { _path.Text = value; }
        }
    }
}
