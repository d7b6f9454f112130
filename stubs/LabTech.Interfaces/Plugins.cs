// Stand-in for the host's SDK (LabTech.Interfaces): the interfaces the host loads plug-in classes by.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Forms;

namespace LabTech.Interfaces
{
    public interface IPlugin
    {
        bool IsCompatible(IControlCenter host);
        bool Install(IControlCenter host);
        bool Remove(IControlCenter host);
        bool IsLicensed(IControlCenter host);
        string Name { get; }
        string Author { get; }
        int Version { get; }
        string About { get; }
        string hMD5 { get; set; }
        string Filename { get; set; }
    }

    public interface ISync2
    {
        void Initialize(IControlCenter host);
        void Decommision();
        void Syncronize();
        string Name { get; }
    }

    public interface IPermissions
    {
        void Initialize(IControlCenter host);
        void Decommision();
        Hashtable GetPermissionSet(int userId, bool isSuperAdmin, string userClasses);
        string Name { get; }
    }

    public interface ITabs
    {
        void Initialize(IControlCenter host);
        void Decommision();
        TabPage ClientInit(int clientId);
        void ClientClose(int clientId);
        TabPage LocationInit(int locationId);
        void LocationClose(int locationId);
        TabPage ComputerInit(int computerId);
        void ComputerClose(int computerId);
        TabPage TicketInit(int ticketId);
        void TicketClose(int ticketId);
        TabPage DeviceInit(int deviceId);
        void DeviceClose(int deviceId);
        TabPage GroupInit(int groupId);
        void GroupClose(int groupId);
        TabPage ConfigInit();
        void ConfigClose();
        TabPage SearchInit();
        void SearchClose();
        TabPage AlertsInit();
        void AlertsClose();
        TabPage MonitorsInit();
        void MonitorsClose();
        string Name { get; }
    }

    public interface IGather
    {
        void Initialize(IServiceHost2 host);
        void Decommision();
        NameValueCollection GatherData(NameValueCollection data);
        void ProcessReturn(string data);
        string Name { get; }
        int ConfigurationNumber { get; }
        int InventorySection { get; }
    }

    public interface IGatherProcess
    {
        void Initialize(IASPHost host);
        void Decommision();
        string ProcessGatheredData(int computerId, NameValueCollection data, ref object state);
        string ProcessGatheredData(int computerId, NameValueCollection data);
        string Name { get; }
        int ConfigurationNumber { get; }
    }

    public interface ISvcCommand
    {
        void Initialize(IServiceHost2 host);
        void Decommision();
        string ExecuteCommand(string parameters, ref int errorLevel);
        object MessageFromTray(int id, object data);
        string Name { get; }
        int CommandNumber { get; }
    }
}

namespace LabTech.Extensions
{
    /// <summary>Stand-in: the host SDK's extension namespace, which the plug-in imports but takes no member from.</summary>
    public static class ExtensionsNamespace
    {
    }
}
