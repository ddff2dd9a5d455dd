using System;
using System.ComponentModel;
using DorroVik.Data;

namespace DorroVik.Log
{
    /// <summary>
    /// One observation of a meter's log area as the download lists offer it: its kind, record
    /// count, time range and whether it is ticked for download.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class EquipmentObservation : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public EquipmentObservation(int recordsCount)
        {
            RecordsCount = recordsCount;
        }

        public int RecordsCount { get; private set; }

        public ObservationType ObservationType { get; set; }

        public string LocalizedName { get; set; }

        public DateTime StartDateTime { get; set; }

        public DateTime EndDateTime { get; set; }

        public bool ShowRecordCount { get; set; }

        private bool _isSelectedForDownload;
        /// <summary>
        /// Raises PropertyChanged on every set, so that select-all shows in the bound check boxes.
        /// </summary>
        public bool IsSelectedForDownload
        {
            get
            {
                return _isSelectedForDownload;
            }
            set
            {
                _isSelectedForDownload = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelectedForDownload"));
            }
        }
    }

    /// <summary>
    /// A log area of the meter: its name and the area number the meter gives it.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class EquipmentArea
    {
        public string Name { get; set; }

        public int Index { get; set; }
    }

    /// <summary>
    /// One slice of the memory map: an area, the free space or the system's share, in percent of
    /// the meter's memory.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class AreaMap
    {
        public string Name { get; set; }

        public float Percentage { get; set; }
    }
}
