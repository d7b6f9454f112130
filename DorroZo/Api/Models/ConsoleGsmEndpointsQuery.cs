/*
 * Holds one page of ComputerDataGsm endpoint entries, together with the total number available and
 * the page number and size.
 */
using System.Collections.Generic;
using DorroZo.Database.Models;

namespace DorroZo.Api.Models
{
    public class ConsoleGsmEndpointsQuery
    {
        public List<ComputerDataGsm> Endpoints { get; set; }

        public int TotalAvailable { get; set; }

        public int PageNr { get; set; }

        public int PageSize { get; set; }
    }
}
