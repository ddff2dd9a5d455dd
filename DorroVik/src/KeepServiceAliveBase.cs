/*
 * Keeps a remote service session alive: a dispatcher timer, started in the constructor, calls the
 * subclass's KeepServiceAlive every nine minutes until StopKeepAlive or the finalizer stops it.
 */
using System;
using System.Windows.Threading;

namespace DorroVik
{
    public abstract class KeepServiceAliveBase
    {
        readonly TimeSpan KEEP_ALIVE_PERIOD = new TimeSpan(0, 9, 0);

        private DispatcherTimer dt;

        public KeepServiceAliveBase()
        {
            dt = new DispatcherTimer { Interval = KEEP_ALIVE_PERIOD };
            dt.Tick += dt_Tick;
            dt.Start();
        }

        void dt_Tick(object sender, EventArgs e)
        {
            // Only an exception from the ping leads to StartService, and its bool result is
            // ignored; a failed restart is swallowed, so the next tick simply tries again.
            try { this.KeepServiceAlive(); }
            catch { try { this.StartService(); } catch { } }
        }


        /// <summary>Stops the pings when the session that the service was opened with ends.</summary>
        internal void StopKeepAlive()
        {
            dt.Stop();
        }

        protected abstract bool KeepServiceAlive();
        protected abstract bool StartService();
        ~KeepServiceAliveBase()
        {
            dt.Stop();
        }
    }
}
