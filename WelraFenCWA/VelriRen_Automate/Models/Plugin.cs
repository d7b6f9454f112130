/*
 * Plugin registration row: numeric ID, GUID string, name, version, description, and flags for
 * enabled and remote agent.
 */
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("plugins")]
    public class Plugin
    {
        public int PluginID { get; set; }
        public string Guid { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
        public bool Enable { get; set; }
        public bool RemoteAgent { get; set; }
    }
}
