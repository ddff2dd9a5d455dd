/*
 * Separator control that shows a section title, which the constructor sets before
 * InitializeComponent builds the view.
 */
using System.Windows.Controls;

namespace DorroVik.Param
{
    /// <summary>
    /// Interação lógica para ParamSeparatorView.xaml
    /// </summary>
    public partial class ParamSeparatorView : UserControl
    {
        public string Title { get; set; }

        public ParamSeparatorView(string title)
        {
            Title = title;
            InitializeComponent();
        }
    }
}
