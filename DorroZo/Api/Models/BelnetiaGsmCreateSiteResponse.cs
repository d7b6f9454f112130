/*
 * Holds a key code, a site id and two integer access values from a site-creation reply.
 */
namespace DorroZo.Api.Models
{
    public class BelnetiaGsmCreateSiteResponse
    {
        public string KeyCode { get; set; }

        public string SiteId { get; set; }

        public int PCAccess { get; set; }

        public int MSAccess { get; set; }
    }
}
