using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;

namespace DorroVik
{
    public static class UIServices
    {
        static bool IsBusy = false;
        /// <summary>
        /// Repeated calls while busy do nothing. The Wait cursor stays until the dispatcher next
        /// goes idle.
        /// </summary>
        public static void SetBusyState()
        {
            SetBusyState(true);
        }

        static void SetBusyState(bool busy)
        {
            if (busy != IsBusy)
            {
                IsBusy = busy;
                Mouse.OverrideCursor = busy ? Cursors.Wait : null;

                if (IsBusy)
                {
                    // The constructor starts the timer. With a zero interval at ApplicationIdle
                    // priority, it ticks only after all higher-priority work has run. Needs
                    // Application.Current to be non-null.
                    new DispatcherTimer(TimeSpan.FromSeconds(0), DispatcherPriority.ApplicationIdle, dispatcherTimer_Tick, Application.Current.Dispatcher);
                }
            }
        }

        /// <summary>
        /// Handles the Tick event of the dispatcherTimer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        static void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            DispatcherTimer dispatcherTimer = sender as DispatcherTimer;
            if (dispatcherTimer != null)
            {
                SetBusyState(false);
                dispatcherTimer.Stop();
            }
        }
    }
}
