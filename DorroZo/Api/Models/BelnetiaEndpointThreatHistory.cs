/*
 * Holds one threat record for an endpoint, with a nested object for file, user and network
 * details. Dates and identifiers are kept as strings and are not parsed here.
 */
namespace DorroZo.Api.Models
{
    public class BelnetiaEndpointThreatHistory
    {
        public string EndpointId { get; set; }

        public string MachineId { get; set; }

        public string HostName { get; set; }

        public string FileName { get; set; }

        public string PathName { get; set; }

        public string MalwareGroup { get; set; }

        public string FirstSeen { get; set; }

        public string LastSeen { get; set; }

        /// <summary>
        /// Json.NET leaves this null when the data has no such object, so callers must check it
        /// before reading the details.
        /// </summary>
        public BelnetiaEndpointThreatHistoryExtendedInfo ExtendedInfo { get; set; }
    }

    public class BelnetiaEndpointThreatHistoryExtendedInfo
    {
        public int DwellTime { get; set; }

        public string FileMD5 { get; set; }

        public int FileSize { get; set; }

        public string UserName { get; set; }

        public string IPAddress { get; set; }

        public string Determination { get; set; }

        public string FileVendor { get; set; }

        public string FileProduct { get; set; }

        public string FileVersion { get; set; }
    }
}
