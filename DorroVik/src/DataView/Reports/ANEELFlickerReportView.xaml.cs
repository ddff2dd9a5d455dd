/*
 * Builds the flicker report page. The logic object is created from the blob, its two chart
 * controls are placed into the histogram grids, and the text boxes are filled with the per-phase
 * 95% Pst, the Pst limit and the last Plt values. The same comment-panel behavior as the other
 * reports is provided. FloatingToStringConverter formats doubles for bindings.
 */
using DorroVik.Data;
using DorroVik.DataView.Charts;
using DorroVik.Properties;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Interaction logic for ANEELFlickerReportView.xaml
    /// </summary>
    public partial class ANEELFlickerReportView : Grid, IPRODISTReport, IReportWithComments
    {
        private ANEELFlickerReportLogic _logic;

        private ReportInfo _info;
        public ReportInfo Info
        {
            get
            {
                return _info;
            }
        }

        public ANEELFlickerReportView(SuperBlob blob)
        {
            this._logic = new ANEELFlickerReportLogic(blob);
            // The report info is taken from the logic before the markup is loaded and is returned
            // unchanged by both Info and GetInfo.
            this._info = this._logic.GetInfo();

            this.InitializeComponent();

            _logic.lineChart.Background = new SolidColorBrush(Colors.Transparent);
            _logic.distChart.Background = new SolidColorBrush(Colors.Transparent);

            // The charts belong to the logic object; since a WPF element can have only one parent,
            // they can be shown in only one view at a time.
            gridPstHistogram.Children.Add(_logic.lineChart);
            gridAccumulatedPstHistobram.Children.Add(_logic.distChart);

            InitializeTableData();
        }

        private void InitializeTableData() 
        {
            this.txtPstVa.Text =  string.Format("{0:0.00}", _logic.Pst95A);
            this.txtPstVb.Text =  string.Format("{0:0.00}", _logic.Pst95B);
            this.txtPstVc.Text =  string.Format("{0:0.00}", _logic.Pst95C);
            this.txtPstLimit.Text = string.Format("{0:0.00}", _logic.PstReference[Aneel.Default.DisturbancesNominalVoltage]);

            // LINQ Last throws on an empty sequence, so each Plt series needs at least one value.
            this.txtPltVa.Text = string.Format("{0:0.00}", _logic.PltA.Last());
            this.txtPltVb.Text = string.Format("{0:0.00}", _logic.PltB.Last());
            this.txtPltVc.Text = string.Format("{0:0.00}", _logic.PltC.Last());
        }

        internal ReportInfo GetInfo()
        {
            return _info;
        }

        /// <summary>
        /// All three must hold: flicker records enabled in settings, a log interval of exactly 600,
        /// and at least 1008 Pst values on phase A.
        /// </summary>
        public bool IsPRODISTConformant => 
            Aneel.Default.FlickerRegistros &&
            _logic.DataSource.GetCurrentObservation().LogInterval == 600f &&
            !(_logic.PstA.Count < 1008);

        public void ReloadWithComments(string comments)
        {
            this.stkComments.Visibility = Visibility.Visible;
            this.txtComments.Text = comments;
        }

        public void HideComments()
        {
            this.stkComments.Visibility = Visibility.Collapsed;
        }

        public string GetCurrentComments()
        {
            return this.txtComments.Text;
        }

        public bool IsCommentEnabled => this.stkComments.Visibility == Visibility.Visible;
    }

    public class FloatingToStringConverter : IValueConverter
    {
        /// <summary>
        /// Only a non-NaN boxed double is formatted, with three decimals and group separators, for
        /// example 1234.5 as "1,234.500" in an English culture. A float, null or NaN gives "-".
        /// string.Format uses the current culture, not the culture argument.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double && !double.IsNaN((double)value))
            {
                return string.Format("{0:n3}", (double)value);
            }

            return "-";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way, so any binding that writes back fails.
            throw new NotSupportedException();
        }
    }
}
