/*
 * Holds the XML-serialized chart configuration: a root list with the standard order range and the
 * one-block read flag, and for each plot its name, icon and phases. Members marked XmlIgnore are
 * runtime state that is neither read from nor written to the file.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace DorroVik.Instantanea.Harmonics
{
	public class InterharmonicsPlotList
	{
		[XmlAttribute("StandardOrders")]
		public string StandardOrders { get; set; }

		[XmlAttribute("ReadInOneBlock")]
		public bool ReadInOneBlock { get; set; }

		[XmlElement("InterharmonicsPlot")]
		public List<InterharmonicsPlot> PlotList { get; set; }
	}

	public class InterharmonicsPlot
	{
		[XmlAttribute("LocalizedName")]
		public string LocalizedName { get; set; }

		[XmlElement("InterharmonicsPhase")]
		public List<InterharmonicsPhase> InterharmonicsPhaseList { get; set; }

		[XmlIgnore]
		internal IInterharmonicsChart Chart { get; set; }

		[XmlIgnore]
		internal bool IsVisible { get; set; }

		[XmlElement("IconPath")]
		public string IconPath { get; set; }

		[XmlIgnore]
		internal int Index { get; set; }
	}
}
