/*
 * Plain holder of a client's id and name with its Belnetia site key code and site id.
 */
namespace DorroZo.Database.Models
{
    public class CacheClients
    {
        public int ClientID { get; set; }
        public string ClientName { get; set; }
        public string BelnetiaSitekeycode { get; set; }
        public string BelnetiaSiteID { get; set; }
    }
}
