/*
 * Pulls site, endpoint, GSM and DNS data from the Belnetia service and writes it into the local
 * database tables read through Global.Instance.AutomateDatabaseContext. CacheAll is the full pass:
 * it refreshes the site list, syncs each active client site, then DNS statuses and computers with
 * no SkyStatus row, and finally stamps the settings row. Endpoints are tied to local computers
 * through _computersByMachineId, a lower-cased MachineId map that CacheSite rebuilds. CacheDns
 * reads that map, so a site sync has to run first. Failures are logged, and most of them also set
 * the global sync error flag instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZo.Api.Models;
using DorroZo.Core;
using DorroZo.Database.Models;
using ComputerSettings = SyvoRo.Core.ComputerSettings;


namespace DorroZo.Api
{
    public class CacheData
    {
        /// <summary>
        /// Keys are lower-cased MachineIds; lookups lower-case the incoming id too, so matching
        /// ignores case. The field stays null until UpdateMachineIdComputerIdMap runs.
        /// </summary>
        private IDictionary<string, ComputersWithSiteKeycode> _computersByMachineId; //<MachineId, computer>

        /// <summary>
        /// Leaves _computersByMachineId null; CacheDns and ComputerFoundInCurrentSite throw until a
        /// CacheSite or UpdateMachineIdComputerIdMap call fills it.
        /// </summary>
        public CacheData()
        {
        }
        
        
        /// <summary>
        /// Runs the whole sync in order. CacheSites refreshes the site tables and deactivations
        /// before the per-site loop. CacheDns comes after the loop because it reads the map left by
        /// the last CacheSite call.
        /// </summary>
        public void CacheAll()
        {
            try
            {
                // With no usable credentials nothing is fetched and the settings row is not
                // stamped, so LastSyncUtc keeps its old value.
                if (!Global.Instance.ApiErrorContext.CanAuth())
                {
                    Global.Instance.Logger.Info("Credentials not valid - cannot cache all");
                    return;
                }


                Global.Instance.Logger.Info("Credentials available");


                CacheSites();

                //cache site data
                var sites = Global.Instance.AutomateDatabaseContext.Table(typeof(ClientSites)).SelectAll().Cast<ClientSites>().Where(s => !s.Deactivated);

                

                foreach (var site in sites)
                {
                    // CacheSite catches its own errors and records them through the sync error
                    // flag, so one failing site does not stop the loop.
                    CacheSite(site);
                }

                CacheDns();

                //catching for unmodified computers after endpoints updates
                CacheUnmodifiedComputers();

                // Reloads settings row 1 before changing it, so the write-back keeps the row's
                // other stored fields current. It is reached only when every earlier step returned
                // normally.
                Global.Instance.ApplicationSettings = Global.Instance.AutomateDatabaseContext.Table(typeof(Settings)).SelectOne(1, "id", false);
                Global.Instance.ApplicationSettings.LastSyncUtc = DateTime.UtcNow.ToString();
                Global.Instance.ApplicationSettings.LastSyncError = false;
                Global.Instance.AutomateDatabaseContext.Table(typeof(Settings)).Insert(Global.Instance.ApplicationSettings, true);

            }
            catch (Exception e)
            {
                // Any exception escaping the steps above marks the sync as failed. LastSyncUtc is
                // left untouched so the next run starts from the earlier point.
                Global.Instance.SetSyncError();
                Global.Instance.Logger.Error(e);
            }

            

        }

        /// <summary>
        /// Stores up to seven one-day DNS summary windows, going back from the start of the current
        /// UTC day. It then removes summaries older than eight days.
        /// </summary>
        public void CacheDnsSummaries()
        {
            try
            {
                if (!Global.Instance.ApiErrorContext.CanAuth())
                {
                    Global.Instance.Logger.Info("Credentials not valid - cannot cache DNS Summaries");
                    return;
                }



                Global.Instance.Logger.Info("Caching DNS");

                // True only for the first pass, which anchors the first window; each later pass
                // reuses the previous window's start as its end.
                var calculateStartEndTimes = true;
                var historicDate = DateTime.MinValue;
                var endDateTime = DateTime.MinValue;
                var sites = Global.Instance.AutomateDatabaseContext.Table(typeof(ClientSites)).SelectAll().Cast<ClientSites>().Where(s => !s.Deactivated);

                for (var i = 1; i <= 7; i++)
                {
                    if (calculateStartEndTimes)
                    {
                        calculateStartEndTimes = false;
                        // Takes away the current hour, minute and second, so the first window ends
                        // at the start of today in UTC. For example, 14:25:37 becomes 00:00:00 of
                        // the same day, and fractions of a second remain.
                        endDateTime = DateTime.UtcNow.AddHours(-DateTime.UtcNow.Hour).AddMinutes(-DateTime.UtcNow.Minute)
                            .AddSeconds(-DateTime.UtcNow.Second);
                    }
                    else
                    {
                        endDateTime = historicDate;
                    }

                    // Each window is exactly one day. On pass 1 it runs from yesterday 00:00 to
                    // today 00:00; on pass 2 it runs from the day before yesterday to yesterday,
                    // and so on up to pass 7.
                    historicDate = endDateTime.Subtract(new TimeSpan(1, 0, 0, 0));

                    var summaryResponse = Global.Instance.BelnetiaService.GetBelnetiaDnsSummary(historicDate, endDateTime);

                    if (summaryResponse?.Sites != null)
                    {
                        Global.Instance.Logger.Info($"{summaryResponse.Sites?.Count} incoming dns summaries");

                        foreach (var summary in summaryResponse.Sites)
                        {
                            // Only summaries for local sites that are not deactivated are stored;
                            // summaries for other site ids are dropped.
                            if (sites.Any(s => s.SiteId == summary.SiteId))
                            {
                                // Recency is 1 for the newest day and 7 for the oldest.
                                // RecordedDate comes from the response's StartDate, not from the
                                // requested window.
                                summary.Recency = i;
                                summary.RecordedDate = summaryResponse.StartDate.ToString("yyyy-MM-dd");

                                Global.Instance.AutomateDatabaseContext.Table(typeof(DnsSiteSummary)).Insert(summary, true);
                            }

                        }

                        //delete DNS summaries older than 8 days
                        var endDate = DateTime.UtcNow.AddDays(-8);
                        // Removes rows whose RecordedDate falls on a day before today minus eight
                        // days. The cleanup runs after every response that carries sites, so it
                        // may run up to seven times per call.
                        var idsToDelete = Global.Instance.AutomateDatabaseContext.Table(typeof(DnsSiteSummary))
                            .SelectAll("Where DATEDIFF(DATE(\"" + endDate.ToString("yyyy-MM-dd") + "\"),DATE(RecordedDate)) > 0").Select(x => x.Id);

                        if (idsToDelete.Any())
                        {   
                           Global.Instance.AutomateDatabaseContext.Table(typeof(DnsSiteSummary)).DeleteIn("Id", idsToDelete.ToList());
                        }
                        
                    }

                }
                
            }

            catch (Exception e)
            {
                Global.Instance.Logger.Error(e);
            }
        }
        
        /// <summary>
        /// Fetches DNS endpoint statuses for the parent keycode and saves those whose machine id is
        /// in _computersByMachineId, stamped with the local ComputerID.
        /// </summary>
        public void CacheDns()
        {
            try
            {
                // Returns without logging when credentials fail or when no OverviewDnsCounts row
                // has DnsEnabled set, so DNS is fetched only if some site uses it.
                if (!Global.Instance.ApiErrorContext.CanAuth() || !Global.Instance.AutomateDatabaseContext.Table(typeof(OverviewDnsCounts)).SelectAll("WHERE DnsEnabled = '1'").Cast<OverviewDnsCounts>().Any())
                {
                    return;
                }

                // Also refreshes Global.Instance.ApiSettings. GrantAccessToSites later reads
                // UserEmail from it.
                Global.Instance.ApiSettings = Global.Instance.AutomateDatabaseContext.Table(typeof(PartnerSettings)).SelectOne(1, "id", false);
                Global.Instance.Logger.Debug("Starting dns cache for " + Global.Instance.ApiSettings.ParentGsmKeyCode);
                Global.Instance.ApplicationSettings = Global.Instance.AutomateDatabaseContext.Table(typeof(Settings)).SelectOne(1, "id", false);
                Global.Instance.Logger.Debug("last sync " + Global.Instance.ApplicationSettings.LastSyncUtc);

                var lastSync = DateTime.MinValue;
                // If LastSyncUtc does not parse (no sync yet), every status is asked for: from the
                // earliest time that the hour taken off here and the day taken off by the service
                // leave valid.
                if (DateTime.TryParse(Global.Instance.ApplicationSettings.LastSyncUtc, out lastSync))
                {
                    lastSync = Convert.ToDateTime(Global.Instance.ApplicationSettings.LastSyncUtc);
                }
                else
                {
                    lastSync = DateTime.MinValue.AddDays(1).AddHours(1);
                }

                // Asks for statuses changed since one hour before the last sync. The overlap means
                // records near the boundary are fetched again and written a second time.
                var dnsEndpointStatuses = Global.Instance.BelnetiaService.GetBelnetiaDnsEndpointsStatus(
                    Global.Instance.ApiSettings.ParentGsmKeyCode, lastSync.Subtract(new TimeSpan(1, 0, 0)));


                Global.Instance.Logger.Debug($"dns status endpoints: {dnsEndpointStatuses.Count}");


                foreach (var dnsEndpointStatus in dnsEndpointStatuses)
                {
                    ComputersWithSiteKeycode computer;
                    // The map may hold computers from any site, because
                    // GetMachineIdComputerIdDictionary loads every row. Statuses for unknown
                    // machines are skipped.
                    if (_computersByMachineId.TryGetValue(dnsEndpointStatus.MachineID.ToLower(), out computer))
                    {
                        dnsEndpointStatus.ComputerID = computer.ComputerID;
                        Global.Instance.AutomateDatabaseContext.Table(typeof(DnsEndpointStatus))
                            .Insert(dnsEndpointStatus, true);
                    }
                    
                }
                
            }
            catch (Exception e)
            {
                Global.Instance.Logger.Error(e);
            }
        }

        /// <summary>
        /// Returns the mapped computer only if its SiteKeycode equals the site's SiteKeyCode;
        /// returns null when the id is unknown or belongs to another site.
        /// </summary>
        public ComputersWithSiteKeycode ComputerFoundInCurrentSite(ClientSites site, string machineId)
        {
            ComputersWithSiteKeycode computer;
            if (_computersByMachineId.TryGetValue(machineId.ToLower(), out computer))
            {
                if (computer.SiteKeycode == site.SiteKeyCode)
                {
                    return computer;
                }
            }

            
            return null;
        }

        /// <summary>
        /// Syncs one site in two stages, SkyStatus and then GSM. Each stage has its own catch, so a
        /// SkyStatus failure does not stop the GSM stage. Failures set the local error flag, and
        /// the finally block uses it to set or clear the global sync error.
        /// </summary>
        public void CacheSite(ClientSites site, bool enableModifiedSince = true)
        {
            var error = false;

            try
            {
                if (!Global.Instance.ApiErrorContext.CanAuth())
                {
                    // Even this early return runs the finally block. The site's ClientSettings
                    // rows are still stamped, and ClearSyncError is called because error is still
                    // false.
                    return;
                }

                Global.Instance.Logger.Info($"Sync: {site.SiteKeyCode}, modifiedSince {enableModifiedSince} ");
                // Rebuilds the machine-id map before any lookup, so computers added since the
                // previous site are found.
                UpdateMachineIdComputerIdMap(site.SiteKeyCode);

                IList<ComputerDataSkyStatus> skyStatusEndpoints;

                try
                {
                    Global.Instance.Logger.Debug("getting SkyStatus data for site: " + site.SiteId);
                    var lastSync = DateTime.MinValue;
                    // If site.LastSync does not parse, TryParse leaves lastSync at
                    // DateTime.MinValue, which asks for every endpoint just like a full resync.
                    DateTime.TryParse(site.LastSync, out lastSync);
                    Global.Instance.Logger.Debug($"Last sync: {lastSync:yyyy-MM-ddTHH:mm:ss.fffZ}");

                    if (enableModifiedSince == false)
                    {
                        lastSync = DateTime.MinValue;
                    }
                    
                    skyStatusEndpoints =
                        Global.Instance.BelnetiaService.GetBelnetiaSkyStatusEndpointsForSite(site.SiteKeyCode, lastSync);


                    try
                    {

                        foreach (var skyStatusEndpoint in skyStatusEndpoints)
                        {

                            // An endpoint is linked only when its machine id maps to a computer in
                            // this same site; other endpoints are just logged.
                            var computer = ComputerFoundInCurrentSite(site, skyStatusEndpoint.MachineId);
                            if (computer != null)
                            {
                                Global.Instance.Logger.Debug($"Found SkyStatus machine id: {skyStatusEndpoint.MachineId.ToLower()} with computerID: {computer.ComputerID}");
                                Global.Instance.Logger.Info($"SkyStatus StatusRefreshTime: {skyStatusEndpoint.StatusRefreshTime} ");
                                skyStatusEndpoint.ComputerID = computer.ComputerID;

                                Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerDataSkyStatus))
                                    .Insert(skyStatusEndpoint, true);

                                // Update Computer Settings; a computer without a settings row gets one
                                var computerSetting = Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerSettings))
                                    .SelectOne(computer.ComputerID, "ComputerID", false) ?? new ComputerSettings { ComputerID = computer.ComputerID };

                                // Deactivation reported by the service always wins. A computer is
                                // reactivated only when the service reports it active and the
                                // local row is still marked deactivated, so active rows are not
                                // rewritten.
                                if (skyStatusEndpoint.Deactivated)
                                {
                                    SetComputerActivation(computerSetting, false);

                                }

                                else if (computerSetting != null && computerSetting.Deactivated)
                                {
                                    SetComputerActivation(computerSetting, true);

                                }
                            }
                            else
                            {
                                Global.Instance.Logger.Debug(
                                    $"DID NOT find SkyStatus machine id: {skyStatusEndpoint.MachineId.ToLower()} in site: {site.SiteName}");
                            }
                            
                        }

                    }
                    catch (Exception e)
                    {
                        Global.Instance.Logger.Error(e, "Failed caching Sky Status endpoints data for site: " + site.SiteId);
                        
                        error = true;

                    }

                }
                catch (Exception e)
                {
                    Global.Instance.Logger.Error(e, "Failed caching SkyStatus");
                    error = true;
                    
                }



                try
                {
                    // The GSM stage needs a SiteId; sites without one get only the SkyStatus data.
                    if (!string.IsNullOrEmpty(site.SiteId))
                    {
                        Global.Instance.Logger.Debug("getting GSM data for site: " + site.SiteId);
                        var gsmEndpoints = Global.Instance.BelnetiaService.GetBelnetiaConsoleGsmEndpointsForSite(site.SiteId);

                        foreach (var gsmEndpoint in gsmEndpoints)
                        {
                            // Per-endpoint catch: one bad GSM record sets the error flag but the
                            // rest of the site's endpoints are still processed.
                            try
                            {

                                Global.Instance.Logger.Debug($"Looking for GSM License Key {gsmEndpoint.LicenseKey}, MachineId {gsmEndpoint.MachineId}");
                                var computer = ComputerFoundInCurrentSite(site, gsmEndpoint.MachineId);
                                if (computer != null)
                                {
                                    Global.Instance.Logger.Debug($"Found GSM machine id: {gsmEndpoint.MachineId.ToLower()} with computerID: {computer.ComputerID}");

                                    gsmEndpoint.ComputerID = computer.ComputerID;

                                    Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerDataGsm))
                                        .Insert(gsmEndpoint, true);

                                    // Update Computer Settings; a computer without a settings row gets one
                                    var computerSetting = Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerSettings))
                                        .SelectOne(computer.ComputerID, "ComputerID", false) ?? new ComputerSettings { ComputerID = computer.ComputerID };

                                    if (gsmEndpoint.Deactivated)
                                    {
                                        SetComputerActivation(computerSetting, false);

                                    }

                                    else if (computerSetting != null && computerSetting.Deactivated)
                                    {
                                        SetComputerActivation(computerSetting, true);

                                    }

                                }
                                else
                                {
                                    Global.Instance.Logger.Debug("DID NOT GSM find machine id: " + gsmEndpoint.MachineId.ToLower());
                                }

                            }
                            catch (Exception e)
                            {
                                Global.Instance.Logger.Error(e, "Failed caching GSM endpoints data for site: " + site.SiteId);
                                error = true;
                                
                            }


                        }

                    }

                }
                catch (Exception e)
                {

                    // This error code from the service means the site has no GSM endpoints.
                    // Returning here still runs the finally block, and error keeps whatever the
                    // SkyStatus stage set.
                    if ((e.InnerException != null) && (e.InnerException.Message.Contains("Error(LISTDEVICES0008)")))
                    {
                        return; // No endpoints found - exception can be ignored
                    }

                    Global.Instance.Logger.Error(e, "Failed caching GSM");
                    error = true;
                    
                }

            }

            catch (Exception e)
            {
                Global.Instance.Logger.Error(e, "Error caching site: " + site.SiteId + " ");
                error = true;
                
            }
            finally
            {
                try
                {
                    // Runs on every exit path, including failures, so the site's ClientSettings
                    // rows always get LastSync set to now and SyncNow reset. The keycode is
                    // escaped before it goes into the quoted WHERE value.
                    var clientSettings = Global.Instance.AutomateDatabaseContext.Table(typeof(ClientSettings)).SelectAll("WHERE SiteKeyCode = '" + EscapeSqlValue(site.SiteKeyCode) + "'").Cast<ClientSettings>();
                    foreach (var c in clientSettings)
                    {

                        c.LastSync = DateTime.UtcNow.ToString();
                        c.SyncNow = false;
                        Global.Instance.AutomateDatabaseContext.Table(typeof(ClientSettings)).Insert(c, true);
                        Global.Instance.Logger.Info($"Finished Client ID: {c.ClientID} with Site Keycode: {site.SiteKeyCode}");
                    }

                    // The global flag follows the latest site only: a clean site clears an error
                    // set by an earlier site in the same CacheAll loop.
                    if (error)
                    {
                        Global.Instance.SetSyncError();
                    }
                    else
                    {
                        Global.Instance.ClearSyncError();
                    }



                }
                catch (Exception e)
                {
                    Global.Instance.Logger.Error(e, $"Error finalizing client sync");
                }
            }

            

          
        }


        /// <summary>
        /// Deactivates computers listed for the site, but only those that also have an Installed
        /// row. A computer with no ComputerSettings row gets a new one built with its ComputerID.
        /// </summary>
        private void DeactivateAllComputersInSite(string siteId)
        {
           
            var installed = Global.Instance.AutomateDatabaseContext.Table(typeof(ComputersWithSiteId)).SelectAll("WHERE SiteId='" + EscapeSqlValue(siteId) + "'");

            foreach (var inst in installed)
            {
                var computerSetting = Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerSettings))
                    .SelectOne(inst.ComputerID, "ComputerID") ?? new ComputerSettings { ComputerID = inst.ComputerID };

                if (Global.Instance.AutomateDatabaseContext.Table(typeof(Installed)).SelectOne(inst.ComputerID, "ComputerID") != null)
                {
                    SetComputerActivation(computerSetting, false);

                }
            }
        }

        /// <summary>
        /// Deactivating forces AutoDeploy and AutomateScans to false. Activating leaves both as
        /// they are, so a computer with AutoDeploy false stays false after reactivation.
        /// Deactivated and AutoDeployApiDisabled are always set to the opposite of activate, and
        /// the row is written back at once.
        /// </summary>
        private void SetComputerActivation(ComputerSettings computerSetting, bool activate)
        {
            computerSetting.AutoDeploy = activate ? computerSetting.AutoDeploy : false;
            computerSetting.AutoDeployApiDisabled = !activate;
            computerSetting.Deactivated = !activate;
            computerSetting.AutomateScans = activate ? computerSetting.AutomateScans : false;

            Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerSettings)).Insert(computerSetting, true);
        }

        /// <summary>
        /// Fetches the SkyStatus endpoint for each computer listed in the
        /// ComputersWithNullSkyStatus view, one service call per computer. Exceptions are not
        /// caught here and go to the caller.
        /// </summary>
        public void CacheUnmodifiedComputers()
        {
            if (!Global.Instance.ApiErrorContext.CanAuth())
            {
                return;
            }

            var computersWithUnmodifiedOrNullSkyStatus = Global.Instance.AutomateDatabaseContext.Table(typeof(ComputersWithNullSkyStatus)).SelectAll().Cast<ComputersWithNullSkyStatus>().ToList();

            foreach (var info in computersWithUnmodifiedOrNullSkyStatus)
            {
                
                var endpoint = Global.Instance.BelnetiaService.GetBelnetiaSkyStatusEndpoint(info.SiteKeycode, info.MachineId);

                // A computer the console returns no endpoint for is skipped; the others are still
                // refreshed.
                if (endpoint == null)
                {
                    continue;
                }

                endpoint.ComputerID = info.ComputerID;

                Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerDataSkyStatus)).Insert(endpoint, true);
            }
        }

        /// <summary>
        /// Loads every ComputersWithSiteKeycode row, whatever keycode is passed, keyed by
        /// lower-cased MachineId. When ids repeat, the first row read is kept. A database failure
        /// returns the entries gathered so far, which may be none.
        /// </summary>
        private IDictionary<string, ComputersWithSiteKeycode> GetMachineIdComputerIdDictionary(string keycode)
        {
            var dict = new Dictionary<string, ComputersWithSiteKeycode>();

            try{
                Global.Instance.Logger.Info("Getting installed computers for keycode " + keycode + " from database");
  
                var machines = Global.Instance.AutomateDatabaseContext.Table(typeof(ComputersWithSiteKeycode)).SelectAll().Cast<ComputersWithSiteKeycode>().ToList();

                foreach(var machine in machines) {
                    // A row that throws, for example a null MachineId on ToLower, is logged and
                    // flags a sync error, but loading goes on with the next row.
                    try{
                        if (!dict.ContainsKey(machine.MachineId.ToLower()))
                        {
                            Global.Instance.Logger.Debug($"Adding machine id: {machine.MachineId.ToLower()} with ComputerID: {machine.ComputerID}  to found machine Id list");
                            dict.Add(machine.MachineId.ToLower(), machine);

                        }
                    }
                    catch(Exception e)
                    {
                        Global.Instance.Logger.Error(e, "Error loading MachineID's");
                        try{Global.Instance.SetSyncError();} catch(Exception x) {Global.Instance.Logger.Error(x);}
                    }
                    

                }

            }
            catch (Exception e){
                Global.Instance.Logger.Error(e, "Error loading SkyStatus MachineID's");
            }

            return dict;
        }


        /// <summary>
        /// Saves every site the service returns, applies site-level deactivation once, then deletes
        /// local site, module and client-settings rows whose SiteId is no longer returned.
        /// </summary>
        public void CacheSites()
        {
            try
            {
                if (!Global.Instance.ApiErrorContext.CanAuth())
                {
                    Global.Instance.Logger.Info("Credentials not valid - cannot cache sites");
                    return;
                }


                Global.Instance.Logger.Debug("getting sites");

                var sites = Global.Instance.BelnetiaService.GetBelnetiaSites();
                foreach (var gsmSite in sites)
                {
                    Global.Instance.Logger.Debug("Saving Site: " + gsmSite.SiteId);

                    //to sync titan and wsa features we need to clear out the table first before fresh sync
                    var where = new List<KeyValuePair<string, object>>()
                    {
                        new KeyValuePair<string, object>("SiteId", gsmSite.SiteId)
                    };

                    // Clears this site's module rows before the site is saved, so modules from the
                    // previous sync do not remain.
                    Global.Instance.AutomateDatabaseContext.Table(typeof(BelnetiaSoftwareModules)).Delete(where);


                    // AssignedComputersDeactivated is saved with the site on the next insert. A
                    // deactivated site therefore has its computers switched off only on the first
                    // sync that sees it deactivated.
                    if (gsmSite.Deactivated && gsmSite.AssignedComputersDeactivated == false)
                    {
                        Global.Instance.Logger.Debug("Deactivating all endpoints assigned to site " + gsmSite.SiteName +
                                                     " (" + gsmSite.SiteId + ")");
                        DeactivateAllComputersInSite(gsmSite.SiteId);
                        gsmSite.AssignedComputersDeactivated = true;
                    }

                    Global.Instance.AutomateDatabaseContext.Table(typeof(BelnetiaGsmSite)).Insert(gsmSite, true);

                }

                // Skipped on an empty response, because DeleteNotIn with an empty list would
                // remove every local site.
                if (sites.Count > 0)
                {
                    var siteIds = (from x in sites select x.SiteId).Cast<object>().ToList();

                    Global.Instance.Logger.Debug("SiteIds from sites call: " + string.Join(", ", siteIds));

                    Global.Instance.AutomateDatabaseContext.Table(typeof(BelnetiaGsmSite)).DeleteNotIn("SiteId", siteIds);
                    Global.Instance.AutomateDatabaseContext.Table(typeof(BelnetiaSoftwareModules))
                        .DeleteNotIn("SiteId", siteIds);
                    Global.Instance.AutomateDatabaseContext.Table(typeof(ClientSettings)).DeleteNotIn("SiteId", siteIds);
                }



            }
            catch (Exception e)
            {


                Global.Instance.Logger.Error(e);
                try{Global.Instance.SetSyncError();}catch(Exception x) {Global.Instance.Logger.Error(x);}
            }
        }
        
        /// <summary>
        /// For each SiteUserAccess row, asks the service to give site admin access to the admin
        /// whose email matches ApiSettings.UserEmail, ignoring case. It then re-caches sites so the
        /// new access is reflected.
        /// </summary>
        public void GrantAccessToSites()
        {
            if (!Global.Instance.ApiErrorContext.CanAuth())
            {
                return;
            }


            try
            {
                Global.Instance.Logger.Debug("getting SiteUserAccess from database");

                var siteUserAccessResults = Global.Instance.AutomateDatabaseContext.Table(typeof(SiteUserAccess)).SelectAll().Cast<SiteUserAccess>().ToList();

                Global.Instance.Logger.Info($"Sites without user access: {siteUserAccessResults.Count}");

                if (siteUserAccessResults.Count > 0)
                {
                    var admins = Global.Instance.BelnetiaService.GetAdminsForSite();
                    // If no admin matches, or the service returns null, no grant is attempted.
                    var user = admins?.FirstOrDefault(a => a.Email.Equals(Global.Instance.ApiSettings.UserEmail, StringComparison.InvariantCultureIgnoreCase));

                    if (user != null)
                    {
                        foreach (var ua in siteUserAccessResults)
                        {
                            Global.Instance.Logger.Info("UserId::" + user?.UserId + " is attempting to grant admin access to siteId " + ua.SiteId);
                            var results = Global.Instance.BelnetiaService.GrantUserAdminAccess(ua.SiteId,user?.UserId);
                            // The service returns an empty string on success; any other text is
                            // logged as the error message for that site, and the loop goes on.
                            if(results != "") Global.Instance.Logger.Error(new Exception("Error granting user access to user::" + user?.UserId + " for site - " + ua.SiteId),results);
                        }
                        CacheSites();
                    }

                    Global.Instance.Logger.Info("Credentials not valid - cannot grant access to sites");
                }
            }
            catch(Exception e) {
                
                Global.Instance.Logger.Error(e);
                try{Global.Instance.SetSyncError();}catch(Exception x) {Global.Instance.Logger.Error(x);}
            }

        }


        /// <summary>
        /// Replaces the whole map instead of merging, so entries from an earlier load are dropped.
        /// </summary>
        public void UpdateMachineIdComputerIdMap(string keycode)
        {
            _computersByMachineId = GetMachineIdComputerIdDictionary(keycode);
        }

        /// <summary>
        /// Doubles backslashes and single quotes for values placed inside quoted SQL strings:
        /// O'Hara becomes O''Hara and a\b becomes a\\b. Null comes back as null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }
    
    
    }
}
