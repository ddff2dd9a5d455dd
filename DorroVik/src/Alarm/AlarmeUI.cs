/*
 * Builds and runs the alarm table for a meter. LoadAlarms checks that the meter has the alarm
 * capability, deserializes the alarm definitions from that capability's XML, and passes the
 * definitions and the meter to the IAlarmes object. It then builds a ListView whose rows are Alarm
 * objects read from the device. AlarmList backs the view and is the list that saving, creating and
 * deleting work on. Every device access first picks a slot with SetAlarmIndex, and results are
 * reported through StatusHandler.Default.Status.
 */
using PnPAL;
using DorroVik.Controls;
using DorroVik.Core;
using DorroVik.StatusServices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static DorroVik.StatusServices.ErrorCodes;

namespace DorroVik.Alarm
{
    public class AlarmeUI
    {
        private Meter Equip;
        private Alarmes AlarmData;
        private ObservableCollection<Alarm> AlarmList;
        private GridLength ROW_HEIGHT = new GridLength(25);
        private Thickness CONTROL_THICKNESS = new Thickness(1, 0, 1, 0);
        private const string ModoAlarmeR1 = "u32IORelayEvents0";
        private const string ModoAlarmeR2 = "u32IORelayEvents1";
        private const int CONTROL_HEIGHT = 25;
        /// <summary>
        /// Device-side alarm access, taken from the meter's socketAlarms. Getters and setters act
        /// on the slot last chosen with SetAlarmIndex, so that call must come first for the slot
        /// being targeted.
        /// </summary>
        public IAlarmes AlarmObject { get; set; }
        private ListView ViewAlarm { get; set; }

        public AlarmeUI(Meter equip)
        {
            Equip = equip;
            // The as cast yields null when socketAlarms does not implement IAlarmes.
            AlarmObject = equip.socketAlarms as IAlarmes;
        }

        /// <summary>
        /// When the meter lacks the alarm capability, this sets an error status, shows a message
        /// and returns null, so callers must handle a null grid. Otherwise the definitions are
        /// handed to AlarmObject before the grid is built, because building the grid reads the
        /// alarms from the device.
        /// </summary>
        public Grid LoadAlarms()
        {
            if (!Equip.HasCapability(DefEquipamentos.EquipmentCapability.Alarms))
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "ALARMES_NaoHaAlarmes",
                    Description = "ALARMES_NaoHaAlarmes",
                    InnerException = null,
                    Severity = ErrorStatus.ErrorSeverity.Alarming,
                    ErrorCode = ErrorStatus.GetErrorCode(Modules.Alarms, Operations.ReadFromEquip, ErrorCodes.Error.NullReference, ErrorStatus.ErrorSeverity.Expected)
                };
                Utils.ShowError("ALARMES_NaoHaAlarmes", "");
                return null;
            }
            // If the file does not deserialize to Alarmes, the as cast leaves AlarmData null.
            AlarmData = Utils.LoadXMLFile.GetDeserializedXML(Equip.GetCapabilityFullPath(DefEquipamentos.EquipmentCapability.Alarms), typeof(Alarmes)) as Alarmes;
            AlarmObject.Equip = Equip;
            AlarmObject.AlarmData = AlarmData;
            return ConstruirGridAlarmes();
        }

        /// <summary>
        /// Requires AlarmData from LoadAlarms. CriarGridView stores column references on it, and
        /// CarregarAlarmes gives each Alarm a reference to it.
        /// </summary>
        public Grid ConstruirGridAlarmes()
        {
            ViewAlarm = new ListView
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                SelectionMode = SelectionMode.Single,
                View = CriarGridView(),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                ItemContainerStyle = Application.Current.Resources["GENStretchedItemViewStyle"] as Style
            };
            CarregarAlarmes();
            ViewAlarm.ItemsSource = AlarmList;
            return new Grid
                {
                    Children = 
                    {
                         ViewAlarm
                    }
                };
        }

        private void AdicionarLinhaAoGrid(Alarm a)
        {
            AlarmList.Add(a);
        }

        /// <summary>
        /// Builds eight fixed-width columns in display order, with reordering turned off. Headers
        /// are localized strings and cell templates come from application resources. The ID,
        /// minimum, maximum and triggered columns are also stored on AlarmData so its
        /// UpdateIDColumnTemplate and UpdateTriggeredAlarms methods can act on them later.
        /// </summary>
        private GridView CriarGridView()
        {
            GridView gridView1 = new GridView
            {
                AllowsColumnReorder = false,
                ColumnHeaderContainerStyle = Application.Current.Resources["EVTHeaderStyle"] as Style
            };
            gridView1.Columns.Add(new GridViewColumn
            {
                Header = string.Empty,
                Width = 30,
                CellTemplate = Application.Current.Resources["ALARMCheckBoxColumnTemplate"] as DataTemplate
            });

            var IdColumn = new GridViewColumn
            {
                Header = "ID",
                Width = 40,
                CellTemplate = Application.Current.Resources["ALARMIDColumnTemplate"] as DataTemplate
            };
            AlarmData.IDColumn = IdColumn;
            gridView1.Columns.Add(IdColumn);

            gridView1.Columns.Add(new GridViewColumn()
            {
                Header = Utils.StringLocalizavel("ALARME_Grandeza"),
                Width = 90,
                CellTemplate = Application.Current.Resources["ALARMGrandezaColumnTemplate"] as DataTemplate
            });
            gridView1.Columns.Add(new GridViewColumn()
            {
                Header = Utils.StringLocalizavel("ALARME_Acao"),
                Width = 80,
                CellTemplate = Application.Current.Resources["ALARMAcaoColumnTemplate"] as DataTemplate
            });

            // The minimum and maximum columns use a selector rather than a fixed template, because
            // the editor depends on each row's parameter.
            var minimumColumn = new GridViewColumn
            {
                Header = Utils.StringLocalizavel("ALARME_ValorMinimo"),
                Width = 115,
                CellTemplateSelector = Application.Current.Resources["ALARMMinimumColumnTemplateSelector"] as DataTemplateSelector
            };
            AlarmData.MinimumColumn = minimumColumn;
            gridView1.Columns.Add(minimumColumn);

            var maximumColumn = new GridViewColumn
            {
                Header = Utils.StringLocalizavel("ALARME_ValorMaximo"),
                Width = 115,
                CellTemplateSelector = Application.Current.Resources["ALARMMaximumColumnTemplateSelector"] as DataTemplateSelector
            };
            AlarmData.MaximumColumn = maximumColumn;
            gridView1.Columns.Add(maximumColumn);

            gridView1.Columns.Add(new GridViewColumn()
            {
                Header = Utils.StringLocalizavel("ALARME_Ativacao"),
                Width = 80,
                CellTemplate = Application.Current.Resources["ALARMStatusColumnTemplate"] as DataTemplate
            });
            var trigColumn = new GridViewColumn
            {
                Header = string.Empty,
                Width = 40,
                CellTemplate = Application.Current.Resources["ALARMTriggeredColumnTemplate"] as DataTemplate
            };
            AlarmData.TrigColumn = trigColumn;
            gridView1.Columns.Add(trigColumn);

            return gridView1;
        }

        /// <summary>
        /// Replaces AlarmList with a new list read from the device. For each slot from 0 to
        /// TotalAlarmes minus 1, it selects the slot and then reads the parameter, action, limits,
        /// enabled flag and triggered flag. ID equals the slot index, so with 3 alarms the IDs are
        /// 0, 1 and 2. With zero alarms no busy status is set and the list stays empty.
        /// </summary>
        public void CarregarAlarmes()
        {
            AlarmList = new ObservableCollection<Alarm>();
            int TotalDeAlarmes = AlarmObject.TotalAlarmes;
            var Mostrar = true;
            if (TotalDeAlarmes > 0)
            {
                StatusHandler.Default.Status = new BusyStatus
                {
                    Title = "MENSAGEM_Carregando",
                    Description = "MENSAGEM_Carregando"
                };
            }
            for (int AlarmIndex = 0; AlarmIndex < TotalDeAlarmes; AlarmIndex++)
            {
                AlarmObject.SetAlarmIndex(AlarmIndex);
                Alarm a = new Alarm
                    {
                        ID = AlarmIndex,
                        IsSelected = false,
                        AlarmData = AlarmData
                    };
                a.Parameter = AlarmObject.GetParameter();
                a.Action = AlarmObject.GetAction();
                // A null IsPF counts as false. Power-factor parameters use the FP getters and all
                // others use the plain value getters. The save path and the template selector
                // branch on the same flag.
                if (a.Parameter.IsPF.GetValueOrDefault())
                {
                    a.Minimum = AlarmObject.GetMinimumFP();
                    a.Maximum = AlarmObject.GetMaximumFP();
                }
                else
                {
                    a.Minimum = AlarmObject.GetMinimumValue();
                    a.Maximum = AlarmObject.GetMaximumValue();
                }
                a.IsEnabled = AlarmObject.IsAlarmEnabled();
                a.IsTriggered = AlarmObject.IsAlarmTriggered();
                AlarmList.Add(a);
                if (Mostrar)
                {
                    StatusHandler.Default.Status = new SuccessStatus
                    {
                        Title = "ALARME_Carregado",
                        Description = "ALARME_Carregado"
                    };
                }
            }
        }

        /// <summary>
        /// Writes each valid alarm to the slot at its list position, then reads that slot's
        /// triggered flag again. The final status is Success when every alarm was written and no
        /// action was reported by ModoAlarmeUnselected, and Warning when such an action occurred.
        /// If an alarm failed IsValid, only the per-alarm warnings are shown. An empty list writes
        /// nothing and stops with a warning.
        /// </summary>
        public void SalvarTodosOsAlarmes()
        {
            var modoStatus = ModoStatus.Success;
            if (AlarmList.Count == 0)
            {
                StatusHandler.Default.Status = new WarningStatus
                {
                    Title = "ALARMES_NenhumAlarmeSalvo",
                    Description = "ALARMES_NenhumAlarmeSalvo_Desc"
                };
                return;
            }
            for (int i = 0; i < AlarmList.Count; i++)
            {
                var a = AlarmList.ElementAt(i);
                if (a.IsValid())
                {
                    Console.WriteLine("Alarme {0} programado", i + 1);
                    // Slot i matches list position i because IDs are kept equal to positions.
                    AlarmObject.SetAlarmIndex(i);
                    AlarmObject.SetParameter(a.Parameter.ID);
                    AlarmObject.SetAction(a.Action.ID);
                    if (AlarmObject.ModoAlarmeUnselected(a.Action.ID))
                    {
                        modoStatus = ModoStatus.Warning;
                    }
                    if (a.Parameter.IsPF.GetValueOrDefault())
                    {
                        // A power-factor limit is written in two parts: its Value through
                        // SetMinimum or SetMaximum, and its Characteristic, as the enum's integer,
                        // through the FP setter.
                        AlarmObject.SetMinimum((a.Minimum as PowerFactor).Value);
                        AlarmObject.SetMinimumFP((int)((a.Minimum as PowerFactor).Characteristic));
                        AlarmObject.SetMaximum((a.Maximum as PowerFactor).Value);
                        AlarmObject.SetMaximumFP((int)((a.Maximum as PowerFactor).Characteristic));
                    }
                    else
                    {
                        AlarmObject.SetMinimum(float.NaN);
                        AlarmObject.SetMaximum(float.NaN);
                        // The unboxing casts require the limits to hold boxed floats. The load,
                        // create and template-selector paths put floats there for parameters that
                        // are not power factors.
                        AlarmObject.SetMinimum((float)(a.Minimum));
                        AlarmObject.SetMaximum((float)(a.Maximum));
                    }
                    AlarmObject.SetAlarmEnabled(a.IsEnabled);
                }
                else
                {
                    // An invalid alarm is not written to the device. In the list, its limits are
                    // reset to the defaults for its parameter type (power factor 1 with
                    // characteristic r, or 0 and 0), and a status message names the alarm by its
                    // 1-based number.
                    modoStatus = ModoStatus.Error;
                    if (a.Parameter.IsPF.GetValueOrDefault())
                    {
                        a.Minimum = new PowerFactor
                        {
                            Value = 1,
                            Characteristic = PFType.r
                        };
                        a.Maximum = new PowerFactor
                        {
                            Value = 1,
                            Characteristic = PFType.r
                        };
                    }
                    else
                    {
                        a.Minimum = 0f;
                        a.Maximum = 0f;
                    }
                    StatusHandler.Default.Status = new ActivityStatus { Title = string.Format("Alarme {0} Inválido ( Parametro : {1} )", i + 1, a.Parameter) };
                    StatusHandler.Default.Status = new WarningStatus
                    {
                        Title = "ERRO_AlarmeInvalido",
                        Description = "ERRO_AlarmeInvalido"
                    };
                }
                // Slot i is selected again here so the triggered flag comes from the right slot
                // even for an invalid alarm, where no slot was chosen earlier in this pass.
                AlarmObject.SetAlarmIndex(i);
                a.IsTriggered = AlarmObject.IsAlarmTriggered();
            }
            if (modoStatus == ModoStatus.Success)
            {
                StatusHandler.Default.Status = new SuccessStatus
                {
                    Title = "ALARME_Salvo",
                    Description = "ALARME_Salvo"
                };
            }
            else if (modoStatus == ModoStatus.Warning)
            {
                StatusHandler.Default.Status = new WarningStatus
                {
                    Title = "ERROR_ModoAlarme",
                    Description = "ERROR_ModoAlarme"
                };
            }
            // Runs after every row's IsTriggered has been refreshed.
            AlarmData.UpdateTriggeredAlarms();
        }

        /// <summary>
        /// Adds an alarm only while the row count differs from AlarmData.Max. The alarm is created
        /// on the device first, then a row is appended whose ID is the current count: with 3 rows,
        /// the new one gets ID 3. Defaults are the first quantity and the first action from the
        /// definitions, with limits 0 and 0. ElementAt throws if either list is empty.
        /// </summary>
        public void CriarNovoAlarme()
        {
            if (AlarmList.Count != AlarmData.Max)
            {
                AlarmObject.CriarNovoAlarme();
                Alarm a = new Alarm
                    {
                        ID = AlarmList.Count,
                        AlarmData = AlarmData,
                        Parameter = AlarmData.Grandezas.ElementAt(0),
                        Action = AlarmData.Acoes.ElementAt(0),
                        Minimum = 0f,
                        Maximum = 0f
                    };
                AlarmList.Add(a);
                StatusHandler.Default.Status = new SuccessStatus
                {
                    Title = "ALARME_Novo",
                    Description = "ALARME_Novo"
                };
            }
            else
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "ALARME_ErroMaximoDeAlarmesAtingido",
                    Description = "ALARME_ErroMaximoDeAlarmesAtingido",
                    InnerException = null,
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    ErrorCode = ErrorStatus.GetErrorCode(Modules.Alarms, Operations.WriteToEquip, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                };
                Utils.ShowError("ALARME_ErroMaximoDeAlarmesAtingido", "");
            }
        }

        internal void ApagarAlarmesSelecionados()
        {
            // Selected alarms are deleted from the highest ID down. The orderby buffers the whole
            // selection before yielding the first item, so removing items from AlarmList inside
            // the loop does not disturb the enumeration.
            IOrderedEnumerable<Alarm> enumerable = from x in
                                                       (from x in AlarmList
                                                        where x.IsSelected
                                                        select x)
                                                   orderby x.ID descending
                                                   select x;
            var excluded = false;
            foreach (Alarm current in enumerable)
            {
                AlarmObject.ApagarAlarme(current.ID);
                AlarmList.Remove(current);
                excluded = true;
            }
            // IDs are renumbered to match positions. With IDs 0 to 4 and alarms 1 and 3 selected,
            // slots 3 and then 1 are deleted, and the remaining 0, 2 and 4 become 0, 1 and 2.
            for (int i = 0; i < AlarmList.Count; i++)
            {
                AlarmList.ElementAt(i).ID = i;
            }
            if (excluded)
            {
                StatusHandler.Default.Status = new SuccessStatus
                {
                    Title = "ALARME_Excluido",
                    Description = "ALARME_Excluido"
                };
            }
            else
            {
                StatusHandler.Default.Status = new WarningStatus
                {
                    Title = "ALARMES_NenhumAlarme",
                    Description = "ALARMES_NenhumAlarme_Desc"
                };
            }
            // Runs after renumbering, including when nothing was deleted.
            AlarmData.UpdateIDColumnTemplate();
        }

        /// <summary>
        /// The bounds are inclusive: with Min 0 and Max 10, both 0 and 10 are sent to the device.
        /// Any other value sets an error status and shows a message without writing.
        /// </summary>
        internal void SetarTolerancia(int tolerancia)
        {
            if (tolerancia >= AlarmData.Tolerancia.Min && tolerancia <= AlarmData.Tolerancia.Max)
            {
                AlarmObject.SetarTolerancia(tolerancia);
            }
            else
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "ALARME_ErroToleranciaInvalida",
                    Description = "ALARME_ErroToleranciaInvalida",
                    InnerException = null,
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    ErrorCode = ErrorStatus.GetErrorCode(Modules.Alarms, Operations.WriteToEquip, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                };
                Utils.ShowError("ALARME_ErroToleranciaInvalida", "");
            }
        }

        /// <summary>
        /// PnPAL and timeout exceptions are passed to ShowErrorModbus with an Alarms/ReadFromEquip
        /// code. The error part of that code is ErroModbus for a ModbusException and None
        /// otherwise, so a plain TimeoutException gets None. A NullReferenceException becomes a
        /// timeout-titled status, and any other exception is rethrown.
        /// </summary>
        internal void ShowErrorRead(Exception exc)
        {
            if (exc is PnPALException || exc is TimeoutException)
            {
                ErrorStatus error = new ErrorStatus();
                var err = (exc is PnPAL.Protocol.Modbus.ModbusException) ? ErrorCodes.Error.ErroModbus : ErrorCodes.Error.None;
                Modules modulo = Modules.Alarms;
                Operations operation = Operations.ReadFromEquip;
                ErrorStatus.ErrorSeverity nivel = ErrorStatus.ErrorSeverity.Expected;

                error.ErrorCode = ErrorStatus.GetErrorCode(modulo, operation, err, nivel);
                Utils.ShowErrorModbus(exc, error);
            }
            else if (exc is NullReferenceException)
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "ERROR_TimeoutExeception",
                    Description = "MENSAGEM_Timeout",
                    InnerException = exc,
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    ErrorCode = ErrorStatus.GetErrorCode(Modules.Alarms, Operations.ReadFromEquip, ErrorCodes.Error.NullReference, ErrorStatus.ErrorSeverity.Expected)
                };
            }
            else throw exc;
        }

        /// <summary>
        /// Works like ShowErrorRead but with WriteToEquip in the code. Only ModbusException and
        /// TimeoutException go to ShowErrorModbus, so other PnPAL exceptions are rethrown.
        /// </summary>
        internal void ShowErrorWrite(Exception exc)
        {
            if (exc is PnPAL.Protocol.Modbus.ModbusException || exc is TimeoutException)
            {
                ErrorStatus error = new ErrorStatus();
                var err = (exc is PnPAL.Protocol.Modbus.ModbusException) ? ErrorCodes.Error.ErroModbus : ErrorCodes.Error.None;
                Modules modulo = Modules.Alarms;
                Operations operation = Operations.WriteToEquip;
                ErrorStatus.ErrorSeverity nivel = ErrorStatus.ErrorSeverity.Expected;

                error.ErrorCode = ErrorStatus.GetErrorCode(modulo, operation, err, nivel);
                Utils.ShowErrorModbus(exc, error);
            }
            else if (exc is NullReferenceException)
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "ERROR_TimeoutExeception",
                    Description = "MENSAGEM_Timeout",
                    InnerException = exc,
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    ErrorCode = ErrorStatus.GetErrorCode(Modules.Alarms, Operations.ReadFromEquip, ErrorCodes.Error.NullReference, ErrorStatus.ErrorSeverity.Expected)
                };
            }
            else throw exc;
        }
    }
}
