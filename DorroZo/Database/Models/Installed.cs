/*
 * Row of plugin_belnetia_sa_v_installed giving a computer's name, install state and OS. ComputerID
 * carries the framework's UniqueIndex attribute.
 */
using WelraFenFramework.Annotations;

namespace DorroZo.Database.Models
{
    [DatabaseModel("plugin_belnetia_sa_v_installed")]
    [UniqueIndex("ComputerID")]
    public class Installed
    {
        public int ComputerID { get; set; }

        public string Name { get; set; }

        public string State { get; set; }

        public string OS { get; set; }
    }
}
