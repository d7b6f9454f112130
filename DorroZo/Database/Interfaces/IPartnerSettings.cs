/*
 * Holds the client secret and password as SecureString values rather than plain strings.
 */
using System.Security;

namespace DorroZo.Database.Interfaces
{
    internal interface IPartnerSettings
    {
        SecureString ClientSecret { get; set; }
        SecureString Password { get; set; }
    }
}
