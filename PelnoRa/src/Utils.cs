using System.Resources;

namespace DorroVik
{
    internal static class Utils
    {
        private static ResourceManager resourceManager;

        /// <summary>
        /// The text of a resource in Properties/Resources.resx; the name itself when there is none.
        /// </summary>
        internal static string Loc(string resourceName)
        {
            if (resourceManager == null)
                resourceManager = new ResourceManager("PelnoRa.Properties.Resources", typeof(Utils).Assembly);
            string text = resourceManager.GetString(resourceName);
            return string.IsNullOrEmpty(text) ? resourceName : text;
        }
    }
}
