using System.Security;
using DorroZo.Database.Interfaces;
using WelraFenFramework.Annotations;

namespace DorroZo.Database.Models
{
    /// <summary>
    /// The vendor console credentials and tokens (row id 1); secure strings are stored encrypted.
    /// </summary>
    [DatabaseModel("plugin_belnetia_sa_pts_basic")]
    public class PartnerSettings : IPartnerSettings
    {
        public int? Id { get; set; }
        [CanBeNull]
        public string ClientId { get; set; }
        public SecureString ClientSecret { get; set; }
        [CanBeNull]
        public string UserEmail { get; set; }
        public SecureString Password { get; set; }
        [CanBeNull]
        public string ParentGsmKeyCode { get; set; }
        public SecureString AccessToken { get; set; }
        public SecureString RefreshToken { get; set; }
        public string AccessTokenTimestamp { get; set; }
    }
}
