// Stand-in for the monitoring host: the host's database access (IDatabaseAccess) on its MySQL
// database `labtech`, here MariaDB through MySqlConnector.
using System;
using System.Collections;
using System.Data;
using LabTech.Interfaces;
using MySqlConnector;

namespace AutomateHost
{
    public class HostDatabase : IDatabaseAccess
    {
        public const string DefaultConnectionString =
            "Server=127.0.0.1;Port=3306;Database=labtech;User ID=labtech;Password=labtech-pass;SslMode=None;AllowUserVariables=True;ConvertZeroDateTime=True;GuidFormat=None;TreatTinyAsBoolean=False";

        public HostDatabase(string connectionString = null)
        {
            ConnectionString = connectionString ?? Environment.GetEnvironmentVariable("LABTECH_DB") ?? DefaultConnectionString;
        }

        public string ConnectionString { get; }

        public DataSet ParameterizedQuery(IParameterizedQuery q)
        {
            using (var connection = Open())
            using (var command = Command(connection, q))
            using (var adapter = new MySqlDataAdapter(command))
            {
                var dataSet = new DataSet();
                adapter.Fill(dataSet);
                if (dataSet.Tables.Count == 0) dataSet.Tables.Add();
                return dataSet;
            }
        }

        public int ParameterizedNonQuery(IParameterizedQuery q)
        {
            using (var connection = Open())
            using (var command = Command(connection, q))
            {
                return command.ExecuteNonQuery();
            }
        }

        public string ParameterizedScalarQuery(IParameterizedQuery q)
        {
            using (var connection = Open())
            using (var command = Command(connection, q))
            {
                var value = command.ExecuteScalar();
                return value == null || value is DBNull ? "" : Convert.ToString(value);
            }
        }

        /// <summary>The first column of every row, as text.</summary>
        public ArrayList GetValues(string sql)
        {
            var values = new ArrayList();
            foreach (DataRow row in ParameterizedQuery(new ParameterizedQuery { Query = sql }).Tables[0].Rows)
            {
                values.Add(Convert.ToString(row[0]));
            }
            return values;
        }

        /// <summary>Queues a command for a computer's agent, as the host does.</summary>
        public void SendCommand(int computerId, int command, string parameters)
        {
            ParameterizedNonQuery(new ParameterizedQuery
            {
                Query = "INSERT INTO `commands` (`ComputerID`, `Command`, `Parameters`) VALUES (@ComputerID, @Command, @Parameters)",
                Parameters =
                {
                    new QueryParameter("@ComputerID", computerId.ToString()),
                    new QueryParameter("@Command", command.ToString()),
                    new QueryParameter("@Parameters", parameters ?? "")
                }
            });
        }

        private MySqlConnection Open()
        {
            var connection = new MySqlConnection(ConnectionString);
            connection.Open();
            return connection;
        }

        private static MySqlCommand Command(MySqlConnection connection, IParameterizedQuery q)
        {
            var command = new MySqlCommand(q.Query, connection);
            foreach (var parameter in q.Parameters ?? new System.Collections.Generic.List<IQueryParameter>())
            {
                command.Parameters.AddWithValue(parameter.Name, (object)parameter.Data ?? DBNull.Value);
            }
            return command;
        }
    }
}
