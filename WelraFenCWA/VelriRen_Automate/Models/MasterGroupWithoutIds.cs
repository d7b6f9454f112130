/*
 * Group row without parent links, usable as JSON or XML and as a tree through SubGroups. XML
 * output uses a Table root, and DatabaseModel names mastergroups just as MasterGroup does.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using WelraFenFramework.Annotations;
using Newtonsoft.Json;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [XmlRoot("Table")]
    [DatabaseModel("mastergroups")]
    public class MasterGroupWithoutIds
    {
        [Key]
        public int? GroupID { get; set; }
        public int depth { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public int Permissions { get; set; }
        public int Template { get; set; }
        public int AutoJoinScript { get; set; }
        public int Master { get; set; }
        public int LimitToParent { get; set; }
        public int Control { get; set; }
        public int ControlID { get; set; }
        public string Notes { get; set; }
        public int MaintenanceID { get; set; }
        /// <summary>
        /// XmlIgnore drops this timestamp from XML, so after an XML round trip it reads as
        /// DateTime.MinValue.
        /// </summary>
        [XmlIgnore]
        public System.DateTime MaintWindowApplied { get; set; }
        public int GroupType { get; set; }
        public int Priority { get; set; }
        /// <summary>
        /// Written to and read from XML as the element GUID rather than the property name.
        /// </summary>
        [XmlElement("GUID")]
        public string Guid { get; set; }
        public int? AssetID { get; set; }
        public int? NetworkPermissions { get; set; }
        public int? NetworkJoin { get; set; }
        public int? NetworkJoinOptions { get; set; }
        public int? ContactPermissions { get; set; }
        public int? ContactJoin { get; set; }
        public int? ContactJoinOptions { get; set; }
        /// <summary>
        /// Children are full MasterGroup instances, so nested groups keep their parent fields; the
        /// list is null unless set.
        /// </summary>
        public List<MasterGroup> SubGroups { get; set; }

        /// <summary>
        /// Returns the base type, so JSON fields defined only on MasterGroup are not kept on the
        /// top-level object.
        /// </summary>
        public static MasterGroupWithoutIds FromJson(string json) => JsonConvert.DeserializeObject<MasterGroupWithoutIds>(json, WelraFenFramework.Extensions.JsonConverter.Settings);
        public string ToJson(MasterGroupWithoutIds self) => JsonConvert.SerializeObject(self, WelraFenFramework.Extensions.JsonConverter.Settings);
    }
}
