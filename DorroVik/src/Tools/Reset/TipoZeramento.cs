/*
 * Describes the kinds of reset an equipment can perform and carries them out on a meter. Each
 * subclass of the abstract TipoZeramento supplies only its localized header, icon path and success
 * message, and some also supply a button name and hint. The base class holds the XML-serialized
 * data: the register names to write, the manual flag and the value. The XmlInclude list lets
 * XmlSerializer read these subclasses wherever a TipoZeramento is declared. Commit applies one
 * reset to one meter, either as a broadcast over a serial port or by writing each register
 * directly, and returns a STATUS_RESET.
 */
using DorroVik.Core;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace DorroVik.Tools.Reset
{
    #region Tipo de Zeramento Subclasses

    #region Zeramento Demanda

    /// <summary>
    /// Contém informações relevantes sobre zeramento de demanda
    /// </summary>
    public class ZDemandas : TipoZeramento
    {
        /// <summary>
        /// Demand reset. The icon path, like the header and the message, passes through the
        /// localization lookup.
        /// </summary>
        public override string ImagePath => Utils.StringLocalizavel(@"..\img\Zeramentos\32_DClear.png");

        public override string LocalizedHeader => Utils.StringLocalizavel("ZeraDemanda");

        public override string Message => Utils.StringLocalizavel("ZERAMENTOS_DemandasZeradas");

    }
    #endregion
    #region Zeramento Energia Fora de Ponta

    /// <summary>
    /// Contém informações relevantes sobre zeramento de demanda
    /// </summary>
    public class ZEnergiaDemandaP1 : TipoZeramento
    {
        /// <summary>
        /// Reset of energy and demand together, with its own icon and message keys.
        /// </summary>
        public override string ImagePath => Utils.StringLocalizavel(@"..\img\Zeramentos\32_EDClear.png");

        public override string LocalizedHeader => Utils.StringLocalizavel("ZerarEnergiaDemandasP1");

        public override string Message => Utils.StringLocalizavel("ZERAMENTOS_EneDemZeradas");
    }
    #endregion
    #region Zeramento Fechamento

    public class ZFechamento : TipoZeramento
    {
        /// <summary>
        /// Closing reset, shown with a date icon.
        /// </summary>
        public override string ImagePath => Utils.StringLocalizavel(@"..\img\Zeramentos\32_DateClear.png");

        public override string LocalizedHeader => Utils.StringLocalizavel("ZeraFechamento");

        public override string Message => Utils.StringLocalizavel("ZERAMENTOS_FechamentosZerados");
    }
    #endregion
    #region Zeramento Maxima Demanda

    /// <summary>
    /// Contém informações relevantes sobre zeramento de demanda
    /// </summary>
    public class ZMaxDemandas : TipoZeramento
    {
        /// <summary>
        /// Maximum demand reset, kept apart from ZDemandas by its own header key.
        /// </summary>
        public override string ImagePath => Utils.StringLocalizavel(@"..\img\Zeramentos\32_DmaxClear.png");

        public override string LocalizedHeader => Utils.StringLocalizavel("ZeraMaximaDemanda");

        public override string Message => Utils.StringLocalizavel("ZERAMENTOS_MaxDemandasZeradas");
    }
    #endregion
    #region Zeramento Max e Min UI

    public class ZMinMaxUI : TipoZeramento
    {
        /// <summary>
        /// Minimum and maximum reset, keyed ZeraMaximosMinimosUI.
        /// </summary>
        public override string ImagePath => Utils.StringLocalizavel(@"..\img\Zeramentos\32_VIClear.png");

        public override string LocalizedHeader => Utils.StringLocalizavel("ZeraMaximosMinimosUI");

        public override string Message => Utils.StringLocalizavel("ZERAMENTOS_MinMaxDemanda");
    }
    #endregion
    #region Zeramento Sincronizar

    public class ZSincronizar : TipoZeramento
    {
        /// <summary>
        /// Synchronization reset, shown with a stopwatch icon.
        /// </summary>
        public override string ImagePath => Utils.StringLocalizavel(@"..\img\Zeramentos\32_stopwatch_start.png");

        public override string LocalizedHeader => Utils.StringLocalizavel("ZeraSincronizar");

        public override string Message => Utils.StringLocalizavel("ZERAMENTOS_Sincronizar");
    }

    #endregion
    #region Zeramento Reiniciar

    public class ZReiniciar : TipoZeramento
    {
        /// <summary>
        /// Restart reset. It shares its icon file with ZPadraoFabricaCompleto but has its own
        /// header.
        /// </summary>
        public override string ImagePath => Utils.StringLocalizavel(@"..\img\Zeramentos\32_EquipReset.png");

        public override string LocalizedHeader => Utils.StringLocalizavel("ZeraReiniciar");

        public override string Message => Utils.StringLocalizavel("ZERAMENTOS_Reiniciar");
    }

    #endregion
    #region Zeramento Estatisticos

    public class ZEstatisticos : TipoZeramento
    {
        /// <summary>
        /// Statistics reset. It also sets a fixed Name, which becomes the Name of its TipButton.
        /// </summary>
        public override string ImagePath => Utils.StringLocalizavel(@"..\img\Zeramentos\32_StatisticsClear.png");

        public override string LocalizedHeader => Utils.StringLocalizavel("BUTTON_ZeraEstatisticas");

        public override string Message => Utils.StringLocalizavel("ZERAMENTOS_EstatisticosZerados");

        public override string Name => "btnZerarEstatisticos";

    }

    #endregion
    #region Zeramento Padrao Fábrica

    public class ZPadraoFabrica : TipoZeramento
    {
        /// <summary>
        /// Factory default reset. It overrides Hint, so its button shows tip text.
        /// </summary>
        public override string ImagePath => Utils.StringLocalizavel(@"..\img\Zeramentos\32_EquipFactoryDefault.png");

        public override string LocalizedHeader => Utils.StringLocalizavel("BUTTON_PadraoFabrica");

        public override string Message => Utils.StringLocalizavel("ZERAMENTOS_PadraoFabrica");

        public override string Name => "btnPadraoFabrica";

        public override string Hint => Utils.StringLocalizavel("HINT_PadraoFabrica");
    }

    #endregion
    #region Zeramento Padrao Fábrica Completo

    public class ZPadraoFabricaCompleto : TipoZeramento
    {
        /// <summary>
        /// Full factory default reset. It uses the same message key as ZPadraoFabrica but its own
        /// header, name and hint, so the tab builds two separate buttons, since it tells buttons
        /// apart by header.
        /// </summary>
        public override string ImagePath => Utils.StringLocalizavel(@"..\img\Zeramentos\32_EquipReset.png");

        public override string LocalizedHeader => Utils.StringLocalizavel("BUTTON_PadraoFabricaCompleto");

        public override string Message => Utils.StringLocalizavel("ZERAMENTOS_PadraoFabrica");

        public override string Name => "btnPadraoFabricaCompleto";

        public override string Hint => Utils.StringLocalizavel("HINT_PadraoFabricaCompleto");
    }

    #endregion
    #region Zeramento Contadores

    public class ZContadores : TipoZeramento
    {
        /// <summary>
        /// Counter reset, shown with an abacus icon.
        /// </summary>
        public override string ImagePath => Utils.StringLocalizavel(@"..\img\Zeramentos\32_AbacoClear.png");

        public override string LocalizedHeader => Utils.StringLocalizavel("BUTTON_ZeraCont");

        public override string Message => Utils.StringLocalizavel("ZERAMENTOS_ContadoresZerados");
    }

    #endregion
    #region Zeramento Energia Capacitiva

    public class ZEnergiaCapacitiva : TipoZeramento
    {
        /// <summary>
        /// Capacitive reactive energy reset.
        /// </summary>
        public override string ImagePath => Utils.StringLocalizavel(@"..\img\Zeramentos\32_QhCapClear.png");

        public override string LocalizedHeader => Utils.StringLocalizavel("BUTTON_EnergiaRtvCap");

        public override string Message => Utils.StringLocalizavel("ZERAMENTOS_EnergiaCapacitivaZerada");
    }

    #endregion

    #region Zeramento Energia Indutiva

    public class ZEnergiaIndutiva : TipoZeramento
    {
        /// <summary>
        /// Inductive reactive energy reset, the counterpart of ZEnergiaCapacitiva with its own
        /// keys.
        /// </summary>
        public override string ImagePath => Utils.StringLocalizavel(@"..\img\Zeramentos\32_QhIndClear.png");

        public override string LocalizedHeader => Utils.StringLocalizavel("BUTTON_EnergiaRtvInd");

        public override string Message => Utils.StringLocalizavel("ZERAMENTOS_EnergiaIndutivaZerada");
    }

    #endregion

    #region Zeramento Energia Aparente

    public class ZEnergiaAparente : TipoZeramento
    {
        /// <summary>
        /// Apparent energy reset. Its header reuses the key used for instantaneous apparent energy.
        /// </summary>
        public override string ImagePath => Utils.StringLocalizavel(@"..\img\Zeramentos\32_ShClear.png");

        public override string LocalizedHeader => Utils.StringLocalizavel("INSTANTANEAS_EnergiaAparente");

        public override string Message => Utils.StringLocalizavel("ZERAMENTOS_EnergiaAparenteZerada");
    }

    #endregion

    #region Zeramento Energia Ativa

    public class ZEnergiaAtiva : TipoZeramento
    {
        /// <summary>
        /// Active energy reset. Its header reuses the key used for instantaneous active energy.
        /// </summary>
        public override string ImagePath => Utils.StringLocalizavel(@"..\img\Zeramentos\32_PhClear.png");

        public override string LocalizedHeader => Utils.StringLocalizavel("INSTANTANEAS_EnergiaAtiva");

        public override string Message => Utils.StringLocalizavel("ZERAMENTOS_EnergiaAtivaZerada");
    }

    #endregion

    #region Zeramento Self Read

    public interface ITipoZeramentoIndex
    {
        /// <summary>
        /// Settable so a single class can stand for numbered variants, as ZTOU does.
        /// </summary>
        int Index { get; set; }
    }

    public class ZTOU : TipoZeramento, ITipoZeramentoIndex
    {
        public override string ImagePath
        {
            // Index fills in the file name; for example, Index 2 gives selfread2.png.
            get { return Utils.StringLocalizavel(string.Format(@"..\img\Zeramentos\selfread{0}.png", Index)); }
        }

        public override string LocalizedHeader
        {
            // The header key is built from Index, for example TOUDOWNLOAD_SelfRead2. The tab tells
            // buttons apart by header but matches equipment by Type, so all indexes count as the
            // same kind there.
            get { return Utils.StringLocalizavel(string.Format("TOUDOWNLOAD_SelfRead{0}", Index)); }
        }

        public override string Message
        {
            // Here Index is formatted into the localized text itself rather than into the key.
            get { return string.Format(Utils.StringLocalizavel("ZERAMENTOS_TOU"), Index); }
        }

        public int Index { get; set; }
    }

    #endregion

    #region Zeramento Last Season

    public class ZLastSeason : TipoZeramento
    {
        public override string ImagePath
        {
            // Last season reset, with a fixed icon, header and message.
            get { return Utils.StringLocalizavel(@"..\img\Zeramentos\32_lastseason.png"); }
        }

        public override string LocalizedHeader
        {
            get { return Utils.StringLocalizavel("TOUDOWNLOAD_LastSeason"); }
        }

        public override string Message
        {
            get { return Utils.StringLocalizavel("ZERAMENTOS_LastSeason"); }
        }
    }

    #endregion

    #region Zeramento Energia Consumo

    public class ZAlarmeConsumo : TipoZeramento
    {
        /// <summary>
        /// Consumption alarm energy reset.
        /// </summary>
        public override string ImagePath => Utils.StringLocalizavel(@"..\img\Zeramentos\32_zerar_alarmconsumption.png");

        public override string LocalizedHeader => Utils.StringLocalizavel("ZERAMENTOS_EnergiaAlarmeConsumo");

        public override string Message => Utils.StringLocalizavel("ZERAMENTOS_EnergiaAlarmeConsumoZerada");
    }

    #endregion

    #endregion

    /// <summary>
    ///     Contém informações sobre os zeramentos disponiveis de um equipamento
    /// </summary>
    [XmlInclude(typeof(ZFlicker))]
    [XmlInclude(typeof(ZEnergias))]
    [XmlInclude(typeof(ZDemandas))]
    [XmlInclude(typeof(ZEnergiaDemandaP1))]
    [XmlInclude(typeof(ZFechamento))]
    [XmlInclude(typeof(ZMaxDemandas))]
    [XmlInclude(typeof(ZMinMaxUI))]
    [XmlInclude(typeof(ZSincronizar))]
    [XmlInclude(typeof(ZReiniciar))]
    [XmlInclude(typeof(ZEstatisticos))]
    [XmlInclude(typeof(ZPadraoFabrica))]
    [XmlInclude(typeof(ZPadraoFabricaCompleto))]
    [XmlInclude(typeof(ZContadores))]
    [XmlInclude(typeof(ZEnergiaCapacitiva))]
    [XmlInclude(typeof(ZEnergiaIndutiva))]
    [XmlInclude(typeof(ZEnergiaAparente))]
    [XmlInclude(typeof(ZAlarmeConsumo))]
    [XmlInclude(typeof(ZEnergiaAtiva))]
    [XmlInclude(typeof(ZTOU))]
    [XmlInclude(typeof(ZLastSeason))]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public abstract class TipoZeramento
    {
        /// <summary>
        /// O Delay Maximo é 1000 de acordo com a norma
        /// </summary>
        private const int DELAY_ZERAMENTO = 1000;

        /// <summary>
        ///     O caminho de onde a imagem representante do zeramento encontra-se
        /// </summary>
        /// <value>O caminho da imagem</value>
        [XmlIgnore]
        public abstract string ImagePath { get; }

        /// <summary>
        ///     Descrição do tipo de zeramento
        /// </summary>
        /// <value>A descrição do zeramento</value>
        [XmlIgnore]
        public abstract string LocalizedHeader { get; }

        /// <summary>
        /// Mensagem apresentada ao zerar
        /// </summary>
        [XmlIgnore]
        public abstract string Message { get; }

        /// <summary>
        ///     Variaveis a serem zeradas
        /// </summary>
        /// <value>As variaveis a serem zeradas</value>
        [XmlArrayItem("Variavel")]
        public List<string> Variaveis { get; set; }

        /// <summary>
        /// Permissão para zerar os equipamentos caso a equipamentos esteja zerado precisa estar true
        /// </summary>
        public bool ZeramentoManual { get; set; }

        /// <summary>
        /// Valor a ser zerado caso a flag ZeramentoManual esteja setada
        /// </summary>
        public int? Value { get; set; }

        /// <summary>
        /// Name to be used in the button on the UI
        /// </summary>
        [XmlIgnore]
        public virtual string Name => "";

        /// <summary>
        /// Tip text for the reset's button. Only the two factory default resets override it.
        /// </summary>
        [XmlIgnore]
        public virtual string Hint => "";

        /// <summary>
        /// Tipo do zeramento (representa a classe filha)
        /// </summary>
        [XmlIgnore]
        public System.Type Type => GetType();

        /// <summary>
        ///     Executa o zeramento
        /// </summary>
        /// <param name="meter">Equipamento o qual deseja-se realizar o zeramento</param>
        /// <param name="isBroadcast">Informa se o zeramento é em broadcast</param>
        public STATUS_RESET Commit(Meter meter, bool isBroadcast)
        {
            // Gathers the outcome of every send or write; its final Status is what Commit returns.
            StatusResetHandler ret = new StatusResetHandler();
            var port = meter.Protocol.PhysicalLayer;
            // Both the port timeout and the setup time are set to DELAY_ZERAMENTO before anything
            // is sent.
            port.Timeout = DELAY_ZERAMENTO;
            port.SetupTime = DELAY_ZERAMENTO;

            // When no value was configured, normal resets write 1 and manual ones write 0. The
            // choice is stored into Value, so later calls reuse it.
            if (Value == null)
            {
                Value = ZeramentoManual ? 0 : 1;
            }

            if (isBroadcast)
            {
                // Broadcast works only on the serial layer. Any other physical layer gives
                // ErrorCommunication without sending.
                if (port is PnPAL.Physical.Layers.SerialCommunication)
                {
                    bool falhaEnvio = false;
                    foreach (string variavel in Variaveis)
                    {
                        try
                        {
                            // The register lookup is inside the try, so an unknown register name
                            // counts as a failed send.
                            meter.Protocol.SendBroadcastMessage(new List<PnPAL.Register.RegisterBase> { meter.Registers[variavel] }, 1);
                        }
                        catch
                        {
                            falhaEnvio = true;
                        }
                    }

                    // BroadcastSend is reported only when every send succeeded. Each send has its
                    // own try, so a throw does not skip the remaining variables.
                    ret += falhaEnvio ? STATUS_RESET.ErrorCommunication : STATUS_RESET.BroadcastSend;
                }
                else
                {
                    ret += STATUS_RESET.ErrorCommunication;
                }
            }
            else
            {
                // Direct writes start out as success, and each failure adds ErrorMulticast.
                ret = STATUS_RESET.SucessMulticast;
                // A meter that is not alive gets no writes at all and is reported as
                // ErrorMulticast.
                if (Utils.IsAlive(meter))
                {
                    // The register lookup runs while the loop enumerates, outside the try, so only
                    // Invalidate and the write are guarded.
                    foreach (var r in Variaveis.Select(x => meter.Registers[x]))
                    {
                        try
                        {
                            r.Invalidate();
                            r.Value = Value;
                        }
                        catch (System.Exception ex)
                        {
                            // Protocol errors and timeouts add ErrorMulticast and the loop moves
                            // on to the next register; any other exception is rethrown to the
                            // caller.
                            if (ex is PnPAL.PnPALException || ex is System.TimeoutException)
                            {
                                ret += STATUS_RESET.ErrorMulticast;
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                }
                else
                {
                    ret += STATUS_RESET.ErrorMulticast;
                }
            }

            // Returns the status gathered from all additions above, which btn_Click in turn adds
            // into its own handler across equipments.
            return ret.Status;
        }
    }
}
