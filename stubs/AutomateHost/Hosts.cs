// Stand-in for the monitoring host: the host objects it hands to the plug-in's classes. The server
// and Control Center host is one object (database access, commands, the signed-in user); the
// agent host delivers gathered data to the server-side gather process of the same number.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using LabTech.Interfaces;

namespace AutomateHost
{
    public class ServerHost : IControlCenter5, IDatabaseAccess, IASPHost
    {
        private readonly HostDatabase _database;

        public ServerHost(HostDatabase database, int userId = 0)
        {
            _database = database;
            UserID = userId;
        }

        public int UserID { get; }

        public ArrayList GetValues(string sql) => _database.GetValues(sql);

        public void SendCommand(int computerId, int command, string parameters) => _database.SendCommand(computerId, command, parameters);

        public DataSet ParameterizedQuery(IParameterizedQuery q) => _database.ParameterizedQuery(q);

        public int ParameterizedNonQuery(IParameterizedQuery q) => _database.ParameterizedNonQuery(q);

        public string ParameterizedScalarQuery(IParameterizedQuery q) => _database.ParameterizedScalarQuery(q);
    }

    public class AgentHost : IServiceHost5
    {
        private readonly int _computerId;
        private readonly IEnumerable<IGatherProcess> _processes;

        public AgentHost(int computerId, IEnumerable<IGatherProcess> processes)
        {
            _computerId = computerId;
            _processes = processes;
        }

        public List<string> Results { get; } = new List<string>();

        /// <summary>Hands gathered data to the server-side process with the same configuration number.</summary>
        public void IGatherProcessSendData(NameValueCollection data, int configurationNumber)
        {
            foreach (var process in _processes.Where(p => p.ConfigurationNumber == configurationNumber))
            {
                object state = null;
                Results.Add(process.Name + ": " + process.ProcessGatheredData(_computerId, data, ref state));
            }
        }
    }
}
