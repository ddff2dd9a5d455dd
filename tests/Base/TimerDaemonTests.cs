using System;
using System.Collections.Concurrent;
using System.Threading;
using Xunit;

namespace DorroVik.Tests.Base
{
    public class TimerDaemonTests
    {
        [Fact]
        public void A_registered_event_is_called_back_once_at_its_time_and_a_past_one_never()
        {
            var daemon = new TimerDaemon.TimerDaemon(true);
            var calls = new ConcurrentQueue<Tuple<string, object>>();
            var called = new ManualResetEventSlim();
            try
            {
                daemon.RegisterEvent("past", DateTime.Now.AddSeconds(-1), 1, (name, param) => calls.Enqueue(Tuple.Create(name, param)));
                daemon.RegisterEvent("backup", DateTime.Now.AddSeconds(2), "daily", (name, param) => { calls.Enqueue(Tuple.Create(name, param)); called.Set(); });

                Assert.True(called.Wait(TimeSpan.FromSeconds(10)));
                Thread.Sleep(2500);

                Assert.Equal(new[] { Tuple.Create("backup", (object)"daily") }, calls.ToArray());
            }
            finally
            {
                daemon.IsEnabled = false;
            }
        }
    }
}
