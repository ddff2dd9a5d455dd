/*
 * Gives typed access to the application's settings through a single shared instance, exposing the
 * user-scoped address of the update service with a built-in default value.
 */
namespace PowerManagerUpdater.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.8" +
        ".0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// The update service; the default is the stand-in of stubs/UpdateServer on this machine.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:4024/svc/PowerManagerUpdaterSvc.svc")]
        public string UpdaterServiceAddress {
            get {
                // The value is stored under a key equal to the property name; a per-user value
                // replaces the default, and it persists only when Save is called.
                return ((string)(this["UpdaterServiceAddress"]));
            }
            set {
                this["UpdaterServiceAddress"] = value;
            }
        }
    }
}
