using System.Data;
using System.IO;
using AutomateHost;
using DorroZo.Core;
using LabTech.Interfaces;
using MySqlConnector;
using Xunit;

namespace DorroZo.Tests
{
    /// <summary>
    /// Test helper: an empty host database `labtech` (host tables only) and the plug-in's Global
    /// pointed at it, as the host's server start does.
    /// </summary>
    public static class LabDatabase
    {
        public static ServerHost Reset()
        {
            var database = new HostDatabase();
            var builder = new MySqlConnectionStringBuilder(database.ConnectionString) { Database = "" };
            using (var connection = new MySqlConnection(builder.ConnectionString))
            {
                connection.Open();
                new MySqlCommand("DROP DATABASE IF EXISTS labtech; CREATE DATABASE labtech CHARACTER SET utf8mb4; USE labtech;" +
                                 File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(LabDatabase).Assembly.Location), "labtech.sql")),
                    connection).ExecuteNonQuery();
            }
            var host = new ServerHost(database);
            Global.Instance.Host = host;
            Global.Instance.AutomateDatabaseContext = null;
            Assert.NotNull(Global.Instance.AutomateDatabaseContext);
            return host;
        }

        public static DataTable Rows(this IDatabaseAccess host, string sql)
        {
            return host.ParameterizedQuery(new ParameterizedQuery { Query = sql }).Tables[0];
        }

        public static string Scalar(this IDatabaseAccess host, string sql)
        {
            return host.ParameterizedScalarQuery(new ParameterizedQuery { Query = sql });
        }

        public static void Execute(this IDatabaseAccess host, string sql)
        {
            host.ParameterizedNonQuery(new ParameterizedQuery { Query = sql });
        }
    }

    [CollectionDefinition("database", DisableParallelization = true)]
    public class DatabaseCollection
    {
    }
}
