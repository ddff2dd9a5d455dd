/*
 * Helpers for turning exported measurement data into observations. A number taken from an
 * observation name selects an ObservationType, with some numbers depending on the equipment ID.
 * LoadProductHeaderFile turns a header stream into ProductHeader entries with running start
 * offsets. GetHeaderInfo then uses those offsets to slice the data stream and hand the bytes to a
 * handler from ProductAreaHeaderHandlers, so headers must be loaded before any lookup.
 * UpdateObservation merges each whole-second timestamp column with its sub-second column, then
 * rewrites header positions and every record's data to match.
 */
using DorroVik.Data;
using DorroVik.Log.Quantities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DorroVik.Log.SD.PQExportConverter
{
    internal static class ExportUtils
    {
        /// <summary>
        /// Only the first run of digits in the name counts, so "Obs05" gives 5. A name with no
        /// digits gives an empty match, and int.Parse throws FormatException on it.
        /// </summary>
        internal static ObservationType GetObservationTypeFromName(uint equipID, string obsName)
        {
            int num = int.Parse(Regex.Match(obsName, @"\d+").Value);
            switch (num)
            {
                case 0:
                    return ObservationType.Measures;
                case 1:
                    return ObservationType.Harmonics;
                case 2:
                    return ObservationType.Flicker;
                case 3:
                    return ObservationType.Disturbances;
                case 4:
                    return ObservationType.Inrush;
                // Numbers 5, 6 and 9 mean different types on different equipment: 5 is
                // Interharmonics for ID 390 and Cycle for any other ID.
                case 5:
                    if (equipID == 390)
                        return ObservationType.Interharmonics;
                    else
                        return ObservationType.Cycle;
                case 6:
                    if (equipID == 390)
                        return ObservationType.Unbalance;
                    else
                        return ObservationType.Interharmonics;
                case 7:
                    return ObservationType.Waveform;
                case 8:
                    return ObservationType.Unbalance;
                case 9:
                    if (equipID == 500)
                        return ObservationType.MainsSignalling3s;
                    else
                        return ObservationType.Frequency;
                case 10:
                    return ObservationType.MainsSignalling200ms;
                case 11:
                    return ObservationType.Rvc;
                case 12:
                    return ObservationType.Frequency;
                // Any number above 12 is rejected.
                default:
                    throw new Exception($"Unexpected observation type.");
            }
        }

        internal static ulong tagLogStarted = 9223407240018526368;

        /// <summary>
        /// Each row of the two-column matrix becomes one 64-bit value, with column 1 as the high
        /// half and column 0 as the low half. For example, {5, 1} gives 0x0000000100000005. A null
        /// cell throws when .Value is read.
        /// </summary>
        internal static ulong[] FormatHeaders(uint?[,] data)
        {
            var headers = new ulong[data.Length / 2];
            for (int i = 0; i < headers.Length; i++)
            {
                headers[i] = ((ulong)data[i, 1].Value << 32) + (ulong)data[i, 0].Value;
            }
            return headers;
        }

        /// <summary>
        /// Copies length items starting at index; Array.Copy throws if that range runs past the end
        /// of data.
        /// </summary>
        internal static T[] SubArray<T>(this T[] data, int index, int length)
        {
            var result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>
        /// The column count comes from the first row only, so a shorter later row throws
        /// IndexOutOfRangeException and a longer one is cut short. A null or empty list gives a 1x1
        /// matrix holding null.
        /// </summary>
        internal static object[,] ConvertToObjectMatrix(this List<uint[]> data)
        {
            if (data != null && data.Any())
            {
                int columns = data.First().Length;
                int rows = data.Count();
                object[,] result = new object[rows, columns];

                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < columns; j++)
                    {
                        result[i, j] = data[i][j];
                    }
                }
                return result;
            }
            else
            {
                return new object[1, 1];

            }
        }

        /// <summary>
        /// Buffer.BlockCopy only accepts arrays of primitive types, which is why other types are
        /// rejected here.
        /// </summary>
        public static T[] GetRow<T>(this T[,] array, int row)
        {
            if (!typeof(T).IsPrimitive)
                throw new InvalidOperationException("Not supported for managed types.");

            if (array == null)
                throw new ArgumentNullException("array");

            int cols = array.GetUpperBound(1) + 1;
            T[] result = new T[cols];

            // BlockCopy works in bytes, so this is the in-memory element size. Marshal.SizeOf
            // reports marshalled sizes, which differ for bool and char, so those two are fixed by
            // hand.
            int size;

            if (typeof(T) == typeof(bool))
                size = 1;
            else if (typeof(T) == typeof(char))
                size = 2;
            else
                size = System.Runtime.InteropServices.Marshal.SizeOf<T>();

            // For an int[3,4] and row 2, the copy starts at byte 2*4*4 = 32 and takes 16 bytes.
            Buffer.BlockCopy(array, row * cols * size, result, 0, cols * size);

            return result;
        }

        /// <summary>
        /// The bytes are ASCII decimal text. That number is written in hex and padded to six
        /// digits, and each pair of hex digits becomes one decimal part. For example, "66051"
        /// becomes hex 10203, padded "010203", giving "1.2.3i". Digits past the sixth are ignored.
        /// </summary>
        internal static string GetFirmwareFromBytes(byte[] fwInfo)
        {
            string rawVersion = Int32.Parse(Encoding.ASCII.GetString(fwInfo)).ToString("X");
            while (rawVersion.Length < 6)
                rawVersion = '0' + rawVersion;

            string version = (Int32.Parse(rawVersion.Substring(0, 2), System.Globalization.NumberStyles.HexNumber).ToString() + "."
                + Int32.Parse(rawVersion.Substring(2, 2), System.Globalization.NumberStyles.HexNumber).ToString() + "."
                + Int32.Parse(rawVersion.Substring(4, 2), System.Globalization.NumberStyles.HexNumber).ToString() + "i");

            return version;
        }

        /// <summary>
        /// Every 8 bytes hold one header. Start positions add up in stream order, so the data
        /// fields are assumed to sit back to back in that same order. If the stream length is not a
        /// multiple of 8, the last read throws.
        /// </summary>
        internal static List<ProductHeader> LoadProductHeaderFile(byte[] streamInf)
        {
            var inf = new List<ProductHeader>();
            int currentIndex = 0;
            for (int i = 0; i < streamInf.Length; i += 8)
            {
                var header = new ProductHeader()
                {
                    HexValue = BitConverter.ToUInt64(streamInf, i),
                };
                header.StartPosition = currentIndex;
                // A scalar takes one element of its physical type. Any other element type takes
                // Size elements.
                header.Length = header.tagElementType == tagelementtype.ID_ELEMENT_TYPE_SCALAR ? PhysicalTypeLength.Length(header.tagPhysicalType) : header.Size * PhysicalTypeLength.Length(header.tagPhysicalType);
                currentIndex += header.Length;
                inf.Add(header);
            }

            return inf;
        }

        /// <summary>
        /// Finds the first key mapped to the requested type (First throws if none exists) and
        /// returns null when no loaded header has that key. Otherwise the header's byte range is
        /// passed to the handler registered for the type.
        /// </summary>
        internal static object GetHeaderInfo(byte[] stream, List<ProductHeader> headers, ProductHeaderType type)
        {
            var value = ProductAreaHeaderHandlers.Types.Where(x => x.Value == type).First().Key;
            var header = headers.FirstOrDefault(x => x.HexValue == value);
            if (header == null)
                return null;

            var rbuffer = stream.SubArray(header.StartPosition, header.Length);
            return ProductAreaHeaderHandlers.Functions[ProductAreaHeaderHandlers.Types[value]](rbuffer);
        }

        internal static object GetHeaderInfo(byte[] stream, ProductHeader header)
        {
            if (header == null)
                return null;

            // Clamps the slice to the end of the stream. For example, start 100, length 20 and a
            // 110-byte stream give 10 bytes.
            int actualLength = (header.StartPosition + header.Length >= stream.Length) ? (stream.Length - header.StartPosition) : header.Length;

            var rbuffer = stream.SubArray(header.StartPosition, actualLength);
            return ProductAreaHeaderHandlers.Functions[ProductAreaHeaderHandlers.Types[header.HexValue]](rbuffer);
        }

        internal static void UpdateObservation(ObservationBase obs)
        {
            // The main timestamp is joined with a millisecond timestamp column if one exists;
            // failing that, a microsecond one, with isMs cleared so the fraction is added as
            // microseconds.
            var tsHeader = obs.GetHeaderByName("tsNow");
            var msHeader = obs.Headers.FirstOrDefault(o => o.QuantityUnit == tagquantityunits.ID_QU_TIMESTAMP && o.GreekPrefix == taghintgreekprefix.ID_GREEK_MILLI);
            bool isMs = true;
            if (msHeader == null)
            {
                msHeader = obs.Headers.FirstOrDefault(o => o.QuantityUnit == tagquantityunits.ID_QU_TIMESTAMP && o.GreekPrefix == taghintgreekprefix.ID_GREEK_MICRO);
                isMs = false;
            }
            ConcatenateTimeHeaders(obs, tsHeader, msHeader, isMs);

            // Start-time pairs for these observation kinds are always joined as milliseconds.
            if (obs is DisturbancesObservation)
            {
                var tsHeaderDist = obs.GetHeaderByName("TsDistStart") ?? obs.GetHeaderByName("DistStartTime");
                var msHeaderDist = obs.GetHeaderByName("TsDistStartMilli") ?? obs.GetHeaderByName("DistStartTimeMs");
                ConcatenateTimeHeaders(obs, tsHeaderDist, msHeaderDist, true);
            }
            else if (obs is InrushObservation)
            {
                var tsHeaderDist = obs.GetHeaderByName("TsInrushStart");
                var msHeaderDist = obs.GetHeaderByName("TsInrushStartMilli");
                ConcatenateTimeHeaders(obs, tsHeaderDist, msHeaderDist, true);
            }
            else if (obs is RVCObservation)
            {
                var tsHeaderDist = obs.GetHeaderByName("TsRVCStart");
                var msHeaderDist = obs.GetHeaderByName("TsRVCStartMilli");
                ConcatenateTimeHeaders(obs, tsHeaderDist, msHeaderDist, true);
            }
            else if (obs is MainsSignalling200msObservation)
            {
                // In records marked invalid, the validation cell is overwritten with an Invalid
                // enum object whose value is 1.
                var validHeaderDist = obs.GetHeaderByName("RecordValidationMsv") ?? obs.GetHeaderByName("RecordValidationMsr");
                foreach (var record in (obs.Records.Where(x => !x.IsValid)))
                {
                    record.Data[validHeaderDist.PositionInRawData] = new Utils.EnumObject()
                    {
                        Tipo = typeof(ValidRecord),
                        NomeEnumeracao = Enum.GetName(typeof(ValidRecord), ValidRecord.Invalid),
                        NomeLocalizacao = Utils.StringLocalizavel("ENUM_" + Enum.GetName(typeof(ValidRecord), ValidRecord.Invalid)),
                        Valor = 1
                    };

                }
            }
        }

        /// <summary>
        /// Does nothing unless both headers exist. The merged column keeps the timestamp header's
        /// name and takes the sub-second header's HexValue.
        /// </summary>
        internal static void ConcatenateTimeHeaders(ObservationBase obs, Header tsHeader, Header msHeader, bool hasMsHeader)
        {
            if (tsHeader != null && msHeader != null)
            {
                tsHeader.HexValue = msHeader.HexValue;
                obs.Headers.Remove(msHeader);
                obs.ColumnsCount -= 1;
                int indexTs = tsHeader.PositionInRawData;
                int indexMs = msHeader.PositionInRawData;
                // Columns after the removed one move down by one, and Position is reset to the new
                // raw index so both stay in step with the shortened record arrays.
                foreach (Header header in obs.Headers)
                {
                    if (header.PositionInRawData > indexMs)
                    {
                        header.PositionInRawData--;
                        header.Position = header.PositionInRawData;
                    }
                }
                foreach (var rec in obs.Records)
                {
                    // The casts expect a boxed DateTime and a boxed int in these cells; any other
                    // type throws InvalidCastException.
                    DateTime ts = (DateTime)rec.Data[indexTs];
                    int ms = (int)rec.Data[indexMs];
                    // A tick is 100 ns, so microseconds times 10 gives ticks. For example, 250 µs
                    // adds 2500 ticks.
                    ts = hasMsHeader ? ts.AddMilliseconds(ms) : ts.AddTicks(ms * 10L);
                    rec.Data[indexTs] = ts;

                    // Only the main timestamp also updates the record's own TimeStamp.
                    if (tsHeader.Name == "tsNow")
                    {
                        rec.TimeStamp = ts;
                    }

                    // The sub-second value is read before its cell is removed, so these steps must
                    // stay in this order.
                    var dataAux = rec.Data.ToList();
                    dataAux.RemoveAt(indexMs);
                    rec.Data = dataAux.ToArray();
                }
            }
        }

        /// <summary>
        /// Maps an index (0 to 38) to a signed offset in minutes. For example, index 3 gives
        /// -9*60-30 = -570 and index 24 gives 5*60+45 = 345.
        /// </summary>
        internal static Dictionary<int, int> TimeZoneIndexToMinutes = new Dictionary<int, int>
        {
            { 0, -12 * 60 },{ 1, -11 * 60 },{ 2, -10 * 60 },{ 3, -9 * 60 -30},{ 4, -9 * 60 },{ 5, -8 * 60 },
            { 6, -7 * 60 },{ 7, -6 * 60 },{ 8, -5 * 60 },{ 9, -4 * 60 -30},{ 10, -4 * 60 },{ 11, -3 * 60 -30},
            { 12, -3 * 60 },{ 13, -2 * 60 },{ 14, -60 },{ 15, 0 },{ 16, 60 },{ 17, 2 * 60 },{ 18, 60 * 3 },{ 19, 60 * 3 + 30 },
            { 20, 4 * 60},{ 21, 4 * 60 + 30},{ 22, 5 * 60 },{ 23, 5*60+30 },{ 24, 5*60+45 },{ 25, 6 * 60},{26, 6 *60 + 30},
            { 27, 7 *60 },{ 28, 8 * 60},{ 29, 9 * 60},{ 30, 9 *60 + 30},{ 31, 10 * 60 },{ 32, 10 * 60 + 30},{ 33, 11 * 60},
            { 34, 11 * 60 + 30 },{ 35, 12 * 60 },{ 36, 12 * 60 + 45},{37, 13 * 60},{ 38, 14 * 60},
        };
    }
}
