/*
 * Exercises the framework's database helpers directly against the reset host database: the group
 * and search installers, the reflection-based row editor, the schema creator, the server clock
 * read, and the file and database loggers. Each database test begins with Lab.Reset, which
 * recreates the host tables and points the shared Global context at them. Because of that, tests
 * in the "database" collection run one at a time and none may rely on rows left by another.
 * Expected values are often built by joining a row's columns with spaces, so one string comparison
 * covers several columns at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DorroZo.Core;
using DorroZo.Database.Models;
using SyvoRo.Core;
using WelraFenCWA.Database;
using WelraFenCWA.Logging;
using WelraFenFramework.Annotations;
using WelraFenCWA.VelriRen_Automate;
using WelraFenCWA.VelriRen_Automate.Models;
using Xunit;

namespace DorroZo.Tests
{
    /// <summary>The framework's group and search installers, as a plug-in would call them.</summary>
    [Collection("database")]
    public class FrameworkTests
    {
        /// <summary>
        /// A two-level group export: a parent group with one child that carries a search. The ids
        /// inside are export ids, so the tests read back the ids the install actually assigned
        /// rather than assuming them.
        /// </summary>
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
            // The export's searches are expected to land in a search folder with this name.
            var manager = new GroupsManager(new List<string> { GroupExport }, "Endpoint Protection Searches", Global.Instance.AutomateDatabaseContext);
            // Install runs twice so the assertions below also show that a repeat install adds no
            // second folder, search or child group.
            manager.Install();
            manager.Install();

            Assert.Equal("1", host.Scalar("SELECT COUNT(*) FROM searchfolders WHERE Name = 'Endpoint Protection Searches'"));
            var searchId = host.Scalar("SELECT SensID FROM sensorchecks WHERE Name = 'Protected Servers'");
            var parentId = host.Scalar("SELECT GroupID FROM mastergroups WHERE Name = 'Endpoint Protection'");
            var child = host.Rows("SELECT ParentID, Parents, AutoJoinScript FROM mastergroups WHERE Name = 'Protected Servers'").Rows;
            Assert.Single(child);
            // ParentID, Parents and AutoJoinScript are joined by spaces. With parent id 5 and
            // search id 9 the row must read "5 ,5, 9": the child points at its parent, lists it in
            // comma-delimited form and auto-joins through the installed search.
            Assert.Equal($"{parentId} ,{parentId}, {searchId}", string.Join(" ", child[0].ItemArray));
            // The parent's Children list must contain the child's assigned id wrapped in commas.
            Assert.Contains($",{host.Scalar("SELECT GroupID FROM mastergroups WHERE Name = 'Protected Servers'")},", host.Scalar("SELECT Children FROM mastergroups WHERE Name = 'Endpoint Protection'"));
        }

        [Fact]
        public void GroupsManagerLinksGroupsWhoseIdsAppearInsideOtherIds()
        {
            var host = Lab.Reset();
            // Ids 1 and 2 already occur inside the existing lists as parts of 21 and 12, yet the
            // install still has to add them.
            host.Execute("INSERT INTO mastergroups (GroupID, Name, Parents, Children) VALUES (1, 'Endpoint Protection', ',', ',21,'), (2, 'Protected Servers', ',12,', ',')");
            new GroupsManager(new List<string> { GroupExport }, "Endpoint Protection Searches", Global.Instance.AutomateDatabaseContext).Install();

            // ",21," gains "2," because ",2," is not a token of ",21,". A plain substring test for
            // "2" would have matched and skipped it.
            Assert.Equal(",21,2,", host.Scalar("SELECT Children FROM mastergroups WHERE GroupID = 1"));
            Assert.Equal(",12,1,", host.Scalar("SELECT Parents FROM mastergroups WHERE GroupID = 2"));
        }

        /// <summary>
        /// Row type for a list column: Codes is a List&lt;int&gt; held in a varchar column as
        /// comma-separated text.
        /// </summary>
        public class TaggedRow
        {
            [Key] public int Id { get; set; }
            public string Name { get; set; }
            public List<int> Codes { get; set; }
        }

        /// <summary>
        /// SelectOne below matches on this unique index over Name, Active and Seen, so the nullable
        /// bool and the date take part in the lookup.
        /// </summary>
        [UniqueIndex("Name", "Active", "Seen")]
        public class EditorRow
        {
            [Key] public int Id { get; set; }
            public string Name { get; set; }
            public bool? Active { get; set; }
            public DateTime Seen { get; set; }
            [NotMapped] public string Shown { get; set; }
            public List<ClientSites> Sites { get; set; }
        }

        [Fact]
        public void DatabaseEditorStoresFindsAndDeletesRowsByTheValuesGiven()
        {
            var host = Lab.Reset();
            host.Execute("CREATE TABLE editor_rows (Id int AUTO_INCREMENT PRIMARY KEY, Name varchar(60) NULL, Codes varchar(60) NULL, Active tinyint(1) NULL, Seen datetime NULL)");
            // The expected "1,2,1" shows that the list keeps its order and its duplicates, and
            // that the name is stored exactly as given.
            new DatabaseEditor("editor_rows", typeof(TaggedRow), host, null).Insert(new TaggedRow { Name = "Notes on AES_ENCRYPT", Codes = new List<int> { 1, 2, 1 } });
            Assert.Equal("Notes on AES_ENCRYPT 1,2,1", string.Join(" ", host.Rows("SELECT Name, Codes FROM editor_rows").Rows[0].ItemArray));

            var editor = new DatabaseEditor("editor_rows", typeof(EditorRow), host, null);
            var january = new DateTime(2026, 1, 1);
            var february = new DateTime(2026, 2, 2);
            // Rows one and three share Name and Seen and leave Active null. Only row two has
            // Active true and the later date, so the lookup must use all three index fields to
            // return it.
            editor.Insert(new EditorRow { Name = "b", Seen = january });
            editor.Insert(new EditorRow { Name = "b", Active = true, Seen = february });
            editor.Insert(new EditorRow { Name = "b", Seen = january });
            // Every field of the unique index is matched, the bool and the date included.
            Assert.Equal(february, ((EditorRow)editor.SelectOne(new EditorRow { Name = "b", Active = true, Seen = february })).Seen);

            // An empty id list must delete nothing; the count checked below still includes every
            // row.
            editor.DeleteIn("Id", new List<object>());
            editor.Delete(new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("Name", "b"), new KeyValuePair<string, object>("Active", true) });
            // Four rows were inserted, one TaggedRow and three EditorRows. Deleting Name "b" with
            // Active true removes only the second EditorRow, leaving 3.
            Assert.Equal("3", host.Scalar("SELECT COUNT(*) FROM editor_rows"));

            editor.RemoveDuplicates("Name");
            // The two remaining "b" rows collapse into one while the differently named row stays,
            // giving 2.
            Assert.Equal("2", host.Scalar("SELECT COUNT(*) FROM editor_rows"));
        }

        [Fact]
        public void DatabaseCreatorKeepsTheColumnChangesCollectedBeforeAFailingColumn()
        {
            var host = Lab.Reset();
            // The existing table holds Name as varchar(10). The definition widens it to
            // varchar(40), then gives Flag a null attribute of "1" instead of "true".
            host.Execute("CREATE TABLE t_grow (Name varchar(10) NULL, Flag int(11) NULL)");
            new DatabaseCreator(@"<Database prefix=""t_""><Table name=""grow""><Column name=""Name"" type=""varchar(40)"" null=""true"" />" +
                                @"<Column name=""Flag"" type=""int(11)"" null=""1"" /></Table></Database>", host).CreateDatabase();

            // The Name change, collected before the Flag column, must still have been applied.
            Assert.Equal("varchar(40)", host.Scalar("SELECT COLUMN_TYPE FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = 't_grow' AND COLUMN_NAME = 'Name'"));
        }

        [Fact]
        public void ServerTimeIsReadUnderAnyCulture()
        {
            Lab.Reset();
            var culture = Thread.CurrentThread.CurrentCulture;
            // Thai culture uses the Buddhist calendar by default. A date parsed or formatted with
            // the current culture would therefore land hundreds of years off and fall outside the
            // one-minute window.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                Assert.InRange(Global.Instance.AutomateDatabaseContext.GetServerDatetime(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
            finally
            {
                // Restored in finally because the culture belongs to the test thread, which other
                // tests may reuse.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LoggersRecordWebFailuresWithoutAResponseAndFillTheErrorRecord()
        {
            var host = Lab.Reset();
            // A fresh mark tells this run's lines apart from anything already in the shared log
            // file.
            var mark = Guid.NewGuid().ToString("N");
            // A WebException built from only a message and a status has no Response, and both
            // loggers must handle that.
            new RaLogger().LogWebException(new WebException("core " + mark, WebExceptionStatus.Timeout));
            new Logger().LogWebException(new WebException("framework " + mark, WebExceptionStatus.ConnectFailure));
            // Both loggers are expected to append to the same error file in the same folder.
            var errors = File.ReadAllText(Path.Combine(new Logger().FolderPath, "DorroZoError.log"));
            Assert.Contains("core " + mark, errors);
            Assert.Contains("framework " + mark, errors);

            host.Execute("CREATE TABLE logger_errors (UtcDate varchar(40), FullVersion varchar(20), MajorRelease int, MinorRelease int, MaintenanceRelease int, BuildRelease int, " +
                         "Class varchar(100), StackTrace text, ErrorId int, Message text, InnerException text)");
            // This logger writes the error through the row editor into logger_errors, filling the
            // columns of the LoggerError record.
            new Logger(new DatabaseEditor("logger_errors", typeof(LoggerError), host, null)).Error(new Exception(mark));
            var version = typeof(Logger).Assembly.GetName().Version;
            // FullVersion and MajorRelease come from the Logger assembly's version, and Class
            // names the calling test class.
            Assert.Equal($"{version} {version.Major} FrameworkTests {mark}",
                string.Join(" ", host.Rows("SELECT FullVersion, MajorRelease, Class, Message FROM logger_errors").Rows[0].ItemArray));
        }

        [Fact]
        public void SearchesManagerMovesAnExistingSearchIntoItsFolder()
        {
            var host = Lab.Reset();
            // A search with this name already exists, with folder id 0.
            host.Execute("INSERT INTO sensorchecks (Name, FolderID) VALUES ('Stale Agents', 0)");
            var search = new AutomateSearch { SearchFolderName = "Antivirus Software" };
            search.Model.Name = "Stale Agents";
            search.Model.SQL = "SELECT ComputerID FROM computers";
            // Install(false) is expected to reuse the existing row rather than add one.
            new SearchesManager(new List<AutomateSearch> { search }, Global.Instance.AutomateDatabaseContext).Install(false);

            Assert.Equal("1", host.Scalar("SELECT COUNT(*) FROM sensorchecks"));
            Assert.Equal(host.Scalar("SELECT FolderID FROM searchfolders WHERE Name = 'Antivirus Software'"), host.Scalar("SELECT FolderID FROM sensorchecks"));
            // The existing row only changes folder; its SQL stays empty instead of taking the
            // model's query.
            Assert.Equal("", host.Scalar("SELECT IFNULL(`SQL`, '') FROM sensorchecks"));
        }

        [Fact]
        public void BothPluginLoggersWriteTheSharedLogFilesFromTwoThreadsAtOnce()
        {
            var mark = Guid.NewGuid().ToString("N");
            // An unlimited file size keeps either log from rolling over mid-test, so every line
            // stays in one file.
            var framework = new Logger { MaxFileSizeBytes = long.MaxValue };
            var core = new RaLogger { MaxFileSizeBytes = long.MaxValue };
            Task.WaitAll(
                Task.Run(() => { for (var i = 0; i < 500; i++) framework.Info(mark); }),
                Task.Run(() => { for (var i = 0; i < 500; i++) core.Info(mark); }));

            Assert.Equal(framework.FolderPath, core.FolderPath);
            var text = File.ReadAllText(Path.Combine(core.FolderPath, "DorroZoInfo.log"));
            // Both loggers write to the same folder, so all 500 lines from each must appear as
            // separate lines. A lost or merged write would change the count of 1000.
            Assert.Equal(1000, text.Split('\n').Count(line => line.Contains(mark)));
        }
    }
}
