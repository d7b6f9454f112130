// Stand-in for the host's SDK (LabTech.Interfaces): the host objects handed to plug-in classes.
using System.Collections;
using System.Collections.Specialized;

namespace LabTech.Interfaces
{
    public interface IControlCenter
    {
        ArrayList GetValues(string sql);
        void SendCommand(int computerId, int command, string parameters);
    }

    public interface IControlCenter2 : IControlCenter
    {
        int UserID { get; }
    }

    public interface IControlCenter5 : IControlCenter2
    {
    }

    public interface IASPHost
    {
    }

    public interface IServiceHost2
    {
    }

    public interface IServiceHost5 : IServiceHost2
    {
        void IGatherProcessSendData(NameValueCollection data, int configurationNumber);
    }

    public enum AuditActionLevel
    {
        None = 0,
        Low = 1,
        Medium = 2,
        High = 3
    }
}
