/*
 * A fixed-width scrolling list that shows TPGrupo items through an application template. The
 * ItemsControl binds to the GroupQuantities ObservableCollection, so adding or removing groups
 * updates the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace DorroVik.Instantanea.TrianglePower
{
    public class TrianglePowerQuantities : ScrollViewer
    {
        /// <summary>
        /// TrianglePowerChartGrid also uses this value for the width of its table column.
        /// </summary>
        internal const int QUANTITIES_WIDTH = 250;

        public ObservableCollection<TPGrupo> GroupQuantities { get; set; }

        public ItemsControl QuantititesControl { get; set; }

        public TrianglePowerQuantities()
        {
            this.Width = QUANTITIES_WIDTH;
            this.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;

            GroupQuantities = new ObservableCollection<TPGrupo>();
            // The template is looked up in Application.Current.Resources; if the key is missing,
            // the as cast yields null and no template is set.
            QuantititesControl = new ItemsControl()
            {
                Margin = new System.Windows.Thickness(5),
                ItemsSource = GroupQuantities,
                ItemTemplate = System.Windows.Application.Current.Resources["INSTANTANEAS_GroupNoNameTemplate"] as System.Windows.DataTemplate
            };

            this.Content = QuantititesControl;
        }

        internal void ReorderGroups()
        {
            Utils.Sort<TPGrupo, PowerType>(GroupQuantities, x => x.Type);
        }
    }
}
