/*
 * Builds a settings panel for custom reports. The constructor wraps the given SuperBlob in a
 * CustomReportDocument and adds one ModifiedCheckBox for each report type that the blob's
 * AvailableObservations flags allow, and each box carries its ReportType in ExtraInfo. When the
 * button is clicked, GetSettings reads the cover sheet box, the area box and every checked box in
 * mainStackPanel into a CustomReportSettings. That CustomReportSettings is then passed to the same
 * CustomReportDocument to generate the report.
 */
using DorroVik.Data;
using DorroVik.Log;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Xceed.Wpf.Toolkit;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Interaction logic for CustomReportSettingsInterface.xaml
    /// </summary>
    public partial class CustomReportSettingsInterface : Grid
    {
        /// <summary>
        /// Created once in the constructor from DataSource and reused on every click, so each
        /// generated report draws on the blob given at construction.
        /// </summary>
        private CustomReportDocument CustomReport
        {
            get; set;
        }
        private SuperBlob DataSource
        {
            get; set;
        }
        List<(string, ReportType)> ReportRelation = new List<(string, ReportType)>();
        /// <summary>
        /// InitializeComponent has to run before BuildInterface, because BuildInterface adds
        /// children to mainStackPanel, which is created from the XAML.
        /// </summary>
        public CustomReportSettingsInterface(SuperBlob blob)
        {
            InitializeComponent();

            DataSource = blob;
            CustomReport = new CustomReportDocument(DataSource);

            BuildInterface(DataSource.AvailableObservations);
           
            
        }

        /// <summary>
        /// Each test of the form (availableObs &amp; F) == F is true when flag F is set, whatever
        /// other flags are present. Boxes are appended in the order of the tests, and that is also
        /// their order in SelectedReportTypes. With only Measures set, six boxes appear: the five
        /// measure reports plus Unbalance.
        /// </summary>
        private void BuildInterface(ObservationType availableObs)
        {
            if((availableObs & ObservationType.Measures) == ObservationType.Measures)
            {
                mainStackPanel.Children.Add(new ModifiedCheckBox()
                {
                    Name = "Aneel_check",
                    Content = Utils.StringLocalizavel("BUTTON_RelatorioAneel"),
                    Margin = new Thickness(3),
                    ExtraInfo = ReportType.ANEELConformity
                });
                mainStackPanel.Children.Add(new ModifiedCheckBox()
                {
                    Name = "TimeOfUse_check",
                    Content = Utils.StringLocalizavel("BUTTON_PontaForaPonta"),
                    Margin = new Thickness(3),
                    ExtraInfo = ReportType.TimeOfUse
                });
                mainStackPanel.Children.Add(new ModifiedCheckBox()
                {
                    Name = "Digest_check",
                    Content = Utils.StringLocalizavel("BUTTON_RelatorioResumo"),
                    Margin = new Thickness(3),
                    ExtraInfo = ReportType.Digest
                });
                mainStackPanel.Children.Add(new ModifiedCheckBox()
                {
                    Name = "MonthDigest_check",
                    Content = Utils.StringLocalizavel("BUTTON_RelatorioResumoMensal"),
                    Margin = new Thickness(3),
                    ExtraInfo = ReportType.MonthDigest
                });
                mainStackPanel.Children.Add(new ModifiedCheckBox()
                {
                    Name = "Frequency_check",
                    Content = Utils.StringLocalizavel("BUTTON_RelatorioFrequencia"),
                    Margin = new Thickness(3),
                    ExtraInfo = ReportType.ANEELFrequencies
                });
            }
            // Shown when either the Unbalance or the Measures flag is set, and added only once
            // even when both are set.
            if ((availableObs & ObservationType.Unbalance) == ObservationType.Unbalance || (availableObs & ObservationType.Measures) == ObservationType.Measures)
            {
                mainStackPanel.Children.Add(new ModifiedCheckBox()
                {
                    Name = "Unbalance_check",
                    Content = Utils.StringLocalizavel("BUTTON_RelatorioDesequilibrio"),
                    Margin = new Thickness(3),
                    ExtraInfo = ReportType.ANEELUnbalance
                });
            }
            // Either Disturbances or Inrush data turns on both the disturbance report and the
            // outage report.
            if ((availableObs & ObservationType.Disturbances) == ObservationType.Disturbances || (availableObs & ObservationType.Inrush) == ObservationType.Inrush)
            {
                mainStackPanel.Children.Add(new ModifiedCheckBox()
                {
                    Name = "Disturbances_check",
                    Content = Utils.StringLocalizavel("BUTTON_SagsSwells"),
                    Margin = new Thickness(3),
                    ExtraInfo = ReportType.ANEELDisturbances
                });
                mainStackPanel.Children.Add(new ModifiedCheckBox()
                {
                    Name = "Outage_check",
                    Content = Utils.StringLocalizavel("BUTTON_RelatorioFaltasEnergia"),
                    Margin = new Thickness(3),
                    ExtraInfo = ReportType.Outage
                });
            }
            if ((availableObs & ObservationType.Flicker) == ObservationType.Flicker)
            {
                mainStackPanel.Children.Add(new ModifiedCheckBox()
                {
                    Name = "Flicker_check",
                    Content = Utils.StringLocalizavel("BUTTON_RelatorioFlicker"),
                    Margin = new Thickness(3),
                    ExtraInfo = ReportType.ANEELFlicker
                });
            }
            if ((availableObs & ObservationType.Harmonics) == ObservationType.Harmonics)
            {
                mainStackPanel.Children.Add(new ModifiedCheckBox()
                {
                    Name = "Harmonics_check",
                    Content = Utils.StringLocalizavel("BUTTON_RelatorioHarmonico"),
                    Margin = new Thickness(3),
                    ExtraInfo = ReportType.ANEELHarmonics
                });
            }

        }


        /// <summary>
        /// IsChecked is a nullable bool, and GetValueOrDefault treats an indeterminate (null) box
        /// as unchecked.
        /// </summary>
        private CustomReportSettings GetSettings()
        {
            CustomReportSettings settings = new CustomReportSettings();

            if (coverSheet_check.IsChecked.GetValueOrDefault())
            {
                // The title text box is read only when the cover sheet box is checked; otherwise
                // its text is ignored.
                settings.HasCoverSheet = true;
                settings.CoverSheetTitle = coverPageContent_textbox.Text;
            }

            if (areaInfo_check.IsChecked.GetValueOrDefault())
            {
                // When checked, Area goes into SelectedReportTypes ahead of the report types from
                // the panel.
                settings.SelectedReportTypes.Add(ReportType.Area);
            }

            // Every child of mainStackPanel is treated as a CheckBox, and its ExtraInfo is cast
            // back to ReportType. The panel should therefore hold only the ModifiedCheckBox
            // instances that BuildInterface adds.
            foreach (CheckBox checkbox in mainStackPanel.Children)
            {
                if (checkbox.IsChecked.GetValueOrDefault())
                {

                    settings.SelectedReportTypes.Add((ReportType)(checkbox as ModifiedCheckBox).ExtraInfo);


                }
            }

            return settings;
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The using block keeps the StackedCursorOverride alive while the settings are read
            // and the report is generated. It disposes the override afterwards, even if generation
            // throws.
            using(new StackedCursorOverride())
            {
                var settings = GetSettings();
                CustomReport.GenerateCustomReport(settings);
            }
        }
    }
}
