/*
 * Two alarm register kinds; Minimum is 0, so it is the default value.
 */
using System.Xml.Serialization;

namespace DorroVik.Automation.Configuration
{
    public enum AlarmRegister
    {
        Minimum,
        Maximum
    }
}
