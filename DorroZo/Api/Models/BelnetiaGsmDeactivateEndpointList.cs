/*
 * Wraps one endpoint list string. The parameterless constructor sets it to an empty string rather
 * than null.
 */
namespace DorroZo.Api.Models
{
    public class BelnetiaGsmDeactivateEndpointList
    {
        public string EndpointsList { get; set; }

        public BelnetiaGsmDeactivateEndpointList()
        {
            EndpointsList = "";
        }

        public BelnetiaGsmDeactivateEndpointList(string endpointsList)
        {
            EndpointsList = endpointsList;
        }
    }
}
