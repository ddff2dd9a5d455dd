/*
 * Ribbon tab that lets the user pick groups of readings and run a timed read of them through a
 * RealTimeHandler. The constructor builds the handler and one toggle button per available group.
 * Checking a button adds its group to CommHandler.Grupos, and unchecking removes it. Turning
 * btnStartReading on builds a scrolling list bound to CommHandler.Grupos, refreshes all groups,
 * raises TabInitialized with that view and starts the timer; turning it off stops the timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Fluent;
using DorroVik.StatusServices;
using DorroVik.Core;
using System.Windows.Controls;
using System.Windows;
using PnPAL;

namespace DorroVik.Instantanea
{
    /// <summary>
    /// Interaction logic for RealTimeTab.xaml
    /// </summary>
    public partial class RealTimeTab : RibbonTabItem, IInstantaneousTab, INotifyPropertyChanged
    {
        public event RealTimeReadingEventHandler Closed;
        public event RealTimeGridEventHandler TabInitialized;
        public event EventHandler TabClosed;
        public event PropertyChangedEventHandler PropertyChanged;

        public RealTimeHandler CommHandler { get; set; }
        ItemsControl _itemsControlView;
        private bool _isDocumentOpen = true;

        #region IInstantaneousTab Implementation

        public CustomListViewItem AvalonMeter {get;set;}
        public System.Windows.Media.ImageSource AvalonTabIcon { get; set; }
        public string AvalonTabTitle { get { return (string) Header; } }

        public void Close()
        {
            if (Closed != null)
                Closed(this, new RealTimeReadingEventArgs(CommHandler));
        }

        /// <summary>
        /// Sets the toggle rather than starting the timer directly, so the toggle's Checked
        /// handling does the work.
        /// </summary>
        public void ResumeReading()
        {
            btnStartReading.IsChecked = true;
        }

        public void StopReading()
        {
            btnStartReading.IsChecked = false;
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool IsDocumentOpen
        {
            get { return _isDocumentOpen; }
            set
            {
                _isDocumentOpen = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsDocumentOpen"));
            }
        }

        #endregion

        public RealTimeTab()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The handler is built before Populate runs, since Populate reads
        /// CommHandler.AvailableGroups.
        /// </summary>
        public RealTimeTab(List<Grupo> list, Core.Meter CurrentEquipment, List<Intervalo> intervals, string title) : this()
        {
           CommHandler = new RealTimeHandler(CurrentEquipment, list);
            this.Name = "tabInstantaneas";
            this.Header = title;
            cbxIntervaloInstantaneas.ItemsSource = intervals;
            cbxIntervaloInstantaneas.SelectedIndex = 0;
            Populate();
           
        }

        internal void Populate()
        {
            foreach (var grp in CommHandler.AvailableGroups){
                var btnGroup = new ToggleButton
                {
                    Header = grp.Name,
                    LargeIcon = grp.Icon,
                    DataContext = grp,
                    Icon = grp.Icon,
                    SizeDefinition = "Large,Middle,Small"
                };
                btnGroup.Checked += (src, ev) =>
                {
                    var grpp = (src as ToggleButton).DataContext as Grupo;
                    StatusHandler.Default.Status = new StatusServices.ActivityStatus() { Title = string.Format("Grandeza Adicionada : {0} ", grpp.Name) };
                    // Locking the collection object itself keeps out any other code that locks the
                    // same object while a group is added or removed.
                    lock (CommHandler.Grupos)
                    {
                        try
                        {
                            CommHandler.Grupos.Add(grpp);
                            Utils.ClearStatus();
                        }
                        catch (PnPALException ex)
                        {
                            // A PnPALException from the add is reported as an expected Modbus
                            // error on an online read, and the status is cleared only when the add
                            // succeeds.
                            ErrorStatus error = new ErrorStatus()
                            {
                                ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Online,
                                                                ErrorCodes.Operations.ReadFromEquip,
                                                                ErrorCodes.Error.ErroModbus,
                                                                ErrorStatus.ErrorSeverity.Expected)
                            };
                            Utils.ShowErrorModbus(ex, error);
                        }
                    }
                };
                btnGroup.Unchecked += (src, ev) =>
                {
                    var grpp = (src as ToggleButton).DataContext as Grupo;
                    StatusHandler.Default.Status = new StatusServices.ActivityStatus() { Title = string.Format("Grandeza Removida : {0} ", grpp.Name) };
                    lock (CommHandler.Grupos) 
                    {
                        CommHandler.Grupos.Remove(grpp);
                    }
                };

                realTimeGroup.Items.Add(btnGroup); 
            }
        }

        private void RibbonTabItem_Unselected(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Same as Close: it only raises Closed with the handler, leaving teardown to the listener.
        /// </summary>
        private void btnFecharInstantaneas_Click(object sender, RoutedEventArgs e)
        {
            if (Closed != null)
                Closed(this, new RealTimeReadingEventArgs(CommHandler));
        }

        private void btnStartReading_Unchecked(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus("STOP Tarifacao");
            // Only the handler's timer is stopped; the selected groups and the view stay as they
            // are.
            CommHandler.StopTimer();
        }

        private void btnStartReading_Checked(object sender, RoutedEventArgs e)
        {
            // Each start builds a new ScrollViewer and ItemsControl. The list is bound to
            // CommHandler.Grupos and uses the INSTANTANEAS_GroupTemplate from application
            // resources.
            ScrollViewer _sv = new ScrollViewer { VerticalAlignment = VerticalAlignment.Stretch, Margin = new Thickness(3), VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Background = System.Windows.Media.Brushes.Snow };

            // Implementação de um ItemsControl para organizar os blocos selecionados.
            _itemsControlView = new ItemsControl() { Margin = new Thickness(5), ItemsSource = CommHandler.Grupos, ItemTemplate = Application.Current.Resources["INSTANTANEAS_GroupTemplate"] as DataTemplate };
            _sv.Content = _itemsControlView;

            // Groups are refreshed once before TabInitialized publishes the view and before the
            // timer starts.
            CommHandler.UpdateAllGroups();
            if (TabInitialized != null) TabInitialized(this, new RealTimeGridEventArgs(_sv, CommHandler.Equipamento.EquipmentData.PrettyName, this));

            StatusHandler.Default.Status = new StatusServices.ActivityStatus() { Title = "START Tarifacao" };

            int timer = 2000;
            // The period comes from the selected Intervalo's Time and falls back to 2000 with no
            // selection; an Intervalo with Time 5000 starts the timer with 5000.
            var tm = (cbxIntervaloInstantaneas.SelectedValue != null) ? (this.cbxIntervaloInstantaneas.SelectedValue as Intervalo).Time : timer;
            CommHandler.StartTimer(tm);
            Utils.ClearStatus();
        }

        /// <summary>
        /// Turns on the reading from a cold state, for whatever the table have, with the given interval
        /// interval is in milliseconds
        /// </summary>
        /// <param name="timer"></param>
        public void Start(int timer) 
        {
            // Unlike the toggle path, this neither builds a view nor raises TabInitialized; it
            // only refreshes the groups and starts the timer.
            CommHandler.UpdateAllGroups();
            CommHandler.StartTimer(timer);
        }

        private void btnSelecionarTodas_Click(object sender, RoutedEventArgs e)
        {            
            // Setting IsChecked runs the Checked handler attached in Populate only for buttons not
            // already checked, so each group is added once. The cast requires every item in
            // realTimeGroup to be a ToggleButton.
            foreach (ToggleButton btnGroup in this.realTimeGroup.Items)
            {
                btnGroup.IsChecked = true;
            }
        }

        private void btnRemoverTodas_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton btnGroup in this.realTimeGroup.Items)
            {
                btnGroup.IsChecked = false;
            }
        }

        private void cbxIntervaloInstantaneas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing the interval unchecks every group button, emptying CommHandler.Grupos
            // through the Unchecked handlers; the running timer is left as it is.
            this.btnRemoverTodas_Click(sender, e);
        }
    }
}
