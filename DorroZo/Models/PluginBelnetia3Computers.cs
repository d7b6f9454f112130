/*
 * Plain settable record describing one computer's state: shield flags, scan history, policy,
 * expiry and identifiers. Unlike the sibling models it carries no DatabaseModel attribute. Several
 * values that read as counts or times, such as TotalScans, FilesScanned and LastSeen, are held as
 * strings, so callers must parse them.
 */
using System;

namespace DorroZo.Models
{
    using System.ComponentModel.DataAnnotations.Schema;

    public class PluginBelnetia3Computers
    {
        public PluginBelnetia3Computers()
        {
        }

        public int ComputerId { get; set; }

        public bool AutoDeploy { get; set; }

        public bool IsExpired { get; set; }

        public string MachineId { get; set; }

        public bool AutomateScans { get; set; }

        public string SystemStateUpdated { get; set; }

        public string AgentVersion { get; set; }

        public bool AttentionRequired { get; set; }

        public bool RealtimeShield { get; set; }

        public bool Infected { get; set; }

        public bool RemediationEnabled { get; set; }

        public int ActiveThreats { get; set; }

        public string PolicyName { get; set; }

        public int ComputerLevelPolicySetting { get; set; }

        public string LastSeen { get; set; }

        /// <summary>
        /// NotMapped keeps this flag out of column mapping for libraries that honor
        /// System.ComponentModel.DataAnnotations.Schema, so it has to be set in code rather than
        /// loaded.
        /// </summary>
        [NotMapped]
        public bool IsNonGsmEndpoint { get; set; }

        public bool IdShieldEnabled { get; set; }

        public bool OfflineShieldEnabled { get; set; }

        public bool PhishingShieldEnabled { get; set; }

        public bool RootkitShieldEnabled { get; set; }

        public bool UsbShieldEnabled { get; set; }

        public bool WebThreatShieldEnabled { get; set; }

        /// <summary>
        /// These DateTime fields are non-nullable, so an unset SignatureUpdate, ExpirationDate or
        /// LastScan reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime SignatureUpdate { get; set; }

        public DateTime ExpirationDate { get; set; }

        public string DaysRemaining { get; set; }

        public bool SilentInstall { get; set; }

        public DateTime LastScan { get; set; }

        public string LastScanDuration { get; set; }

        public string FilesScanned { get; set; }

        public bool ScheduledScanEnabled { get; set; }

        public string ScheduledScanTime { get; set; }

        public string TotalScans { get; set; }

        public string TotalThreatsRemoved { get; set; }

        public string EndpointId { get; set; }

        public string LastDataRefresh { get; set; }

        public string EndpointKeycode { get; set; }
    }
}
