/*
 * Holds a list of sites with totals across them. Three of the device sums are long and the rest
 * are int.
 */
using System.Collections.Generic;

namespace DorroZo.Api.Models
{
    public class GsmSitesQuery
    {
        public int TotalSeatsAllowed { get; set; }

        public string ParentDescription { get; set; }

        public int SumTotalDevices { get; set; }

        public long SumTotalDevicesAllowed { get; set; }

        public long SumTotalDevicesNotTrial { get; set; }

        public long SumTotalMobileDevicesAllowed { get; set; }

        public int TotalCount { get; set; }

        public List<BelnetiaGsmSite> Sites { get; set; }
    }
}
