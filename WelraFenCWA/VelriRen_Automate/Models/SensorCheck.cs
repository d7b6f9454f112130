/*
 * Saved search definition with name, query text, type, list data, folder link, GUID and XML.
 * SearchesManager matches existing rows by Name and sets SensID and FolderId before writing.
 */
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [XmlRoot("Table")]
    [DatabaseModel("sensorchecks")]
    public class SensorCheck
    {
        [Key]
        public int? SensID { get; set; }

        public string Name { get; set; }

        public string SQL { get; set; }

        public int QueryType { get; set; }

        public string ListDATA { get; set; }

        public int? FolderId { get; set; }

        public string Guid { get; set; }

        public string SearchXML { get; set; }
    }
}
