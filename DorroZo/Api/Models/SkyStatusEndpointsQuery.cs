/*
 * Holds a batch of sky-status endpoint rows, with a count and a continuation token and URI for
 * fetching further batches.
 */
using System.Collections.Generic;
using DorroZo.Database.Models;

namespace DorroZo.Api.Models
{
    public class SkyStatusEndpointsQuery
    {
        public List<ComputerDataSkyStatus> QueryResults { get; set; }

        public string ContinuationToken { get; set; }

        public string ContinuationURI { get; set; }

        public int Count { get; set; }
    }
}
