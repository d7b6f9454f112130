using WelraFenFramework.Annotations;

namespace DorroZo.Dashboard.Clients
{
    /// <summary>
    /// A client row of the dashboard grid: its site and its vendor groups.
    /// </summary>
    [DatabaseModel("plugin_belnetia_sa_v_dashboardclients")]
    public class DashboardClientClient
    {
        public int ClientId { get; set; }
        public string ClientName { get; set; }
        public string SiteId { get; set; }
        public string SiteName { get; set; }
        public string WorkstationBelnetiaGroupName { get; set; }
        public string ServerBelnetiaGroupName { get; set; }
    }
}
