using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PluginFarSight
{
    /// <summary>
    /// A small dialog with a text box for each label and OK / Cancel buttons; Values holds the texts
    /// typed when OK is pressed, and stays null otherwise.
    /// </summary>
    public class WindowSimpleForm : Window
    {
        private readonly TextBox[] _boxes;

        public string[] Values { get; private set; }

        public WindowSimpleForm(string okText, string cancelText, string[] labels)
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;

            var panel = new StackPanel { Margin = new Thickness(10) };
            _boxes = labels.Select(label =>
            {
                panel.Children.Add(new Label { Content = label });
                var box = new TextBox { MinWidth = 250 };
                panel.Children.Add(box);
                return box;
            }).ToArray();

            var ok = new Button { Content = okText, IsDefault = true, MinWidth = 80, Margin = new Thickness(0, 10, 5, 0) };
            ok.Click += (s, e) =>
            {
                Values = _boxes.Select(b => b.Text).ToArray();
                DialogResult = true;
            };
            var cancel = new Button { Content = cancelText, IsCancel = true, MinWidth = 80, Margin = new Thickness(0, 10, 0, 0) };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            panel.Children.Add(buttons);
            Content = panel;
        }
    }
}
