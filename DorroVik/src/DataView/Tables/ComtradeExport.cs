/*
 * Writes the waveform data of a SuperBlob as COMTRADE ASCII file pairs using GSF.COMTRADE. The
 * first Waveform observation is split into runs of consecutive valid records, and each run becomes
 * a .cfg and .dat pair numbered from 0. The schema takes its analog channels from every header
 * except "tsNow", its sample rate from a product-area header, and a nominal frequency of 50 or 60.
 * Only the float values of each record are written as samples.
 */
using GSF.COMTRADE;
using GSF.Units.EE;
using DorroVik.Data;
using DorroVik.Log;
using DorroVik.Log.Quantities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DorroVik.DataView.Tables
{
    using Header = DorroVik.Log.Header;

    public class ComtradeExport
    {
        /// <summary>
        /// Gives 60 when the header is missing or holds _60Hertz, and 50 for any other value.
        /// </summary>
        private double NominalFrequency
        {
            get
            {
                ProductHeaderData pd = _source.GetProductAreaHeader(ProductHeaderType.NominalFreq);
                if (pd == null)
                    return 60;
                
                if ((Quantities.NominalFrequency)pd.Data != Quantities.NominalFrequency._60Hertz)
                    return 50;
                return 60;
            }
        }

        private SuperBlob _source;
        
        public ComtradeExport(SuperBlob source)
        {
            _source = source;
        }
        
        /// <summary>
        /// Writes nothing when there is no Waveform observation. The extension of path is dropped
        /// and the run index appended: "out.xyz" gives out0.dat and out0.cfg, then out1.dat and
        /// out1.cfg for the next run.
        /// </summary>
        public void ToComtrade(string path, string stationName = "")
        {
            if(!this._source.Observations.Any(x=>x.ObservationType == ObservationType.Waveform))
                return;

            int i = 0;
            foreach (WaveformObservation obs in SplitObservation())
            {
                string pathDat = string.Format("{0}{1}.dat", Path.ChangeExtension(path, null), i++);
                string pathCfg = Path.ChangeExtension(pathDat, ".cfg");

                var schema = CreateSchema(obs, stationName);

                using (var cfgStream = new StreamWriter(pathCfg))
                    cfgStream.WriteLine(schema.FileImage);

                using (var datStream = new StreamWriter(pathDat))
                {
                    // Record numbers restart at 1 in each .dat file.
                    uint recordNumber = 1;
                    foreach (var record in GetRecord(obs))
                        Writer.WriteNextRecordAscii(datStream, schema, record.time, record.data, recordNumber++, true);
                }
            }
        }

        /// <summary>
        /// The start time is the first record's timestamp, and one sample-rate segment covers all
        /// of the run's records. The schema gets no digital channels.
        /// </summary>
        private Schema CreateSchema(WaveformObservation obs, string stationName)
        {
            GSF.Ticks stampStart = new GSF.Ticks(obs.Records.First().TimeStamp);
            string deviceName = this._source.EquipmentDescription.Equipamento.Name;

            Schema schema = GSF.COMTRADE.Writer.CreateSchema(this.Channels(obs), stationName, deviceName, stampStart, obs.Records.Count,
                                                             false, 1.0, 30.0, NominalFrequency, true);
            schema.DigitalChannels = new DigitalChannel[0];
            schema.SampleRates = new SampleRate[] 
            {                    
                new SampleRate { EndSample = obs.Records.Count, Rate = GetSampleRate() }
            };

            return schema;
        }

        private IEnumerable<ChannelMetadata> Channels(WaveformObservation obs)
        {
            foreach (var header in obs.Headers.Where(x => x.Name != "tsNow"))
                yield return CreateChannelMetaData(header);
        }

        private ChannelMetadata CreateChannelMetaData(Header header)
        {
            return new ChannelMetadata
            {
                Name = header.Name,
                IsDigital = false,
                SignalType = SignalType.NONE
            };
        }

        /// <summary>
        /// The inner loop moves currentRow forward past each valid record, and the outer ++ then
        /// skips the invalid record that stopped it. For records V V I V this yields [0,1] and then
        /// [3]. A run of invalid records produces empty observations, which are not returned.
        /// </summary>
        private IEnumerable<WaveformObservation> SplitObservation()
        {
            WaveformObservation original = this._source.Observations.First(x => x.ObservationType == ObservationType.Waveform) as WaveformObservation;
            
            if (original.Records.Count == 0)
                yield break;
            
            for (int currentRow = 0; currentRow < original.Records.Count; currentRow++)
            {
                WaveformObservation obs = new WaveformObservation(original.Headers);
                for(int i = currentRow; i < original.Records.Count && original.Records[i].IsValid; i++)
                {
                    LogRecord record = original.Records[i];
                    obs.Records.Add(record);
                    currentRow++;
                }
                if (obs.Records.Count > 0)
                    yield return obs;
            }
        }

        private IEnumerable<(GSF.Ticks time, double[] data)> GetRecord(WaveformObservation obs)
        {
            foreach (LogRecord record in obs.Records)
                yield return (new GSF.Ticks(record.TimeStamp), ObjectToDoubleArray(record.Data));
        }

        /// <summary>
        /// Non-float entries are dropped, and the remaining floats keep their order.
        /// </summary>
        private double[] ObjectToDoubleArray(object[] data)
        {
            List<double> ret = new List<double>();
            foreach (var d in data.Where(x => x is float))
                ret.Add(Convert.ToSingle(d));

            return ret.ToArray();
        }

        /// <summary>
        /// Maps the header's rate code to kHz using the table below, defaulting to 170 when the
        /// header is missing. An unlisted code throws KeyNotFoundException from the dictionary
        /// lookup.
        /// </summary>
        private double GetSampleRate()
        {
            //   170khz 0
            //   128khz 1
            //    64khz 2
            //    32khz 3
            //    16khz 4
            //     8khz 8 (0x08)
            var cDict = new Dictionary<int, int>
            {
                {0, 170},
                {1, 128},
                {2, 64},
                {3, 32 },
                {4, 16 },
                {8, 8  }
            };

            int? metaData = (int?)this._source.GetProductAreaHeader(ProductHeaderType.LogSamplesRate)?.Data;
            int rate = metaData != null ? cDict[metaData.Value] : 170;

            // Code 0 with a nominal frequency of 60 Hz gives 204 instead of 170.
            if (metaData == 0 && this.NominalFrequency > 59)
                rate = 204;

            return rate;
        }
    }
}
