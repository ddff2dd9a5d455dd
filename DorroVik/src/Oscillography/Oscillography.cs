/*
 * Describes one oscillography quantity: where its samples live on the meter, how to draw it, and
 * the samples last read. Subclasses override UpdateTargets to read the meter and fill Values; the
 * chart then plots Values against the axis in ShowOnAxis.
 */
using PnPAL;
using DorroVik.Core;
using DorroVik.Instantanea;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace DorroVik.Oscillography
{
    [XmlInclude(typeof(OscillographyP600))]
    [XmlInclude(typeof(OscillographyShark))]
    [XmlInclude(typeof(OscillographyIMS))]
    public class Oscillography
    {
        public string QuantityName { get; set; }
        public OxyPlotColor Color { get; set; }
        public string StartingAddress { get; set; }
        public int RequestLength { get; set; }
        public string IconPath { get; set; }

        /// <summary>
        /// Set by OscillographyLogic before each read: true only for the first active block in a
        /// pass.
        /// </summary>
        [XmlIgnore]
        public bool Leading { get; set; }

        /// <summary>
        /// Replaced with a new collection on each read, so a chart series bound to the old
        /// collection must be re-added to show the new samples.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<OscillographyValue> Values { get; set; }

        [XmlIgnore]
        public DorroVik.DataView.Charts.LineChartView.Axis ShowOnAxis { get; set; }

        /// <summary>
        /// Does nothing here; subclasses do the meter reads.
        /// </summary>
        public virtual void UpdateTargets(Meter equip)
        {
        }
    }
}
