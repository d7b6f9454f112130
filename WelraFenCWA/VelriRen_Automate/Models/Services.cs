/*
 * Row describing one service on a computer: name, display name, state, startup mode, path, type,
 * account, run levels and a last-updated date.
 */
using System;
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("services")]
    public class Services
    {
        public int ServiceID { get; set; }
        public int ComputerID { get; set; }
        public string Name { get; set; }
        public string Display { get; set; }
        public string State { get; set; }
        public string Startup { get; set; }
        public string PathName { get; set; }
        public string ServiceType { get; set; }
        public string UserName { get; set; }
        public DateTime Last_date { get; set; }
        public string RunLevels { get; set; }
    }
}
