/*
 * Ribbon tab that polls a meter for a fixed table of analog points and shows their latest values.
 * The constructor flattens the partitions' points into one group of blocks, one per binding name,
 * and wraps that group with the meter in a RealTimeHandler. Checking the start button builds the
 * view, subscribes to incoming data and starts the timer. Each data event then matches readings to
 * points by binding name and writes formatted values. Unchecking the button, Stop or Close stop
 * the handler or hand it on through the tab's events.
 */
using System.Windows;
using System.ComponentModel;
using Fluent;
using System;
using DorroVik.Core;
using System.Collections.Generic;
using System.Linq;
using PnPAL.Register;
using DorroVik.Instantanea.Static;

namespace DorroVik.Instantanea.Static
{
    /// <summary>
    /// Interaction logic for StaticMonitoringTableTab.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public partial class StaticMonitoringTableTab : RibbonTabItem, INotifyPropertyChanged, IInstantaneousTab
    {
        public event RealTimeGridEventHandler TabInitialized;
        public event RealTimeReadingEventHandler Closed;
        public event EventHandler ChartClosed;

        private StaticAnalogPointsLogic StaticLogic;

        #region Properties
        /// <summary>
        /// Tabela de leitura estática
        /// </summary>
        [System.Reflection.Obfuscation(Feature = "renaming")]
        public StaticAnalogPointsView View { get; private set; }

        /// <summary>
        /// Referente ao icone da grade na sua snippetbar - Nunca usado
        /// </summary>
        [System.Reflection.Obfuscation(Feature = "renaming")]
        public bool GridOn { get; set; }

        private bool _isDocumentOpen = true;
        #endregion

        #region Construtors
        public StaticMonitoringTableTab()
        {
            InitializeComponent();
        }

        public StaticMonitoringTableTab(List<Partition> partitions, Meter CurrentEquipment) : this()
        {
            StaticLogic = new StaticAnalogPointsLogic(partitions);
            // Flattens partitions, then rows, then points into one sequence of binding names.
            // Aggregate without a seed throws on an empty sequence, so there must be at least one
            // partition and at least one row across them.
            var Points = partitions.Select(x => x.Rows).Select(y => y.Select(z => z.Points).Select(w => w.Select(o => o.BindingName))).Aggregate((a, b) => a.Concat(b)).Aggregate((a, b) => a.Concat(b));

            StaticLogic.RealTimeHandler = new RealTimeHandler(
                CurrentEquipment,
                new List<Grupo> { new Grupo {
                // Each binding name becomes its own Bloco with a single FloatValue quantity, and
                // all of them go into one Grupo.
                Bloco = Points.Select(x => new Bloco { StartBinding = x, Grandeza = new Grandeza[] { new FloatValue { Unit = "." } } }).ToArray() } });
        }

        public void InitializeTab()
        {
            this.View = new StaticAnalogPointsView();
        }
        #endregion

        /// <summary>
        /// Starts only the timer; unlike checking the button, it creates no view and subscribes to
        /// nothing.
        /// </summary>
        public void Start()
        {
            StartTimer();
        }

        private void btnFecharInstantaneas_Click(object sender, RoutedEventArgs e)
        {
            if (this.Closed != null)
                this.Closed(this, new RealTimeReadingEventArgs(StaticLogic.RealTimeHandler));
        }

        #region RealTime Handling


        private void btnStartReading_Checked(object sender, RoutedEventArgs e)
        {
            View = new StaticAnalogPointsView();
            View.Logic = StaticLogic;

            // Copies into Grupos any available group that is not already there, so repeated starts
            // add no duplicates.
            View.Logic.RealTimeHandler.AvailableGroups.Where(x => !View.Logic.RealTimeHandler.Grupos.Contains(x)).ToList().ForEach(x => View.Logic.RealTimeHandler.Grupos.Add(x));
            View.Logic.RealTimeHandler.RealDataAvailable += RealTimeHandler_RealDataAvailable;
            // All blocks of all available groups are concatenated into one collection for the
            // view.
            View.SetDataSource(this.View.Logic.RealTimeHandler.AvailableGroups.Select(x => x.Bloco).Aggregate((a, b) => a.Concat(b).ToArray()).ToObservableCollection());
            View.SetEquipmentSerialNumber(StaticLogic.RealTimeHandler.Equipamento.SerialNo);
            View.BuildUserInterface();

            // TabInitialized is raised after the UI is built, passing the view and the meter's
            // display name.
            if (this.TabInitialized != null)
                this.TabInitialized(this, new RealTimeGridEventArgs(View, StaticLogic.RealTimeHandler.Equipamento.EquipmentData.PrettyName, this));

            DorroVik.StatusServices.StatusHandler.Default.Status = new DorroVik.StatusServices.ActivityStatus("START Tabela estática");

            this.StartTimer();
            Utils.ClearStatus();
        }

        void RealTimeHandler_RealDataAvailable(object sender, RealTimeDataReadEventArgs e)
        {
            // The point list is flattened again on every data event, with the same non-empty
            // requirement as in the constructor.
            var Points = View.Logic.Partitions.Select(x => x.Rows).Select(y => y.Select(z => z.Points).Select(w => w.Select(o => o))).Aggregate((a, b) => a.Concat(b)).Aggregate((a, b) => a.Concat(b));

            foreach (var point in e.Data.Values)
            {
                // Readings whose binding name matches no point are ignored; if binding names are
                // duplicated, only the first matching point is updated.
                var p = Points.FirstOrDefault(x => x.BindingName == point.Item1);
                if (p != null)
                {
                    // The raw value is reinterpreted as a float. NaN is shown as ---; any other
                    // value gets two decimals with group separators in the UI culture, e.g. 1234.5
                    // becomes 1,234.50 under en-US.
                    float data = PnPAL.DataConversionHub.HexToFloat((int)point.Item2);
                    p.Value = float.IsNaN(data) ? "---" : data.ToString("N2", System.Globalization.CultureInfo.CurrentUICulture);
                }
            }
        }

        private void StartTimer()
        {
            this.StaticLogic.RealTimeHandler.StartTimer(1000);
        }

        private void btnStartReading_Unchecked(object sender, RoutedEventArgs e)
        {
            DorroVik.StatusServices.StatusHandler.Default.Status = new DorroVik.StatusServices.ActivityStatus("STOP tabela estática");
            this.StaticLogic.RealTimeHandler.StopTimer();

        }

        /// <summary>
        /// Stops the handler only if it is running. Unlike unchecking the button, it sets no status
        /// and leaves the button state alone.
        /// </summary>
        public void Stop()
        {
            if (this.StaticLogic.RealTimeHandler.IsRunning)
                this.StaticLogic.RealTimeHandler.StopTimer();
        }
        #endregion

        private void RibbonTabItem_Unselected(object sender, RoutedEventArgs e)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RibbonTabItem_Selected_1(object sender, RoutedEventArgs e)
        {
        }

        public System.Windows.Media.ImageSource AvalonTabIcon { get; set; }

        public CustomListViewItem AvalonMeter { get; set; }

        public string AvalonTabTitle
        {
            get
            {
                // Null when the header is not a string.
                return this.Header as string;
            }
        }

        /// <summary>
        /// Raises Closed in the same way as the close button, handing over the real-time handler.
        /// </summary>
        public void Close()
        {
            if (this.Closed != null)
                this.Closed(this, new RealTimeReadingEventArgs(StaticLogic.RealTimeHandler));
        }

        /// <summary>
        /// Drives reading through the start button's checked state rather than through the timer
        /// directly.
        /// </summary>
        public void ResumeReading()
        {
            this.btnStartReading.IsChecked = true;
        }

        public void StopReading()
        {
            this.btnStartReading.IsChecked = false;
        }

        public bool IsDocumentOpen
        {
            get
            {
                return _isDocumentOpen;
            }
            set
            {
                _isDocumentOpen = value;
                // Notifies listeners on every assignment, even when the value is unchanged.
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("IsDocumentOpen"));
            }
        }
    }
}
