using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.IO;
using DorroZo.Properties;

namespace DorroZo.Core.Config
{
    /// <summary>
    /// This class handles the management of the settings stored in the settings file
    /// </summary>
    public class SettingsManager
    {
        /// <summary>
        /// The plugin folder where the settings file is stored
        /// </summary>
        private static readonly string _pluginSettingsPath;

        /// <summary>
        /// Static constructor that initialise default settings
        /// </summary>
        static SettingsManager()
        {
            // The static constructor runs once, before first use, so every instance shares this
            // single file in the temp folder.
            _pluginSettingsPath = Path.Combine(Path.GetTempPath(), "WrPluginSettings.json");
            // This runs before any instance method, so reads and writes can expect the file to
            // exist unless creation failed.
            SettingsFileCheck();
        }

        /// <summary>
        /// Check if the settings file exists and if not creates it
        /// </summary>
        private static void SettingsFileCheck()
        {
            try
            {
                // An existing file is left untouched and its contents are not checked.
                if (File.Exists(_pluginSettingsPath)) return;
                // A new file holds only the one default property, with its name and value taken
                // from resources.
                var json = new JObject(new JProperty(Resources.SelectedClientConfigSettingName, Resources.SelectedClientConfigSetting));
                using (StreamWriter sw = File.CreateText(_pluginSettingsPath))
                using (JsonTextWriter writer = new JsonTextWriter(sw))
                {
                    // Disposing both writers flushes the JSON to disk before the method returns.
                    json.WriteTo(writer);
                }
            }
            catch (ConfigurationErrorsException ex)
            {
                // Only ConfigurationErrorsException is caught, so other errors escape the static
                // constructor as a TypeInitializationException.
                Global.Instance.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Add/Update the specified setting
        /// </summary>
        /// <param name="key">The setting key i.e. the Name</param>
        /// <param name="value">The setting value i.e. the value</param>
        public void AddUpdateSetting(string key, string value)
        {
            try
            {
                // The file is reread on every call, so changes made outside this class are picked
                // up.
                dynamic jsonObj = JsonConvert.DeserializeObject(File.ReadAllText(_pluginSettingsPath));
                // A key not yet in the file is added, an existing one is replaced.
                jsonObj[key] = value;
                string output = JsonConvert.SerializeObject(jsonObj);
                //write string to file
                File.WriteAllText(_pluginSettingsPath, output);
            }
            catch (ConfigurationErrorsException ex)
            {
                Global.Instance.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Get the specified setting
        /// </summary>
        /// <param name="key">The key to get</param>
        /// <returns>A string representation of the setting</returns>
        public string GetSetting(string key)
        {
            try
            {
                dynamic jsonObj = JsonConvert.DeserializeObject(File.ReadAllText(_pluginSettingsPath));
                // A missing key, unreadable file or malformed JSON all end in the catch, so
                // callers must handle a null result.
                return jsonObj[key].ToString();
            }
            catch (Exception ex)
            {
                Global.Instance.Logger.Error(ex);
                return null;
            }
        }
    }
}
