/*
 * Models a script folder row with id, GUID, name and parent id, all strings.
 */
namespace DorroZo.LabTech.Scripts
{
    public interface IScriptsFolderRow
    {
        string FolderID { get; set; }
        string GUID { get; set; }
        string Name { get; set; }
        string ParentID { get; set; }
    }
}
