/*
 * Maps one computer row of a plugin table, with flags stored as ints rather than bools.
 */
namespace DorroZo.Database.Models.Interfaces
{
    public interface IPluginBelnetia3Computers : IDatabaseTable
    {
        int ComputerId { get; set; }
        /// <summary>
        /// These int flags pair with bools on the dashboard computer, so any mapping between the
        /// two must convert them.
        /// </summary>
        int AutoDeploy { get; set; }
        int IsExpired { get; set; }
        string MachineId { get; set; }
        string EndpointId { get; set; }
        int AutomateScans { get; set; }
        string SystemStateUpdated { get; set; }
        string AgentVersion { get; set; }
        int AttentionRequired { get; set; }
        int RealtimeShield { get; set; }
        int Infected { get; set; }
        int RemediationEnabled { get; set; }
        int ActiveThreats { get; set; }
        string PolicyName { get; set; }
        /// <summary>
        /// Times such as LastSeen and LastDataRefresh are strings.
        /// </summary>
        string LastSeen { get; set; }
        string LastDataRefresh { get; set; }
        string EndpointKeycode { get; set; }
    }
}
