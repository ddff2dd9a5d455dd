/*
 * Two small enums: PFType, with three one-letter members at 0, 1 and 2, and an address status
 * whose default is NONE.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DorroVik.Core;
using DorroVik.DataView.Tables;
using DorroVik.Instantanea;
using DorroVik.Instantanea.Static;
using DorroVik.Firmware;
using System.Net.NetworkInformation;

namespace DorroVik.Controls
{
    public enum PFType { r, i, c }    

    public enum STATUS_ADDRESS
    {
        NONE,
        SUCCESS,
        ERROR
    }
}
