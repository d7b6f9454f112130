/*
 * Dated DNS request, blocked and risky counts for a site from
 * plugin_belnetia_sa_v_OverviewDnsChart. The recorded date is stored as text, and Id and ClientId
 * may be null.
 */
using WelraFenFramework.Annotations;

namespace DorroZo.Database.Models
{
    [DatabaseModel("plugin_belnetia_sa_v_OverviewDnsChart")]
    public class OverviewDnsChart
    {
        public int? Id { get; set; }
        public int? ClientId { get; set; }
        public string SiteId { get; set; }
        public string SiteName { get; set; }
        public int DNSRequests { get; set; }
        public int BlockedDNSRequests { get; set; }
        public int RiskyDNSRequests { get; set; }
        public int Recency { get; set; }
        public string RecordedDate { get; set; }
    }
}
