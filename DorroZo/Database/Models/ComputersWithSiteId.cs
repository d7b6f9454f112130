using WelraFenFramework.Annotations;

namespace DorroZo.Database.Models
{
    [DatabaseModel("plugin_belnetia_sa_v_computerswithsiteid")]
    public class ComputersWithSiteId
    {
        public int ComputerID { get; set; }
        public string SiteId { get; set; }
    }
}
