using LabTech.Interfaces;
using System;
using DorroZo.Properties;

// ReSharper disable once CheckNamespace
namespace SyvoRo.LabTech.ControlCenter

{
    #region "Plugin"


    // ReSharper disable once ClassNeverInstantiated.Global
    public class Plugin : IPlugin
    {
        // Reports whether the plugin is compatible with the host.
        public bool IsCompatible(IControlCenter host)
        {
            // Returns true without inspecting the host, so the plugin reports itself compatible
            // with any host it is loaded into.
            return true;
        }

        // This method is called the first time the plugin is loaded.
        public bool Install(IControlCenter host)
        {
            // Nothing is set up on install; returning true lets the host finish installing the
            // plugin.
            return true;
        }

        // This method is called when the plugin is removed.
        public bool Remove(IControlCenter host)
        {
            // Nothing is cleaned up here, so the plugin tables and log folder are left in place
            // after removal.
            return true;
        }

        // Reports whether the plugin is licensed.
        public bool IsLicensed(IControlCenter host)
        {
            // Returns true for every host, so the plugin is always treated as licensed.
            return true;
        }

        // The name of your plugin which the user will see in the Plugin Manager.
        public string Name => Resources.PluginName;

        // The company/name who wrote the plugin.
        public string Author => Resources.PluginAuthor;


        // The version of the plugin.
        public int Version => Convert.ToInt32(Resources.PluginVersion);

        // Put a description for the plugin which will be displayed to the user.
        public string About => Resources.PluginAbout;

        // MD5 hash of the plugin package
        public string hMD5 { get; set; }

        // Location of the plugin on the drive
        public string Filename { get; set; }
        #endregion

        #region "Helper Functions"
        /// <summary>
        /// Reports whether the plugin is licensed.
        /// </summary>
        public bool IsLicensed()
        {
            // Same answer as the host-taking overload, for callers that have no host at hand.
            return true;
        }
        #endregion
    }
}
