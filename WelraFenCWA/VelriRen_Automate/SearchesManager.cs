/*
 * Installs saved searches into SensorChecks, placing each in a SearchFolders folder that is
 * created on demand. Install walks the list. For each search, VerifyFolder resolves the folder
 * name to an ID, then InstallSearch updates the row matched by Name or writes a new one. The list
 * is the caller's own instance, so AddSearch changes it for the caller too.
 */
using System.Collections.Generic;
using System.Linq;
using WelraFenCWA.VelriRen_Automate.Models;
using WelraFenCWA.Database;
using WelraFenCWA.Logging;

namespace WelraFenCWA.VelriRen_Automate
{
    public class SearchesManager
    {
        private readonly DatabaseContext _databaseContext;
        private readonly List<AutomateSearch> _searchesList;
        private readonly Logger _logger;

        public SearchesManager(List<AutomateSearch> searchesList, DatabaseContext databaseContext)
        {
            _databaseContext = databaseContext;
            _searchesList = searchesList;
            _logger = new Logger(null);
        }

        public void AddSearch(AutomateSearch automateSearch)
        {
            _searchesList.Add(automateSearch);
        }

        /// <summary>
        /// overwrite decides whether an existing search's content is replaced; when it is false,
        /// only the folder can change.
        /// </summary>
        public void Install(bool overwrite = true)
        {
            foreach (var search in _searchesList)
            {
                try
                {
                    InstallSearch(search, overwrite);
                }
                catch (System.Exception e)
                {
                    // Failures are logged per search and the loop goes on, so one bad search does
                    // not stop the rest.
                    _logger.Error(e, null);
                }
            }
        }

        private void InstallSearch(AutomateSearch search, bool overwrite)
        {
            var searchFolders = VerifyFolder(search);
            SensorCheck databaseSearch = _databaseContext.Table("SensorChecks", typeof(SensorCheck)).SelectOne(search.Model.Name, nameof(SensorCheck.Name));

            if (databaseSearch != null)
            {
                // An existing row in the wrong folder is moved even when overwrite is false.
                if (databaseSearch.FolderId != searchFolders[search.SearchFolderName])
                {
                    databaseSearch.FolderId = searchFolders[search.SearchFolderName];
                    _databaseContext.Table("SensorChecks", typeof(SensorCheck)).Insert(databaseSearch, true);
                }

                if (overwrite)
                {
                    // The stored SensID is copied onto the model so the write carries the existing
                    // row's ID. With overwrite true and a folder change, this is the second write
                    // for the same search.
                    search.Model.FolderId = searchFolders[search.SearchFolderName];
                    search.Model.SensID = databaseSearch.SensID;
                    _databaseContext.Table("SensorChecks", typeof(SensorCheck)).Insert(search.Model, true);
                }
            }
            else
            {
                search.Model.FolderId = searchFolders[search.SearchFolderName];
                search.Model.SensID = null;
                _databaseContext.Table("SensorChecks", typeof(SensorCheck)).Insert(search.Model, true);
            }
        }

        /// <summary>
        /// Returns a dictionary with exactly one entry, keyed by the search's folder name, so
        /// callers index it with that same name.
        /// </summary>
        private Dictionary<string, int?> VerifyFolder(AutomateSearch search)
        {
            var output = new Dictionary<string, int?>();
            // Looks the folder up by exact name and takes the first match if several share it.
            var folder = (SearchFolder)_databaseContext.Table("SearchFolders", typeof(SearchFolder)).SelectAll(" WHERE `Name` = '" + EscapeSqlValue(search.SearchFolderName) + "';").FirstOrDefault();
            if (folder != null)
            {
                output[search.SearchFolderName] = folder.FolderID;
            }
            else
            {
                var newFolder = new SearchFolder
                {
                    FolderID = null,
                    GUID = System.Guid.NewGuid().ToString(),
                    Name = search.SearchFolderName
                };
                _databaseContext.Table("SearchFolders", typeof(SearchFolder)).Insert(newFolder, true);

                // get inserted ID
                var folderAssigned = (SearchFolder)_databaseContext.Table("SearchFolders", typeof(SearchFolder)).SelectAll(" WHERE  `Name` = '" + EscapeSqlValue(newFolder.Name) + "';").FirstOrDefault();
                // The ID is read back by name. If no row comes back, accessing FolderID throws,
                // and Install logs it.
                output[search.SearchFolderName] = folderAssigned.FolderID;
            }

            return output;
        }

        private static string EscapeSqlValue(string value)
        {
            // Doubles backslashes and single quotes for use inside a quoted literal, so a'b
            // becomes a''b; null input returns null.
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
