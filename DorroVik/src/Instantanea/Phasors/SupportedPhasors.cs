/*
 * Phasor selection list of fourteen members, from VaN at 0 to I2 at 13; their declared order sets
 * their numbers.
 */
using System.Windows.Forms;
using DorroVik.Core;
using DorroVik.Eventos;
using System.ServiceModel;
using System.ServiceModel.Channels;
using DorroVik.AuthenticationSvc;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows;

namespace DorroVik.Instantanea.Phasors
{
    [global::System.Reflection.Obfuscation(Feature = "renaming")]
    public enum SupportedPhasors { VaN, VbN, VcN, VNG, Ia, Ib, Ic, IN, U0, U1, U2, I0, I1, I2 }  
}
