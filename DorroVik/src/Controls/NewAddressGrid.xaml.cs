/*
 * A grid of rows that assigns new device addresses (ComAddress) to devices picked by serial
 * number, either one serial per row or a serial range per row. Setting Mode swaps the list's item
 * template, clears Items and seeds one fresh row, and AddItem appends rows that count up from the
 * last one. SaveItems picks the target network, checks and normalizes each row, sends it through
 * ConnectionUtils.SetRangeAddress, and marks each row as a success or an error. It maps known
 * exception types to status messages. Items and Mode raise PropertyChanged so bindings refresh.
 */
using Fluent;
using PnPAL.Protocol;
using DorroVik.Projects.Networks;
using DorroVik.StatusServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using PnPAL;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using static DorroVik.StatusServices.ErrorCodes;
using System.Collections.ObjectModel;
using PnPAL.Physical.Layers;
using PnPAL.Physical;

namespace DorroVik.Controls {
    /// <summary>
    /// Interaction logic for NewAddressGrid.xaml
    /// </summary>
    public partial class NewAddressGrid : Grid, INotifyPropertyChanged
    {
        /// <summary>
        /// Address given to the first row of an empty list; each later row gets the previous row's
        /// address plus one.
        /// </summary>
        private const int DEFAULT_COM = 1;

        public ObservableCollection<NewAddressItem> Items { get; set; }

        /// <summary>
        /// Modes offered to the UI, each paired with a localization key for its display name.
        /// </summary>
        private List<ValidAddressingMode> _validAddressingModes = new List<ValidAddressingMode> { 
            new ValidAddressingMode("MODE_Single", NEW_ADDRESS_MODE.Single),
            new ValidAddressingMode("MODE_Sequential", NEW_ADDRESS_MODE.Sequential)
        };
        public List<ValidAddressingMode> ValidAddressingModes {
            get => _validAddressingModes;
            set => _validAddressingModes = value;
        }
        /// <summary>
        /// Maps each mode to the resource key of its DataTemplate in ctrlMain.Resources; a mode
        /// missing here makes the dictionary lookup in ModifyTemplate throw KeyNotFoundException.
        /// </summary>
        private Dictionary<NEW_ADDRESS_MODE, string> dicTemplate = new Dictionary<NEW_ADDRESS_MODE, string> { { NEW_ADDRESS_MODE.Single, "NewAddressSingleItemTemplateList" },
                                                                                                               { NEW_ADDRESS_MODE.Sequential, "NewAddressRangeItemTemplateList" } };
        /// <summary>
        /// Passed unchanged to ConnectionUtils.SetRangeAddress for every row that is saved.
        /// </summary>
        public NEW_ADDRESS_TYPE Type { get; set; }

        private NEW_ADDRESS_MODE _mode = NEW_ADDRESS_MODE.Single;
        public NEW_ADDRESS_MODE Mode {
            get => _mode;
            // Every assignment, even of the current value, throws away all rows and starts again
            // with one default row.
            set {
                _mode = value;
                ModifyTemplate(_mode);
                OnPropertyChanged(nameof(Mode));
            }
        }

        /// <summary>
        /// Target network when not in quick-project mode; if it is null, SaveItems posts an error
        /// status.
        /// </summary>
        public NetworkData SelectedNetwork { get; set; }

        public NewAddressGrid()
        {
            InitializeComponent();

            // Items must exist before Mode is assigned, because the Mode setter clears Items and
            // adds to it.
            Items = new ObservableCollection<NewAddressItem>();
            // Assigning Single, which is already the field's default, still runs the setter, so
            // the template is applied and the first row is created.
            Mode = NEW_ADDRESS_MODE.Single;
        }

        private void ModifyTemplate(NEW_ADDRESS_MODE mode) {
            Items.Clear();
            // The as-casts leave the template or style null if the resource is missing or of
            // another type.
            lstAdressItems.ItemTemplate = ctrlMain.Resources[dicTemplate[mode]] as DataTemplate;
            lstAdressItems.ItemContainerStyle = ctrlMain.Resources["TransparentListView"] as Style;
            AddItem();
        }


        private void btnAdd_Click(object sender, RoutedEventArgs e) {
            AddItem();
        }
        internal void AddItem() {
            // Example: if the last row has address 5 and serial 100, the new row gets address 6,
            // serial 100 + 1 = 101 and last serial 101. Only the last row's SerialNumber is used,
            // not its LastSerialNumber.
            if (Items.Count == 0) {
                Items.Add(new NewAddressItem() { ComAddress = DEFAULT_COM });
            }
            else {
                NewAddressItem last = Items.Last();
                Items.Add(new NewAddressItem() {
                    ComAddress = last.ComAddress + 1,
                    SerialNumber = last.SerialNumber + 1,
                    LastSerialNumber = last.SerialNumber + 1
                });
            }
            OnPropertyChanged(nameof(Items));
        }

        internal void SaveItems() {
            NetworkData selectedNetwork = null;

            // In quick-project mode the network comes from the qcwConnection control, and
            // SelectedNetwork is ignored.
            if (Properties.Settings.Default.IsQuickProject) {
                selectedNetwork = qcwConnection.GetNetworkData();
            }
            else {
                selectedNetwork = SelectedNetwork;
            }

            // Posting this status does not end the method; the loop below still runs with the null
            // network.
            if (selectedNetwork == null) {
                StatusHandler.Default.Status = new ErrorStatus {
                    Title = (LocalizedString)"ERRO_IdentificacaoInvalida",
                    Description = (LocalizedString)"ERROR_NullParameters",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = null,
                    ErrorCode = ErrorStatus.GetErrorCode(Modules.NetworkList, Operations.LocalizeEquip, Error.ElementNull, ErrorStatus.ErrorSeverity.Expected)
                };
            }

            foreach (var item in Items) {
                try {
                    // Addresses outside 1 to 247 are thrown as OverflowException so that they
                    // reach the same invalid-identification status as format errors.
                    if (item.ComAddress < 1 || item.ComAddress > 247) {
                        throw new OverflowException();
                    }

                    // Single mode collapses the range to one serial; for example, serial 100
                    // becomes 100-100.
                    if (Mode == NEW_ADDRESS_MODE.Single) {
                        item.LastSerialNumber = item.SerialNumber;
                    }
                    else {
                        // Range ends entered in reverse order are swapped; for example, 120 and
                        // 100 become 100 and 120.
                        if (item.SerialNumber > item.LastSerialNumber) {
                            uint tempSerial = item.SerialNumber;
                            item.SerialNumber = item.LastSerialNumber;
                            item.LastSerialNumber = tempSerial;
                        }
                    }

                    // The descriptor carries the range as the text "first-last", for example
                    // "100-120", plus the address, with each number cast to int.
                    ConnectionUtils.NewAddressDescriptor descriptor = new ConnectionUtils.NewAddressDescriptor(selectedNetwork, $"{ (int) item.SerialNumber }-{ (int) item.LastSerialNumber }", (int) item.ComAddress);

                    // Rows are sent one at a time in list order; a handled failure on one row is
                    // caught below, so later rows are still attempted.
                    ConnectionUtils.SetRangeAddress(Mode, descriptor, Type, true);
                    item.Status = STATUS_ADDRESS.SUCCESS;

                    // Written on each success, so after the loop the setting holds the address of
                    // the last row that succeeded.
                    Properties.Settings.Default.AddressQuick = (int)item.ComAddress;
                    Utils.ClearStatus();
                }
                catch (Exception ex) {
                    // The row is marked as failed before the exception is classified, including
                    // when it is rethrown below.
                    item.Status = STATUS_ADDRESS.ERROR;

                    // Communication failures get an error code in which timeouts map to
                    // ConnectionTimedOut and IO or physical-layer errors map to InvalidOperation.
                    // The error is shown through Utils.ShowErrorModbus and the cursor is reset to
                    // an arrow.
                    if (ex is TimeoutException || ex is IOException || ex is PhysicalLayerException) {
                        ErrorStatus error = new ErrorStatus();
                        Error e = ex is TimeoutException ? Error.ConnectionTimedOut : Error.InvalidOperation;
                        Modules m = Modules.EquipmentList;
                        Operations op = Operations.ConnectEquip;
                        ErrorStatus.ErrorSeverity s = ErrorStatus.ErrorSeverity.Expected;
                        error.ErrorCode = ErrorStatus.GetErrorCode(m, op, e, s);
                        Utils.ShowErrorModbus(ex, error);
                        Utils.SetCursor(Utils.Ponteiro.Arrow);
                    }
                    else if (ex is FormatException || ex is OverflowException) {
                        // Covers bad input, including the 1 to 247 range check above.
                        StatusHandler.Default.Status = new ErrorStatus {
                            Title = (LocalizedString)"ERRO_IdentificacaoInvalida",
                            Description = (LocalizedString)"ERROR_NullParameters",
                            Severity = ErrorStatus.ErrorSeverity.Expected,
                            InnerException = ex,
                            ErrorCode = ErrorStatus.GetErrorCode(Modules.NetworkList, Operations.LocalizeEquip, Error.ElementNull, ErrorStatus.ErrorSeverity.Expected)
                        };
                    }
                    else if(ex is UnauthorizedAccessException) {
                        // Access to the port was refused, so the serial-port messages are shown.
                        StatusHandler.Default.Status = new ErrorStatus {
                            Title = (LocalizedString)"EXCEPTION_SerialPortException",
                            Description = (LocalizedString)"EXCEPTION_SerialPortException_Desc",
                            Severity = ErrorStatus.ErrorSeverity.Expected,
                            InnerException = ex,
                            ErrorCode = ErrorStatus.GetErrorCode(Modules.NetworkList, Operations.LocalizeEquip, Error.ElementNull, ErrorStatus.ErrorSeverity.Expected)
                        };
                    }
                    else if (ex is ArgumentException || ex is ArgumentNullException || ex is NullReferenceException) {
                        // Argument and null-reference errors get a status whose code uses
                        // InvalidOperation rather than ElementNull.
                        StatusHandler.Default.Status = new ErrorStatus {
                            Title = (LocalizedString)"ERRO_IdentificacaoInvalida",
                            Description = (LocalizedString)"ERRO_IdentificacaoInvalida",
                            Severity = ErrorStatus.ErrorSeverity.Expected,
                            InnerException = null,
                            ErrorCode = ErrorStatus.GetErrorCode(Modules.NetworkList, Operations.LocalizeEquip, Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                        };
                    }
                    else {
                        // Any other exception type is rethrown. This stops the loop, so later rows
                        // are not attempted and keep their status.
                        throw;
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            // The row to delete comes from the clicked button's Tag. This handler never removes
            // the last remaining row.
            NewAddressItem tag = (sender as System.Windows.Controls.Button).Tag as NewAddressItem;
            if(Items.Count > 1) {
                Items.Remove(tag);
            }
        }

        private void cbxListSerialPortsQuickConnection_MouseEnter(object sender, MouseEventArgs e) {
            // The port list is fetched again each time the pointer enters the combo box. The
            // previous selection is restored by port name if that port is still listed.
            Utils.ListPortNames = PnPAL.Physical.Layers.COMPortInfo.GetCOMPortsInfo();

            string selected = cbxListSerialPortsQuickConnection.SelectedValue as string;

            cbxListSerialPortsQuickConnection.ItemsSource = Utils.ListPortNames;
            if (Utils.ListPortNames.Any(x => x.Name == selected)) {
                cbxListSerialPortsQuickConnection.SelectedIndex = Utils.ListPortNames.IndexOf(Utils.ListPortNames.First(x => x.Name == selected));
            }
        }

        /// <summary>
        /// Copies the bound source value back into the text box on each text change.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e) {
            (sender as Fluent.TextBox).GetBindingExpression(Fluent.TextBox.TextProperty).UpdateTarget();
        }
    }
}
