using WelraFenFramework.Annotations;

namespace DorroZo.Database.Models
{
    /// <summary>
    /// A computer with a known machine id and the site keycode of its client.
    /// </summary>
    [DatabaseModel("plugin_belnetia_sa_v_computerswithsitekeycode")]
    public class ComputersWithSiteKeycode
    {
        public int ComputerID { get; set; }
        public string MachineId { get; set; }
        public string SiteKeycode { get; set; }
    }
}
