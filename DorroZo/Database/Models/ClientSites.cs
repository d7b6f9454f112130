/*
 * Row of plugin_belnetia_sa_v_ClientSites joining a client's id and name with its site id, name
 * and key code. It also carries the deactivated, sync-now and DNS flags and the last sync time as
 * text.
 */
using WelraFenFramework.Annotations;

namespace DorroZo.Database.Models
{
    [DatabaseModel("plugin_belnetia_sa_v_ClientSites")]
    public class ClientSites
    {
        public int ClientID { get; set; }

        public string ClientName { get; set; }

        public string SiteId { get; set; }

        public string SiteName { get; set; }

        public string SiteKeyCode { get; set; }

        public bool Deactivated { get; set; }

        public string LastSync { get; set; }

        public bool SyncNow { get; set; }

        public bool DnsEnabled { get; set; }
    }
}
