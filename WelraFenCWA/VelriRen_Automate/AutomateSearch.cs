/*
 * Pairs a SensorCheck search model with a search folder name; the constructor starts Model as a
 * new SensorCheck, so it is not null.
 */
using WelraFenCWA.VelriRen_Automate.Models;

namespace WelraFenCWA.VelriRen_Automate
{
    public class AutomateSearch
    {
        public AutomateSearch()
        {
            Model = new SensorCheck();
        }

        public SensorCheck Model { get; set; }
        public string SearchFolderName { get; set; }
    }
}
