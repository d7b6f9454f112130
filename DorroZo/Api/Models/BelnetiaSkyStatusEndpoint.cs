/*
 * Holds one endpoint's status record as a plain set of properties with no logic: seven nested
 * groups of detail, plus flat identity, activity and activation fields.
 */
namespace DorroZo.Api.Models
{
    public class BelnetiaSkyStatusEndpoint
    {
        /// <summary>
        /// The nested groups are reference types without initializers, so each stays null until set
        /// and readers should check before using it.
        /// </summary>
        public BelnetiaSkyStatusBasicInfo BasicInfo { get; set; }
        public BelnetiaSkyStatusExtendedInfo ExtendedInfo { get; set; }
        public BelnetiaSkyStatusTimesAndStats TimesAndStats { get; set; }
        public BelnetiaSkyStatusScheduling Scheduling { get; set; }
        public BelnetiaSkyStatusEnabledFeatures EnabledFeatures { get; set; }
        public BelnetiaSkyStatusSystemAnalyzer SystemAnalyzer { get; set; }
        public BelnetiaSkyStatusOSAndVersions OSAndVersions { get; set; }
        public string MasterKC { get; set; }
        public string KC { get; set; }
        public string MachineID { get; set; }
        /// <summary>
        /// Time stamps here are strings, so any parsing or ordering is left to the caller.
        /// </summary>
        public string LastChanged { get; set; }
        public string HostName { get; set; }
        public string IPAddress { get; set; }
        public string ClientVersion { get; set; }
        public string OS { get; set; }
        public string FirstSeen { get; set; }
        public string LastSeen { get; set; }
        /// <summary>
        /// TimesSeen is a string even though it reads as a count, so it must be parsed before doing
        /// any arithmetic on it.
        /// </summary>
        public string TimesSeen { get; set; }
        /// <summary>
        /// Hidden and Deactivated default to false when not set.
        /// </summary>
        public bool Hidden { get; set; }
        public bool Deactivated { get; set; }
        public string ActivationStatusTime { get; set; }
    }
}
