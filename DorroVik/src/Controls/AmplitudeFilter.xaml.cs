/*
 * Lets the user type a minimum and maximum for one axis of a chart and zoom that axis to that
 * range. InitializeFilter has to run first: it stores the ChartView and wraps each plot axis in an
 * AxisComponent. Each time the drop-down opens, every axis's visible range is captured and
 * rounded. Reload then copies the selected axis's range into MinValue and MaxValue for editing.
 * Apply zooms the chart to the edited range, or falls back to the captured range if the order is
 * wrong.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Fluent;
using DorroVik.DataView.Charts;
using OxyPlot;
using OxyPlot.Axes;

namespace DorroVik.Controls
{
    /// <summary>
    /// Interaction logic for AmplitudeFilter.xaml
    /// </summary>
    public partial class AmplitudeFilter : DropDownButton
    {
        /// <summary>
        /// Decimal places kept when capturing axis ranges; for example, an ActualMaximum of
        /// 12.34567 is stored as 12.346.
        /// </summary>
        private const int ROUNDING = 3;

        public static readonly DependencyProperty  TitleProperty
            = DependencyProperty.Register("Title", typeof(string), typeof(AmplitudeFilter), new PropertyMetadata(""));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public static readonly DependencyProperty MinValueProperty
            = DependencyProperty.Register("MinValue", typeof(double), typeof(AmplitudeFilter), new PropertyMetadata(0.0));
        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public static readonly DependencyProperty MaxValueProperty
            = DependencyProperty.Register("MaxValue", typeof(double), typeof(AmplitudeFilter), new PropertyMetadata(0.0));
        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// Index into the wrapped axes list; the default of 1 picks the plot's second axis.
        /// </summary>
        public static readonly DependencyProperty SelectedAxisProperty
            = DependencyProperty.Register("SelectedAxis", typeof(int), typeof(AmplitudeFilter), 
            new PropertyMetadata(1));
        public int SelectedAxis { 
            get { return (int)GetValue(SelectedAxisProperty); }
            set { SetValue(SelectedAxisProperty, value); }
        }



        private ChartView _view;
        /// <summary>
        /// The drop-down and Apply handlers use _view and _axes, so this must run before the
        /// control is used. Clearing the list first means calling it again does not duplicate axes.
        /// </summary>
        public void InitializeFilter(ChartView view)
        {
            _view = view;
            _axes.Clear();

            foreach (Axis a in view.plot.Axes)
                _axes.Add(new AxisComponent(a));
           
            // Shows the control only when index SelectedAxis exists; with one axis and the default
            // index 1, the control collapses, so the handlers that index _axes[SelectedAxis]
            // cannot be clicked.
            Visibility = _axes.Count > SelectedAxis ? Visibility.Visible : Visibility.Collapsed;

        }

        /// <summary>
        /// Pairs an axis with the last captured visible range; Min and Max stay 0 until the
        /// drop-down first opens.
        /// </summary>
        private class AxisComponent
        {
            public AxisComponent(Axis axis, double min, double max)
            {
                Axis = axis;
                Min = min;
                Max = max;
            }
            public AxisComponent(Axis ax) { Axis = ax; }

            internal Axis Axis { get; set; }
            internal double Min { get; set; }
            internal double Max { get; set; }
        } 
        private List<AxisComponent> _axes = new List<AxisComponent>();

        public AmplitudeFilter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Discards any typed values by restoring the captured range of the selected axis, and
        /// keeps the drop-down open.
        /// </summary>
        internal void Reload()
        {
            MinValue = _axes[SelectedAxis].Min;
            MaxValue = _axes[SelectedAxis].Max;
            IsDropDownOpen = true;            
        }

        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // Equal bounds are accepted; a reversed range such as 5 to 2 reverts the fields and
            // leaves the drop-down open.
            if (MinValue <= MaxValue)
            {
                _view.Zoom(_axes[SelectedAxis].Axis, MinValue, MaxValue);
                IsDropDownOpen = false;
            }
            else
            {
                Reload();
            }
        }

        /// <summary>
        /// Re-reading ActualMinimum and ActualMaximum on every open makes the fields show the
        /// chart's current zoom or pan, not the range from an earlier open.
        /// </summary>
        private void DropDownButton_DropDownOpened(object sender, EventArgs e)
        {
            foreach (var a in _axes)
            {
                a.Max = Math.Round(a.Axis.ActualMaximum, ROUNDING);
                a.Min = Math.Round(a.Axis.ActualMinimum, ROUNDING);
            }

            Reload();
        }


    }
}
