/*
 * Carries one row of the table named by its DatabaseModel attribute, keyed by ComputerID, as 104
 * flat properties with no behaviour of its own. With no declared constructor, unset ints read as
 * 0, bools as false and strings as null, so a fresh object cannot be told apart from a record
 * whose values are all zero or false. Every time field, from StatusRefreshTime to
 * ActivationStatusTime, is a string, and durations, counts and states are ints whose units are not
 * fixed here.
 */
using WelraFenFramework.Annotations;
using System;

namespace SyvoRo.Core
{
// ReSharper disable once ClassNeverInstantiated.Global
[DatabaseModel("plugin_belnetia_sa_cd_skystatus")]
public class ComputerDataSkyStatus
{
    /// <summary>
    /// The only key; unset it is 0, which this class alone cannot tell apart from a real ComputerID
    /// of 0.
    /// </summary>
    public int ComputerID                                       { get; set; }
    public string Source                                        { get; set; }
    public string StatusRefreshTime                             { get; set; }
    public bool Managed                                         { get; set; }
    public string SKU                                           { get; set; }
    public int PartnerNumber                                    { get; set; }
    public string Version                                       { get; set; }
    /// <summary>
    /// ActiveThreats is an int count while Infected, WasJustInfected and HasBeenInfected are
    /// separate bools, so nothing here keeps the count and the flags consistent.
    /// </summary>
    public int ActiveThreats                                    { get; set; }
    public string DeviceType                                    { get; set; }
    public bool AttentionRequired                               { get; set; }
    public bool Infected                                        { get; set; }
    public bool Uninstalled                                     { get; set; }
    public string Language                                      { get; set; }
    public bool IsExpired                                       { get; set; }
    /// <summary>
    /// DaysRemaining and IsExpired are stored independently; the class derives neither from the
    /// other nor from ExpirationDate.
    /// </summary>
    public int DaysRemaining                                    { get; set; }
    public string ExpirationDate                                { get; set; }
    public bool RemediationEnabled                              { get; set; }
    public bool ThreatBlocked                                   { get; set; }
    public bool WasJustInfected                                 { get; set; }
    public bool HasBeenInfected                                 { get; set; }
    public string LatestThreat                                  { get; set; }
    public bool CurrentlyCleaning                               { get; set; }
    public bool CleanShutdown                                   { get; set; }
    public bool ManualAgentShutdown                             { get; set; }
    public string AgentStartupTime                              { get; set; }
    public int SystemState                                      { get; set; }
    public string SystemStateUpdated                            { get; set; }
    public string LastGarbageRemovalTime                        { get; set; }
    /// <summary>
    /// An int, while the running total below is a long, so only the total can pass 2,147,483,647;
    /// three removals of 1,000,000,000 each give 3,000,000,000, which fits TotalGarbageRemovalSize
    /// but not this field.
    /// </summary>
    public int LastGarbageRemovalSize                           { get; set; }
    public long TotalGarbageRemovalSize                         { get; set; }
    /// <summary>
    /// Each scan kind pairs a string time with an int duration, the same pattern repeated below for
    /// quick, full, custom and deep scans.
    /// </summary>
    public string LastScan                                      { get; set; }
    public int LastScanDuration                                 { get; set; }
    /// <summary>
    /// LastScanCount and ScanCount are separate ints; nothing here ties one to the other.
    /// </summary>
    public int LastScanCount                                    { get; set; }
    public int ScanCount                                        { get; set; } 
    public int ThreatsRemoved                                   { get; set; }
    public string LastQuickScan                                 { get; set; }
    public int LastQuickScanDuration                            { get; set; }
    public string LastFullScan                                  { get; set; }
    public int LastFullScanDuration                             { get; set; }
    public string LastCustomScan                                { get; set; }
    public int LastCustomScanDuration                           { get; set; }
    public string LastDeepScan                                  { get; set; }
    public int LastDeepScanDuration                             { get; set; }
    /// <summary>
    /// The schedule is split across an enable flag, an int frequency and a string time, none
    /// checked against the others.
    /// </summary>
    public bool ScheduledScansEnabled                           { get; set; }
    public int ScheduledScanFrequency                           { get; set; }
    public string ScheduledScanTime                             { get; set; }
    public bool ScanWhenIdle                                    { get; set; }
    public bool ScanOnBootup                                    { get; set; }
    public int ActiveScans                                      { get; set; }
    /// <summary>
    /// ProtectionEnabled and the eight flags after it are separate bools; none is computed from
    /// another.
    /// </summary>
    public bool ProtectionEnabled                               { get; set; }
    public bool RootkitShieldEnabled                            { get; set; }
    public bool WebThreatShieldEnabled                          { get; set; }
    public bool USBShieldEnabled                                { get; set; }
    public bool OfflineShieldEnabled                            { get; set; }
    /// <summary>
    /// FirewallEnabled and IsFirewallEnabled are two independent properties, so setting one leaves
    /// the other unchanged.
    /// </summary>
    public bool FirewallEnabled                                 { get; set; }
    public bool InfraredEnabled                                 { get; set; }
    public bool IDShieldEnabled                                 { get; set; }
    public bool PhishingShieldEnabled                           { get; set; }
    public bool IsSilent                                        { get; set; }
    /// <summary>
    /// SystemAnalyzerScore is an int while the hardware, software and threats scores beside it are
    /// strings.
    /// </summary>
    public int SystemAnalyzerScore                              { get; set; }
    public string HardwareScore                                 { get; set; }
    public string SoftwareScore                                 { get; set; }
    public string ThreatsScore                                  { get; set; }
    /// <summary>
    /// OSBuild, OSPlatform and OSLanguage are ints, unlike the string Language and OS fields, so
    /// the class holds no single operating-system value.
    /// </summary>
    public int OSBuild                                          { get; set; }
    public int OSPlatform                                       { get; set; }
    public int OSLanguage                                       { get; set; }
    public string CurrentUser                                   { get; set; }
    public int NumUsers                                         { get; set; }
    public int MaxUsers                                         { get; set; }
    /// <summary>
    /// Named internalIP in lower camel case, unlike InternalIP in ComputerDataGsm, and held apart
    /// from IPV4, IPV6 and IPAddress with no link among them.
    /// </summary>
    public string internalIP                                    { get; set; }
    public string MACAddress                                    { get; set; }
    public string ADSTRING                                      { get; set; }
    public string Workgroup                                     { get; set; }
    public string DNSServer                                     { get; set; }
    public string BinType                                       { get; set; }
    public string Email                                         { get; set; }
    public string OtherAVProduct                                { get; set; }
    public string OtherAVProductVersion                         { get; set; }
    public bool IsOtherAVEnabled                                { get; set; }
    public bool IsOtherAVUpdated                                { get; set; }
    public string PrimaryBrowser                                { get; set; }
    public string PrimaryBrowserVersion                         { get; set; }
    public bool IsFirewallEnabled                               { get; set; }
    /// <summary>
    /// Separate from any other virtual-machine flag; ComputerDataGsm keeps its own bool named VM.
    /// </summary>
    public bool IsVirtualMachine                                { get; set; }
    public string IPV4                                          { get; set; }
    public string IPV6                                          { get; set; }
    public string FQDN                                          { get; set; }
    public string NTDOMAIN                                      { get; set; }
    public string LDAPOID                                       { get; set; }
    public string LDAPDN                                        { get; set; }
    public string MasterKC                                      { get; set; }
    public string KC                                            { get; set; } 
    /// <summary>
    /// MachineId is the only member of this class marked CanBeNull.
    /// </summary>
    [CanBeNull]
    public string MachineId                                     { get; set; }
    public string LastChanged                                   { get; set; }
    public string HostName                                      { get; set; }
    public string IPAddress                                     { get; set; }
    public string ClientVersion                                 { get; set; }
    public string OS                                            { get; set; }
    public string FirstSeen                                     { get; set; }
    public string LastSeen                                      { get; set; }
    /// <summary>
    /// TimesSeen is an int count kept apart from the FirstSeen and LastSeen strings; the class does
    /// not update it.
    /// </summary>
    public int TimesSeen                                        { get; set; }
    public bool Hidden                                          { get; set; }
    /// <summary>
    /// Deactivated also exists on ComputerDataGsm and ComputerSettings; each copy is its own
    /// property and this class does not sync them.
    /// </summary>
    public bool Deactivated                                     { get; set; }
    public string ActivationStatusTime                          { get; set; }
}
}
