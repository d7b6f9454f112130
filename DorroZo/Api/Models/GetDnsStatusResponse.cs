/*
 * Holds a batch of DNS endpoint status rows, with a count and a continuation token and URI for
 * fetching further batches.
 */
using WelraFenFramework.Annotations;
using System.Collections.Generic;

namespace DorroZo.Api.Models
{
    public class GetDnsStatusResponse
    {
        public IList<DnsEndpointStatus> QueryResults { get; set; }

        public string ContinuationToken { get; set; }

        public string ContinuationURI { get; set; }

        public int Count { get; set; }
    }
}
