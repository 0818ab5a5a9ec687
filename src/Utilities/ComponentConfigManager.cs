/*
 * Static access to an app ConfigurationManager that must be handed in once through SetConfig;
 * until then Get returns "" and Set does nothing.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.ComponentModel;

namespace Client.Components.Utilities {
    public static class ComponentConfigManager {

        private static ConfigurationManager Config { get; set; } = null!;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void SetConfig(ConfigurationManager config) {
            Config = config;
        }
        
        public static string Get(string key) {
            return Config?[key] ?? "";
        }

        public static void Set(String key, String value) {
            if (Config is not null) {
                Config[key] = value;
            }
        }

        /// <summary>
        /// Example: a stored value of "1048576" gives 1048576; a missing or non-numeric value gives
        /// 0.
        /// </summary>
        public static int ExcelMaxSize {
            get {
                if (int.TryParse(Get("Custom:FileImport:ExcelMaxSize"), out int value))
                    return value;
                return 0;
            }
        }
        
        

    }
}
