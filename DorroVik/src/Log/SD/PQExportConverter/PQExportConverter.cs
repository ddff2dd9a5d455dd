/*
 * Converts one area of a packed export file into a SuperBlob of observations. StartConversion
 * loads the FileInformation index on first use, then ConvertArea walks each observation bundle of
 * that area. For each one it reads the nested header file as pairs of 32-bit words, builds the
 * headers, and reads the data files back to back as rows of one 32-bit word per header before
 * adding the records. The blob stays in the SuperBlob property until SaveBlob writes and releases
 * it or Dispose releases it.
 */
using DorroVik.Data;
using System.Collections.Generic;
using System.Linq;

namespace DorroVik.Log.SD.PQExportConverter
{
    public class PQExportConverter : System.IDisposable
    {
        public string FilePath { get; set; }
        public string SuperBlobFileName { get; set; }
        public SuperBlob SuperBlob { get; set; }
        public FileInformation FileInformation { get; set; }

        /// <summary>
        /// Only builds the FileInformation object without loading it. StartConversion calls
        /// LoadInformation later if no area names are known yet.
        /// </summary>
        public PQExportConverter(string filePath)
        {
            this.FilePath = filePath;
            this.FileInformation = new FileInformation(this.FilePath);
        }

        /// <summary>
        /// Every nested read passes through this check before a buffer is allocated. It rejects a
        /// part that starts outside the container, is longer than int.MaxValue, or runs past the
        /// end. For example, with a 1000-byte container, position 900 and declared length 150, only
        /// 100 bytes remain, so it throws InvalidDataException.
        /// </summary>
        private static int GetNestedFileLength(uint declaredLength, long position, long containerLength)
        {
            if (position < 0 || position > containerLength || declaredLength > int.MaxValue || declaredLength > containerLength - position)
                throw new System.IO.InvalidDataException("Nested file exceeds the bounds of the export file.");
            return (int)declaredLength;
        }

        private uint?[,] GetHeadersRawDataFromFile(string headerFile)
        {
            // If no internal file has this name, FirstOrDefault returns the default tuple, so the
            // declared length is 0 and the result is an empty array.
            uint declaredLength = System.Linq.Enumerable.FirstOrDefault<System.ValueTuple<string, uint>>(this.FileInformation.InternalFiles, (System.Func<System.ValueTuple<string, uint>, bool>)(x => x.Item1 == headerFile)).Item2;
            byte[] buffer;
            uint?[,] rawHeaders;
            using (System.IO.FileStream file = System.IO.File.OpenRead(FilePath))
            {
                long position = this.FileInformation.FindNestedFilePosition(headerFile);
                int length = GetNestedFileLength(declaredLength, position, file.Length);
                buffer = new byte[length];
                file.Position = position;
                file.Read(buffer, 0, length);
            }
            // Each 8-byte group becomes one row of two 32-bit values, and trailing bytes that do
            // not fill a group are dropped. Row i, column j starts at byte i*8 + j*4, so row 1,
            // column 1 reads bytes 12 to 15.
            rawHeaders = new uint?[buffer.Length / 8, 2];
            for (int i = 0; i < buffer.Length / 8; ++i)
            {
                for (int j = 0; j < 2; ++j)
                {
                    // ToInt32 reads in the machine's byte order, and the cast reinterprets the
                    // signed value as unsigned rather than rejecting negatives.
                    rawHeaders[i, j] = (uint?)System.BitConverter.ToInt32(buffer, j * 4 + i * 4 * 2);
                }
            }
            return rawHeaders;
        }

        /// <summary>
        /// Reads a single nested data file as a row-major matrix with headersCount columns of
        /// 32-bit values.
        /// </summary>
        private object[,] ReadMeasuresRawDataFromFile(string dataFile, int headersCount)
        {
            // A zero count would divide by zero below, and a negative one would size the matrix
            // with a negative dimension.
            if (headersCount <= 0)
                throw new System.IO.InvalidDataException("Invalid header count in the export file.");
            uint declaredLength = System.Linq.Enumerable.FirstOrDefault<System.ValueTuple<string, uint>>(this.FileInformation.InternalFiles, (System.Func<System.ValueTuple<string, uint>, bool>)(x => x.Item1 == dataFile)).Item2;
            byte[] buffer;
            int n;
            object[,] dataArray;
            using (System.IO.FileStream file = System.IO.File.OpenRead(FilePath))
            {
                long position = this.FileInformation.FindNestedFilePosition(dataFile);
                int length = GetNestedFileLength(declaredLength, position, file.Length);
                buffer = new byte[length];
                file.Position = position;
                file.Read(buffer, 0, length);
            }
            // Bytes are split into 4-byte values and then into rows; incomplete rows are ignored.
            // For example, 100 bytes with 5 headers gives 25 values and 5 rows, while 102 bytes
            // gives the same.
            n = buffer.Length / 4 / headersCount;
            dataArray = new object[n, headersCount];
            for (int i = 0; i < n; ++i)
            {
                for (int j = 0; j < headersCount; ++j)
                {
                    dataArray[i, j] = (uint)System.BitConverter.ToInt32(buffer, j * 4 + i * 4 * headersCount);
                }
            }
            return dataArray;
        }

        /// <summary>
        /// Concatenates several nested data files into one buffer and then cuts it into rows. A
        /// record may therefore start in one file and end in the next.
        /// </summary>
        private List<uint[]> ReadMeasuresRawDataFromFile(List<string> dataFiles, int headersCount)
        {
            if (headersCount <= 0)
                throw new System.IO.InvalidDataException("Invalid header count in the export file.");
            List<uint[]> dataArray = new List<uint[]>();
            byte[] buffer;
            int offset = 0;
            using (System.IO.FileStream file = System.IO.File.OpenRead(FilePath))
            {
                // The first pass only checks bounds and sums the lengths, so nothing is read
                // unless every part fits.
                List<(long position, int length)> parts = new List<(long position, int length)>();
                long size = 0;
                foreach (string dataFile in dataFiles)
                {
                    long position = this.FileInformation.FindNestedFilePosition(dataFile);
                    int length = GetNestedFileLength(System.Linq.Enumerable.FirstOrDefault<System.ValueTuple<string, uint>>(this.FileInformation.InternalFiles, (System.Func<System.ValueTuple<string, uint>, bool>)(x => x.Item1 == dataFile)).Item2, position, file.Length);
                    size += length;
                    // The running total must fit both in the export file and in one byte array.
                    // Each part on its own can pass GetNestedFileLength while the sum still
                    // overflows.
                    if (size > file.Length || size > int.MaxValue)
                        throw new System.IO.InvalidDataException("Nested files exceed the bounds of the export file.");
                    parts.Add((position, length));
                }
                buffer = new byte[size];
                foreach (var part in parts)
                {
                    file.Position = part.position;
                    // The offset advances by the bytes actually read, so each part is appended
                    // directly after the previous one in the buffer.
                    offset += file.Read(buffer, offset, part.length);
                }
            }
            {
                // Same split as the single-file overload: 4 bytes per value and headersCount
                // values per row. Each row is stored as its own uint array.
                int n = buffer.Length / 4 / headersCount;
                for (int i = 0; i < n; ++i)
                {
                    uint[] currentLine = new uint[headersCount];
                    for (int j = 0; j < headersCount; ++j)
                    {
                        currentLine[j] = (uint)System.BitConverter.ToInt32(buffer, j * 4 + i * 4 * headersCount);
                    }
                    dataArray.Add(currentLine);
                }
            }
            return dataArray;
        }

        /// <summary>
        /// Builds one typed column per header from rawData and wraps the observation and its
        /// columns in the surrogate class matching its runtime type.
        /// </summary>
        private ObservationBaseSurrogate CreateObservationSurrogate(ObservationBase observation, uint?[,] rawData)
        {
            List<ILogColumn> columns = new List<ILogColumn>();
            List<object> data = new List<object> { };
            // Each header gets a fresh list, so the columns do not share storage.
            foreach (Header header in observation.Headers)
            {
                {
                    data = new List<object> { };
                    for (int registerRow = 0; registerRow < observation.RowsCount; registerRow++)
                    {
                        // The row is fetched again for every header, and header.PositionInRawData
                        // selects the column. A null entry at that position makes .Value throw
                        // InvalidOperationException.
                        var currentLine = ExportUtils.GetRow(rawData, registerRow);
                        if (header.Type.BaseType.FullName == "System.Enum")
                        {
                            // Enum values are stored together with their member name and a
                            // localisation key built as "ENUM_" plus that name. When the number
                            // matches no member, GetName returns null.
                            data.Add(new Utils.EnumObject()
                            {
                                Tipo = header.Type,
                                NomeEnumeracao = System.Enum.GetName(header.Type, (int)currentLine[header.PositionInRawData].Value),
                                NomeLocalizacao = Utils.StringLocalizavel("ENUM_" + System.Enum.GetName(header.Type, (int)currentLine[header.PositionInRawData].Value)),
                                Valor = currentLine[header.PositionInRawData].Value
                            });
                        }
                        else
                        {
                            data.Add(currentLine[header.PositionInRawData]);
                        }
                    }

                    ILogColumn logCol = null;

                    // Only DateTime, float, enum, string and int headers produce a column. A
                    // header of any other type leaves logCol null and is left out of the
                    // surrogate.
                    if (header.Type == typeof(System.DateTime))
                    {
                        logCol = new LogColumnStruct<System.DateTime>(data.Select(x => System.Convert.ToDateTime(x)));
                    }
                    else if (header.Type == typeof(float))
                    {
                        logCol = new LogColumnStruct<float>(data.Select(x => System.Convert.ToSingle(x)));
                    }
                    else if (header.Type.BaseType.FullName == "System.Enum")
                    {
                        logCol = new LogColumn<Utils.EnumObject>(data.Select(x => (Utils.EnumObject)x));
                    }
                    else if (header.Type == typeof(string))
                    {
                        logCol = new LogColumn<string>(data.Select(x => System.Convert.ToString(x)));
                    }
                    else if (header.Type == typeof(int))
                    {
                        logCol = new LogColumnStruct<int>(data.Select(x => System.Convert.ToInt32(x)));
                    }

                    if (logCol != null)
                        columns.Add(logCol);
                }
            }

            // The type tests run in order and the first match wins. If one of these classes
            // derives from another, its test has to stay above the base class test. Cycle, 200 ms
            // mains signalling and waveform observations also receive each record's IsValid flag.
            if (observation is CycleObservation)
            {
                //Se a Observation for uma CycleObservationSurrogate, precisa do parametro IsValids
                return new CycleObservationSurrogate(observation, columns, System.Linq.Enumerable.ToList<bool>(System.Linq.Enumerable.Select<LogRecord, bool>((System.Collections.Generic.IEnumerable<LogRecord>)observation.Records, (System.Func<LogRecord, bool>)(x => x.IsValid))));
            }
            else if (observation is FrequencyObservation)
            {
                //Se a Observation for uma FrequencyObservationSurrogate, não precisa do parametro IsValids
                return new FrequencyObservationSurrogate(observation, columns);
            }
            else if (observation is MeasureObservation3s)
            {
                //Se a Observation for uma MeasureObservationSurrogate3s, não precisa do parametro IsValids
                return new MeasureObservationSurrogate3s(observation, columns);
            }
            else if (observation is MeasureObservation200ms)
            {
                //Se a Observation for uma MeasureObservationSurrogate200ms, não precisa do parametro IsValids
                return new MeasureObservationSurrogate200ms(observation, columns);
            }
            else if (observation is MainsSignalling3sObservation)
            {
                //Se a Observation for uma MainsSignallingSurrogate, não precisa do parametro IsValids
                return new MainsSignallingSurrogate(observation, columns);
            }
            else if (observation is HarmonicsObservation3s)
            {
                //Se a Observation for uma HarmonicsObservationSurrogate3s, não precisa do parametro IsValids               
                return new HarmonicsObservationSurrogate3s(observation, columns);
            }
            else if (observation is HarmonicsObservation200ms)
            {
                //Se a Observation for uma HarmonicsObservationSurrogate200ms, não precisa do parametro IsValids
                return new HarmonicsObservationSurrogate200ms(observation, columns);
            }
            else if (observation is InterharmonicsObservation3s)
            {
                //Se a Observation for uma InterharmonicsObservationSurrogate3s, não precisa do parametro IsValids
                return new InterharmonicsObservationSurrogate3s(observation, columns);
            }
            else if (observation is InterharmonicsObservation200ms)
            {
                //Se a Observation for uma InterharmonicsObservationSurrogate200ms, não precisa do parametro IsValids
                return new InterharmonicsObservationSurrogate200ms(observation, columns);
            }
            else if (observation is UnbalanceObservation3s)
            {
                //Se a Observation for uma UnbalanceObservationSurrogate3s, não precisa do parametro IsValids
                return new UnbalanceObservationSurrogate3s(observation, columns);
            }
            else if (observation is UnbalanceObservation200ms)
            {
                //Se a Observation for uma UnbalanceObservationSurrogate200ms, não precisa do parametro IsValids
                return new UnbalanceObservationSurrogate200ms(observation, columns);
            }
            else if (observation is DisturbancesObservation)
            {
                //Se a Observation for uma DisturbancesObservationSurrogate, não precisa do parametro IsValids
                return new DisturbancesObservationSurrogate(observation, columns);
            }
            else if (observation is FlickerObservation)
            {
                //Se a Observation for uma FlickerObservationSurrogate, não precisa do parametro IsValids
                return new FlickerObservationSurrogate(observation, columns);
            }
            else if (observation is HarmonicsObservation)
            {
                //Se a Observation for uma HarmonicsObservationSurrogate, não precisa do parametro IsValids
                return new HarmonicsObservationSurrogate(observation, columns);
            }
            else if (observation is InrushObservation)
            {
                //Se a Observation for uma InrushObservationSurrogate, não precisa do parametro IsValids
                return new InrushObservationSurrogate(observation, columns);
            }
            else if (observation is InterharmonicsObservation)
            {
                //Se a Observation for uma InterharmonicsObservationSurrogate, não precisa do parametro IsValids
                return new InterharmonicsObservationSurrogate(observation, columns);
            }
            else if (observation is MeasureObservation)
            {
                //Se a Observation for uma MeasureObservationSurrogate, não precisa do parametro IsValids
                return new MeasureObservationSurrogate(observation, columns);
            }
            else if (observation is UnbalanceObservation)
            {
                //Se a Observation for uma UnbalanceObservationSurrogate, não precisa do parametro IsValids
                return new UnbalanceObservationSurrogate(observation, columns);
            }
            else if (observation is MainsSignalling200msObservation)
            {
                //Se a Observation for uma MainsSignalling200msSurrogate, precisa do parametro IsValids
                return new MainsSignalling200msSurrogate(observation, columns, System.Linq.Enumerable.ToList<bool>(System.Linq.Enumerable.Select<LogRecord, bool>((System.Collections.Generic.IEnumerable<LogRecord>)observation.Records, (System.Func<LogRecord, bool>)(x => x.IsValid))));
            }
            else if (observation is RVCObservation)
            {
                //Se a Observation for uma RVCObservationSurrogate, não precisa do parametro IsValids
                return new RVCObservationSurrogate(observation, columns);
            }
            else if (observation is WaveformObservation)
            {
                //Se a Observation for uma WaveformObservationSurrogate, precisa do parametro IsValids
                return new WaveformObservationSurrogate(observation, columns, System.Linq.Enumerable.ToList<bool>(System.Linq.Enumerable.Select<LogRecord, bool>((System.Collections.Generic.IEnumerable<LogRecord>)observation.Records, (System.Func<LogRecord, bool>)(x => x.IsValid))));
            }
            else
                throw new System.FormatException("Unknown Observation");
        }

        /// <summary>
        /// Builds a new SuperBlob for one area and stores it in SuperBlob and SuperBlobFileName.
        /// Only the area name of the passed tuple is used, since every bundle of that area is
        /// looked up again below. It returns true whenever it completes; failures surface as
        /// exceptions.
        /// </summary>
        private bool ConvertArea((string areaName, ObservationInfoBundle observations) areaBundle)
        {
            uint?[,] headersRawData = null;
            object[,] dataArray = null;
            var observationTypes = (ObservationType)0;

            // The blob takes equipment and serial data from FileInformation and the version of the
            // running assembly. It uses the export's time zone when present, otherwise the local
            // one.
            SuperBlob superBlob = new SuperBlob()
            {
                AreaName = areaBundle.areaName,
                EquipmentDescription = this.FileInformation.EquipInfo,
                ExtendedSerialNumber = this.FileInformation.SerialNumber,
                SoftwareVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion,
                Description = string.Empty,
                TimeZoneValue = this.FileInformation.ProductAreaTimeZone ?? ObservationTools.LocalTimeZoneInfo,
                ProductAreaHeaders = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Where(this.FileInformation.ProductHeaders, x => x.Item1 == areaBundle.areaName)).Item2,
            };
            ObservationBase obs = null;
            // Every ObservationsInfo entry whose area name matches becomes one observation, in the
            // order they are listed.
            foreach ((string _, ObservationInfoBundle observationFile) in System.Linq.Enumerable.Where(this.FileInformation.ObservationsInfo, x => x.Item1 == areaBundle.areaName))
            {
                // Starts from an empty observation of the recorded type; headers and records are
                // filled in below.
                obs = ObservationTools.AsObservationBase(observationFile.ObservationType);

                observationTypes |= observationFile.ObservationType;
                headersRawData = GetHeadersRawDataFromFile(observationFile.HeaderFile);

                // Raw header pairs are formatted and resolved against a definition file under the
                // application folder's "equip" directory. The subfolder and file come from the
                // equipment's datalog header capability.
                obs.AddHeaders(ExportUtils.FormatHeaders(headersRawData), System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "equip",
                    DorroVik.Core.Meter.GetCapabilityAddress(DefEquipamentos.EquipmentCapability.DatalogHeaders),
                    this.FileInformation.EquipInfo.GetCapability(DefEquipamentos.EquipmentCapability.DatalogHeaders)), 0, 1, 2, false);


                obs.ColumnsCount = obs.Headers.Count;
                obs.RowsCount = (int)observationFile.TotalRecords;
                // Each record holds one 4-byte value per header, so 10 headers give a 40-byte
                // record.
                obs.RecordSize = (obs.Headers.Count) * 4;
                // A stored log time of 200 becomes 0.2; any other value is used as it is.
                obs.LogInterval = (observationFile.LogTime == 200 ? 0.2f : observationFile.LogTime);
                obs.FirstLogInterval = obs.LogInterval;

                // An observation with no declared records is skipped before any data is read and
                // is not added to the blob.
                if (obs.RowsCount == 0)
                    continue;
                // Length of the [n,2] header array counts every element, so halving it gives the
                // header row count. For example, 10 headers make a 10x2 array of 20 elements,
                // which gives 10 columns per row.
                List<uint[]> dataList = ReadMeasuresRawDataFromFile(observationFile.DataFiles, headersRawData.Length / 2);
                //When the .inf file is messed up, at least try to properly recover the RowsCount inside the .bin files.
                if (dataList.Count > obs.RowsCount && observationFile.DataFiles.Count > 1)
                {
                    // The larger row count read from the data is trusted only when there are
                    // several data files. With a single file the declared count stays.
                    obs.RowsCount = dataList.Count;
                }
                dataArray = ExportUtils.ConvertToObjectMatrix(dataList);
                obs.AddRecords(dataArray, this.FileInformation.ProductAreaTimeZone ?? ObservationTools.LocalTimeZoneInfo);
                ExportUtils.UpdateObservation(obs);

                // First and Last throw if AddRecords produced no records, so a declared count
                // above zero must yield at least one record.
                obs.FirstRegister = obs.Records.First().TimeStamp;
                obs.LastRegister = obs.Records.Last().TimeStamp;

                // Worked example: 10 columns and 100 rows give 4 * 10 * 102 = 4080.
                obs.ObservationSize = 4 * obs.ColumnsCount * (2 + obs.RowsCount);

                superBlob.Observations.Add(obs);
            }

            //limpa buffers grandes
            if (headersRawData != null)
                System.Array.Clear(headersRawData, 0, headersRawData.Length);
            // Only the buffers of the last observation are still referenced here; earlier ones
            // were replaced in the loop.
            headersRawData = null;
            if (dataArray != null)
                System.Array.Clear(dataArray, 0, dataArray.Length);
            dataArray = null;
            obs = null;

            // Replaces any blob from an earlier conversion. The file name is the area name and
            // serial number joined by an underscore, with the .blb extension.
            SuperBlob = superBlob;
            SuperBlobFileName = SuperBlob.AreaName + "_" + this.FileInformation.SerialNumber + ".blb";
            return true;
        }

        /// <summary>
        /// Converts a single area by name. First throws InvalidOperationException when
        /// ObservationsInfo has no entry for that area.
        /// </summary>
        public bool StartConversion(string areaName)
        {
            if (this.FileInformation.AreaNames == null || !System.Linq.Enumerable.Any<string>(this.FileInformation.AreaNames))
            {
                // The index is loaded once and reused by later calls on the same converter.
                this.FileInformation.LoadInformation();
            }

            bool Success = true;

            if (!ConvertArea(System.Linq.Enumerable.First(this.FileInformation.ObservationsInfo, x => x.Item1 == areaName)))
                Success = false;

            // Forces a collection so the large raw buffers from ConvertArea are reclaimed before
            // the caller continues.
            System.GC.Collect();

            return Success;
        }

        /// <summary>
        /// Must follow a successful StartConversion. Once it returns, SuperBlob is null until the
        /// next conversion.
        /// </summary>
        public void SaveBlob(string destinationFolder)
        {
            // Serializa e salva o SuperBlob atual em um arquivo.
            ProtoSerializer.ProtoSave(SuperBlob, destinationFolder);

            //Limpar os dados da memória.
            this.SuperBlob.Clear();
            // Clearing and dropping the blob releases its observation data as soon as it is saved.
            this.SuperBlob = null;
        }

        /// <summary>
        /// Gives a loaded FileInformation without creating a converter, for example to list area
        /// names first.
        /// </summary>
        public static FileInformation CreateFileInformation(string fileName)
        {
            var fileInfo = new FileInformation(fileName);
            fileInfo.LoadInformation();
            return fileInfo;
        }

        public void Dispose()
        {
            // The null-conditional call lets Dispose run whether or not SaveBlob has already
            // released the blob.
            this.SuperBlob?.Clear();
            this.SuperBlob = null;
            System.GC.Collect();
        }
    }
}
