/*
 * Polls the PC's serial ports while a toggle is on, probes each newly seen port for a meter, and
 * appends the meter's clock reading to the text box. Button_Click starts or stops a
 * DispatcherTimer. On every tick the handler lists the ports, skips names already in the shared
 * ports list and probes the rest. The list is then pruned to ports still present, so a device that
 * is unplugged and plugged back in is probed again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using DorroVik.Projects.Networks;
using PnPAL.Physical.Layers;
using PnPAL;
using System.Windows.Threading;

namespace DorroVik.Scanner
{
    /// <summary>
    /// Interaction logic for ScannerGrid.xaml
    /// </summary>
    public partial class ScannerGrid : UserControl
    {
        DispatcherTimer timer;
        /// <summary>
        /// Names of ports where equipment was already identified. Ports that fail identification
        /// are never added, so they are probed again on every tick.
        /// </summary>
        private List<String> ports = new List<String>();
        public ScannerGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Acts as a toggle: a second click stops and drops the timer. A new start clears the list
        /// so every port is probed afresh.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if(timer != null)
            {
                timer.Stop();
                timer = null;
                return;
            }
            timer = new DispatcherTimer();
            // 200 ms between ticks, built as TimeSpan(days, hours, minutes, seconds,
            // milliseconds).
            timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            timer.Tick += timer_Tick;
            ports.Clear();
            timer.Start();


        }

        /// <summary>
        /// DispatcherTimer ticks run on the UI thread, which lets this handler write to txtBox
        /// directly.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            var pcports = COMPortInfo.GetCOMPortsInfo();
            Console.WriteLine(DateTime.Now.ToString());

            // procura novas
            foreach (var pcport in pcports)
            {
                // verifica se já está na lista identificada
                if (ports.Contains(pcport.Name)) continue;
                
                var netData = new DorroVik.Projects.Networks.SerialNetworkData(pcport.Name, 19200, 8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One, 100, 0);
                var equipData = ConnectionUtils.IdentifyEquipment(netData, "1", true);

                if (equipData != null)
                {
                    ports.Add(pcport.Name);
                    var meter = equipData.AsMeter(netData, false);

                    meter.CreateRegisterDictionary();

                    if (meter.Registers.ContainsKey("RTC_TIMESTAMP"))
                    {
                        var date = meter.Registers["RTC_TIMESTAMP"].Value.HexToDateTime();
                        txtBox.Text += date.ToString() + "\n";
                    }

                    // The meter is used for this one read only, and its protocol is disposed once
                    // the timestamp has been taken.
                    meter.Protocol.Dispose();
                }
            }

            // Keeps only names the system still reports. For example, if COM3 was identified and
            // is no longer listed, it is dropped here and will be probed again when it reappears.
            ports = ports.Where(x => pcports.Select(y => y.Name).Contains(x)).ToList();

        }
    }
}
