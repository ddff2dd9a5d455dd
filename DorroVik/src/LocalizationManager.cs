using System.Globalization;
using System.Threading;

namespace DorroVik
{
    /// <summary>
    /// Brings the rest of the program in line with the language just chosen on the calling thread:
    /// threads started from then on (downloads, readings) look their texts up in it too.
    /// </summary>
    public static class LocalizationManager
    {
        public static void UpdateValues()
        {
            CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture;
            CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture;
        }
    }
}
