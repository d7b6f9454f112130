/*
 * Carries the fields for creating a site, with the billing cycle and billing date as text. Seats
 * and the flag fields are value types, so they default to 0 and false when not set.
 */
namespace DorroZo.Api.Models
{
    public class BelnetiaGsmCreateSite
    {
        public string SiteName { get; set; }

        public int Seats { get; set; }

        public string Comments { get; set; }

        public string BillingCycle { get; set; }

        public string BillingDate { get; set; }

        public bool GlobalPolicies { get; set; }

        public bool GlobalOverrides { get; set; }

        public string PolicyId { get; set; }

        public string Emails { get; set; }

        public bool Trial { get; set; }
    }
}
