/*
 * Installs groups, and the searches they carry, from a list of XML strings into the MasterGroups
 * and SensorChecks tables. Install handles each string on its own: it collects every Group
 * element, passes the document's Search elements to a SearchesManager, and writes each group by
 * name. It then links parents and children by database ID and finally sets auto-join script IDs.
 * The later steps look records up by name, so they depend on the earlier writes having run. Errors
 * are logged and processing moves on to the next string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using WelraFenCWA.VelriRen_Automate.Models;
using WelraFenCWA.Database;
using WelraFenCWA.Logging;

namespace WelraFenCWA.VelriRen_Automate
{
    public class GroupsManager
    {
        private readonly DatabaseContext _databaseContext;
        /// <summary>
        /// Each entry is a whole XML document string holding one or more Group elements.
        /// </summary>
        private readonly List<string> _groupsList;
        private readonly Logger _logger;
        /// <summary>
        /// Copied onto every AutomateSearch that InstallSearches builds.
        /// </summary>
        private readonly string _kSearchFolderName;

        public GroupsManager(List<string> groupsList, string searchFolderName, DatabaseContext databaseContext)
        {
            _databaseContext = databaseContext;
            _groupsList = groupsList;
            _logger = new Logger();
            _kSearchFolderName = searchFolderName;
        }

        /// <summary>
        /// The overwrite flag only decides what happens to groups already stored under the same
        /// name. The xmlGroups list built here is reversed in place by InstallGroup, and the two
        /// later steps receive it in that order.
        /// </summary>
        public void Install(bool overwrite = true)
        {
            foreach (var groupXml in _groupsList)
            {
                try
                {
                    var groupXDocument = XDocument.Parse(groupXml);
                    var xmlGroups = GetXmlGroups(groupXDocument);

                    var groupNameIdParentsChildrenDbRecords = InstallGroup(groupXDocument, xmlGroups, overwrite);

                    UpdateParentChildConnections(xmlGroups, groupNameIdParentsChildrenDbRecords);
                    UpdateAutoJoinScriptsIds(xmlGroups);
                }
                catch (XmlException xe)
                {
                    // A failure while parsing or installing one string stops only that string; the
                    // loop continues with the next.
                    _logger.Error(xe, null);
                }
                catch (Exception e)
                {
                    _logger.Error(e, null);
                }
            }
        }

        private void InstallSearches(XDocument xmlGroup)
        {
            // Descendants finds Search elements at any depth, including those inside nested
            // groups.
            var searches = xmlGroup.Descendants("Search").ToList();
            var automateSearches = new List<AutomateSearch>();
            foreach (var searchXml in searches)
            {
                var newAutomateSearch = new AutomateSearch();
                newAutomateSearch.SearchFolderName = _kSearchFolderName;
                // Model becomes null when a Search element has no SensID descendant.
                newAutomateSearch.Model = DeserializeSearchXml(searchXml);
                automateSearches.Add(newAutomateSearch);
            }
            var searchesManager = new SearchesManager(automateSearches, _databaseContext);
            // Searches are always installed with overwrite true, whatever overwrite value Install
            // was given.
            searchesManager.Install(true);
        }

        private List<Tuple<string, int?, string, string>> InstallGroup(XDocument groupXDocument, List<XElement> xmlGroups, bool overwrite)
        {
            try
            {
                InstallSearches(groupXDocument);

                xmlGroups.Reverse(); // Top level parents at the end of the list, which will make them the last to be installed

                // Each tuple holds the name, database ID, Parents and Children of a group as read
                // back after its write.
                var groupNameIdChildrenRecords = new List<Tuple<string, int?, string, string>>();

                foreach (var xmlGroup in xmlGroups)
                {
                    try
                    {
                        var groupModel = DeserializeGroupXml(xmlGroup);

                        MasterGroup groupRecord = _databaseContext.Table("MasterGroups", typeof(MasterGroup))
                            .SelectOne(groupModel.Name, "Name");

                        if (groupRecord == null)
                        {
                            // The XML's ID is cleared before the insert, and the row is then read
                            // back by name to learn the ID it was stored under.
                            groupModel.GroupID = null;
                            _databaseContext.Table("MasterGroups", typeof(MasterGroupWithoutIds)).Insert<MasterGroupWithoutIds>(groupModel);

                            var newGroupRecord = (MasterGroup)_databaseContext.Table("MasterGroups", typeof(MasterGroup))
                                .SelectOne(groupModel.Name, "Name");

                            groupNameIdChildrenRecords.Add(new Tuple<string, int?, string, string>(newGroupRecord.Name,
                                newGroupRecord.GroupID,
                                newGroupRecord.Parents,
                                newGroupRecord.Children));
                        }
                        else if (overwrite)
                        {
                            // The row is written with the stored record's ID in place of the
                            // XML's. When overwrite is false an existing group adds no tuple, so
                            // the later parent and child update skips it.
                            groupModel.GroupID = groupRecord.GroupID;
                            _databaseContext.Table("MasterGroups", typeof(MasterGroupWithoutIds)).Insert<MasterGroupWithoutIds>(groupModel);

                            var updatedGroupRecord = (MasterGroup)_databaseContext.Table("MasterGroups", typeof(MasterGroup))
                                .SelectOne(groupModel.Name, "Name");

                            groupNameIdChildrenRecords.Add(new Tuple<string, int?, string, string>(updatedGroupRecord.Name,
                                updatedGroupRecord.GroupID,
                                updatedGroupRecord.Parents,
                                updatedGroupRecord.Children));
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing group is logged with the first Name found under its element,
                        // and the remaining groups are still processed.
                        _logger.Error(e, $"Error installing group: {xmlGroup.Descendants("Name").FirstOrDefault()?.Value}");
                    }
                }
                return groupNameIdChildrenRecords;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error installing groups");
            }
            // Null comes back only when an exception escapes outside the per-group loop, such as
            // from InstallSearches, and Install passes that null on.
            return null;
        }

        /// <summary>
        /// Collects pairs of the group's first Table Name and the first Table Name inside its
        /// Search element. Each pair's MasterGroup and SensorCheck are then looked up by Name, and
        /// the SensID is stored as the group's AutoJoinScript.
        /// </summary>
        private void UpdateAutoJoinScriptsIds(List<XElement> xmlGroups)
        {
            var groupNameAndScriptNameList = new List<Tuple<string, string>>();

            foreach (var xmlGroup in xmlGroups)
            {
                var searchXml = xmlGroup.Descendants("Search").FirstOrDefault();
                if (searchXml == null) continue;
            
                // The pair is kept only when the first Table Name under the Search's parent equals
                // the first under the group itself.
                var searchTable = searchXml.Parent.Descendants("Table").FirstOrDefault().Element("Name").Value;
                var groupTable = xmlGroup.Descendants("Table").FirstOrDefault().Element("Name").Value;

                if (searchTable != groupTable) continue;

                var autoJoinScriptName = searchXml.Descendants("Table").Elements("Name").FirstOrDefault()?.Value;
                if (autoJoinScriptName == null) continue;

                groupNameAndScriptNameList.Add(new Tuple<string, string>(groupTable, autoJoinScriptName));
            }
            // Tuple equality compares the items, so Distinct drops pairs repeated across groups.
            groupNameAndScriptNameList = groupNameAndScriptNameList.Distinct().ToList();

            foreach (var tuple in groupNameAndScriptNameList)
            {
                MasterGroup groupRecord = _databaseContext.Table("MasterGroups", typeof(MasterGroup))
                    .SelectOne(tuple.Item1, "Name");

                SensorCheck scriptRecord = _databaseContext.Table("SensorChecks", typeof(SensorCheck))
                    .SelectOne(tuple.Item2, "Name");

                // SensID is converted with Convert.ToInt32, and the changed record is written back
                // through Insert.
                groupRecord.AutoJoinScript = Convert.ToInt32(scriptRecord.SensID);

                _databaseContext.Table("MasterGroups", typeof(MasterGroupWithoutIds)).Insert(groupRecord);
            }
        }

        /// <summary>
        /// Rebuilds each installed group's Parents and Children strings as comma-wrapped lists of
        /// database IDs, such as ",12,30,", and sets ParentID from the first parent.
        /// </summary>
        private void UpdateParentChildConnections(List<XElement> xmlGroups,
            List<Tuple<string, int?, string, string>> groupNameIdParentsChildrenDbRecords)
        {
            //Generate List of Children and Parent groups.
            var groupNameChildrenList = new List<Tuple<string, string>>();
            foreach (var xmlGroup in xmlGroups)
            {
                #region Parse Group for Children
                //If this group has children process them
                var nodeGroupChildren = xmlGroup.Descendants("Children").FirstOrDefault();
                // A value of "," counts as no children. Splitting ",5,7," gives "", "5", "7", "",
                // and the empty pieces are skipped below.
                if (nodeGroupChildren != null && nodeGroupChildren.Value != ",")
                {
                    #region Foreach child

                    foreach (var childGroupId in nodeGroupChildren.Value.Split(','))
                    {
                        if (childGroupId == "") continue;
                        // for each child, match search for group ID with matching group ID
                        foreach (var element in xmlGroup.Descendants("Group").Descendants("GroupID"))
                        {
                            // These child IDs come from the XML and are matched against Group
                            // elements nested inside this group. The pair keeps names because
                            // database IDs can differ from the XML's IDs.
                            if (element.Parent.Element("GroupID").Value != childGroupId) continue;

                            groupNameChildrenList.Add(new Tuple<string, string>(
                                xmlGroup.Descendants("Name").FirstOrDefault().Value,
                                element.Parent.Element("Name").Value));
                        }
                    }

                    #endregion
                }

                // Distinct runs on every pass, so repeats across groups are gone once the last
                // group has been read.
                groupNameChildrenList = groupNameChildrenList.Distinct().ToList();
                #endregion
            }
            //Get GroupIDs of Children and Parent groups.
            #region Get GroupIDs

            #region Create Parent2Children List
            var parents2ChildrenList = new Dictionary<string, List<int?>>();

            foreach (var tuple in groupNameChildrenList)
            {
                // Each child name is resolved to its database ID, and a parent with several
                // children collects all of their IDs in one list.
                var childgroup = (MasterGroup)_databaseContext.Table("MasterGroups", typeof(MasterGroup))
                    .SelectOne(tuple.Item2, "Name");

                if (parents2ChildrenList.ContainsKey(tuple.Item1))
                {
                    parents2ChildrenList[tuple.Item1].Add(childgroup.GroupID);
                }
                else
                {
                    parents2ChildrenList.Add(tuple.Item1, new List<int?>());
                    parents2ChildrenList[tuple.Item1].Add(childgroup.GroupID);
                }
            }
            #endregion

            #region Create Child2Parents List
            var children2ParentsList = new Dictionary<string, List<int?>>();

            foreach (var tuple in groupNameChildrenList)
            {
                // This is the mirror step: each parent name is resolved to its ID and listed under
                // the child's name.
                var parentgroup = (MasterGroup)_databaseContext.Table("MasterGroups", typeof(MasterGroup))
                    .SelectOne(tuple.Item1, "Name");

                if (children2ParentsList.ContainsKey(tuple.Item2))
                {
                    children2ParentsList[tuple.Item2].Add(parentgroup.GroupID);
                }
                else
                {
                    children2ParentsList.Add(tuple.Item2, new List<int?>());
                    children2ParentsList[tuple.Item2].Add(parentgroup.GroupID);
                }
            }
            #endregion

            #endregion
            //install children and parents that need them into the database
            #region Update DB Groups Children and Parents

            foreach (var groupRecord in groupNameIdParentsChildrenDbRecords)
            {
                // Only groups written in this run are in this list.
                var groupName = groupRecord.Item1;
                var groupId = groupRecord.Item2;
                var children = groupRecord.Item4;
                var parents = groupRecord.Item3;
                // Empty strings become "," so that the ",{i}," checks and the appended "{i}," keep
                // the ",a,b," form. For example, "" becomes "," and then ",12," once parent 12 is
                // added.
                if (children == "") children = ",";
                if (parents == "") parents = ",";

                #region checkChildren
                if (children2ParentsList.ContainsKey(groupName))
                {
                    foreach (int? i in children2ParentsList[groupName])
                    {
                        // The ID is matched with its commas, so ",12," does not count as holding
                        // ID 1 or 2.
                        if (!parents.Contains($",{i},"))
                            parents += $"{i},";
                    }
                }
                #endregion

                #region checkParents
                if (parents2ChildrenList.ContainsKey(groupName))
                {
                    foreach (int? i in parents2ChildrenList[groupName])
                    {
                        if (!children.Contains($",{i},"))
                            children += $"{i},";
                    }
                }
                #endregion

                #region Parse Group For Insert
                //find the xmlGroup that has this groupName
                var groupXml = xmlGroups.FirstOrDefault(g => g.Descendants("GroupID")?.FirstOrDefault()?.Parent.Element("Name").Value == groupName);
                // The XML group is found by comparing the Name beside its first GroupID, and it is
                // deserialized again so that the final write starts from the XML model.
                var groupFinal = DeserializeGroupXml(groupXml);
                groupFinal.GroupID = groupId;
                groupFinal.Children = children;
                groupFinal.Parents = parents;
                // ",12,30," splits into "", "12", "30", "", so ParentID becomes 12; a lone ","
                // gives 0.
                groupFinal.ParentID = parents == "," ? 0 : Convert.ToInt32(parents.Split(',')[1]);

                // This write goes through the MasterGroup type with GroupID set, unlike the
                // earlier MasterGroupWithoutIds inserts.
                _databaseContext.Table("MasterGroups", typeof(MasterGroup)).Insert(groupFinal);
                #endregion

            }
            #endregion
        }

        /// <summary>
        /// Nested Group elements are returned too, in document order, so a child group is both its
        /// own entry and part of its parent's element.
        /// </summary>
        private List<XElement> GetXmlGroups(XDocument groupXDocument)
        {
            return groupXDocument.Descendants("Group").ToList();
        }

        private MasterGroup DeserializeGroupXml(XElement groupXml)
        {
            // The element that holds the first GroupID in document order is deserialized; null is
            // returned when there is none.
            var xmlGroupNode = groupXml.Descendants("GroupID")?.FirstOrDefault()?.Parent;

            if (xmlGroupNode != null)
            {
                var serializer = new XmlSerializer(typeof(MasterGroup));
                var groupDb = (MasterGroup)serializer.Deserialize(xmlGroupNode.CreateReader());

                return groupDb;
            }
            return null;
        }

        private SensorCheck DeserializeSearchXml(XElement searchXml)
        {
            // The element that holds the first SensID in document order becomes the SensorCheck;
            // null is returned when there is none.
            var xmlSearchNode = searchXml.Descendants("SensID")?.FirstOrDefault()?.Parent;

            if (xmlSearchNode != null)
            {
                var serializer = new XmlSerializer(typeof(SensorCheck));
                var search = (SensorCheck)serializer.Deserialize(xmlSearchNode.CreateReader());
                
                return search;
            }
            return null;
        }
    }
}
