using DorroVik.Controls;
using DorroVik.Core;

namespace DorroVik.Alarm
{
    /// <summary>
    /// A meter family's access to its alarm slots (AlarmesM500 for the families that have them);
    /// the per-slot getters and setters act on the slot chosen by SetAlarmIndex.
    /// </summary>
    public interface IAlarmes
    {
        Meter Equip { get; set; }

        Alarmes AlarmData { get; set; }

        int TotalAlarmes { get; }

        void HabilitarAlarmes();

        void DesabilitarAlarmes();

        bool AreAlarmsEnabled();

        void SetAlarmIndex(int alarmIndex);

        Grandeza GetParameter();

        Acao GetAction();

        PowerFactor GetMinimumFP();

        PowerFactor GetMaximumFP();

        float GetMinimumValue();

        float GetMaximumValue();

        bool IsAlarmEnabled();

        bool IsAlarmTriggered();

        void SetParameter(int p);

        void SetAction(int p);

        void SetMinimum(float p);

        void SetMinimumFP(int p);

        void SetMaximum(float p);

        void SetMaximumFP(int p);

        void SetAlarmEnabled(bool p);

        void CriarNovoAlarme();

        void SetarTolerancia(int tolerancia);

        void ApagarAlarme(int alarmIndex);

        int GetTolerancia();

        bool ModoAlarmeUnselected(int Action);
    }
}
