using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using WelraFenFramework.Annotations;

namespace DorroZo.Api.Models
{
    /// <summary>
    /// A console site as the API lists it and as it is stored; its modules are stored as child
    /// rows.
    /// </summary>
    [DatabaseModel("plugin_belnetia_sa_cld_sites")]
    public class BelnetiaGsmSite
    {
        [Key]
        public string SiteId { get; set; }
        public string SiteName { get; set; }
        public string KeyCode { get; set; }
        /// <summary>The partner user's access level on the site; 0 is none.</summary>
        public int AccessLevel { get; set; }
        public bool Deactivated { get; set; }
        public bool AssignedComputersDeactivated { get; set; }
        public bool GlobalOverrides { get; set; }
        public bool GlobalPolicies { get; set; }
        public string BillingCycle { get; set; }
        public string BillingDate { get; set; }
        public string PolicyId { get; set; }
        public List<BelnetiaSoftwareModules> Modules { get; set; }
    }
}
