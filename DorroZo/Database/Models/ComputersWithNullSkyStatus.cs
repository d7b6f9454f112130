/*
 * Row of plugin_belnetia_sa_v_computerswithnullskystatus listing a computer's id, site key code
 * and machine id.
 */
using WelraFenFramework.Annotations;

namespace DorroZo.Database.Models
{
    [DatabaseModel("plugin_belnetia_sa_v_computerswithnullskystatus")]
    public class ComputersWithNullSkyStatus
    {
        public int ComputerID { get; set; }

        public string SiteKeycode { get; set; }

        public string MachineId { get; set; }
    }
}
