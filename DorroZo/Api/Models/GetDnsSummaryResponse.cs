/*
 * Holds DNS site summaries for the period set by the parsed start and end dates.
 */
using System;
using System.Collections.Generic;

namespace DorroZo.Api.Models
{
    public class GetDnsSummaryResponse
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public IList<DnsSiteSummary> Sites { get; set; }
    }
}
