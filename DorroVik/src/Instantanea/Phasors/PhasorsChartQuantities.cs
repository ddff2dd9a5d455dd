/*
 * Scrollable, fixed-width side panel that lists quantity groups. Items added to GroupQuantities
 * appear through an ItemsControl that renders them with a template looked up in the application
 * resources.
 */
using DorroVik.Core;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Instantanea.Phasors
{
    /// <summary>
    /// Representa os quantitativos em um Phasor
    /// </summary>
    public class PhasorsChartQuantities : ScrollViewer
    {
        /// <summary>
        /// Also sizes the table column in PhasorsChartGrid, so the panel and its column keep the
        /// same width.
        /// </summary>
        internal const int QUANTITIES_WIDTH = 330;
        public ObservableCollection<Grupo> GroupQuantities { get; set; }
        public ItemsControl QuantitiesControl { get; set; }

        public PhasorsChartQuantities()
        {
            Width = QUANTITIES_WIDTH;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

            GroupQuantities = new ObservableCollection<Grupo>();

            // ItemsSource is the observable GroupQuantities, so adding or removing groups updates
            // the list without rebinding.
            QuantitiesControl = new ItemsControl
            {
                Margin = new Thickness(5),
                ItemsSource = GroupQuantities,
                ItemTemplate = Application.Current.Resources["INSTANTANEAS_GroupTemplate"] as DataTemplate
            };

            base.Content = QuantitiesControl;
        }
    }
}
