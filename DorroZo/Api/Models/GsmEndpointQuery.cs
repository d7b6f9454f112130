/*
 * Wraps a list of ComputerDataGsm endpoint entries without any paging data.
 */
using System.Collections.Generic;
using DorroZo.Database.Models;

namespace DorroZo.Api.Models
{
    public class GsmEndpointQuery
    {
        public List<ComputerDataGsm> Endpoints { get; set; }
    }
}
