/*
 * Wraps the base log export reader to list a device's areas and observations, find records by
 * time, and pack the selected observations into a SuperBlob. Most readers first store an area path
 * in CurrentAreaPath, which later calls share. ExportSelectedObservations names the blob's area by
 * matching that path, so one of the path-setting methods must run before it. FindRecordIndex
 * binary-searches records by timestamp through GetRegisterDateTime. The export builds one
 * ObservationBase per selected observation from immutable plus user-selected headers, downloads
 * those columns and keeps the blob for GetSuperBlob.
 */
using DorroVik.Core;
using DorroVik.Data;
using DorroVik.DefEquipamentos;
using DorroVik.Log.SD;
using DorroVik.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BlobRecoveryTool
{
    public class PQExportFileHandler : DorroVik.Log.SD.LogPQExport
    {
        public PQExportFileHandler(string path) : base(path)
        {
        }

        internal List<SDAreaInformation> GetAreaInformation()
        {
            // ToList returns a new list, so callers can add or remove items without changing
            // AreaList.
            return AreaList.ToList();
        }

        internal List<EquipmentSDObservation> GetObservations(string path)
        {
            // Stores the area path that the other readers and FindPath share, then copies
            // ObservationList.
            this.CurrentAreaPath = path;
            return this.ObservationList.ToList();
        }

        internal List<ProductHeaderData> GetProductAreaHeaders(string path)
        {
            this.CurrentAreaPath = path;
            return LoadProductAreaHeaders();
        }

        internal List<DorroVik.Log.Header> GetObservationHeaders(SDAreaInformation area, EquipmentSDObservation eqObs)
        {
            var appDataPath = AppDomain.CurrentDomain.BaseDirectory;

            // It needs to set the area path before load headers

            this.CurrentAreaPath = area.AreaPath;
            return this.LoadHeadersFromAnObservation(eqObs);
        }

        internal DateTime FindRegisterTime(EquipmentSDObservation eqObs, List<Header> immutableHeaders, int recordIndexFromInterval)
        {
            // Throws if no header is named "$DATE_TIME". Otherwise the record index is turned into
            // a time by GetRegisterDateTime with the timestamp-header flag set.
            Header initialTimestampHeader = immutableHeaders.FirstOrDefault(header => header.Name == "$DATE_TIME") ?? throw new Exception("No DateTime Header found in ImmultableHeaders!");

            Header finalDateTime = immutableHeaders.FirstOrDefault(header => header.Name == "$DATE_TIME");
            return GetRegisterDateTime(eqObs, recordIndexFromInterval, finalDateTime != null);
        }

        /// <summary>
        /// Binary search that expects record times in ascending order. Backward returns the first
        /// record at or after time, and forward the last record at or before it. It returns -1 when
        /// time lies after the last record (backward) or before the first (forward).
        /// </summary>
        internal int FindRecordIndex(EquipmentSDObservation obs, DateTime time, bool backward, bool useTimestampHeader)
        {
            int min = 0;
            int max = (int)obs.TotalRecords;
            int mid = min;

            if (backward)
            {
                DateTime maxDate = GetRegisterDateTime(obs, max - 1, useTimestampHeader);
                if (maxDate < time)
                {
                    return -1;
                }
            }
            if((!backward) && (GetRegisterDateTime(obs, 0, useTimestampHeader) > time))
            {
                return -1;
            }

            while (min < max)
            {
                mid = (min + max) / 2;
                int idx;
                var currTime = GetRegisterDateTime(obs, mid, useTimestampHeader);
                // On an exact hit, equal times are walked one by one, so the earliest equal record
                // is returned backward and the latest equal one forward.
                if (currTime == time)
                {
                    if (backward)
                    {
                        for (idx = mid; idx >= 0; idx--)
                        {
                            if(GetRegisterDateTime(obs, idx, useTimestampHeader) < currTime)
                            {
                                return idx + 1;
                            }
                        }
                        return 0;
                    }
                    else
                    {
                        for (idx = mid; idx < (int)obs.TotalRecords; idx++)
                        {
                            if (GetRegisterDateTime(obs, idx, useTimestampHeader) > currTime)
                            {
                                return idx - 1;
                            }
                        }
                        return (int)obs.TotalRecords;
                    }
                }
                if (time < currTime)
                {
                    max = mid;
                }
                else
                {
                    min = mid + 1;
                }

            }

            // The loop only exits once min reaches max, so this branch is not reached and max, or
            // max - 1 for a forward search, is the result.
            if(min != max)
            {
                return mid;
            }
            // Example: with times 10, 20, 30 and time 25, mid 1 (20) sets min to 2 and mid 2 (30)
            // sets max to 2, so backward gives index 2 and forward gives 1.
            return backward ? max : max - 1;
        }

        internal void ExportSelectedObservations(AreaSelector areaSelect)
        {
            try
            {
                var selectedObservations = areaSelect.Observations.Where(ob => ob.ObservationInformation.IsSelectedForDownload);
                ObservationType observationType = 0;

                // ORs the type flags of every observation in the area into the SuperBlob's
                // observation type, whether or not it is selected.
                foreach (var obs in areaSelect.Observations.Select(ob => ob.ObservationInformation))
                {
                    observationType = observationType | obs.ObservationType;
                }

                var currPath = AppDomain.CurrentDomain.BaseDirectory;
                List<ProductHeaderData> prodAreaHeaders = LoadProductAreaHeaders();

                List<ObservationBase> obsBase = new List<ObservationBase>();

                foreach (var observationInfo in selectedObservations)
                {
                    // Create a base observation
                    var obsBaseInstance = ObservationTools.AsObservationBase(observationInfo.ObservationInformation.ObservationType);

                    // get all headers (including the selected ones)
                    List<Header> newHeaders = new List<Header>(observationInfo.ImmutableHeaders);
                    // The header order is all immutable headers first, then the user's selected
                    // quantities.
                    newHeaders.AddRange(observationInfo.Viewer.quantitySelector.SelectedHeaders);
                    obsBaseInstance.AddHeaders(newHeaders.Select(header => header.HexValue).ToArray(), Path.Combine(currPath, "equip", Meter.GetCapabilityAddress(default(EquipmentCapability)), this.EquipmentDefinition.GetCapability(default(EquipmentCapability))), 0, 1, 2, false);


                    // Donwload the actual data
                    // Get the indexes

                    List<int> indexes = new List<int>();

                    // Every immutable header keeps its column position. After that, each regular
                    // header at position idx minus the immutable count is kept only if it is
                    // selected. Example: 2 immutable and 3 regular headers with only the second
                    // one selected give 0, 1, 3.
                    int idx = 0;
                    foreach (var immutHeader in observationInfo.ImmutableHeaders)
                    {
                        indexes.Add(idx++);
                    }
                    while (idx < observationInfo.Headers.Count + observationInfo.ImmutableHeaders.Count)
                    {
                        // Check if it is selected
                        if (newHeaders.Contains(observationInfo.Headers[idx - observationInfo.ImmutableHeaders.Count]))
                        {
                            indexes.Add(idx);
                        }
                        idx++;
                    }

                    // Downloads the rows between the viewer's minimum and maximum date-time
                    // indexes, keeping only the listed columns out of the full column count.
                    uint[,] rawData = this.DownloadRecordInterval(observationInfo.ObservationInformation, observationInfo.Viewer.MinimumDateTimeIndex, observationInfo.Viewer.MaximumDateTimeIndex, indexes.ToArray(), observationInfo.Headers.Count + observationInfo.ImmutableHeaders.Count);

                    obsBaseInstance.ColumnsCount = obsBaseInstance.Headers.Count;
                    obsBaseInstance.RowsCount = rawData.GetLength(0);

                    // The instance is added even when no rows come back, so an empty observation
                    // still goes into the blob with its headers and counts.
                    obsBase.Add(obsBaseInstance);

                    if (obsBaseInstance.RowsCount != 0)
                    {
                        // Times use the product area time zone when it has a value, otherwise the
                        // local one.
                        obsBaseInstance.AddRecords((object[,])DorroVik.Utils.ToObjectMatrix(rawData, obsBaseInstance.ColumnsCount, obsBaseInstance.RowsCount), _productAreaTimeZoneValue.HasValue ? _productAreaTimeZoneValue.Value : ObservationTools.LocalTimeZoneInfo);
                        // Each cell is a uint, so a record takes 4 bytes per header.
                        obsBaseInstance.RecordSize = obsBaseInstance.Headers.Count * 4;
                        // A log time of zero is replaced by 86400.
                        obsBaseInstance.LogInterval = observationInfo.ObservationInformation.LogTime == 0 ? 86400 : observationInfo.ObservationInformation.LogTime;
                        obsBaseInstance.FirstRegister = obsBaseInstance.Records.First().TimeStamp;
                        obsBaseInstance.LastRegister = obsBaseInstance.Records.Last().TimeStamp;
                        // Example: 3 columns and 10 rows give 4 * 3 * 12 = 144.
                        obsBaseInstance.ObservationSize = 4 * obsBaseInstance.ColumnsCount * (2 + obsBaseInstance.RowsCount);
                        GC.Collect();
                    }
                }

                // AreaList.First(FindPath) throws if no area's path equals CurrentAreaPath.
                _superBlob = new SuperBlob(observationType)
                {
                    AreaName = this.AreaList.First(FindPath).AreaName,
                    EquipmentDescription = (EquipInfoBase)EquipmentDefinition,
                    SerialNumber = LoadSerialNumber(prodAreaHeaders),
                    ExtendedSerialNumber = GetExtendedSerialNumber(prodAreaHeaders),
                    Observations = obsBase,
                    SoftwareVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion,
                    Description = string.Empty,
                    TimeZoneValue = _productAreaTimeZoneValue.HasValue ? _productAreaTimeZoneValue.Value : ObservationTools.LocalTimeZoneInfo,
                    ProductAreaHeaders = prodAreaHeaders
                };

                GC.Collect();
            }
            catch
            {
                throw;
            }
        }

        internal string GetExtendedSerialNumber(List<ProductHeaderData> header)
        {
            return LoadExtendedSerialNumber(header);
        }

        internal object GetSuperBlob()
        {
            // Returns the blob built by the last ExportSelectedObservations call, typed as object.
            return _superBlob;
        }

        private bool FindPath(SDAreaInformation ar)
        {
            return ar.AreaPath == this.CurrentAreaPath;
        }
    }
}
