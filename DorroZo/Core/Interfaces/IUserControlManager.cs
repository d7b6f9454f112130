/*
 * Declares a manager that holds a set of WPF user controls, exposes the current one, and offers a
 * command and a name lookup for switching between them.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorroZo.Core.Interfaces
{
    public interface IUserControlManager
    {
        UserControl CurrentUserControl { get; }

        ICommand ShowUserControlCommand { get; }

        ICollection<UserControl> UserControls { get; set; }

        UserControl GetUserControlByClassName(string userControlName);

        /// <summary>
        /// The default control name is optional and defaults to empty.
        /// </summary>
        void Initialize(ICollection<UserControl> userControls, string defaultUserControlName = "");
    }
}
