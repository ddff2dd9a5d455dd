/*
 * Holds the XML-loaded configuration lists and the grid columns that show alarms, and re-applies
 * those columns' templates from application resources when rows need redrawing. The column
 * properties are excluded from XML and must be assigned before any Update method is called.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Alarm
{
    public class Alarmes
    {
        public List<Grandeza> Grandezas { get; set; }

        public List<Acao> Acoes { get; set; }

        [XmlAttribute("Max")]
        public int Max { get; set; }

        public Tolerancia Tolerancia { get; set; }

        [XmlIgnore]
        public GridViewColumn MinimumColumn { get; set; }

        [XmlIgnore]
        public GridViewColumn MaximumColumn { get; set; }

        [XmlIgnore]
        public GridViewColumn IDColumn { get; set; }
        [XmlIgnore]
        public GridViewColumn TrigColumn { get; set; }

        public void UpdateMinMaxColumnTemplates()
        {
            // Clearing before reassigning makes the property actually change. Assigning the same
            // resource instance again would not make WPF reselect templates for existing cells.
            MinimumColumn.CellTemplateSelector = null;
            MinimumColumn.CellTemplateSelector = Application.Current.Resources["ALARMMinimumColumnTemplateSelector"] as DataTemplateSelector;
            MaximumColumn.CellTemplateSelector = null;
            MaximumColumn.CellTemplateSelector = Application.Current.Resources["ALARMMaximumColumnTemplateSelector"] as DataTemplateSelector;
        }

        public void UpdateIDColumnTemplate()
        {
            // Same null-then-set step, here for a plain CellTemplate.
            IDColumn.CellTemplate = null;
            IDColumn.CellTemplate = Application.Current.Resources["ALARMIDColumnTemplate"] as DataTemplate;
        }
        public void UpdateTriggeredAlarms()
        {
            TrigColumn.CellTemplate = null;
            TrigColumn.CellTemplate = Application.Current.Resources["ALARMTriggeredColumnTemplate"] as DataTemplate;
        }
    }
}
