/*
 * XML layout of a harmonics configuration: a list of plots, each grouping phases under a localized
 * name and an icon, plus the standard order text and the one-block read flag.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DorroVik.Instantanea.Harmonics
{
  public class HarmonicsPlotList
  {
    [XmlAttribute("StandardOrders")]
    public string StandardOrders { get; set; }

    [XmlAttribute("ReadInOneBlock")]
    public bool ReadInOneBlock { get; set; }

    [XmlElement("HarmonicsPlot")]
    public List<HarmonicsPlot> PlotList { get; set; }
  }

  public class HarmonicsPlot
  {
    [XmlAttribute("LocalizedName")]
    public string LocalizedName { get; set; }

    [XmlElement("HarmonicsPhase")]
    public List<HarmonicsPhase> HarmonicsPhaseList { get; set; }

    /// <summary>
    /// Runtime-only fields, left out of the XML.
    /// </summary>
    [XmlIgnore]
    internal IHarmonicsChart Chart { get; set; }

    [XmlIgnore]
    internal bool IsVisible { get; set; }

    [XmlElement("IconPath")]
    public string IconPath { get; set; }

    [XmlIgnore]
    internal int Index { get; set; }
  }
}
