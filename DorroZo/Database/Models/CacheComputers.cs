/*
 * Plain holder linking a computer's id, name and machine id to its client's id and name and that
 * client's Belnetia site key code and id.
 */
namespace DorroZo.Database.Models
{
    public class CacheComputers
    {
        public int ComputerID { get; set; }
        public string ComputerName { get; set; }
        public int ClientID { get; set; }
        public string ClientName { get; set; }
        public string MachineID { get; set; }
        public string BelnetiaSitekeycode { get; set; }
        public string BelnetiaSiteID { get; set; }
    }
}
