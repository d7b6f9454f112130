/*
 * Holds one row of the lt_scripts table named by DatabaseModel, and XmlRoot lets XmlSerializer
 * read the same class from an element named Table.
 */
using System;
using System.Xml.Serialization;
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate
{
    [XmlRoot("Table")]

    [DatabaseModel("lt_scripts")]
    public class LtScript
    {
        /// <summary>
        /// Property names double as XML element names, since none carry XmlElement. An element
        /// absent from the XML leaves its property at its default, such as 0, false or
        /// DateTime.MinValue.
        /// </summary>
        public int? ScriptId { get; set; }
        public int? FolderId { get; set; }
        public string ScriptName { get; set; }
        public string ScriptNotes { get; set; }
        public string Permission { get; set; }
        public string EditPermission { get; set; }
        public bool ComputerScript { get; set; }
        public bool LocationScript { get; set; }
        public bool MaintenanceScript { get; set; }
        public bool FunctionScript { get; set; }
        public string LicenseData { get; set; }
        public string ScriptData { get; set; }
        public int ScriptVersion { get; set; }
        public string ScriptGuid { get; set; }
        public int ScriptFlags { get; set; }
        public string Parameters { get; set; }
        public string Last_User { get; set; }
        public DateTime Last_Date { get; set; }
    }
}
