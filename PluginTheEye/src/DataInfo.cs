/*
 * Holds a sampling setup: interval, resolution and number of data points, plus the observed
 * collection of DataEntry items. All members are plain get/set properties with no validation and
 * no defaults beyond zero and null.
 */
using DorroVik;
using DorroVik.Core;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using PnPAL.Register;
using PnPAL;

namespace PluginTheEye
{
    public class DataInfo
    {
        int interval, resolution, datapoints;
        ObservableCollection<DataEntry> entries;


        public int Interval { get => interval; set => interval = value; }
        public int Resolution { get => resolution; set => resolution = value; }
        public int DataPoints { get => datapoints; set => datapoints = value; }
        public ObservableCollection<DataEntry> Entries { get => entries; set => entries = value; }
    }
}
