/*
 * Maps one licensed module record for a site to the table named in the DatabaseModel attribute.
 */
using Newtonsoft.Json;
using WelraFenFramework.Annotations;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DorroZo.Api.Models
{
    [DatabaseModel("plugin_belnetia_sa_cld_modules")]
    public class BelnetiaSoftwareModules
    {
        /// <summary>
        /// Ignored by JSON and nullable, so deserialized records carry no id until the database
        /// assigns one.
        /// </summary>
        [JsonIgnore]
        [Key]
        public int? Id { get; set; }

        /// <summary>
        /// Also ignored by JSON, so the caller must set the owning site after deserializing; only
        /// Type, LicenseType and EndDate come from the data.
        /// </summary>
        [ForeignKey("Site")]
        [JsonIgnore]
        public string SiteId { get; set; }

        public string Type { get; set; }

        public string LicenseType { get; set; }

        public string EndDate { get; set; }
    }
}
