/*
 * Row of plugin_belnetia_sa_v_ComputersBitWidth telling whether a computer is 64-bit.
 */
using WelraFenFramework.Annotations;

namespace DorroZo.Database.Models
{
    [DatabaseModel("plugin_belnetia_sa_v_ComputersBitWidth")]
    public class ComputerBitWidth
    {
        public int ComputerID { get; set; }

        public bool Is64Bit { get; set; }
    }
}
