/*
 * Records an endpoint's operating system, users, network identity, directory membership, and any
 * other security or browser software found, as independent settable properties.
 */
namespace DorroZo.Api.Models
{
    public class BelnetiaSkyStatusOSAndVersions
    {
        /// <summary>
        /// The OS build, platform and language are numeric codes, not names.
        /// </summary>
        public int OSBuild { get; set; }
        public int OSPlatform { get; set; }
        public int OSLanguage { get; set; }
        public string CurrentUser { get; set; }
        /// <summary>
        /// NumUsers and MaxUsers are set independently; nothing here checks one against the other.
        /// </summary>
        public int NumUsers { get; set; }
        public int MaxUsers { get; set; }
        /// <summary>
        /// internalIP is a separate string from IPV4 and IPV6 further down; none is derived from
        /// another.
        /// </summary>
        public string internalIP { get; set; }
        public string MACAddress { get; set; }
        public string ADSTRING { get; set; }
        public string Workgroup { get; set; }
        public string DNSServer { get; set; }
        public string BinType { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Another antivirus product is described by a name, a version and two flags that default
        /// to false when not reported.
        /// </summary>
        public string OtherAVProduct { get; set; }
        public string OtherAVProductVersion { get; set; }
        public bool IsOtherAVEnabled { get; set; }
        public bool IsOtherAVUpdated { get; set; }
        public string PrimaryBrowser { get; set; }
        public string PrimaryBrowserVersion { get; set; }
        public bool IsFirewallEnabled { get; set; }
        public bool IsVirtualMachine { get; set; }
        public string IPV4 { get; set; }
        public string IPV6 { get; set; }
        public string FQDN { get; set; }
        public string NTDOMAIN { get; set; }
        public string LDAPOID { get; set; }
        public string LDAPDN { get; set; }
    }
}
