/*
 * Full group row that adds parent and child link strings to the fields inherited from
 * MasterGroupWithoutIds.
 */
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using WelraFenFramework.Annotations;
using Newtonsoft.Json;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [XmlRoot("Table")]
    [DatabaseModel("mastergroups")]
    public class MasterGroup : MasterGroupWithoutIds
    {
        /// <summary>
        /// A second Key beside the inherited GroupID; nullable, so it can be left empty.
        /// </summary>
        [Key]
        public int? ParentID { get; set; }
        public string Parents { get; set; }
        public string Children { get; set; }

        public static MasterGroup FromJson(string json) => JsonConvert.DeserializeObject<MasterGroup>(json, WelraFenFramework.Extensions.JsonConverter.Settings);
        /// <summary>
        /// Serializes the argument, not the instance it is called on, using the shared framework
        /// settings.
        /// </summary>
        public string ToJson(MasterGroup self) => JsonConvert.SerializeObject(self, WelraFenFramework.Extensions.JsonConverter.Settings);
    }
}
