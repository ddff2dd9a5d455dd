/*
 * Reads and writes a meter's alarm settings through its named register set, turning raw register
 * values into Grandeza, Acao, PowerFactor, float and bool values. Every read first calls
 * Invalidate on the register it uses. The per-alarm registers carry no index, so the alarm is
 * chosen beforehand by writing its number with SetAlarmIndex, as ApagarAlarme does before issuing
 * the delete. Grandeza and Acao IDs are resolved through the lists in AlarmData, which must be
 * loaded first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroVik.Core;
using DorroVik.Controls;

namespace DorroVik.Alarm
{
    internal class AlarmesM500 : IAlarmes
    {
        #region Propriedades
        /// <summary>
        /// Keys into Equip.Registers. The PF registers hold the power-factor characteristic and the
        /// value registers hold the number; GetMinimumFP combines the two.
        /// </summary>
        private const string mbNewAlarm = "createNewAlarm";
        private const string mbHabilitarAlarmes = "isGlobalAlarmEnabled";
        private const string mbTotalAlarmes = "alarmsTotal";
        private const string mbAlarmIndex = "alarmNumber";
        private const string mbAlarmParameter = "alarmParameter";
        private const string mbAlarmAction = "alarmAction";
        private const string mbMinimumValue = "alarmMinValue";
        private const string mbMinimumPF = "alarmMinPf";
        private const string mbMaximumValue = "alarmMaxValue";
        private const string mbMaximumPF = "alarmMaxPf";
        private const string mbIsAlarmEnabled = "alarmSuppress";
        private const string mbIsAlarmTriggered = "alarmTriggered";
        private const string mbDeleteAlarm = "alarmDelete";
        private const string mbTolerance = "u16AlarmHysteresis";

        /// <summary>
        /// Relay registers read only by ModoAlarmeUnselected: index 0 pairs with action 2 and index
        /// 1 with action 3.
        /// </summary>
        private const string ModoAlarmeR1 = "u32IORelayEvents0";
        private const string ModoAlarmeR2 = "u32IORelayEvents1";
        private const string ModoSelecaoR1 = "u32IORelayMode0";
        private const string ModoSelecaoR2 = "u32IORelayMode1";
        
        public Meter Equip { get; set; }

        public Alarmes AlarmData { get; set; }

        #endregion

        #region Métodos

        public void HabilitarAlarmes()
        {
            Equip.Registers[mbHabilitarAlarmes].Value = 1;
        }

        public void DesabilitarAlarmes()
        {
            Equip.Registers[mbHabilitarAlarmes].Value = 0;
        }

        /// <summary>
        /// Any nonzero register value counts as enabled.
        /// </summary>
        public bool AreAlarmsEnabled()
        {
            Equip.Registers[mbHabilitarAlarmes].Invalidate();

            return ((int)Equip.Registers[mbHabilitarAlarmes] != 0);
        }

        /// <summary>
        /// Re-read on every get; nothing is cached in this class.
        /// </summary>
        public int TotalAlarmes
        {
            get
            {
                Equip.Registers[mbTotalAlarmes].Invalidate();

                return (int)Equip.Registers[mbTotalAlarmes];
            }
        }

        /// <summary>
        /// Returns null when no Grandeza has the register's ID. The register cast sits inside the
        /// where clause, so it runs once per list element.
        /// </summary>
        public Grandeza GetParameter()
        {
            Equip.Registers[mbAlarmParameter].Invalidate();

            return (from x in AlarmData.Grandezas
                    where x.ID == (int)Equip.Registers[mbAlarmParameter]
                    select x).FirstOrDefault();
        }

        public Acao GetAction()
        {
            Equip.Registers[mbAlarmAction].Invalidate();

            return (from x in AlarmData.Acoes
                    where x.ID == (int)Equip.Registers[mbAlarmAction]
                    select x).FirstOrDefault();
        }

        public void SetAlarmIndex(int alarmIndex)
        {
            Equip.Registers[mbAlarmIndex].Invalidate();
            Equip.Registers[mbAlarmIndex].Value = alarmIndex;
        }

        /// <summary>
        /// Value.Value throws InvalidOperationException if the characteristic register holds no
        /// value.
        /// </summary>
        public PowerFactor GetMinimumFP()
        {
            PowerFactor factor = new PowerFactor();

            Equip.Registers[mbMinimumValue].Invalidate();
            Equip.Registers[mbMinimumPF].Invalidate();

            factor.Characteristic = (PFType)Equip.Registers[mbMinimumPF].Value.Value;
            factor.Value = (float)Equip.Registers[mbMinimumValue];

            return factor;
        }

        public PowerFactor GetMaximumFP()
        {
            PowerFactor factor = new PowerFactor();

            Equip.Registers[mbMaximumValue].Invalidate();
            Equip.Registers[mbMaximumPF].Invalidate();

            factor.Characteristic = (PFType)Equip.Registers[mbMaximumPF].Value.Value;
            factor.Value = (float)Equip.Registers[mbMaximumValue];

            return factor;
        }

        public float GetMinimumValue()
        {
            Equip.Registers[mbMinimumValue].Invalidate();

            return (float)Equip.Registers[mbMinimumValue];
        }

        public float GetMaximumValue()
        {
            Equip.Registers[mbMaximumValue].Invalidate();
           
            return (float)Equip.Registers[mbMaximumValue];
        }

        /// <summary>
        /// The register is a suppress flag, so the logic is inverted and 0 means enabled.
        /// SetAlarmEnabled(true) writes 0, and this method then returns true.
        /// </summary>
        public bool IsAlarmEnabled()
        {
            Equip.Registers[mbIsAlarmEnabled].Invalidate();

            return ((int)Equip.Registers[mbIsAlarmEnabled] == 0);
        }

        public bool IsAlarmTriggered()
        {
            Equip.Registers[mbIsAlarmTriggered].Invalidate();

            // Only a register equal to the numeric value of AlarmStatus.Triggered reads as
            // triggered; any other status gives false.
            return ((int)Equip.Registers[mbIsAlarmTriggered] == (int)DorroVik.Alarm.AlarmStatus.Triggered);
        }

        public void SetParameter(int p)
        {
            Equip.Registers[mbAlarmParameter].Invalidate();
            Equip.Registers[mbAlarmParameter].Value = p;
        }

        public void SetAction(int p)
        {
            Equip.Registers[mbAlarmAction].Invalidate();
            Equip.Registers[mbAlarmAction].Value = p;
        }

        /// <summary>
        /// FloatToHex turns the float into a register value, and GetMinimumValue reads it back
        /// through the register's float conversion.
        /// </summary>
        public void SetMinimum(float p)
        {
            Equip.Registers[mbMinimumValue].Invalidate();
            Equip.Registers[mbMinimumValue].Value = PnPAL.DataConversionHub.FloatToHex(p);
        }

        public void SetMinimumFP(int p)
        {
            Equip.Registers[mbMinimumPF].Invalidate();
            Equip.Registers[mbMinimumPF].Value = p;
        }

        public void SetAlarmEnabled(bool p)
        {
            Equip.Registers[mbIsAlarmEnabled].Invalidate();
            Equip.Registers[mbIsAlarmEnabled].Value = ((p == false) ? 1 : 0);
        }

        public void SetMaximum(float p)
        {
            Equip.Registers[mbMaximumValue].Invalidate();
            Equip.Registers[mbMaximumValue].Value = PnPAL.DataConversionHub.FloatToHex(p);
        }

        public void SetMaximumFP(int p)
        {
            Equip.Registers[mbMaximumPF].Invalidate();
            Equip.Registers[mbMaximumPF].Value = p;
        }

        public void CriarNovoAlarme()
        {
            Equip.Registers[mbNewAlarm].Invalidate();
            Equip.Registers[mbNewAlarm].Value = 1;
        }

        public void SetarTolerancia(int tolerancia)
        {
            Equip.Registers[mbTolerance].Value = tolerancia;
        }

        /// <summary>
        /// The index is written first so that the delete command applies to that alarm.
        /// </summary>
        public void ApagarAlarme(int alarmIndex)
        {
            SetAlarmIndex(alarmIndex);
            Equip.Registers[mbDeleteAlarm].Invalidate();
            Equip.Registers[mbDeleteAlarm].Value = 1;
        }

        /// <summary>
        /// Throws InvalidOperationException if the register holds no value.
        /// </summary>
        public int GetTolerancia()
        {
            Equip.Registers[mbTolerance].Invalidate();
            return Equip.Registers[mbTolerance].Value.Value;
        }

        /// <summary>
        /// Returns true unless the relay for the given action has events register 3 and mode
        /// register 1; missing values count as 0. Example: action 2 with u32IORelayEvents0 = 3 and
        /// u32IORelayMode0 = 1 gives false, and with mode 0 gives true. Actions other than 2 and 3
        /// give false, as does any exception while reading.
        /// </summary>
        public bool ModoAlarmeUnselected(int Action)
        {
            bool result = false;

            try
            {
                Equip.Registers[ModoSelecaoR1].Invalidate();
                Equip.Registers[ModoSelecaoR2].Invalidate();
                Equip.Registers[ModoAlarmeR1].Invalidate();
                Equip.Registers[ModoAlarmeR2].Invalidate();

                switch (Action)
                {
                    case 2: result = !((Equip.Registers[ModoAlarmeR1].Value.GetValueOrDefault() == 3)
                        && (Equip.Registers[ModoSelecaoR1].Value.GetValueOrDefault() == 1)); break;
                    case 3: result = !((Equip.Registers[ModoAlarmeR2].Value.GetValueOrDefault() == 3)
                        && (Equip.Registers[ModoSelecaoR2].Value.GetValueOrDefault() == 1)); break;
                }
            }
            catch
            {
                return false;
            }

            return result;
        }

        #endregion
    }
}
