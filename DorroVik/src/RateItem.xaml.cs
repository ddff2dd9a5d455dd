/*
 * Grid item whose Color and Name are assigned before InitializeComponent. This Name hides the
 * inherited element Name.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace DorroVik
{
	/// <summary>
	/// Lógica interna para RateItem.xaml
	/// </summary>
	public partial class RateItem : Grid
    {
		public Color Color
        {
			get;
			set;
        }

		public string Name
        {
			get;
			set;
		}

        public RateItem(Color color, string name) : base()
		{
			Color = color;
			Name = name;

			InitializeComponent();
		}
	}
}
