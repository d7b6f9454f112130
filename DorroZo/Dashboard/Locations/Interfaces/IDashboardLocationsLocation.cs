/*
 * Describes one dashboard location by client, name, numeric id and whether auto deploy is on.
 */
using DorroZo.Dashboard.Computers.Interfaces;
using DorroZo.Dashboard.Settings.Interfaces;

namespace DorroZo.Dashboard.Locations.Interfaces
{
    public interface IDashboardLocationsLocation
    {
        string ClientName { get; set; }
        string LocationName { get; set; }
        bool AutoDeploy { get; set; }
        int LocationId { get; set; }
    }
}
