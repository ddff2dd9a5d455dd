/*
 * Lazily loads the plugin's resource strings and looks up localized text by key.
 */
using System.Resources;
using System.Text;

namespace PluginTheEye
{
    public static class Utils
    {
        private static ResourceManager _resourceManager;

        /// <summary>
        /// Resource key of the menu entry that lists the points of every unit.
        /// </summary>
        public const string L1L2L3 = "STATIC_ShowAllPoints";

        /// <summary>
        /// Creates the manager on first use and reuses it on later calls.
        /// </summary>
        internal static ResourceManager GetResourceManager()
        {
            if (_resourceManager == null)
                _resourceManager = new ResourceManager("PluginTheEye.Properties.Resources", typeof(Properties.Resources).Assembly);
            return _resourceManager;
        }

        /// <summary>
        /// Returns the resource string for the current UI culture, or null when the key is absent.
        /// </summary>
        public static string Loc(string resourceName) => GetResourceManager().GetString(resourceName);

        /// <summary>
        /// Relies on GetString returning null for a missing key.
        /// </summary>
        public static bool ResourcesContains(string resourceName)
            => GetResourceManager().GetString(resourceName) != null;
    }
}
