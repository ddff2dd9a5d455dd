namespace PluginFarSight.Properties {
    /// <summary>
    ///   Uma classe de recurso de tipo de alta segurança, para pesquisar cadeias de caracteres localizadas etc.
    /// </summary>
    // Essa classe foi gerada automaticamente pela classe StronglyTypedResourceBuilder
    // através de uma ferramenta como ResGen ou Visual Studio.
    // Para adicionar ou remover um associado, edite o arquivo .ResX e execute ResGen novamente
    // com a opção /str, ou recrie o projeto do VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Obtém a instância de ResourceManager armazenada em cache usada por esta classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PluginFarSight.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Substitui a propriedade CurrentUICulture do thread atual para todas as
        ///   pesquisas de recursos usando esta classe de recurso de tipo de alta segurança.
        /// </summary>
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
        ///   Pesquisa um recurso localizado do tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap clientconnect {
            get {
                object obj = new System.Drawing.Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("PluginFarSight.Properties.clientconnect.png"));
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Pesquisa um recurso localizado do tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap clientstop {
            get {
                object obj = new System.Drawing.Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("PluginFarSight.Properties.clientstop.png"));
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Pesquisa um recurso localizado do tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap copy {
            get {
                object obj = new System.Drawing.Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("PluginFarSight.Properties.copy.png"));
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Não foi possível se conectar ao equipamento remoto. Verifique se os dois equipamentos estão conectados à internet..
        /// </summary>
        public static string ERROR_ConexaoServidorRemoto {
            get {
                return ResourceManager.GetString("ERROR_ConexaoServidorRemoto", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Ocorreu uma falha na conexão com o equipamento remoto.
        /// </summary>
        public static string ERROR_ConexaoServidorRemotoGenerico {
            get {
                return ResourceManager.GetString("ERROR_ConexaoServidorRemotoGenerico", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Conexão com o equipamento remoto limitada a um único usuário..
        /// </summary>
        public static string ERROR_ConexaoTecladoUsado {
            get {
                return ResourceManager.GetString("ERROR_ConexaoTecladoUsado", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Equipamento não conectado..
        /// </summary>
        public static string ERROR_EquipamentoNaoConectado {
            get {
                return ResourceManager.GetString("ERROR_EquipamentoNaoConectado", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Não foi possível se conectar ao equipamento remoto pois o equipamento do usuário não foi reconhecido..
        /// </summary>
        public static string ERROR_EquipamentoNaoSuportado {
            get {
                return ResourceManager.GetString("ERROR_EquipamentoNaoSuportado", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Equipamento não suportado..
        /// </summary>
        public static string ERROR_EquipamentoNaoSuportadoDesc {
            get {
                return ResourceManager.GetString("ERROR_EquipamentoNaoSuportadoDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Erro no compartilhamento remoto do equipamento..
        /// </summary>
        public static string ERROR_ErroConectarEquipamentoRemoto {
            get {
                return ResourceManager.GetString("ERROR_ErroConectarEquipamentoRemoto", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Incompatible device..
        /// </summary>
        public static string ERROR_IncompatibleDevice {
            get {
                return ResourceManager.GetString("ERROR_IncompatibleDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Provides a remote connection between technical support service multiple vendor teams and customer facility..
        /// </summary>
        public static string FARSIGHT_Description {
            get {
                return ResourceManager.GetString("FARSIGHT_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a FarSight.
        /// </summary>
        public static string FARSIGHT_Name {
            get {
                return ResourceManager.GetString("FARSIGHT_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a FarSight.
        /// </summary>
        public static string FARSIGHT_TabName {
            get {
                return ResourceManager.GetString("FARSIGHT_TabName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Clique em um dos botões para iniciar ou parar a colaboração remota entre o equipamento do cliente e o do suporte..
        /// </summary>
        public static string LABEL_CliqueEquipamento {
            get {
                return ResourceManager.GetString("LABEL_CliqueEquipamento", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Compartilhar.
        /// </summary>
        public static string LABEL_Compartilhar {
            get {
                return ResourceManager.GetString("LABEL_Compartilhar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Compartilhar o seu equipamento com seu técnico externo.
        /// </summary>
        public static string LABEL_CompartilharEquipamento {
            get {
                return ResourceManager.GetString("LABEL_CompartilharEquipamento", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Compartilhar o seu equipamento..
        /// </summary>
        public static string LABEL_CompartilharEquipamentoHint {
            get {
                return ResourceManager.GetString("LABEL_CompartilharEquipamentoHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Conectar.
        /// </summary>
        public static string LABEL_ConectarRemotamente {
            get {
                return ResourceManager.GetString("LABEL_ConectarRemotamente", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Conectar-se remotamente ao equipamento para suporte.
        /// </summary>
        public static string LABEL_ConectarRemotamenteHint {
            get {
                return ResourceManager.GetString("LABEL_ConectarRemotamenteHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Ligação encerrada..
        /// </summary>
        public static string LABEL_ConexaoPerdida {
            get {
                return ResourceManager.GetString("LABEL_ConexaoPerdida", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Conexão remota.
        /// </summary>
        public static string LABEL_ConexaoRemota {
            get {
                return ResourceManager.GetString("LABEL_ConexaoRemota", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Código de conexão:.
        /// </summary>
        public static string LABEL_ConnectionCode {
            get {
                return ResourceManager.GetString("LABEL_ConnectionCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Copiar.
        /// </summary>
        public static string LABEL_CopiarTooltip {
            get {
                return ResourceManager.GetString("LABEL_CopiarTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Acesso remoto ao equipamento de usuário está desativado..
        /// </summary>
        public static string LABEL_Desconectado {
            get {
                return ResourceManager.GetString("LABEL_Desconectado", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Digite o código em nosso site para acesso remoto ao equipamento..
        /// </summary>
        public static string LABEL_DigiteOCodigo {
            get {
                return ResourceManager.GetString("LABEL_DigiteOCodigo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Desfazer compartilhamento.
        /// </summary>
        public static string LABEL_EncerrarConexao {
            get {
                return ResourceManager.GetString("LABEL_EncerrarConexao", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Desconectar a sessão atual com o equipamento remoto.
        /// </summary>
        public static string LABEL_EncerrarConexaoHint {
            get {
                return ResourceManager.GetString("LABEL_EncerrarConexaoHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Equipamento.
        /// </summary>
        public static string LABEL_Equipamento {
            get {
                return ResourceManager.GetString("LABEL_Equipamento", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Ocorreu um erro na conexão remota..
        /// </summary>
        public static string LABEL_ErroConexaoRemota {
            get {
                return ResourceManager.GetString("LABEL_ErroConexaoRemota", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Ligado com {0}.
        /// </summary>
        public static string LABEL_HasExternalConnection {
            get {
                return ResourceManager.GetString("LABEL_HasExternalConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Esperando o técnico de {0} .
        /// </summary>
        public static string LABEL_HasNoExternalConnection {
            get {
                return ResourceManager.GetString("LABEL_HasNoExternalConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Opções..
        /// </summary>
        public static string LABEL_Opcoes {
            get {
                return ResourceManager.GetString("LABEL_Opcoes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Parar.
        /// </summary>
        public static string LABEL_PararCompartilhamento {
            get {
                return ResourceManager.GetString("LABEL_PararCompartilhamento", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Encerrar o compartilhamento de equipamento..
        /// </summary>
        public static string LABEL_PararCompartilhamentoHint {
            get {
                return ResourceManager.GetString("LABEL_PararCompartilhamentoHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Erro ao fazer a leitura do dispositivo..
        /// </summary>
        public static string LABEL_ParsingError {
            get {
                return ResourceManager.GetString("LABEL_ParsingError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa um recurso localizado do tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap remote {
            get {
                object obj = new System.Drawing.Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("PluginFarSight.Properties.remote.png"));
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Conectado ao equipamento por este técnico de suporte! Deseja que o técnico tenha controle compartilhado de seu equipamento.
        /// </summary>
        public static string SUPPORT_ConectadoAoEquipamento {
            get {
                return ResourceManager.GetString("SUPPORT_ConectadoAoEquipamento", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pesquisa um recurso localizado do tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap supportconnect {
            get {
                object obj = new System.Drawing.Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("PluginFarSight.Properties.supportconnect.png"));
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Pesquisa um recurso localizado do tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap supportstop {
            get {
                object obj = new System.Drawing.Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("PluginFarSight.Properties.supportstop.png"));
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
