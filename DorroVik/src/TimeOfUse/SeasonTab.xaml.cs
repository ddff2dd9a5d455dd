/*
 * A ribbon tab for time-of-use seasons that forwards user actions to a SeasonsUI backend set by
 * Start and to delegates supplied by the host. Loading and saving to the meter are queued on the
 * dispatcher at background priority and post a success status only when they return true; export
 * and import go through file dialogs. Selecting the tab hands the backend's grid to
 * SetMainGridContentHandler, and unselecting calls CleanGridHandler. CloseAction and both grid
 * delegates are invoked without null checks, so the host assigns them before the tab is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DorroVik.Core;
using Fluent;
using DorroVik.Controls;
using DorroVik.StatusServices;
using DorroVik.TimeOfUse.Serialization;
using System.Windows.Threading;
using PnPAL.Protocol.Modbus;
using System.Windows.Forms;

namespace DorroVik.TimeOfUse
{
    /// <summary>
    /// Interaction logic for SeasonTab.xaml
    /// </summary>
    public partial class SeasonTab : RibbonTabItem
    {
        #region Properties
        /// <summary>
        /// Gets/Sets an action to close this SeasonTab
        /// </summary>
        public Action CloseAction { get; set; }
        
        /// <summary>
        /// Gets/Sets the equipment.
        /// </summary>
        private Meter _equipment;

        /// <summary>
        /// Gets/Sets a method used to set the main content of the Ribbon.
        /// </summary>
        public Action<Grid> SetMainGridContentHandler { get; set; }

        /// <summary>
        /// Gets/Sets a method used to clean up the content of the Backstaget.
        /// </summary>
        public Action CleanGridHandler { get; set; }

        /// <summary>
        /// Gets/Sets the functionalities that SeasonTab relies on.
        /// </summary>
        private SeasonsUI SeasonsHandler;
        #endregion
        #region Constructor
        public SeasonTab()
        {
            InitializeComponent();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Sets the backend of this TOU.
        /// </summary>
        /// <param name="ui">Functionality.</param>
        public void Start(SeasonsUI ui)
        {
            this.SeasonsHandler = ui;
        }
        #endregion
        #region Events
        private void closeTab_Click(object sender, RoutedEventArgs e)
        {
            this.CloseAction();
        }

        #region Backstage
        /// <summary>
        /// Status goes from Activity to Busy, and then to Success only when the load returns true;
        /// on false or null no success status is posted here.
        /// </summary>
        private void btnLoadFromEquip_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus()
            {
                Title = "Carregar Estações Clicked"
            };
            if (this.SeasonsHandler != null)
            {
                StatusHandler.Default.Status = new BusyStatus()
                {
                    Title = "MENSAGEM_Carregando",
                    Description = "MENSAGEM_Carregando"
                };
                // BeginInvoke on the current thread's dispatcher at Background priority runs the
                // load later on this same thread, after queued work of higher priority, passing
                // _equipment as the argument.
                var op = Dispatcher.CurrentDispatcher.BeginInvoke(new Func<Core.Meter, bool?>(this.SeasonsHandler.LoadSeasonsFromEquip), DispatcherPriority.Background, this._equipment);
                op.Completed += (src, ev) =>
                {
                    // op.Result is the method's bool? boxed as object; the as-cast and comparison
                    // treat false and null alike.
                    if (op.Result as bool? == true)
                    {
                        StatusHandler.Default.Status = new SuccessStatus()
                        {
                            Title = "HOROSAZONAL_Carregado",
                            Description = "HOROSAZONAL_Carregado"
                        };
                    }
                };
            }
        }
        private void btnSaveToEquip_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus()
            {
                Title = "Salvar estações clicked"
            };
            if (this.SeasonsHandler != null)
            {
                StatusHandler.Default.Status = new BusyStatus()
                {
                    Title = "MENSAGEM_Salvando",
                    Description = "MENSAGEM_Salvando"
                };
                // Uses the same background queuing as the load, with _equipment passed to
                // SaveSeasonsToEquip.
                var op = Dispatcher.CurrentDispatcher.BeginInvoke(new Func<Core.Meter, bool?>(this.SeasonsHandler.SaveSeasonsToEquip), DispatcherPriority.Background, this._equipment);
                op.Completed += (src, ev) =>
                {
                    if (op.Result as bool? == true)
                    {
                        StatusHandler.Default.Status = new SuccessStatus()
                        {
                            Title = "PARAM_SalvoSucesso",
                            Description = "PARAM_SalvoSucesso"
                        };
                    }
                };
            }
        }

        /// <summary>
        /// The wait cursor is set before the dialog and restored at the end; Export runs only if
        /// Execute is true, because &amp;&amp; stops at a false or cancelled result.
        /// </summary>
        private void btnExportSeason_Click(object sender, RoutedEventArgs e)
        {
            Utils.SetCursor(Utils.Ponteiro.Wait);
            if (this.SeasonsHandler != null)
            {
                PowerSaveDialog saveFile = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.XML, Utils.StringLocalizavel("HINTS_Titulo_ExportarClosure"), null, null);
                if (saveFile.Execute == true && this.SeasonsHandler.Export(saveFile.FileName))
                {
                    StatusHandler.Default.Status = new SuccessStatus()
                    {
                        Title = "EVENTOS_Exportados",
                        Description = "EVENTOS_Exportados"
                    };
                }
            }
            Utils.SetCursor(Utils.Ponteiro.Arrow);
        }

        /// <summary>
        /// Follows the export pattern with an open dialog; a success status is posted only when
        /// Import returns true.
        /// </summary>
        private void btnImportSeason_Click(object sender, RoutedEventArgs e)
        {
            Utils.SetCursor(Utils.Ponteiro.Wait);
            if (this.SeasonsHandler != null)
            {
                PowerOpenDialog openFile = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.XML, Utils.StringLocalizavel("HINTS_Titulo_ImportarClosure"), false);
                if (openFile.Execute == true && this.SeasonsHandler.Import(openFile.FileName))
                {
                    StatusHandler.Default.Status = new SuccessStatus()
                    {
                        Title = "EVENTOS_Importados",
                        Description = "EVENTOS_Importados"
                    };
                }
            }
            Utils.SetCursor(Utils.Ponteiro.Arrow);
        }
        #endregion
        #region MAIN

        /// <summary>
        /// Calls SeasonsHandler without a null check, so Start must have run before the tab can be
        /// selected.
        /// </summary>
        private void RibbonTabItem_Selected(object sender, RoutedEventArgs e)
        {
            this.SetMainGridContentHandler(this.SeasonsHandler.GetMainGrid());
        }
        private void RibbonTabItem_Unselected(object sender, RoutedEventArgs e)
        {
            this.CleanGridHandler();
        }
        #endregion
        #endregion
    }
}
