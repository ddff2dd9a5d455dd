/*
 * Builds a paginated time-of-use report. A LayoutVfn gets an analysis-data table in slot 0, a
 * per-fare energy/demand table in slot 1, and up to two charts in slots 2 and 3, then header,
 * footer and watermark decorations. The constructor loads the layout, wires the toolbar events and
 * creates the report. Refresh and the comment methods rebuild everything on a new layout, and the
 * comment block is inserted at slot 2 when comments are on. One static TimeOfUseTools instance is
 * shared by every report; its handlers change the logic's current time-of-use configuration and
 * then call RefreshPlot. TimeOfUseChart copies a model's series, axes and annotations into a new
 * PlotModel with the legend outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Media;
using Fluent;
using OxyPlot;
using DorroVik.DataView.Charts;
using DorroVik.Properties;
using DorroVik.StatusServices;
using static DorroVik.StatusServices.ErrorCodes;
using PowerReport.Data;
using PowerReport.Elements;
using PowerReport.Layouts;
using Image = System.Windows.Controls.Image;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Provides the comment block through IReportWithComments (backed by the comm field) and the
    /// toolbar content and group name through IReportWithTools.
    /// </summary>
    internal class TimeOfUseReport : PowerReport.Report, IReportWithComments, IReportWithTools
    {
        private const int MAX_FARES = 16;

        private TimeOfUseReportLogic _logic;
        /// <summary>
        /// Backing field for the tools property. It is static, so every report instance wires its
        /// handlers to the same toolbar.
        /// </summary>
        private static TimeOfUseTools _tools;

        #region Constructor

        /// <summary>
        /// A null value means comments are off. IsCommentEnabled and GetCurrentComments are both
        /// derived from it.
        /// </summary>
        private FlowTextElementWithTitle comm;
        /// <summary>
        /// Kept so that ReloadLayout can rebuild the report with the same footer choice that the
        /// constructor was given.
        /// </summary>
        private bool addFooter;

        /// <summary>
        /// Relatório da área Potência x Demanda
        /// </summary>
        public TimeOfUseReport(TimeOfUseReportLogic logic,
                                Action refreshAction,
                                bool viewToExport = false,
                                bool addFooter = true)
            : base()
        {

            //Sets the facilitated method to refresh the plot
            this.RefreshPlot = refreshAction;
            // Must be stored before LoadReport runs, because later rebuilds read this field rather
            // than the constructor argument.
            this.addFooter = addFooter;

            //Create the report
            var layout = new PowerReport.Layouts.LayoutVfn();

            //Load the report
            this.LoadReport(logic, layout, addFooter);
            // Called before CreateReport, so the shared toolbar already routes its clicks to this
            // instance when the report first appears.
            this.InitializeEvents();

            //Creates the report
            this.CreateReport(!viewToExport);
        }

        private List<OxyPlot.OxyColor> colors = new List<OxyPlot.OxyColor>()
        { 
            OxyColors.DarkBlue,
            OxyColors.Crimson,
            OxyColors.ForestGreen
        };

        #endregion



        /// <summary>
        /// Fills the given layout from the logic, initializes the report on it and sets the
        /// decorations. Both the constructor and ReloadLayout call this, so each rebuild repeats
        /// the whole sequence on a new layout.
        /// </summary>
        private void LoadReport(TimeOfUseReportLogic logic,
                                PowerReport.Layouts.LayoutVfn layout,
                                bool addFooter)
        {
            // Stored here because CreateCharts and the toolbar handlers read _logic, not the
            // parameter.
            this._logic = logic;   

            //So that lambda expressions can use it
            Image imgLeft = PowerReportUtils.HeaderLeftImage();
            Image imgRight = PowerReportUtils.HeaderRightImage();
            Image imgWm = PowerReportUtils.ReportWatermark();


            #region Table

            //Creates the Table
            TableElement table1 = new TableElement(Utils.StringLocalizavel("FLICKER_DadosAnalise"),
                                                   System.Windows.HorizontalAlignment.Stretch)
            {
                ShowHeaders = true,
                ShowRowHeaders = true,
                Margin = new Thickness(0, 0, 0, 10)
            };

            //fills Table with content
            table1.SetDataTable(this._logic.AreaInfo);

            //formats the table:
            table1.SelectCells(PowerReport.Utils.TableSelectionMode.HeaderRow);
            // Each FormatSelection applies to the cells picked by the SelectCells call just before
            // it, so the select/format pairs must stay together and in order.
            table1.FormatSelection(PowerReport.Utils.TableCellFormat.Left);
            table1.SelectCells();

            table1.FormatSelection(PowerReport.Utils.TableCellFormat.ColumnRow(130));
            table1.SelectCells();

            //Inicializa o elemento
            table1.InitializeElement();

            //Inclui a tabela no layout
            layout.LayElement(table1, 0);
            #endregion



            #region Fares/Energy/Demand Data
            //Creates Table
            TableElement table2 = new TableElement(string.Empty, System.Windows.HorizontalAlignment.Center)
            {
                ShowHeaders = true,
                ShowRowHeaders = true,
                Margin = new Thickness(0, 10, 0, 0),
                BorderDefinition = PowerReport.Utils.BorderDefinition.ExternalOnly
            };

            // This initial value is always replaced by one of the two branches below.
            PowerReport.Data.Table auxtbl = new Table();

            // With fare values enabled, the table has five columns: fare, energy, energy value,
            // demand and demand value. The values use "N2", so 1234.5 becomes "1,234.50" under a
            // culture with comma grouping. Otherwise only fare, energy and demand are shown.
            if (Settings.Default.EnableEnergyFareValues)
            {
                // Each row header holds the text form of the fare colour. The LINQ Select is
                // deferred, so Fares is enumerated only when the table reads its rows.
                auxtbl = this.PopulateTable(new string[]
                {
                    Utils.StringLocalizavel("REPORT_Fare"),
                    Utils.StringLocalizavel("REPORT_EnergyActiveUnit"),
                    Utils.StringLocalizavel("REPORT_EnergyFareValue"),
                    Utils.StringLocalizavel("REPORT_DemandActiveUnit"),
                    Utils.StringLocalizavel("REPORT_DemandFareValue")
                },
                         this._logic.Fares.Select(x => new TableRow()
                         {
                             HeaderRow = x.color.Color.ToString(),
                             Values = new string[] { x.name, x.energy, x.EnergyValue.ToString("N2"), x.demand, x.DemandValue.ToString("N2") }
                         }));
            }
            else
            {
                auxtbl = this.PopulateTable(new string[] {
                                    Utils.StringLocalizavel("REPORT_Fare"),
                                    Utils.StringLocalizavel("REPORT_EnergyActiveUnit"),
                                    Utils.StringLocalizavel("REPORT_DemandActiveUnit") },
                         this._logic.Fares.Select(x => new TableRow()
                         {
                             HeaderRow = x.color.Color.ToString(),
                             Values = new string[] { x.name, x.energy, x.demand }
                         }));
            }
            
            //fills Table with content
            var actualTable = this.InitializeTable(table2, auxtbl);

            // The smaller font goes with the wider five-column variant.
            if (Settings.Default.EnableEnergyFareValues)
            {
                actualTable.FontSize = 10;
            }

            //formats the table:
            actualTable.SelectCells(PowerReport.Utils.TableSelectionMode.HeaderColumn);
            // Formats the header column, then the cells chosen by the parameterless SelectCells
            // calls, and finally applies column and row margins to the header row. Each format
            // applies only to the selection made just before it.
            actualTable.FormatSelection(PowerReport.Utils.TableCellFormat.Bold);

            actualTable.SelectCells();
            actualTable.FormatSelection(PowerReport.Utils.TableCellFormat.ColumnAuto);

            actualTable.SelectCells();
            actualTable.FormatSelection(PowerReport.Utils.TableCellFormat.SelfBackground(30));

            actualTable.SelectCells(PowerReport.Utils.TableSelectionMode.HeaderRow);
            actualTable.FormatSelection(PowerReport.Utils.TableCellFormat.MinimumMarginColumns(5));

            actualTable.SelectCells(PowerReport.Utils.TableSelectionMode.HeaderRow);
            actualTable.FormatSelection(PowerReport.Utils.TableCellFormat.MinimumMarginRows(2));

            //Inicializa o elemento
            actualTable.InitializeElement();

            //Inclui a tabela no layout
            layout.LayElement(actualTable, 1);
            #endregion

            #region LOAD Energia / Potencia

            // The energy chart goes in slot 2 only when the logic reports energy data. If
            // CreateCharts finds no matching series, it returns null and the element is laid out
            // with no content.
            if (this._logic.HasEnergy)
            {
                EmptyElement elementoEnergia = new EmptyElement()
                {
                    Content = this.CreateCharts("Phfwd"),
                    MinHeight=350,
                    
                };

                elementoEnergia.InitializeElement();
                layout.LayElement(elementoEnergia, 2);
            }

            // The demand chart uses slot 3 whether or not slot 2 was filled.
            if (this._logic.HasDemand)
            {

                EmptyElement elemento = new EmptyElement()
                {
                    Content = this.CreateCharts("Pdl"),
                    MinHeight = 350,
                };

                elemento.InitializeElement();
                layout.LayElement(elemento, 3);
            }
            
            #endregion

            //Inicializa o relatorio
            this.InitializeReport(PowerReportUtils.DefaultPageSize,
                                  PowerReportUtils.DefaultPageOrientation,
                                  PowerReportUtils.DefaultPageMargins,layout);

            // With the footer, the decorations are the title header, a "generated by" line, a
            // page-count text and the watermark. The doubled braces leave literal {0} and {1} in
            // that text. The timestamp is read each time the header lambda runs, not when this
            // method runs. Without the footer, the middle two decorations are null.
            if (addFooter)
            {
                base.AddDecorations(i => new ImageTextHeaderElement(Utils.StringLocalizavel("RELATORIO_TituloPontaForaPonta").ToUpper(), new System.Windows.Thickness(0, 0, 0, 2), 35, imgLeft, imgRight).Self(x => x.InitializeElement()),
                                    i => new TextHeaderElement(Utils.StringLocalizavel("REPORT_GeradoPor"), System.DateTime.Now.ToString()).Self(x => x.InitializeElement()),
                                    $"{Utils.StringLocalizavel("REPORT_Pagina")} {{0}} {Utils.StringLocalizavel("REPORT_PreposicaoDe")} {{1}}",
                                    i => new EmptyElement() { Content = imgWm, MaxWidth = 500, MaxHeight=350 }.Self(x => x.InitializeElement()));
            }
            else
            {
                base.AddDecorations(i => new ImageTextHeaderElement(Utils.StringLocalizavel("RELATORIO_TituloPontaForaPonta").ToUpper(), new System.Windows.Thickness(0, 0, 0, 2), 35, imgLeft, imgRight).Self(x => x.InitializeElement()),
                                    null,
                                    null,
                                    i => new EmptyElement() { Content = imgWm, MaxWidth = 500, MaxHeight = 350 }.Self(x => x.InitializeElement()));
            }

            //Define a transparencia da Marca d'agua
            this.WatermarkOpacity = PowerReportUtils.DefaultWatermarkOpacity;
        }

        /// <summary>
        /// Recarrega o relatorio
        /// </summary>
        public override void Refresh()
        {
            // Order matters: the base refresh runs first, then the logic refreshes its data, and
            // only then is the layout rebuilt from that data.
            base.Refresh();

            this._logic.Refresh();

            // The current comment text is read before the rebuild replaces comm, so it carries
            // over into the new comment element.
            if (this.IsCommentEnabled)
            {
                this.ReloadWithComments(GetCurrentComments());
                return;
            }

            ReloadLayout(null);
        }

        /// <summary>
        /// Builds a new layout and runs LoadReport on it, which also re-initializes the report. The
        /// optional action then runs after InitializeReport but before CreateReport, so elements it
        /// inserts become part of the rebuilt report.
        /// </summary>
        private void ReloadLayout(Action<PowerReport.Layouts.LayoutBase> action = null)
        {
            //Create the report
            var layout = new PowerReport.Layouts.LayoutVfn();
            this.LoadReport(this._logic, layout, this.addFooter);

            //If specified, executes the action
            if (action != null)
            {
                action.Invoke(layout);
            }

            //Rebuilds the report
            base.CreateReport(true);
        }

        /// <summary>
        /// Reloads the report to include comments
        /// </summary>
        /// <param name="comments"></param>
        public void ReloadWithComments(string comments)
        {
            // Replaces comm with a new element that holds the given text and inserts it at
            // position 2, ahead of the chart elements. The title is prefixed with a newline, and
            // the width is unbounded (PositiveInfinity).
            ReloadLayout((layout) =>
            {
                comm = new FlowTextElementWithTitle("\n" + Utils.StringLocalizavel("REPORT_Comentarios"),
                                                    comments,
                                                    System.Windows.HorizontalAlignment.Left,
                                                    double.PositiveInfinity);

                comm.InitializeElement();
                layout.InsertElement(comm, 2);
            });
        }

        /// <summary>
        /// Hides the comments from the report
        /// </summary>
        public void HideComments()
        {
            // Clearing comm first turns IsCommentEnabled off. The reload then runs with no action,
            // so no comment element is added.
            this.comm = null;
            this.ReloadLayout();
        }

        /// <summary>
        /// Returns curent comments
        /// </summary>
        /// <returns></returns>
        public string GetCurrentComments()
        {
            // When comments are off, this returns an empty string instead of null, so callers can
            // pass the result straight to ReloadWithComments.
            if (comm == null)
            {
                return string.Empty;
            }

            return comm.Text;
        }

        /// <summary>
        /// Checks if this report has comments
        /// </summary>
        public bool IsCommentEnabled
        {
            get { return (comm != null); }
        }

        /// <summary>
        /// Populates tables
        /// </summary>
        /// <param name="te"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        private TableElement InitializeTable(TableElement te, PowerReport.Data.Table table)
        {

            // The data must be set before InitializeElement. The same instance that was passed in
            // is returned, so the caller can keep formatting it.
            te.SetDataTable(table);
            te.InitializeElement();

            return te;
        }

        /// <summary>
        /// Funçao que preenche os dados da tabela
        /// </summary>
        /// <param name="Columns"></param>
        /// <param name="Rows"></param>
        private PowerReport.Data.Table PopulateTable(IEnumerable<string> Columns, IEnumerable<TableRow> Rows)
        {
            //Create Table
            return new PowerReport.Data.Table()
            {
                Columns = Columns,
                Rows = Rows
            };
        }

         /// <summary>
        /// Cria o gráfico "PDL" ou "Phfwd"
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        private TimeOfUseChart CreateCharts(string Name)
        {
            // Builds a throwaway chart view over the logic's data source, only to produce a plot
            // model. Grid lines are hidden and the zoom is 0.8.
            PDEChartView chartPDE = new PDEChartView(this._logic.DataSource)
            {
                IsGridVisible = false,
                CurrentZoom = 0.8
            };


            // Picks the first data series whose Name equals the requested one. When there is no
            // match, the method returns null.
            var PdeChartData = chartPDE._logic.Data.FirstOrDefault(x => x.Name == Name);

            if (PdeChartData != null)
            {
                chartPDE.CreatePowerDemandEnergyChart(PdeChartData);
                // Draws the annotations from the logic's current time-of-use configuration onto
                // the plot before it is copied.
                chartPDE.DrawingAnnotations(this._logic.CurrentTimeOfUseConfiguration);

                chartPDE.HiddenTimeOfUse(true);

                ((OxyPlot.Series.AreaSeries)chartPDE.plot.Series.Last()).Fill = OxyPlot.OxyColors.Transparent;

                // Wraps the plot in a non-interactive TimeOfUseChart with a transparent
                // background. The nested Model initializer sets Title on the model that the
                // TimeOfUseChart constructor assigned; it does not replace that model.
                return new TimeOfUseChart(chartPDE.plot)
                {
                    IsEnabled = false,
                    Background = System.Windows.Media.Brushes.Transparent,
                    Model =
                    {
                        Title = PDEChartLogic.ConvertUnit(PdeChartData.Type)
                    },
                };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Creates the toolbar on first access. After that, every report instance gets the same
        /// object.
        /// </summary>
        private static TimeOfUseTools tools
        {
            get
            {
                if (_tools == null)
                    _tools = new TimeOfUseTools();
                return _tools;
            }
        }

        internal void InitializeEvents()
        {
            // Each handler is removed before it is added, so repeated calls leave a single
            // subscription. Removal works with a new delegate because delegates compare equal by
            // target and method.
            tools.btnCarregarXMLFaixasUso.Click -= new System.Windows.RoutedEventHandler(this.btnCarregarXMLFaixasUso_Click);
            tools.btnCarregarXMLFaixasUso.Click += new System.Windows.RoutedEventHandler(this.btnCarregarXMLFaixasUso_Click);
            tools.btnEditarFaixasUso.Click -= new System.Windows.RoutedEventHandler(this.btnEditarFaixasUso_Click);
            tools.btnEditarFaixasUso.Click += new System.Windows.RoutedEventHandler(this.btnEditarFaixasUso_Click);
            tools.btnSalvarXMLFaixasUso.Click -= new System.Windows.RoutedEventHandler(this.btnSalvarXMLFaixasUso_Click);
            tools.btnSalvarXMLFaixasUso.Click += new System.Windows.RoutedEventHandler(this.btnSalvarXMLFaixasUso_Click);

            tools.ProfileSelected -= this.loadTouProfile;
            tools.ProfileSelected += this.loadTouProfile;

            tools.ProfileLoadingRequested -= this.tools_ProfileLoadingRequested;
            tools.ProfileLoadingRequested += this.tools_ProfileLoadingRequested;
        }

        /// <summary>
        /// Because the static toolbar outlives any report, its events hold references to this
        /// instance until these handlers are removed.
        /// </summary>
        internal void DeattachEvents()
        {
            tools.btnCarregarXMLFaixasUso.Click -= new System.Windows.RoutedEventHandler(this.btnCarregarXMLFaixasUso_Click);
            tools.btnEditarFaixasUso.Click -= new System.Windows.RoutedEventHandler(this.btnEditarFaixasUso_Click);
            tools.btnSalvarXMLFaixasUso.Click -= new System.Windows.RoutedEventHandler(this.btnSalvarXMLFaixasUso_Click);

            tools.ProfileSelected -= this.loadTouProfile;
            tools.ProfileLoadingRequested -= this.tools_ProfileLoadingRequested;
        }

        #region IReportWithTools Methods

        /// <summary>
        /// Return the samples editing tools
        /// </summary>
        /// <returns></returns>
        public object InsertContent()
        {
            // Returns the shared toolbar instance, not a per-report copy.
            return tools;
        }

        /// <summary>
        /// Returns the group name
        /// </summary>
        /// <returns></returns>
        public string InsertGroupName()
        {
            // Returned as-is; it is not passed through Utils.StringLocalizavel like the other
            // texts here.
            return "CONTEXTUALTAB_Horosazonal";
        }
        #endregion

        /// <summary>
        /// Imports a time-of-use configuration from an XML file and redraws. A null dialog result
        /// counts as cancel. Any exception, including one from RefreshPlot, is reported as a
        /// TimeOfUse deserialize parse error.
        /// </summary>
        private void btnCarregarXMLFaixasUso_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                PowerOpenDialog openDialog = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.XML, Utils.StringLocalizavel("HOROSAZONAL_ImportarTOU"), false);

                if (openDialog.Execute.GetValueOrDefault(false))
                {
                    DorroVik.TimeOfUse.Serialization.TimeOfUseSave result = DorroVik.TimeOfUse.Serialization.TimeOfUseSave.LoadFromFile(openDialog.FileName);
                    _logic.CurrentTimeOfUseConfiguration = result;
                    this.RefreshPlot();
                }
            }
            catch (Exception ex)
            {
                StatusHandler.Default.Status = new ErrorStatus()
                {
                    Title = "MENSAGEM_ErrorLoad",
                    Description = "ERROR_Load",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = ex,
                    ErrorCode = StatusServices.ErrorStatus.GetErrorCode(DorroVik.StatusServices.ErrorCodes.Modules.TimeOfUse, DorroVik.StatusServices.ErrorCodes.Operations.Deserialize, DorroVik.StatusServices.ErrorCodes.Error.ParseError, DorroVik.StatusServices.ErrorStatus.ErrorSeverity.Expected)
                };
            }
        }

        /// <summary>
        /// Set by the constructor. The toolbar handlers call it after each configuration change; it
        /// is separate from Refresh.
        /// </summary>
        internal Action RefreshPlot { get; set; }

        /// <summary>
        /// Hands profile loading to the application's main window.
        /// </summary>
        private void tools_ProfileLoadingRequested(object sender, EventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).LoadTOUProfiles();
        }

        /// <summary>
        /// Exports the current configuration to the chosen file. When no configuration is set, only
        /// a warning status is raised, and any exception becomes a warning that carries it.
        /// </summary>
        private void btnSalvarXMLFaixasUso_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (_logic.CurrentTimeOfUseConfiguration != null)
                {
                    PowerSaveDialog _saveDialog = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.XML, Utils.StringLocalizavel("HOROSAZONAL_ExportarTOU"), null, null);

                    if (_saveDialog.Execute.GetValueOrDefault(false))
                    {
                        var toSave = new DorroVik.TimeOfUse.Serialization.TimeOfUseSave(_logic.CurrentTimeOfUseConfiguration.Rates, _logic.CurrentTimeOfUseConfiguration.DayDefinitions);
                        // The configuration object itself writes to the selected file name.
                        _logic.CurrentTimeOfUseConfiguration.Save(_saveDialog.FileName);
                    }
                }
                else
                {
                    StatusHandler.Default.Status = new WarningStatus()
                    {
                        Title = "HOROSAZONAL_configurationNotSet",
                    };
                }
            }
            catch (Exception ex)
            {
                StatusHandler.Default.Status = new WarningStatus()
                {
                    Title = "Error_SavingFile",
                    InnerException = ex
                };
            }
        }

        /// <summary>
        /// Loads a saved profile picked from a menu. The file path comes from the
        /// ConfigurationProfile bound as the DataContext of the MenuItem that raised the event.
        /// </summary>
        private void loadTouProfile(object sender, RoutedEventArgs e)
        {

            try
            {
                //Carrega arquivo xml
                DorroVik.TimeOfUse.Serialization.TimeOfUseSave resultado = DorroVik.TimeOfUse.Serialization.TimeOfUseSave.LoadFromFile(((e.OriginalSource as MenuItem).DataContext as ConfigurationProfile).FileName);
                this._logic.CurrentTimeOfUseConfiguration = resultado;
                RefreshPlot();

            }
            catch (Exception ex)
            {
                // The exception is written to the console and also raised as an expected
                // Parameterization/LoadFromXML parse error.
                Console.WriteLine(ex);
                StatusHandler.Default.Status = new ErrorStatus()
                {
                    Title = "ERRO_ErroDeXML",
                    Description = "ERRO_ErroDeXML",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = ex,
                    ErrorCode = ErrorStatus.GetErrorCode(DorroVik.StatusServices.ErrorCodes.Modules.Parameterization, DorroVik.StatusServices.ErrorCodes.Operations.LoadFromXML, DorroVik.StatusServices.ErrorCodes.Error.ParseError, DorroVik.StatusServices.ErrorStatus.ErrorSeverity.Expected)
                };
            }
        }

        private void btnEditarFaixasUso_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When no configuration exists yet, an empty one with no rates or day definitions
                // is created so the editor has something to edit.
                if (_logic.CurrentTimeOfUseConfiguration == null) _logic.CurrentTimeOfUseConfiguration = new DorroVik.TimeOfUse.Serialization.TimeOfUseSave(new System.Collections.ObjectModel.ObservableCollection<DorroVik.TimeOfUse.Rate>(), new System.Collections.ObjectModel.ObservableCollection<DorroVik.TimeOfUse.DayDefinition>());
                // The main window is set as Owner, so the editor opens as a modal child of it.
                var window = new EditTimeOfUseRates(_logic.CurrentTimeOfUseConfiguration, 15) { Owner = Application.Current.MainWindow };
                window.ShowDialog();
                // After the dialog closes, the editor's TimeOfUseInformation becomes the current
                // configuration and the plot is redrawn.
                _logic.CurrentTimeOfUseConfiguration = window.TimeOfUseInformation;
                RefreshPlot();
            }
            catch { }
        }
    }

    #region FromOXYPlot
    /// <summary>
    /// A WPF plot control that shows the content of another PlotModel.
    /// </summary>
    public class TimeOfUseChart : OxyPlot.Wpf.Plot
    {
        public TimeOfUseChart(PlotModel plot)
        {
            // A new model is built, and the source's series, axes and annotations are added to it
            // one collection at a time.
            var plotModel = new PlotModel();

            foreach (var item in plot.Series)
            {
                plotModel.Series.Add(item);
            }

            foreach (var item in plot.Axes)
            {
                plotModel.Axes.Add(item);
            }

            foreach (var item in plot.Annotations)
            {
                plotModel.Annotations.Add(item);
            }

            // The legend is placed outside the plot area at the right top, whatever the source
            // model's legend settings were.
            plotModel.LegendPlacement = OxyPlot.LegendPlacement.Outside;
            plotModel.LegendPosition = OxyPlot.LegendPosition.RightTop;

            this.Model = plotModel;
        }
    }
    #endregion
}
