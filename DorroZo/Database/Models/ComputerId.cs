/*
 * Single-column row model carrying one computer ID per record of its table.
 */
using WelraFenFramework.Annotations;

namespace DorroZo.Database.Models
{
    [DatabaseModel("plugin_belnetia_sa_v_AutomateScanNotAllowed")]
    public class ComputerId
    {
        public int ComputerID { get; set; }

        public ComputerId() { }
    }
}
