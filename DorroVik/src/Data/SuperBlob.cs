/*
 * Holds one saved measurement file in memory: equipment and area details, a list of observations
 * (tables of headers and records), and product-area header values. Loading goes through Open or
 * OpenOtherThread for BinaryFormatter files, or ProtoOpen for protobuf files. ProtoOpen falls back
 * to OpenOtherThread when protobuf parsing fails. Every load path ends by recomputing State and
 * raising the static Opened event, possibly with a null blob. Saving uses ProtoSave, which can
 * first strip hidden rows and columns through ModifyBlob. Older stored versions are upgraded step
 * by step in ValidateBlob before the blob is handed out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Threading;
using DorroVik.Backstage;
using DorroVik.DefEquipamentos;
using DorroVik.Log;
using DorroVik.Properties;
using DorroVik.StatusServices;
using ProtoBuf;
using TimeZoneInfo = DorroVik.Log.TimeZoneInfo;


namespace DorroVik.Data
{
    [Serializable]
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [ProtoContract(SkipConstructor = true)]
    public class SuperBlob : ICloneable
    {
        /// <summary>
        /// Format version written into new blobs; ValidateBlob upgrades any loaded blob whose
        /// Version is below this value.
        /// </summary>
        private const int SuperBlobVersion = 7;

        /// <summary>
        /// Index into Observations of the observation returned by GetCurrentObservation; Select
        /// moves it and falls back to 0 when no match is found.
        /// </summary>
        private int _obsIndex;

        /// <summary>
        /// File path of this blob, set by the open paths, ProtoSave and SaveInfo; SaveInfo reopens
        /// from it, and Clone copies it.
        /// </summary>
        private string _path = string.Empty;

        /// <summary>
        /// Backing field for DataOrigin. It is written directly in the constructors because the
        /// DataOrigin setter rejects the plain EQUIPMENT value.
        /// </summary>
        [ProtoMember(10, IsRequired = true)]
        private DATA_ORIGIN _dataOrigin = DATA_ORIGIN.EQUIPMENT;
        /// <summary>
        /// Restores the blob from the named values that GetObjectData writes, reading the same ten
        /// keys. ExtendedSerialNumber, State and the data origin are not part of this key set.
        /// </summary>
        public SuperBlob(SerializationInfo info, StreamingContext ctxt) {
            Version = (int)info.GetValue(blbPropVersion, typeof(int));
            SoftwareVersion = (string)info.GetValue(blbPropSoftwareVersion, typeof(string));
            Description = (string)info.GetValue(blbPropDescription, typeof(string));
            AreaName = (string)info.GetValue(blbPropAreaName, typeof(string));
            EquipmentDescription = (EquipInfoBase)info.GetValue(blbPropEquipmentDescription, typeof(EquipInfoBase));
            Observations = (List<ObservationBase>)info.GetValue(blbPropObservations, typeof(List<ObservationBase>));
            SerialNumber = (int)info.GetValue(blbPropSerialNum, typeof(int));
            TimeZoneValue = (TimeZoneInfo)info.GetValue(blbPropTimeZoneValue, typeof(TimeZoneInfo));
            OriginalObservations = (ObservationType)info.GetValue(blbPropOriginalObservations, typeof(ObservationType));
            ProductAreaHeaders = (List<ProductHeaderData>)info.GetValue(blbPropProductAreaHeaders, typeof(List<ProductHeaderData>));
        }
        /// <summary>
        /// Writes the same ten keys that the serialization constructor reads back, so a key added
        /// here must be read there too.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt) {
            info.AddValue(blbPropVersion, Version);
            info.AddValue(blbPropSoftwareVersion, SoftwareVersion);
            info.AddValue(blbPropDescription, Description);
            info.AddValue(blbPropAreaName, AreaName);
            info.AddValue(blbPropEquipmentDescription, EquipmentDescription);
            info.AddValue(blbPropObservations, Observations);
            info.AddValue(blbPropSerialNum, SerialNumber);
            info.AddValue(blbPropTimeZoneValue, TimeZoneValue);
            info.AddValue(blbPropOriginalObservations, OriginalObservations);
            info.AddValue(blbPropProductAreaHeaders, ProductAreaHeaders);
        }

        /// <summary>
        /// Key names shared by GetObjectData and the serialization constructor; renaming one breaks
        /// reading of files written with the old name.
        /// </summary>
        private static readonly String blbPropVersion = "serVersion";
        private static readonly String blbPropSoftwareVersion = "serSoftwareVersion";
        private static readonly String blbPropDescription = "serDescription";
        private static readonly String blbPropAreaName = "serAreaName";
        private static readonly String blbPropEquipmentDescription = "serEquipmentDescription";
        private static readonly String blbPropObservations = "serObservations";
        private static readonly String blbPropSerialNum = "serSerialNum";
        private static readonly String blbPropTimeZoneValue = "serTimeZoneValue";
        private static readonly String blbPropOriginalObservations = "serOriginalObservations";
        private static readonly String blbPropProductAreaHeaders = "serProductAreaHeaders";

        /// <summary>
        /// Static event, so every subscriber hears about every blob opened through any of the open
        /// methods; the sender can be null when loading failed.
        /// </summary>
        [field: NonSerialized] 
        public static event EventHandler Opened;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        #region Propriedades

        #region Persistentes

        #region Dados principais
        /// <summary>
        /// Private setter: the value comes from SuperBlobVersion in the constructors or from the
        /// stored file, and ValidateBlob compares it against SuperBlobVersion.
        /// </summary>
        [ProtoMember(1)]
        public int Version { get; private set; } 

        [ProtoMember(2)]
        public string SoftwareVersion { get; set; }

        [ProtoMember(3)]
        public string Description { get; set; }

        [ProtoMember(4)]
        public string AreaName { get; set; }

        [ProtoMember(5)]    
        public TimeZoneInfo TimeZoneValue { get; set; }

        [ProtoMember(6)]
        public EquipInfoBase EquipmentDescription { get; set; }

        /// <summary>
        /// Older numeric serial number, still carried by the named-value serialization and by the
        /// BlobSerializavel conversion; protobuf does not store it.
        /// </summary>
        [Obsolete]
        public int SerialNumber { get; set; }

        /// <summary>
        /// ValidateBlob left-pads this with zeros to at least seven characters on BinaryFormatter
        /// loads.
        /// </summary>
        [ProtoMember(7)]
        public string ExtendedSerialNumber { get; set; }

        [ProtoMember(8)]
        public List<ObservationBase> Observations { get; set; }

        [ProtoMember(9)]
        public List<ProductHeaderData> ProductAreaHeaders { get; set; }

        /// <summary>
        /// Excluded from both serializers; the protobuf value travels through the _dataOrigin field
        /// instead.
        /// </summary>
        [IgnoreDataMember]
        [ProtoIgnore]
        protected internal DATA_ORIGIN DataOrigin
        {
            get { return _dataOrigin; }
            set
            {
                // Only the exact value EQUIPMENT is refused. A combination such as EQUIPMENT |
                // MODIFIED_BY_USER differs from it and is accepted, which is why the |= updates
                // elsewhere work.
                if (value != DATA_ORIGIN.EQUIPMENT)
                {
                    _dataOrigin = value;
                }
                else
                {
                    throw new InvalidOperationException(
                        "DataOrigin property of SuperBlob cannot be set to equipment for security issues");
                }
            }
        }

        /// <summary>
        /// Summary state of all observations, recomputed by SetErrorState after construction, load
        /// and save.
        /// </summary>
        [ProtoMember(11)]
        public ObservationBase.STATE State { get; private set; }

        #endregion

        /// <summary>
        /// Set by the constructor that takes it, and by ValidateBlob for old versions, where it
        /// becomes the union of the observations present.
        /// </summary>
        [ProtoMember(12)]
        public ObservationType OriginalObservations { get; private set; }

        public ObservationType AvailableObservations
        {
            get
            {
                // Starts at 0 and ORs in each observation's type, so an empty list yields 0 and
                // duplicate types add nothing.
                ObservationType allObs = 0;
                foreach (ObservationBase obs in Observations)
                {
                    allObs |= obs.ObservationType;
                }

                return allObs;
            }
        }

        #endregion

        #endregion

        #region Construtores

        /// <summary>
        /// Builds an empty blob at the current version with origin EQUIPMENT; SetErrorState starts
        /// State at OK because the list is empty.
        /// </summary>
        public SuperBlob()
        {
            TimeZoneValue = new TimeZoneInfo();
            EquipmentDescription = new EquipInfoBase();
            Observations = new List<ObservationBase>();
            Version = SuperBlobVersion;
            _dataOrigin |= DATA_ORIGIN.EQUIPMENT;

            SetErrorState();
        }

        /// <summary>
        /// Same as the parameterless constructor, but also records which observation types the blob
        /// was created with.
        /// </summary>
        public SuperBlob(ObservationType originalObservations)
        {
            TimeZoneValue = new TimeZoneInfo();
            EquipmentDescription = new EquipInfoBase();
            Observations = new List<ObservationBase>();
            OriginalObservations = originalObservations;
            Version = SuperBlobVersion;
            _dataOrigin |= DATA_ORIGIN.EQUIPMENT;
            SetErrorState();
        }

        protected static void OnOpen(SuperBlob blob)
        {
            // Raises Opened even for a null blob, so handlers must accept a null sender.
            Opened?.Invoke(blob, new EventArgs());
        }

        #endregion

        #region Métodos
        /// <summary>
        /// Retorna a observação selecionada atualmente.
        /// </summary>
        /// <returns>Observação atual</returns>
        public ObservationBase GetCurrentObservation()
        {
            // Returns null rather than throwing when the index is past the end, for example when
            // Observations is empty and the index is 0.
            return _obsIndex >= Observations.Count ? null : Observations[_obsIndex];
        }

        /// <summary>
        /// (Re)Seleciona uma observação, de acordo com seu tipo
        /// </summary>
        /// <param name="type">Tipo da observação</param>
        /// <returns>Verdadeiro se a observação existir, caso contrário Falso</returns>
        public bool Select(ObservationType type)
        {
            // Checks first that every bit of type appears somewhere in the union of observation
            // types. Then it looks for one observation that holds all of those bits. If the bits
            // are spread over several observations, no single one matches, IndexOf(null) gives -1,
            // and the index is reset to 0 while false is returned.
            if ((AvailableObservations & type) == type)
            {
                _obsIndex =
                    Observations.IndexOf(
                        Observations.FirstOrDefault(x => (x.ObservationType & type) == type));

                if (_obsIndex != -1)
                {
                    return true;
                }

                _obsIndex = 0;
            }

            return false;
        }

        /// <summary>
        /// Retorna uma observação, de acordo com seu tipo
        /// </summary>
        /// <param name="type">Tipo da observação</param>
        /// <returns>Observação</returns>
        public ObservationBase GetObservation(ObservationType type)
        {
            // Matches the type exactly, unlike Select and ReplaceObservation, which accept any
            // observation whose type contains all the requested bits.
            return Observations.FirstOrDefault(x => x.ObservationType == type);
        }

        /// <summary>
        ///     Deserializa o blob contido na path.
        /// </summary>
        /// <param name="path">O caminho para o blob</param>
        /// <returns></returns>
        public static SuperBlob Open(string path)
        {
            FileStream stream = null;
            SuperBlob sblob = null;

            // Mensagem informativa, caso o aquivo seja grande.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() => StatusHandler.Default.Status = new BusyStatus
            {
                Title = "BLOB_AbrindoBlob",
                Description = "BLOB_AbrindoBlob",
            })).Wait();


            // Same sequence as OpenOtherThread, plus a cursor override scope and, on success,
            // adding the path to the recent-files list.
            using (new StackedCursorOverride(false))
            {
                try
                {
                    stream = File.Open(path, FileMode.Open, FileAccess.Read);

                    // Uses the simple assembly name and a binder that accepts any version, so
                    // files written by other builds of these types can still be read.
                    var binFormatter = new BinaryFormatter
                    {
                        AssemblyFormat = FormatterAssemblyStyle.Simple,
                        Binder = new AllowAllVersionsDeserializationBinder()
                    };

                    // ValidateBlob turns the deserialized object into a SuperBlob or throws
                    // TypeLoadException or SerializationException. Those exceptions, and
                    // TargetInvocationException, are caught below and reported as a status,
                    // leaving sblob null.
                    sblob = ValidateBlob(binFormatter.Deserialize(stream), path);
                }
                catch (TargetInvocationException ex)
                {
                    StatusHandler.Default.Status = new ErrorStatus
                    {
                        Title = "MENSAGEM_ErrorLoad",
                        Description = "ERROR_Load",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode =
                            ErrorStatus.GetErrorCode(ErrorCodes.Modules.Utils, ErrorCodes.Operations.OpenBlob, ErrorCodes.Error.TargetInvocation)
                    };
                }
                catch (TypeLoadException ex)
                {
                    StatusHandler.Default.Status = new ErrorStatus
                    {
                        Title = "ERROR_BlobInvalido",
                        Description = "ERROR_BlobInvalido",
                        Severity = ErrorStatus.ErrorSeverity.Alarming,
                        InnerException = ex,
                        ErrorCode =
                            ErrorStatus.GetErrorCode(ErrorCodes.Modules.Utils, ErrorCodes.Operations.OpenBlob, ErrorCodes.Error.VersionError)
                    };
                }
                catch (SerializationException ex)
                {
                    StatusHandler.Default.Status = new ErrorStatus
                    {
                        Title = "MENSAGEM_ErrorLoad",
                        Description = "ERROR_Load",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode =
                            ErrorStatus.GetErrorCode(ErrorCodes.Modules.Utils, ErrorCodes.Operations.OpenBlob, ErrorCodes.Error.ParseError)
                    };
                }
                catch (Exception)
                {
                    // Any other exception is rethrown unchanged after the finally block closes the
                    // stream.
                    throw;
                }
                finally
                {
                    // Sempre fechar o arquivo.
                    stream?.Close();
                }

                // Runs even when loading failed; SetLegacyCompatibility does nothing for a null
                // blob.
                SetLegacyCompatibility(sblob);
            }

            if (sblob != null)
            {
                sblob.SetErrorState();
                // Only a successfully loaded blob is added to the recent list.
                Backstage.Recent.AddToRecent(path);
            }
            OnOpen(sblob);
            return sblob;

        }


        /// <summary>
        ///     Open method - executes on other thread
        /// </summary>
        /// <param name="path">Path of blob</param>
        /// <returns></returns>
        public static SuperBlob OpenOtherThread(string path)
        {
            // Same as Open without the cursor override and without touching the recent-files list;
            // ProtoOpen calls this when protobuf parsing fails.
            FileStream stream = null;
            SuperBlob sblob = null;

            // Mensagem informativa, caso o aquivo seja grande.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() => StatusHandler.Default.Status = new BusyStatus
            {
                Title = "BLOB_AbrindoBlob",
                Description = "BLOB_AbrindoBlob",
            })).Wait();

            try
            {
                stream = File.Open(path, FileMode.Open, FileAccess.Read);

                var binFormatter = new BinaryFormatter
                {
                    AssemblyFormat = FormatterAssemblyStyle.Simple,
                    Binder = new AllowAllVersionsDeserializationBinder()
                };

                sblob = ValidateBlob(binFormatter.Deserialize(stream), path);
            }
            catch (TargetInvocationException ex)
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "MENSAGEM_ErrorLoad",
                    Description = "ERROR_Load",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = ex,
                    ErrorCode =
                        ErrorStatus.GetErrorCode(ErrorCodes.Modules.Utils, ErrorCodes.Operations.OpenBlob, ErrorCodes.Error.TargetInvocation)
                };
            }
            catch (TypeLoadException ex)
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "ERROR_BlobInvalido",
                    Description = "ERROR_BlobInvalido",
                    Severity = ErrorStatus.ErrorSeverity.Alarming,
                    InnerException = ex,
                    ErrorCode =
                        ErrorStatus.GetErrorCode(ErrorCodes.Modules.Utils, ErrorCodes.Operations.OpenBlob, ErrorCodes.Error.VersionError)
                };
            }
            catch (SerializationException ex)
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "MENSAGEM_ErrorLoad",
                    Description = "ERROR_Load",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = ex,
                    ErrorCode =
                        ErrorStatus.GetErrorCode(ErrorCodes.Modules.Utils, ErrorCodes.Operations.OpenBlob, ErrorCodes.Error.ParseError)
                };
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Sempre fechar o arquivo.
                stream?.Close();
            }

            // Post-load fixes and state are applied only when a blob was produced; OnOpen still
            // fires with null otherwise.
            SetLegacyCompatibility(sblob);
            sblob?.SetErrorState();

            OnOpen(sblob);
            return sblob;
        }

        /// <summary>
        /// Clears the six bits 19 to 24 (mask 0x3F shifted left by 19) and writes the unit code
        /// there, keeping every other bit of HexValue. For example, a unit code of 5 sets bits 19
        /// and 21. The code must fit in six bits (0 to 63), or its higher bits would land above bit
        /// 24 through the OR.
        /// </summary>
        private static void ChangeHeaderQuantityUnit(Log.Header header, tagquantityunits tagquantityunits)
        {
            // Changes only bits 19 to 24 of the HexValue field
            header.HexValue = header.HexValue & (~(0x3FUL << 19)) | ((ulong)tagquantityunits << 19);
        }

        /// <summary>
        /// Salva o a instância no caminho indicado.
        /// </summary>
        /// <param name="path">Caminho final do arquivo</param>
        public void ProtoSave(string path, bool removeNotVisible = false)
        {
            // Records the new path and tells bound views that FileName changed before writing.
            _path = path;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileName"));

            // When requested, hidden records and columns are permanently removed from this
            // instance, not only from the written file.
            if (removeNotVisible)
            {
                ModifyBlob();
            }

            ProtoSerializer.ProtoSave(this, path);

            // Recomputes State because ModifyBlob may have changed the observations.
            SetErrorState();
        }


        /// <summary>
        /// Importa um documento XML de qualidade de energia (PQV, PQI ou PQE) para um novo blob,
        /// com a ligação e a tensão nominal (Udin) informadas pelo usuário como cabeçalhos da área.
        /// </summary>
        public static SuperBlob GenerateBlobFromXML(string path, XMLFileType type, DataView.Reports.ConnectionType connection, float udin)
        {
            // The XMLFromBlob* objects are built only for their effect of filling the blob from
            // the file. Any type other than PQV or PQI is read as PQE, and only PQV receives the
            // connection.
            var blob = new SuperBlob();
            switch (type)
            {
                case XMLFileType.PQV: new Applications.XMLFromBlobPQV(path, blob, connection); break;
                case XMLFileType.PQI: new Applications.XMLFromBlobPQI(path, blob); break;
                default: new Applications.XMLFromBlobPQE(path, blob); break;
            }

            // Finds the header code registered for a product header type. First throws
            // InvalidOperationException if no code is registered for it.
            ulong Key(Log.Quantities.ProductHeaderType header) => Log.Quantities.ProductAreaHeaderHandlers.Types.First(x => x.Value == header).Key;
            // Replaces any product-area headers the importer set. Udin is stored truncated to an
            // int, so 220.7 becomes 220, and the connection is stored as Delta or otherwise
            // Estrela.
            blob.ProductAreaHeaders = new List<ProductHeaderData>
            {
                new ProductHeaderData(new ProductHeader { HexValue = Key(Log.Quantities.ProductHeaderType.DisturbanceUdin) }, (int)udin),
                new ProductHeaderData(new ProductHeader { HexValue = Key(Log.Quantities.ProductHeaderType.SysConn) },
                    connection == DataView.Reports.ConnectionType.Delta ? Log.Quantities.Quantities.SysConn.Delta : Log.Quantities.Quantities.SysConn.Estrela)
            };
            return blob;
        }

        /// <summary>
        ///     Open method - can run on UI thread or other thread
        /// </summary>
        /// <param name="path">path of file</param>
        /// <param name="sameThread">true if called in UI thread, false if not</param>
        /// <returns></returns>
        public static SuperBlob ProtoOpen(string path, bool sameThread = true)
        {
            try
            {
                // Mensagem informativa, caso o arquivo seja grande.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() => StatusHandler.Default.Status = new BusyStatus
                {
                    Title = "BLOB_AbrindoBlob",
                    Description = "BLOB_AbrindoBlob",
                })).Wait();
                SuperBlob sblob = null;

                // Parses the protobuf file; if this throws ProtoException, the catch below retries
                // with the BinaryFormatter path.
                sblob = ProtoSerializer.ProtoOpen<SuperBlob>(path);
                // Labels are filled only when the first header of the first observation has an
                // empty label, which is taken to mean that none of them are stored in the file.
                if (sblob.Observations.First().Headers.First().Label == string.Empty)
                {
                    // Loads the header description XML named by the equipment's Headers property
                    // from the equip\memory folder under the application directory. This requires
                    // EquipmentDescription to be an EquipInfo.
                    Headers gg =
                        Utils.LoadXMLFile.GetDeserializedXML(AppDomain.CurrentDomain.BaseDirectory + "equip\\memory\\" + ((EquipInfo)sblob.EquipmentDescription).Headers,
                            typeof(Headers)) as Headers;

                    foreach (Log.Header header in sblob.Observations.SelectMany(x => x.Headers))
                    {
                        // Matches each header by parsing the XML code as hexadecimal and comparing
                        // it with the header's HexValue; for example, code "1A" matches HexValue
                        // 26. First throws if a header has no entry in the XML.
                        ValueHeader valueHeader =
                            gg.Values.First(z => Convert.ToInt64(z.Code, 16) == (long)header.HexValue);
                        header.Label = valueHeader.Label;
                        header.Description = valueHeader.Description;
                    }
                }

                if (sblob != null)
                {
                    sblob._path = path;
                    sblob.SetErrorState();

                    // Only calls from the UI thread add the file to the recent list; background
                    // callers pass false.
                    if (sameThread)
                    {
                        Backstage.Recent.AddToRecent(path);
                    }
                }
                OnOpen(sblob);

                return sblob;
            }
            catch (ProtoException)
            {
                // A file that is not valid protobuf is retried as a BinaryFormatter file on the
                // other-thread path.
                return OpenOtherThread(path);
            }
        }

        public void ModifyBlob()
        {
            foreach (ObservationBase observation in Observations)
            {
                // Copies to a list before removing so the Records collection is not modified while
                // the query over it is still being enumerated.
                observation.Records.Where(x => !x.IsVisible).ToList().ForEach((rec) =>
                {
                    observation.Records.Remove(rec);
                });

                // For each hidden header: remove it, delete its column from every record's Data,
                // then close the gaps in the display and raw-data positions.
                observation.Headers.Where(x => !x.IsVisible).ToList().ForEach((header) =>
                 {
                     observation.Headers.Remove(header);

                     observation.Records.ForEach((rec) =>
                     {
                         // Removes the value at the header's raw-data position. For example, a
                         // 5-value row losing position 2 keeps the values from positions 0, 1, 3
                         // and 4.
                         var arr = new List<Object>(rec.Data);
                         arr.RemoveAt(header.PositionInRawData);
                         rec.Data = arr.ToArray();
                     });

                     // Shifts later headers down by one so positions stay contiguous; a header at
                     // raw position 3 becomes 2 after position 2 is removed.
                     observation.Headers.Where(x => x.Position > header.Position).ToList().ForEach((h) =>
                     {
                         h.Position -= 1;
                     });

                     observation.Headers.Where(x => x.PositionInRawData > header.PositionInRawData).ToList().ForEach((h) =>
                      {
                          h.PositionInRawData -= 1;
                      });
                 });

                observation.RecordSize = observation.Records.Count;
                observation.RowsCount = observation.RecordSize;
                // Size estimate of 4 bytes per column over the rows plus two extra rows: 3 headers
                // and 10 rows give 3 * 4 * 12 = 144.
                observation.ObservationSize = observation.Headers.Count * 4 * (2 + observation.RowsCount);
                observation.ColumnsCount = observation.Headers.Count;
                // First and last timestamps are refreshed only when records remain; an empty
                // observation keeps its previous values.
                if(observation.Records.Count != 0)
                {
                    observation.FirstRegister = observation.Records[0].TimeStamp;
                    observation.LastRegister = observation.Records[observation.RecordSize - 1].TimeStamp;
                }
            }
        }

        internal bool ReplaceObservation(ObservationType type, ObservationBase obs)
        {
            // Replaces the first observation whose type contains all bits of type. IndexOf(null)
            // yields -1 when none matches, so false is returned and the list is left unchanged.
            var oldOb =
                Observations.IndexOf(
                    Observations.Where(x => (x.ObservationType & type) == type).FirstOrDefault());

            if (oldOb != -1)
            {
                Observations[oldOb] = obs;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Grava as informações do blob indicado.
        /// </summary>
        /// <param name="areaName"></param>
        /// <param name="description"></param>
        public void SaveInfo(string areaName, string description)
        {
            try
            {
                // Reopens the file at _path and applies the new info to that copy as well, so the
                // saved file keeps its stored data plus the new description and area name.
                SuperBlob blob = ProtoOpen(_path);
                // If the file cannot be reopened, the user picks a new path and this in-memory
                // instance is saved there instead.
                if (blob == null)
                {
                    var dialog = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.BLB,
                        Utils.StringLocalizavel("DIALOG_SalvarTabela"), null, null);
                    if (dialog.Execute == true)
                    {
                        blob = this;
                        blob._path = dialog.FileName;
                    }
                }
                blob.Description = description;
                Description = description;
                // An empty areaName leaves the area name unchanged, while the description is
                // always replaced.
                if (areaName != string.Empty)
                {
                    blob.AreaName = areaName;
                    AreaName = areaName;
                }
                blob.ProtoSave(blob._path);
                GC.Collect();
                StatusHandler.Default.Status = new SuccessStatus
                {
                    Title = "MEMORIA_ArquivoSalvoSucesso",
                };
            }
            catch (FileNotFoundException ex)
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "Error_FileNotFound",
                    Description = "Error_SavingFile",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = ex,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Utils, ErrorCodes.Operations.OpenBlob, ErrorCodes.Error.TargetInvocation)
                };
            }
            catch (Exception ex)
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "Error_SavingFile",
                    Description = "Error_SavingFile",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = ex,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Utils, ErrorCodes.Operations.OpenBlob, ErrorCodes.Error.TargetInvocation)
                };
            }
        }
        /// <summary>
        /// Produces a deep copy by writing this blob to a memory stream with protobuf and reading
        /// it back, then keeps the same path.
        /// </summary>
        public object Clone()
        {
            SuperBlob newBlob = null;
            using (MemoryStream ms = new MemoryStream())
                {
                ProtoSerializer.Serialize(this, ms);
                newBlob = ProtoSerializer.Deserialize<SuperBlob>(ms);
                newBlob._path = _path;
            }
            // Reapplies the hidden flags by list position, so the copy's records and headers must
            // line up index-for-index with the original's. IndexOf returns the first equal item,
            // so a duplicated record maps to the first occurrence.
            foreach (ObservationBase originalObs in Observations)
            {
                if (originalObs.Records.Any(x => !x.IsVisible))
                {
                    ObservationBase newObs = newBlob.GetObservation(originalObs.ObservationType);
                    foreach (var index in originalObs.Records.Where(x => !x.IsVisible).Select(x => originalObs.Records.IndexOf(x)))
                        newObs.Records[index].IsVisible = false;
                }

                if (originalObs.Headers.Any(x => !x.IsVisible))
                {
                    ObservationBase newObs = newBlob.GetObservation(originalObs.ObservationType);

                    foreach (var index in originalObs.Headers.Where(x => !x.IsVisible).Select(x => originalObs.Headers.IndexOf(x)))
                        newObs.Headers[index].IsVisible = false;
                }
            }
            return newBlob;
        }

        /// <summary>
        /// Altera a quinta coluna do header de tempo para o dado passado, se for uma Observação de Tensões
        /// </summary>
        /// <param name="newInterval">Novo valor a ser colocado na última coluna do header de tempo</param>
        public void ConvertObservationInterval(float newInterval)
        {
            // Marks the data as user-modified; the resulting combined value is never the bare
            // EQUIPMENT value, so the setter accepts it.
            DataOrigin |= DATA_ORIGIN.MODIFIED_BY_USER;
            ProductHeaderData energyBind;

            try
            {
                // GetProductAreaHeader throws when the header type has no registered code; that
                // case is treated like a missing header.
                energyBind = GetProductAreaHeader(Log.Quantities.ProductHeaderType.IsLogBindedEnergy);
            }
            catch
            {
                energyBind = null;
            }
            // True when the stored answer equals the localized "yes" string or "Yes". Without the
            // header, the value falls back to the EnergyRegister setting.
            bool? aux = energyBind != null
                ? (string)energyBind.Data == Utils.StringLocalizavel("STRING_Sim") || (string)energyBind.Data == "Yes"
                : Aneel.Default.EnergyRegister;
            // Defaults to 60 Hz when the nominal frequency header is missing; only an explicit
            // value other than _60Hertz gives 50.
            var frequency = (Log.Quantities.Quantities.NominalFrequency?)GetProductAreaHeader(Log.Quantities.ProductHeaderType.NominalFreq)?.Data;
            int freq =
                           frequency == null || frequency == Log.Quantities.Quantities.NominalFrequency._60Hertz ? 60 : 50;
            // Only observations accepted by RegularObservationPredicate are converted, and the
            // energy flag is passed only to those whose first dependency is Measures.
            foreach (ObservationBase obs in Observations.Where(Utils.RegularObservationPredicate()))
                obs.ConvertInterval(newInterval, obs.DependenciesObservation[0] == ObservationType.Measures ? aux : null, EquipmentDescription.Equipamento.ID, freq);
        }

        public void Clear()
        {
            // Lets each observation clear its own data before the list itself is emptied.
            Observations.ForEach(x => x.Clear());
            Observations.Clear();
        }

        private void FilterColumns()
        {
            // Hides the millisecond start and end timestamp columns of Disturbances, Inrush and
            // Rvc observations; other observation types are left as they are.
            foreach (ObservationBase obs in Observations.Where(x => x.ObservationType == ObservationType.Disturbances
                || x.ObservationType == ObservationType.Inrush
                || x.ObservationType == ObservationType.Rvc))
            {
                foreach (Log.Header header in obs.Headers)
                {
                    if (header.Name == "DistStartTimeMs" || header.Name == "TsDistEndMilli" || header.Name == "TsInrushEndMilli"
                        || header.Name == "TsDistStartMilli" || header.Name == "TsInrushStartMilli"
                        || header.Name == "TsRVCStartMilli" || header.Name == "TsRVCEndMilli")
                    {
                        header.IsVisible = false;
                    }
                }
            }
        }

        #region Privado
        /// <summary>
        /// Estado atual da superblob, pra mostrar mensagens de erro diferentes
        /// </summary>
        private void SetErrorState()
        {
            // Starts at OK, and any non-OK observation overwrites State. LOW_MEMORY,
            // INVALID_BEGINNING and GENERAL_ERROR are kept as they are; any other non-OK state
            // becomes GENERAL_ERROR. The last non-OK observation wins, so LOW_MEMORY followed by
            // INVALID_BEGINNING ends as INVALID_BEGINNING, and a later OK observation does not
            // reset it.
            State = ObservationBase.STATE.OK;
            foreach (ObservationBase obs in Observations)
            {
                var res = obs.GetState();
                if (res != ObservationBase.STATE.OK)
                {
                    if (res == ObservationBase.STATE.LOW_MEMORY ||
                        res == ObservationBase.STATE.INVALID_BEGINNING ||
                        res == ObservationBase.STATE.GENERAL_ERROR)
                    {
                        State = res;
                    }
                    else
                    {
                        State = ObservationBase.STATE.GENERAL_ERROR;
                    }
                }
            }
        }

        /// <summary>
        /// Retorna o caminho
        /// </summary>
        /// <returns></returns>
        public string GetPath()
        {
            return _path;
        }

        /// <summary>
        /// Returns null when the blob has no product-area headers or no header matches the type's
        /// codes. It throws InvalidOperationException when no code is registered for the type at
        /// all.
        /// </summary>
        internal ProductHeaderData GetProductAreaHeader(Log.Quantities.ProductHeaderType productHeaderType)
        {
            if (ProductAreaHeaders == null)
            {
                return null;
            }

            // Tries the first code registered for the type first; other codes that map to the same
            // type are tried only when this one is absent.
            ulong hexKey = Log.Quantities.ProductAreaHeaderHandlers.Types.First(x => x.Value == productHeaderType).Key;

            if (ProductAreaHeaders.FirstOrDefault(x => x.Header.HexValue == hexKey) != null)
            {
                return ProductAreaHeaders.FirstOrDefault(x => x.Header.HexValue == hexKey);
            }

            // A header type can be registered under several codes, so each one is searched in
            // registry order and the first one present is returned.
            if (Log.Quantities.ProductAreaHeaderHandlers.Types.Where(x => x.Value == productHeaderType).Count() > 1)
            {
                foreach (KeyValuePair<ulong, Log.Quantities.ProductHeaderType> type in Log.Quantities.ProductAreaHeaderHandlers.Types.Where(x => x.Value == productHeaderType))
                {
                    if (ProductAreaHeaders.FirstOrDefault(x => x.Header.HexValue == type.Key) != null)
                    {
                        return ProductAreaHeaders.FirstOrDefault(x => x.Header.HexValue == type.Key);
                    }

                }
            }

            return null;
        }

        #endregion

        #region Métodos Estáticos

        /// <summary>
        /// Left-pads with zeros to seven characters. For example, "1234" becomes "0001234", longer
        /// strings are unchanged, and null passes through.
        /// </summary>
        private static string AppendSerialNumber(string serialNumber)
        {
            if (serialNumber != null)
            {
                if (serialNumber.Length < 7)
                {
                    for (int i = serialNumber.Length; i < 7; i = serialNumber.Length)
                    {
                        serialNumber = "0" + serialNumber;
                    }
                }
            }
            return serialNumber;
        }

        /// <summary>
        /// Valida o blob de vários formatos handled.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static SuperBlob ValidateBlob(object obj, string path)
        {
            // A null object yields null without an exception; the callers then report nothing and
            // return null.
            if (obj == null) return null;

            SuperBlob sblob = null;

            // Current-format objects are upgraded in place, and the version checks add up. For
            // example, a version 4 blob has its copy records cleared, is marked OLD_VERSION and
            // gets an empty product-area header list.
            if (obj is SuperBlob)
            {
                sblob = (SuperBlob)obj;

                // Older files may lack product-area headers; an empty list lets lookups such as
                // GetProductAreaHeader run without a null list.
                if (sblob.ProductAreaHeaders == null)
                    sblob.ProductAreaHeaders = new List<ProductHeaderData>();

                sblob.ExtendedSerialNumber = AppendSerialNumber(sblob.ExtendedSerialNumber);

                if (sblob.Version < SuperBlobVersion)
                {
                    if (sblob.Version <= 6)
                    {
                        sblob.Observations.ForEach(x =>
                        {
                            if (x.CopyRecords != null) x.CopyRecords.Clear();
                        });
                    }
                    if (sblob.Version <= 5)
                    {
                        sblob.DataOrigin |= DATA_ORIGIN.OLD_VERSION;
                    }
                    if (sblob.Version <= 4)
                    {
                        sblob.ProductAreaHeaders = new List<ProductHeaderData>();
                    }

                    if (sblob.Version <= 3)
                    {
                        string oldFile = Utils.StringLocalizavel("SUPERBLOB_OldFile");

                        // Very old files did not record their original observations, so the types
                        // currently present are used instead.
                        sblob.OriginalObservations = sblob.AvailableObservations;

                        // Only an empty description gets the old-file label, followed by a line
                        // break.
                        if (string.IsNullOrEmpty(sblob.Description))
                        {
                            sblob.Description = oldFile + Environment.NewLine + sblob.Description;
                        }
                        else
                        {
                            sblob.Description = sblob.Description;
                        }

                        foreach (ObservationBase obs in sblob.Observations)
                        {
                            // Every record of these old files is marked valid.
                            foreach (LogRecord lr in obs.Records)
                            {
                                lr.IsValid = true;
                            }
                        }
                    }
                    // Versions 2 and below are rejected after the earlier steps. The
                    // TypeLoadException is reported by the open methods as an invalid blob with a
                    // version error code.
                    if (sblob.Version <= 2)
                    {
                        sblob = null;
                        throw new TypeLoadException("Superblob version <= 2 no longer supported");
                    }
                }
            }
            else if (obj is BlobSerializavel)
            {
                // The older BlobSerializavel format is converted field by field into a new blob at
                // the current version; only its version 2 is handled.
                sblob = new SuperBlob();
                BlobSerializavel oldBlob = obj as BlobSerializavel;

                if (oldBlob.VersaoBlob == 2)
                {
                    sblob.AreaName = oldBlob.NomeArea;

                    sblob.Description =
                        "Arquivo convertido de formato antigo (v2). Alguns dados podem não estar disponíveis." +
                        Environment.NewLine + oldBlob.DescritorEquipamento + Environment.NewLine +
                        oldBlob.Descricao;

                    sblob.EquipmentDescription = new EquipInfoBase();

                    sblob.EquipmentDescription.Equipamento.ID = oldBlob.TipoEquipamento;

                    sblob.EquipmentDescription.Equipamento.Name = "Dado não disponível";

                    sblob.EquipmentDescription.Fabricante = string.Empty;

                    sblob.EquipmentDescription.Firmware = string.Empty;

                    sblob.SerialNumber = oldBlob.NumSerie;

                    sblob.SoftwareVersion = oldBlob.VersaoSoftware;

                    sblob.Version = SuperBlobVersion;

                    sblob.ProductAreaHeaders = new List<ProductHeaderData>();

                    sblob.DataOrigin |= DATA_ORIGIN.OLD_VERSION;

                    ObservationBase observation = null;

                    // An old observation kind not listed here leaves observation null, so the blob
                    // is returned with no observations.
                    switch (oldBlob.TipoObservacao())
                    {
                        case BlobSerializavel.Obs.Instantanea:
                            observation = new MeasureObservation();
                            sblob.OriginalObservations = ObservationType.Measures;
                            break;
                        case BlobSerializavel.Obs.Harmonicos:
                            observation = new HarmonicsObservation();
                            sblob.OriginalObservations = ObservationType.Harmonics;
                            break;
                        case BlobSerializavel.Obs.Flicker:
                            observation = new FlickerObservation();
                            sblob.OriginalObservations = ObservationType.Flicker;
                            break;
                        case BlobSerializavel.Obs.Disturbios:
                            observation = new DisturbancesObservation();
                            sblob.OriginalObservations = ObservationType.Disturbances;
                            break;

                    }

                    if (observation != null)
                    {
                        // Copies table dimensions, first and last register and log interval; both
                        // the log interval and the first log interval take the stored interval.
                        observation.ColumnsCount = oldBlob.TotalColunas;
                        observation.RowsCount = oldBlob.TotalRegistros;
                        observation.FirstRegister = oldBlob.PrimeiroRegistro;
                        observation.LastRegister = oldBlob.UltimoRegistro;
                        observation.LogInterval = oldBlob.Intervalo;
                        observation.FirstLogInterval = oldBlob.Intervalo;

                        // A primeira verão do SBLOB não armazena o tamanho do registro.

                        observation.RecordSize = (int)(new FileInfo(path).Length / observation.RowsCount);

                        // Converter os headers
                        if (observation.ColumnsCount != 0)
                            oldBlob.Headers.ForEach(oldHeader =>
                            {
                                // Each old header is copied field by field into a Log.Header,
                                // keeping its visibility and positions.
                                Log.Header newHeader = new Log.Header();
                                newHeader.HexValue = oldHeader.HexValue;
                                newHeader.Type = oldHeader.Type;
                                newHeader.Position = oldHeader.Position;
                                newHeader.PositionInRawData = oldHeader.PositionInRawData;
                                newHeader.Name = oldHeader.Name;
                                newHeader.Label = oldHeader.Label;
                                newHeader.IsVisible = oldHeader.IsVisible;
                                observation.Headers.Add(newHeader);
                            });



                        // Converter os registro
                        observation.AddRecords(Utils.ToObjectMatrix(oldBlob.RawData, oldBlob.TotalColunas, oldBlob.TotalRegistros), sblob.TimeZoneValue);
                        // Uses the same size estimate as ModifyBlob: header count * 4 * (row count
                        // + 2).
                        observation.ObservationSize = observation.Headers.Count * 4 * (2 + observation.RowsCount);
                        sblob.Observations.Add(observation);
                    }
                }
                else
                {
                    sblob = null;
                    throw new TypeLoadException("BlobSerializavel version number greater than 2?");
                }
            }
            else
            {
                sblob = null;
                throw new SerializationException("Superblob type not recognized");
            }

            // Every successful result carries the path it was loaded from.
            sblob._path = path;
            return sblob;
        }

        /// <summary>
        /// Ajusta as propriedades que não possuem namespace de uma superblob lida do protobuf para compatibilidade
        /// </summary>
        /// <param name="sblob"></param>
        private static void SetLegacyCompatibility(SuperBlob sblob)
        {
            // Applied after BinaryFormatter loads: copies each observation's log interval into
            // FirstLogInterval and makes sure CopyRecords is a list rather than null.
            if (sblob != null)
            {
                foreach (ObservationBase observation in sblob.Observations)
                {
                    observation.FirstLogInterval = observation.LogInterval;
                    if (observation.CopyRecords == null)
                        observation.CopyRecords = new List<LogRecord>();
                }

                // Only the headers of the currently selected observation (index 0 right after
                // loading) get their quantity unit corrected to match a unit text ending in Wh or
                // VAh.
                foreach (Log.Header header in sblob.GetCurrentObservation().Headers)
                {
                    if (header.Unit.EndsWith("Wh") && header.QuantityUnit == tagquantityunits.ID_QU_WATTS)
                        // Unidade Wh mas Quantity Unit Watts - isso ocorria nos outros programas da empresa porque o XML definia as unidades
                        ChangeHeaderQuantityUnit(header, tagquantityunits.ID_QU_WATTHOURS);
                    else if (header.Unit.EndsWith("VAh") && header.QuantityUnit == tagquantityunits.ID_QU_VARS)
                        // Unidade VAh mas Quantity Unit VARs - isso ocorria nos outros programas da empresa porque o XML definia as unidades
                        ChangeHeaderQuantityUnit(header, tagquantityunits.ID_QU_VARHOURS);
                }
            }
        }
        #endregion


        #region Classes Privadas
        /// <summary>
        /// Flag values are spaced one hex digit apart, so several origins can be combined with |=
        /// and tested by bit; EQUIPMENT alone is the value the DataOrigin setter refuses.
        /// </summary>
        [Flags]
        [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
        /// <summary>
        ///     Enumeração para descrever a origem dos dados.
        /// </summary>
        public enum DATA_ORIGIN
        {
            /// <summary>
            ///     Dado de origem: Equipamento.
            /// </summary>
            [StringValue("BLB_ORIGIN_Equipment")] EQUIPMENT = 0x1,
            /// <summary>
            ///     Dado de origem: Modificado pelo usuário.
            /// </summary>
            [StringValue("BLB_ORIGIN_ModifiedByUser")] MODIFIED_BY_USER = 0x10,
            /// <summary>
            ///     Dado de origem: Versão antiga.
            /// </summary>
            [StringValue("BLB_ORIGIN_OldVersion")] OLD_VERSION = 0x100,
            /// <summary>
            ///     Dado de origem: Analisador.
            /// </summary>
            [StringValue("BLB_ORIGIN_Analisador")] ANALISADOR = 0x1000,
            /// <summary>
            ///     Dado de origem: Leitura online.
            /// </summary>
            [StringValue("BLB_ORIGIN_Online")] LEITURA_ONLINE = 0x10000,
            /// <summary>
            ///     Dado de origem: XML.
            /// </summary>
            [StringValue("BLB_ORIGIN_XML")] XML_IMPORT = 0x100000,
            /// <summary>
            ///     Dado de origem: Dados mesclados.
            /// </summary>
            [StringValue("BLB_ORIGIN_MERGED")] MERGED = 0x1000000
        }

        #endregion
        #endregion
    }
}
