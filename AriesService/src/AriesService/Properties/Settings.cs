/*
 * Typed access to the service's application-scoped settings: the TCP port, the log level and the
 * log file age limit, each with a default used when the config file gives no value. MainService
 * reads them through Default.
 */
namespace AriesService.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Wrapped by Synchronized so that the single shared instance can be read from the
        /// service's several threads; CleanupDirectory also calls Reload on it before each cleanup.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Loopback TCP port, used only when Unix domain sockets are not available; the default is
        /// 2700.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
        [global::System.Configuration.DefaultSettingValueAttribute("2700")]
        public int port {
            get {
                return ((int)(this["port"]));
            }
            set {
                this["port"] = value;
            }
        }
        
        /// <summary>
        /// Cast to LogType in OnStart to set Logger.LogLevel; the default is 10.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int logLevel {
            get {
                return ((int)(this["logLevel"]));
            }
            set {
                this["logLevel"] = value;
            }
        }
        
        /// <summary>
        /// Age limit in whole days for files in the log folders. A file is deleted once its age,
        /// truncated to whole days, exceeds this value; the default is 5.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int logfile_maxage {
            get {
                return ((int)(this["logfile_maxage"]));
            }
            set {
                this["logfile_maxage"] = value;
            }
        }
    }
}
