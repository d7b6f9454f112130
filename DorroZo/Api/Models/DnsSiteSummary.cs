/*
 * Maps one site's DNS request totals to its table. The total, blocked and risky counts come from
 * JSON.
 */
using Newtonsoft.Json;
using WelraFenFramework.Annotations;

namespace DorroZo.Api.Models
{
    [DatabaseModel("plugin_belnetia_sa_cld_dnssummary")]
    public class DnsSiteSummary
    {
        /// <summary>
        /// Id, Recency and RecordedDate are all skipped by JSON, so they are set locally when the
        /// row is stored.
        /// </summary>
        [JsonIgnore]
        public int? Id { get; set; }

        public string SiteId { get; set; }

        public string SiteName { get; set; }

        public int DNSRequests { get; set; }

        public int BlockedDNSRequests { get; set; }

        public int RiskyDNSRequests { get; set; }

        [JsonIgnore]
        public int Recency { get; set; }

        [JsonIgnore]
        public string RecordedDate { get; set; }
    }
}
