/*
 * Holds one script folder row read from an element named Table, with FolderID, ParentID and GUID
 * elements mapped onto the properties.
 */
using System;
using System.Xml.Serialization;
// ReSharper disable InconsistentNaming

namespace WelraFenCWA.VelriRen_Automate
{
    [XmlRoot("Table")]
    public class ScriptFolder
    {
        [XmlElement(ElementName = "FolderID")]
        public int? FolderId { get; set; }

        [XmlElement(ElementName = "ParentID")]
        public int? ParentId { get; set; }
        public string Name { get; set; }

        [XmlElement(ElementName = "GUID")]
        public string Guid { get; set; }
    }
}
