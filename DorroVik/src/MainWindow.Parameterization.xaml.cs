/*
 * Runs the parameterization mode of the main ribbon window. It opens that mode for one meter or
 * for many connected meters, reloads parameters from equipment, writes them back, and saves or
 * loads parameter sets as XML. Entering the mode sets ContextIsLocked, blocks the other tabs and
 * swaps the main grid content, and btnParametrizacao_Unchecked undoes this. The handlers share
 * _equipmentContext, paramObj, Param, paramDockPro and onceOnline, and check which of them are set
 * to decide which Parametrizacao instance reads or writes a file. Device writes are wrapped in
 * StartProtectedSession and EndProtectedSession when the meter offers those functions. Failures
 * become error codes built from module, operation, error kind and severity.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Windows.Threading;

using OxyPlot;
using OxyPlot.Axes;

using Xceed.Wpf.Toolkit.Core;

using Microsoft.Practices.EnterpriseLibrary.Logging;

using Fluent;

using DorroVik.Core;
using DorroVik.Param;
using DorroVik.DefEquipamentos;
using DorroVik.Eventos;
using DorroVik.Log;
using DorroVik.Controls;
using NumberBox = Xceed.Wpf.Toolkit.DoubleUpDown;
using DorroVik.StatusServices;

namespace DorroVik
{
    // ReSharper disable once UnusedMember.Global
    // ReSharper disable once RedundantExtendsListEntry
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
    {
        #region Main Parameterization Window
        /// <summary>
        /// Enters single-equipment parameterization for equip, but only when ContextIsLocked is
        /// false; if the lock is already held, the call only logs the activity and returns. On
        /// entry it takes the lock, makes equip the current context, and builds a new
        /// Parametrizacao whose returnTab is the ribbon tab containing origin. It then generates
        /// the grid for equip, shows it and loads the profiles for the meter's descriptor. evnt is
        /// subscribed to the new object's DisposeParams.
        /// </summary>
        internal void OpenParameterization(DependencyObject origin, EventHandler evnt, Meter equip)
        {
            using (new StackedCursorOverride())
            {
                try
                {
                    WriteActivity("Janela de Parametrização Iniciada");

                    if (!ContextIsLocked)
                    {
                        ContextIsLocked = true;
                        _equipmentContext = equip;
                        // Tells bindings on IsRealEquipment to re-read it, because its value
                        // depends on the equipment context that was just replaced.
                        OnPropertyChanged("IsRealEquipment");
                        WriteBusy("PARAM_Carregar");

                        paramObj = new Parametrizacao()
                        {
                            returnTab = origin.FindVisualParent<RibbonTabItem>()
                        };

                        // On a freshly created object the removal finds nothing to remove, so the
                        // pair leaves evnt attached exactly once.
                        paramObj.DisposeParams -= evnt;
                        paramObj.DisposeParams += evnt;
                        parametrizacaoGroup.Visibility = Visibility.Visible;
                        mainRibbon.SelectedTabItem = tabParametrizacao;

                        // Blocks the other tabs and clears the window's children before the grid
                        // is inserted, so that only the ribbon and the parameterization content
                        // remain.
                        BlocksAllTabsExcept(tabParametrizacao);
                        RemoveFilhosExcetoRibbonEParametrizacao();

                        using (new StackedCursorOverride())
                        {
                            paramGrid = paramObj.GenerateParamGrid(equip);
                        }
                        SetMainGridContent(paramGrid);
                        // If the descriptor is not an EquipInfo, the as cast gives null and that
                        // null is what LoadParameterProfiles receives.
                        LoadParameterProfiles(equip.Descriptor as EquipInfo);

                        WriteSuccess("PARAM_Success", "PARAM_Success_Desc");
                    }
                }
                catch (Exception ex)
                {
                    // Releases the lock so a later call can enter the mode again; every failure
                    // path below runs after this line.
                    ContextIsLocked = false;

                    // A missing key is treated as a parse failure when offline parameters are
                    // loaded, and as a Modbus communication error otherwise.
                    if (ex is KeyNotFoundException)
                    {
                        if (HasOfflineParamLoaded)
                        {
                            ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.WriteToEquip, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected);
                            WriteError("PARAM_FalhaNaParametrização", "MENSAGEM_FalhaNaParametrizacao", ErrorStatus.ErrorSeverity.Expected, errorCode, ex);
                        }
                        else
                        {
                            ErrorStatus errorStatus = new ErrorStatus
                            {
                                ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.WriteToEquip, ErrorCodes.Error.ErroModbus, ErrorStatus.ErrorSeverity.Expected)
                            };
                            Utils.ShowErrorModbus(ex, errorStatus);
                        }
                    }
                    else if (ex is PnPAL.PnPALException || ex is TimeoutException)
                    {
                        ErrorStatus errorStatus = new ErrorStatus
                        {
                            ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.WriteToEquip, ErrorCodes.Error.ErroModbus, ErrorStatus.ErrorSeverity.Expected)
                        };
                        Utils.ShowErrorModbus(ex, errorStatus);
                    }
                    else
                    {
                        // Any other exception is reported as a parse failure of a write operation.
                        ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.WriteToEquip, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected);
                        WriteError("PARAM_FalhaNaParametrização", "MENSAGEM_FalhaNaParametrizacao", ErrorStatus.ErrorSeverity.Expected, errorCode, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Leaves parameterization mode. It clears the equipment context and the status line and
        /// hides the parameterization group. It returns to Param's returnTab, or to tabProgramacao
        /// when there is no Param, and finally releases the lock.
        /// </summary>
        private void btnParametrizacao_Unchecked(object sender, RoutedEventArgs e)
        {
            WriteActivity("Janela de Parametrização Finalizada");
            _equipmentContext = null;

            Utils.ClearStatus();

            parametrizacaoGroup.Visibility = Visibility.Collapsed;

            if (Param != null)
            {
                // This handler is attached before CloseParam is called at the next block, so the
                // tabs are unblocked whenever Param raises DisposeParams.
                Param.DisposeParams += (src, ev) => { DesbloquearTabs(); };
            }

            if (Param != null)
            {
                RemoveFilhosExcetoRibbon(Param.returnTab);
                Param.CloseParam();
            }
            else
            {
                // Without a Param there is nothing to close, so the code falls back to the
                // programming tab and unblocks the tabs directly.
                RemoveFilhosExcetoRibbon(tabProgramacao);
                DesbloquearTabs();
            }
            // The lock is released on both branches, after the content has been removed.
            ContextIsLocked = false;
        }
        #endregion

        #region Single Equipment Parameterization
        /// <summary>
        /// Re-reads parameters from the equipment into Param's controls. Success requires a
        /// non-null Param, at least one control and a true result from AtualizarParametrizacao. An
        /// empty control list or a false result is reported as a read communication failure with
        /// the timeout message.
        /// </summary>
        private void btnAtualizarParam_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Carregar Parametros do Equipamento Clicked");
            WriteBusy("MENSAGEM_Carregando");
            using (new StackedCursorOverride())
            {
                // With no Param there is no grid to refresh, so the handler warns and returns
                // before the emptiness check.
                if (Param == null)
                {
                    WriteWarning("ERROR_NoEquipmentSelected", "ERROR_IncompatibleEquipments", null);
                    return;
                }

                if (Param != null && Param.ControlList.Count > 0 && Param.AtualizarParametrizacao())
                {
                    WriteSuccess("PARAM_Reload", "PARAM_Reload_Desc");
                }
                else
                {
                    ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.CommunicationFail, ErrorStatus.ErrorSeverity.Expected);
                    WriteError("ERROR_Atualizacao", "MENSAGEM_Timeout", ErrorStatus.ErrorSeverity.Expected, errorCode, null);
                }
            }
        }
        /// <summary>
        /// Writes the edited parameters to CurrentEquipment. It first validates them and opens a
        /// protected session if the meter supports one. It then queues
        /// paramObj.SalvarParametrizacao on the dispatcher and closes the session when that queued
        /// operation completes.
        /// </summary>
        private void btnSalvarParametrizacao_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Salvar Parametros no Equipamento Clicked");
            using (new StackedCursorOverride())
            {
                try
                {
                    // A failed validation ends the handler without a status message of its own.
                    if (!Parametrizacao.ValidateParam(CurrentEquipment, true)) return;

                    // The session is started with the meter's register set. An authentication
                    // failure is reported as a communication failure, and the handler returns
                    // before any write is queued.
                    if (CurrentEquipment.HasFunction("StartProtectedSession"))
                    {
                        try
                        {
                            CurrentEquipment.RunFunction("StartProtectedSession", CurrentEquipment.Registers);
                        }
                        catch (System.Security.Authentication.AuthenticationException authEx)
                        {
                            ulong authErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.WriteToEquip, ErrorCodes.Error.CommunicationFail, ErrorStatus.ErrorSeverity.Expected);
                            WriteError("PARAM_FalhaNaParametrização", "MENSAGEM_FalhaNaParametrizacao", ErrorStatus.ErrorSeverity.Expected, authErrorCode, authEx);
                            return;
                        }
                    }

                    // Gives paramObj a disconnect callback that routes to ConnManager_Disconnected
                    // with this click's sender and arguments.
                    paramObj.Disconnect = () => ConnManager_Disconnected(sender, e);

                    // The write is queued at Send priority on the current thread's dispatcher
                    // instead of being called directly, so this handler returns before the write
                    // runs.
                    DispatcherOperation op = Dispatcher.CurrentDispatcher.BeginInvoke(new Func<bool>(paramObj.SalvarParametrizacao), DispatcherPriority.Send);
                    // EndProtectedSession runs only when the queued write has completed, so the
                    // session stays open for the whole write. An authentication failure while
                    // ending the session is ignored.
                    op.Completed += (src, evt) =>
                    {
                        if (CurrentEquipment.HasFunction("EndProtectedSession"))
                        {
                            try
                            {
                                CurrentEquipment.RunFunction("EndProtectedSession");
                            }
                            catch (System.Security.Authentication.AuthenticationException)
                            {
                            }
                        }
                    };
                }
                catch (Exception ex)
                {
                    // Covers exceptions raised by validation, session start and queuing; the
                    // queued write itself runs later, outside this try block. A timeout gets its
                    // own message, while both branches build the same ParseError code.
                    if (ex is TimeoutException)
                    {
                        ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.WriteToEquip, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected);
                        WriteError("ERROR_TimeoutExeception", "MENSAGEM_Timeout", ErrorStatus.ErrorSeverity.Expected, errorCode, ex);
                    }
                    else
                    {
                        ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.WriteToEquip, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected);
                        WriteError("PARAM_FalhaNaParametrização", "MENSAGEM_FalhaNaParametrizacao", ErrorStatus.ErrorSeverity.Expected, errorCode, ex);
                    }
                }
            }
        }
        /// <summary>
        /// Saves the current parameter values to an XML file chosen by the user. Nothing happens
        /// when the dialog is cancelled.
        /// </summary>
        private void btnSalvarParametrizados_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Salvar Parametros no XML Clicked");
            try
            {
                PowerSaveDialog file = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.XML, Utils.StringLocalizavel("HINTS_Titulo_SalvaParamXML"));

                if (file.Execute.Value)
                {
                    // When no context is set, the meter selected in the PRO dock becomes the
                    // context (if there is one), and onceOnline is set.
                    if (_equipmentContext == null)
                    {
                        _equipmentContext = paramDockPro != null && paramDockPro.SelectedMeter != null ?
                        paramDockPro.SelectedMeter.Tag as Meter : _equipmentContext;

                        onceOnline = true;
                    }
                    // Saving needs at least one Parametrizacao instance and a resolved context;
                    // otherwise only a warning is shown.
                    if ((Param == null && paramObj == null) || _equipmentContext == null)
                    {
                        WriteWarning("ERROR_NoEquipmentSelected", "ERROR_IncompatibleEquipments", null);
                        return;
                    }

                    var name = System.IO.Path.GetFileNameWithoutExtension(file.FileName);
                    var logMessage = string.Format("{0} {1} {2}", Utils.StringLocalizavel("MENU"), name, Utils.StringLocalizavel("MENSAGEM_SalvoSucesso"));

                    // Chooses the source of the saved values. If only paramObj exists, paramObj is
                    // used. In PRO mode, paramObj is used when the context differs from the dock's
                    // selected meter, and Param is used when they match. In every other case Param
                    // is used. Example: in PRO mode with meter A selected in the dock and context
                    // A, Param.SalvaXML is called.
                    if (Param == null && paramObj != null)
                    {
                        paramObj.SalvaXML(_equipmentContext, file.FileName);
                    }
                    else if (onceOnline)
                    {
                        if (_equipmentContext != paramDockPro.SelectedMeter.Tag as Meter)
                        {
                            paramObj.SalvaXML(_equipmentContext, file.FileName);
                        }
                        else
                        {
                            Param.SalvaXML(_equipmentContext, file.FileName);
                        }
                    }
                    else
                    {
                        Param.SalvaXML(_equipmentContext, file.FileName);
                    }

                    WriteSuccess("PARAM_xml_SaveSuccess", logMessage);
                }
            }
            catch (Exception ex)
            {
                // Only overflow and format errors are reported here, both as read errors; any
                // other exception is rethrown to the caller.
                if (ex is OverflowException)
                {
                    ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.Overflow, ErrorStatus.ErrorSeverity.Expected);
                    WriteError("EXCEPTION_OverflowException", "EXCEPTION_OverflowException", ErrorStatus.ErrorSeverity.Expected, errorCode, null);
                }
                else if (ex is FormatException)
                {
                    ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.FormatError, ErrorStatus.ErrorSeverity.Expected);
                    WriteError("EXCEPTION_FormatException", "EXCEPTION_FormatException", ErrorStatus.ErrorSeverity.Expected, errorCode, null);
                }
                else throw;
            }
        }
        /// <summary>
        /// Loads a stored parameter profile. The file name comes from the ConfigurationProfile
        /// bound as the DataContext of the clicked Fluent menu item. The context fallback and the
        /// choice between Param and paramObj work as in btnSalvarParametrizados_Click.
        /// </summary>
        private void btnOpenParametersProfile_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Carregar perfis clicado");
            try
            {
                if (_equipmentContext == null)
                {
                    _equipmentContext = paramDockPro != null && paramDockPro.SelectedMeter != null ?
                       paramDockPro.SelectedMeter.Tag as Meter : _equipmentContext;

                    onceOnline = true;
                }

                // Without a Parametrizacao instance or a resolved context there is nothing to load
                // into, so the handler warns and stops.
                if ((Param == null && paramObj == null) || _equipmentContext == null)
                {
                    WriteWarning("ERROR_NoEquipmentSelected", "ERROR_IncompatibleEquipments", null);
                    return;
                }

                if (Param == null && paramObj != null)
                {
                    // Carrega parâmetros de um arquivo qualquer
                    paramObj.AbrirXML(_equipmentContext, ((e.OriginalSource as Fluent.MenuItem).DataContext as ConfigurationProfile).FileName);
                }
                else if (onceOnline)
                {
                    // Compares by reference: when the resolved context is not the dock's selected
                    // meter, the profile goes to paramObj instead of Param.
                    if (_equipmentContext != paramDockPro.SelectedMeter.Tag as Meter)
                    {
                        paramObj.AbrirXML(_equipmentContext, ((e.OriginalSource as Fluent.MenuItem).DataContext as ConfigurationProfile).FileName);
                    }
                    else
                    {
                        Param.AbrirXML(_equipmentContext, ((e.OriginalSource as Fluent.MenuItem).DataContext as ConfigurationProfile).FileName);
                    }
                }
                else
                {
                    //Carrega os parametros se o equipamento for parametrizavel - Ligado ou offline
                    Param.AbrirXML(_equipmentContext, ((e.OriginalSource as Fluent.MenuItem).DataContext as ConfigurationProfile).FileName);
                }

                WriteSuccess("PARAM_xml_Success");
            }
            catch (Exception)
            {
                // Every failure here, including a clicked item without a profile DataContext, is
                // reported as the same XML parse error.
                ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.LoadFromXML, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected);
                WriteError("ERRO_ErroDeXML", "ERRO_ErroDeXML", ErrorStatus.ErrorSeverity.Expected, errorCode, null);
            }
        }
        #endregion

        private void tabProgramacao_Unselected(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Loads parameter values from an XML file chosen by the user into the selected
        /// Parametrizacao, using the same context fallback and target choice as the other XML
        /// handlers. Nothing happens when the dialog is cancelled.
        /// </summary>
        private void btnAbrirParametros_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Abrir Parametros do XML Clicked");
            try
            {
                PowerOpenDialog file = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.XML, Utils.StringLocalizavel("HINTS_Titulo_AbreParam"), false);

                if (file.Execute.Value)
                {
                    if (_equipmentContext == null)
                    {
                        _equipmentContext = paramDockPro != null && paramDockPro.SelectedMeter != null ?
                           paramDockPro.SelectedMeter.Tag as Meter : _equipmentContext;

                        onceOnline = true;
                    }
                    if ((Param == null && paramObj == null) || _equipmentContext == null)
                    {
                        WriteWarning("ERROR_NoEquipmentSelected", "ERROR_IncompatibleEquipments", null);
                        return;
                    }

                    // The target rules match those for saving: paramObj alone, PRO mode with a
                    // context that differs from the selected meter, or otherwise Param.
                    if (Param == null && paramObj != null)
                    {
                        paramObj.AbrirXML(_equipmentContext, file.FileName);
                    }
                    else if (onceOnline)
                    {
                        if (_equipmentContext != paramDockPro.SelectedMeter.Tag as Meter)
                        {
                            paramObj.AbrirXML(_equipmentContext, file.FileName);
                        }
                        else
                        {
                            Param.AbrirXML(_equipmentContext, file.FileName);
                        }
                    }
                    else
                    {
                        Param.AbrirXML(_equipmentContext, file.FileName);
                    }

                    // SafeFileName holds only the file name, without the folder, so the success
                    // message shows just the file's base name.
                    var name = System.IO.Path.GetFileNameWithoutExtension(file.SafeFileName);
                    var logMessage = string.Format("{0} {1} {2}", Utils.StringLocalizavel("MENU"), name, Utils.StringLocalizavel("MENSAGEM_CarregadoSucesso"));

                    WriteSuccess("PARAM_xml_Success", logMessage);
                }
            }
            catch (Exception ex)
            {
                // Each known exception type gets its own code and message. XML syntax errors are
                // reported as LoadFromXML parse errors. InvalidOperationException and
                // BadEquipmentException share the ImportFile InvalidOperation code but show
                // different messages.
                if (ex is FormatException)
                {
                    ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.FormatError, ErrorStatus.ErrorSeverity.Expected);
                    WriteError("EXCEPTION_FormatException", "EXCEPTION_FormatException", ErrorStatus.ErrorSeverity.Expected, errorCode, null);
                }
                else if (ex is OverflowException)
                {
                    ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.Overflow, ErrorStatus.ErrorSeverity.Expected);
                    WriteError("EXCEPTION_OverflowException", "EXCEPTION_OverflowException", ErrorStatus.ErrorSeverity.Expected, errorCode, null);
                }
                else if (ex is System.Xml.XmlException)
                {
                    ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.LoadFromXML, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected);
                    WriteError("ERRO_ErroDeXML", "ERRO_ErroDeXML", ErrorStatus.ErrorSeverity.Expected, errorCode, null);
                }
                else if (ex is InvalidOperationException)
                {
                    ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.ImportFile, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected);
                    WriteError("ERRO_Xml", "ERRO_Xml", ErrorStatus.ErrorSeverity.Expected, errorCode, null);
                }
                else if (ex is BadEquipmentException)
                {
                    ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.ImportFile, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected);
                    WriteError("PARAM_xml_BadEquip_title", "PARAM_xml_BadEquip_desc", ErrorStatus.ErrorSeverity.Expected, errorCode, null);
                }
            }
        }

        #region Parameterization PRO
        /// <summary>
        /// Enters the multi-meter PRO mode over ConnectedEquipments. onceOnline is set even when
        /// the lock is already held, while the rest runs only when the mode is entered.
        /// </summary>
        private void btnParametrizacaoPro_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Botão parametrização PRO clicado");
            onceOnline = true;

            if (!ContextIsLocked)
            {
                ContextIsLocked = true;
                RemoveFilhosExcetoRibbon();
                BlocksAllTabsExcept(tabParametrizacao);
                parametrizacaoGroup.Visibility = Visibility.Visible;
                mainRibbon.SelectedTabItem = tabParametrizacao;
                // No single meter is fixed as context in PRO mode. The XML handlers later resolve
                // the context from the dock's selected meter.
                _equipmentContext = null;
                OnPropertyChanged("IsRealEquipment");
                CreateParameterizationGrid(ConnectedEquipments);
            }
        }
        /// <summary>
        /// Creates a new PRO dock for the given meters and places it in the main grid. paramDockPro
        /// is replaced on every call.
        /// </summary>
        private void CreateParameterizationGrid(ObservableCollection<Meter> meters)
        {
            paramDockPro = new ProParameterizationUI();
            // The dock calls this callback with an EquipInfo, and the profile menu is reloaded for
            // that equipment description.
            paramDockPro.UpdateProfiles = (EquipInfo e) => { LoadParameterProfiles(e); };
            paramDockPro.SetSource(meters);
            SetMainGridContent(paramDockPro);
        }

        /// <summary>
        /// Writes the selected meter's checked parameters to every meter selected in the PRO list.
        /// The selected meter acts as the template. Every other meter gets its own grid filled from
        /// the template's serialized values, then the write runs under a protected session when the
        /// meter supports one.
        /// </summary>
        private void btnSalvarParametrizacaoPRO_Click(object sender, RoutedEventArgs e)
        {
            WriteActivity("Salvar Parametros no Equipamento Clicked");

            bool succeeded = true;

            #region Igual aos demais

            // Each selected list item carries its Meter in Tag; an item whose Tag is not a Meter
            // becomes null in the list.
            var equipments = paramDockPro.clv.SelectedItems.Cast<CustomListViewItem>().Select(x => x.Tag as Meter).ToList();

            if (equipments.Count == 0)
            {
                WriteWarning("ERROR_NoEquipmentSelected", "ERROR_IncompatibleEquipments", null);
                return;
            }

            var first = equipments.First();

            // Every selected meter must match the first one's family and model. Example: two
            // meters of the same family but different models produce the incompatibility warning,
            // and nothing is written.
            if (!equipments.All(x => x.EquipFamily == first.EquipFamily && x.Model == first.Model))
            {
                WriteWarning("ERROR_IncompatibleEquipments");
                return;
            }

            // All stops at the first meter that fails validation, and the handler returns without
            // writing to any meter.
            if (!equipments.All(x => Parametrizacao.ValidateParam(x, true)))
            {
                return;
            }

            #endregion

            Meter selectedMeter = paramDockPro.SelectedMeter.Tag as Meter;

            // Only controls whose tab header is checked take part. This Where query is deferred,
            // so it is re-evaluated each time controls is enumerated.
            IEnumerable<DorroVik.Param.Controls.ParamControl> controls = paramDockPro.paramObj.ControlList.Where(x => ((x.ParentVisualTab.Header as HeaderGrid).IsChecked));
            IEnumerable<string> checkedControlsTabNames = controls.Select(x => (x.ParentVisualTab.Header as HeaderGrid).TabName).Distinct();

            // The template's checked values are serialized once and later applied to every other
            // meter.
            ParamSerialize paramSerialize = new ParamSerialize(selectedMeter.Descriptor as EquipInfo, controls);

            // Writes proceed in the reverse of the selection order.
            equipments.Reverse();

            Parametrizacao selectedParameterization = paramDockPro.paramObj;
            // If the template grid has a synchronized date-time control, its binding name is used
            // to copy that register's value to the other meters.
            DorroVik.Param.Controls.ParamControl sync = selectedParameterization.ControlList.FirstOrDefault(x => x is DorroVik.Param.Controls.ParamDateTimePickerWithSync);

            foreach (Meter eq in equipments)
            {
                #region Iniciando Sessão Protegida + Limpeza da Paramgrid

                if (eq.HasFunction("StartProtectedSession"))
                {
                    try
                    {
                        eq.RunFunction("StartProtectedSession", eq.Registers);
                    }
                    catch (System.Security.Authentication.AuthenticationException authEx)
                    {
                        ulong authErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.WriteToEquip, ErrorCodes.Error.CommunicationFail, ErrorStatus.ErrorSeverity.Expected);
                        WriteError("PARAM_FalhaNaParametrização", "MENSAGEM_FalhaNaParametrizacao", ErrorStatus.ErrorSeverity.Expected, authErrorCode, authEx);
                        // A meter whose session cannot be opened is skipped with no write, and the
                        // batch is marked as failed.
                        succeeded = false;
                        continue;
                    }
                }

                Parametrizacao param;
                bool gridReady = true;

                #endregion

                // The template meter reuses its existing grid. IsMultiEquipment is false only when
                // it is the only meter selected.
                if (eq == selectedMeter)
                {
                    param = selectedParameterization;
                    param.IsMultiEquipment = equipments.Count != 1;
                }
                else
                {
                    // Other meters get a new Parametrizacao that shows no messages, and its
                    // disconnect callback is bound to that specific meter.
                    param = new Parametrizacao() { IsMultiEquipment = true, ShowMessages = false };
                    param.Disconnect += () => AttemptToDisconnectCurrentEquipment(eq);

                    try
                    {
                        // Copies the synchronized register's value from the template, so every
                        // meter receives the template's date-time value.
                        if (sync != null)
                            eq.Registers[sync.BindingName].Value = selectedMeter.Registers[sync.BindingName].Value;

                        // Builds the grid only for the tabs that are checked on the template.
                        param.GenerateParamGrid(eq, checkedControlsTabNames);
                    }
                    catch (Exception ex)
                    {
                        ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected);
                        WriteError("PARAM_FalhaNaParametrização", "MENSAGEM_FalhaNaParametrizacao", ErrorStatus.ErrorSeverity.Expected, errorCode, ex);
                        // If the grid cannot be built, that meter is not written, but its
                        // protected session is still ended below.
                        gridReady = false;
                        succeeded = false;
                    }

                    if (gridReady)
                        param.OpenXml(paramSerialize, checkedControlsTabNames);
                }

                // The right-hand side of &= is always evaluated, so every meter is still written
                // after an earlier failure. Example: results true, false, true leave succeeded
                // false.
                if (gridReady)
                    succeeded &= param.SalvarParametrizacao(controls.Select(x => x.BindingName));

                #region Finalizando Sessão Protegida

                // The session is ended whether the write succeeded, failed or was skipped; an
                // authentication failure here is ignored.
                if (eq.HasFunction("EndProtectedSession"))
                {
                    try
                    {
                        eq.RunFunction("EndProtectedSession");
                    }
                    catch (System.Security.Authentication.AuthenticationException)
                    {
                    }
                }

                #endregion
            }

            // Checked after the loop has run: with no checked controls, a warning replaces the
            // success message.
            if (controls.Count() == 0)
            {
                WriteWarning("PARAM_NoneParameters", "PARAM_NoneParametersDesc");
                return;
            }

            // Success is announced only when every meter succeeded; otherwise no summary message
            // is written here.
            if (succeeded)
            {
                WriteSuccess("PARAM_SalvoSucesso", "PARAM_SalvoSucesso_Desc");
            }
        }

        /// <summary>Evento disparado ao selecionar o botão de parametrização para offline, abre a janela para o usuário selecionar o caminho onde será salvo
        /// os arquivos XMLs.</summary>
        /// <param name="sender">Objeto que enviou o sinal do evento.</param>
        /// <param name="e">Argumentos passados pelo evento (dependem de quem gerou o evento).</param>
        private void btnOfflineParamGen_Click(object sender, RoutedEventArgs e)
        {
            // The Windows Forms folder picker supplies the target folder. Cancelling does nothing,
            // and the static SaveOfflineParams call does not depend on the current context or the
            // lock.
            System.Windows.Forms.FolderBrowserDialog folderPicker = new System.Windows.Forms.FolderBrowserDialog();
            if (folderPicker.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Parametrizacao.SaveOfflineParams(folderPicker.SelectedPath);
            }
        }
        #endregion
    }
}
