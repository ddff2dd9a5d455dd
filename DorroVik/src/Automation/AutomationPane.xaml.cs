/*
 * Code-behind for a grid that shows a meter's automation outputs and category editors. The
 * constructor deserializes the meter's Automation setup, runs its initial load and builds the
 * reset and monitoring lists before InitializeComponent runs. A combo box change writes the chosen
 * category value to the output's meter register, and a button opens a configuration window for the
 * element in its Tag. Monitoring starts and stops a real-time handler. That handler is built on
 * first use from the monitorable quantities of every monitored point, and IsMonitoring reports the
 * state through PropertyChanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using System.Windows.Media.Effects;
using DorroVik.Core;
using DorroVik.Instantanea;
using DorroVik.DefEquipamentos;
using DorroVik.StatusServices;

namespace DorroVik.Automation
{
    /// <summary>
    /// Interaction logic for AutomationPane.xaml
    /// </summary>
    public partial class AutomationPane : Grid, INotifyPropertyChanged
    {
        [System.Reflection.Obfuscation(Feature = "renaming")]
        public System.Collections.Generic.List<Output> OutputList { get; set; }
        [System.Reflection.Obfuscation(Feature = "renaming")]
        public System.Collections.Generic.List<CategoryEditor> CategoryEditionList { get; set; }
        [System.Reflection.Obfuscation(Feature = "renaming")]
        public System.Collections.Generic.List<CategoryEditor> ElementResetList { get; set; }
        [System.Reflection.Obfuscation(Feature = "renaming")]
        public System.Collections.Generic.List<CategoryEditor> MonitoredPoints { get; set; }

        /// <summary>
        /// Backing field for IsMonitoring. Its setter raises PropertyChanged only when the value
        /// differs, so setting the same state twice notifies once.
        /// </summary>
        private bool _IsMonitoring;
        [System.Reflection.Obfuscation(Feature = "renaming")]
        public bool IsMonitoring
        {
            get { return this._IsMonitoring; }

            set
            {
                if (value != this._IsMonitoring)
                {
                    this._IsMonitoring = value;
                    this.NotifyPropertyChanged("IsMonitoring");
                }
            }
        }

        private Meter _equipment;
        private Automation _automationElement;

        /// <summary>
        /// Main Constructor
        /// </summary>
        /// <param name="eq"></param>
        public AutomationPane(Meter eq)
        {
            // Stored before LoadItems, because LoadItems reads the capability file path from the
            // meter.
            _equipment = eq;
            _automationElement = LoadItems();
            _automationElement.Equipment = eq;
            // Any failure in the initial load is reported as an error status and leaves the reset
            // and monitoring lists empty. This includes a register value that matches no category.
            // OutputList and CategoryEditionList keep what LoadItems set.
            try
            {
                _automationElement.LoadInitialInfo();
                ElementResetList = _automationElement.LoadResetList();
                MonitoredPoints = _automationElement.LoadMonitoredPoints();
            }
            catch
            {
                StatusHandler.Default.Status = new ErrorStatus("AUTOMATION_ErroCommTentarZerar", "AUTOMATION_ErroCarregarLista_Hint");
                ElementResetList = new List<CategoryEditor>(); 
                MonitoredPoints = new List<CategoryEditor>();
            }
            // Runs after every list property is assigned, so the lists are already in place when
            // the markup is built.
            InitializeComponent();
        }

        /// <summary>
        /// Load Automation object from XML
        /// </summary>
        /// <returns></returns>
        private Automation LoadItems()
        {
            // Deserializes the file at the meter's Automation capability path. The pane then
            // exposes the same list instances that the Automation object holds.
            Automation automationElement = Utils.LoadXMLFile.GetDeserializedXML(this._equipment.GetCapabilityFullPath(EquipmentCapability.Automation), typeof(Automation)) as Automation;
            this.OutputList = automationElement.Outputs;
            this.CategoryEditionList = automationElement.CategoryEditors;

            return automationElement;
        }

        /// <summary>
        /// Handle Button logic for all Category Edition Options
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CategoryEditionItem_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's Tag carries the Element to edit. The window is shown modally
            // over the main window only when it reports Initialized.
            ElementConfigurationWindow ecw = new ElementConfigurationWindow((sender as FrameworkElement).Tag as Element, this._equipment);
            if (ecw.Initialized)
            {
                ecw.Owner = Application.Current.MainWindow;
                ecw.ShowDialog();
            }

        }

        /// <summary>
        /// If a selection is made, make the required modifications on the Equipment IO
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo box's Tag is the Output, and its SelectedCategory is read here, so it must
            // already hold the new choice. Outputs without a binding register name are left
            // untouched.
            Output selectedOutput = (sender as FrameworkElement).Tag as Output;
            if (!string.IsNullOrEmpty(selectedOutput.CategoryBindingName))
            {
                try
                {
                    // The register is invalidated before the new value is assigned. If the write
                    // fails, the error status carries a hint key saying some changes were not
                    // saved.
                    this._equipment.Registers[selectedOutput.CategoryBindingName].Invalidate();
                    this._equipment.Registers[selectedOutput.CategoryBindingName].Value = selectedOutput.SelectedCategory.CategoryValue;
                }
                catch
                {
                    StatusHandler.Default.Status = new ErrorStatus("AUTOMATION_ErroCommTentarZerar", "AUTOMATION_AlgumasMudancasNaoForamSalvas_Hint");
                }
            }
        }

        private RealTimeHandler rth;
        /// <summary>
        /// Built on the first access from StartMonitoring or StopMonitoring and then kept, so later
        /// changes to MonitoredPoints do not reach it.
        /// </summary>
        private RealTimeHandler RealTimeHandler { get { return this.rth ?? (this.rth = InitializeRealTimeHandler()); } }

        /// <summary>
        /// Sets IsMonitoring before starting the handler's timer with an argument of 1000. The
        /// first call also builds the handler.
        /// </summary>
        internal void StartMonitoring()
        {
            IsMonitoring = true;
            RealTimeHandler.StartTimer(1000);
        }

        private RealTimeHandler InitializeRealTimeHandler()
        {
            // Puts every monitorable quantity block from every element of every monitored point
            // into a single group, in list order. For example, two points with two elements of
            // three blocks each give one group of twelve blocks.
            List<Grupo> grupos = new List<Grupo>();
            Grupo g = new Grupo();

            List<Bloco> list = new List<Bloco>();
            foreach (CategoryEditor catEditor in this.MonitoredPoints)
            {
                foreach (Element el in catEditor.Elements)
                {
                    foreach(Bloco b in el.MonitorableQuantities)
                    {
                        list.Add(b);
                    }
                }
            }

            g.Bloco = list.ToArray();

            grupos.Add(g);

            return new RealTimeHandler(this._equipment, grupos)
            {
                Grupos = { g }
            };
        }

        internal void StopMonitoring()
        {
            // Clears IsMonitoring first. Calling this before any start still builds the handler
            // through the lazy property before stopping it.
            IsMonitoring = false;
            RealTimeHandler.StopTimer();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string name)
        {
            // The event is copied to a local before the null check, so a handler removed between
            // the check and the call does not cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
