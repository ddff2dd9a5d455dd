// Stand-in for GSF's COMTRADE schema: the channels and rates of a record, written as a .cfg file.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace GSF.COMTRADE
{
    /// <summary>What a channel of the record is.</summary>
    public class ChannelMetadata
    {
        public string Name { get; set; }
        public bool IsDigital { get; set; }
        public GSF.Units.EE.SignalType SignalType { get; set; }
    }

    /// <summary>A status (digital) channel of the .cfg file.</summary>
    public class DigitalChannel
    {
        public string Name { get; set; }
    }

    /// <summary>One sampling rate of the .cfg file, in effect up to sample EndSample.</summary>
    public class SampleRate
    {
        public double Rate { get; set; }
        public long EndSample { get; set; }
    }

    /// <summary>
    /// The configuration of a COMTRADE record (IEEE C37.111-1999): station, channels, line
    /// frequency, sampling rates, start time, data file type and time multiplier. Analog values
    /// are written in the .dat file as they are, so each channel's multiplier is 1 and its offset 0.
    /// </summary>
    public class Schema
    {
        public string StationName { get; set; }
        public string DeviceID { get; set; }
        public List<string> AnalogChannels { get; set; } = new List<string>();
        public DigitalChannel[] DigitalChannels { get; set; } = new DigitalChannel[0];
        public double NominalFrequency { get; set; }
        public SampleRate[] SampleRates { get; set; } = new SampleRate[0];
        public Ticks StartTime { get; set; }
        public bool IsBinary { get; set; }
        public double TimeFactor { get; set; } = 1.0;
        public bool WriteTimeFactor { get; set; } = true;

        /// <summary>The text of the .cfg file.</summary>
        public string FileImage
        {
            get
            {
                var inv = CultureInfo.InvariantCulture;
                var cfg = new StringBuilder();
                cfg.Append(StationName).Append(',').Append(DeviceID).Append(",1999\r\n");
                int analogs = AnalogChannels.Count, digitals = DigitalChannels.Length;
                cfg.AppendFormat(inv, "{0},{1}A,{2}D\r\n", analogs + digitals, analogs, digitals);
                for (int i = 0; i < analogs; i++)
                    cfg.AppendFormat(inv, "{0},{1},,,,1,0,0,-99999,99999,1,1,P\r\n", i + 1, AnalogChannels[i]);
                for (int i = 0; i < digitals; i++)
                    cfg.AppendFormat(inv, "{0},{1},,,0\r\n", i + 1, DigitalChannels[i].Name);
                cfg.Append(NominalFrequency.ToString(inv)).Append("\r\n");
                cfg.Append(SampleRates.Length.ToString(inv)).Append("\r\n");
                foreach (SampleRate rate in SampleRates)
                    cfg.AppendFormat(inv, "{0},{1}\r\n", rate.Rate, rate.EndSample);
                string start = StartTime.Value.ToString("dd/MM/yyyy,HH:mm:ss.ffffff", inv);
                cfg.Append(start).Append("\r\n").Append(start).Append("\r\n");
                cfg.Append(IsBinary ? "BINARY" : "ASCII");
                if (WriteTimeFactor)
                    cfg.Append("\r\n").Append(TimeFactor.ToString(inv));
                return cfg.ToString();
            }
        }
    }
}
