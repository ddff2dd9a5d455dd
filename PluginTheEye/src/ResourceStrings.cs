using System.Globalization;

namespace PluginTheEye
{
    // Stand-in for the obfuscator's string table, only so that its calls compile: it decodes nothing and each number stands for itself.
    internal static class ResourceStrings
    {
        internal static string GetString(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
