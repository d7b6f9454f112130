using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AutomateHost;
using DorroZo.Api.Models;
using DorroZo.Core;
using DorroZo.Core.Config;
using DorroZo.Core.Logging;
using DorroZo.Dashboard.Clients;
using DorroZo.Dashboard.Clients.DataContext;
using DorroZo.Dashboard.Computers;
using DorroZo.LabTech.ControlCenter;
using DorroZo.Service;
using DorroZo.Tabs.Computer.ComputerSystem;
using SyvoRo.LabTech.ControlCenter;
using Xunit;

namespace DorroZo.Tests
{
    /// <summary>What the Control Center loads, and the logic behind its screens (WPF itself does not run here).</summary>
    [Collection("database")]
    public class ControlCenterTests
    {
        [Fact]
        public void PluginReportsItsResources()
        {
            // A bare ServerHost over a new HostDatabase is enough; no schema or rows are set up
            // for these four calls.
            var host = new ServerHost(new HostDatabase());
            var plugin = new Plugin();
            Assert.Equal("Belnetia SecureAnywhere", plugin.Name);
            Assert.Equal(4, plugin.Version);
            Assert.True(plugin.IsCompatible(host) && plugin.IsLicensed(host) && plugin.Install(host) && plugin.Remove(host));
        }

        [Fact]
        public void PermissionsCoverEveryPluginTableForAllowedUsersOnly()
        {
            var host = Lab.Reset(schema: true);
            // Classes 3 and 4 are linked to this plug-in's guid, class 6 only to another plug-in.
            host.Execute($@"INSERT INTO users (UserID, Name, ClientID) VALUES (2, 'tech', '5'), (3, 'client', '4,9'), (4, 'other', '8');
INSERT INTO userclasspluginpermissions (ClassID, PluginGuid) VALUES (3, '{Lab.Resource("PluginGuid")}'), (4, '{Lab.Resource("PluginGuid")}'), (6, 'another-plugin')");
            var permissions = new Permissions();
            permissions.Initialize(host);

            // A super admin gets one entry per plug-in table, 33 in all, each with full rights as
            // the view row shows.
            var all = permissions.GetPermissionSet(1, true, "");
            Assert.Equal(33, all.Count);
            Assert.Equal("SELECT,INSERT,UPDATE,DELETE", all["plugin_belnetia_sa_v_ClientSites"]);
            // User 2 passes class 3, which is linked; user 3 passes only class 1, which no row
            // links, and still gets the full set.
            Assert.Equal(33, permissions.GetPermissionSet(2, false, "1,3").Count);
            Assert.Equal(33, permissions.GetPermissionSet(3, false, "1").Count);
            // User 4's only class is linked to another plug-in, so the set is empty.
            Assert.Empty(permissions.GetPermissionSet(4, false, "6"));
        }

        [Fact]
        public void ComputerTabListsTheComputersCommands()
        {
            var host = Lab.Reset(schema: true);
            // Only computer 1's rows should show; command 7001 has a name row, 21 has none.
            host.Execute("INSERT INTO remotecommands (ID, Name) VALUES (7001, 'Belnetia Poll Manage Console'); " +
                         "INSERT INTO commands (ComputerID, Command, Status) VALUES (1, 7001, 3), (1, 21, 1), (2, 7001, 0)");
            var dataContext = new ComputerTabComputerSystemDataContext { ComputerId = 1 };
            dataContext.Refresh();

            // A command with a name row shows its name, one without shows its number.
            Assert.Equal("21:1 Belnetia Poll Manage Console:3", string.Join(" ", dataContext.Commands.Select(c => c.Name + ":" + c.Status)));
        }

        [Fact]
        public void AssignSiteDialogStoresTheChosenSiteOrKeycodeForSync()
        {
            var host = Lab.Reset(schema: true);
            host.SeedHost();
            // Gamma is deactivated, so the dialog should list only Alpha.
            host.Execute("INSERT INTO plugin_belnetia_sa_cld_sites (SiteId, SiteName, KeyCode, Deactivated) VALUES ('site-alpha', 'Alpha Corp', 'ALPHA-KEY-0001', 0), ('site-gamma', 'Gamma Old', 'GAMMA-KEY-0003', 1)");
            var saved = false;
            var closed = false;
            var dialog = new AssignBelnetiaSiteDataContext
            {
                SelectedClients = new List<DashboardClientClient> { new DashboardClientClient { ClientId = 3 } },
                SaveDialogAction = () => saved = true,
                CloseDialogAction = () => closed = true
            };
            Assert.Equal("Alpha Corp", dialog.Sites.Single().SiteName);
            dialog.SelectedSite = dialog.Sites[0];
            dialog.SaveCommand.Execute(null);
            Assert.True(saved);
            // Saving with a chosen site stores its id and keycode for client 3 and sets SyncNow to
            // 1.
            Assert.Equal("site-alpha ALPHA-KEY-0001 1", string.Join(" ", host.Rows("SELECT SiteId, SiteKeycode, SyncNow FROM plugin_belnetia_sa_cls_basic WHERE ClientID = 3").Rows[0].ItemArray));

            dialog.ManualKeycode = "MANUAL-KEY-9";
            dialog.Save();
            // A manual keycode replaces the site: SiteId ends up null or empty and the keycode is
            // the typed one.
            Assert.Equal("|MANUAL-KEY-9", host.Scalar("SELECT CONCAT(IFNULL(SiteId, ''), '|', SiteKeycode) FROM plugin_belnetia_sa_cls_basic WHERE ClientID = 3"));
            // The group dialog refuses such a client: its dashboard row shows the site as overridden.
            Global.Instance.AutomateDatabaseContext = null;
            Assert.Equal("Site Overridden", Global.Instance.AutomateDatabaseContext.Table(typeof(DashboardClientClient)).SelectAll()
                .Cast<DashboardClientClient>().Single(c => c.ClientId == 3).SiteName);
            // Cancel runs the close action.
            dialog.CancelCommand.Execute(null);
            Assert.True(closed);
        }

        [Fact]
        public void DashboardServicesReachTheConsoleAndTheAgent()
        {
            var host = Lab.SignedIn();
            // PolicyService reads and writes the v3 tables (kept after a migration).
            host.Execute(@"CREATE TABLE plugin_belnetia3_clients LIKE plugin_belnetia_sa_cls_basic;
CREATE TABLE plugin_belnetia3_settings (WorkstationPolicyName varchar(255), ServerPolicyName varchar(255));
CREATE TABLE plugin_belnetia3_Computers (ComputerId int, ComputerLevelPolicySetting int, PolicyName varchar(255));
INSERT INTO plugin_belnetia3_clients (ClientID, WorkstationPolicyName) VALUES (1, 'Alpha Strict');
INSERT INTO plugin_belnetia3_settings VALUES (NULL, NULL);
INSERT INTO plugin_belnetia3_Computers VALUES (1, 1, 'x'), (2, 1, 'x');");
            new Permissions().Initialize(host);
            using (var console = Lab.Console())
            {
                // Computer 1 runs a workstation OS and computer 2 a server OS, both in client 1's
                // site.
                PolicyService.SetDefaultPolicyForComputers(new List<DashboardComputersComputer>
                {
                    new DashboardComputersComputer { ComputerID = 1, ClientId = "1", SiteId = "site-alpha", EndpointId = "ep-a1", OS = "Windows 11 Pro" },
                    new DashboardComputersComputer { ComputerID = 2, ClientId = "1", SiteId = "site-alpha", EndpointId = "ep-a2", OS = "Windows Server 2022" }
                });
                PolicyService.SetDefaultPolicyForClients(new List<DashboardClientClient> { new DashboardClientClient { ClientId = 1, SiteId = "site-alpha" } });
                // Polling a 64-bit computer should queue command 7001 with parameter "true".
                BelnetiaAction.PollManagementConsole(new DashboardComputersComputer { ComputerID = 2, Is64Bit = true });
                // The group dialog's list comes from the client's site.
                Assert.Equal("Default Group,Servers,Deactivated Endpoints", string.Join(",", Global.Instance.BelnetiaService.GetBelnetiaGroups("site-alpha").Select(g => g.GroupName)));

                var endpoints = console.State["Sites"][0]["Endpoints"];
                // The workstation endpoint gets client 1's workstation policy; the server endpoint
                // falls back to the global server policy, since neither the client row nor the
                // settings row names a server policy.
                Assert.Equal("pol-alpha-strict pol-global-server", endpoints[1]["PolicyId"] + " " + endpoints[2]["PolicyId"]);
                // Both computers switch to level setting 0 with the name of the policy that was
                // applied.
                Assert.Equal("0:Alpha Strict 0:Global Server", string.Join(" ", host.Rows("SELECT ComputerLevelPolicySetting, PolicyName FROM plugin_belnetia3_Computers ORDER BY ComputerId").Rows
                    .Cast<System.Data.DataRow>().Select(r => r[0] + ":" + r[1])));
                // The site itself gets the global server policy.
                Assert.Equal("pol-global-server", console.State["Sites"][0].Value<string>("PolicyId"));
                Assert.Equal("2 7001 true", string.Join(" ", host.Rows("SELECT ComputerID, Command, Parameters FROM commands").Rows[0].ItemArray));
            }
        }

        [Fact]
        public void SettingsFileAndLoggersWriteTheirFiles()
        {
            var settings = new SettingsManager();
            // Adding a setting and then writing it again updates the value; a new random key tests
            // adding one that was not there.
            settings.AddUpdateSetting(Lab.Resource("SelectedClientConfigSettingName"), "0");
            Assert.Equal("0", settings.GetSetting(Lab.Resource("SelectedClientConfigSettingName")));
            settings.AddUpdateSetting(Lab.Resource("SelectedClientConfigSettingName"), "7");
            Assert.Equal("7", settings.GetSetting(Lab.Resource("SelectedClientConfigSettingName")));
            var key = "Added" + Guid.NewGuid().ToString("N");
            settings.AddUpdateSetting(key, "x");
            Assert.Equal("x", settings.GetSetting(key));

            var logger = new ApplicationLogger("DorroZoTests");
            logger.Info("hello");
            logger.Error(new Exception("boom"), "while testing");
            // The logger writes under RootFolderPath in a folder named after the logger, with info
            // and error lines in separate files.
            var folder = Path.Combine(logger.RootFolderPath, "DorroZoTests");
            Assert.Contains("hello", File.ReadAllText(Path.Combine(folder, "info.log")));
            Assert.Contains("while testing", File.ReadAllText(Path.Combine(folder, "error.log")));
        }
    }
}
