/*
 * Holds one row keyed by ComputerID from the table named by its DatabaseModel attribute; its four
 * bools read false until set.
 */
using WelraFenFramework.Annotations;

namespace SyvoRo.Core
{
// ReSharper disable once ClassNeverInstantiated.Global
[DatabaseModel("plugin_belnetia_sa_cs_basic")]
public class ComputerSettings
{
    public int ComputerID                                       { get; set; }
    /// <summary>
    /// A string, so the last sync time is not parsed or checked here.
    /// </summary>
    public string LastThreatSync                                { get; set; }
    public bool AutoDeploy                                      { get; set; }
    public bool AutoDeployApiDisabled                           { get; set; }
    public bool Deactivated                                     { get; set; }
    public bool AutomateScans                                   { get; set; }
}
}
