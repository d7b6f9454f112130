namespace DorroZo.Api.Models
{
    public class BelnetiaGsmGroup
    {
        public string GroupCode { get; set; }
        public string GroupName { get; set; }
    }
}
