/*
 * Maps one row of the table named by its DatabaseModel attribute, a file-level record per
 * ComputerID with string timestamps and no logic.
 */
using WelraFenFramework.Annotations;

namespace SyvoRo.Core
{
// ReSharper disable once ClassNeverInstantiated.Global
[DatabaseModel("plugin_belnetia_sa_cd_threats")]
public class ComputerDataThreat
{
    public int ComputerID                                       { get; set; }
    public string FirstSeen                                     { get; set; }
    public string LastSeen                                      { get; set; }
    /// <summary>
    /// FileName and PathName are stored separately; nothing here combines them.
    /// </summary>
    public string FileName                                      { get; set; }
    public string PathName                                      { get; set; }
    public string MalwareGroup                                  { get; set; }
}
}
