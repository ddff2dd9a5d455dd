/*
 * Merges several logs from the same instrument into one .blb file. StartMerge checks that all logs
 * share their instrument and recording settings, sorts them by log start, and takes the earliest
 * as master. It adds any observation types only the other logs have, appends every other log's
 * records to the master's matching observations, updates the master's headers and saves it to
 * DestinationPath. Blobs must be set by a constructor or the property before StartMerge; once it
 * succeeds, Blobs is null and the other logs are cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroVik.Data;
using DorroVik.DataView.Tables;
using DorroVik.Log;
using DorroVik.Log.Quantities;
using static DorroVik.Log.Quantities.Quantities;

namespace DorroVik.tools.applications
{
    public class BlobMergeLogic
    {
        public List<SuperBlob> Blobs { get; set; }
        public string DestinationPath { get; set; }

        public BlobMergeLogic() { }

        /// <summary>
        /// Files that ProtoOpen cannot open are dropped without notice, so Blobs may hold fewer
        /// entries than fileNames, or none.
        /// </summary>
        public BlobMergeLogic(string[] fileNames, string destinationPath)
        {
            Blobs = new List<SuperBlob>();
            foreach (var fileName in fileNames)
            {
                var blob = SuperBlob.ProtoOpen(fileName, false);
                if (blob != null)
                    Blobs.Add(blob);
            }
            DestinationPath = destinationPath;
        }

        public BlobMergeLogic(List<SuperBlob> blbs, string destinationPath)
        {
            Blobs = blbs;
            DestinationPath = destinationPath;
        }

        private bool Validate()
        {
            // Every log is compared with the first one in the list on six values, and one mismatch
            // fails the whole merge. An empty list passes, since All is true for no items.
            return Blobs.All(x => x.GetSerialNumber() == Blobs[0].GetSerialNumber() &&
                                  x.GetSysConn() == Blobs[0].GetSysConn() &&
                                  x.GetDaylightSavingTime() == Blobs[0].GetDaylightSavingTime() &&
                                  x.GetUdin() == Blobs[0].GetUdin() &&
                                  x.GetNominalFrequency() == Blobs[0].GetNominalFrequency() &&
                                  x.GetLogInterval() == Blobs[0].GetLogInterval());
        }

        /// <summary>
        /// Only header fields are copied, so the new observation starts without the source's
        /// records, which StartMerge then appends. It needs 'from' to hold an observation of this
        /// type and 'to' to hold none yet, since FirstOrDefault would otherwise return the older
        /// one.
        /// </summary>
        public void CopyObservation(SuperBlob from, SuperBlob to, ObservationType type)
        {
			// Add From Observation to To Blob
            to.Observations.Add(ObservationTools.AsObservationBase(type));

            var fromObs = from.Observations.FirstOrDefault(x => x.ObservationType == type);
            var toObs = to.Observations.FirstOrDefault(x => x.ObservationType == type);

            toObs.Headers = fromObs.Headers;
            toObs.FirstRegister = fromObs.FirstRegister;
            toObs.LastRegister = fromObs.LastRegister;
            toObs.LogInterval = fromObs.LogInterval;
            toObs.ObservationSize = fromObs.ObservationSize;
            toObs.RecordSize = fromObs.RecordSize;
            toObs.ColumnsCount = fromObs.ColumnsCount;
            toObs.FirstLogInterval = fromObs.FirstLogInterval;
        }

        public bool StartMerge()
        {
            try
            {
                // A failed check returns false before anything is changed or saved.
                if (!Validate())
                    return false;

                // Sorting by log start makes the earliest log the master and appends later logs'
                // records after earlier ones.
                Blobs = Blobs.OrderBy(x => x.GetDateTimeProductHeader(ProductHeaderType.LogStarted)).ToList();

                // With no logs, First throws, and the catch below turns that into false.
                var masterBlob = Blobs.First(); // BLB where the others will be merged into
								Blobs.Remove(Blobs.First()); // Remove master blob (just in case it's also in the list of blbs to merge)

                foreach (var blob in Blobs)
                {

                    // If they're not with the same observation contents, find more observations to copy from.
                    if (masterBlob.AvailableObservations != blob.AvailableObservations)
                    {
						// These are the flags set in this log but not in the master.
						foreach (ObservationType flag in Utils.GetFlags(blob.AvailableObservations & ~masterBlob.AvailableObservations))
						{
		                    // E.g. master flags A|B and log flags A|C leave only C, so only C is
		                    // copied.
		                    CopyObservation(blob, masterBlob, flag);
						}
                    }

                    masterBlob.Observations.ForEach(x =>
                    {
                        // Select changes the blob's current observation, so GetCurrentObservation
                        // below reads the one matching x; one this log lacks keeps its own records.
                        if (!blob.Select(x.ObservationType))
                            return;

                        x.Records.AddRange(blob.GetCurrentObservation().Records);
                        // Row count and size grow by the log's totals, and LastRegister moves to
                        // the last appended timestamp, or back to FirstRegister when there are no
                        // records.
                        x.RowsCount += blob.GetCurrentObservation().RowsCount;
                        x.ObservationSize += blob.GetCurrentObservation().ObservationSize;
                        x.LastRegister = x.Records.Any() ? x.Records.Last().TimeStamp : x.FirstRegister;
                    });
                }

                // Both valid-record headers get the same count, taken only from the master's
                // current observation.
                masterBlob
                .UpdateProductAreaHeader(
                ProductHeaderType.ValidRecords, masterBlob.GetCurrentObservation().Records.Count(x => x.IsValid));

                masterBlob
                .UpdateProductAreaHeader(
                ProductHeaderType.ValidRecordsPQ, masterBlob.GetCurrentObservation().Records.Count(x => x.IsValid));

                // LogStopped comes from the current observation's last register, converted to UTC.
                masterBlob
                .UpdateProductAreaHeader(
                ProductHeaderType.LogStopped, masterBlob.GetCurrentObservation().LastRegister.ToUniversalTime());

                // The MERGED bit is OR-ed in, keeping any origin flags already set.
                masterBlob.DataOrigin |= SuperBlob.DATA_ORIGIN.MERGED;

                // The merged-in logs are cleared and released before saving. After this Blobs is
                // null, so a second StartMerge fails inside Validate and returns false.
                Blobs.ForEach(x => x.Clear());
                Blobs = null;
                GC.Collect();
                masterBlob.ProtoSave(DestinationPath, false);
                masterBlob.Clear();
                masterBlob = null;

                return true;
            }
            catch
            {
            }
            // Any exception, including one from ProtoSave, ends here as false with no detail kept.
            return false;
        }
    }
}
