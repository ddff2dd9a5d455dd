/*
 * Runs one-shot named callbacks at requested wall-clock times. While enabled, a
 * System.Timers.Timer ticks every second. Each tick dispatches every registered entry whose time,
 * truncated to the second, has been reached, starting its callback asynchronously and removing it.
 * The entry list is shared by registering callers and timer ticks, so both lock it. The default
 * constructor leaves the timer off, and entries fire only while IsEnabled is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DorroVik.TimerDaemon
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class TimerDaemon
    {
        private System.Timers.Timer Temporizador;

        class EventEntry
        {
            public string Name { get; set; }
            public DateTime Time { get; set; }
            public object Parameter {get;set;}
            public TimerDaemonCallback Callback { get; set; }
        }

        public delegate void TimerDaemonCallback(string Event, object parameter);

        private List<EventEntry> Events;
        /// <summary>
        /// Tick period in milliseconds, so an entry can fire up to about a second after its time.
        /// </summary>
        private static int Intervalo = 1000;
       
        public bool IsEnabled
        {
            get
            {
                return Temporizador.Enabled;
            }
            set
            {
                Temporizador.Enabled = value;
            }
        }
        public TimerDaemon()
        {
            Temporizador = new System.Timers.Timer(Intervalo);
            Temporizador.Elapsed += Temporizador_Elapsed;
            Temporizador.Enabled = false;
            Events = new List<EventEntry>();
        }

        public TimerDaemon(bool IsEnabled) : this()
        {
            Temporizador.Enabled = IsEnabled;
        }

        public void RegisterEvent(string Name, DateTime when, object param, TimerDaemonCallback callback)
        {
            // A time that is not in the future is ignored and nothing is registered.
            if (when > DateTime.Now)
            {
                // Truncating matches the truncated current time used in DispatchEvents.
                when = NoMiliseconds(when);
                lock (Events)
                {
                    Events.Add(new EventEntry
                    {
                        Name = Name,
                        Callback = callback,
                        Time = when,
                        Parameter = param
                    });
                }
            }
        }

        private static DateTime NoMiliseconds(DateTime input)
        {
            // Subtracts only the millisecond component: 12:00:05.730 becomes 12:00:05.000, and
            // sub-millisecond ticks are kept.
            return input - new TimeSpan(0, 0, 0, 0, input.Millisecond);
        }

        private void DispatchEvents()
        {
            lock (Events)
            {
                DateTime now = NoMiliseconds(DateTime.Now);
                // A deferred query, evaluated each time it is enumerated below.
                var ToDispatch = from o in Events where o.Time <= now select o;

                // BeginInvoke returns at once, so callbacks run outside this lock and may overlap
                // with later ticks.
                foreach (var e in ToDispatch)
                    e.Callback.BeginInvoke(e.Name, e.Parameter, null, null);

                // The matches are copied into a new list first, so Events is not changed while the
                // deferred query is still enumerating it.
                foreach (var e in new List<EventEntry>(ToDispatch))
                    Events.Remove(e);
            }
        }

        private void Temporizador_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            DispatchEvents();
        }
    }
}
