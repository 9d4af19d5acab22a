using System;

namespace Crocuts.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        /// <summary>
        /// The name of the crocuts settings xml file.
        /// </summary>
        public const string XmlFileName = "Crocuts.xml";
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.00:00:00")]
        public global::System.TimeSpan SqmUploadInterval {
            get {
                return ((global::System.TimeSpan)(this["SqmUploadInterval"]));
            }
            set {
                this["SqmUploadInterval"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2007-01-01")]
        public global::System.DateTime SqmLastUpload {
            get {
                return ((global::System.DateTime)(this["SqmLastUpload"]));
            }
            set {
                this["SqmLastUpload"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://sqm.example/sqm/labs/sqmserver.dll")]
        public string SqmUploadUrl {
            get {
                return ((string)(this["SqmUploadUrl"]));
            }
            set {
                this["SqmUploadUrl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpdateSettings {
            get {
                return ((bool)(this["UpdateSettings"]));
            }
            set {
                this["UpdateSettings"] = value;
            }
        }

        public Settings()
        {
            if (UpdateSettings)
            {
                Upgrade();
                UpdateSettings = false;
                Save();
            }
        }

        public static string LegacyWorkingFolder
        {
            get
            {
                return Environment.GetEnvironmentVariable(@"LOCALAPPDATA") + @"\ExampleVendor\ExampleLabs\SpeedLaunch";
            }
        }

        public static string WorkingFolder
        {
            get
            {
                var storageLocation = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (String.IsNullOrEmpty(storageLocation)) { storageLocation = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); }
                return System.IO.Path.Combine(storageLocation, @"ExampleVendor\Example Labs\Speed Launch");
            }
        }

        public static string LegacyXmlFile
        {
            get
            {
                return LegacyWorkingFolder + @"\" + XmlFileName;
            }
        }

        public static string XmlFile
        {
            get
            {
                return WorkingFolder + @"\" + XmlFileName;
            }
        }

        public static string DefaultXmlFile
        {
            get
            {
                var fi = new System.IO.FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
                return fi.Directory + @"\" + XmlFileName;
            }
        }

        public static string WebIconFolder
        {
            get
            {
                return WorkingFolder + @"\Icons";
            }
        }

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
    }
}
