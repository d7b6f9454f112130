/*
 * Row queuing a numeric command with a parameter string for one computer, plus a FastTalk flag.
 */
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("Commands")]
    public class Commands
    {
        public int ComputerID { get; set; }
        public int Command { get; set; }
        public string Parameters { get; set; }
        public bool FastTalk { get; set; }
    }
}
