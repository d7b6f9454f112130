namespace DorroZo.Dashboard.Computers
{
    /// <summary>
    /// A computer row of the dashboard grid.
    /// </summary>
    public class DashboardComputersComputer
    {
        public int ComputerID { get; set; }
        public string ClientId { get; set; }
        public string SiteId { get; set; }
        public string EndpointId { get; set; }
        public string OS { get; set; }
        public bool Is64Bit { get; set; }
    }
}
