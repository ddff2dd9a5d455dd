/*
 * A grid with a combo box. Submit stores the selected index in the IsProjectMode setting; nothing
 * here calls Save on the settings.
 */
using System.Reflection;
using System.Windows.Controls;

namespace DorroVik
{
    public partial class ProjectGrid : Grid
	{
		#region Public Properties
		#endregion

		#region Constructors
		public ProjectGrid()
		{
			InitializeComponent();
		}

		#endregion

		#region Public Methods

		[Obfuscation(Feature = "virtualization", Exclude = false)]
		public void Submit()
		{
			Properties.Settings.Default.IsProjectMode = cbxProjectMode.SelectedIndex;
		}

		#endregion

		#region Private Fields
		#endregion
	}
}
