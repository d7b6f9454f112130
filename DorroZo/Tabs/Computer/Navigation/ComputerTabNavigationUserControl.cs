using System.Windows.Controls;
using DorroZo.Tabs.Computer.ComputerSystem;

namespace DorroZo.Tabs.Computer.Navigation
{
    /// <summary>
    /// The computer tab's root control: it shows the computer system page for one computer.
    /// </summary>
    public class ComputerTabNavigationUserControl : UserControl
    {
        public ComputerTabNavigationUserControl(int computerId)
        {
            var systemPage = new ComputerTabSystemUserControl();
            systemPage.SetComputerId(computerId);
            Content = systemPage;
        }
    }
}
