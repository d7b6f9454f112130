using WelraFenFramework.Annotations;

namespace DorroZo.Database.Models
{
    [DatabaseModel("plugin_belnetia_sa_ls_basic")]
    public class LocationSettings
    {
        public int LocationID { get; set; }
        public bool AutoDeploy { get; set; }
    }
}
