namespace PowerManagerUpdater
{
    using System.Resources;

    internal static class Utils
    {
        private static ResourceManager resourceManager;

        /// <summary>
        /// The text of a resource in Properties/Resources.resx; the name itself when there is none.
        /// </summary>
        public static string Localize(string resourceName)
        {
            if (resourceManager == null)
                resourceManager = new ResourceManager("PowerManagerUpdater.Properties.Resources", typeof(Utils).Assembly);
            string text = resourceManager.GetString(resourceName);
            return string.IsNullOrEmpty(text) ? resourceName : text;
        }
    }
}
