namespace DorroVik.Alarm
{
    /// <summary>The value of a meter's alarmTriggered register.</summary>
    public enum AlarmStatus
    {
        Triggered = 1
    }

    /// <summary>The outcome of saving the alarm list: AlarmeUI posts a message for Success and Warning.</summary>
    internal enum ModoStatus
    {
        Success,
        Warning,
        Error
    }
}
