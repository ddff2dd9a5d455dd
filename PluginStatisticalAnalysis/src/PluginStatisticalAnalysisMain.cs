using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fluent;
using PluginStatisticalAnalysis.Properties;
using DorroVik.Core.Plugins;
using ImageResourceConverter = DorroVik.Utils.ImageResourceConverter;

namespace PluginStatisticalAnalysis
{
    //usando o MEF (Managed Extensibility Framework) para carregamento do plugin na classe principal.
    [Export(typeof(IPlugin))]
    [ExportMetadata("Name", "PluginStatisticalAnalysis")]
    [ExportMetadata("HasExitButton", true)]
    [ExportMetadata("LocksOtherTabs", false)]
    [ExportMetadata("UsesMainGrid", false)]
    [ExportMetadata("TabName", "tabDados")]
    [ExportMetadata("GroupBoxName", "gbxDadosAnalise")]
    [ExportMetadata("PluginVersion", "1.0")]
    [ExportMetadata("SoftwareMinVersion", "2.6")]

    //Implements as interfaces básicas de IPlugin, assim como a IPluginUsesMainGrid e IPluginLoadingChart
    public class PluginStatisticalAnalysisMain : IPlugin, IPluginUsesMainGrid, IPluginLoadingChart
    {
        //Varável usada do plugin correspondende ao grid do "PluginTab"
        internal static readonly ChartTab chartTab = new ChartTab();
        /// <summary>
        /// chartTab is declared above tab so it is initialised first; static fields run in text
        /// order, and swapping them would pass null to the constructor.
        /// </summary>
        internal static readonly StatisticalAnalysisTab tab = new StatisticalAnalysisTab(chartTab);

        //Botão do plugin no sofwtare
        private static readonly Fluent.Button PluginButton = new Fluent.Button
        {
            Header = Resources.PLUGIN_StatisticalAnalysis,
            LargeIcon = new Image
            {
                Source = ImageResourceConverter.FromBitmapToImgSource(Resources.function),
                Height = 32,
                Width = 32
            }
        };



        //Separador das Tabs do plugin (tab e chartTab)
        private static readonly RibbonContextualTabGroup contextualTab = new RibbonContextualTabGroup
        {
            Header = Resources.PLUGIN_StatisticalAnalysis,
            Visibility = Visibility.Collapsed,
            Background = Brushes.CornflowerBlue,
            BorderBrush = Brushes.Azure
        };

        //Método que constrói 
        public void BuildGridContent()
        {
            // The host must not call this: this plugin declares UsesMainGrid as false.
            throw new NotSupportedException();
        }

        // Método que constroi os itens nas PluginTab
        public void BuildTabItems()
        {

            // Each call builds a new list holding the same static tab instances, in the order
            // analysis tab then chart tab.
            Tabs = new List<RibbonTabItem>();
            Tabs.Add(tab);
            Tabs.Add(chartTab);
        }

        //Obtém o botão de ativação do plugin
        public Fluent.Button Button => PluginButton;

        //fecha o plugin
        public void ClosePlugin()
        {
        }

        //Obtém a mensagem de erro caso ocorrida
        public string ErrorMessage => "erro";

        //ID do Plugin
        public int ID => 24;

        //bool para identificar ser o plugin está ativo ou não
        public bool IsEnabled
        {
            // Starts true through the field initialiser.
            get => _isEnabled;
            set => _isEnabled = value;
        }
        //sempre retorna true: o plugin está disponível em qualquer contexto
        public bool IsPluginAvailableWithinThisContext()
        {
            // No context check is done: the plugin is offered everywhere.
            return true;
        }
        // O painel que fica ao lado (não usado nesse caso)
        public Grid Panel
        {
            // The side panel is not used, so both reading and writing throw.
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        //instancia PluginTabGropup (contextualTab)
        public RibbonContextualTabGroup PluginContextualTabGroup => contextualTab;

        //Descrição do plugin, qundo estiver passando o mouse por cima
        public string PluginDescription => Resources.PLUGIN_StatisticalAnalysisDescription;

        //Lista de tabs ativa
        public List<RibbonTabItem> Tabs { get; set; }

        //Método que conecta o método do PluginTab (tab) para construir o grid
        public void AssignDelegateToGridConstruction(Action<Grid> buildGrid)
        {
            // The delegate is stored on the shared static tab, so a later assignment replaces the
            // earlier one for every instance.
            tab.GridBuilder = buildGrid;
        }

        //Método que conecta o método do PluginTab (tab) para destruir o grid. reseta o grid criado
        public void AssignDelegateToGridDestruction(Action destroyGrid)
        {
            // Same static tab: only the most recent destroy delegate is kept.
            tab.GridDestroyer = destroyGrid;
        }

        //Método que conecta o método do ChartTab para construir o grid.
        public void AssignDelegateToLoadChart(Action<object> buildChart)
        {
            // The chart delegate lives on the static chart tab, so the last assignment wins.
            chartTab.ChartMaker = buildChart;
        }

        //variável de estado, inicalmente true
        private bool _isEnabled = true;
    }
}
