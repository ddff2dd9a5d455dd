/*
 * Groups the quantities drawn on one vertical axis; an optional EnablingRule decides whether the
 * whole group is offered for the connected meter.
 */
using static DorroVik.DataView.Charts.LineChartView;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DorroVik.Oscillography
{
    public class OscillographyAxis
    {
        [XmlAttribute("AxisName")]
        public string AxisName { get; set; }

        [XmlAttribute("AxisPosition")]
        public Axis AxisPosition { get; set; }

        public EnablingRule EnablingRule { get; set; }

        [XmlElement("Oscillography")]
        public List<Oscillography> OscillographyBlocks { get; set; }
    }
}
