/*
 * Builds a paged conformity report from a ConformityReportLogic and the static settings in
 * Aneel.Default, using WPF elements and PowerReport tables and layouts. The constructor stores the
 * footer flag and then calls LoadReport, which is the one path that builds all content. LoadReport
 * fills a LayoutH2V1 with a summary panel, an index table and a histogram, and can add a second
 * page of out-of-range readings. Refresh, ReloadWithComments and HideComments all rebuild through
 * ReloadLayout into a fresh layout. The fields _logic, panel and comm carry state between
 * rebuilds, and comm being non-null is what switches comment mode on.
 */
using AvalonDock;
using DorroVik.DataView.Charts;
using DorroVik.Log;
using DorroVik.Properties;
using PowerReport;
using PowerReport.Data;
using PowerReport.Elements;
using PowerReport.Layouts;
using PowerReport.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorroVik.DataView.Reports
{
    using Header = DorroVik.Log.Header;

    /// <seealso cref="PowerReport.Report" />
    public class ConformityReport : Report, IReportWithComments
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConformityReport"/> class.
        /// </summary>
        /// <param name="logic">The logic.</param>
        /// <param name="viewToExport">if set to <c>true</c> [view to export].</param>
        /// <param name="addFooter">if set to <c>true</c> [add footer].</param>
        public ConformityReport(ConformityReportLogic logic, bool viewToExport = false, bool addFooter = true)
        {
            // Each build gets a new layout, because LayElement fills its slots once per LoadReport
            // call.
            var layout = new LayoutH2V1();

            // Must be stored before LoadReport, which reads addFooter when it adds the page
            // decorations.
            this.addFooter = addFooter;

            // Clears the global flag before the first build, so the out-of-range page in
            // LoadReport depends on the flag being set again before a later rebuild.
            Aneel.Default.ShowOutOfRangeDetails = false;

            LoadReport(logic, layout);

            // Passes true unless the report is being built for export; ReloadLayout always passes
            // true.
            CreateReport(!viewToExport);
        }

        /// <summary>
        /// Creates the Histogram Chart.
        /// </summary>
        /// <returns></returns>
        private HistogramChartView CreateHistogram()
        {
            // Fixed chart options: distribution curve hidden, limit lines shown.
            const bool distributionVisible = false;
            const bool linesVisible = true;

            // Chooses the HistogramType from the percentual setting: Percentage when it is set,
            // Occurrences otherwise.
            var legendPosition = Aneel.Default.IsPercentualHistogram ? HistogramType.Percentage : HistogramType.Occurrences;
            var histogramPU = Aneel.Default.PerUnit;

            // Keyed by Header, so Add throws if two selected series share a header. The values
            // stay lazy Select queries and are enumerated only when the chart reads them.
            var valuesDictionary = new Dictionary<Header, IEnumerable<double>>();
            foreach (var data in _logic.SelectedData)
            {
                valuesDictionary.Add(data.Header, data.Values.Select(x => x.Value));
            }

            var chart = new HistogramChartView(valuesDictionary, legendPosition, Aneel.Default.PerUnit ? HistogramHorizontalAxis.PerUnit : HistogramHorizontalAxis.QuantityUnit, distributionVisible, linesVisible) { IsEnabled = false };

            // Passes 1008 only when the record-count setting is on and the monthly template is
            // off; otherwise it passes -1. CreateHistogramChart receives this value unchanged.
            var max = Aneel.Default.ANEEL1008Records && !Aneel.Default.MonthlyReportTemplate ? 1008 : -1;
            chart.CreateHistogramChart(_logic.SelectedData.Select(x => x.Header.Name), max);
            // Shades the adequate and precarious bands from the static limits in
            // ConformityReportLogic, and only the regions that the settings enable.
            chart.ApplyNewRegions(ConformityReportLogic.NominalValue, ConformityReportLogic.AdequateMinimum, ConformityReportLogic.AdequateMaximum, ConformityReportLogic.PrecariousMinimum, ConformityReportLogic.PrecariousMaximum, Aneel.Default.RegioesHabilitadasNoGrafico);
            chart.Model.Title = Utils.StringLocalizavel("REPORT_ConformityChartTitle");
            if (Aneel.Default.PerUnit)
            {
                // Relies on CreateHistogramChart having created a bottom axis; FirstOrDefault
                // returns null otherwise and setting Title would throw. The title follows the same
                // PerUnit choice as the horizontal axis mode passed to the constructor.
                chart.Model.Axes.FirstOrDefault(x => x.Position == OxyPlot.Axes.AxisPosition.Bottom).Title = Utils.StringLocalizavel("REPORT_DegrauPU");
            }
            else
            {
                chart.Model.Axes.FirstOrDefault(x => x.Position == OxyPlot.Axes.AxisPosition.Bottom).Title = Utils.StringLocalizavel("REPORT_Degrau");
            }

            // Applies the three fixed colours held in the colors field.
            chart.UpdateColors(colors);
            chart.SetGrid(Aneel.Default.HistogramGrid);

            return chart;
        }

        /// <summary>
        /// Builds every element of the report and attaches it to the given layout. It also replaces
        /// panel, so any comment element from an earlier build is dropped unless a ReloadLayout
        /// action adds it again.
        /// </summary>
        private void LoadReport(ConformityReportLogic logic, LayoutH2V1 layout)
        {
            // Must be set first, because CreateHistogram, the dateHeader lambda and
            // CollectOutOfRangeReadingsBySeverity all read _logic and not the parameter.
            _logic = logic;

            var lhImage = PowerReportUtils.HeaderLeftImage();
            var rhImage = PowerReportUtils.HeaderRightImage();
            var watermark = PowerReportUtils.ReportWatermark();

            // The decoration lambdas take a page index, which these bodies do not use. Each call
            // creates a new element, so every page gets its own instance.
            Func<int, ReportElement> header = (i) =>
            {
                //// Cabeçalho
                var title = Utils.StringLocalizavel("REPORT_Conformidade").ToUpper();
                var logoThickness = new Thickness(0, 0, 0, 2);
                var headerElement = new ImageTextHeaderElement(title, logoThickness, height: 35, PowerReportUtils.HeaderLeftImage(), PowerReportUtils.HeaderRightImage());
                headerElement.InitializeElement();
                return headerElement;
            };

            // The order sets the priority: XML import wins over IsAneel, and the generic text is
            // the fallback.
            var msg = "";

            if (logic.IsXMLImportation)
            {
                msg = Utils.StringLocalizavel("REPORT_GeradoPorXML");
            }
            else if ((logic.IsAneel))
            {
                msg = "Relatório gerado com VELLENO PowerMANAGER Desktop conforme as definições de medições eventuais da " + Utils.StringLocalizavel("PARAM_Prodist") + ".";
            }
            else
            {
                msg = Utils.StringLocalizavel("REPORT_GeradoPor");
            }

            // msg is fixed when the report loads, but DateTime.Now is read each time the lambda
            // runs, so the printed time is the time the decoration is created.
            Func<int, ReportElement> dateHeader = (i) =>
            {
                var headerElement = new TextHeaderElement(msg, DateTime.Now.ToString());
                // The smaller font is applied only in the IsAneel branch, whose message is the
                // long fixed sentence.
                if (_logic.IsAneel) { headerElement.FontSize = 10; }
                headerElement.InitializeElement();
                return headerElement;
            };

            Func<int, ReportElement> footer = (i) =>
            {
                var footerElement = new EmptyElement() { Content = PowerReportUtils.ReportWatermark(), MaxWidth = 500, MaxHeight = 350 };
                footerElement.InitializeElement();
                return footerElement;
            };

            //// Table A
            var dataTableEnv = new TableElement(Utils.StringLocalizavel("FLICKER_DadosAnalise"), alignment: System.Windows.HorizontalAlignment.Center)
            {
                ShowHeaders = true,
                ShowRowHeaders = true,
            };
            // Table A shows the AreaInfo data. The row selection is left-aligned first, then every
            // cell gets the ColumnRow(130) format.
            dataTableEnv.SetDataTable(logic.AreaInfo);
            dataTableEnv.SelectCells(TableSelectionMode.Row);
            dataTableEnv.FormatSelection(TableCellFormat.Left);

            dataTableEnv.SelectCells(TableSelectionMode.All);
            dataTableEnv.FormatSelection(TableCellFormat.ColumnRow(130));
            dataTableEnv.SelectCells(TableSelectionMode.All);
            dataTableEnv.InitializeElement();

            //// Table B
            var indicesTable = new TableElement(Utils.StringLocalizavel("REPORT_TabelaIndices"), alignment: System.Windows.HorizontalAlignment.Center)
            {
                ShowHeaders = true,
                ShowRowHeaders = true,
            };

            // recordsByRange receives the per-phase counts of adequate, precarious and critical
            // readings built from TableCounter below.
            var recordsByRange = new TableElement(Utils.StringLocalizavel("REPORT_RecordsByRange"), alignment: System.Windows.HorizontalAlignment.Left)
            {
                ShowHeaders = true,
                ShowRowHeaders = true,
            };

            // Has no title. It gets its data and formatting only when ShowCompensation is on.
            var tableCompensation = new TableElement();

            var tableCounter = new TableElement(Utils.StringLocalizavel("LABEL_Indicator"), alignment: HorizontalAlignment.Left)
            {
                ShowHeaders = true,
                ShowRowHeaders = true,
            };

            var tableMonthlyDrpDrcByPhase = new TableElement()
            {
                ShowHeaders = true,
                ShowRowHeaders = true,
            };

            // Has no title; it holds the single nominal-voltage row.
            var tableNominal = new TableElement();

            var tableMinTable = new TableElement(Utils.StringLocalizavel("REPORT_Minimos"), alignment: HorizontalAlignment.Left)
            {
                ShowHeaders = true,
                ShowRowHeaders = true,
            };

            var tableMaxTable = new TableElement(Utils.StringLocalizavel("REPORT_Maximos"), alignment: HorizontalAlignment.Left)
            {
                ShowHeaders = true,
                ShowRowHeaders = true,
            };

            // TableG
            var totalTable = new Table()
            {
                CornerHeader = (ConnectionType)Aneel.Default.ConnectionMode == ConnectionType.Delta ? Utils.StringLocalizavel("REPORT_Linha") : Utils.StringLocalizavel("REPORT_Fase"),
                Columns = new[] { Utils.StringLocalizavel("REPORT_Adequado"), Utils.StringLocalizavel("REPORT_Precario"), Utils.StringLocalizavel("REPORT_Crítico") },
                Rows = logic.TableCounter.Select(x => new TableRow
                {
                    HeaderRow = x.PrettyName,
                    Values = new[] { x.Adequate.Count.ToString(), x.Precarious.Count.ToString(), x.Critical.Count.ToString() },
                }),
            };

            // Fill the DRP and DRC cells of TableD. The monthly template uses the highest
            // per-phase monthly average, so averages of 0.50, 1.20 and 0.80 print as 1.20. Without
            // monthly data, the values come from GetIndicatorMax with indicator 0 for DRP and 1
            // for DRC.
            double drpMaxMonthly;
            double drcMaxMonthly;
            // The null and Count checks must come before Max, which throws on an empty sequence.
            if (Aneel.Default.MonthlyReportTemplate && logic.MonthlyDrpDrcAveragesByPhase != null && logic.MonthlyDrpDrcAveragesByPhase.Count > 0)
            {
                drpMaxMonthly = logic.MonthlyDrpDrcAveragesByPhase.Max(m => m.DrpAverage);
                drcMaxMonthly = logic.MonthlyDrpDrcAveragesByPhase.Max(m => m.DrcAverage);
            }
            else
            {
                drpMaxMonthly = logic.GetIndicatorMax(0);
                drcMaxMonthly = logic.GetIndicatorMax(1);
            }

            //// TableD
            var tableDrpDrcMonthly = new Table()
            {
                Columns = new[] { "Valor [%]", "Limite [%]" },
                Rows = new[]
                {
                    new TableRow
                    {
                        // Each row pairs the measured value with its configured limit, both
                        // formatted to two decimals.
                        HeaderRow = "DRP",
                        Values = new[] { drpMaxMonthly.ToString("F2"), Aneel.Default.DRP.ToString("F2") },
                    },
                    new TableRow
                    {
                        HeaderRow = "DRC",
                        Values = new[] { drcMaxMonthly.ToString("F2"), Aneel.Default.DRC.ToString("F2") },
                    },
                },
            };

            // TableH
            var tableH = new Table()
            {
                CornerHeader = (ConnectionType)Aneel.Default.ConnectionMode == ConnectionType.Delta ? Utils.StringLocalizavel("REPORT_Linha") : Utils.StringLocalizavel("REPORT_Fase"),
                Columns = new[] { Utils.StringLocalizavel("REPORT_VoltageValue"), Utils.StringLocalizavel("REPORT_Timestamp_Date"), Utils.StringLocalizavel("REPORT_Timestamp_Time") },
                Rows = logic.SelectedData.Select(x => new TableRow
                {
                    HeaderRow = x.PrettyName,
                    Values = new[] { x.MinValue.Value.ToString("F2"), $"{x.MinValue.TimeStamp.Date:dd/MM/yyyy}", $"{x.MinValue.TimeStamp.TimeOfDay}" },
                }),
            };

            // TableI
            var tableI = new Table()
            {
                CornerHeader = (ConnectionType)Aneel.Default.ConnectionMode == ConnectionType.Delta ? Utils.StringLocalizavel("REPORT_Linha") : Utils.StringLocalizavel("REPORT_Fase"),
                Columns = new[] { Utils.StringLocalizavel("REPORT_VoltageValue"), Utils.StringLocalizavel("REPORT_Timestamp_Date"), Utils.StringLocalizavel("REPORT_Timestamp_Time") },
                Rows = logic.SelectedData.Select(x => new TableRow
                {
                    HeaderRow = x.PrettyName,
                    Values = new[] { x.MaxValue.Value.ToString("F2"), $"{x.MaxValue.TimeStamp.Date:dd/MM/yyyy}", $"{x.MaxValue.TimeStamp.TimeOfDay}" },
                }),
            };

            // TableCompensation
            var totalCompensation = new Table()
            {
                Columns = new[] { "", "" },
                Rows = new[]
                {
                    new TableRow
                    {
                        // One row with no header: a label and the compensation value from
                        // GetCompensation, to two decimals.
                        Values = new[] { Utils.StringLocalizavel("REPORT_Compensation"), $"{logic.GetCompensation():F2}" },
                    },
                },
            };

            // TableNominal
            var totalNominal = new Table()
            {
                Columns = new[] { "", "" },
                Rows = new[]
                {
                    new TableRow
                    {
                        // The nominal value is the same static NominalValue that the histogram
                        // regions and the out-of-range ratios use.
                        Values = new[] { Utils.StringLocalizavel("Prefe_Aneell_TenNominal"), $"{ConformityReportLogic.NominalValue:F2}" },
                    },
                },
            };

            // TableTable
            var totalTableTable = new Table()
            {
                CornerHeader = Aneel.Default.PerUnit ? Utils.StringLocalizavel("REPORT_DegrauPU") : Utils.StringLocalizavel("REPORT_Degrau"),
                Columns = new[] { Utils.StringLocalizavel("REPORT_VoltageLimit") }.Concat(logic.TableIndex.First().Values.Select(x => $"{ConformityReportLogic.DicTableNameHeader[x.Header.Phase]}")),
                Rows = logic.TableIndex.Select(x => new TableRow
                {
                    HeaderRow = x.PrettyIndex,
                    Values = new[] { x.Centre.ToString("F2") }.Concat(x.Values.Select(y => y.Values.Count.ToString())),
                }),
            };

            // Two star columns in a 12:10 ratio, so the left column gets 12/22, about 55% of the
            // width.
            var gridTensaoNomiesTabelaLimiteTensõesAdequadas = new Grid();
            gridTensaoNomiesTabelaLimiteTensõesAdequadas.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(12, GridUnitType.Star) });
            gridTensaoNomiesTabelaLimiteTensõesAdequadas.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) });

            // The counts table goes in the left column and the indicator table in the right.
            // InitializeTable returns the same element, so it can be placed straight away.
            var tensaoNominalElemeent = InitializeTable(recordsByRange, totalTable);
            Grid.SetColumn(tensaoNominalElemeent, 0);

            var tensaoNominalElemeent1 = InitializeTable(tableCounter, tableDrpDrcMonthly);
            Grid.SetColumn(tensaoNominalElemeent1, 1);

            gridTensaoNomiesTabelaLimiteTensõesAdequadas.Children.Add(tensaoNominalElemeent);
            gridTensaoNomiesTabelaLimiteTensõesAdequadas.Children.Add(tensaoNominalElemeent1);

            // Three star columns at 1:1:2 give widths of 25%, 25% and 50%. Only the first two are
            // used, so the values sit in the left half; row 0 holds the labels and row 1 the
            // values.
            var gridValA = new Grid();
            gridValA.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridValA.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridValA.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            gridValA.RowDefinitions.Add(new RowDefinition());
            gridValA.RowDefinitions.Add(new RowDefinition());

            TextBlock label1 = new TextBlock();
            label1.Text = "Mínimo [V]";
            label1.HorizontalAlignment = HorizontalAlignment.Center;
            Grid.SetColumn(label1, 0);
            Grid.SetRow(label1, 0);

            TextBlock label2 = new TextBlock();
            label2.Text = "Máximo [V]";
            label2.HorizontalAlignment = HorizontalAlignment.Center;
            Grid.SetColumn(label2, 1);
            Grid.SetRow(label2, 0);


            TextBlock value1 = new TextBlock();
            // The adequate limits are static values of ConformityReportLogic, formatted to two
            // decimals.
            value1.Text = ConformityReportLogic.AdequateMinimum.ToString("F2");
            value1.HorizontalAlignment = HorizontalAlignment.Center;
            Grid.SetColumn(value1, 0);
            Grid.SetRow(value1, 1);

            TextBlock value2 = new TextBlock();
            value2.Text = ConformityReportLogic.AdequateMaximum.ToString("F2");
            value2.HorizontalAlignment = HorizontalAlignment.Center;
            Grid.SetColumn(value2, 1);
            Grid.SetRow(value2, 1);

            gridValA.Children.Add(label1);
            gridValA.Children.Add(label2);
            gridValA.Children.Add(value1);
            gridValA.Children.Add(value2);

            // A BogusElement built from this margin is placed between each pair of sections in the
            // panel.
            double margin = 5;
            // Replaced on every load. ReloadWithComments appends the comment element to this new
            // instance.
            panel = new StackPanel()
            {
                Orientation = Orientation.Vertical,
            };
            panel.Children.Add(dataTableEnv);
            panel.Children.Add(new BogusElement(margin));
            // tableNominal is filled here and formatted further below. The formatting needs its
            // data table, which InitializeTable sets.
            panel.Children.Add(InitializeTable(tableNominal, totalNominal));
            panel.Children.Add(new BogusElement(margin));
            panel.Children.Add(new TextBlock() { Text = "Limite de tensão adequada", FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Left });
            panel.Children.Add(gridValA);
            panel.Children.Add(new BogusElement(margin));
            panel.Children.Add(gridTensaoNomiesTabelaLimiteTensõesAdequadas);

            // The compensation table and its glossary line both depend on ShowCompensation, so
            // they appear or disappear together.
            if (Aneel.Default.ShowCompensation)
            {
                panel.Children.Add(new BogusElement(margin));
                panel.Children.Add(InitializeTable(tableCompensation, totalCompensation));
            }

            panel.Children.Add(new BogusElement(margin));
            // tableH lists each selected series' minimum with a dd/MM/yyyy date. Its time comes
            // from TimeOfDay, a TimeSpan, which prints as hh:mm:ss and adds fractional seconds
            // when there are any.
            panel.Children.Add(InitializeTable(tableMinTable, tableH));
            panel.Children.Add(new BogusElement(margin));
            // tableI does the same for the maxima.
            panel.Children.Add(InitializeTable(tableMaxTable, tableI));

            // The warning appears only when a voltage drop at the delivery point is applied,
            // either as a fixed percentage or from conductor parameters.
            if (logic.DeliveryPointVoltageDropMode == DeliveryPointVoltageDropMode.Percentage || logic.DeliveryPointVoltageDropMode == DeliveryPointVoltageDropMode.ConductorParameters)
            {
                panel.Children.Add(new BogusElement(margin));
                var warning1 = new TextBlock();
                warning1.Text = Utils.StringLocalizavel("WARNING_Aviso") + "!";
                warning1.FontWeight = FontWeights.Bold;
                warning1.Foreground = Brushes.Red;
                warning1.Background = Brushes.Transparent;
                panel.Children.Add(warning1);

                var warning2 = new TextBlock();
                if (logic.DeliveryPointVoltageDropMode == DeliveryPointVoltageDropMode.Percentage)
                {
                    // The percentage comes from settings, formatted to two decimals and followed
                    // by " %.".
                    warning2.Text = Utils.StringLocalizavel("WARNING_Conformity_Report_Voltage_Drop") + " " + string.Format("{0:F2}", Aneel.Default.DeliveryPointVoltageDropValue) + " %.";
                }
                else
                {
                    // The Delta connection uses the formula with √3; every other mode uses the
                    // formula without it. ρ is printed with N4 and the lengths and areas with N1,
                    // which add group separators in the current culture.
                    warning2.Text = Utils.StringLocalizavel("WARNING_Conformity_Report_Voltage_Drop_Formula") + " \n" +
                        ((logic.ConnectionMode == ConnectionType.Delta) ? "∆V = (√3 × I × ρ × L × cos(φ)) / (N × S)\n" : "∆V = (I × ρ × L × cos(φ)) / (N × S)\n") +
                        string.Format("{0} ρ = {1:N4} Ω.mm²/m, L = {2:N1} m, ", Utils.StringLocalizavel("WARNING_where"), logic.ConductorResistivity, Aneel.Default.DeliveryPointVoltageDropWireLength) +
                        string.Format("N = {0} e S = {1:N1} mm².", Aneel.Default.DeliveryPointVoltageDropNumberOfWires, Aneel.Default.DeliveryPointVoltageDropWireCrossSection);
                }
                warning2.Foreground = Brushes.Red;
                warning2.Background = Brushes.Transparent;
                // Wrapping is needed because the formula text can be wider than the panel.
                warning2.TextWrapping = TextWrapping.Wrap;
                panel.Children.Add(warning2);
            }

            panel.Children.Add(new BogusElement(margin));
            panel.Children.Add(new TextBlock() { FontSize = 10, Text = Utils.StringLocalizavel("REPORT_Glossary"), FontWeight = FontWeights.Bold });
            panel.Children.Add(new TextBlock() { FontSize = 10, Text = "DRP - índice de duração relativa da transgressão para tensão precária, em percentual", TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new TextBlock() { FontSize = 10, Text = "DRC - índice de duração relativa da transgressão para tensão crítica, em percentual", TextWrapping = TextWrapping.Wrap });
            if (Aneel.Default.ShowCompensation)
            {
                panel.Children.Add(new TextBlock() { FontSize = 10, Text = "Compensação - índice de compensação por transgressão dos níveis de tensão adequados, não leva em conta o valor de encargo de uso do sistema de distribuição", TextWrapping = TextWrapping.Wrap });
            }

            // Selects columns 1 to Count. For three data columns this is 1, 2 and 3. The data
            // table was set earlier by InitializeTable, so Columns is available here.
            recordsByRange.SelectCells(TableSelectionMode.Columns, Enumerable.Range(1, recordsByRange.DataTable.Columns.Count()).ToArray());
            recordsByRange.FormatSelection(TableCellFormat.ColumnAuto);
            recordsByRange.SelectCells(TableSelectionMode.Columns, Enumerable.Range(1, recordsByRange.DataTable.Columns.Count()).ToArray());
            recordsByRange.FormatSelection(TableCellFormat.MinimumMarginColumns(5));
            // Formatting runs only when the compensation table was filled. Without the flag,
            // tableCompensation has no data table to select cells from.
            if (Aneel.Default.ShowCompensation)
            {
                tableCompensation.SelectCells(TableSelectionMode.All);
                tableCompensation.FormatSelection(TableCellFormat.Bold);
                tableCompensation.SelectCells(TableSelectionMode.Row);
                tableCompensation.FormatSelection(TableCellFormat.Left);
                tableCompensation.SelectCells(TableSelectionMode.All);
                tableCompensation.FormatSelection(TableCellFormat.ColumnAuto);
                tableCompensation.SelectCells(TableSelectionMode.Columns, 1);
                tableCompensation.FormatSelection(TableCellFormat.MinimumMarginColumns(5));
                tableCompensation.SelectCells(TableSelectionMode.Row);
                tableCompensation.FormatSelection(TableCellFormat.Left);
            }

            tableNominal.SelectCells(TableSelectionMode.All);
            tableNominal.FormatSelection(TableCellFormat.Bold);
            tableNominal.SelectCells(TableSelectionMode.Row);
            tableNominal.FormatSelection(TableCellFormat.Left);
            tableNominal.SelectCells(TableSelectionMode.All);
            tableNominal.FormatSelection(TableCellFormat.ColumnAuto);
            tableNominal.SelectCells(TableSelectionMode.Columns, 1);
            tableNominal.FormatSelection(TableCellFormat.MinimumMarginColumns(5));
            tableNominal.SelectCells(TableSelectionMode.Row);
            tableNominal.FormatSelection(TableCellFormat.Left);

            //// Table A
            var element1A = new EmptyElement() { Content = panel };
            // The whole summary panel becomes one element in slot 0 of the layout.
            element1A.InitializeElement();
            layout.LayElement(element1A, 0);

            // The indices table uses the first TableIndex entry's phases for its column headers,
            // so TableIndex must not be empty when totalTableTable is enumerated. Each row lists
            // the range centre and then the reading count per phase.
            indicesTable.SetDataTable(totalTableTable);
            indicesTable.SelectCells(TableSelectionMode.FirstRow);
            indicesTable.FormatSelection(TableCellFormat.Bold);
            indicesTable.InitializeElement();
            layout.LayElement(indicesTable, 1);

            var histogram = CreateHistogram();
            // A WPF element can have only one logical parent. Clearing an AvalonDock
            // DocumentContent that holds the chart frees it to become the Content of the report
            // element.
            if (histogram.Parent != null && histogram.Parent is DocumentContent)
            {
                (histogram.Parent as DocumentContent).Content = null;
            }

            // MinHeight keeps the chart at least 250 units tall in slot 2.
            var element2A = new EmptyElement() { Content = histogram, MinHeight = 250 };
            element2A.InitializeElement();
            layout.LayElement(element2A, 2);

            // The first page is always the main layout; at most one more page is added below.
            var pages = new List<LayoutBase>() { layout };

            if (Aneel.Default.ShowOutOfRangeDetails)
            {
                // The extra page is built only when at least one phase has precarious or critical
                // readings.
                if (_logic.TableCounter.Any(x => x.Precarious.Any() || x.Critical.Any()))
                {
                    var (precariousRows, criticalRows) = CollectOutOfRangeReadingsBySeverity();

                    var textPrecarious = new TextHeaderElement(Utils.StringLocalizavel("REPORT_Precario"), HorizontalAlignment.Left)
                    {
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Margin = new Thickness(0, 0, 0, 6),
                        FontWeight = FontWeights.Bold,
                    };
                    textPrecarious.InitializeElement();

                    // CreateOutOfRangeTableElement returns null for an empty list, so each section
                    // below is added only when it has rows.
                    var tableElementPrecarious = CreateOutOfRangeTableElement(precariousRows);

                    // Espaço vazio de 8px entre as duas tabelas
                    var emptyElement = new EmptyElement() { Content = new Border() { Height = 8 } };
                    emptyElement.InitializeElement();

                    var textCritical = new TextHeaderElement(Utils.StringLocalizavel("REPORT_Crítico"), HorizontalAlignment.Left)
                    {
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Margin = new Thickness(0, 0, 0, 6),
                        FontWeight = FontWeights.Bold,
                    };
                    textCritical.InitializeElement();

                    var tableElementCritical = CreateOutOfRangeTableElement(criticalRows);

                    var layoutV = new LayoutVfn();
                    var layoutElements = new List<ReportElement>();

                    // Adicionar as tabelas ao layout
                    if (tableElementPrecarious != null)
                    {
                        layoutElements.Add(textPrecarious);
                        layoutElements.Add(tableElementPrecarious);
                    }
                    // The 8-unit spacer is added only when both tables are present, so a single
                    // table has no trailing gap.
                    if (tableElementPrecarious != null && tableElementCritical != null)
                    {
                        layoutElements.Add(emptyElement);
                    }
                    if (tableElementCritical != null)
                    {
                        layoutElements.Add(textCritical);
                        layoutElements.Add(tableElementCritical);
                    }

                    // The page is added only when at least one section was added.
                    if (layoutElements.Count > 0)
                    {
                        layoutV.LayElements(layoutElements.ToArray());
                        pages.Add(layoutV);
                    };
                }
            }

            // The pages are built from the default page size, orientation and margins.
            InitializeReport(PowerReportUtils.DefaultPageSize, PowerReportUtils.DefaultPageOrientation, PowerReportUtils.DefaultPageMargins, pages.ToArray());

            if (addFooter)
            {
                // The doubled braces make the interpolation emit literal {0} and {1} placeholders,
                // which AddDecorations fills for each page.
                AddDecorations(header, dateHeader, $"{Utils.StringLocalizavel("REPORT_Pagina")} {{0}} {Utils.StringLocalizavel("REPORT_PreposicaoDe")} {{1}}", footer);
            }
            else
            {
                // Without the footer flag, the date header and page numbering are left out, but
                // the header and the watermark footer stay.
                AddDecorations(header, null, null, footer);
            }

            WatermarkOpacity = PowerReportUtils.DefaultWatermarkOpacity;
        }

        /// <summary>
        /// Sets the data table and initializes the element, then returns the same instance so the
        /// call can be used inline.
        /// </summary>
        private TableElement InitializeTable(TableElement te, Table table)
        {
            te.SetDataTable(table);
            te.InitializeElement();

            return te;
        }

        private void CreateReportForExport(params LayoutBase[] layouts)
        {
        }

        /// <summary>
        /// Refreshes the current report.
        /// </summary>
        public override void Refresh()
        {
            // The base report refreshes first, then the logic reloads its data, and only then is
            // the layout rebuilt from it. GetCurrentComments is evaluated before the rebuild,
            // while comm still holds the old element, so the comment text is carried over.
            base.Refresh();
            _logic.Refresh();

            if (IsCommentEnabled)
            {
                ReloadWithComments(GetCurrentComments());
            }
            else
            {
                ReloadLayout(null);
            }
        }

        /// <summary>
        /// Rebuilds the report from _logic into a fresh layout. The optional action runs after
        /// LoadReport but before CreateReport, which is how the comment element is added to the new
        /// panel.
        /// </summary>
        private void ReloadLayout(Action<LayoutBase> action = null)
        {
            var layout = new LayoutH2V1();
            LoadReport(_logic, layout);

            if (action != null)
            {
                action(layout as LayoutBase);
            }

            CreateReport(true);
        }

        /// <summary>
        /// Flattens every phase's precarious and critical readings into two lists. Each row holds
        /// the phase name, the value, the value as a ratio to the nominal value, and the timestamp.
        /// </summary>
        private (List<(string severity, double valor, double razao, DateTime data)> precarios, List<(string severity, double valor, double razao, DateTime data)> criticos) CollectOutOfRangeReadingsBySeverity()
        {
            var precariousRows = new List<(string severity, double valor, double razao, DateTime data)>(); // (severity, valor, razao, data) - Leituras na faixa precária
            var criticalRows = new List<(string severity, double valor, double razao, DateTime data)>();    // (severity, valor, razao, data) - Leituras na faixa crítica

            double nominal = ConformityReportLogic.NominalValue;

            // Null collections are treated as empty, so a missing counter list or band yields no
            // rows.
            foreach (var counter in _logic.TableCounter ?? Enumerable.Empty<ConformityCounter>())
            {
                foreach (var v in counter.Precarious ?? Enumerable.Empty<LimitValue>())
                {
                    // Ratio to nominal: 231 / 220 gives 1.05. A zero nominal gives 0 instead of
                    // the Infinity or NaN that double division would produce.
                    double ratio = nominal != 0 ? v.Value / nominal : 0;
                    precariousRows.Add((counter.PrettyName, v.Value, ratio, v.TimeStamp));
                }

                foreach (var v in counter.Critical ?? Enumerable.Empty<LimitValue>())
                {
                    double ratio = nominal != 0 ? v.Value / nominal : 0;
                    criticalRows.Add((counter.PrettyName, v.Value, ratio, v.TimeStamp));
                }
            }

            return (precariousRows, criticalRows);
        }

        /// <summary>
        /// Returns null for a null or empty input, which callers use to skip the section. Otherwise
        /// it builds a table with value, per-unit ratio, date and 24-hour time per reading.
        /// </summary>
        private TableElement CreateOutOfRangeTableElement(IEnumerable<(string severity, double valor, double razao, DateTime data)> rows, string title = "")
        {
            if (rows != null && rows.Any())
            {
                var criticalTable = new Table()
                {
                    CornerHeader = (ConnectionType)Aneel.Default.ConnectionMode == ConnectionType.Delta ? Utils.StringLocalizavel("REPORT_Linha") : Utils.StringLocalizavel("REPORT_Fase"),
                    Columns = new[] { Utils.StringLocalizavel("REPORT_VoltageValue"), Utils.StringLocalizavel("REPORT_DegrauPU"), Utils.StringLocalizavel("REPORT_Timestamp_Date"), Utils.StringLocalizavel("REPORT_Timestamp_Time") },
                    Rows = rows.Select(readings => new TableRow
                    {
                        HeaderRow = readings.severity,
                        Values = new[]
                        {
                    readings.valor.ToString("F2"),
                    readings.razao.ToString("F2"),
                    readings.data.ToString("dd/MM/yyyy"),
                    readings.data.ToString("HH:mm:ss")
                }
                    })
                };

                var outOfRangeTable = new TableElement(title, alignment: HorizontalAlignment.Center)
                {
                    ShowHeaders = true,
                    ShowRowHeaders = true
                };
                outOfRangeTable.SetDataTable(criticalTable);
                outOfRangeTable.SelectCells(TableSelectionMode.FirstRow);
                outOfRangeTable.FormatSelection(TableCellFormat.Bold);
                // Columns 1 to 4 are the four value columns and get a minimum margin of 10.
                outOfRangeTable.SelectCells(TableSelectionMode.Columns, 1, 2, 3, 4);
                outOfRangeTable.FormatSelection(TableCellFormat.MinimumMarginColumns(10));
                outOfRangeTable.InitializeElement();

                return outOfRangeTable;
            }

            return null;
        }

        /// <summary>
        /// Reloads the report showing the comments.
        /// </summary>
        /// <param name="comments">The comments.</param>
        public void ReloadWithComments(string comments)
        {
            // Limits the comment block's height to the height of layout element 1 minus the
            // current panel height, then appends it below the summary tables.
            Action<LayoutBase> action = (layout) =>
            {
                comm = new FlowTextElementWithTitle(Utils.StringLocalizavel("REPORT_Comentarios"), comments, HorizontalAlignment.Left)
                {
                    MaxHeight = layout.Elements[1].ActualHeight - panel.ActualHeight
                };

                comm.InitializeElement();

                panel.Children.Add(comm);
            };

            // Rebuilds through ReloadLayout, which also sets comm to the new element through the
            // action.
            ReloadLayout(action);
        }

        public void HideComments()
        {
            // Clearing comm before the rebuild turns IsCommentEnabled off, so a later Refresh also
            // leaves the comments out.
            comm = null;
            ReloadLayout();
        }

        public string GetCurrentComments()
        {
            // With no comment element, it returns an empty string instead of null.
            if (comm == null)
            {
                return string.Empty;
            }

            return comm.Text;
        }

        /// <summary>
        /// Comment mode depends only on whether a comment element exists.
        /// </summary>
        public bool IsCommentEnabled { get => comm != null; }

        /// <summary>
        /// Set by LoadReport and reused by Refresh and by every rebuild.
        /// </summary>
        private ConformityReportLogic _logic;
        /// <summary>
        /// The series colours passed to UpdateColors, in this order.
        /// </summary>
        private System.Collections.Generic.List<OxyPlot.OxyColor> colors = new System.Collections.Generic.List<OxyPlot.OxyColor>() { OxyPlot.OxyColors.DarkBlue, OxyPlot.OxyColors.Crimson, OxyPlot.OxyColors.ForestGreen };
        private FlowTextElementWithTitle comm;
        private bool addFooter;
        /// <summary>
        /// This first instance is replaced in LoadReport before it is used.
        /// </summary>
        private StackPanel panel = new StackPanel()
        {
            Orientation = Orientation.Vertical,
        };
    }
}
