using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using LabTech.Interfaces;
using WelraFenCWA.VelriRen_Automate;

namespace DorroZo.LabTech.Scripts
{
    /// <summary>
    /// Installs script exports into the host's script tables. An export is an XML document whose
    /// <c>ScriptFolder/Table</c> is a <c>scriptfolders</c> row and whose <c>PackedScript/NewDataSet/Table</c>
    /// is an <c>lt_scripts</c> row. Folders and scripts are matched by GUID, so a second install
    /// updates them in place instead of adding copies.
    /// </summary>
    public class ScriptsManager
    {
        private readonly IDatabaseAccess _host;
        private readonly List<string> _scriptXmlExports;

        public ScriptsManager(IDatabaseAccess host, List<string> scriptXmlExports)
        {
            _host = host;
            _scriptXmlExports = scriptXmlExports;
        }

        public void Install()
        {
            foreach (var export in _scriptXmlExports)
            {
                var root = XDocument.Parse(export).Root ?? throw new Exception("Empty script export");
                var folder = Deserialize<ScriptFolder>(root.Element("ScriptFolder")?.Element("Table"));
                var script = Deserialize<LtScript>(root.Element("PackedScript")?.Element("NewDataSet")?.Element("Table"))
                             ?? throw new Exception("Script export has no script row");
                var folderId = folder == null ? "0" : InstallFolder(folder);
                InstallScript(script, folderId);
            }
        }

        private string InstallFolder(ScriptFolder folder)
        {
            var select = Query("SELECT `FolderID` FROM `scriptfolders` WHERE `GUID` = @GUID", ("@GUID", folder.Guid));
            var folderId = _host.ParameterizedScalarQuery(select);
            if (!string.IsNullOrEmpty(folderId)) return folderId;
            _host.ParameterizedNonQuery(Query("INSERT INTO `scriptfolders` (`ParentID`, `Name`, `GUID`) VALUES (@ParentID, @Name, @GUID)",
                ("@ParentID", (folder.ParentId ?? 0).ToString()), ("@Name", folder.Name), ("@GUID", folder.Guid)));
            return _host.ParameterizedScalarQuery(select);
        }

        private void InstallScript(LtScript script, string folderId)
        {
            var values = new[]
            {
                ("@FolderId", folderId), ("@ScriptName", script.ScriptName), ("@ScriptNotes", script.ScriptNotes),
                ("@Permission", script.Permission ?? ""), ("@EditPermission", script.EditPermission ?? ""),
                ("@ComputerScript", Bit(script.ComputerScript)), ("@LocationScript", Bit(script.LocationScript)),
                ("@MaintenanceScript", Bit(script.MaintenanceScript)), ("@FunctionScript", Bit(script.FunctionScript)),
                ("@LicenseData", script.LicenseData ?? ""), ("@ScriptData", script.ScriptData ?? ""),
                ("@ScriptVersion", script.ScriptVersion.ToString()), ("@ScriptGuid", script.ScriptGuid),
                ("@ScriptFlags", script.ScriptFlags.ToString()), ("@Parameters", script.Parameters ?? ""),
                ("@Last_User", script.Last_User ?? ""), ("@Last_Date", script.Last_Date.ToString("yyyy-MM-dd HH:mm:ss"))
            };
            var columns = values.Select(v => v.Item1.Substring(1)).ToList();
            var existing = _host.ParameterizedScalarQuery(Query("SELECT `ScriptId` FROM `lt_scripts` WHERE `ScriptGuid` = @ScriptGuid", ("@ScriptGuid", script.ScriptGuid)));
            var sql = string.IsNullOrEmpty(existing)
                ? "INSERT INTO `lt_scripts` (" + string.Join(", ", columns.Select(c => "`" + c + "`")) + ") VALUES (" + string.Join(", ", columns.Select(c => "@" + c)) + ")"
                : "UPDATE `lt_scripts` SET " + string.Join(", ", columns.Select(c => "`" + c + "` = @" + c)) + " WHERE `ScriptGuid` = @ScriptGuid";
            _host.ParameterizedNonQuery(Query(sql, values));
        }

        private static string Bit(bool value) => value ? "1" : "0";

        private static T Deserialize<T>(XElement table) where T : class
        {
            if (table == null) return null;
            using (var reader = new StringReader(table.ToString()))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        private static ParameterizedQuery Query(string sql, params (string Name, string Value)[] parameters)
        {
            return new ParameterizedQuery
            {
                Query = sql,
                Parameters = parameters.Select(p => (IQueryParameter)new QueryParameter(p.Name, p.Value)).ToList()
            };
        }
    }
}
