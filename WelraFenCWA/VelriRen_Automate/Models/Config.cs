/*
 * Row of server configuration: major and minor version numbers plus download, share and redirect
 * host strings.
 */
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("config")]
    public class Config
    {
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public string DownloadURL { get; set; }
        public string LTShare { get; set; }
        public string LocalLTShare { get; set; }
        public string RedirHostname { get; set; }
    }
}
