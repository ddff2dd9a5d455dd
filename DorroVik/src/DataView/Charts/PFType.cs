/*
 * Capacitive 0, Resistive 1, Inductive 2; a separate type from DorroVik.Controls.PFType.
 */
using System.Reflection;

namespace DorroVik.DataView.Charts
{
    [Obfuscation(Feature = "renaming")]
    public enum PFType { Capacitive, Resistive, Inductive }    
}
