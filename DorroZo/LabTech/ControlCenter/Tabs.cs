using System;
using System.Windows.Forms;
using LabTech.Interfaces;
using DorroZo.Core;
using DorroZo.Tabs.Computer.Navigation;

namespace DorroZo.LabTech.ControlCenter
{
    /// <summary>
    /// Supplies only the computer tab; every other Init returns null and every Close does nothing.
    /// </summary>
    public class Tabs : ITabs
    {
        IControlCenter Host { get; set; }

        public void Initialize(IControlCenter host)
        {
            Host = host;
            // The computer tab's page reads the host database through Global.
            Global.Instance.Host = host as IDatabaseAccess;
        }

        /// <summary>
        /// Runs on every ParentChanged, not only the first load; any failure, including a cast of
        /// an unexpected sender or parent, is swallowed so the host UI is not interrupted.
        /// </summary>
        private void OnTabLoad(object sender, EventArgs e)
        {
            try
            {
                TabPage tab = (TabPage)sender;
                TabControl tabControl = (TabControl)tab.Parent;

                // The tab's parent control is checked by type name; any parent other than
                // "WinFormsAdapter" is treated as a dashboard, so a host container with a
                // different name would also get the icon.
                if (tabControl.Parent != null && !tabControl.Parent.GetType().Name.Equals("WinFormsAdapter"))  // if we are in a dashboard (kind of yuck, but it'll work)
                {
                    if (tabControl.ImageList == null)
                    {
                        tabControl.ImageList = new ImageList();
                    }
                    // Each call appends another copy of the icon to the shared image list, and the
                    // tab points at the last entry, so re-parenting grows the list by one image
                    // each time.
                    tabControl.ImageList.Images.Add(Properties.Resources.dashboard_icon);
                    tab.ImageIndex = tabControl.ImageList.Images.Count - 1;
                }
            }
            catch
            {
            }
        }

        public void Decommision()
        {
        }

        public TabPage ClientInit(int clientId)
        {
            return null;
        }

        public void ClientClose(int clientId)
        {
        }

        public TabPage LocationInit(int locationId)
        {
            return null;
        }

        public void LocationClose(int locationId)
        {
        }

        public TabPage ComputerInit(int computerId)
        {
            // Zero or negative ids get no tab.
            if (computerId <= 0)
            {
                return null;
            }

            //Create a tab page for our tab
            //Note: the text you set for the tab is the default name for it. this can be overridden by the user
            TabPage computerTab = new TabPage(Properties.Resources.PluginName);

            UserControl computerUserControl = new UserControl();

            // The WPF control must be created on the WPF application dispatcher thread; Invoke
            // blocks until the tab is fully built, so the returned page is complete.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                //Create a control instance we want to host
                var navigationUserControl = new ComputerTabNavigationUserControl(computerId);

                //Create ElementHost instance to host our control
                var ucHost = new System.Windows.Forms.Integration.ElementHost();

                //Add our control to ElementHost
                ucHost.Child = navigationUserControl;

                ucHost.BringToFront();

                //Set dock for our host to fill the user control.
                ucHost.Dock = System.Windows.Forms.DockStyle.Fill;

                //Add our ElementHost to user control. (placed after ucHost.Dock, so we don't have to set dock when we add to controls collection)
                computerUserControl.Controls.Add(ucHost);

                //Set the user control dock fill so it fills the entire tab page.
                computerUserControl.Dock = DockStyle.Fill;

                //Register event to help us determine if we are in a dashboard or not
                computerTab.ParentChanged += OnTabLoad;

                //Add our user control to the tab page
                computerTab.Controls.Add(computerUserControl);
            });

            return computerTab;
        }

        public void ComputerClose(int computerId)
        {
        }

        public TabPage TicketInit(int ticketId)
        {
            return null;
        }

        public void TicketClose(int ticketId)
        {
        }

        public TabPage DeviceInit(int deviceId)
        {
            return null;
        }

        public void DeviceClose(int deviceId)
        {
        }

        public TabPage GroupInit(int groupId)
        {
            return null;
        }

        public void GroupClose(int groupId)
        {
        }

        public TabPage ConfigInit()
        {
            return null;
        }

        public void ConfigClose()
        {
        }

        public TabPage SearchInit()
        {
            return null;
        }

        public void SearchClose()
        {
        }

        public TabPage AlertsInit()
        {
            return null;
        }

        public void AlertsClose()
        {
        }

        public TabPage MonitorsInit()
        {
            return null;
        }

        public void MonitorsClose()
        {
        }

        public string Name
        {
            get
            {
                return Properties.Resources.PluginName + " - Tabs";
            }
        }
    }
}
