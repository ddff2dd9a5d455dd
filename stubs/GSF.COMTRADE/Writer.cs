// Stand-in for GSF's COMTRADE Writer: builds the schema and writes the ASCII data records.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace GSF.COMTRADE
{
    public static class Writer
    {
        /// <summary>
        /// The schema of a record with the given analog channels (digital ones are left out), one
        /// sampling rate covering every sample, the start time and the line frequency.
        /// </summary>
        public static Schema CreateSchema(IEnumerable<ChannelMetadata> channels, string stationName, string deviceID, Ticks startTime,
            int sampleCount, bool isBinary, double timeFactor, double samplingRate, double nominalFrequency, bool writeTimeFactor)
        {
            return new Schema
            {
                StationName = stationName,
                DeviceID = deviceID,
                AnalogChannels = channels.Where(x => !x.IsDigital).Select(x => x.Name).ToList(),
                StartTime = startTime,
                IsBinary = isBinary,
                TimeFactor = timeFactor,
                NominalFrequency = nominalFrequency,
                WriteTimeFactor = writeTimeFactor,
                SampleRates = new[] { new SampleRate { Rate = samplingRate, EndSample = sampleCount } }
            };
        }

        /// <summary>
        /// Writes one line of the .dat file: the sample number, the time since the start of the
        /// record in microseconds divided by the time factor (or nothing, without writeTime) and
        /// the analog values.
        /// </summary>
        public static void WriteNextRecordAscii(StreamWriter output, Schema schema, Ticks timestamp, double[] values, uint sampleNumber, bool writeTime)
        {
            var inv = CultureInfo.InvariantCulture;
            var line = new StringBuilder(sampleNumber.ToString(inv)).Append(',');
            if (writeTime)
            {
                double microseconds = (timestamp.Value - schema.StartTime.Value).Ticks / 10.0;
                line.Append(System.Math.Round(microseconds / schema.TimeFactor).ToString(inv));
            }
            foreach (double value in values)
                line.Append(',').Append(value.ToString("R", inv));
            output.WriteLine(line.ToString());
        }
    }
}
