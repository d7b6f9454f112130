/*
 * Maps a threat history row: computer id, first and last seen times as strings, and the file, path
 * and malware group.
 */
namespace DorroZo.Database.Models.Interfaces
{
    public interface IPluginBelnetia3ThreatHistory : IDatabaseTable
    {
        int ComputerId { get; set; }
        string FirstSeen { get; set; }
        string LastSeen { get; set; }
        string FileName { get; set; }
        string PathName { get; set; }
        string MalwareGroup { get; set; }
    }
}
