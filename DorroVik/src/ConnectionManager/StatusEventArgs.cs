using System.Windows;

namespace DorroVik.StatusServices
{
    public delegate void StatusEventHandler(object sender, StatusEventArgs e);

    /// <summary>
    /// The status that a control reports through its StatusChanged routed event, and whether it is
    /// still working.
    /// </summary>
    public class StatusEventArgs : RoutedEventArgs
    {
        public enum State
        {
            Busy,
            NotBusy,
            Loading
        }

        public StatusInfo Info { get; private set; }

        public State CurrentState { get; private set; }

        public StatusEventArgs(RoutedEvent routedEvent, object source, StatusInfo info, State currentState) : base(routedEvent, source)
        {
            Info = info;
            CurrentState = currentState;
        }
    }
}
