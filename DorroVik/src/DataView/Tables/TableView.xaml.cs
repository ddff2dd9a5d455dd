/*
 * Shows one observation of a SuperBlob as a read-only WPF DataGrid inside an AvalonDock
 * DocumentContent, and forwards that document's activation, load and close as this view's own
 * events. The constructor selects the observation, builds a TableLogic, applies any saved column
 * layout, creates the table, then configures the grid and the document. Row filters, column
 * filters, observation switches and interval conversion all end in InvalidateView, which rebuilds
 * the TableLogic table, rebinds the grid, refreshes title and tooltip and re-adds discontinuity
 * rows while they are shown. Closing the document releases _logic and DocumentContent, so members
 * that go through them cannot be used afterwards.
 */
using DorroVik.Controls;
using AvalonDock;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DorroVik.Data;
using DorroVik.Log;
using static DorroVik.MemoriaMassa.MemoriaMassaM500;
using DorroVik.Properties;


namespace DorroVik.DataView.Tables
{
    /// <summary>
    /// Lógica interna para TableView.xaml
    /// </summary>
    public partial class TableView : Grid, IAvalonView, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised with this view as sender when the hosting document becomes active, and by
        /// OnSelect with the caller's sender.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly")]
        public event EventHandler Selected;
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly")]
        public event EventHandler Deselected;
        /// <summary>
        /// Declaring Loaded here hides FrameworkElement.Loaded, so subscribers get only the raises
        /// made by this class: first document load, each InvalidateView, and
        /// ConvertObservationInterval.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly")]
        public event RoutedEventHandler Loaded;
        /// <summary>
        /// Raised by DocumentContent_Closed after the view has dropped its table, logic and
        /// document references.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly")]
        public event EventHandler Closed;
        /// <summary>
        /// Created by PrepareDocumentContent and set to null when the document closes.
        /// </summary>
        public DocumentContent DocumentContent { get; set; }

        /// <summary>
        /// Replaced by a new TableLogic on each rebuild path, and null after close or Dispose.
        /// </summary>
        private TableLogic _logic;
        /// <summary>
        /// Lets DocumentContent_Loaded act only on the first Loaded of the document.
        /// </summary>
        private bool _notLoaded = true;
        /// <summary>
        /// Snapshot of header identity, visibility and position taken on the first FilterColumns
        /// call and reused on later calls, because HasChangedHeaders stays true.
        /// </summary>
        List<HeaderData> BlobOriginalHeaders;
        bool HasChangedHeaders;

        /// <summary>
        /// FilterColumns looks up the current observation type here to pick the grouping criterion
        /// handed to ColumnFilter.
        /// </summary>
        Dictionary<ObservationType, Param.Criterion> ObservationTypesToCriteria = new Dictionary<ObservationType, Param.Criterion>
        {
            {ObservationType.Measures, Param.Criterion.Unit},
            {ObservationType.Measures3s, Param.Criterion.Unit },
            {ObservationType.Measures200ms, Param.Criterion.Unit },
            {ObservationType.Harmonics, Param.Criterion.Phase},
            {ObservationType.Harmonics200ms, Param.Criterion.Phase },
            {ObservationType.Harmonics3s, Param.Criterion.Phase },
            {ObservationType.Flicker, Param.Criterion.Unit},
            {ObservationType.Disturbances, Param.Criterion.None},
            {ObservationType.Reference, Param.Criterion.Unit },
            {ObservationType.Waveform, Param.Criterion.Unit},
            {ObservationType.Cycle, Param.Criterion.Unit},
            {ObservationType.Inrush, Param.Criterion.Unit},
            {ObservationType.Interharmonics, Param.Criterion.Phase },
            {ObservationType.Interharmonics200ms, Param.Criterion.Phase },
            {ObservationType.Interharmonics3s, Param.Criterion.Phase },
            {ObservationType.Unbalance, Param.Criterion.Unit},
            {ObservationType.Unbalance200ms, Param.Criterion.Unit},
            {ObservationType.Unbalance3s, Param.Criterion.Unit},
            {ObservationType.Frequency, Param.Criterion.Unit },
            {ObservationType.MainsSignalling200ms, Param.Criterion.Unit},
            {ObservationType.MainsSignalling3s, Param.Criterion.Unit}
        };

        /// <summary>
        /// Read from the current observation on each access, so after a rebuild it reflects the new
        /// TableLogic.
        /// </summary>
        public List<Log.Header> Headers { get { return _logic.GetCurrentObservation().Headers; } }
        
        public string equipAtual { get { return _logic.DataSource.EquipmentDescription.Equipamento.Name; } }
        public bool columnsSaved { get; set; }
        public bool columnsLoaded { get; set; }

        public TableType CurrentType { get; private set; }

        public List<TableDiscontinuity> Discontinuities { get; set; }
        public List<Log.Header> ColunasConfig { get; set; }

        /// <summary>
        /// For the given table type, loads a saved column layout only when that type's config
        /// setting is on and its stored path differs from the localized default entry. Otherwise
        /// the headers keep their visibility, and types not in the switch do nothing.
        /// </summary>
        public void GetVisibleColumns(TableType table)
        {
            // Always assigned, even when nothing is loaded, so that InvalidateView's
            // ColunasConfig.Clear() has a list to clear.
            ColunasConfig = new List<Log.Header>();
            switch (table)
            {
                case TableType.MEASURES:
                    if (Settings.Default.ConfigMedidas && Settings.Default.XMLConfigMedidas != Utils.StringLocalizavel("CONFIG_Padrao"))
                    {
                        DeserializeXML(Settings.Default.XMLConfigMedidas, StringEnum.ToObservationType(table));
                    }
                    break;
                case TableType.HARMONICS:
                    if (Settings.Default.ConfigHarmonicos && Settings.Default.XMLConfigHarmonicos != Utils.StringLocalizavel("CONFIG_Padrao"))
                    {
                        DeserializeXML(Settings.Default.XMLConfigHarmonicos, StringEnum.ToObservationType(table));
                    }
                    break;
                case TableType.FLICKER:
                    if (Settings.Default.ConfigFlutuacaoTensao && Settings.Default.XMLConfigFlutuacaoTensao != Utils.StringLocalizavel("CONFIG_Padrao"))
                    {
                        DeserializeXML(Settings.Default.XMLConfigFlutuacaoTensao, StringEnum.ToObservationType(table));
                    }
                    break;
                case TableType.DISTURBANCES:
                    if (Settings.Default.ConfigDisturbioTensao && Settings.Default.XMLConfigDisturbioTensao != Utils.StringLocalizavel("CONFIG_Padrao"))
                    {
                        DeserializeXML(Settings.Default.XMLConfigDisturbioTensao, StringEnum.ToObservationType(table));
                    }
                    break;
                case TableType.WAVEFORM:
                    if (Settings.Default.ConfigOscilografia && Settings.Default.XMLConfigOscilografia != Utils.StringLocalizavel("CONFIG_Padrao"))
                    {
                        DeserializeXML(Settings.Default.XMLConfigOscilografia, StringEnum.ToObservationType(table));
                    }
                    break;
                case TableType.CYCLE:
                    if (Settings.Default.ConfigCicloaCiclo && Settings.Default.XMLConfigCicloaCiclo != Utils.StringLocalizavel("CONFIG_Padrao"))
                    {
                        DeserializeXML(Settings.Default.XMLConfigCicloaCiclo, StringEnum.ToObservationType(table));
                    }
                    break;
                case TableType.INRUSH:
                    if (Settings.Default.ConfigDisturbioCorrente && Settings.Default.XMLConfigDisturbioCorrente != Utils.StringLocalizavel("CONFIG_Padrao"))
                    {
                        DeserializeXML(Settings.Default.XMLConfigDisturbioCorrente, StringEnum.ToObservationType(table));
                    }
                    break;
                case TableType.DEMAND:
                    if (Settings.Default.ConfigDemanda && Settings.Default.XMLConfigDemanda != Utils.StringLocalizavel("CONFIG_Padrao"))
                    {
                        DeserializeXML(Settings.Default.XMLConfigDemanda, StringEnum.ToObservationType(table));
                    }
                    break;
                case TableType.INTERHARMONICS:
                    if (Settings.Default.ConfigInterharmonicos && Settings.Default.XMLConfigInterharmonicos != Utils.StringLocalizavel("CONFIG_Padrao"))
                    {
                        DeserializeXML(Settings.Default.XMLConfigInterharmonicos, StringEnum.ToObservationType(table));
                    }
                    break;
            }
        }

        public void UnregisterAllEvents()
        {
            if (_logic != null)
                _logic.DataSource.PropertyChanged -= source_PropertyChanged;
            if (dataGrid != null)
                dataGrid.AutoGeneratingColumn -= TableView_AutoGeneratingColumn; // AutoGeneratingColumn
            if (DocumentContent != null)
            {
                DocumentContent.Loaded -= DocumentContent_Loaded;
                DocumentContent.Closed -= DocumentContent_Closed;
                DocumentContent.IsActiveDocumentChanged -= DocumentContent_Changed;
            }
        }

        /// <summary>
        /// Makes the observation's headers follow a column list read from an XML file. Headers
        /// named in the file become visible in file order, and all the others are hidden and placed
        /// after them. Example: file lists B, A and the observation has A, B, C, giving B at 0 and
        /// A at 1, both visible, and C at 2, hidden.
        /// </summary>
        public void DeserializeXML(string path, ObservationType type)
        {
            // First throws when the blob has no observation of this type.
            var obs = GetDataSource().Observations.First(x => x.ObservationType == type);
            // FileMode.Open throws if the path does not exist, which the constructor turns into
            // FileNotFoundException.
            using (Stream stream = new FileStream(path, FileMode.Open))
            {
                var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(List<Log.Header>));
                ColunasConfig = (List<Log.Header>)xmlSerializer.Deserialize(stream);
            }
            int position = 0;
            bool exists = false;
            foreach (var item in ColunasConfig)
            {
                foreach (var item1 in obs.Headers)
                {
                    if (item1.Name.Equals(item.Name))
                    {
                        item1.IsVisible = true;
                        item1.Position = position++;
                        exists = true;
                        break;
                    }
                }
                // A name in the file that the observation lacks aborts the load. Headers already
                // updated before that point keep their new visibility and position.
                if (!exists) { throw new FileNotFoundException(); }
                exists = false;
            }
            
            // Second pass: each header not named in the file is hidden and continues the position
            // count after the visible ones.
            bool add = true;
            foreach (var item in obs.Headers)
            {
                foreach (var item1 in ColunasConfig)
                {
                    if (item.Name.Equals(item1.Name))
                    {
                        add = false;
                        break;
                    }
                }
                if (add)
                {
                    item.IsVisible = false;
                    item.Position = position++;                    
                }
                else
                {
                    add = true;
                }
            }
        }

        /// <summary>
        /// The table type decides which observation is selected, unless it has no reverse mapping,
        /// in which case the blob's current observation decides the table type. Any failure while
        /// building the table surfaces as FileNotFoundException.
        /// </summary>
        public TableView(SuperBlob source, TableType type)
        {
            InitializeComponent();

            bool isValid = true;
            if (Utils.dicReverseTableType.ContainsKey(type))
            {
                // Select reports whether the blob has the requested observation; false leads to
                // the FormatException below.
                isValid = source.Select(Utils.dicReverseTableType[type]);
                CurrentType = type;
            }
            else
            {
                ObservationType newType = source.GetCurrentObservation().ObservationType;
                bool contains = Utils.dicTableType.ContainsKey(newType);
                // Waveform observations and types without a mapping are shown as CURVE.
                CurrentType = (contains && (newType != ObservationType.Waveform) ? Utils.dicTableType[newType] : TableType.CURVE);
            }
            
            // Thrown outside the try block, so this error is not turned into FileNotFoundException
            // and no handler is attached yet.
            if (!isValid)
            {
                throw new FormatException("Trying to acces unexistant observation type");
            }

            // Keeps the document tooltip in step with the blob; removed on close and in
            // UnregisterAllEvents.
            source.PropertyChanged += source_PropertyChanged;
            _logic = new TableLogic(source);
            // Any exception here, including a bad column XML, is rethrown as FileNotFoundException
            // and the original exception is not kept.
            try
            {
                // Uses the requested type rather than CurrentType, so a type without a reverse
                // mapping loads no column layout unless it matches a case of the switch.
                GetVisibleColumns(type);
                _logic.CreateTable();
                // Lets the split viewer switch observation; the logic is rebuilt over the same
                // blob with the chosen observation.
                tableSplitViewer.AlternateView = obs => {InvalidateView(this.GetDataSource(), obs); };
                tableSplitViewer.ShowEvents = delegate(bool show)
                {
                    if (show)
                    {
                        dataGrid.RowStyleSelector = Application.Current.Resources["triggerRowStyle"] as StyleSelector;
                        int nf = CycleObservation.GetNominalFrequency(source);
                        // Marks rows with their own index in RowError, skipping nf/5 rows at the
                        // start and nf+1 at the end. Example: nf 50 and 200 rows mark rows 10
                        // through 148.
                        for (int i = nf / 5; i < _logic.Rows.Count - nf - 1; i++) //ignore transient start and end
                            _logic.Rows[i].RowError = i.ToString(); //store the "defining" mains period
                        dataGrid.UpdateLayout();
                    }
                    else
                        dataGrid.RowStyleSelector = null;
                };
                // Must follow CreateTable because InitializeView binds the grid to
                // _logic.DefaultView.
                InitializeView();
                tableSplitViewer.InitializeLogic(source, type);
            }
            catch (Exception)
            {
                throw new FileNotFoundException();
            }
        }

        /// <summary>
        /// These four forward with the caller's sender, unlike the document handlers below, which
        /// pass this view.
        /// </summary>
        internal void OnSelect(object sender, EventArgs e)
        {
            Selected?.Invoke(sender, e);
        }

        internal void OnDeselect(object sender, EventArgs e)
        {
            Deselected?.Invoke(sender, e);
        }

        internal void OnLoad(object sender, RoutedEventArgs e)
        {
            Loaded?.Invoke(sender, e);
        }

        internal void OnClose(object sender, EventArgs e)
        {
            Closed?.Invoke(sender, e);
        }

         /// <summary>
         /// Any property change on the blob rebuilds the tooltip, since the file or observation
         /// name may have changed.
         /// </summary>
         void source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (DocumentContent != null)
                DocumentContent.ToolTip = DocumentToolTip;
        }

        private void InitializeView()
        {
            dataGrid.AutoGenerateColumns = true;
            dataGrid.CanUserAddRows = false;
            dataGrid.CanUserDeleteRows = false;
            dataGrid.IsReadOnly = true;
            dataGrid.CanUserReorderColumns = false;
            dataGrid.CanUserSortColumns = true;
            if (Settings.Default.AlternateRowColor)
                dataGrid.AlternatingRowBackground = Brushes.LightGray;
            dataGrid.EnableRowVirtualization = true;
            dataGrid.EnableColumnVirtualization = true;

            // Standard virtualization recreates row containers while scrolling, so row styles come
            // from the style selector each time a row is shown rather than being kept per row.
            VirtualizingPanel.SetVirtualizationMode(dataGrid, VirtualizationMode.Standard);
            VirtualizingPanel.SetIsVirtualizing(dataGrid, true);
            dataGrid.AutoGenerateColumns = true;
            // Attached before ItemsSource is set so every generated column passes through
            // TableView_AutoGeneratingColumn.
            dataGrid.AutoGeneratingColumn += TableView_AutoGeneratingColumn;
            dataGrid.ItemsSource = _logic.DefaultView;
            // The column handler reads the owning TableView back from Tag.
            dataGrid.Tag = this;

            dataGrid.FrozenColumnCount = 1 ; //FrozenColumn to extreme left
            // Discontinuity rows start hidden.
            AreDiscontinuitiesShown = false;
            PrepareDocumentContent();
            dataGrid.UpdateLayout();    // update the design
        }

        /// <summary>
        /// Built from TableInfo on every read, so it reflects the logic current at that time.
        /// </summary>
        private string DocumentToolTip
        {
            get
            {
                return Utils.StringLocalizavel("TOOLTIP_Observacao") + ": " + Utils.StringLocalizavel("OBSERVATION_" + GetTableInfo().ObservationName)
                    + "\n" + Utils.StringLocalizavel("TOOLTIP_Arquivo") + ": " + GetTableInfo().FileName;
            }
        }

        private string DocumentTitle
        {
            get
            {
                return Utils.StringLocalizavel("BUTTON_Tabela") + " " + Utils.StringLocalizavel("REPORT_PreposicaoDe") + " " +
                    StringEnum.GetStringValue(CurrentType) + " " + GetTableInfo().AreaName;
            }
        }

        /// <summary>
        /// Creates the DocumentContent that hosts this grid. DataContext false marks that Loaded
        /// has not been raised for the current table.
        /// </summary>
        private void PrepareDocumentContent()
        {
            var dc = new DocumentContent()
            {
                Title = DocumentTitle,
                ToolTip = DocumentToolTip,
                Icon = new BitmapImage(new Uri("../../../img/Tabela/16_table.png", UriKind.RelativeOrAbsolute)),
                Uid = "Tabela",
                //temporary cache for the first load - is set to true when loaded and back to false when the view is invalidated.
                DataContext = false
            };

            this.DocumentContent = dc;
            this.DocumentContent.Content = this;
            this.DocumentContent.IsCloseable = true;

            // These three handlers are removed in DocumentContent_Closed and UnregisterAllEvents.
            this.DocumentContent.Loaded += DocumentContent_Loaded;
            this.DocumentContent.Closed += DocumentContent_Closed;
            this.DocumentContent.IsActiveDocumentChanged += DocumentContent_Changed;
        }

        /// <summary>
        /// Turns AvalonDock's active-document change into Selected or Deselected, with this view as
        /// sender.
        /// </summary>
        private void DocumentContent_Changed(object sender, EventArgs e)
        {
            var item = sender as DocumentContent;
            if (item.IsActiveDocument)
            {
                Selected?.Invoke(this, e);
            }
            else
            {
                Deselected?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Acts only on the first Loaded of the document: it focuses the document and raises Loaded
        /// once, unless DataContext already says it was raised.
        /// </summary>
        private void DocumentContent_Loaded(object sender, RoutedEventArgs e)
        {
            var documentContent = sender as DocumentContent;
            if (_notLoaded)
            {
                documentContent.Focus();
                _notLoaded = false;
                // A null DataContext counts as not yet raised.
                if (!(bool)(documentContent.DataContext ?? false))
                {
                    documentContent.DataContext = true;
                    Loaded?.Invoke(this, e);
                }
            }
        }

        /// <summary>
        /// Releases the table, logic and document references. The unsubscribe from the blob runs
        /// before _logic is cleared because the blob is reached through _logic.
        /// </summary>
        private void DocumentContent_Closed(object sender, EventArgs e)
        {
            this.Discontinuities = null;
            BlobOriginalHeaders = null;
            ColunasConfig = null;
            _logic.DataSource.PropertyChanged -= source_PropertyChanged;
            _logic?.ClearTable();
            _logic = null;
            DocumentContent.Loaded -= DocumentContent_Loaded;
            DocumentContent.Closed -= DocumentContent_Closed;
            DocumentContent.IsActiveDocumentChanged -= DocumentContent_Changed;
            DocumentContent = null;
            // Raised after DocumentContent is null, so subscribers cannot reach the document
            // through this view.
            Closed?.Invoke(this, e);
        }

        // returns the logical object data source    
        public SuperBlob GetDataSource()
        {
            // Dereferences _logic, so it throws NullReferenceException after close or Dispose.
            return _logic.DataSource;
        }

        // returns a clone of the logical object data source, if necessary with modifications applied
        public SuperBlob GetClonedDataSource()
        {
            if (this.HasBeenModified)
            {
                var clone = (SuperBlob)_logic.DataSource.Clone();
                clone.ModifyBlob();
                return clone;
            }
            else
            {
                return GetDataSource();
            }
        }

        private void TableView_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            TableView table = (sender as DataGrid).Tag as TableView;

            DataGridBoundColumn column = e.Column as DataGridBoundColumn;
            Log.Header header = table._logic.GetHeaderByName(e.Column.Header as string);
            column.Header = header;
            // Hidden rather than Collapsed, the value every non-visible header gets here.
            column.Visibility = header.IsVisible ? Visibility.Visible : Visibility.Hidden;
            column.HeaderTemplate = Application.Current.Resources["DataGridColumnHeaderStyle"] as DataTemplate;
            Binding binding = column.Binding as Binding;
            binding.ConverterCulture = CultureInfo.CurrentCulture;
            binding.Converter = table._logic.GetConverter(header);

            
            // Special treatment of the Validation Field to inject Tick and Cross bitmaps
            if (header.Type == typeof(RecordVoltageEvents))
            {
                var blank = new DataGridTemplateColumn();
                blank.Visibility = header.IsVisible ? Visibility.Visible : Visibility.Hidden;
                blank.Header = header;
                blank.HeaderTemplate = Application.Current.Resources["DataGridColumnHeaderStyle"] as DataTemplate;
                blank.CellTemplate = Application.Current.Resources["LogRecordValidationColumnTemplate"] as DataTemplate;
                blank.ClipboardContentBinding = binding;
                e.Column = blank;  //Override the original created column with the new one
            }
        }

        // returns the logic object data source
        public TableInfo GetTableInfo()
        {
            return _logic.Info;
        }

        public ObservationType GetObservationTypes()
        {
            return _logic.GetObservationTypes();
        }

        internal string[] ExportCsvHeader()
        {
            return null;
        }

        internal string[] ExportCSV()
        {
            return _logic.ExportCSV();
        }

        /// <summary>
        /// Delegates to TableLogic and passes the progress callback through.
        /// </summary>
        internal Task<string[]> ExportCSVAsync(Action<int> uiUpdate)
        {
            return _logic.ExportCSVAsync(uiUpdate);
        }

        internal string[] ExportTXT()
        {
            return _logic.ExportTXT();
        }

        internal Task<string[]> ExportTXTAsync(Action<int> uiUpdate)
        {
            return _logic.ExportTXTAsync(uiUpdate);
        }

        //Return if Data Source has been modified
        internal bool FilterLines(bool showOnlyValids)
        {
            bool modified = _logic.FilterLines(showOnlyValids);
            // The refilled table lacks the gap rows, so they are found and added again while shown.
            if (modified && AreDiscontinuitiesShown) ShowDiscontinuities();
            this.HasBeenModified = modified || this.HasBeenModified;
            return modified;
        }

        internal bool FilterLines(DateTime dtBegin, DateTime dtEnd)
        {
            bool modified = _logic.FilterLines(dtBegin, dtEnd);
            // The refilled table lacks the gap rows, so they are found and added again while shown.
            if (modified && AreDiscontinuitiesShown) ShowDiscontinuities();
            this.HasBeenModified = modified || this.HasBeenModified;
            return modified;
        }

        /// <summary>
        /// Combines the listed types into one flag mask and checks the current observation type
        /// against it. HasFlag is true only when all bits of that type value are in the mask.
        /// </summary>
        internal bool IsTimeFilterable()
        {
            return (ObservationType.Measures | ObservationType.Harmonics | ObservationType.Flicker | ObservationType.Disturbances |
                ObservationType.Reference | ObservationType.Inrush | ObservationType.Interharmonics | ObservationType.Oscillography |
                ObservationType.Demand | ObservationType.Unbalance |
                ObservationType.MainsSignalling3s | ObservationType.MainsSignalling200ms | ObservationType.Rvc | // PQMII TYPES
                ObservationType.Measures3s | ObservationType.Harmonics3s | ObservationType.Interharmonics3s | ObservationType.Unbalance3s | // PQMII TYPES
                ObservationType.Measures200ms | ObservationType.Harmonics200ms | ObservationType.Interharmonics200ms | ObservationType.Unbalance200ms | // PQMII TYPES
                ObservationType.Frequency | ObservationType.IO)
            .HasFlag(_logic.GetCurrentObservation().ObservationType);
        }

        /// <summary>
        /// Opens the modal column dialog and, if the user changed something, writes order and
        /// visibility back to the live headers and rebuilds the view. Returns whether columns
        /// changed.
        /// </summary>
        internal bool FilterColumns()
        {
            ObservationBase obs = _logic.GetCurrentObservation();

            if (!HasChangedHeaders) //order and visibility
            {
                // Taken only once per view, so the snapshot holds the headers as they were before
                // the first column dialog.
                BlobOriginalHeaders = obs.Headers.Select(x => new HeaderData(x.HexValue, x.IsVisible, x.Position)).ToList();
                HasChangedHeaders = true;
            }

            // Observation types absent from ObservationTypesToCriteria are grouped with no
            // criterion.
            Param.Criterion criterion;
            // Observation types absent from the map are grouped with no criterion.
            if (!ObservationTypesToCriteria.TryGetValue(obs.ObservationType, out criterion))
                criterion = Param.Criterion.None;
            ColumnFilter columnFilter = new ColumnFilter(BlobOriginalHeaders, obs.Headers, criterion);
            columnFilter.Owner = Application.Current.MainWindow;
            columnFilter.ShowDialog();
            bool columnsModified = columnFilter.Modified;
            columnsSaved = columnFilter.configSaved;
            columnsLoaded = columnFilter.configLoaded;
            using (new StackedCursorOverride(false))
            {
                this.HasBeenModified = columnsModified || this.HasBeenModified;
                int position = 0;
                if (columnsModified)
                {
                    foreach (Log.Header header in columnFilter.VisibleHeaders)
                    {
                        header.IsVisible = true;
                        header.Position = position++;
                    }
                    foreach (Log.Header header in columnFilter.HiddenHeaders)
                    {
                        header.IsVisible = false;
                        header.Position = position++;
                    }

                    // Rebuilds over the same blob; the new table reads the headers just changed in
                    // place.
                    InvalidateViewAndUseClone(this.GetDataSource());
                }
            }
            return columnsModified;
        }

        /// <summary>
        /// Builds a new TableLogic over the given blob, which keeps that blob's current
        /// observation, and rebuilds the view.
        /// </summary>
        public void InvalidateViewAndUseClone(SuperBlob blob)
        {
            _logic = new TableLogic(blob);
            InvalidateView();
        }

        /// <summary>
        /// Same as above but first points the new logic at the given observation.
        /// </summary>
        public void InvalidateView(SuperBlob blob, ObservationBase obs)
        {
            _logic = new TableLogic(blob);
            _logic.SetCurrentObservation(obs);
            InvalidateView();
        }

        /// <summary>
        /// Recreates the table and rebinds it, then recomputes CurrentType, title and tooltip. It
        /// needs DocumentContent, so it cannot run after the document is closed. DataContext is
        /// reset and Loaded raised so listeners refresh for the new table.
        /// </summary>
        private void InvalidateView()
        {
            _logic.CreateTable();
            dataGrid.ItemsSource = _logic.DefaultView;
            ObservationBase obs = _logic.GetCurrentObservation();
            CurrentType = (Utils.dicTableType.ContainsKey(obs.ObservationType) ? Utils.dicTableType[obs.ObservationType] : TableType.CURVE);
            DocumentContent.Title = DocumentTitle;
            DocumentContent.ToolTip = DocumentToolTip;
            DocumentContent.Uid = "Tabela";
            DocumentContent.DataContext = false;
            Loaded?.Invoke(this, new RoutedEventArgs());
            tableSplitViewer.InitializeLogic(GetDataSource(), CurrentType);

            // The new table lacks gap rows, so they are added again while shown.
            if (AreDiscontinuitiesShown)
            {
                ShowDiscontinuities();
            }
            ColunasConfig.Clear();

            // Forces a collection so the table dropped by the rebuild is reclaimed now.
            GC.Collect();
        }

        /// <summary>
        /// Only unbinds the grid and drops the logic; event handlers stay attached until
        /// UnregisterAllEvents runs.
        /// </summary>
        public void Dispose()
        {
            dataGrid.ItemsSource = null;
            _logic = null;
        }

        internal void SaveDataSourceAs(string path)
        {
            _logic.DataSource.ProtoSave(path, true);
        }

        #region PQM II

        internal Dictionary<float, string> GetPossibleConversions()
        {
            return _logic.GetPossibleConversions();
        }

        #endregion

        /// <summary>
        /// Each inserted row shifts all later rows down by one, so count offsets each stored index.
        /// Example: gaps at 5 and 9 are inserted at 5 and 10.
        /// </summary>
        internal void ShowDiscontinuities()
        {
            AreDiscontinuitiesShown = true;
            dataGrid.RowStyleSelector = Application.Current.Resources["discontinuityRowStyle"] as StyleSelector;
            int count = 0;
            foreach (TableDiscontinuity td in _logic.TableDiscontinuities)
            {
                _logic.AddDiscontinuity(count + td.Index, td.RawData);
                count++;
            }
            // Copied into a separate list so this view keeps its own list of gaps.
            Discontinuities = _logic.TableDiscontinuities.ToList();
        }

        internal void HideDiscontinuities()
        {
            _logic.RemoveDiscontinuities();
            AreDiscontinuitiesShown = false;
            dataGrid.RowStyleSelector = null;
        }

        /// <summary>
        /// Cache for HasDiscontinuities; nothing shown resets it, so the first answer holds for
        /// this view's lifetime.
        /// </summary>
        private bool? _hasDiscontinuities = null;
        public bool AreDiscontinuitiesShown { get; private set; }
        /// <summary>
        /// True when two successive records are not exactly LogInterval seconds apart. Example:
        /// interval 600 with 10:00, 10:10, 10:30 fails at 10:30, which was expected at 10:20.
        /// </summary>
        public bool HasDiscontinuities
        {
            get
            {
                if (_hasDiscontinuities.HasValue)
                return _hasDiscontinuities.Value;

                //Verify using the datetime stamp
                ObservationBase obs = _logic.GetCurrentObservation();
                // Records before the one at FirstRegister are compared against the current time
                // plus the interval.
                DateTime lastRecordDateTime = DateTime.Now;
                foreach (LogRecord record in obs.Records)
                {
                    if (record.TimeStamp == obs.FirstRegister)
                    {
                        lastRecordDateTime = record.TimeStamp;
                        continue;
                    }
                    if (record.TimeStamp != lastRecordDateTime.AddSeconds(obs.LogInterval))
                    {
                        _hasDiscontinuities = true;
                        return true;
                    }
                    lastRecordDateTime = record.TimeStamp;
                }
                _hasDiscontinuities = false;
                return false;
            }
        }

        /// <summary>
        /// Converts the blob in place, then rebuilds over it. Loaded is raised twice, once inside
        /// InvalidateView and once here.
        /// </summary>
        internal void ConvertObservationInterval(float p)
        {
            SuperBlob blob = this.GetDataSource();
            blob.ConvertObservationInterval(p);
            InvalidateViewAndUseClone(blob);
            this.Loaded?.Invoke(this, new RoutedEventArgs());
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Set by the row and column filters and read by GetClonedDataSource to decide whether
        /// ModifyBlob must run.
        /// </summary>
        public bool HasBeenModified { get; set; }
    }

    /// <summary>
    /// Assigns Style to a Record with a non-empty RowError
    /// </summary>
    public class DiscontinuityRowStyle : StyleSelector
    {
        public Style DiscontinuityStyle { get; set; }
        /// <summary>
        /// Any DataRowView with a non-empty RowError gets DiscontinuityStyle; returning null leaves
        /// the row's default style.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is DataRowView && !String.IsNullOrEmpty((item as DataRowView).Row.RowError))
            {
                return DiscontinuityStyle;
            }
            return null;
        }
    }

    /// <summary>
    /// Immutable snapshot of one header's HexValue, visibility and position, used to keep the state
    /// from before the first column dialog.
    /// </summary>
    public class HeaderData
    {
        public UInt64 HexValue { get; private set; }
        public Boolean IsVisible { get; private set; }
        public Int32 Position { get; private set; }

        public HeaderData(UInt64 hv, Boolean iv, Int32 pos)
        {
            HexValue = hv;
            IsVisible = iv;
            Position = pos;
        }
    }

    public class ValidTableTypes : List<TableType>
    {
    }
}
