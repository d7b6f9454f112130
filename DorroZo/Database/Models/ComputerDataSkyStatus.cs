/*
 * Holds one computer's status snapshot as a flat set of columns for the table named in its
 * DatabaseModel attribute, while letting code work with the same data as seven grouped objects.
 * Most columns are pass-through properties whose getters and setters read and write a field of one
 * group, so a column and its group field share one storage slot and cannot drift apart. The
 * constructor creates every group, which is what makes those pass-throughs usable straight away.
 * ComputerID, Source and the block from MasterKC to ActivationStatusTime keep their own backing
 * values and belong to no group.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

using WelraFenFramework.Annotations;

using DorroZo.Api.Models;

namespace DorroZo.Database.Models
{
    [DatabaseModel("plugin_belnetia_sa_cd_skystatus")]
    public class ComputerDataSkyStatus
    {
        #region Properties
        /// <summary>
        /// Stored in its own auto-property rather than in a group, so it keeps its value when any
        /// group object is replaced.
        /// </summary>
        public int ComputerID { get; set; }
        public string Source { get; set; }

        /// <summary>
        /// Start of the BasicInfo pass-throughs: each getter returns and each setter overwrites the
        /// matching BasicInfo field, so setting SKU to "A" here makes BasicInfo.SKU read "A", and
        /// the reverse also holds. If BasicInfo has been set to null, every property in this block
        /// throws NullReferenceException on both get and set. Time values such as StatusRefreshTime
        /// are kept as plain strings and nothing here parses them.
        /// </summary>
        public string StatusRefreshTime { get { return BasicInfo.StatusRefreshTime; } set { BasicInfo.StatusRefreshTime = value; } }
        public bool Managed { get { return BasicInfo.Managed; } set { BasicInfo.Managed = value; } }
        public string SKU { get { return BasicInfo.SKU; } set { BasicInfo.SKU = value; } }
        public int PartnerNumber { get { return BasicInfo.PartnerNumber; } set { BasicInfo.PartnerNumber = value; } }
        public string Version { get { return BasicInfo.Version; } set { BasicInfo.Version = value; } }
        public int ActiveThreats { get { return BasicInfo.ActiveThreats; } set { BasicInfo.ActiveThreats = value; } }
        public string DeviceType { get { return BasicInfo.DeviceType; } set { BasicInfo.DeviceType = value; } }
        public bool AttentionRequired { get { return BasicInfo.AttentionRequired; } set { BasicInfo.AttentionRequired = value; } }
        public bool Infected { get { return BasicInfo.Infected; } set { BasicInfo.Infected = value; } }

        /// <summary>
        /// ExtendedInfo pass-throughs, with the same contract as the block above: the values live
        /// only in the ExtendedInfo object, so assigning a new ExtendedInfo instance changes what
        /// all sixteen of these properties return at once.
        /// </summary>
        public bool Uninstalled { get { return ExtendedInfo.Uninstalled; } set { ExtendedInfo.Uninstalled = value; } }
        public string Language { get { return ExtendedInfo.Language; } set { ExtendedInfo.Language = value; } }
        public bool IsExpired { get { return ExtendedInfo.IsExpired; } set { ExtendedInfo.IsExpired = value; } }
        /// <summary>
        /// DaysRemaining and IsExpired are separate stored values and neither is computed from
        /// ExpirationDate here, so a caller that updates one must update the others itself to keep
        /// them consistent.
        /// </summary>
        public int DaysRemaining { get { return ExtendedInfo.DaysRemaining; } set { ExtendedInfo.DaysRemaining = value; } }
        public string ExpirationDate { get { return ExtendedInfo.ExpirationDate; } set { ExtendedInfo.ExpirationDate = value; } }
        public bool RemediationEnabled { get { return ExtendedInfo.RemediationEnabled; } set { ExtendedInfo.RemediationEnabled = value; } }
        public bool ThreatBlocked { get { return ExtendedInfo.ThreatBlocked; } set { ExtendedInfo.ThreatBlocked = value; } }
        public bool WasJustInfected { get { return ExtendedInfo.WasJustInfected; } set { ExtendedInfo.WasJustInfected = value; } }
        public bool HasBeenInfected { get { return ExtendedInfo.HasBeenInfected; } set { ExtendedInfo.HasBeenInfected = value; } }
        public string LatestThreat { get { return ExtendedInfo.LatestThreat; } set { ExtendedInfo.LatestThreat = value; } }
        public bool CurrentlyCleaning { get { return ExtendedInfo.CurrentlyCleaning; } set { ExtendedInfo.CurrentlyCleaning = value; } }
        public bool CleanShutdown { get { return ExtendedInfo.CleanShutdown; } set { ExtendedInfo.CleanShutdown = value; } }
        public bool ManualAgentShutdown { get { return ExtendedInfo.ManualAgentShutdown; } set { ExtendedInfo.ManualAgentShutdown = value; } }
        public string AgentStartupTime { get { return ExtendedInfo.AgentStartupTime; } set { ExtendedInfo.AgentStartupTime = value; } }
        public int SystemState { get { return ExtendedInfo.SystemState; } set { ExtendedInfo.SystemState = value; } }
        public string SystemStateUpdated { get { return ExtendedInfo.SystemStateUpdated; } set { ExtendedInfo.SystemStateUpdated = value; } }

        /// <summary>
        /// TimesAndStats pass-throughs. TotalGarbageRemovalSize is a long while
        /// LastGarbageRemovalSize is an int, so the running total can exceed int.MaxValue
        /// (2,147,483,647) even though a single removal size cannot.
        /// </summary>
        public string LastGarbageRemovalTime { get { return TimesAndStats.LastGarbageRemovalTime; } set { TimesAndStats.LastGarbageRemovalTime = value; } }
        public int LastGarbageRemovalSize { get { return TimesAndStats.LastGarbageRemovalSize; } set { TimesAndStats.LastGarbageRemovalSize = value; } }
        public long TotalGarbageRemovalSize { get { return TimesAndStats.TotalGarbageRemovalSize; } set { TimesAndStats.TotalGarbageRemovalSize = value; } }
        /// <summary>
        /// Each scan kind (quick, full, custom, deep) has its own string time and int duration
        /// pair, and LastScan with LastScanDuration is a further separate pair; nothing here copies
        /// one into another.
        /// </summary>
        public string LastScan { get { return TimesAndStats.LastScan; } set { TimesAndStats.LastScan = value; } }
        public int LastScanDuration { get { return TimesAndStats.LastScanDuration; } set { TimesAndStats.LastScanDuration = value; } }
        public int LastScanCount { get { return TimesAndStats.LastScanCount; } set { TimesAndStats.LastScanCount = value; } }
        public int ScanCount { get { return TimesAndStats.ScanCount; } set { TimesAndStats.ScanCount = value; } }
        public int ThreatsRemoved { get { return TimesAndStats.ThreatsRemoved; } set { TimesAndStats.ThreatsRemoved = value; } }
        public string LastQuickScan { get { return TimesAndStats.LastQuickScan; } set { TimesAndStats.LastQuickScan = value; } }
        public int LastQuickScanDuration { get { return TimesAndStats.LastQuickScanDuration; } set { TimesAndStats.LastQuickScanDuration = value; } }
        public string LastFullScan { get { return TimesAndStats.LastFullScan; } set { TimesAndStats.LastFullScan = value; } }
        public int LastFullScanDuration { get { return TimesAndStats.LastFullScanDuration; } set { TimesAndStats.LastFullScanDuration = value; } }
        public string LastCustomScan { get { return TimesAndStats.LastCustomScan; } set { TimesAndStats.LastCustomScan = value; } }
        public int LastCustomScanDuration { get { return TimesAndStats.LastCustomScanDuration; } set { TimesAndStats.LastCustomScanDuration = value; } }
        public string LastDeepScan { get { return TimesAndStats.LastDeepScan; } set { TimesAndStats.LastDeepScan = value; } }
        public int LastDeepScanDuration { get { return TimesAndStats.LastDeepScanDuration; } set { TimesAndStats.LastDeepScanDuration = value; } }

        /// <summary>
        /// Scheduling pass-throughs. ScheduledScanTime is a string and ScheduledScanFrequency an
        /// int, and neither is range-checked here.
        /// </summary>
        public bool ScheduledScansEnabled { get { return Scheduling.ScheduledScansEnabled; } set { Scheduling.ScheduledScansEnabled = value; } }
        public int ScheduledScanFrequency { get { return Scheduling.ScheduledScanFrequency; } set { Scheduling.ScheduledScanFrequency = value; } }
        public string ScheduledScanTime { get { return Scheduling.ScheduledScanTime; } set { Scheduling.ScheduledScanTime = value; } }
        public bool ScanWhenIdle { get { return Scheduling.ScanWhenIdle; } set { Scheduling.ScanWhenIdle = value; } }
        public bool ScanOnBootup { get { return Scheduling.ScanOnBootup; } set { Scheduling.ScanOnBootup = value; } }
        public int ActiveScans { get { return Scheduling.ActiveScans; } set { Scheduling.ActiveScans = value; } }

        /// <summary>
        /// EnabledFeatures pass-throughs. FirewallEnabled here and IsFirewallEnabled in the
        /// OSAndVersions block are distinct fields in different groups, so setting one leaves the
        /// other unchanged.
        /// </summary>
        public bool ProtectionEnabled { get { return EnabledFeatures.ProtectionEnabled; } set { EnabledFeatures.ProtectionEnabled = value; } }
        public bool RootkitShieldEnabled { get { return EnabledFeatures.RootkitShieldEnabled; } set { EnabledFeatures.RootkitShieldEnabled = value; } }
        public bool WebThreatShieldEnabled { get { return EnabledFeatures.WebThreatShieldEnabled; } set { EnabledFeatures.WebThreatShieldEnabled = value; } }
        public bool USBShieldEnabled { get { return EnabledFeatures.USBShieldEnabled; } set { EnabledFeatures.USBShieldEnabled = value; } }
        public bool OfflineShieldEnabled { get { return EnabledFeatures.OfflineShieldEnabled; } set { EnabledFeatures.OfflineShieldEnabled = value; } }
        public bool FirewallEnabled { get { return EnabledFeatures.FirewallEnabled; } set { EnabledFeatures.FirewallEnabled = value; } }
        public bool InfraredEnabled { get { return EnabledFeatures.InfraredEnabled; } set { EnabledFeatures.InfraredEnabled = value; } }
        public bool IDShieldEnabled { get { return EnabledFeatures.IDShieldEnabled; } set { EnabledFeatures.IDShieldEnabled = value; } }
        public bool PhishingShieldEnabled { get { return EnabledFeatures.PhishingShieldEnabled; } set { EnabledFeatures.PhishingShieldEnabled = value; } }
        public bool IsSilent { get { return EnabledFeatures.IsSilent; } set { EnabledFeatures.IsSilent = value; } }

        /// <summary>
        /// SystemAnalyzer pass-throughs. SystemAnalyzerScore is an int while the three sub-scores
        /// are strings, so the sub-scores are stored as given and are not summed into or checked
        /// against it.
        /// </summary>
        public int SystemAnalyzerScore { get { return SystemAnalyzer.SystemAnalyzerScore; } set { SystemAnalyzer.SystemAnalyzerScore = value; } }
        public string HardwareScore { get { return SystemAnalyzer.HardwareScore; } set { SystemAnalyzer.HardwareScore = value; } }
        public string SoftwareScore { get { return SystemAnalyzer.SoftwareScore; } set { SystemAnalyzer.SoftwareScore = value; } }
        public string ThreatsScore { get { return SystemAnalyzer.ThreatsScore; } set { SystemAnalyzer.ThreatsScore = value; } }

        /// <summary>
        /// OSAndVersions pass-throughs, the largest group at 27 properties, with the same null
        /// rule: if OSAndVersions is null, each of these throws. Address-like values such as
        /// MACAddress, IPV4 and IPV6 are strings with no format check here.
        /// </summary>
        public int OSBuild { get { return OSAndVersions.OSBuild; } set { OSAndVersions.OSBuild = value; } }
        public int OSPlatform { get { return OSAndVersions.OSPlatform; } set { OSAndVersions.OSPlatform = value; } }
        public int OSLanguage { get { return OSAndVersions.OSLanguage; } set { OSAndVersions.OSLanguage = value; } }
        public string CurrentUser { get { return OSAndVersions.CurrentUser; } set { OSAndVersions.CurrentUser = value; } }
        public int NumUsers { get { return OSAndVersions.NumUsers; } set { OSAndVersions.NumUsers = value; } }
        public int MaxUsers { get { return OSAndVersions.MaxUsers; } set { OSAndVersions.MaxUsers = value; } }
        public string internalIP { get { return OSAndVersions.internalIP; } set { OSAndVersions.internalIP = value; } }
        public string MACAddress { get { return OSAndVersions.MACAddress; } set { OSAndVersions.MACAddress = value; } }
        public string ADSTRING { get { return OSAndVersions.ADSTRING; } set { OSAndVersions.ADSTRING = value; } }
        public string Workgroup { get { return OSAndVersions.Workgroup; } set { OSAndVersions.Workgroup = value; } }
        public string DNSServer { get { return OSAndVersions.DNSServer; } set { OSAndVersions.DNSServer = value; } }
        public string BinType { get { return OSAndVersions.BinType; } set { OSAndVersions.BinType = value; } }
        public string Email { get { return OSAndVersions.Email; } set { OSAndVersions.Email = value; } }
        public string OtherAVProduct { get { return OSAndVersions.OtherAVProduct; } set { OSAndVersions.OtherAVProduct = value; } }
        public string OtherAVProductVersion { get { return OSAndVersions.OtherAVProductVersion; } set { OSAndVersions.OtherAVProductVersion = value; } }
        public bool IsOtherAVEnabled { get { return OSAndVersions.IsOtherAVEnabled; } set { OSAndVersions.IsOtherAVEnabled = value; } }
        public bool IsOtherAVUpdated { get { return OSAndVersions.IsOtherAVUpdated; } set { OSAndVersions.IsOtherAVUpdated = value; } }
        public string PrimaryBrowser { get { return OSAndVersions.PrimaryBrowser; } set { OSAndVersions.PrimaryBrowser = value; } }
        public string PrimaryBrowserVersion { get { return OSAndVersions.PrimaryBrowserVersion; } set { OSAndVersions.PrimaryBrowserVersion = value; } }
        public bool IsFirewallEnabled { get { return OSAndVersions.IsFirewallEnabled; } set { OSAndVersions.IsFirewallEnabled = value; } }
        public bool IsVirtualMachine { get { return OSAndVersions.IsVirtualMachine; } set { OSAndVersions.IsVirtualMachine = value; } }
        /// <summary>
        /// IPV4, internalIP and the directly stored IPAddress further down are three separate
        /// values, and none is filled from another here.
        /// </summary>
        public string IPV4 { get { return OSAndVersions.IPV4; } set { OSAndVersions.IPV4 = value; } }
        public string IPV6 { get { return OSAndVersions.IPV6; } set { OSAndVersions.IPV6 = value; } }
        public string FQDN { get { return OSAndVersions.FQDN; } set { OSAndVersions.FQDN = value; } }
        public string NTDOMAIN { get { return OSAndVersions.NTDOMAIN; } set { OSAndVersions.NTDOMAIN = value; } }
        public string LDAPOID { get { return OSAndVersions.LDAPOID; } set { OSAndVersions.LDAPOID = value; } }
        public string LDAPDN { get { return OSAndVersions.LDAPDN; } set { OSAndVersions.LDAPDN = value; } }

        /// <summary>
        /// From here on the properties are plain auto-properties with their own backing fields.
        /// They keep their values when groups are replaced and stay usable even when a group is
        /// null.
        /// </summary>
        public string MasterKC { get; set; }
        public string KC { get; set; }
        public string MachineId { get; set; }
        public string LastChanged { get; set; }
        public string HostName { get; set; }
        public string IPAddress { get; set; }
        public string ClientVersion { get; set; }
        public string OS { get; set; }
        public string FirstSeen { get; set; }
        public string LastSeen { get; set; }
        /// <summary>
        /// TimesSeen, FirstSeen and LastSeen are only stored; nothing in this class increments the
        /// count or updates the dates.
        /// </summary>
        public int TimesSeen { get; set; }
        public bool Hidden { get; set; }
        public bool Deactivated { get; set; }
        public string ActivationStatusTime { get; set; }
        #endregion
        #region Complex Model Properties
        /// <summary>
        /// NotMapped, from System.ComponentModel.DataAnnotations.Schema, marks these group objects
        /// as excluded from database mapping, so their contents reach storage only through the
        /// pass-through columns above. The setters are public, so a caller can swap a whole group:
        /// the new object's fields then become what every matching column returns, and values set
        /// earlier through those columns are not carried over.
        /// </summary>
        [NotMapped]
        public BelnetiaSkyStatusBasicInfo BasicInfo { get; set; }
        [NotMapped]
        public BelnetiaSkyStatusExtendedInfo ExtendedInfo { get; set; }
        [NotMapped]
        public BelnetiaSkyStatusTimesAndStats TimesAndStats { get; set; }
        [NotMapped]
        public BelnetiaSkyStatusScheduling Scheduling { get; set; }
        [NotMapped]
        public BelnetiaSkyStatusEnabledFeatures EnabledFeatures { get; set; }
        [NotMapped]
        public BelnetiaSkyStatusSystemAnalyzer SystemAnalyzer { get; set; }
        [NotMapped]
        public BelnetiaSkyStatusOSAndVersions OSAndVersions { get; set; }
        #endregion
        /// <summary>
        /// Creates all seven groups before any pass-through is touched, so a new instance can be
        /// filled column by column, for example by setting SKU and then ScanCount, without hitting
        /// a null group. Each group starts with its own type's defaults, since nothing here sets
        /// field values. Removing any of these lines makes every column of that group throw on
        /// first access.
        /// </summary>
        public ComputerDataSkyStatus()
        {
            BasicInfo = new BelnetiaSkyStatusBasicInfo();
            ExtendedInfo = new BelnetiaSkyStatusExtendedInfo();
            TimesAndStats = new BelnetiaSkyStatusTimesAndStats();
            Scheduling = new BelnetiaSkyStatusScheduling();
            EnabledFeatures = new BelnetiaSkyStatusEnabledFeatures();
            SystemAnalyzer = new BelnetiaSkyStatusSystemAnalyzer();
            OSAndVersions = new BelnetiaSkyStatusOSAndVersions();
        }
    }
}
