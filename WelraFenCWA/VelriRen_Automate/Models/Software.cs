/*
 * Installed software row per computer; APPID is a long, unlike the int IDs elsewhere.
 */
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("Software")]
    public class Software
    {
        public long APPID { get; set; }
        public int ComputerID { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
