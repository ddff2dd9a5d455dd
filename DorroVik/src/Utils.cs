/*
 * Static helper hub for the desktop application. It holds constants, serial and file-path
 * settings, lookup dictionaries and WPF value converters that are shared through static instances,
 * plus extension methods for strings, arrays, dates, enums, log headers and log records. Equipment
 * definitions are read from encrypted XML through an XMLCrypto built from the bytes that
 * ImageConverter returns, and the resulting list is cached in _allEquipments after the first load.
 * StringLocalizavel turns resource keys into text and falls back to the key itself; the error and
 * info dialogs take their titles through it. Meter helpers probe a device (IsAlive, Check), choose
 * a log-recording class by family, and publish failures to StatusHandler.Default.
 */
using IMS.Crypto;
using Microsoft.Win32;
using PnPAL;
using PnPAL.Physical.Layers;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using DorroVik.Core;
using DorroVik.DefEquipamentos;
using DorroVik.Log;
using DorroVik.Log.Sockets.RecordControl;
using DorroVik.StatusServices;
using EquipmentCore;
using ProtoBuf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.IO.Ports;
using System.Linq;
using System.Linq.Expressions;
using System.Printing;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using Win32 = Microsoft.Win32;

namespace DorroVik
{
    /// <summary>
    /// Every member is static and shared by the whole process; the fields filled lazily
    /// (_allEquipments, resourceMan, LocalizedHeaders) are set on first use and reused afterwards.
    /// </summary>
    [Obfuscation(Feature = "renaming")]
    [ProtoContract(ImplicitFields = ImplicitFields.AllFields)]
    public static class Utils
    {
        /// <summary>
        /// Caminho para a imagem da marca d'água
        /// </summary>
        public const string WatermarkStdPath = "pack://application:,,,/img/theme/watermark.png";

        /// <summary>
        /// Número de versão do BLOB atual.
        /// Sempre que a capacidade for alterada, este número deve ser alterado.
        /// </summary>
        public const int VersaoAtualBlob = 7;

        /// <summary>
        /// Representa o nome do header geral para tempo.
        /// </summary>
        public const string NomeHeaderData = "tsNow";

        /// <summary>
        /// Representa o nome do label geral para tempo.
        /// </summary>
        public const string NomeLabelData = "time";

        /// <summary>
        /// Endereço da família M300 no modbus
        /// </summary>
        public const string MODBUS_ADDRESS_FOR_RECOGNITION = "254";

        /// <summary>
        /// Número máximo de harmônicos suportados
        /// </summary>
        public const int MaximoHarmonicosSuportados = 50;

        /// <summary>
        /// Versão atual do PowerManager
        /// </summary>
        public static readonly float Version = 1f;

        /// <summary>
        /// Revela a licença atual do PowerMANAGER desktop
        /// </summary>
        internal const int DEMO_LICENSE = 0;
        /// <summary>
        /// License levels numbered 0 to 3, next to DEMO_LICENSE above.
        /// </summary>
        internal const int STANDARD_LICENSE = 1;
        internal const int PRO_LICENSE = 2;
        internal const int DEMO_PRO_LICENSE = 3;


        #region DefGrandezas
        /// <summary>
        /// Maps numeric unit codes to Header.Grandezas. Several codes share one unit: 1 and 2 are
        /// Seconds, 8 to 10 are Watts, and 22 to 24 are WattHour. Codes that are absent, such as 4
        /// or 5, have no entry, so indexing with them throws KeyNotFoundException; use TryGetValue
        /// when the code may be unknown.
        /// </summary>
        public static Dictionary<int, Header.Grandezas> DefGrandezas = new Dictionary<int, Header.Grandezas>()
            {
                { -1, Header.Grandezas.None },
                { 0, Header.Grandezas.NoUnit },
                { 1, Header.Grandezas.Seconds },
                { 2, Header.Grandezas.Seconds },
                { 3, Header.Grandezas.Cycles },
                { 6, Header.Grandezas.Volts },
                { 7, Header.Grandezas.Amperes },
                { 8, Header.Grandezas.Watts },
                { 9, Header.Grandezas.Watts },
                { 10, Header.Grandezas.Watts },
                { 15, Header.Grandezas.Hertz },
                { 19, Header.Grandezas.PerCent },
                { 20, Header.Grandezas.PerUnit },
                { 22, Header.Grandezas.WattHour },
                { 23, Header.Grandezas.WattHour },
                { 24, Header.Grandezas.WattHour }
            };
        #endregion


        #region Converters

        /// <summary>
        /// Shared converter instances, kept in static fields so that bindings built in code, such
        /// as those in CriarDependenciaDeBotoes, reuse one object instead of creating a new
        /// converter each time.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public static readonly ItemVisibilityThemeConverter cvtItemVisibilityThemeConverter = new ItemVisibilityThemeConverter();

        [Obfuscation(Feature = "renaming")]
        public static readonly EmbeddedPluginConverter cvtEmbeddedPluginConverter = new EmbeddedPluginConverter();

        [Obfuscation(Feature = "renaming")]
        public static readonly IsNullBooleanConverter cvtIsNullBoolean = new IsNullBooleanConverter();

        /// <summary>
        /// Esse converter retorna o caminho de uma imagem com um aviso, caso um determinado booleano seja false, ou nada
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public static readonly BooleanWarningImageConverter cvtBooleanWarningImage = new BooleanWarningImageConverter();

        [Obfuscation(Feature = "renaming")]
        public static readonly ColorToBrushConverter cvtColorToBrush = new ColorToBrushConverter();

        [Obfuscation(Feature = "renaming")]
        public static readonly BooleanToVisibilityConverter cvtBooleanToVisibility = new BooleanToVisibilityConverter();

        [Obfuscation(Feature = "renaming")]
        public static readonly IsNullVisibilityConverter cvtIsNullToVisibility = new IsNullVisibilityConverter();

        [Obfuscation(Feature = "renaming")]
        public static readonly IsZeroVisibilityConverter cvtIsZeroToVisibility = new IsZeroVisibilityConverter();

        [Obfuscation(Feature = "renaming")]
        public static readonly DaysInYearToTextConverter cvtDaysInYearToText = new DaysInYearToTextConverter();

        [Obfuscation(Feature = "renaming")]
        public static readonly IntegerStringConverter cvtIntStringConverter = new IntegerStringConverter();

        [Obfuscation(Feature = "renaming")]
        public static readonly IntegerFloatConverter cvtIntFloatConverter = new IntegerFloatConverter();
        
        /// <summary>
        /// MyBogusConverter returns its input unchanged and has no ConvertBack.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public static readonly MyBogusConverter cvtBogusConverter = new MyBogusConverter();

        [Obfuscation(Feature = "renaming")]
        public static readonly BoolToOnOffConverter cvtBoolToOnOffConverter = new BoolToOnOffConverter();
        
        [Obfuscation(Feature = "renaming")]
        public static readonly ProtocolToVisibilityConverter cvtProtoToVisibility = new ProtocolToVisibilityConverter();

        /// <summary>
        /// Despite the field name, this instance is an IsDownloadingConverter, which negates a
        /// nullable bool in both directions.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public static readonly IsDownloadingConverter cvtBoolInverterConverter = new IsDownloadingConverter();

        [Obfuscation(Feature = "renaming")]
        public static readonly TitleBarByProjectConverter cvtTitleBarToProject = new TitleBarByProjectConverter();
        
        [Obfuscation(Feature = "renaming")]
        public static readonly IsZeroToBoolean cvtIsZeroToEnabled = new IsZeroToBoolean();

        [Obfuscation(Feature = "renaming")]
        public static readonly BooleanToConverter cvtBooleanEnabled = new BooleanToConverter();
        
        [Obfuscation(Feature = "renaming")]
        public static readonly InverterBooleanToVisibilityConverter cvtInverterBooleanToVisibility =  new InverterBooleanToVisibilityConverter();

        
        [Obfuscation(Feature = "renaming")]
        public static readonly BooleanToIntegerConverter cvtBooleanToIntegerConverter = new BooleanToIntegerConverter();
        [Obfuscation(Feature = "renaming")]
        public static readonly IsEqualEnumToVisibilityConverter cvtIsEqualEnumToVisibility = new IsEqualEnumToVisibilityConverter();

        [Obfuscation(Feature = "renaming")]
        public static readonly RecordValidationVoltageConverter cvtRecordValidationVoltageConverter = new RecordValidationVoltageConverter();

        [Obfuscation(Feature = "renaming")]
        public static readonly BoolToImageConverter cvtBoolToImageConverter = new BoolToImageConverter();

        #endregion

        /// <summary>
        /// Directory of the executing assembly, taken from its CodeBase URI. The path is unescaped
        /// so that encoded characters such as %20 become real ones, and a trailing backslash is
        /// appended. Static fields initialize in textual order, so this line must stay above the
        /// path fields that combine it; moved below them it would still be null, and Path.Combine
        /// throws ArgumentNullException on null.
        /// </summary>
        public static string appPath = Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path)) + "\\";

        /// <summary>
        /// Cache for GetAllEquipmentDefinitions; once it is set, the definitions folder is never
        /// read again in this process.
        /// </summary>
        private static DorroVik.DefEquipamentos.ListaEquipamentos _allEquipments = null;
        #region Paths
        // Independe de IBES. QQ usuario ve isso
        public static string EquipBasePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ObviZo", "PowerMANAGER desktop");
        /// <summary>
        /// Folder whose files GetAllEquipmentDefinitions reads one by one as encrypted EquipInfo
        /// XML.
        /// </summary>
        public static string PathXMLEquipmentDefinitions = Path.Combine(appPath, "equip", "defs");
        public static string PathXMLEquipmentMemory = Path.Combine(appPath, "equip", "memory");
        
        /// <summary>
        /// caminho para memoria especifico do PQ600
        /// </summary>
        public static string EnderecoPQ600 = "mem_imsPQ600";

        /// <summary>
        /// caminho para memoria do P600
        /// </summary>
        public static string EnderecoMemoriaP600 = System.IO.Path.Combine(appPath, "equip", DorroVik.Core.Meter.GetCapabilityAddress(DefEquipamentos.EquipmentCapability.Datalog), "mem_imsP600");

        /// <summary>
        /// caminho para memoria do P300
        /// </summary>
        public static string EnderecoMemoriaP300 = System.IO.Path.Combine(appPath, "equip", DorroVik.Core.Meter.GetCapabilityAddress(DefEquipamentos.EquipmentCapability.Datalog), "mem_imsP300");

        /// <summary>
        /// caminho para memoria do SMCM
        /// </summary>
        public static string EnderecoMemoriaSMCM = System.IO.Path.Combine(appPath, "equip", DorroVik.Core.Meter.GetCapabilityAddress(DefEquipamentos.EquipmentCapability.Datalog), "mem_imsSMCM");
        #endregion

        #region Constantes registros
        /// <summary>
        /// In Modbus, Write Single Coil takes 0xFF00 to switch a coil on and 0x0000 to switch it
        /// off.
        /// </summary>
        public static int ValorCoilQuandoLigado = 0xFF00;
        #endregion

        #region Serial
        /// <summary>
        /// Lista os portos disponíveis
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public static List<COMPortInfo> ListPortNames = COMPortInfo.GetCOMPortsInfo();

        /// <summary>
        /// Baud rates necessários
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public static readonly int[] SerialBaudRate = new int[] { 600, 1200, 1800, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };

        /// <summary>
        /// Data bits necessários
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public static readonly int[] SerialDataBits = new int[] { 7, 8 };
        
        /// <summary>
        /// Formatos necessários
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public static readonly string[] SerialFormato = new string[] { "8-N-1", "8-N-2", "8-E-1", "8-E-2", "8-O-1", "8-O-2" };

        /// <summary>
        /// Subsets of SerialFormato and addressing choices offered for particular families. Each
        /// format reads as data bits, then a parity letter that is a key of SerialParidadeDict,
        /// then a stop-bit count that is a key of SerialStopBitsDict.
        /// </summary>
        public static readonly string[] SerialFormatBravazo = new string[] { "8-N-1", "8-N-2", "8-E-1", "8-O-1" };
        public static readonly string[] SerialFormatP600 = new string[] { "8-N-1" };
        public static readonly string[] AdressingBravazo = new string[] { "Short (16-bit)" };
        public static readonly string[] AdressingP600 = new string[] { "Long (32-bit)" };
        
        /// <summary>
        /// Lista relacionando o mapeamento dos paridades
        /// </summary>
        public static readonly Dictionary<string, System.IO.Ports.Parity> SerialParidadeDict = new Dictionary<string, System.IO.Ports.Parity>()
            {
                { "N", System.IO.Ports.Parity.None },
                { "O", System.IO.Ports.Parity.Odd },
                { "E", System.IO.Ports.Parity.Even },
                { "M", System.IO.Ports.Parity.Mark },
                { "S", System.IO.Ports.Parity.Space }
            };

        /// <summary>
        /// Lista relacionando o mapeamento dos Stop bits
        /// </summary>
        public static readonly Dictionary<string, System.IO.Ports.StopBits> SerialStopBitsDict = new Dictionary<string, System.IO.Ports.StopBits>()
            {
                { "0", System.IO.Ports.StopBits.None },
                { "1", System.IO.Ports.StopBits.One },
                { "2", System.IO.Ports.StopBits.Two }
            };
        #endregion

        #region PathNames
        public static string ValuePath = "Value";
        #endregion

        #region Extensões
        /// <summary>
        /// Extensions include the leading dot, the same form Path.GetExtension returns.
        /// </summary>
        public static string BlobExtension = ".blb";
        public static string PQExportExtension = ".pqexport";
        public static string IMSExtension = ".ims";
        #endregion

        #region Dicionarios de mapeamento
        /// <summary>
        /// One-to-one map from observation type to the table type that shows it. Measures3s has no
        /// entry, so looking it up with the indexer throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<Data.ObservationType, DorroVik.DataView.Tables.TableType> dicTableType = new Dictionary<Data.ObservationType, DataView.Tables.TableType>()
        {
            { Data.ObservationType.Frequency, DataView.Tables.TableType.FREQUENCY },
            { Data.ObservationType.Measures, DataView.Tables.TableType.MEASURES },
            { Data.ObservationType.Harmonics, DataView.Tables.TableType.HARMONICS },
            { Data.ObservationType.Flicker, DataView.Tables.TableType.FLICKER },
            { Data.ObservationType.Disturbances, DataView.Tables.TableType.DISTURBANCES },
            { Data.ObservationType.Waveform, DataView.Tables.TableType.WAVEFORM },
            { Data.ObservationType.Cycle, DataView.Tables.TableType.CYCLE },
            { Data.ObservationType.Inrush, DataView.Tables.TableType.INRUSH },
            { Data.ObservationType.Demand, DataView.Tables.TableType.DEMAND },
            { Data.ObservationType.Interharmonics, DataView.Tables.TableType.INTERHARMONICS },
            { Data.ObservationType.Unbalance, DataView.Tables.TableType.UNBALANCE },
            { Data.ObservationType.MainsSignalling3s, DataView.Tables.TableType.MAINS3S },
            { Data.ObservationType.MainsSignalling200ms, DataView.Tables.TableType.MAINS200MS },
            { Data.ObservationType.Rvc, DataView.Tables.TableType.RVC },
            { Data.ObservationType.IO, DataView.Tables.TableType.IO }
        };

        /// <summary>
        /// Reverse of dicTableType, built during static initialization, so dicTableType must stay
        /// declared above it. ToDictionary throws on duplicate keys, so each TableType may appear
        /// only once in the forward map.
        /// </summary>
        public static Dictionary<DataView.Tables.TableType, Data.ObservationType> dicReverseTableType = dicTableType.ToDictionary(x => x.Value, x => x.Key);
        #endregion

        /// <summary>
        /// Public accessor for the key bytes from ImageConverter; every XMLCrypto in this class is
        /// built from them.
        /// </summary>
        public static byte[] ImageConverterData()
        {
            return ImageConverter();
        }

        /// <summary>
        /// LoadXMLFile falls back to a new XMLCrypto whenever this field is null.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        private static XMLCrypto _loadxml;
        [Obfuscation(Feature = "virtualization", Exclude = false)]
        static byte[] ImageConverter()
        {
            // Encoding.ASCII yields one byte per character, so the key length equals the length of
            // the literal.
            return Encoding.ASCII.GetBytes("AES256_KEY_PLACEHOLDER_32_BYTES_");
        }

        [Obfuscation(Feature = "renaming")]
        public static Stream LoadXMLStream(string path)
        {
            // Each of these three wrappers goes through the LoadXMLFile getter, so every call
            // works with its own XMLCrypto.
            return LoadXMLFile.GetStream(path);
        }

        [Obfuscation(Feature = "renaming")]
        public static object GetDeserializedXML(string path, Type type)
        {
            return LoadXMLFile.GetDeserializedXML(path, type);
        }

        [Obfuscation(Feature = "renaming")]
        public static void SerializeXML(string outputPath, Type type, object data)
        {
            LoadXMLFile.SerializeXML(outputPath, type, data);
        }

        public static XMLCrypto LoadXMLFile
        {
            get
            {
                // The new instance is not stored in _loadxml, so the field stays as it was after
                // this getter runs.
                return _loadxml ?? new XMLCrypto(ImageConverterData());
            }
        }

        #region File Operations
        /// <summary>
        /// Retorna os equipamentos disponíveis no arquivo de configuração
        /// </summary>
        /// <returns></returns>
        public static ListaEquipamentos GetAllEquipmentDefinitions()
        {
            // Declaração de variáveis
            if (_allEquipments != null)
            {
                // Returns the same cached instance on every call, so callers share its
                // Equipamentos array.
                return _allEquipments;
            }

            List<EquipInfo> equips = new List<EquipInfo>();
            // A separate XMLCrypto is built with the same key bytes as LoadXMLFile would use.
            XMLCrypto aescrypt = new XMLCrypto(DorroVik.Utils.ImageConverterData());
            // DefinitonPath
            StreamWriter writer = new StreamWriter(new MemoryStream());
            string pathXmlEquipmentFolder = Utils.PathXMLEquipmentDefinitions;
            // Every file in the folder is tried, whatever its extension; a missing folder makes
            // EnumerateFiles throw DirectoryNotFoundException.
            IEnumerable<string> currentFolderXMLs = Directory.EnumerateFiles(pathXmlEquipmentFolder);
            foreach (string xml in currentFolderXMLs)
            {
                // The stream is opened read-only and closed on both the success and the skip path.
                FileStream xmlStream = new FileStream(xml, FileMode.Open, FileAccess.Read);
                EquipInfo eq;
                try
                {
                    // A file that throws while being decrypted or deserialized is skipped without
                    // any report, so one bad definition does not stop the others from loading.
                    eq = aescrypt.GetDeserializedXML(xml, typeof(EquipInfo)) as EquipInfo;
                }
                catch
                {
                    xmlStream.Close();
                    continue;
                }

                equips.Add(eq);
                // fecha o stream
                xmlStream.Close();
            }
            // Keeps definitions whose State is at most Pro in the enum's declared order; later
            // states are dropped before caching.
            equips = equips.Where(x => x.State <= EquipInfoState.Pro).ToList();
            //Envia para montar o equipamento
            _allEquipments = new ListaEquipamentos() { Equipamentos = equips.ToArray() };

            return _allEquipments;
        }
        
        /// <summary>The text with its character at index replaced by replacement.</summary>
        public static string ReplaceAt(this string text, int index, string replacement)
        {
            // Removes the single character at index and inserts the replacement there, so the
            // replacement may be longer or shorter; for example "abc".ReplaceAt(1, "XY") gives
            // "aXYc". An index outside the string throws ArgumentOutOfRangeException.
            return text.Remove(index, 1).Insert(index, replacement);
        }

        public static decimal ToDecimalAvoidNaN(this object obj)
        {
            // Returns zero for null, for NaN floats and for every type other than decimal and
            // float, including double and int.
            if (obj == null)
            {
                return 0m;
            }
            else
            {
                if (obj is decimal)
                {
                    return Convert.ToDecimal(obj);
                }
                else if (obj is float)
                {
                    if (float.IsNaN(Convert.ToSingle(obj)))
                    {
                        return 0m;
                    }
                    else
                    {
                        return Convert.ToDecimal(obj);
                    }
                }
                return 0m;
            }
        }

        /// <summary>
        /// Seconds since 1970-01-01 00:00. The epoch has DateTimeKind.Unspecified and subtraction
        /// ignores Kind, so the value is used as given, without conversion to UTC; for example
        /// 1970-01-02 00:00 gives 86400.
        /// </summary>
        public static double ConvertToTimestamp(DateTime value)
        {
            //create Timespan by subtracting the value provided from
            //the Unix Epoch
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return (double)(value - epoch).TotalSeconds;
        }

        public static bool IsSplitRecord(DorroVik.Log.LogRecord record)
        {
            // The all-ones 32-bit value is decoded through HexToDateTime and shifted by the local
            // offset. A record whose timestamp shares that day, month, year, hour and minute is
            // treated as a split marker; seconds and smaller units are ignored.
            DateTime timestamp = DataConversionHub.HexToDateTime((uint)0xFFFFFFFF).CorrectTimezone();
            if (timestamp.Day == record.TimeStamp.Day)
                if (timestamp.Month == record.TimeStamp.Month)
                    if (timestamp.Year == record.TimeStamp.Year)
                        if (timestamp.Hour == record.TimeStamp.Hour)
                            if (timestamp.Minute == record.TimeStamp.Minute)
                                return true;
            return false;
        }

        public static DateTime CorrectTimezone(this DateTime dt, bool reduce = false)
        {
            // Boxes into a nullable so that the shared logic in CorrigirComFuso applies, then
            // unwraps the result.
            return ((DateTime?)dt).CorrigirComFuso(reduce).Value;
        }

        public static DateTime? CorrigirComFuso(this DateTime? dt, bool reduce = false)
        {
            // Overwrites the CorrecaoFuso setting on every call with the offset in force now, not
            // at dt, so a date on the other side of a daylight-saving change gets the current
            // offset. With an offset of minus three hours, dt is moved back three hours, and
            // reduce moves it forward instead. A null dt makes .Value throw
            // InvalidOperationException.
            Properties.Settings.Default.CorrecaoFuso = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            return reduce ? (dt.Value.Subtract(Properties.Settings.Default.CorrecaoFuso)) : (dt.Value.Add(Properties.Settings.Default.CorrecaoFuso));
        }

        /// <summary>
        /// Clona, igual ao this.MemberwiseClone(). Todo Objeto precisa ter um construtor sem parametros!
        /// </summary>
        public static object CloneObject(object o)
        {
            // Produces a shallow copy: only public properties with a setter are copied, fields are
            // not copied, and reference-typed values end up shared between the original and the
            // copy.
            Type t = o.GetType();
            PropertyInfo[] pi = t.GetProperties();

            // InvokeMember with CreateInstance and an empty name calls the parameterless
            // constructor; a type without one throws MissingMethodException.
            Object p = t.InvokeMember("",
              BindingFlags.CreateInstance,
              null,o, null);

            foreach (PropertyInfo pp in pi)
            {
                if (pp.CanWrite)
                    pp.SetValue(p, pp.GetValue(o, null), null);
            }
            return p;
        }

        /// <summary>
        /// Retorna se o arquivo está em uso ou não
        /// </summary>
        /// <param name="file">Arquivo alvo</param>
        /// <returns></returns>
        public static bool IsFileLocked(this FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // The exclusive FileShare.None open fails while any other handle is open. Any
                // IOException, including FileNotFoundException, is reported as locked;
                // UnauthorizedAccessException is not caught and reaches the caller.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                // Closes the probe handle so that the check itself does not leave the file locked.
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        /// <summary>
        /// Both ModbusRTU and ModbusRTUOverTCP accept a ModbusRTU definition; any protocol not
        /// listed is incompatible.
        /// </summary>
        public static bool IsCompatible(this Protocols p, DefEquipamentos.Protocol prot)
        {
            switch (p)
            {
                case Protocols.ModbusRTU:
                    return prot is DefEquipamentos.ModbusRTU;
                case Protocols.ModbusRTUOverTCP:
                    return prot is DefEquipamentos.ModbusRTU;
                case Protocols.OptisenseCLI:
                    return prot is DefEquipamentos.OptisenseCLI;
                default:
                    return false;
            }
        }
        #endregion

        #region Math
        /// <summary>
        /// Retorna se o inteiro é par
        /// </summary>
        public static bool IsEven(this int i)
        {
            // In C#, a negative odd number gives a remainder of -1, so -3 is not even and -4 is.
            return i % 2 == 0;
        }

        /// <summary>
        /// Clona o header
        /// </summary>
        /// <param name="h"></param>
        /// <returns></returns>
        public static Header Copy(this Header h)
        {
            // Copies only these eight properties; any other property of Header keeps its default
            // value in the copy.
            return new Header()
            {
                HexValue = h.HexValue,
                IsVisible = h.IsVisible,
                Label = h.Label,
                Name = h.Name,
                Position = h.Position,
                PositionInRawData = h.PositionInRawData,
                Quantity = h.Quantity,
                Type = h.Type
            };
        }
        #endregion

        #region WPF
        /// <summary>
        /// Busca o pai na árvore logica indo recursivamente para cima
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject sender) where T : DependencyObject
        {
            // Walks the logical tree, not the visual tree, and returns the nearest ancestor of
            // type T. At the top of the tree GetParent returns null, and the recursive call on
            // null returns default(T) here instead of throwing.
            if (sender == null) return default(T);

            if (LogicalTreeHelper.GetParent(sender) is T)
                return LogicalTreeHelper.GetParent(sender) as T;
            else
                return LogicalTreeHelper.GetParent(sender).FindVisualParent<T>();
        }
        #endregion

        #region String Handler
        /// <summary>
        /// Copies length elements starting at index into a new array; for example
        /// {1,2,3,4}.SubArray(1, 2) gives {2,3}. A range past the end of data makes Array.Copy
        /// throw.
        /// </summary>
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        public static T[] SubArray<T>(this T[] data, int index)
        {
            // Takes everything from index to the end; an index equal to the length gives an empty
            // array.
            return data.SubArray<T>(index, data.Length - index);
        }
        #endregion

        #region Linq

        /// <summary>
        /// Método de extensão IEnumerable.ToObservableCollection()
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public static ObservableCollection<T> ToObservableCollection<T>(this System.Collections.Generic.IEnumerable<T> coll)
        {
            var c = new ObservableCollection<T>();
            foreach (var e in coll)
                c.Add(e);
            return c;
        }

        /// <summary>
        /// OrderBy is stable, so equal keys keep their relative order. The sorted list must be
        /// built before Clear, because OrderBy is lazy and clearing first would leave nothing to
        /// sort. On an ObservableCollection this raises one Reset followed by one Add per item.
        /// </summary>
        public static void Sort<TSource, TKey>(this Collection<TSource> source,
       Func<TSource, TKey> keySelector) 
        {
            var sortableList = new List<TSource>(source.OrderBy(keySelector));
            source.Clear();
            foreach (var item in sortableList)
                source.Add(item);
        }

        #endregion


        #region ResourceManager

        /// <summary>
        /// The as-cast yields null when there is no current application or the main window is not a
        /// MainWindow, and the call then throws NullReferenceException.
        /// </summary>
        public static void UpdateEquipStatus(string t)  {
                       
            ((App.Current?.MainWindow) as MainWindow).AtualizarStatusEquipamento(t);
        }

        public static void ClearEquipStatus() { 
        
            UpdateEquipStatus(Utils.StringLocalizavel("STATUS_NenhumEquipamento"));
        }

        #region ResoureManager
        private static System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Created on first access from the resource base name in the assembly of the
        /// Properties.Resources type, then reused.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public static System.Resources.ResourceManager ResourceManager { get { if (resourceMan == null) resourceMan = new System.Resources.ResourceManager("DorroVik.Properties.Resources", typeof(DorroVik.Properties.Resources).Assembly); return resourceMan; } }
        #endregion

        [Obfuscation(Feature = "renaming")]
        public static string StringLocalizavel(this string resourceName)
        {
            // GetString resolves against the current UI culture.
            string ret = ResourceManager.GetString(resourceName);
            // A missing or empty resource returns the key itself, so an untranslated key such as
            // EXCECAO_Erro is shown literally instead of failing.
            return !string.IsNullOrEmpty(ret) ? ret : resourceName;
        }
        #endregion

        #region Errors

        /// <summary>
        /// appendString is added after the localized message without being localized itself.
        /// </summary>
        public static void ShowError(string localizableMessage, string appendString = "")
        {
            MessageBox.Show(StringLocalizavel(localizableMessage)+appendString, StringLocalizavel("EXCECAO_Erro"), MessageBoxButton.OK, MessageBoxImage.Error);           
        }

        /// <summary>
        /// The localized text acts as a format string for param. A call with only one extra string
        /// argument binds to the appendString overload instead, because that overload matches
        /// without expanding params.
        /// </summary>
        public static void ShowError(string locMessage, params object[] param)
        {
            MessageBox.Show(string.Format(StringLocalizavel(locMessage), param), StringLocalizavel("EXCECAO_Erro"), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        [Obfuscation(Feature = "renaming")]
        public static void ShowErrorExternalLocalization(string localizedText)
        {
            MessageBox.Show(localizedText, StringLocalizavel("EXCECAO_Erro"), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowLicenseErrorMessage(string message, bool showInnerMsg = true)
        {
            // With showInnerMsg false, only the localized license header is shown, followed by an
            // empty second line.
            if (!showInnerMsg)
            {
                message = string.Empty;
            }
            MessageBox.Show(string.Format("{0}\n{1}", StringLocalizavel("LICENCA_MsgErroLicenca"), message), StringLocalizavel("EXCECAO_Erro"), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static bool AskQuestion(string title,string message)
        {
            // Returns true only when the user chooses Yes.
            return MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes ? true : false;
        }
        #endregion

        #region udt <-> object[,] tranformers para MATLAB
        /// <summary>
        /// Converte o array de uint[,] para object[,] para ser usado no Matlab.
        /// Necessario pois nao existe tipo uint suportado pelo Matlab/Excel, so double. 
        /// Entao para passar o array como argumento e necessario converter para object[,]. 
        /// E foi escolhido o uint para evitar perda de dados, ate porque MATLAB converte para double ao ler objetos tipo Object[,]
        /// </summary>
        /// <param name="m"></param>
        /// <param name="columnCount"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        [Obfuscation(Feature = "renaming")]
        public static object[,] ToObjectMatrix(this uint[,] m, int columnCount, int rowCount)
        {
            // A null matrix gives null instead of an empty array.
            if (m == null)
            {
                return null;
            }

            // Sizes come from the parameters, not from m, with rows first. Counts larger than m's
            // bounds throw IndexOutOfRangeException, and smaller ones leave the rest of m out.
            // Each uint is boxed as a uint, not converted to double.
            var ret = new object[rowCount, columnCount];
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < columnCount; j++)
                {
                    ret[i, j] = (object)m[i, j];
                }
            }
            return ret;
        }

        #endregion

        public enum BlbMode
        {
            Table,
            Chart,
            Report
        }

        public enum FieldTypes
        {
            TextBox,
            ComboBox,
            ToggleButton,
            DateTimePicker,
            CheckBoxBit,
            DoubleUpDown
        }

        [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
        public enum Ponteiro
        {
            Wait,
            Arrow
        };

        public static void SetCursor(Ponteiro ponteiro)
        {
            switch (ponteiro)
            {
                case Ponteiro.Wait:
                    // The Wait override is created without keeping a reference, so nothing here
                    // disposes it; the Arrow case creates one with true and disposes it at once.
                    // What each flag does is decided inside StackedCursorOverride.
                    new StackedCursorOverride(false);
                    break;
                case Ponteiro.Arrow:
                    StackedCursorOverride cursor = new StackedCursorOverride(true);
                    cursor.Dispose();
                    break;
                default:
                    // Only the two declared values are handled; any other value, such as an
                    // integer cast to Ponteiro, throws.
                    throw new NotImplementedException();
            }
        }

        public static void ClearStatus()
        {
            StatusHandler.Default.Status = null;
        }
        
        /// <summary>
        /// Mostra a mensagem de erro baseada em uma exceção Modbus 
        /// do tipo TimeOut ou Modbus
        /// </summary>
        /// <param name="e"></param>
        public static void ShowErrorModbus(Exception e, ErrorStatus StatusError)
        {
            // Sets resource keys, not localized text, in Title and Description. TimeoutException
            // is tested first, and ObjectDisposedException, which derives from
            // InvalidOperationException, takes the IO branch.
            if (e is System.TimeoutException)
            {
                StatusError.Title = @"ERROR_TimeoutExeception";
                StatusError.Description = @"MENSAGEM_Timeout";
            }
            else if (e is PnPALException ||
                     e is System.Collections.Generic.KeyNotFoundException ||
                     e is System.InvalidCastException ||
                     e is ArgumentOutOfRangeException)
            {
                StatusError.Title = @"ERROR_ModbusException";
                StatusError.Description = @"ERROR_ModbusException_Desc";
            }
            else if (e is System.IO.IOException ||
                     e is System.InvalidOperationException)
            {
                StatusError.Title = @"EXCEPTION_IOexception";
                StatusError.Description = @"ERROR_ModbusException_Desc";
            }
            else
            {
                // Any other exception type throws before StatusHandler is updated, so callers may
                // pass only the types listed above.
                throw new NotImplementedException("Unsupported exception message");
            }

            StatusError.InnerException = e;
            // Severity is forced to Expected whatever the caller set, while the ErrorCode the
            // caller set is kept.
            StatusError.Severity = ErrorStatus.ErrorSeverity.Expected;
            
            StatusHandler.Default.Status = StatusError;
        }

        /// <summary>
        /// Cria um tab control, para os dois PM2 Config
        /// </summary>
        internal static TabControl CreateTabControl(Thickness margin, int row, int column, bool? enabled = default(bool?))
        {
            // A null enabled means enabled; the row and column attached values take effect only
            // once the control is placed in a Grid.
            var tb = new TabControl()
            {
                Margin = margin,
                TabStripPlacement = Dock.Left,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                IsEnabled = enabled.GetValueOrDefault(true)
            };
            Grid.SetColumn(tb, column);
            Grid.SetRow(tb, row);
            return tb;
        }
        
        /// <summary>
        /// Cria uma label, para os dois PM2 Config
        /// </summary>
        internal static Label CreateLabel(Thickness margin, int row, int column, bool? enabled = default(bool?))
        {
            var label = new Label()
            {
                Margin = margin,
                IsEnabled = enabled.GetValueOrDefault(true)
            };

            Grid.SetColumn(label, column);
            Grid.SetRow(label, row);

            return label;
        }

        /// <summary>
        /// TextBlock. Nao tem scroll na vertical
        /// </summary>
        /// <param name="margin"></param>
        /// <param name="text"></param>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        internal static TextBlock CreateTextBlock(Thickness margin, string text, int row, int column, bool? enabled = default(bool?))
        {
            var label = new TextBlock()
            {
                Text = text,
                Margin = margin,
                IsEnabled = enabled.GetValueOrDefault(true)
            };

            Grid.SetColumn(label, column);
            Grid.SetRow(label, row);

            return label;
        }

        /// <summary>
        /// Cria uma label, para os dois PM2 Config
        /// </summary>
        internal static Label CreateLabel(string content, int row, int column, bool? enabled = default(bool?))
        {
            var label = new Label()
            {
                Content = content,
                IsEnabled = enabled.GetValueOrDefault(true)
            };

            Grid.SetColumn(label, column);
            Grid.SetRow(label, row);

            return label;
        }

        internal static Label CreateLabel(string content, int row, int column, VerticalAlignment align)
        {
            var label = new Label()
            {
                Content = content,
                VerticalAlignment = align
            };

            Grid.SetColumn(label, column);
            Grid.SetRow(label, row);

            return label;
        }

        public static double Round(double number, int decimals)
        {

            // Multiplies by 10^decimals, adds 0.5 and truncates toward zero through the long cast.
            // For example, Round(1.26, 1) gives 12.6 + 0.5 = 13.1, then 13, then 1.3. For
            // negatives, -1.26 gives -12.6 + 0.5 = -12.1, which truncates to -12 and yields -1.2.
            long n = (long)Math.Pow(10, decimals);
            number = (long)(number * n + 0.5);
            number /= n;
            return number;
        }

        #region GetLoginInformation
        [Obfuscation(Feature = "renaming")]
        public static Dictionary<string, string> GetLoginInformation()
        {
            // Returns an empty dictionary when nobody is logged in, otherwise the keys Name,
            // Occupation and UserName.
            var retValue = new Dictionary<string, string>();
            if (Login.Credentials != null && Login.Credentials.IsLoggedIn)
            {
                retValue.Add("Name", Login.Credentials.LoginInfo.Name);
                retValue.Add("Occupation", Login.Credentials.LoginInfo.Occupation);
                retValue.Add("UserName", Login.Credentials.LoginInfo.UserName);
            }

            return retValue;
        }

        #endregion

        internal static void CriarDependenciaDeBotoes(Fluent.ToggleButton btnMestre, Fluent.Button btnDependente)
        {
            // The dependent button is shown only while the master toggle is checked; a null
            // IsChecked counts as false and collapses it. OneWay means the dependent button never
            // writes back to the toggle.
            BindingOperations.SetBinding(btnDependente, UIElement.VisibilityProperty, new Binding()
            {
                Source = btnMestre,
                Path = new PropertyPath("IsChecked"),
                Mode = BindingMode.OneWay,
                Converter = Utils.cvtBooleanToVisibility
            });
        }
        
        internal static void CriarDependenciaDeBotoes(ILogDownload idm, Fluent.Button btnDependente)
        {
            // The dependent button becomes visible once IsDownloadFinished turns true on the
            // download source.
            BindingOperations.SetBinding(btnDependente, UIElement.VisibilityProperty, new Binding()
            {
                Source = idm,
                Path = new PropertyPath("IsDownloadFinished"),
                Mode = BindingMode.OneWay,
                Converter = Utils.cvtBooleanToVisibility
            });
        }

        internal static void CriarDependenciaDeBotoes(ILogRecording igm, Fluent.Button btnDependente)
        {
            // Binds IsEnabled, not Visibility, to the recording Status through a new
            // RecordingStatusConverter; how Status and "Param" map to enabled lies in that
            // converter.
            BindingOperations.SetBinding(btnDependente, UIElement.IsEnabledProperty, new Binding()
            {
                Source = igm,
                Path = new PropertyPath("Status"),
                Mode = BindingMode.OneWay,
                Converter = new RecordingStatusConverter(),
                ConverterParameter = "Param"
            });
        }

        public static ListaEquipamentos GetAvailableEquips()
        {
            // Returns the same cached list that GetAllEquipmentDefinitions keeps.
            return GetAllEquipmentDefinitions();
        }

        internal static string GetUnitString(Header.Grandezas grandezas)
        {
            // None and any unit not listed give an empty string; the others are resource keys
            // resolved through StringLocalizavel.
            switch (grandezas)
            {
                case Header.Grandezas.None:
                    return string.Empty;
                case Header.Grandezas.NoUnit:
                    return StringLocalizavel("UNIDADE_SemUnidade");
                case Header.Grandezas.Seconds:
                    return StringLocalizavel("UNIDADE_Tempo");
                case Header.Grandezas.Cycles:
                    return StringLocalizavel("UNIDADE_Ciclos");
                case Header.Grandezas.Volts:
                    return StringLocalizavel("UNIDADE_Volts");
                case Header.Grandezas.Amperes:
                    return StringLocalizavel("UNIDADE_Amperes");
                case Header.Grandezas.Watts:
                    return StringLocalizavel("UNIDADE_Watts");
                case Header.Grandezas.Hertz:
                    return StringLocalizavel("UNIDADE_Hertz");
                case Header.Grandezas.PerCent:
                    return StringLocalizavel("UNIDADE_PerCent");
                case Header.Grandezas.WattHour:
                    return StringLocalizavel("UNIDADE_WattHora");
                case Header.Grandezas.PerUnit:
                    return StringLocalizavel("UNIDADE_PerUnit");
                default:
                    return string.Empty;
            }
        }

        public static System.Drawing.Bitmap BuildBitmap(byte[] imgData)
        {

            if (imgData == null)
            {
                return (null);
            }
            // Image.FromStream needs its stream to stay open for the lifetime of the image, so the
            // pixels are copied into a new Bitmap, which lets both the stream and the source image
            // be disposed here. Data that is not a valid image makes FromStream throw
            // ArgumentException.
            using (MemoryStream stream = new MemoryStream(imgData))
            {
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(stream))
                {
                    return new System.Drawing.Bitmap(img);
                }
            }
        }

        /// <summary>
        /// Abre uma janela de OpenFileDialog, pedindo a localização do arquivo
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        internal static string LoadFile(string title)
        {
            PowerOpenDialog dialog = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.BLB, title, false);

            // A cancelled dialog or a null result gives null instead of a file name.
            if (dialog.Execute.GetValueOrDefault())
            {
                return dialog.FileName;
            }
            else
            {
                return null;
            }
        }
        internal static bool IsPortValid(int port)
        {
            // Accepts 1 to 65535; port 0 is rejected.
            return (port > 0 && port < 65536);
        }

        /// <summary>
        /// Verifica se o equipamento responde, publicando o status de erro em caso de falha
        /// </summary>
        internal static bool IsAlive(Core.Meter eq)
        {
            try
            {
                // Families in this list, and any meter on ModbusTCP, are treated as alive without
                // sending a request. The others must answer GetExceptionFlags at their protocol
                // address, passed as a byte.
                if (eq.EquipFamily != EquipmentUtils.OptisenseOSP && eq.EquipFamily != EquipmentUtils.PM210 && eq.EquipFamily != EquipmentUtils.Shark200 && eq.EquipFamily != EquipmentUtils.ION7650 &&
                    eq.EquipFamily != EquipmentUtils.SEL751 && eq.EquipFamily != EquipmentUtils.M150 && eq.EquipFamily != EquipmentUtils.T160 && eq.EquipFamily != EquipmentUtils.T160p &&
                    eq.EquipFamily != EquipmentUtils.T161p && eq.EquipFamily != EquipmentUtils.M050 && !(eq.Protocol is ModbusTCP))
                {
                    eq.RunFunction("GetExceptionFlags", new object[] { (byte)eq.Protocol.Address });
                }
                return true;
            }
            catch (Exception ex)
            {
                if (ex is ModbusException ||
                    ex is System.TimeoutException ||
                    ex is SerialPortException ||
                    ex is EthernetException ||
                    ex is UnauthorizedAccessException ||
                    ex is PnPAL.Physical.PhysicalLayerException)
                {
                    ErrorStatus status = new ErrorStatus();
                    // A ModbusException maps to ModbusError, a TimeoutException maps to Timeout,
                    // and every other type in this group maps to CommunicationError.
                    ErrorCodes.Error error = ex is ModbusException ? ErrorCodes.Error.ModbusError : (ex is System.TimeoutException ? ErrorCodes.Error.Timeout : ErrorCodes.Error.CommunicationError);
                    status.ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.EquipmentList, ErrorCodes.Operations.ConnectEquip, error, ErrorStatus.ErrorSeverity.Expected);
                    ShowErrorModbus(ex, status);
                    return false;
                }

                // Reached only for an IOException that is not one of the types handled above,
                // because that group is tested first.
                if (ex is IOException)
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = @"EXCEPTION_IOexception",
                        Description = @"EXCEPTION_IOexception",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.EquipmentList, ErrorCodes.Operations.LoadDefinition, ErrorCodes.Error.IOError, ErrorStatus.ErrorSeverity.Expected)
                    };
                    return false;
                }

                // Covers errors such as an operation on a port that is not open.
                if (ex is InvalidOperationException)
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = @"ERROR_PortClosed",
                        Description = @"MENSAGEM_PortClosed",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Online, ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.NullReference, ErrorStatus.ErrorSeverity.Expected)
                    };
                    return false;
                }

                // Any other exception is rethrown with its original stack trace, so the caller
                // sees failures that are not communication errors.
                throw;
            }
        }

        /// <summary>
        /// Indica se o equipamento é um PQ700 G5, pela família e versão de firmware
        /// </summary>
        public static bool IsPQ700G5(Core.Meter equip)
        {
            // Only the first character of the firmware string is parsed: "3.1.0" gives 3 and
            // counts as G5, while "2.9" does not. A first character that is not a digit makes
            // int.Parse throw FormatException.
            if (equip.EquipFamily == EquipmentUtils.PQ700 && !string.IsNullOrEmpty(equip.EquipmentData.equipDef.Firmware))
            {
                return int.Parse(equip.EquipmentData.equipDef.Firmware.First().ToString()) >= 3;
            }
            return false;
        }


        public static bool IsIPValid(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            var res = text.Split('.').ToList();
            if (res.Count != 4)
            {
                return false;
            }

            int[] arr = new int[4];
            for (int i = 0; i < res.Count; i++)
            {
                int part;
                // int.TryParse allows surrounding whitespace, a leading sign and leading zeros, so
                // " 1", "+1" and "01" are all accepted as octets.
                if (!int.TryParse(res[i], out part))
                {
                    return false;
                }
                arr[i] = part;
                if (arr[i] <0 || arr[i] > 255)
                {
                    return false;
                }
            }
            return true;
        }

        [Obfuscation(Feature = "renaming")]
        public static bool Check(Core.Meter equipment)
        {
            // Uses the default register names R_key and R_hole.
            return Check(equipment, "R_key", "R_hole");
        }

        [Obfuscation(Feature = "renaming")]
        public static bool Check(Core.Meter equipment, string Key, string Hole)
        {
            try
            {
                // Reads the Key register and, when it holds a value, passes it through Decrypt and
                // writes the result to the Hole register. A null value gives false, and any
                // exception, such as a name missing from Registers or a failed device access, also
                // gives false.
                equipment.Registers[Key].Invalidate();
                int? Temp = equipment.Registers[Key].Value;
                if (Temp.HasValue)
                {
                    equipment.Registers[Hole].Invalidate();
                    equipment.Registers[Hole].Value = Decrypt(Temp.Value);
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Decrypt - Algorithm RC4 Encryption Method in C#
        /// </summary>
        /// <param name="TokenValue">The token value to decrypt</param>
        /// <returns></returns>
        [Obfuscation(Feature = "virtualization", Exclude = false)]
        static int Decrypt(int TokenValue)
        {
            int sum = 0;
            byte[] key = Encoding.ASCII.GetBytes("RC4_KEY_PLACEHOLDER");

            // Splits the token into four bytes, most significant first, then reverses them into
            // least-significant-first order; for example 0x01020304 becomes {04, 03, 02, 01}.
            byte[] Data = new byte[4] { (byte)((TokenValue >> 24) & 0xFF), (byte)((TokenValue >> 16) & 0xFF), (byte)((TokenValue >> 8) & 0xFF), (byte)((TokenValue) & 0xFF) };
            Data = Data.Reverse().ToArray();

            int j = 0;
            byte z;
            // The RC4 state starts as the identity permutation 0 to 255.
            byte[] sbox = (from o in Enumerable.Range(0, 256)
                           select (byte)o)
                           .ToArray();

            // RC4 key scheduling: each position is swapped with an index mixed from the key bytes,
            // which repeat cyclically through i % key.Length.
            for (int i = 0; i < 256; i++)
            {
                j = (j + sbox[i] + key[i % key.Length]) % 256;
                z = sbox[i];
                sbox[i] = sbox[j];
                sbox[j] = z;
            }

            int q = 0, w = 0;
            List<char> decrpt = new List<char>();

            // RC4 keystream: each data byte is XORed with the next keystream byte, which keeps
            // each result within 0 to 255.
            foreach (byte c in Data)
            {
                q = (q + 1) % 256;
                w = (w + sbox[q]) % 256;
                z = sbox[q];
                sbox[q] = sbox[w];
                sbox[w] = z;
                decrpt.Add((char)(c ^ sbox[(sbox[q] + sbox[w]) % 256]));
            }

            int pwr = 0;
            foreach (char c in decrpt)
            {
                // Rebuilds the integer with the first byte least significant, the same order the
                // token was split in. For example, results {0x10, 0x20, 0x30, 0x40} give
                // 0x40302010.
                sum += c * (int)(Math.Pow(256, pwr++)); //char = 2 bytes
            }
            return sum;
        }

       

        public static void Localizar(CultureInfo culture)
        {
            // Updates the docking library's language and then refreshes the values of localized
            // bindings.
            AvalonDock.AvalonDockDictionary.SetLanguage(culture.Name);
            LocalizationManager.UpdateValues();
        }

        /// <summary>
        /// Mostra uma caixa de alerta, com certos dados à serem exibidos
        /// </summary>
        /// <param name="localizableMessage"></param>
        internal static void ShowInfo(string localizableMessage)
        {
            // Same pattern as ShowError, with the localized warning title and an information icon.
            MessageBox.Show(StringLocalizavel(localizableMessage), StringLocalizavel("EXCECAO_Aviso"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Cria uma lista de inteiros, baseado num range(int-int)
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static List<int> SelectRange(string range)
        {
            if (string.IsNullOrEmpty(range))
            {
                return null;
            }
            // Accepts commas and semicolons as separators; for example "1,3-5;9" gives
            // {1,3,4,5,9}.
            var temp = range.Split(new char[] { ',', ';' }).ToList();
            if (temp.Count == 0)
            {
                return null;
            }

            List<int> selectRange = new List<int>();
            foreach (var item in temp)
            {
                var toproc = item.Split('-');
                // A single token must parse as an integer. An empty token, as in "1,,2" or a
                // trailing comma, makes the whole call return null.
                if (toproc.Count() == 1)
                {
                    int id;
                    if (int.TryParse(toproc[0], out id))
                    {
                        selectRange.Add(id);
                        continue;
                    }
                    return null;
                }
                else if (toproc.Count() == 2)
                {
                    int idLow, idHigh;
                    // A range needs low not above high, so "5-3" returns null. A leading minus
                    // splits into an empty first part, so "-2" also returns null.
                    if (int.TryParse(toproc[0], out idLow) && int.TryParse(toproc[1], out idHigh) && idHigh >= idLow)
                    {
                        for (int i = idLow; i <= idHigh; i++)
                        {
                            selectRange.Add(i);
                        }
                        continue;
                    }
                    return null;
                }
                else
                {
                    return null;
                }
            }

            if (selectRange.Count > 0)
            {
                // Duplicates are removed and the list is sorted, so "3,1,3" gives {1,3}.
                return selectRange.Distinct().OrderBy(x => x).ToList();
            }

            return null;
        }

        #region GetLogRecording
        [Obfuscation(Feature = "renaming")]
        public static ILogRecording GetLogRecording( Core.Meter Equipment )
        {
            // Requires the Datalog capability and memory that is not disabled; IsMemoryDisabled
            // reads the datalog settings XML on every call. Families not listed get null, and so
            // does a meter without datalog.
            if (Equipment.HasCapability(EquipmentCapability.Datalog) && !Utils.IsMemoryDisabled(Equipment))
            {
                switch (Equipment.EquipFamily)
                {
                    case EquipmentUtils.M100:
                        return new M200LogRecording(Equipment);

                    case EquipmentUtils.M200:
                    case EquipmentUtils.M300:
                    case EquipmentUtils.L300:
                    case EquipmentUtils.L600:
                    case EquipmentUtils.C300:
                        return new M200LogRecording(Equipment);

                    case EquipmentUtils.T500_2:
                    case EquipmentUtils.M500:
                        return new M500LogRecording(Equipment);

                    case EquipmentUtils.P300_2:
                    case EquipmentUtils.P600_2:
                    case EquipmentUtils.PQ600:
                    case EquipmentUtils.PQ300:
                    case EquipmentUtils.P700:
                    case EquipmentUtils.MQ700:
                    case EquipmentUtils.PQ700:
                    case EquipmentUtils.PQA700:
                        return new DorroVik.tools.log.sockets.recordcontrol.PQA700G5LogRecording(Equipment);
                    
                    case EquipmentUtils.SMCM:
                    case EquipmentUtils.P300:
                    case EquipmentUtils.P600:
                        return new P600LogRecording(Equipment);
                    
                    case EquipmentUtils.Shark200:
                        return new SharkLogRecording(Equipment);

                    default:
                        return null;
                }
            }
            return null;
        }

        #endregion

        internal static string CorrectFilename(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            // Drops path and wildcard characters by splitting on them and joining the pieces; for
            // example "a/b:c?.txt" becomes "abc.txt". Other characters are kept.
            return string.Join(string.Empty, fileName.Split('/', '\\', ':', '?', '*', '|', '<', '>', '"'));
        }

        /// <summary>
        /// Localiza o Label baseado no nome do arquivo local
        /// </summary>
        /// <param name="headerName">Nome do header a ser processado</param>
        /// <param name="headerLabel">Label atual</param>
        /// <returns>Processamento do Label</returns>
        internal static string LocalizeHeader(string headerName, string headerLabel)
        {
            // Wraps the name and label in a temporary Header so that the shared lookup below
            // applies.
            return LocalizeHeader(new Log.Header() { Name = headerName, Label = headerLabel });
        }

        #region Localize Headers Definitions
        /// <summary>
        /// Culture code to a map from header name to translated text, loaded once from the embedded
        /// CSV.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> LocalizedHeaders = null;
        public static string LocalizeHeader(Log.Header header)
        {
            if (LocalizedHeaders == null)
            {
                Assembly thisAssembly = Assembly.GetExecutingAssembly();
                LocalizedHeaders = new Dictionary<string, Dictionary<string, string>>();
                //Carrega o arquivo de tradução
                string sourceName = "DorroVik.Properties.Quantities.csv";
                using (Stream resFilestream = thisAssembly.GetManifestResourceStream(sourceName))
                {
                    using (StreamReader reader = new StreamReader(resFilestream))
                    {
                        // The first CSV line names the cultures from its second column on, and its
                        // first column is ignored. Each later line holds a header name in column 0
                        // and its text for each culture. For example, "Name;pt-BR;en-US" followed
                        // by "tsNow;Data;Time" gives LocalizedHeaders["en-US"]["tsNow"] = "Time".
                        string[] headerStr = reader.ReadLine().Split(';');
                        string[] localizationStr = new string[headerStr.Count() - 1];
                        //Cria o dicionario principal de tradução e sua ordenação
                        for (int i = 1; i < headerStr.Count(); i++)
                        {
                            localizationStr[i - 1] = headerStr[i];
                            LocalizedHeaders.Add(headerStr[i], new Dictionary<string, string>());
                        }

                        while (!reader.EndOfStream)
                        {
                            //Coloca as traduções no dicionario principal
                            string[] mapping = reader.ReadLine().Split(';');
                            for (int i = 1; i < mapping.Count(); i++)
                            {
                                // A header name repeated in the CSV makes Add throw
                                // ArgumentException, and a row with more columns than the first
                                // line throws IndexOutOfRangeException.
                                LocalizedHeaders[localizationStr[i - 1]].Add(mapping[0], mapping[i]);
                            }
                        }
                    }
                }
            }

            string lang = CultureInfo.CurrentCulture.Name;
            // Keeps the last five characters of the culture name, so "pt-BR" stays "pt-BR" while
            // "sr-Latn-RS" becomes "tn-RS". A name shorter than five characters throws
            // ArgumentOutOfRangeException, and a code that has no CSV column makes the next
            // indexer throw KeyNotFoundException.
            string lg = lang.Substring(lang.Length - 5, 5);

            if (LocalizedHeaders[lg].ContainsKey(header.Name))
            {
                return LocalizedHeaders[lg][header.Name];
            }

            // With no translation, the header keeps the label it already had.
            return header.Label;
        }
        #endregion


        internal static bool IsWaveform(DorroVik.Data.ObservationType type)
        {
            // Tested as bit flags, so a combined type that includes every bit of Waveform also
            // matches.
            return (type & Data.ObservationType.Waveform) == Data.ObservationType.Waveform;
        }

        internal static bool IsDisturbance(DorroVik.Data.ObservationType type)
        {
            // True when type contains any of these seven flags; the same bit test is applied to
            // each.
            return (type & Data.ObservationType.Disturbances) == Data.ObservationType.Disturbances ||
                    (type & Data.ObservationType.Cycle) == Data.ObservationType.Cycle ||
                    (type & Data.ObservationType.Inrush) == Data.ObservationType.Inrush ||
                    (type & Data.ObservationType.Waveform) == Data.ObservationType.Waveform ||
                    (type & Data.ObservationType.MainsSignalling200ms) == Data.ObservationType.MainsSignalling200ms ||
                    (type & Data.ObservationType.MainsSignalling3s) == Data.ObservationType.MainsSignalling3s ||
                    (type & Data.ObservationType.Rvc) == Data.ObservationType.Rvc;
        }

        /// <summary>
        /// Em aparelhos mais antigos existia algo chamado memory disable, que impedia que
        /// a memoria massa do equipamento pudesse ser usada. Esse flag é relacionado a um\
        /// registro no modebus. Porem pode mudar do modo mais antigo para o mais novo.
        /// Por exemplo o M200 no modo mais novo, com memoria embarcada, esse registro é o
        /// 30108 e o bit que determina o disabled é o 19 invertido. Ou seja 0 corresponde
        /// a memoria disabled
        /// No modebus antigo o flag é 1134.  
        /// </summary>
        /// <returns></returns>
        internal static bool IsMemoryDisabled(DorroVik.Core.Meter equip)
        {
            // Deserializes the datalog settings file on each call. A check register named in the
            // settings and present on the meter takes precedence: a false value there means
            // disabled. Otherwise DisableMassMemory decides, with null counting as enabled.
            if (equip.HasCapability(EquipmentCapability.Datalog))
            {
                Log.LogSettings LogSetts = LoadXMLFile.GetDeserializedXML(equip.GetCapabilityFullPath(EquipmentCapability.Datalog), typeof(LogSettings)) as Log.LogSettings;
                if (!string.IsNullOrEmpty(LogSetts.CheckDatalog) && equip.Registers.ContainsKey(LogSetts.CheckDatalog))
                {
                    return !equip.Registers[LogSetts.CheckDatalog].Value.HexToBool();
                }

                return LogSetts.DisableMassMemory ?? false;
            }
            return false;
        }

        internal static int[] ParseIntRange(string input)
        {
            // Splits only on commas and skips invalid tokens instead of failing. Duplicates are
            // dropped in first-seen order with no sorting, so "5,1-3,2,x" gives {5,1,2,3}. Empty
            // input gives an empty array.
            var inputRanges = input.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            List<int> result = new List<int>();
            foreach (var range in inputRanges)
            {
                // RemoveEmptyEntries makes "-2" read as 2, and "1-3-9" uses only the first two
                // numbers, giving 1 to 3.
                var values = range.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                if (values.Length == 1)
                {
                    int val;
                    if (int.TryParse(values[0], out val) && !result.Contains(val))
                    {
                        result.Add(val);
                    }
                }
                else if (values.Length > 1)
                {
                    var firstValueStr = values[0];
                    var lastValueStr = values[1];

                    int firstValue;
                    int lastValue;

                    if (int.TryParse(firstValueStr, out firstValue) && int.TryParse(lastValueStr, out lastValue) && lastValue >= firstValue)
                    {
                        foreach (var i in Enumerable.Range(firstValue, lastValue - firstValue + 1))
                        {
                            if (!result.Contains(i))
                            {
                                result.Add(i);
                            }
                        }
                    }
                }
            }

            return result.ToArray();
        }

        #region DateTime

        /// <summary>
        /// Trunca o milissegundo da data, usado para pesquisa em banco onde se leva em consideração esse milissegundo
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime TruncateMillisecond(this DateTime date)
        {
            // Drops everything below one second, microsecond ticks included, and keeps the
            // original Kind.
            return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Kind);
        }


        #region ObjectToDateTime
        public static List<DateTime> ConvertObjectsToDateTime(this List<object> list)
        {
            List<DateTime> convertedList = new List<DateTime>();
            if (list.Any() == false)
                return convertedList;
            // Convert.ToDateTime turns null into DateTime.MinValue and parses strings with the
            // current culture; a value that is neither throws.
            list.ForEach(x => convertedList.Add(Convert.ToDateTime(x)));

            return convertedList;
        }
        #endregion

        #region First and last and millisecond

        /// <summary>
        /// Retorna o millisegundo menor e mais próximo do fornecido
        /// </summary>
        /// <param name="millisecond"></param>
        /// <returns></returns>
        private static int GetMillisecondRange(int millisecond)
        {
            // Maps a millisecond to the start of its 200 ms slot. For example, 250 gives 200 and
            // 900 gives 800, while 100 reaches the lower else branch and gives 0.
            if (millisecond >= 768 && millisecond <= 967)
                return 800;
            if (millisecond >= 968 && millisecond <= 167)
                return 0;
            if (millisecond >= 168 && millisecond <= 367)
                return 200;
            if (millisecond >= 368 && millisecond <= 567)
                return 400;
            if (millisecond >= 568 && millisecond <= 767)
                return 600;

            if (millisecond >= 200)
            {
                if (millisecond >= 200 && millisecond < 400)
                    return 200;
                else if (millisecond >= 400 && millisecond < 600)
                    return 400;
                else if (millisecond >= 600 && millisecond < 800)
                    return 600;
            }
            else
            {
                return 0;
            }

            return 800;
        }

        /// <summary>
        /// Retorna o próximo millisegundo
        /// </summary>
        /// <param name="millisecond"></param>
        /// <returns></returns>
        private static int GetNextMillisecond(int millisecond)
        {
            // Steps through the 200 ms slots with wrap-around: 400 gives 600, and 800 gives 0.
            return millisecond >= 800 ? 0 : millisecond + 200;
        }

        private static int GetPrevMillisecond(int millisecond)
        {
            // Steps backward with wrap-around: 600 gives 400, and 100 gives 800.
            return millisecond < 200 ? 800 : millisecond - 200;
        }

        private static int GetClosestMsRange(int millisecond)
        {
            // Picks the nearer slot boundary, counting the next boundary after 800 as 1000 for the
            // distance. For example, 850 gives 800 (50 against 150), while 950 gives 1000, which
            // is reported as 0, so the caller must add the extra second. A tie, such as 300, goes
            // to the upper boundary 400.
            int min = GetMillisecondRange(millisecond);
            int max = GetNextMillisecond(min);
            if (max == 0)
                max = 1000;
            int dMin = Math.Abs(min - millisecond);
            int dMax = Math.Abs(max - millisecond);

            if (max == 1000)
                max = 0;
            if (dMin < dMax)
            {
                return min;
            }
            else
            {
                return max;
            }
        }
        #endregion

        #endregion

        #region Headers

        /// <summary>
        /// Time headers are recognized by unit alone, whatever their name.
        /// </summary>
        public static bool IsHeaderOfTime(this Log.Header h)
        {
            return h.QuantityUnit == tagquantityunits.ID_QU_TIMESTAMP;
        }

        /// <summary>
        /// By operator precedence, the result is true when the name is not tsNow and the prefix is
        /// milli, or when the prefix is micro, whatever the name.
        /// </summary>
        public static bool IsHeaderOfTimePrecision(this Log.Header h)
        {
            //pula o TS
            if (h.Name != NomeHeaderData && (h.GreekPrefix == taghintgreekprefix.ID_GREEK_MILLI) || (h.GreekPrefix == taghintgreekprefix.ID_GREEK_MICRO))
            {
                return true;
            }
            return false;
        }

        public static bool IsHeaderOfValidity(this Log.Header h)
        {
            return h.PhysicalType == tagphysicaltype.ID_PHYS_TYPE_BOOLEAN4;
        }

        public static bool IsHeaderOfFloat(this Log.Header h)
        {
            return h.PhysicalType == tagphysicaltype.ID_PHYS_TYPE_REAL4;
        }

        public static bool IsHeaderOfPFCharacteristic(this Log.Header h)
        {
            // Selects four-byte integer value-log headers with no unit, on phase AN, BN, CN or
            // total, with characteristic none or DF vector. It excludes the first code that
            // IsHeaderOfPhase matches, so that header is never classed here.
            if (h.PhysicalType == tagphysicaltype.ID_PHYS_TYPE_INTEGER4 &&
                (h.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_NONE || h.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_DF_VECTOR) &&
                h.QuantityType == tagquantitytype.ID_QT_VALUELOG &&
                h.QuantityUnit == tagquantityunits.ID_QU_NONE &&
                (h.Phase == tagphase.ID_PHASE_AN || h.Phase == tagphase.ID_PHASE_BN || h.Phase == tagphase.ID_PHASE_CN || h.Phase == tagphase.ID_PHASE_TOTAL) &&
                h.HexValue != 677329798122582UL
                )
            {
                return true;
            }
            return false;
        }
        public static bool IsHeaderOfPhase(this Log.Header h)
        {
            // Matches a fixed set of nine header codes; add new codes here when another phase
            // header must be recognized.
            return h.HexValue == 677329798122582UL ||
                   h.HexValue == 588984831446UL ||
                   h.HexValue == 584689864150UL ||
                   h.HexValue == 123459408711126UL ||
                   h.HexValue == 123455113743830UL ||
                   h.HexValue == 132255501733334UL ||
                   h.HexValue == 132251206766038UL ||
                   h.HexValue == 34930380118UL ||
                   h.HexValue == 39225347414UL;
        }
        public static bool IsHeaderOfDisturbanceType(this Log.Header h)
        {
            return h.HexValue == 570643286UL;
        }

        public static bool IsHeaderOfDisturbancePhase(this Log.Header h)
        {
            return h.HexValue == 570641494UL ||
                   h.HexValue == 562950524062806UL;
        }

        public static bool IsHeaderOfDisturbanceDurationType(this Log.Header h)
        {
            // Matches a fixed set of fifteen header codes.
            return h.HexValue == 8891152944192UL ||
                   h.HexValue == 17687245966400UL ||
                   h.HexValue == 26483338988608UL ||
                   h.HexValue == 8891152944576UL ||
                   h.HexValue == 17687245966784UL ||
                   h.HexValue == 26483338988992UL ||
                   h.HexValue == 8891152944000UL ||
                   h.HexValue == 17687245966208UL ||
                   h.HexValue == 26483338988416UL ||
                   h.HexValue == 8891152943296UL ||
                   h.HexValue == 17687245965504UL ||
                   h.HexValue == 26483338987712UL ||
                   h.HexValue == 8891152943616UL ||
                   h.HexValue == 17687245965824UL ||
                   h.HexValue == 26483338988032UL;
        }

        public static bool IsHeaderOfIOType(this Log.Header h)
        {
            return h.HexValue == 95059923776UL;
        }

        public static bool IsHeaderOfIOState(this Log.Header h)
        {
            return h.HexValue == 95026369344UL;
        }

        #endregion

        #region Records
        public static IEnumerable<object> SelectColumn(this List<LogRecord> records, int position)
        {
            // Lazily reads the value at position from each record's Data, so an out-of-range
            // position throws only when the sequence is enumerated.
            return records.Select(x => x.Data[position]);
        }

        public static object Max(this List<LogRecord> records, int position)
        {
            // Generic Max on objects uses the default comparer, so the values must be mutually
            // comparable. Nulls are skipped, and an empty list gives null.
            return records.SelectColumn(position).Max();
        }

        public static object Min(this List<LogRecord> records, int position)
        {
            return records.SelectColumn(position).Min();
        }

        public static float Average(this List<LogRecord> records, int position)
        {
            // The cast unboxes, so each value must be a boxed float; a boxed double or int throws
            // InvalidCastException. Average of an empty list throws InvalidOperationException,
            // while Sum gives 0.
            return records.SelectColumn(position).Select(x => (float)x).Average();
        }

        public static float Sum(this List<LogRecord> records, int position)
        {
            return records.SelectColumn(position).Select(x => (float)x).Sum();
        }

        public static object Last(this List<LogRecord> records, int position)
        {
            // Returns the column value of the final record; an empty list throws
            // InvalidOperationException.
            return records.Last().Data[position];
        }
        #endregion

        #region Observation
        public static Func<Data.ObservationBase, bool> RegularObservationPredicate()
        {
            // Uses exact equality, unlike the bit tests in IsDisturbance, so a combined flag value
            // never matches. Measures3s is included here although dicTableType has no entry for
            // it.
            return x => x.ObservationType == Data.ObservationType.Flicker ||
                            x.ObservationType == Data.ObservationType.Harmonics ||
                            x.ObservationType == Data.ObservationType.Interharmonics ||
                            x.ObservationType == Data.ObservationType.Measures ||
                            x.ObservationType == Data.ObservationType.Unbalance ||
                            x.ObservationType == Data.ObservationType.Measures3s;
        }
        #endregion

        #region Enums
        /// <summary>
        /// Gets all individual values from an enum
        /// </summary>
        public static IEnumerable<Enum> GetFlags(this Enum value)
        {
            // Decomposes value using every declared member, so a combined member such as AB can be
            // returned as one item.
            return value.GetFlags(Enum.GetValues(value.GetType()).Cast<Enum>().ToArray());
        }

        /// <summary>
        /// Gets all individual values from an enum without combination values
        /// </summary>
        public static IEnumerable<Enum> GetIndividualFlags(this Enum value)
        {
            // Decomposes using only the single-bit members, so combined members are never
            // returned.
            return value.GetFlags(GetFlagValues(value.GetType()).ToArray());
        }

        /// <summary>
        /// Walks the values from last to first, and Enum.GetValues sorts them by unsigned
        /// magnitude. Each mask fully contained in the remaining bits is taken and subtracted. With
        /// None=0, A=1, B=2, AB=3 and C=4, the value 7 takes C and then AB, and the result comes
        /// out ascending as AB, C.
        /// </summary>
        private static IEnumerable<Enum> GetFlags(this Enum value, Enum[] values)
        {
            ulong bits = Convert.ToUInt64(value);
            List<Enum> results = new List<Enum>();
            for (int i = values.Length - 1; i >= 0; i--)
            {
                ulong mask = Convert.ToUInt64(values[i]);
                // A zero mask at index 0 always satisfies the bit test, so it is skipped here.
                if (i == 0 && mask == 0L)
                    break;
                if ((bits & mask) == mask)
                {
                    results.Add(values[i]);
                    bits -= mask;
                }
            }
            // Leftover bits mean part of the value matches no declared member, and the whole
            // result becomes empty.
            if (bits != 0L) //There was flag not in values (coincidence of finalize in 0xFFFF or 0xFFFFFFFF)
                return Enumerable.Empty<Enum>();
            if (Convert.ToUInt64(value) != 0L) //If have 0x0, returns nothing
                return results.Reverse<Enum>();
            // A zero value returns the zero member only when one exists and was included; through
            // GetIndividualFlags, zero is never included, so the result is empty.
            if (bits == Convert.ToUInt64(value) && values.Length > 0 && Convert.ToUInt64(values[0]) == 0L)
                return values.Take(1); //Only 0x0?
            return Enumerable.Empty<Enum>();
        }

        private static IEnumerable<Enum> GetFlagValues(Type enumType)
        {
            // Yields the members that are powers of two. flag only grows, which works because
            // GetValues returns the members in ascending order. For 1, 2, 3 and 4, the value 3
            // moves flag to 4 and is skipped, and then 4 matches.
            ulong flag = 0x1;
            foreach (var value in Enum.GetValues(enumType).Cast<Enum>())
            {
                ulong bits = Convert.ToUInt64(value);
                if (bits == 0L)
                    continue; //Will be a blank value (no flags)
                while (flag < bits) flag <<= 1;
                if (flag == bits)
                    yield return value;
            }
        }
        #endregion

        #region DST
        public static DateTime AdjustToDst(this DateTime timestamp, bool isDst)
        {
            if (isDst)
            {
                // Adds one hour when isDst is true; otherwise the timestamp is returned unchanged.
                return timestamp.AddHours(1);
            }

            return timestamp;
        }

        public static bool IsDayLightSavingTime(string value)
        {
            // Any non-blank text other than exactly "No" or "Não" counts as daylight saving, so
            // the comparison is case-sensitive and "no" returns true.
            if (!string.IsNullOrWhiteSpace(value) && value != "No" && value != "Não")
            {
                return true;
            }

            return false;
        }

        #endregion

        #region Usuario ADM ou Admin

        public static bool IsAdmin()
        {
            // pega valor da variavel de ambiente do usuario
            // verifica se é pertencente aos Administradores
            WindowsPrincipal principle = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            // Under UAC, a member of Administrators running without elevation has a filtered
            // token, and IsInRole returns false for it.
            return principle.IsInRole(WindowsBuiltInRole.Administrator);
        }

        #endregion

        #region LocalePT-es
        public static bool IsCultureAlreadyRegistered(string lang)
        {
            //Returns true if the culture is registered
            //The built-in cultureinfo creation returns always euqal to or greater than two letter cultures
            try
            {
                // Returns false when the CultureInfo constructor throws, for example with
                // CultureNotFoundException.
                CultureInfo x = new CultureInfo(lang);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool RegisterCulture(string theme, string language, string country)
        {
            //This creates the Language that we're going to register
            CultureAndRegionInfoBuilder cib;
            // The new culture name joins theme and language, then a hyphen and country; for
            // example theme "x", language "pt" and country "BR" give "xpt-BR".
            cib = new CultureAndRegionInfoBuilder(theme + language + "-" + country, CultureAndRegionModifiers.None);

            //This creates the culture for use when the required paramaters extend the base On the builder site it is known as cultureinfo (as opposed to LCID info mention in the VB6 LCID API.)
            CultureInfo ci = new CultureInfo(language + "-" + country);
            // The CultureInfo and RegionInfo constructors run outside the try, so an unknown
            // language or country throws to the caller.
            cib.LoadDataFromCultureInfo(ci);

            //This line creates the country and passes it to our new class. We instantiate a new Region Info (RegInfo) using the abbreviated UK. The Load from RegInfo is typically the formatting for numbers/currency and dates (i.e. the numeric vars, not the string vars)
            RegionInfo ri = new RegionInfo(country);
            cib.LoadDataFromRegionInfo(ri);

            try
            {
                // Register needs administrative rights, and a denial returns false. Any other
                // exception is swallowed and the method still returns true; this includes the
                // InvalidOperationException that Register raises for a culture already registered.
                cib.Register();
            }
            catch (UnauthorizedAccessException) //Requires MsCultureAccessLevelAllowed
            {
                return false;
            }
            catch
            {
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Only the three ProtoMember properties take part in protobuf serialization; Tipo does
        /// not. ToString returns the localized name, which is what lists and combo boxes display.
        /// </summary>
        [Serializable]
        [ProtoContract]
        public class EnumObject
        {
            [ProtoMember(1)]
            public string NomeEnumeracao { get; set; }

            [ProtoMember(2)]
            public string NomeLocalizacao { get; set; }

            [ProtoMember(3)]
            public UInt32 Valor { get; set; }

            public Type Tipo { get; set; }

            public override string ToString()
            {
                return NomeLocalizacao;
            }
        }

        public class CollectionToBoolConverter : System.Windows.Data.IValueConverter
        {

            public object Convert(object value, System.Type targetType, object parameter,System.Globalization.CultureInfo culture)
            {
                // The value must be an ICollection; null makes the Count access throw
                // NullReferenceException.
                ICollection c = (ICollection)value;
                return (c.Count > 0);
            }

            public object ConvertBack(object value, System.Type targetType, object parameter,System.Globalization.CultureInfo culture)
            {
                return null; // Not yet needed
            }
        }

        public class ImageResourceConverter : System.Windows.Data.IValueConverter
        {
            [System.Runtime.InteropServices.DllImport("gdi32")]
            private static extern int DeleteObject(IntPtr o);

            public static ImageSource FromBitmapToImgSource(Bitmap bitmap)
            {
                // GetHbitmap creates a GDI object that is not released automatically; the finally
                // block frees it even when the conversion throws.
                IntPtr hBitmap = bitmap.GetHbitmap();
                BitmapSource ret = null;
                try
                {
                    ret = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally { DeleteObject(hBitmap); }

                return ret;
            }

            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // A value that is not a Bitmap becomes null, and GetHbitmap then throws.
                return new System.Windows.Controls.Image() { Source = FromBitmapToImgSource(value as Bitmap) };
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new System.NotImplementedException();
            }
        }

        public class BooleanWarningImageConverter : IValueConverter
        {
            /// <summary>
            /// One static image is shared by every use of this converter.
            /// </summary>
            private static readonly BitmapImage IMG = new BitmapImage(new Uri("img\\16_exclamation.png", UriKind.Relative));
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                bool bvalue = (bool)value;
                // False shows the warning image, and true shows nothing. Unboxing a null value
                // throws.
                return bvalue ? null : IMG;
            }
            
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        public class ColorToBrushConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The value must be a boxed WPF Color; a System.Drawing color throws
                // InvalidCastException.
                return new SolidColorBrush((System.Windows.Media.Color)value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return (value as SolidColorBrush).Color;
            }
        }

        public class BoolToImageConverter : IValueConverter
        {
            private static readonly BitmapImage FALSE_IMG = new BitmapImage(new Uri("img\\16_exclamation.png", UriKind.Relative));
            private static readonly BitmapImage TRUE_IMG = new BitmapImage(new Uri("img\\16_accept.png", UriKind.Relative));

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                bool bvalue = (bool)value;
                return bvalue ? TRUE_IMG : FALSE_IMG;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        public class RecordValidationVoltageConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Acts only when bound to a DataGridCell with a uint target; every other case
                // gives 0.
                if (value.GetType() == typeof(DataGridCell) && targetType == typeof(uint))
                {
                    DataGridCell theCell = (DataGridCell)value;
                    // Uses the column's DisplayIndex to index the row's ItemArray, so the value
                    // read follows the column's current display position.
                    int columnIndex = theCell.Column.DisplayIndex;
                    ContentPresenter presenter = (ContentPresenter)theCell.Content;
                    if ((presenter.Content != null) && (presenter.Content.GetType() == typeof(DataRowView)))
                    {
                        DataRowView theDataRow = (DataRowView)presenter.Content;
                        object cellContent = theDataRow.Row.ItemArray[columnIndex];
                        // Null and DBNull give 0; any other content must be an EnumObject, whose
                        // Valor is returned, or the cast throws.
                        return (cellContent == null) || (cellContent.GetType() == typeof(DBNull)) ? default(uint) : ((EnumObject)cellContent).Valor;
                    }
                    else
                    {
                        return default(uint);
                    }
                }
                else
                {
                    return default(uint);
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        public class BooleanToVisibilityConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Null counts as false, and the result is Collapsed, not Hidden. The parameter
                // inverts only when it is a boxed bool; a XAML ConverterParameter="True" arrives
                // as a string and is ignored.
                bool visible = ((bool?)value).GetValueOrDefault();
                bool? inv = parameter as bool?;
                visible = inv.GetValueOrDefault() ? !visible : visible;
                return visible ? Visibility.Visible : Visibility.Collapsed;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return null;
            }
        }

        public class IsNullVisibilityConverter : IValueConverter
        {

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Visible when the value is not null; a boxed bool true parameter reverses this.
                bool visible = value != null;
                bool? inv = parameter as bool?;
                visible = inv.GetValueOrDefault() ? !visible : visible;
                return visible ? Visibility.Visible : Visibility.Collapsed;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return null;
            }
        }

        public class IsZeroVisibilityConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The value must be a boxed int; a long or a null throws.
                bool visible = (int)value != 0;
                bool? inv = parameter as bool?;
                visible = inv.GetValueOrDefault() ? !visible : visible;
                return visible ? Visibility.Visible : Visibility.Collapsed;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return null;
            }
        }

        public class IsZeroToBoolean : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Same test as IsZeroVisibilityConverter, returning a bool for IsEnabled-style
                // properties.
                bool enable = (int)value != 0;
                bool? inv = parameter as bool?;
                enable = inv.GetValueOrDefault() ? !enable : enable;
                return enable;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return null;
            }
        }

        public class IntegerStringConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Shows a zero-based value one-based: 0 displays as "1", and "1" converts back to
                // 0. Text that is not a number makes int.Parse throw.
                return ((int)value + 1).ToString();
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return int.Parse(value as string) - 1;
            }
        }

        public class IntegerFloatConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Conversion in both directions is done by DataConversionHub.
                return DataConversionHub.FloatToHex((float)value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return DataConversionHub.HexToFloat((int?)value);
            }
        }

        public class DaysInYearToTextConverter : IValueConverter
        {
            static readonly string DateFmtOut = "dd-MMM";
            static readonly string[] possibleInput = new string[] { DateFmtOut, "dd/MM", "d/MM", "dd/M", "d/M", "dd-MM", "d-MM", "dd-M", "d-M" };

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                TimeSpan ts = (TimeSpan)value;
                // The TimeSpan counts days from 1 January of the leap year 2000, so 59 days
                // display as 29-Feb. Fractional days shift the date but are not shown by the
                // format.
                DateTime date = new DateTime(2000, 1, 1);
                date = date.AddDays(ts.TotalDays);
                return culture.TextInfo.ToTitleCase(date.ToString(DateFmtOut, culture));
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                DateTime date;
                // The day is read in 2000, the leap year Convert counts from, so 29-Feb reads too.
                if (DateTime.TryParseExact((value as string) + " 2000", possibleInput.Select(x => x + " yyyy").ToArray(), culture, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal, out date))
                {
                    // DayOfYear is one-based, so 1 March gives 60 days, which Convert maps back to
                    // 1 March. Text that cannot be parsed gives zero, meaning 1 January. In these
                    // formats "/" stands for the culture's date separator.
                    return new TimeSpan(date.DayOfYear - 1, 0, 0, 0);
                }
                else
                {
                    return new TimeSpan(0);
                }
            }
        }

        public class MyBogusConverter : System.Windows.Data.IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Passes the value through unchanged.
                return value;
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new System.NotImplementedException();
            }
        }

        public class BoolToOnOffConverter : System.Windows.Data.IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                bool bValue = (bool)value;
                return bValue ? "ON" : "OFF";
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Only the exact text "ON" converts back to true; "on" gives false, and a value
                // that is not a string throws.
                return (string)value == "ON" ? true : false;
            }
        }

        public class ProtocolToVisibilityConverter : System.Windows.Data.IMultiValueConverter
        {
            public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
            {
                Protocols proto = (Protocols)value[0];
                // Expects value[0] to be the protocol and value[1] the project. The result is
                // visible only when no project is set and the protocol is ModbusRTU; an unset
                // binding value fails the casts.
                return (Project)value[1] != null ? Visibility.Collapsed : (proto == Protocols.ModbusRTU ? Visibility.Visible : Visibility.Collapsed);
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        public class TitleBarByProjectConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                string titulo;
                Project proj = value as Project;
                // With no project, the title is the version alone; with a project, its name
                // follows in parentheses.
                if (value == null)
                {
                    titulo = Publish.VersaoPowerManager;
                }
                else
                {
                    titulo = string.Format("{0} ({1})", Publish.VersaoPowerManager, proj.Name);
                }

                // DS above zero appends the demo notice with the remaining day count.
                if (DorroVik.Properties.Settings.Default.DS > 0)
                {
                    titulo += string.Format(" - {0} - {1} {2}", Utils.StringLocalizavel("LICENCA_VersaoDemonstracao"), DorroVik.Properties.Settings.Default.DS, Utils.StringLocalizavel("LICENCA_DiasRestantes"));
                }

                if (Login.Credentials.IsLoggedIn)
                {
                    // The login display name is preferred, and UserName is used when the name is
                    // empty.
                    if (!string.IsNullOrEmpty(Login.Credentials.Name))
                    {
                        titulo += string.Format(" ({0} {1})", Utils.StringLocalizavel("LOGIN_AutenticadoComo"), Login.Credentials.Name);
                    }
                    else
                    {
                        titulo += string.Format(" ({0} {1})", Utils.StringLocalizavel("LOGIN_AutenticadoComo"), Login.Credentials.UserName);
                    }
                }

                return titulo;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        public class ItemVisibilityThemeConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The parameter takes precedence over the value as the item name. A missing name
                // or one unknown to the theme means Visible.
                string name = (parameter ?? value) as string;
                return name != null && Themes.ThemeLoader.ItemVisibilityTheme.ContainsKey(name) ? Themes.ThemeLoader.ItemVisibilityTheme[name] : Visibility.Visible;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        public class EmbeddedPluginConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // True when the string value is among the theme's embedded plugins.
                return Themes.ThemeLoader.EmbeddedPlugins.Contains(value as string);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        public class IsNullBooleanConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                bool notNull = value != null;
                bool? inv = parameter as bool?;
                // Same null test as IsNullVisibilityConverter, returning a bool instead of a
                // Visibility.
                return inv.GetValueOrDefault() ? !notNull : notNull;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return null;
            }
        }

        public class IsDownloadingConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Negates in both directions, and null counts as false, so it becomes true.
                return !((bool?)value).GetValueOrDefault();
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return !((bool?)value).GetValueOrDefault();
            }
        }

        public class BooleanToConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                bool enable = ((bool?)value).GetValueOrDefault();
                bool? inv = parameter as bool?;
                // Null counts as false, and a boxed bool true parameter inverts the result.
                return inv.GetValueOrDefault() ? !enable : enable;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return null;
            }
        }

        public class InverterBooleanToVisibilityConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Null counts as false and therefore shows the element.
                return ((bool?)value).GetValueOrDefault() ? Visibility.Collapsed : Visibility.Visible;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return null;
            }
        }

        public class BooleanToIntegerConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return ((bool?)value).GetValueOrDefault() ? 1 : 0;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Any value Convert.ToInt64 accepts that is not zero means true, so "2" does too;
                // text that is not numeric throws FormatException.
                return value != null && System.Convert.ToInt64(value) != 0;
            }
        }

        public class IsEqualEnumToVisibilityConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Compares by text, so an enum value matches a XAML string parameter that holds
                // its name. A null on either side gives Collapsed.
                return value != null && parameter != null && value.ToString() == parameter.ToString() ? Visibility.Visible : Visibility.Collapsed;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
    }
}
