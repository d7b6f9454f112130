/*
 * Per-plugin permission value for a user class, keyed by class ID and plugin GUID string.
 */
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("UserClassPluginPermissions")]
    public class UserClassPluginPermission
    {
        public int ClassID { get; set; }
        public string PluginGuid { get; set; }
        public long Permissions { get; set; }
    }
}
