/*
 * Row of the usersettings table, pairing a user id with a setting name and its string value.
 */
using WelraFenFramework.Annotations;

namespace DorroZo.Database.Models
{
    [DatabaseModel("usersettings")]
    public class AutomateUserSettings
    {
        
        public int UserId { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
