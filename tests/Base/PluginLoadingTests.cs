using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using DorroVik.Plugins;
using DorroVik.Themes;
using Xunit;

namespace DorroVik.Tests.Base
{
    public class PluginLoadingTests
    {
        /// <summary>The plugins folder beside DorroVik.exe, where the plug-in projects' builds put their assemblies.</summary>
        static readonly string PluginsFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "DorroVik", "bin",
            new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48", "plugins");

        /// <summary>
        /// The catalogue that PluginManager.Start composes (DorroVik's own parts and the plugins folder); Start itself
        /// then needs the WPF application and the plug-in service, so the composition is made beside it.
        /// </summary>
        [Fact]
        public void The_plugins_folder_yields_the_four_plugins_with_the_metadata_that_the_host_reads()
        {
            var manager = new PluginManager();
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(App).Assembly), new SafeDirectoryCatalog(PluginsFolder));
            using (var container = new CompositionContainer(catalog))
                container.ComposeParts(manager);

            Assert.Equal(ThemeLoader.EmbeddedPlugins.OrderBy(x => x), manager.SimplePlugins.Select(x => (string)x.Metadata["Name"]).OrderBy(x => x));
            foreach (var plugin in manager.SimplePlugins)
            {
                Assert.All(new[] { "HasExitButton", "LocksOtherTabs", "UsesMainGrid" }, key => Assert.IsType<bool>(plugin.Metadata[key]));
                Assert.All(new[] { "GroupBoxName", "TabName", "PluginVersion" }, key => Assert.IsType<string>(plugin.Metadata[key]));
                Assert.True(new Version((string)plugin.Metadata["SoftwareMinVersion"]) <= Publish.CurrentSoftwareVersion);
            }
        }
    }
}
