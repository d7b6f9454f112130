/*
 * Maps one endpoint's DNS agent status to the table named in the DatabaseModel attribute. Install,
 * uninstall, seen and modified dates are strings.
 */
using Newtonsoft.Json;
using WelraFenFramework.Annotations;

namespace DorroZo.Api.Models
{
    [DatabaseModel("plugin_belnetia_sa_cd_dnsstatus")]
    public class DnsEndpointStatus
    {
        /// <summary>
        /// Ignored by JSON, so incoming records arrive with 0 here and the caller must fill in the
        /// local computer id.
        /// </summary>
        [JsonIgnore]
        public int ComputerID { get; set; }

        public string HostName { get; set; }

        public bool IsVirtualMachine { get; set; }

        public string DNSAgentStatus { get; set; }

        public string InstalledDate { get; set; }

        public string UninstalledDate { get; set; }

        public string AgentVersion { get; set; }

        public string LastSeenDate { get; set; }

        public string LastModifiedDate { get; set; }

        /// <summary>
        /// A plain count that defaults to 0 when absent.
        /// </summary>
        public int TrafficCountLast24Hours { get; set; }

        public string DNSPolicyID { get; set; }

        public string DNSPolicyName { get; set; }

        public string MachineID { get; set; }

        public string KC { get; set; }

        public string MasterKC { get; set; }
    }
}
