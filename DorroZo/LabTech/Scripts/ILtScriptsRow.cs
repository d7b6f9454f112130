/*
 * Models one script row in which every column, ids and flags included, is held as a string.
 */
namespace DorroZo.LabTech.Scripts
{
    public interface ILtScriptsRow
    {
        string ComputerScript { get; set; }
        string EditPermission { get; set; }
        string FolderId { get; set; }
        /// <summary>
        /// ScriptId and FolderId are strings too, so numeric comparisons need parsing first.
        /// </summary>
        string ScriptId { get; set; }
        string FunctionScript { get; set; }
        string LicenseData { get; set; }
        string LocationScript { get; set; }
        string MaintenanceScript { get; set; }
        string Parameters { get; set; }
        string Permission { get; set; }
        string ScriptData { get; set; }
        string ScriptFlags { get; set; }
        string ScriptGuid { get; set; }
        string ScriptName { get; set; }
        string ScriptNotes { get; set; }
        string ScriptVersion { get; set; }
    }
}
