/*
 * Holds two groups of status data for a device. The first gives refresh time, product and threat
 * state. The second gives one bool per protection feature, each false when absent.
 */
namespace DorroZo.Api.Models
{
    public class BelnetiaSkyStatusBasicInfo
    {
        public string StatusRefreshTime { get; set; }

        public bool Managed { get; set; }

        public string SKU { get; set; }

        public int PartnerNumber { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// A count, defaulting to 0 when absent, kept apart from the Infected and AttentionRequired
        /// flags.
        /// </summary>
        public int ActiveThreats { get; set; }

        public string DeviceType { get; set; }

        public bool AttentionRequired { get; set; }

        public bool Infected { get; set; }
    }

    public class BelnetiaSkyStatusEnabledFeatures
    {
        public bool ProtectionEnabled { get; set; }

        public bool RootkitShieldEnabled { get; set; }

        public bool WebThreatShieldEnabled { get; set; }

        public bool USBShieldEnabled { get; set; }

        public bool OfflineShieldEnabled { get; set; }

        public bool FirewallEnabled { get; set; }

        public bool InfraredEnabled { get; set; }

        public bool IDShieldEnabled { get; set; }

        public bool PhishingShieldEnabled { get; set; }

        public bool IsSilent { get; set; }
    }
}
