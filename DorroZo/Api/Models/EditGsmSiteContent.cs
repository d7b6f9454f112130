/*
 * Holds the fields for editing a site together with module changes.
 */
using System.Collections.Generic;

namespace DorroZo.Api.Models
{
    public class EditGsmSiteContent
    {
        public string SiteName { get; set; }
        /// <summary>
        /// The value fields are nullable so a caller can leave them unset as null instead of 0 or
        /// false.
        /// </summary>
        public int? Seats { get; set; }
        public string Comments { get; set; }
        public string BillingCycle { get; set; }
        public string BillingDate { get; set; }
        public bool? GlobalPolicies { get; set; }
        public bool? GlobalOverrides { get; set; }
        public string PolicyId { get; set; }
        public string Emails { get; set; }
        public IList<EditModule> Modules { get; set; }
    }

    /// <summary>
    /// Names a module and its license type; Enable gives the requested on or off state.
    /// </summary>
    public class EditModule
    {
        public string Type { get; set; }
        public string LicenseType { get; set; }
        public bool Enable { get; set; }
    }
}
