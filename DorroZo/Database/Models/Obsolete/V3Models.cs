using WelraFenFramework.Annotations;

namespace DorroZo.Database.Models.Obsolete
{
    // The v3 tables, read once by MigrationManager. Their columns carry the v4 names, so each row
    // copies to its v4 model by a JSON round trip.

    [DatabaseModel("plugin_belnetia3_settings")]
    public class V3Settings : Settings
    {
    }

    [DatabaseModel("plugin_belnetia3_api")]
    public class V3ApiSettings : PartnerSettings
    {
    }

    [DatabaseModel("plugin_belnetia3_computers")]
    public class V3ComputersSettings : SyvoRo.Core.ComputerSettings
    {
    }

    [DatabaseModel("plugin_belnetia3_computer_policies")]
    public class V3ComputerPolicy : ComputerPolicy
    {
    }

    [DatabaseModel("plugin_belnetia3_locations")]
    public class V3LocationSettings : LocationSettings
    {
    }

    [DatabaseModel("plugin_belnetia3_clients")]
    public class V3ClientSettings : ClientSettings
    {
    }
}
