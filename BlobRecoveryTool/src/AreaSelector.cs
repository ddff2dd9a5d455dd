/*
 * Tracks the observations of one area, sums their sizes and the record counts each observation
 * reports, and raises a change notice when the selected total changes. Observation selectors
 * report through UpdateObservationCount, which keeps the latest count per selector and recomputes
 * SelectedAreaSize from all stored counts. Observations must be assigned before AreaSize or
 * MaxAreaSize is read, because both sum over it.
 */
using DorroVik.Log;
using DorroVik.Log.SD;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BlobRecoveryTool
{
    public class AreaSelector : INotifyPropertyChanged
    {
        private List<ProductHeaderData> productAreaHeaders;
        private SDAreaInformation area;
        /// <summary>
        /// Holds the latest count reported by each selector; selectors that never report add
        /// nothing to the total.
        /// </summary>
        private Dictionary<ObservationSelector, int> recordCount = new Dictionary<ObservationSelector, int>();
        private List<ObservationSelector> observations;
        private int selectedAreaSize;
        private PropertyChangedEventHandler propertyChanged;

        public AreaSelector(SDAreaInformation area, List<ProductHeaderData> productAreaHeaders)
        {
            this.ProductAreaHeaders = productAreaHeaders;
            this.area = area;
        }

        public string AreaName { get { return area.AreaName; } }

        public int AreaSize { get { return Observations.Sum(a => a.ObservationSize); } }

        public List<ProductHeaderData> ProductAreaHeaders { get { return productAreaHeaders; } private set { productAreaHeaders = value; } }

        public List<ObservationSelector> Observations { get { return observations; } set { observations = value; } }

        /// <summary>
        /// Each observation adds total records times header count times 4. The sum is done in long
        /// and cast to int at the end; 1000 records with 3 headers gives 12000.
        /// </summary>
        public int MaxAreaSize { get { return (int)Observations.Sum(a => (long)a.ObservationInformation.TotalRecords * a.Headers.Count * 4L); } }

        public int SelectedAreaSize
        { get { return selectedAreaSize; } set {
                // Setting an equal value raises no event.
                if (value != selectedAreaSize)
                {
                    selectedAreaSize = value;
                    if (propertyChanged != null)
                        propertyChanged(this, new PropertyChangedEventArgs("SelectedAreaSize"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChanged += value; }
            remove { propertyChanged -= value; }
        }

        internal void UpdateObservationCount(ObservationSelector observationSelector, int count)
        {
            // A repeat report from the same selector replaces its count instead of adding to it.
            if (!recordCount.ContainsKey(observationSelector))
                recordCount.Add(observationSelector, count);
            else
                recordCount[observationSelector] = count;
            // For example, counts of 5 and 7 give 12.
            SelectedAreaSize = recordCount.Sum(a => a.Value);
        }
    }
}
