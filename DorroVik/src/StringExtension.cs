using System.Windows;

namespace DorroVik
{
    /// <summary>
    /// Attached string properties TitleTip and TextTip, which any element can carry from XAML. Both
    /// default to null.
    /// </summary>
    public class StringExtension
    {
        // Using a DependencyProperty as the backing store for TitleTipProperty.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TitleTipProperty = DependencyProperty.RegisterAttached("TitleTip", typeof(string), typeof(StringExtension), new PropertyMetadata(null));

        public static string GetTitleTip(DependencyObject obj)
        {
            return (string)obj.GetValue(TitleTipProperty);
        }

        public static void SetTitleTip(DependencyObject obj, string value)
        {
            obj.SetValue(TitleTipProperty, value);
        }

        // Using a DependencyProperty as the backing store for TextTipProperty.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TextTipProperty = DependencyProperty.RegisterAttached("TextTip", typeof(string), typeof(StringExtension), new PropertyMetadata(null));

        public static string GetTextTip(DependencyObject obj)
        {
            return (string)obj.GetValue(TextTipProperty);
        }

        public static void SetTextTip(DependencyObject obj, string value)
        {
            obj.SetValue(TextTipProperty, value);
        }
    }    
}
