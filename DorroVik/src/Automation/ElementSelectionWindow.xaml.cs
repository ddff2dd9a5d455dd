/*
 * Dialog that lets the user pick an element to assign to a category. Clicking an element stores it
 * in Result and closes the dialog, while cancel clears Result, which the caller treats as no
 * choice. The converter shows an option only when the category's element list has no element with
 * that index.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using DorroVik.Tools;
using DorroVik.Controls;
using System.Windows.Media.Animation;

namespace DorroVik.Automation
{
    /// <summary>
    /// Interaction logic for ElementSelectionWindow.xaml
    /// </summary>
    public partial class ElementSelectionWindow : Window
    {
        [Obfuscation(Feature = "renaming")]
        public string WindowTitle { get; set; }

        [Obfuscation(Feature = "renaming")]
        public Category Category { get; set; }
        public Element Result { get; set; }

        public ElementSelectionWindow(Category c)
        {
            // The singular name key is the category's localized name key with "_Singular"
            // appended.
            this.WindowTitle = string.Format(Utils.StringLocalizavel("AUTOMATION_AtribuirAAtuador"), Utils.StringLocalizavel(c.CategoryEditor.LocalizedCategoryName + "_Singular"));

            this.Category = c;

            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = null;
            this.Close();
        }

        private void CategoryEditionItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The clicked control's Tag holds the element offered for selection.
            Result = (sender as FrameworkElement).Tag as Element;
            this.Close();
        }
    }
}


namespace DorroVik.Automation
{
    public class CategoryAndElementToVisibilityConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] must be the category and values[1] a boxed int index. Example: with
            // assigned indices 0 and 2, index 1 is Visible and index 2 is Hidden, and Hidden still
            // keeps its layout space.
            var c = (values[0] as Category);
            var index = (int)values[1];

            return (c.Elements.FirstOrDefault(x => x.ElementIndex == index) == null) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
