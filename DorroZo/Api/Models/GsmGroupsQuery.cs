/*
 * Holds a list of groups and an overall total count.
 */
using System.Collections.Generic;

namespace DorroZo.Api.Models
{
    public class GsmGroupsQuery
    {
        public int TotalCount { get; set; }

        public List<BelnetiaGsmGroup> Groups { get; set; }
    }
}
