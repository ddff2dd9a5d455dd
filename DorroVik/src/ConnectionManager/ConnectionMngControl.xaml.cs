/*
 * Keeps a set of connected meters plus one current meter. Meters connect either through the
 * quick-connect view (a network and one or more addresses) or by picking registered equipment from
 * a drop-down. Click handlers pass through quickConnectionOnNetwork or ddbEquipmentList_Click into
 * ConnectToCurrentEquipment, which builds a Meter, checks that it answers, reads its model and
 * attaches log recording. Assigning CurrentEquipment is what adds a meter to ConnectedEquipments
 * and raises Connected; disconnecting disposes meters, removes them, raises Disconnected and, in
 * quick-project mode, also deletes their entries from the global equipment list. Results reach the
 * host through the bubbling StatusChanged event or the shared StatusHandler, and IsMultiConnect
 * decides whether a new connection adds to the set or replaces it.
 */
namespace DorroVik.ConnectionManager
{
    using Core;
    using PnPAL.Physical.Layers;
    using DorroVik.Controls;
    using DorroVik.DefEquipamentos;
    using DorroVik.Projects.Networks;
    using DorroVik.StatusServices;
    using DorroVik.Themes;
    using Projects;
    using Projects.Networks;
    using DorroVik;
    using Projects.Equipments;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using DorroVik.Log;
    using DorroVik.Properties;

    /// <summary>
    /// Form that controls to the connection with the Equipments
    /// </summary>
    [Obfuscation(Feature = "renaming")]
    public partial class ConnectionMngControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Row model for the connect drop-down. It pairs a registered equipment entry with its
        /// display name and a flag saying whether a fully matching meter is already in
        /// ConnectedEquipments. When a clicked menu item has no EquipmentData in its Tag,
        /// ddbEquipmentList_Click reads EquipData back from the item's Header.
        /// </summary>
        private class ConnectionSource
        {
            public string PrettyName { get; set; }
            public bool IsConnected { get; set; }
            public EquipmentData EquipData { get; set; }
            public ConnectionSource(string pretty, bool isConnected, EquipmentData equipData)
            {
                this.PrettyName = pretty;
                this.IsConnected = isConnected;
                this.EquipData = equipData;
            }
        }

        /// <summary>
        /// Gates the ForceConnect overloads: the quick-connect ones act only while this is null,
        /// and the list-based one only while it is not.
        /// </summary>
        private Project _currentProject;

        /// <summary>
        /// Written only through SelectedSerialPort, whose setter also copies the value into
        /// application settings.
        /// </summary>
        private string _selectedSerialPort;

        /// <summary>
        /// Written only through SelectedSerialPortID, which mirrors the value into application
        /// settings in the same way.
        /// </summary>
        private int _selectedSerialPortID;

        public Project CurrentProject
        {
            get { return this._currentProject; }
            set { this._currentProject = value; OnPropertyChanged("CurrentProject"); }
        }

        #region EquipmentConnectionVariables...
        
        /// <summary>
        /// DisconnectEquipment writes this field directly to move the selection to another meter
        /// without running the property setter's add, remove and event logic.
        /// </summary>
        private Meter _currentEquipment;
        /// <summary>
        /// Assigning null removes the current meter from ConnectedEquipments, raises Disconnected
        /// only in multi-connect mode, and falls back to the last meter still in the set. Assigning
        /// a meter first clears the set when not in multi-connect mode, then swaps out any fully
        /// equal entry, makes the new meter current and raises Connected. Both paths refresh the
        /// status text and notify bindings.
        /// </summary>
        public Meter CurrentEquipment
        {
            get
            {
                return this._currentEquipment;
            }
            set
            {
                if (value == null)
                {
                    // Runs even when the current meter is already null or already gone from the
                    // set, in which case Remove simply finds nothing.
                    ConnectedEquipments.Remove(this._currentEquipment);
                    if (IsMultiConnect)
                    {
                        RaiseDisconnectedEvent(this._currentEquipment);
                    }
                    if (ConnectedEquipments.Count > 0)
                    {
                        // Example: with A, B and C connected and C current, assigning null removes
                        // C and B becomes current, with no Connected event raised for B.
                        this._currentEquipment = ConnectedEquipments.Last();
                    }
                    else
                    {
                        this._currentEquipment = null;
                    }
                }
                else
                {
                    // If not in multi connect mode, always clear all previous equipments
                    if (!IsMultiConnect)
                    {
                        // In single-connect mode the earlier meters are only dropped from the set
                        // here, without being disposed or getting a Disconnected event.
                        ConnectedEquipments.Clear();
                    }

                    // Search for possible instance of this equipment
                    Meter eq = ConnectedEquipments.FirstOrDefault(x => { return ConnectionUtils.IsEqualEquipData(value.EquipmentData, x.EquipmentData, isFullCompare: true); });

                    // If wasn't stored before, add it
                    if (eq == null)
                    {
                        // Appending keeps the newest connection at the end, which is where the
                        // Last() fallbacks look.
                        this.ConnectedEquipments.Add(value);
                    }
                    else
                    {
                        // Remove old one and store the new one
                        this.ConnectedEquipments.Remove(eq);
                        // Dropping the older instance first keeps one entry per equipment and
                        // moves the fresh one to the end of the collection.
                        this.ConnectedEquipments.Add(value);
                    }

                    this._currentEquipment = value;   
                    // Fires on every non-null assignment, including reassigning a meter that is
                    // already connected. ConnectToCurrentEquipment raises Connected again
                    // afterwards, so handlers can see it more than once for the same meter.
                    RaiseConnectedEvent(this._currentEquipment);
                }
                // Runs on both the null path and the meter path, so status text follows every
                // assignment.
                UpdateEquipStatus();
                OnPropertyChanged("CurrentEquipment");
            }
        }


        /// <summary>
        /// Observable so the drop-downs and bindings see changes. Order matters, because Last()
        /// picks the fallback current meter. The collection is created in the constructor and must
        /// exist before the setter or any handler runs.
        /// </summary>
        public ObservableCollection<Meter> ConnectedEquipments { get; set; }
        
        #endregion

        // Using a DependencyProperty as the backing store for IsMultiConnect.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsMultiConnectProperty =
            DependencyProperty.Register("IsMultiConnect", typeof(bool), typeof(ConnectionMngControl), new PropertyMetadata(false));

        /// <summary>
        /// False by default. While false, each new connection replaces the previous ones. It also
        /// decides whether clearing the current meter raises Disconnected, and together with the
        /// pro theme it enables multi-address quick connect.
        /// </summary>
        public bool IsMultiConnect
        {
            get { return (bool)GetValue(IsMultiConnectProperty); }
            set { SetValue(IsMultiConnectProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsVerbose.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsVerboseProperty =
            DependencyProperty.Register("IsVerbose", typeof(bool), typeof(ConnectionMngControl), new PropertyMetadata(false));

        /// <summary>
        /// False by default. While false, UpdateEquipStatus does nothing, so the status text is
        /// left untouched.
        /// </summary>
        public bool IsVerbose
        {
            get { return (bool)GetValue(IsVerboseProperty); }
            set { SetValue(IsVerboseProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ShowMultiConnectionButtons.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ShowMultiConnectionButtonsProperty =
            DependencyProperty.Register("ShowMultiConnectionButtons", typeof(bool), typeof(ConnectionMngControl), new PropertyMetadata(true));

        /// <summary>
        /// Defaults to true, unlike the other two flags on this control.
        /// </summary>
        public bool ShowMultiConnectionButtons
        {
            get { return (bool)GetValue(ShowMultiConnectionButtonsProperty); }
            set { SetValue(ShowMultiConnectionButtonsProperty, value); }
        }

        #region EventsDefinitions...
        // Declare the Connected event as a Routed event... type of your event is RoutedEventHandler
        public static readonly RoutedEvent ConnectedEvent = EventManager.RegisterRoutedEvent(
            "Connected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ConnectionMngControl));

        /// <summary>
        /// Provides a way for the form to return the connected equipment
        /// </summary>
        public event RoutedEventHandler Connected
        {
            add { this.AddHandler(ConnectedEvent, value); }
            remove { this.RemoveHandler(ConnectedEvent, value); }
        }

        /// <summary>
        /// Raises the Connected event.
        /// </summary>
        private void RaiseConnectedEvent(Meter equip)
        {
            // The meter is carried as the args' source, so handlers identify it from the event
            // args rather than from the sender.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ConnectedEvent, equip);
            RaiseEvent(newEventArgs);
        }

        public static readonly RoutedEvent DisconnectedEvent = EventManager.RegisterRoutedEvent(
            "Disconnected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ConnectionMngControl));

        /// <summary>
        /// Provides a way for the form to return the disconnected equipment
        /// </summary>
        public event RoutedEventHandler Disconnected
        {
            add { this.AddHandler(DisconnectedEvent, value); }
            remove { this.RemoveHandler(DisconnectedEvent, value); }
        }

        /// <summary>
        /// Raises the DisconnectedEvent event.
        /// </summary>
        private void RaiseDisconnectedEvent(Meter equip)
        {
            // Same shape as the Connected raise; the meter passed in becomes the args' source.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(DisconnectedEvent, equip);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Declare the StatusEvent event as a Routed event... type of your event is StatusEventHandler
        /// </summary>
        public static readonly RoutedEvent StatusChangedEvent = EventManager.RegisterRoutedEvent("StatusChanged", RoutingStrategy.Bubble, typeof(StatusEventHandler), typeof(ConnectionMngControl));

        /// <summary>
        /// Provides a way for a form to return the status of the operation
        /// </summary>
        public event StatusEventHandler StatusChanged
        {
            add { this.AddHandler(StatusChangedEvent, value); }
            remove { this.RemoveHandler(StatusChangedEvent, value); }
        }

        /// <summary>
        /// Raises the StatusEvent event.
        /// </summary>
        private void RaiseStatusChangedEvent(StatusInfo status, StatusEventArgs.State currentState = StatusEventArgs.State.Busy)
        {
            // The args carry this control as source, plus the status object and the busy state.
            // The default state is Busy, but every call in this control passes NotBusy.
            StatusEventArgs args = new StatusEventArgs(StatusChangedEvent, this, status, currentState);
            RaiseEvent(args);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string name)
        {
            // The null-conditional invoke makes a notification with no subscribers a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        /// <summary>
        /// Constructor of the ConnectionMngControl form
        /// </summary>
        public ConnectionMngControl()
        {
            this.InitializeComponent();
            // Must follow InitializeComponent and precede any use of CurrentEquipment, since the
            // setter and the handlers dereference this collection without checks.
            ConnectedEquipments = new ObservableCollection<Meter>();
        }

        /// <summary>
        /// Evento a ser executado assim que o dropdown do botão de equipamentos for aberto.
        /// O conteúdo da propriedade DropDownButton.ItemsSource é preenchido com os equipamentos
        /// cadastrados, indicando os conectados no momento.
        /// </summary>
        void btnConectarEquipamento_DropDownOpened(object sender, EventArgs e)
        {
            // The style is looked up by key in the grid's resources; the as-cast gives null if the
            // resource is not a Style.
            btnConectarEquipamento.ItemContainerStyle = grd.Resources["StyleMenuItemWithEllipse"] as Style;

            // EquipmentSource is a lazy query, so each opening re-evaluates it and the connected
            // flags match the current set.
            btnConectarEquipamento.ItemsSource = EquipmentSource;
        }

        IEnumerable<ConnectionSource> EquipmentSource
        {
            get
            {
                // Maps every registered equipment entry to a ConnectionSource and marks it
                // connected when any connected meter's data fully matches it. Because the query is
                // lazy, every enumeration re-reads the global list and the connected set;
                // ConnectAll_Click enumerates it twice.
                return EquipmentList.Default.Equipments
                    .Select(x => new ConnectionSource(x.PrettyName, ConnectedEquipments.FirstOrDefault(y => { return ConnectionUtils.IsEqualEquipData(y.EquipmentData, x, true); }) != null, x));
            }
        }

        /// <summary>
        /// Disconnects the current equipment
        /// </summary>
        private void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from disconnecting is swallowed here, and UpdateEquipStatus is then
            // skipped. ForceDisconnect relies on this, so it never throws.
            try
            {
                AttemptToDisconnectCurrentEquipment();
                UpdateEquipStatus();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handle the btnConexaoRapida.Click event
        /// </summary>
        private void btnConexaoRapida_Click(object sender, RoutedEventArgs e)
        {
            // Verificar se é possível se conectar rapidamente
            if (!quickConnView.IsConfigurationValid())
            {
                // Reports an unconfigured connection and returns before reading the network data
                // or the address.
                RaiseStatusChangedEvent(new ErrorStatus("ERROR_CommunicationNotConfigured",
                    "ERROR_CommunicationNotConfiguredDescription")
                { 
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.EquipmentList,
                        ErrorCodes.Operations.ConnectEquip,
                        ErrorCodes.Error.ArgumentNull,
                        ErrorStatus.ErrorSeverity.Expected),
                }, StatusEventArgs.State.NotBusy);
                return;
            }

            // Read once and shared by every address when several are given.
            NetworkData networkData = quickConnView.GetNetworkData();

            object address = quickConnView.GetAddress();
            if (address == null)
            {
                // A null address ends the click silently, with no status raised.
                return;
            }

            // A List<int> means several addresses; each is tried in turn on the same network. A
            // known failure on one address is reported inside quickConnectionOnNetwork and the
            // loop moves on to the next. In multi-connect mode successes accumulate; otherwise
            // each one replaces the last.
            if (address is List<int>)
            {
                foreach (int id in address as List<int>)
                {
                    quickConnectionOnNetwork(networkData, id);
                }
            }
            else
            {
                quickConnectionOnNetwork(networkData, address);
            }
        }

        /// <summary>
        /// Metodo generico para ser usado nos botões quando precisarem fazer a localização do instrumento
        ///utilizando como base uma lista de equipamentos cadastrados na rede de fábrica
        /// </summary>
        internal void ddbEquipmentList_Click(object sender, RoutedEventArgs e)
        {
            // Two NotBusy status events go out before any work: an activity record, then the
            // user-facing searching message.
            RaiseStatusChangedEvent(new ActivityStatus("Conectar com Equipamento Clicked"), StatusEventArgs.State.NotBusy);
            RaiseStatusChangedEvent(new MessageStatus("MENSAGEM_TentandoLocalizarEquipamento", "MENSAGEM_TentandoLocalizarEquipamento"), StatusEventArgs.State.NotBusy);
            try
            {
                // The wait cursor is held for the whole lookup and connection, and is released
                // when the using block exits, including on exceptions.
                using (StackedCursorOverride s = new StackedCursorOverride(Cursors.Wait))
                {
                    EquipmentData equipmentRef = null;
                    // Object sent directly by instance connection button
                    if (e.Source is EquipmentData)
                    {
                        // This path is taken by ConnectAll_Click and
                        // ForceConnect(RoutedEventArgs), which build RoutedEventArgs with the
                        // EquipmentData as source.
                        equipmentRef = e.Source as EquipmentData;
                    }
                    // Object clicked in the list of equipments
                    else if (e.OriginalSource is Fluent.MenuItem)
                    {
                        // A menu click is resolved from the item itself, with the Tag checked
                        // before the Header.
                        Fluent.MenuItem m = e.OriginalSource as Fluent.MenuItem;

                        // If the object definition belongs to tag
                        if (m.Tag is EquipmentData)
                        {
                            equipmentRef = m.Tag as EquipmentData;
                        }
                        // If Tag is empty, get info from Header Binding
                        else if (m.Header is ConnectionSource)
                        {
                            equipmentRef = (m.Header as ConnectionSource).EquipData;
                        }
                    }

                    // If found a valid reference, try to connect
                    if (equipmentRef != null)
                    {
                        // Stays null unless identification succeeds, which routes every failure
                        // into the incompatible-equipment branch below.
                        EquipmentData eqConnected = null;
                        try
                        {
                            // Asks the device at the stored network and address what it is. If
                            // this throws, or returns null so that the description copy throws,
                            // the exception is swallowed and eqConnected ends up null.
                            eqConnected = ConnectionUtils.IdentifyEquipment(equipmentRef.Network as NetworkData, equipmentRef.Address, false);
                            eqConnected.Description = equipmentRef.Description;
                        }
                        catch
                        {
                        }
                        // Connects only when the device found at that address has the same serial
                        // number and definition as the registered entry. A different device
                        // answering at the address therefore produces the incompatible-equipment
                        // error.
                        if (eqConnected != null && eqConnected.SerialNumber == equipmentRef.SerialNumber && eqConnected.equipDef.Equals(equipmentRef.equipDef))
                        {
                            ConnectToCurrentEquipment(eqConnected);
                        }
                        else
                        {
                            // This error goes to the shared StatusHandler rather than the
                            // StatusChanged event.
                            StatusHandler.Default.Status = new ErrorStatus("ERROR_EquipamentoIncompativel", "ERROR_InvalidEquipment")
                            {
                                Severity = ErrorStatus.ErrorSeverity.Expected,
                                ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.EquipmentList,
                                    ErrorCodes.Operations.ConnectEquip,
                                    ErrorCodes.Error.FileNotFound,
                                    ErrorStatus.ErrorSeverity.Expected),
                            };
                        }
                    }
                }
            }
            catch (System.IO.FileNotFoundException file)
            {
                // FileNotFoundException is the only exception caught in this handler, including
                // ones from ConnectToCurrentEquipment. Any other type propagates to the caller,
                // and ForceConnect(RoutedEventArgs) catches those.
                StatusHandler.Default.Status = new ErrorStatus("EXCEPTION_FileNotFound", "EXCEPTION_FileNotFound_Desc")
                {
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = file,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.EquipmentList,
                                    ErrorCodes.Operations.ConnectEquip,
                                    ErrorCodes.Error.FileNotFound,
                                    ErrorStatus.ErrorSeverity.Expected),
                };
            }
        }

        /// <summary>
        /// Trata a tentativa de desconectar-se do equipamento atual
        /// </summary>
        internal void AttemptToDisconnectCurrentEquipment()
        {
            // Despite acting on the current equipment, this first disconnects every connected
            // meter. It then handles the still-referenced current meter: its global list entry is
            // removed in quick-project mode and it is disposed.
            try
            {
                // Empties ConnectedEquipments, but _currentEquipment still holds its reference, so
                // the check below still sees the old meter.
                AttemptToDisconnectAllEquipments();
                if (this.CurrentEquipment != null)
                {
                    if (Properties.Settings.Default.IsQuickProject)
                    {
                        EquipmentData beginEquip = EquipmentList.Default.Equipments
                            .FirstOrDefault(x => ConnectionUtils.IsEqualEquipData(x, CurrentEquipment.EquipmentData, isFullCompare: true));
                        if (beginEquip != null)
                        {
                            EquipmentList.Default.Equipments.Remove(beginEquip);
                        }
                    }
                    CurrentEquipment.Dispose();
                }
            }
            catch (SerialPortException sPortException)
            {
                // Each failure type is reported with its own texts under the same DisconnectEquip
                // and CommunicationTimeout error code, and is not rethrown.
                RaiseStatusChangedEvent(new ErrorStatus()
                {
                    Title = "EXCEPTION_SerialPortException",
                    Description = "EXCEPTION_SerialPortException_Desc",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = sPortException,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.EquipmentList,
                                    ErrorCodes.Operations.DisconnectEquip,
                                    ErrorCodes.Error.CommunicationTimeout,
                                    ErrorStatus.ErrorSeverity.Expected),
                }, StatusEventArgs.State.NotBusy);
            }
            catch (System.InvalidOperationException invalid)
            {
                RaiseStatusChangedEvent(new ErrorStatus()
                {
                    Title = "ERROR_InvalidOperation",
                    Description = "ERROR_InvalidOperation_Desc",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = invalid,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.EquipmentList,
                                    ErrorCodes.Operations.DisconnectEquip,
                                    ErrorCodes.Error.CommunicationTimeout,
                                    ErrorStatus.ErrorSeverity.Expected),
                }, StatusEventArgs.State.NotBusy);
            }
            catch (System.IO.IOException io)
            {
                RaiseStatusChangedEvent(new ErrorStatus()
                {
                    Title = "EXCEPTION_IOexception",
                    Description = "EXCEPTION_IOexception",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = io,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.EquipmentList,
                                    ErrorCodes.Operations.DisconnectEquip,
                                    ErrorCodes.Error.CommunicationTimeout,
                                    ErrorStatus.ErrorSeverity.Expected),
                }, StatusEventArgs.State.NotBusy);
            }
            finally
            {
                // Runs on success and on failure. With the set already empty, the setter leaves no
                // current meter and, in multi-connect mode, raises Disconnected.
                CurrentEquipment = null;
            }
            RaiseDisconnectedEvent(CurrentEquipment);
            UpdateEquipStatus();
        }

        /// <summary>
        /// Disconnects all connected equipments
        /// </summary>
        private void AttemptToDisconnectAllEquipments()
        {
            // Each meter is handled in its own try, so an error on one is reported and the
            // remaining meters are still disposed.
            foreach (Meter eq in ConnectedEquipments)
            {
                try
                {
                    if (eq != null)
                    {
                        // In quick-project mode, the equipment entry matching this meter is also
                        // removed from the global equipment list.
                        if (Properties.Settings.Default.IsQuickProject)
                        {
                            EquipmentData beginEquip = EquipmentList.Default.Equipments
                                .FirstOrDefault(x => ConnectionUtils.IsEqualEquipData(eq.EquipmentData, x, isFullCompare: true));
                            if (beginEquip != null)
                            {
                                EquipmentList.Default.Equipments.Remove(beginEquip);
                            }
                        }
                        eq.Dispose();
                        // Raised after Dispose and only when Dispose did not throw; a meter whose
                        // disposal fails gets no Disconnected event.
                        RaiseDisconnectedEvent(eq);
                    }
                }
                catch (SerialPortException sPortException)
                {
                    RaiseStatusChangedEvent(new ErrorStatus()
                    {
                        Title = "EXCEPTION_SerialPortException",
                        Description = "EXCEPTION_SerialPortException_Desc",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = sPortException,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.EquipmentList,
                                        ErrorCodes.Operations.DisconnectEquip,
                                        ErrorCodes.Error.CommunicationTimeout,
                                        ErrorStatus.ErrorSeverity.Expected),
                    }, StatusEventArgs.State.NotBusy);
                }
                catch (System.InvalidOperationException invalid)
                {
                    RaiseStatusChangedEvent(new ErrorStatus()
                    {
                        Title = "ERROR_InvalidOperation",
                        Description = "ERROR_InvalidOperation_Desc",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = invalid,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.EquipmentList,
                                        ErrorCodes.Operations.DisconnectEquip,
                                        ErrorCodes.Error.CommunicationTimeout,
                                        ErrorStatus.ErrorSeverity.Expected),
                    }, StatusEventArgs.State.NotBusy);
                }
                catch (System.IO.IOException io)
                {
                    RaiseStatusChangedEvent(new ErrorStatus()
                    {
                        Title = "EXCEPTION_IOexception",
                        Description = "EXCEPTION_IOexception",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = io,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.EquipmentList,
                                        ErrorCodes.Operations.DisconnectEquip,
                                        ErrorCodes.Error.CommunicationTimeout,
                                        ErrorStatus.ErrorSeverity.Expected),
                    }, StatusEventArgs.State.NotBusy);
                }
            }
            // The set is cleared once after the loop rather than item by item, because removing
            // items while the foreach enumerates the collection would invalidate the enumerator.
            ConnectedEquipments.Clear();

            if (Properties.Settings.Default.IsQuickProject)
            {
                // In quick-project mode the whole global list is emptied, including entries that
                // matched no meter.
                EquipmentList.Default.Equipments.Clear();
            }
        }

        /// <summary>
        /// Trata o evento de conectar-se com algum equipamento
        /// </summary>
        internal void ConnectToCurrentEquipment(EquipmentData equipment)
        {
            // This uses a partial comparison, unlike the full one in the CurrentEquipment setter.
            // A match is reused as it stands: it becomes current and is reported connected without
            // any new communication.
            Meter connectedEquip = ConnectedEquipments.FirstOrDefault(x => { return ConnectionUtils.IsEqualEquipData(equipment, x.EquipmentData, isFullCompare: false); });
            if (connectedEquip != null)
            {
                CurrentEquipment = connectedEquip;
                RaiseConnectedEvent(connectedEquip);
                UpdateEquipStatus();
                RaiseStatusChangedEvent(new InfoStatus("MENSAGEM_EquipoConectado", "MENSAGEM_Conectado"), StatusEventArgs.State.NotBusy);
                return;
            }

            if (equipment != null)
            {
                // Builds a fresh Meter over the equipment's network. Assigning it through the
                // setter adds it to the set and raises Connected before the liveness check below.
                // If equipment is null, the previous current meter is used for the rest of this
                // method.
                CurrentEquipment = ConnectionUtils.AsMeter(equipment, equipment.Network as NetworkData, false);
            }
            RaiseStatusChangedEvent(new ActivityStatus(String.Format("Tentando Conectar com Equipamento {0}", CurrentEquipment.EquipmentName)), StatusEventArgs.State.NotBusy);
            // Verify is equipment is connected
            if (Utils.IsAlive(CurrentEquipment))
            {
                // Configure CurrentEquipment
                CurrentEquipment.CreateRegisterDictionary();
                
                // Model info reading
                if (CurrentEquipment.EquipmentData.equipDef.Modelo.ReadModelFromEquip && CurrentEquipment.Registers.ContainsKey("ReadModel[0]"))
                {
                    // Try access
                    PnPAL.Register.RegisterBase[] modelRegs = CurrentEquipment.Protocol.GetRegisters("ReadModel[0]", 5);
                    // Loads five consecutive registers starting at ReadModel[0] from the device.
                    // This runs only when the definition asks for the model to be read from the
                    // device and that register is defined.
                    CurrentEquipment.Protocol.LoadRegisters(modelRegs);
                    // Converts each register value with HexToString(value, 4) and joins the pieces
                    // with no separator. The result overwrites the model name in the equipment
                    // definition.
                    CurrentEquipment.EquipmentData.equipDef.Modelo.Name = string.Join(string.Empty, modelRegs.Select(x => PnPAL.DataConversionHub.HexToString(x.Value, 4)));
                }


                // Load fault Recording module
                LogRecordingLogic.Equipment = CurrentEquipment;
                try
                {
                    // If attaching log recording fails, the meter is dropped through the setter,
                    // which removes it and falls back to the last remaining meter. No success or
                    // error status is raised in that case.
                    CurrentEquipment.socketLogRecording = Utils.GetLogRecording(CurrentEquipment);
                }
                catch
                {
                    this.CurrentEquipment = null;
                    UpdateEquipStatus();
                    return;
                }
                
                // Se chegou até aqui, está tudo OK
                RaiseConnectedEvent(CurrentEquipment);
                UpdateEquipStatus();
                // The success message is raised only on this path, after Connected has been raised
                // a second time for the same meter.
                RaiseStatusChangedEvent(new InfoStatus("MENSAGEM_EquipoConectado", "MENSAGEM_Conectado"), StatusEventArgs.State.NotBusy);
            }
            else
            {
                // A meter that does not answer is dropped the same way. This method raises no
                // error status for it.
                this.CurrentEquipment = null;
                UpdateEquipStatus();
            }
        }

        [Obfuscation(Feature = "renaming")]
        public void ForceDisconnect()
        {
            // Reuses the button handler, so every disconnection exception is swallowed and the
            // call never fails.
            btnDisconnect_Click(this, new RoutedEventArgs());
        }

        [Obfuscation(Feature = "renaming")]
        public bool ForceConnect()
        {
            // Quick connect is attempted only without a project; with a project this returns false
            // without trying. True means some meter is current afterwards. In multi-connect mode
            // that can be a meter connected earlier even if this attempt failed.
            if (this.CurrentProject == null)
            {
                try
                {
                    btnConexaoRapida_Click(this, new RoutedEventArgs());
                    return CurrentEquipment != null;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.StackTrace);
                    return false;
                }
            }
            else return false;
        }

        [Obfuscation(Feature = "renaming")]
        public bool ForceConnect(NetworkData netComm, object address)
        {
            if (this.CurrentProject == null)
            {
                try
                {
                    // Bypasses the quick-connect view and its configuration check, using the given
                    // network and address directly. The same project gate and result rule apply.
                    quickConnectionOnNetwork(netComm, address);
                    return CurrentEquipment != null;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.StackTrace);
                    return false;
                }
            }
            else
                return false;
        }

        private void quickConnectionOnNetwork(NetworkData netComm, object address)
        {
            try
            {
                EquipmentData cloneEquip;
                using (new StackedCursorOverride(false))
                {
                    // A null identification is turned into a TimeoutException below, so the outer
                    // catch reports it as a communication timeout.
                    cloneEquip = ConnectionUtils.IdentifyEquipment(netComm, address, true);
                }
                if (cloneEquip != null)
                {
                    using (new StackedCursorOverride(false))
                    {
                        try
                        {
                            // Replaces the global network list with a new one that holds only this
                            // network, before connecting. Any networks held there earlier are
                            // discarded on each call.
                            NetworkList.Default = new NetworkList();
                            NetworkList.Default.Networks.Add(netComm);
                            cloneEquip.Description = string.Empty;
                            // FileNotFoundException from connecting is reported here. Anything
                            // else thrown by ConnectToCurrentEquipment reaches the outer catch.
                            ConnectToCurrentEquipment(cloneEquip);
                        }
                        catch (System.IO.FileNotFoundException file)
                        {
                            RaiseStatusChangedEvent(new ErrorStatus("EXCEPTION_FileNotFound", "EXCEPTION_FileNotFound_Desc")
                            {
                                Severity = ErrorStatus.ErrorSeverity.Expected,
                                InnerException = file,
                                ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.EquipmentList,
                                                ErrorCodes.Operations.ConnectEquip,
                                                ErrorCodes.Error.FileNotFound,
                                                ErrorStatus.ErrorSeverity.Expected),
                            }, StatusEventArgs.State.NotBusy);
                        }
                    }
                }
                else
                {
                    throw new TimeoutException();
                }
            }
            catch (Exception exp)
            {
                // Timeout, IO and invalid-operation failures are shown through ShowErrorModbus
                // instead of StatusChanged. For example, a TimeoutException maps to
                // CommunicationTimeout, while an IOException maps to ConnectionRefused.
                if (exp is TimeoutException || exp is System.IO.IOException || exp is System.InvalidOperationException)
                {
                    ErrorStatus status = new ErrorStatus();
                    ErrorCodes.Error error = exp is TimeoutException ? ErrorCodes.Error.CommunicationTimeout : ErrorCodes.Error.ConnectionRefused;
                    ErrorCodes.Modules modules = ErrorCodes.Modules.EquipmentList;
                    ErrorCodes.Operations operation = ErrorCodes.Operations.ConnectEquip;
                    ErrorStatus.ErrorSeverity severity = ErrorStatus.ErrorSeverity.Expected;
                    status.ErrorCode = ErrorStatus.GetErrorCode(modules, operation, error, severity);
                    Utils.ShowErrorModbus(exp, status);
                    return;
                }
                else if (exp is FormatException || exp is PnPAL.PnPALException
                         || exp is ArgumentNullException || exp is SerialPortException || exp is EthernetException)
                {
                    // Format, protocol-layer, null-argument, serial and Ethernet failures are all
                    // reported as an invalid identification, under the NetworkList module and the
                    // LocalizeEquip operation.
                    RaiseStatusChangedEvent(new ErrorStatus("ERRO_IdentificacaoInvalida", "ERROR_NullParameters")
                    {
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = exp,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.NetworkList,
                                        ErrorCodes.Operations.LocalizeEquip,
                                        ErrorCodes.Error.ElementNull,
                                        ErrorStatus.ErrorSeverity.Expected),
                    }, StatusEventArgs.State.NotBusy);
                }
                else if (exp is UnauthorizedAccessException)
                {
                    // UnauthorizedAccessException is reported with the serial port texts but the
                    // same error code as the previous branch.
                    RaiseStatusChangedEvent(new ErrorStatus("EXCEPTION_SerialPortException", "EXCEPTION_SerialPortException_Desc")
                    {
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = exp,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.NetworkList,
                                        ErrorCodes.Operations.LocalizeEquip,
                                        ErrorCodes.Error.ElementNull,
                                        ErrorStatus.ErrorSeverity.Expected),
                    }, StatusEventArgs.State.NotBusy);
                }
                else
                {
                    // Any other exception is rethrown with its stack. The ForceConnect overloads
                    // catch it and return false; btnConexaoRapida_Click does not.
                    throw;
                }
            }
        }

        internal bool ForceConnect(RoutedEventArgs args)
        {
            // Requires the connect button to be enabled and a project to be open. True only means
            // the click handler returned without an uncaught exception, since it reports most
            // failures instead of throwing.
            if (btnConectarEquipamento.IsEnabled && this.CurrentProject != null)
            {
                try
                {
                    ddbEquipmentList_Click(this, args);
                    return true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.StackTrace);
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Update the equipment status in the PrincipalForm
        /// </summary>
        internal void UpdateEquipStatus()
        {
            // All status text updates are skipped unless IsVerbose is set.
            if (IsVerbose)
            {
                Utils.ClearStatus();
                // With more than one meter it shows the count followed by localized text, for
                // example "3 " and then the phrase. With exactly one meter it shows the current
                // meter's name, and with none it clears the field.
                if (ConnectedEquipments.Count > 1)
                {
                    Utils.UpdateEquipStatus($"{ConnectedEquipments.Count} {Utils.StringLocalizavel("EQUIP_ConnectedEquips")}");
                }
                else if (CurrentEquipment != null)
                {
                    Utils.UpdateEquipStatus(CurrentEquipment.EquipmentName);
                }
                else
                {
                    Utils.ClearEquipStatus();
                }
            }
        }

        #region QuickDestroy
        private void btnQuickDisconnectPro_Click(object sender, RoutedEventArgs e)
        {
            Meter selected = null;
            // Only clicks coming from a Fluent menu item are handled; the item's Tag is read as
            // the Meter to disconnect.
            if (e.OriginalSource is Fluent.MenuItem)
            {
                Fluent.MenuItem m = e.OriginalSource as Fluent.MenuItem;

                selected = m.Tag as Meter;

                DisconnectEquipment(selected);
            }
        }

        // Definição dos novos itens...
        private void btnQuickDisconnectPro_DropDownOpened(object sender, EventArgs e)
        {
            btnQuickDisconnectPro.ItemContainerStyle = grd.Resources["StyleMenuItem"] as Style;
            // Built from ConnectedEquipments each time the drop-down opens. Each entry pairs a
            // meter's PrettyName with the meter itself.
            var menuItems = ConnectedEquipments
                .Select(x => new ListObjectTag<string, Meter>(x.EquipmentData.PrettyName, x));
            btnQuickDisconnectPro.ItemsSource = menuItems;
        }

        private void DisconnectAll_Click(object sender, RoutedEventArgs e)
        {
            // Iterates over a copy, because DisconnectEquipment removes each meter from
            // ConnectedEquipments while the loop runs.
            List<Meter> tempEquipments = new List<global::DorroVik.Core.Meter>(ConnectedEquipments);
            foreach (var meter in tempEquipments)
            {
                if (meter != null)
                    DisconnectEquipment(meter);
            }
        }

        private void ConnectAll_Click(object sender, RoutedEventArgs e)
        {
            // The message only informs the user; the loop below then runs zero times.
            if (EquipmentSource.Count() == 0)
            {
                MessageWindow.Show(Utils.StringLocalizavel("TOU_ErrorNenhumEquipamentoCadastradoProjetoAtual"));
            }
            foreach(var item in EquipmentSource)
            {
                // Each entry goes through ddbEquipmentList_Click with its EquipmentData as the
                // args' source, which takes that handler's first branch. Entries that are already
                // connected take the reuse path in ConnectToCurrentEquipment.
                if(item != null)
                    ddbEquipmentList_Click(this, new RoutedEventArgs(null, item.EquipData));
            }
        }
        #endregion

        private void btnConexaoRapida_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Multi-address quick connect is enabled only when multi-connect is on and the pro
            // theme is loaded. The value is copied once on Loaded, so later changes to
            // IsMultiConnect do not reach the view.
            quickConnView.IsMultiConnect = IsMultiConnect && ThemeLoader.IsProTheme;
        }

        /// <summary>
        /// Removes and disposes the meter, then fixes the current selection. If the set becomes
        /// empty, the setter clears it. If the meter was current, the field is pointed at the last
        /// remaining meter directly, which avoids a Connected event. Example: with A, B and C
        /// connected and B current, disconnecting B makes C current. Disconnected for the meter is
        /// raised last.
        /// </summary>
        public void DisconnectEquipment(Meter meter)
        {
            if (ConnectedEquipments != null && meter != null)
                ConnectedEquipments.Remove(meter);
            meter.Dispose();
            if (ConnectedEquipments.Count == 0)
                CurrentEquipment = null;
            else if (meter == this._currentEquipment)
            {
                this._currentEquipment = ConnectedEquipments.Last();
                OnPropertyChanged("CurrentEquipment");
            }
            UpdateEquipStatus();
            RaiseDisconnectedEvent(meter);
        }

        #region Serial port properties...
        public string SelectedSerialPort
        {
            get { return _selectedSerialPort; }
            // Setting the property also writes the value into the quick-connect serial port
            // setting.
            set { Settings.Default.SerialPortQuick = value; _selectedSerialPort = value; }
        }

        public int SelectedSerialPortID
        {
            get { return _selectedSerialPortID; }
            // Mirrors the ID into its quick-connect setting in the same way.
            set { Settings.Default.SerialPortQuickID = value; _selectedSerialPortID = value; }
        }

        #endregion

        private void cbxListSerialPortsQuickConnection_MouseEnter(object sender, MouseEventArgs e)
        {
            // Re-reads the COM ports on every mouse enter, so newly attached ports appear. The
            // selection is then restored by finding the first port whose Name equals the previous
            // selected value; if that port is gone, the reassigned list keeps no selection from
            // before.
            Utils.ListPortNames = COMPortInfo.GetCOMPortsInfo();
            string selected = cbxListSerialPortsQuickConnection.SelectedValue as string;
            cbxListSerialPortsQuickConnection.ItemsSource = Utils.ListPortNames;
            if (Utils.ListPortNames.Any(x => x.Name == selected))
            {
                cbxListSerialPortsQuickConnection.SelectedIndex = Utils.ListPortNames.IndexOf(Utils.ListPortNames.First(x => x.Name == selected));
            }
        }

    }
}
