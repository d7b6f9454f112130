/*
 * Pairs an endpoint list string with the policy id to apply to those endpoints.
 */
namespace DorroZo.Api.Models
{
    public class BelnetiaSetPolicy
    {
        public string EndpointsList { get; set; }
        public string PolicyId { get; set; }
    }
}
