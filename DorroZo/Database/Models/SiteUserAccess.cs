/*
 * Site id with an integer access level from plugin_belnetia_sa_v_siteswithoutuseraccess.
 */
using WelraFenFramework.Annotations;

namespace DorroZo.Database.Models
{
    [DatabaseModel("plugin_belnetia_sa_v_siteswithoutuseraccess")]
    public class SiteUserAccess
    {
        public string SiteId { get; set; }
        public int AccessLevel { get; set; }
    }
}
