/*
 * Describes one computer row on the dashboard: client and machine names, agent and install state,
 * protection and infection flags, policy, OS, and identifiers.
 */
namespace DorroZo.Dashboard.Computers.Interfaces
{
    public interface IDashboardComputersComputer
    {
        string ClientName { get; set; }
        string ComputerName { get; set; }
        bool AutoDeploy { get; set; }
        bool AutomateScans { get; set; }
        string AgentVersion { get; set; }
        bool AttentionRequired { get; set; }
        string InstallationStatus { get; set; }
        string LastSeen { get; set; }
        bool RealtimeShield { get; set; }
        string ClientId { get; set; }
        /// <summary>
        /// Infected and ActiveThreats are set separately; nothing here ties a nonzero count to the
        /// flag.
        /// </summary>
        bool Infected { get; set; }
        bool RemediationEnabled { get; set; }
        int ActiveThreats { get; set; }
        string PolicyName { get; set; }
        bool BelnetiaInstalled { get; set; }
        /// <summary>
        /// Numeric computer id, while EndpointId and BelnetiaSiteId are strings.
        /// </summary>
        int ComputerId { get; set; }
        string EndpointId { get; set; }
        string BelnetiaSiteId { get; set; }
        string OS { get; set; }
        bool Is64Bit { get; set; }
        /// <summary>
        /// GsmStatus here is a string, not the GsmStatus enum, so callers must convert between the
        /// two.
        /// </summary>
        string GsmStatus { get; set; }
        string EndpointKeycode { get; set; }
    }
}
