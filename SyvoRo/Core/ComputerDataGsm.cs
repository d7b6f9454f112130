/*
 * Holds one row of the table named by its DatabaseModel attribute, one record per ComputerID, as a
 * plain property bag with no logic or validation. No constructor is declared, so until a property
 * is set each int is 0, each bool false and each string null. Timestamps such as FirstSeen,
 * LastSeen and ModifiedDate are strings, so any parsing or comparison falls to the caller.
 */
using WelraFenFramework.Annotations;

namespace SyvoRo.Core
{
// ReSharper disable once ClassNeverInstantiated.Global
[DatabaseModel("plugin_belnetia_sa_cd_consolegsm")]
public class ComputerDataGsm
{
    /// <summary>
    /// Not checked for uniqueness or range here; an unset value reads as 0.
    /// </summary>
    public int ComputerID                                       { get; set; }
    /// <summary>
    /// EndpointId and MachineId are the only members of this class marked CanBeNull, so null is a
    /// declared normal value for them.
    /// </summary>
    [CanBeNull]
    public string EndpointId                                    { get; set; }
    public string HostName                                      { get; set; }
    public string GroupName                                     { get; set; }
    public string FirstSeen                                     { get; set; }
    public string LastSeen                                      { get; set; }
    public string AgentVersion                                  { get; set; }
    public string LicenseKey                                    { get; set; }
    /// <summary>
    /// A plain bool, so an unset value and a false one look the same to callers.
    /// </summary>
    public bool Expired                                         { get; set; }
    public string LastChangesUserId                             { get; set; }
    [CanBeNull]
    public string MachineId                                     { get; set; }
    public string PolicyId                                      { get; set; }
    public bool VM                                              { get; set; }
    public string AgentLanguage                                 { get; set; }
    public string FriendlyPCName                                { get; set; }
    public string GroupId                                       { get; set; }
    public string PolicyName                                    { get; set; }
    public string LastInfected                                  { get; set; }
    public bool InfectedNow                                     { get; set; }
    /// <summary>
    /// NumUsers and MaxUsers are independent ints; nothing here keeps NumUsers at or below
    /// MaxUsers.
    /// </summary>
    public int NumUsers                                         { get; set; }
    public int MaxUsers                                         { get; set; }
    public string InternalIP                                    { get; set; }
    public string MACAddress                                    { get; set; }
    public string ADDomain                                      { get; set; } 
    public string ADOU                                          { get; set; }
    public string Workgroup                                     { get; set; }
    public string CurrentUser                                   { get; set; }
    public bool Mac                                             { get; set; }
    public string WindowsFullOS                                 { get; set; }
    public string LastPublicIP                                  { get; set; }
    public bool Deactivated                                     { get; set; }
    public string LastScanSeq                                   { get; set; }
    public string ModifiedDate                                  { get; set; }
}
}
