using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Shell;
using Xunit;

namespace DorroVik.Tests.Start
{
    public class SingleInstanceTests
    {
        class FirstApp : ISingleInstanceApp
        {
            public bool SignalExternalCommandLineArgs(IList<string> args) { return true; }
        }

        class SecondApp : ISingleInstanceApp
        {
            public bool SignalExternalCommandLineArgs(IList<string> args) { return true; }
        }

        [Fact]
        public void The_first_instance_runs_and_a_second_hands_it_its_file_argument()
        {
            string name = "DorroVikTest" + Guid.NewGuid().ToString("N");
            IList<string> received = null;
            var arrived = new ManualResetEvent(false);
            Assert.True(SingleInstance<FirstApp>.InitializeAsFirstInstance(name, new[] { "DorroVik.exe" },
                args => { received = args; arrived.Set(); }));
            try
            {
                Assert.False(SingleInstance<SecondApp>.InitializeAsFirstInstance(name, new[] { "DorroVik.exe", @"C:\data\measures 1.blb" },
                    args => Assert.Fail("a second instance receives nothing")));
                Assert.True(arrived.WaitOne(5000));
                Assert.Equal(new[] { "DorroVik.exe", @"C:\data\measures 1.blb" }, received);
                Assert.Equal(new[] { "DorroVik.exe" }, SingleInstance<FirstApp>.CommandLineArgs);
            }
            finally
            {
                SingleInstance<FirstApp>.Cleanup();
            }
        }
    }
}
