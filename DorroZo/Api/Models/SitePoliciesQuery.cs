/*
 * Holds a list of policies with a total count and a deleted flag.
 */
using System.Collections.Generic;

namespace DorroZo.Api.Models
{
    public class SitePoliciesQuery
    {
        public int TotalCount { get; set; }
        public bool Deleted { get; set; }
        public List<BelnetiaPolicy> Policies { get; set; }
    }
}
