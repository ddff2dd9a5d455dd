/*
 * Wraps the current observation of a blob for charting. The constructor rejects unsupported or
 * non-OK observations, then groups the observation's headers into min/max/avg sets through
 * CompleteHeaders. Every other member reads the stored Observation or the grouped Headers, so
 * nothing works unless the constructor succeeded. Headers named "tsNow" are skipped wherever a
 * first or usable header is sought.
 */
using DorroVik.Data;
using DorroVik.Log;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PluginStatisticalAnalysis
{
    internal class ChartLogic
    {
        private static readonly ObservationType SupportedObservationTypes = (ObservationType)103;
        private static readonly ObservationType SupportedDefaultTypes = (ObservationType)3;

        public SuperBlob DataSource { get; set; }

        public List<float> MaxSeries;
        public List<float> AvgSeries;
        public List<float> MinSeries;
        public string blobname;

        public List<CompleteHeaders> Headers;
        public ObservationBase Observation;

        public ChartLogic(SuperBlob blob)
        {
            this.DataSource = blob;
            this.blobname = blob.GetPath();

            var rObs = DataSource.GetCurrentObservation();
            // Only the observation fetched here is checked; Observation is fetched again below,
            // and Observation must be set before AllHeaders runs, since AllHeaders reads it.
            if (!IsObservationSupported(rObs) || rObs.GetState() != ObservationBase.STATE.OK)
            {
                throw new FormatException("Invalid Observation.");
            }
            Observation = DataSource.GetCurrentObservation();
            Headers = this.AllHeaders();
        }



        /// <summary>
        /// Accepts a type only when all of its bits lie inside the SupportedObservationTypes mask,
        /// so a type whose value is 0 also passes; a null observation fails.
        /// </summary>
        public static bool IsObservationSupported(ObservationBase obs)
        {
            if (obs == null)
                return false;
            return (SupportedObservationTypes & obs.ObservationType) == obs.ObservationType;
        }

        internal string GetFirstHeaderName()
        {
            return GetFirstHeader().Name;
        }

        /// <summary>
        /// First throws InvalidOperationException when the list is empty or holds only "tsNow";
        /// HasValidHeaders tests the same condition, so calling it first avoids the exception.
        /// </summary>
        internal Header GetFirstHeader()
        {
            return Observation.Headers.Where(x => x.Name != "tsNow").First();
        }

        /// <summary>
        /// Yields the unit of the first header with exactly that name, or the type's default value
        /// when no header matches.
        /// </summary>
        internal tagquantityunits GetQuantity(string header)
        {
            return Observation.Headers.Where(x => x.Name == header)
                                      .Select(y => y.QuantityUnit)
                                      .FirstOrDefault();
        }

        public ObservableCollection<string> GetHeaderNames()
        {
            ObservableCollection<string> allnames = new ObservableCollection<string>();
            foreach (CompleteHeaders item in Headers)
            {
                allnames.Add(item.name);
            }

            return allnames;
        }


        internal DateTime GetLastRegister()
        {
            return Observation.LastRegister;
        }

        internal DateTime GetFirstRegister()
        {
            return Observation.FirstRegister;
        }


        /// <summary>
        /// The quantity argument is looked up as a header name; an unknown name throws instead of
        /// yielding an empty list.
        /// </summary>
        public List<object> HeaderValues(string quantity, bool isValid = false)
        {
            Header h = this.Observation.GetHeaderByName(quantity);

            if (h == null)
            {
                throw new Exception("Header not found.");
            }

            return this.Observation.GetAllObjects(h, isValid);
        }

        internal bool HasValidHeaders()
        {
            return Observation.Headers.Exists(x => x.Name != "tsNow");
        }


        public float GetInterval()
        {
            return Observation.LogInterval;
        }

        /// <summary>
        /// Each header is compared with one representative of every existing set (max, else min,
        /// else avg), added to each set it matches, and otherwise starts a new set. Example:
        /// MinVaN, MaxVaN and AvgVaN with equal attributes end up in one set, which FinalizeList
        /// then names from MinVaN.
        /// </summary>
        internal List<CompleteHeaders> AllHeaders()
        {
            List<CompleteHeaders> myL = new List<CompleteHeaders>();


            for (int i = 0; i < this.Observation.Headers.Count; i++)
            {
                int found = 0;
                for (int aux = 0; aux < myL.Count; aux++)
                {
                    if (CompleteHeaders.VerifyEqualityBetweenHeaders(Observation.Headers[i], myL[aux].getNotNull()))
                    {
                        found = 1;
                        myL[aux].trytoAdd(Observation.Headers[i]);
                    }
                }
                if (found == 0)
                {
                    CompleteHeaders cH = new CompleteHeaders();
                    cH.trytoAdd(Observation.Headers[i]);
                    myL.Add(cH);
                }
            }
            myL = CompleteHeaders.FinalizeList(myL);
            return myL;
        }
    }
}
