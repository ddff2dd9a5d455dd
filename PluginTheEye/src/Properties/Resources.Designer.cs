namespace PluginTheEye.Properties {
    using System;
    
    
    /// <summary>
    ///   Uma classe de recurso fortemente tipado para pesquisar cadeias de caracteres localizadas etc.
    /// </summary>
    // Essa classe foi gerada automaticamente pela classe StronglyTypedResourceBuilder
    // através de uma ferramenta como ResGen ou Visual Studio.
    // Para adicionar ou remover um associado, edite o arquivo .ResX e execute ResGen novamente
    // com a opção /str, ou recrie o projeto do VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(ResourceStrings.GetString(-764582882), typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Eixo.
        /// </summary>
        public static string Axis {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582128), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Resetar Gráficos.
        /// </summary>
        public static string BUTTON_ClearHint {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582811), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Selecionar Grandezas.
        /// </summary>
        public static string BUTTON_SelecionarGrandezas {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582788), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Utilize o botão acima para selecionar as grandezas a serem monitoradas..
        /// </summary>
        public static string BUTTON_SelecionarGrandezasHint {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582819), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Iniciar Plugin.
        /// </summary>
        public static string BUTTON_StartHint {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582778), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Parar Plugin.
        /// </summary>
        public static string BUTTON_StopHint {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582759), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a (selecione uma grandeza...)
        /// </summary>
        public static string CHART_SemGrandeza {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582195), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Gráficos.
        /// </summary>
        public static string Charts {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582669), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Ferramentas.
        /// </summary>
        public static string ChartTools {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582660), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Resetar.
        /// </summary>
        public static string Clear {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582707), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Resetar Gráficos.
        /// </summary>
        public static string ClearCharts {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582695), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Controle.
        /// </summary>
        public static string Control {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583121), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Número de Pontos.
        /// </summary>
        public static string DataPoints {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583111), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Erro.
        /// </summary>
        public static string Error {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583154), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Um erro inesperado ocorreu! Detalhes:
        ///
        ///{0}.
        /// </summary>
        public static string ERROR_UnexpectedError {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582159), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Equipamento inválido, este plugin opera somente com o Orion!.
        /// </summary>
        public static string ERROR_UnsupportedEquipment {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583142), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Gráfico.
        /// </summary>
        public static string Graph {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583045), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Auto-Ajustar Eixo X.
        /// </summary>
        public static string GRAPH_AutoFit {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583097), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Quando finalizado a janela de tempo que engloba todo o registro será exibida..
        /// </summary>
        public static string GRAPH_AutoFitHint {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583077), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Auto-Escalar Janela de Tempo.
        /// </summary>
        public static string GRAPH_AutoScaleTime {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582989), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Realiza um ajuste adicional na janela de tempo de modo que dados fora dos limites sejam incluídos..
        /// </summary>
        public static string GRAPH_AutoScaleTimeHint {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583031), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Auto-Ajustar Eixo Y.
        /// </summary>
        public static string GRAPH_AutoScaleY {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582933), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Realiza um ajuste adicional na janela de tempo de modo que dados fora dos limites sejam incluídos..
        /// </summary>
        public static string GRAPH_AutoScaleYHint {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582974), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Mostrar Grade.
        /// </summary>
        public static string GRAPH_SetGrid {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582951), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Exibe a grade do gráfico dividindo a área em múltiplos quadrantes..
        /// </summary>
        public static string GRAPH_SetGridHint {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583379), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Harmônicas.
        /// </summary>
        public static string Harmonics {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582496), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Ajuda.
        /// </summary>
        public static string Help {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583419), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante 1. Plano de fundo colorido indica dados faltando no registro..
        /// </summary>
        public static string HELP_1 {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583408), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a 3. Clique em &quot;Iniciar&quot; para continuar o registro dos dados.
        /// </summary>
        public static string HELP_2 {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583395), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a 1. Selecione a taxa de registro pelo windows size..
        /// </summary>
        public static string HELP_3 {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583314), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a 1. Pressione &quot;Selecionar Grandezas&quot;.
        /// </summary>
        public static string HELP_4 {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583301), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a 2. Marque as grandezas desejadas e pressione &quot;Ok&quot; para confirmar..
        /// </summary>
        public static string HELP_5 {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583356), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Apaga o conteúdo dos gráficos e zera o contador de tempo..
        /// </summary>
        public static string HINT_Clear {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583343), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Selecione as grandezas harmônicas a serem exibidas..
        /// </summary>
        public static string HINT_Harmonics {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583258), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Selecione as grandezas fasoriais a serem exibidas..
        /// </summary>
        public static string HINT_Phasors {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583237), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Selecione a quantidade de amostras por segundo que serão trocadas pelo software..
        /// </summary>
        public static string HINT_PollingRate {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583282), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Selecione as grandezas do triangulo das potências a serem exibidas..
        /// </summary>
        public static string HINT_PowerTriangle {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583199), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Taxa na qual as amostras serão armazenadas..
        /// </summary>
        public static string HINT_Resolution {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583170), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Selecione a(s) grandeza(s) que serão registradas pelo plugin. Clique em Ok para confirmar, e em seguida em Iniciar para começar o registro..
        /// </summary>
        public static string HINT_SelectAll {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583216), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Selecione as grandezas de trend a serem exibidas..
        /// </summary>
        public static string HINT_Trending {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583643), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Quantidade de segundos desde a iniciação do registro para ambos eixos do gráfico..
        /// </summary>
        public static string HINT_WindowSize {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583623), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Correntes.
        /// </summary>
        public static string ID_QU_AMPS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583661), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Ciclos.
        /// </summary>
        public static string ID_QU_CYCLES {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583584), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Segundos.
        /// </summary>
        public static string ID_QU_SECONDS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583561), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Timestamp.
        /// </summary>
        public static string ID_QU_TIMESTAMP {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583605), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Tensões.
        /// </summary>
        public static string ID_QU_VOLTS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583587), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Intervalo.
        /// </summary>
        public static string Interval {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582237), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Ajuda.
        /// </summary>
        public static string LABEL_ajuda {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583501), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Nome.
        /// </summary>
        public static string Name {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583551), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Fasores.
        /// </summary>
        public static string Phasors {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582436), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Monitoramento Avançado.
        /// </summary>
        public static string PLUGIN_AdvancedMonitoring {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583540), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Visualize em gráficos dinâmicos os resultados de múltiplas instantâneas..
        /// </summary>
        public static string PLUGIN_AdvancedMonitoringDesc {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583444), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Visualize em gráficos dinâmicos os resultados de múltiplas instantâneas..
        /// </summary>
        public static string PLUGIN_Description {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583472), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Grandezas.
        /// </summary>
        public static string PointSelection {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583895), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Registro.
        /// </summary>
        public static string Polling {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583934), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Taxa.
        /// </summary>
        public static string PollingRate {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583924), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Triângulo das Potências.
        /// </summary>
        public static string PowerTriangle {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582498), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Trending.
        /// </summary>
        public static string RealTimeTrending {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583838), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Referência.
        /// </summary>
        public static string Reference {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583819), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Resolução.
        /// </summary>
        public static string Resolution {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764581988), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Selecionar Tudo.
        /// </summary>
        public static string SelectAll {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583867), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Grandezas Selecionadas.
        /// </summary>
        public static string SelectedPoints {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583851), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Clique para selecionar as grandezas na lista..
        /// </summary>
        public static string SelectPoint {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583762), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Configurações.
        /// </summary>
        public static string Settings {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583748), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Iniciar.
        /// </summary>
        public static string Start {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583793), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Mostrar Todos.
        /// </summary>
        public static string STATIC_ShowAllPoints {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583781), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Parar.
        /// </summary>
        public static string Stop {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583690), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Tabela.
        /// </summary>
        public static string Table {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583683), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Trending.
        /// </summary>
        public static string Trending {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764582550), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Tipo.
        /// </summary>
        public static string Type {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583735), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Consulta uma cadeia de caracteres localizada semelhante a Janela.
        /// </summary>
        public static string WindowSize {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-764583724), resourceCulture);
            }
        }
    }
}
