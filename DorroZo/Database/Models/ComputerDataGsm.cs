/*
 * Per-computer row of plugin_belnetia_sa_cd_consolegsm holding the Belnetia endpoint record. This
 * covers identity, group and policy, agent version and license, network and domain details, user
 * counts, OS, and infection and deactivation state. Every date-like field (first and last seen,
 * last infected, modified) is stored as a string, and two booleans mark virtual machines and Macs.
 */
using WelraFenFramework.Annotations;

namespace DorroZo.Database.Models
{
    [DatabaseModel("plugin_belnetia_sa_cd_consolegsm")]
    public class ComputerDataGsm
    {
        public int ComputerID { get; set; }
        public string EndpointId { get; set; }
        public string HostName { get; set; }
        public string GroupName { get; set; }
        public string FirstSeen { get; set; }
        public string LastSeen  { get; set; }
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
        public string PolicyName  { get; set; }
        public string LastInfected { get; set; }
        public bool InfectedNow { get; set; }
        /// <summary>
        /// NumUsers and MaxUsers are plain integers and the model sets no relation between them.
        /// </summary>
        public int NumUsers { get; set; }
        public int MaxUsers { get; set; }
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
