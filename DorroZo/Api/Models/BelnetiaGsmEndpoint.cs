/*
 * Describes one endpoint with its identity, group, policy, agent, network and user details. Most
 * fields, including dates, sequence numbers and user counts, are strings, so callers must parse
 * them; the bool flags default to false when absent.
 */
namespace DorroZo.Api.Models
{
    public class BelnetiaGsmEndpoint
    {
        /// <summary>
        /// A string rather than a number, so comparing or sorting by it works on text unless it is
        /// parsed first.
        /// </summary>
        public string Seq { get; set; }

        public string EndpointId { get; set; }

        public string HostName { get; set; }

        public string GroupName { get; set; }

        public string FirstSeen { get; set; }

        public string LastSeen { get; set; }

        public string AgentVersion { get; set; }

        public string LicenseKey { get; set; }

        public bool Expired { get; set; }

        public string LastChangesUserId { get; set; }

        public string MachineId { get; set; }

        public string PolicyId { get; set; }

        public bool VM { get; set; }

        public string AgentLanguage { get; set; }

        public string FriendlyPCName { get; set; }

        public string GroupId { get; set; }

        public string PolicyName { get; set; }

        public string LastInfected { get; set; }

        public bool InfectedNow { get; set; }

        /// <summary>
        /// Both user counts are text, so they must be parsed before any numeric comparison.
        /// </summary>
        public string NumUsers { get; set; }

        public string MaxUsers { get; set; }

        public string InternalIP { get; set; }

        public string MACAddress { get; set; }

        public string ADDomain { get; set; }

        public string ADOU { get; set; }

        public string Workgroup { get; set; }

        public string CurrentUser { get; set; }

        public bool Mac { get; set; }

        public string WindowsFullOS { get; set; }

        public string LastPublicIP { get; set; }

        public bool Deactivated { get; set; }

        public string LastScanSeq { get; set; }

        public string ModifiedDate { get; set; }
    }
}
