// Stand-in for Fluent.Ribbon's ScreenTip: a tool tip with a title and a text.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Fluent
{
    /// <summary>A tool tip that shows a bold title above a text.</summary>
    public class ScreenTip : ToolTip
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(ScreenTip), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(ScreenTip), new FrameworkPropertyMetadata(null));

        public ScreenTip()
        {
            TextBlock title = new TextBlock { FontWeight = FontWeights.Bold };
            title.SetBinding(TextBlock.TextProperty, new Binding("Title") { Source = this });
            TextBlock text = new TextBlock { TextWrapping = TextWrapping.Wrap };
            text.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = this });
            StackPanel panel = new StackPanel();
            panel.Children.Add(title);
            panel.Children.Add(text);
            Content = panel;
        }

        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
    }
}
