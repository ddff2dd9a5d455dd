/*
 * Three handler signatures for real-time grid, reading and data-read events, each taking the
 * sender and its own event args type.
 */
using DorroVik.Core;
using DorroVik.DataView;
using DorroVik.DataView.Tables;

namespace DorroVik.Instantanea
{
    public delegate void RealTimeGridEventHandler(object sender, RealTimeGridEventArgs e);
    public delegate void RealTimeReadingEventHandler(object sender, RealTimeReadingEventArgs e);
    public delegate void RealTimeDataReadEventHandler(object sender, RealTimeDataReadEventArgs e);
}
