using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DorroZo.Core;
using SyvoRo.Core;
using WelraFenCWA.Logging;
using WelraFenCWA.VelriRen_Automate;
using WelraFenCWA.VelriRen_Automate.Models;
using Xunit;

namespace DorroZo.Tests
{
    /// <summary>The framework's group and search installers, as a plug-in would call them.</summary>
    [Collection("database")]
    public class FrameworkTests
    {
        private const string GroupExport = @"<LabTech_Expansion>
  <Group>
    <NewDataSet><Table><GroupID>100</GroupID><ParentID>0</ParentID><Parents>,</Parents><Children>,101,</Children><depth>0</depth>
      <Name>Endpoint Protection</Name><FullName>Endpoint Protection</FullName><GUID>6f1d7d5e-0000-4000-8000-000000000100</GUID></Table></NewDataSet>
    <Group>
      <NewDataSet><Table><GroupID>101</GroupID><ParentID>100</ParentID><Parents>,100,</Parents><Children>,</Children><depth>1</depth>
        <Name>Protected Servers</Name><FullName>Endpoint Protection.Protected Servers</FullName><GUID>6f1d7d5e-0000-4000-8000-000000000101</GUID></Table></NewDataSet>
      <Search><NewDataSet><Table><SensID>7</SensID><Name>Protected Servers</Name><SQL>SELECT ComputerID FROM computers WHERE OS LIKE '%Server%'</SQL>
        <QueryType>4</QueryType><GUID>6f1d7d5e-0000-4000-8000-000000000007</GUID></Table></NewDataSet></Search>
    </Group>
  </Group>
</LabTech_Expansion>";

        [Fact]
        public void GroupsManagerInstallsNestedGroupsWithTheirSearchOnce()
        {
            var host = Lab.Reset();
            var manager = new GroupsManager(new List<string> { GroupExport }, "Endpoint Protection Searches", Global.Instance.AutomateDatabaseContext);
            manager.Install();
            manager.Install();

            Assert.Equal("1", host.Scalar("SELECT COUNT(*) FROM searchfolders WHERE Name = 'Endpoint Protection Searches'"));
            var searchId = host.Scalar("SELECT SensID FROM sensorchecks WHERE Name = 'Protected Servers'");
            var parentId = host.Scalar("SELECT GroupID FROM mastergroups WHERE Name = 'Endpoint Protection'");
            var child = host.Rows("SELECT ParentID, Parents, AutoJoinScript FROM mastergroups WHERE Name = 'Protected Servers'").Rows;
            Assert.Single(child);
            Assert.Equal($"{parentId} ,{parentId}, {searchId}", string.Join(" ", child[0].ItemArray));
            Assert.Contains($",{host.Scalar("SELECT GroupID FROM mastergroups WHERE Name = 'Protected Servers'")},", host.Scalar("SELECT Children FROM mastergroups WHERE Name = 'Endpoint Protection'"));
        }

        [Fact]
        public void SearchesManagerMovesAnExistingSearchIntoItsFolder()
        {
            var host = Lab.Reset();
            host.Execute("INSERT INTO sensorchecks (Name, FolderID) VALUES ('Stale Agents', 0)");
            var search = new AutomateSearch { SearchFolderName = "Antivirus Software" };
            search.Model.Name = "Stale Agents";
            search.Model.SQL = "SELECT ComputerID FROM computers";
            new SearchesManager(new List<AutomateSearch> { search }, Global.Instance.AutomateDatabaseContext).Install(false);

            Assert.Equal("1", host.Scalar("SELECT COUNT(*) FROM sensorchecks"));
            Assert.Equal(host.Scalar("SELECT FolderID FROM searchfolders WHERE Name = 'Antivirus Software'"), host.Scalar("SELECT FolderID FROM sensorchecks"));
            Assert.Equal("", host.Scalar("SELECT IFNULL(`SQL`, '') FROM sensorchecks"));
        }

        [Fact]
        public void BothPluginLoggersWriteTheSharedLogFilesFromTwoThreadsAtOnce()
        {
            var mark = Guid.NewGuid().ToString("N");
            var framework = new Logger { MaxFileSizeBytes = long.MaxValue };
            var core = new RaLogger { MaxFileSizeBytes = long.MaxValue };
            Task.WaitAll(
                Task.Run(() => { for (var i = 0; i < 500; i++) framework.Info(mark); }),
                Task.Run(() => { for (var i = 0; i < 500; i++) core.Info(mark); }));

            Assert.Equal(framework.FolderPath, core.FolderPath);
            var text = File.ReadAllText(Path.Combine(core.FolderPath, "DorroZoInfo.log"));
            Assert.Equal(1000, text.Split('\n').Count(line => line.Contains(mark)));
        }
    }
}
