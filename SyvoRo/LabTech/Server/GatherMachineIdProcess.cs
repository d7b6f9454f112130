/*
 * Takes the machine ID that endpoints report under the "MachineId" key and writes it to the
 * SkyStatus and GSM computer-data tables, or clears the IDs there when the collection has no keys.
 * Initialize must run first, because it publishes the database access on the shared Global
 * instance, and every method below uses that instance's database context and logger.
 * ProcessGatheredData picks SaveMachineId or DeleteMachineId and turns their boolean result into a
 * status string. Both helpers log exceptions and return false instead of throwing.
 */
using Properties = DorroZo.Properties;
using System;
using System.Collections.Specialized;
using System.Linq;
using LabTech.Interfaces;
using SyvoRo.Core;
using Global = DorroZo.Core.Global;

namespace SyvoRo.LabTech.Server
{
    /// <summary>
    /// Server side: saves the machine ID an endpoint reports, or clears it when the endpoint sends
    /// no data.
    /// </summary>
    public class GatherMachineIdProcess : IGatherProcess
    {
        private IASPHost _host;
        private IDatabaseAccess _db;

        public void Initialize(IASPHost host)
        {
            _host = host;
            // The cast throws if the host does not implement IDatabaseAccess, and then
            // Global.Instance.Host is never set.
            _db = (IDatabaseAccess)_host;
            Global.Instance.Host = _db;
            Global.Instance.Logger.Info("Initialized GatherMachineIdProcess");
        }

        public void Decommision()
        {
            // Only this reference is released; _db and Global.Instance.Host still hold the
            // database access.
            _host = null;
        }

        /// <summary>
        /// This overload does the real work, while the two-argument overload only returns a fixed
        /// message; internalUseOnly is neither read nor set.
        /// </summary>
        public string ProcessGatheredData(int computerId, NameValueCollection data, ref object internalUseOnly)
        {
            try
            {
                // If data is null, the indexer on the next line throws, and the catch turns that
                // into the "Nothing happened" result.
                Global.Instance.Logger.Info(computerId.ToString());
                Global.Instance.Logger.Info(data["MachineId"]);
                // When no keys arrive, the stored IDs are cleared on the next line.
                if (data.HasKeys())
                {
                    // Keys with an empty ID still report success without saving anything.
                    if (!string.IsNullOrEmpty(data["MachineId"]) && !SaveMachineId(computerId, data["MachineId"]))
                        return "Nothing happened on Gather Machine ID";
                    // Reached when the save returned true or when MachineId was null or empty; for
                    // example {"MachineId":"a:::b:::b"} saved without error returns this text.
                    return "successfully saved the machineid";
                }
                // Reached only when HasKeys is false; a failed delete gives the same message as a
                // failed save.
                if (!DeleteMachineId(computerId)) return "Nothing happened on Gather Machine ID";
                return "Deleted previous installations Machine ID";
            }
            catch (Exception e)
            {
                Global.Instance.Logger.Error(e);
            }

            // Reached only after an exception thrown in this method.
            return "Nothing happened on Gather Machine ID";
        }

        /// <summary>
        /// Clears the IDs in both tables, creating the rows when they are missing, so the server
        /// later asks the agent again.
        /// </summary>
        private bool DeleteMachineId(int computerId)
        {
            try
            {
                // When no row matches, a fresh object is used, so the method still writes a row
                // with null IDs instead of failing.
                var dataSkyStatus =
                    (ComputerDataSkyStatus)
                        Global.Instance.AutomateDatabaseContext
                            .Table(typeof(ComputerDataSkyStatus))
                            .SelectOne(computerId, "ComputerID")
                    ?? new ComputerDataSkyStatus();

                var dataGsm =
                    (ComputerDataGsm)
                        Global.Instance.AutomateDatabaseContext
                            .Table(typeof(ComputerDataGsm))
                            .SelectOne(computerId, "ComputerID")
                    ?? new ComputerDataGsm();

                // ComputerID is set even on rows that were found, so that freshly built objects
                // carry the key.
                dataSkyStatus.ComputerID = computerId;
                dataSkyStatus.MachineId = null;
                dataGsm.ComputerID = computerId;
                dataGsm.MachineId = null;
                // Only the GSM row carries an endpoint ID, and it is cleared with the machine ID.
                dataGsm.EndpointId = null;
                // SkyStatus is written first; an exception from either write goes to the catch,
                // and the method returns false.
                Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerDataSkyStatus))
                    .Insert(dataSkyStatus, true);
                Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerDataGsm)).Insert(dataGsm, true);
                Global.Instance.Logger.Info($"Removing Machine ID for Computer ID: {computerId}");
                return true;
            }
            catch (Exception e)
            {
                Global.Instance.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Always updates the SkyStatus row; the GSM row is updated only when the computer's GSM
        /// status matches the configured code.
        /// </summary>
        private bool SaveMachineId(int computerId, string machineId)
        {
            try
            {
                Global.Instance.Logger.Debug($"Querying SkyStatus for Computer ID: {computerId}");

                // Unlike DeleteMachineId, this lookup uses a WHERE clause built from the integer
                // computerId. FirstOrDefault takes the first match, and a null result falls back
                // to a new object.
                var dataSkyStatus =
                    (ComputerDataSkyStatus)
                        Global.Instance.AutomateDatabaseContext
                            .Table(typeof(ComputerDataSkyStatus))
                            .SelectAll($"WHERE ComputerID={computerId}").FirstOrDefault()
                    ?? new ComputerDataSkyStatus();

                dataSkyStatus.MachineId = machineId;
                dataSkyStatus.ComputerID = computerId;

                Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerDataSkyStatus))
                    .Insert(dataSkyStatus, true);
                Global.Instance.Logger.Debug($"Saving Machine ID: {machineId} for Computer ID: {computerId}");

                Global.Instance.Logger.Debug($"Querying SkyStatus for Computer ID: {computerId}");
                Global.Instance.Logger.Debug($"Querying GsmStatus for Computer ID: {computerId}");

                // A computer with no GSM status row has no GSM row to update.
                if (((ComputerGsmStatus)Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerGsmStatus))
                        .SelectOne(computerId, "ComputerID"))?.GsmStatus == Properties.Resources.GsmCode)
                {
                    // Reached only when the GSM status equals the configured GsmCode; otherwise
                    // the GSM row keeps its old ID and the method still returns true.
                    Global.Instance.Logger.Debug($"Querying Gsm for Computer ID: {computerId}");

                    var dataGsm =
                        (ComputerDataGsm)
                            Global.Instance.AutomateDatabaseContext
                                .Table(typeof(ComputerDataGsm))
                                .SelectAll($"WHERE ComputerID={computerId}").FirstOrDefault()
                        ?? new ComputerDataGsm();

                    // EndpointId is left as it is here, whereas DeleteMachineId sets it to null.
                    dataGsm.MachineId = machineId;
                    dataGsm.ComputerID = computerId;

                    Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerDataGsm))
                        .Insert(dataGsm, true);
                }

                Global.Instance.Logger.Info($"Saved Machine ID: {machineId} for Computer ID: {computerId}");
                return true;
            }
            catch (Exception e)
            {
                Global.Instance.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Returns a fixed message and touches neither data nor the database.
        /// </summary>
        public string ProcessGatheredData(int computerId, NameValueCollection data)
        {
            return "wrong gather data function";
        }

        public string Name => Properties.Resources.PluginName + " - Get Belnetia Machine Id Gather Process";

        /// <summary>
        /// Reads the same resource value that the endpoint-side GatherMachineId uses for its
        /// ConfigurationNumber.
        /// </summary>
        public int ConfigurationNumber => Convert.ToInt32(
            Properties.Resources.GetBelnetiaMachineIdGatherProcessConfigurationNumber);
    }
}
