/*
 * Per-client DNS-enabled flag and DNS agent count from plugin_belnetia_sa_v_OverviewDnsCounts.
 */
using WelraFenFramework.Annotations;

namespace DorroZo.Database.Models
{
    [DatabaseModel("plugin_belnetia_sa_v_OverviewDnsCounts")]
    public class OverviewDnsCounts
    {
        public int ClientID { get; set; }
        public bool DnsEnabled { get; set; }
        public int DnsAgentCount { get; set; }
    }
}
