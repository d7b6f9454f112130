using WelraFenFramework.Annotations;

namespace DorroZo.Database.Models
{
    /// <summary>
    /// Computers whose endpoint the console reports as uninstalled.
    /// </summary>
    [DatabaseModel("plugin_belnetia_sa_v_uninstalled")]
    public class Uninstalled
    {
        public int ComputerID { get; set; }
    }
}
