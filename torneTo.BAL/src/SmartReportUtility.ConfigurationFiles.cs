/*
 * Builds link structures for a set of work items, manages Smart Report configuration files on
 * disk, and filters work item data by property text. For link structures, each work item is loaded
 * at two revisions and the two batches are merged. Each distinct item then gets a SmartReportParam
 * whose links come from GetLinksStructureRecursive. File reads and writes first check that the
 * resolved path stays inside the configured folder. The listing methods gather XML files from the
 * other module folders or CSS files from the central CSS folder. The filter logic folds
 * Contains/StartWith tests, joined by And/Or, over the property values of each work item, both in
 * ApplyFilter and inline in GetSmartReportRelatedFields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using System.Text;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using SFUtility;
using HtmlAgilityPack;

namespace torneTo.BAL
{
    internal partial class SmartReportUtility
    {
        // Links structure changes for Smart Report
        public List<SmartReportParam> GetLinksStructurePoolAsync(SmartReportParamCollection workItemInfos)
        {
            // Returns one SmartReportParam for each work item in the merged pool whose id is not
            // yet in the processed-id keeper. The keeper is a single StringBuilder that is also
            // handed to GetLinksStructureRecursive, so both methods read and append to the same
            // record of processed ids.
            DebugLogger.LogDebug("SmartReportUtility.GetLinksStructurePoolAsync: Start");

            // Handling default revision
            Boolean result = DateTime.TryParse(workItemInfos.FileCreationDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime revisionDateTime);
            // FileCreationDateTime is parsed with the invariant culture. If it is missing or
            // malformed, the cutoff becomes DateTime.MaxValue, the latest time DateTime can
            // represent.
            if (!result)
            {
                revisionDateTime = DateTime.MaxValue;
            }

            // Both the raw string and the parsed value are logged, so a failed parse shows up as
            // "parsed False" next to the text that failed.
            DebugLogger.LogDebug($"Baseline creation time parsed {result}: string value: " + workItemInfos.FileCreationDateTime);
            DebugLogger.LogDebug($"Baseline creation time parsed {result}: " + revisionDateTime.ToString(CultureInfo.CurrentCulture));

            // With DateTimeStyles.None the parsed value has Unspecified kind, and ToUniversalTime
            // treats that as local time. For example, 10:00 parsed on a server at UTC+2 becomes
            // 08:00 UTC.
            DateTime revDateTimeUTC = revisionDateTime.ToUniversalTime();

            #region Get workitem Data
            // These four arrays run parallel and are sized to AllWorkItemIDs, so index i refers to
            // the same work item in every array. The first pair holds the baseline revisions; the
            // second pair holds the revisions one step later.
            int[] workItemId = new int[workItemInfos.AllWorkItemIDs.Count];
            int[] workItemRevisionId = new int[workItemInfos.AllWorkItemIDs.Count];

            int[] workItemIdToGetLastSaveAtRev = new int[workItemInfos.AllWorkItemIDs.Count];
            int[] workItemRevIdToGetLastSavedAtRev = new int[workItemInfos.AllWorkItemIDs.Count];

            int workItemIndex = 0;

            foreach (int id in workItemInfos.AllWorkItemIDs)
            {
                // Each id in AllWorkItemIDs is looked up in WorkItemList to get its baseline
                // revision. That revision feeds both the baseline request and the
                // following-revision request.
                SmartReportParam info = workItemInfos.WorkItemList.Find(item => item.WorkItemId == id);

                workItemId[workItemIndex] = id;
                workItemRevisionId[workItemIndex] = info.WorkItemRevisionId;

                workItemIdToGetLastSaveAtRev[workItemIndex] = id;
                // For example, a work item whose baseline revision is 7 is requested here at
                // revision 8.
                workItemRevIdToGetLastSavedAtRev[workItemIndex] = info.WorkItemRevisionId + 1;

                workItemIndex = workItemIndex + 1;
            }

            // 1. Workitems are loaded at the revision following their baseline revision. These are the first pool's workitems
            List<IServerElement> serverElementsAtWorkItemBaselineRevision = mPersistenceServer.ServerElements.GetItemsInBatchAsync(workItemIdToGetLastSaveAtRev, workItemRevIdToGetLastSavedAtRev, false, true, false).Result;

            // 2. Workitems are loaded at their baseline revision. These are the secondary pool's workitems
            var serverElementsAtWorkItemCreationRevision = mPersistenceServer.ServerElements.GetItemsInBatchAsync(workItemId, workItemRevisionId, false, true, true).Result;

            // Elements from the baseline batch are keyed by Id. Null entries are skipped, and
            // Dictionary.Add throws ArgumentException if two non-null elements share an Id.
            Dictionary<int, IServerElement> originalServerElementList = new Dictionary<int, IServerElement>();
            List<IServerElement> serverElementsList = new List<IServerElement>();
            // Only ids that came back non-null in the baseline batch make it into the merged list.
            // An element present only in the following-revision batch is dropped.
            for (int index = 0; index < serverElementsAtWorkItemCreationRevision.Count; index++)
            {
                IServerElement serverElement = serverElementsAtWorkItemCreationRevision[index];
                if (serverElement != null)
                {
                    originalServerElementList.Add(serverElement.Id, serverElement);
                }
            }

            // 3. Override data from the secondary pool with the first pool's data.
            // This way, we get a split view of data from both pools in our primary pool list (serverElementsList)
            foreach (KeyValuePair<int, IServerElement> serverElement in originalServerElementList)
            {
                // For each baseline id, the element from the following-revision batch is preferred
                // when one exists. Otherwise the baseline element is kept, so every id gets
                // exactly one entry in serverElementsList.
                if (serverElementsAtWorkItemBaselineRevision.Exists(item => item != null && item.Id == serverElement.Key))
                {
                    IServerElement localVersionServerElement = serverElementsAtWorkItemBaselineRevision.Find(item => item != null && item.Id == serverElement.Key);
                    serverElementsList.Add(localVersionServerElement);
                }
                else
                {
                    serverElementsList.Add(serverElement.Value);
                }
            }
            #endregion

            // The keeper stores processed ids as dash-terminated text, such as "12-34-". Splitting
            // on '-' yields "12", "34" and a trailing "", so the Contains check matches whole ids
            // only: 3 does not match 34.
            StringBuilder processedWorkItemsKeeper = new StringBuilder();
            SmartReportParam levelStructure = null;
            List<SmartReportParam> links = new List<SmartReportParam>();
            foreach (var workItem in serverElementsList)
            {
                if (workItem != null)
                {
                    int levelNumber = 0;

                    levelStructure = new SmartReportParam();

                    // The revision recorded is the baseline revision from WorkItemList, even when
                    // workItem itself came from the following revision.
                    SmartReportParam thisWorkItemInfo = workItemInfos.WorkItemList.Find(info => info.WorkItemId == workItem.Id);
                    levelStructure.WorkItemRevisionId = thisWorkItemInfo.WorkItemRevisionId;

                    // WorkItemId is taken from the baseline-revision element, which has the same
                    // Id as workItem because the merge keys on Id.
                    IServerElement originalVersion = serverElementsAtWorkItemCreationRevision.Find(info => info != null && info.Id == workItem.Id);
                    levelStructure.WorkItemId = originalVersion.Id;

                    if (!processedWorkItemsKeeper.ToString().Split('-').Contains(workItem.Id.ToString()))
                    {
                        // The id is recorded before its links are walked, so the recursive call
                        // already sees this item as processed.
                        _ = processedWorkItemsKeeper.Append(workItem.Id.ToString()).Append("-");

                        int[] workItemIDs = null;
                        int[] workItemRevisionIDs = null;

                        // Links are read from the merged element and evaluated against the UTC
                        // cutoff computed above.
                        List<LinkInfo> linksCollection = BalCommonUtility.GetWorkItemLinkInfoCollection(workItem, revDateTimeUTC, false, null, false, null);

                        if (linksCollection.Count > 0)
                        {
                            // Each qualifying link takes two slots, one at the related item's
                            // baseline revision and one at the next revision. The arrays are
                            // therefore twice the link count. Slots left unfilled stay 0: with 3
                            // links of which 1 is in the set, the length is 6, indices 0 and 1 are
                            // filled, and 2 to 5 stay 0.
                            workItemIDs = new int[linksCollection.Count * 2];
                            workItemRevisionIDs = new int[linksCollection.Count * 2];

                            int parentIDPoolindex = 0;
                            for (int countLinks = 0; countLinks < linksCollection.Count; countLinks++)
                            {
                                LinkInfo link = linksCollection[countLinks];
                                // Only links whose related item is in the requested id set are
                                // followed. Links to items outside it leave their slots unused.
                                if (workItemId.Contains(link.RelatedWorkItemId))
                                {
                                    workItemIDs[parentIDPoolindex] = link.RelatedWorkItemId;
                                    SmartReportParam linkInfo = workItemInfos.WorkItemList.Find(item => item.WorkItemId == link.RelatedWorkItemId);
                                    workItemRevisionIDs[parentIDPoolindex] = linkInfo.WorkItemRevisionId;
                                    parentIDPoolindex++;

                                    workItemIDs[parentIDPoolindex] = link.RelatedWorkItemId;
                                    workItemRevisionIDs[parentIDPoolindex] = linkInfo.WorkItemRevisionId + 1;
                                    parentIDPoolindex++;
                                }
                            }
                        }

                        // The test is on array length, not on how many slots were filled. The
                        // recursive call therefore runs whenever the item has any link at the
                        // cutoff, even if none of them qualified.
                        if (workItemIDs != null && workItemIDs.Length != 0)
                        {
                            // Passed by ref, so the recursion starts at level 1 and its changes to
                            // the level count come back to this method.
                            levelNumber = levelNumber + 1;
                            GetLinksStructureRecursive(workItemIDs, workItemRevisionIDs, workItemInfos, levelStructure, ref levelNumber, workItem.Id, processedWorkItemsKeeper, revDateTimeUTC, serverElementsList, serverElementsAtWorkItemCreationRevision);
                        }

                        // Every returned entry has a non-null Links list, empty when no links were
                        // attached.
                        if (levelStructure.Links == null)
                        {
                            levelStructure.Links = new List<SmartReportParam>();
                        }

                        links.Add(levelStructure);
                    }
                }
            }

            DebugLogger.LogDebug("SmartReportUtility.GetLinksStructurePoolAsync: End");
            return links;

        }

        #region CreateSmartReportConfigurationFile
        /// <summary>
        /// Writes fileContent to fileName inside the module's XML folder and returns the full path.
        /// A name that resolves outside that folder, such as "..\\x.xml" or a rooted path (which
        /// Path.Combine returns unchanged), is rejected with ArgumentException before anything is
        /// written.
        /// </summary>
        public string CreateSmartReportConfigurationFile(string fileContent, string fileName, FileType module, string uniqueFolderName)
        {
            // Start
            DebugLogger.LogDebug("SmartReportUtility.CreateSmartReportConfigurationFile: Start");

            // Validate file content and create file
            string xmlFolderPath = GetXmlFolderPath(module, false);
            string fullFileName = Path.Combine(xmlFolderPath, fileName);
            if (!IsPathInsideFolder(xmlFolderPath, fullFileName))
            {
                throw new ArgumentException("File name must refer to a file inside the configuration folder.", nameof(fileName));
            }

            // The folder is created on demand. File.WriteAllText then creates the file or replaces
            // an existing file's whole content.
            if (!Directory.Exists(xmlFolderPath))
            {
                _ = Directory.CreateDirectory(xmlFolderPath);
            }

            File.WriteAllText(fullFileName, fileContent);

            // End
            DebugLogger.LogDebug("SmartReportUtility.CreateSmartReportConfigurationFile: End");
            return fullFileName;
        }
        #endregion

        #region UpdateSmartReportConfigurationFileAsync
        /// <summary>
        /// Replaces the content of an existing file at the given full path and returns that path.
        /// It never creates a new file.
        /// </summary>
        public string UpdateSmartReportConfigurationFile(string fileContent, string fullFileName)
        {
            // Start
            DebugLogger.LogDebug("SmartReportUtility.UpdateSmartReportConfigurationFile: Start");

            // If file not found then do not create
            if (!File.Exists(fullFileName))
            {
                // A missing file is reported to the web caller as HTTP 404, carrying the
                // FileNotFound error code in the fault details.
                ExceptionDetails details = new ExceptionDetails()
                {
                    Details = "File doesnot exist on server.",
                    Status = (int)CRErrorCode.FileNotFound
                };
                throw new WebFaultException<ExceptionDetails>(details, HttpStatusCode.NotFound);
            }

            // Write File
            File.WriteAllText(fullFileName, fileContent);

            // End
            DebugLogger.LogDebug("SmartReportUtility.UpdateSmartReportConfigurationFile: End");
            return fullFileName;
        }
        #endregion

        #region ReadSmartReportConfigurationFileAsync
        /// <summary>
        /// Resolves fileName under the workspace folder, rejects names that escape it with
        /// ArgumentException, and returns the whole file text.
        /// </summary>
        public string ReadSmartReportConfigurationFile(string fileName, FileType module)
        {
            // Start
            DebugLogger.LogDebug("SmartReportUtility.ReadSmartReportConfigurationFile: Start");

            // Load the document
            string filePath = Path.Combine(CommonUtility.WorkspaceFolder, fileName);
            if (!IsPathInsideFolder(CommonUtility.WorkspaceFolder, filePath))
            {
                throw new ArgumentException("File name must refer to a file inside the workspace folder.", nameof(fileName));
            }
            // The final path is whatever GetValidExtentionedFilePath returns for the XML
            // configuration item, and that path is the one read.
            filePath = GetValidExtentionedFilePath(filePath, ConfigurationItem.Xml);

            // File.ReadAllText throws if the resolved file does not exist, and the exception
            // propagates to the caller.
            string content = File.ReadAllText(filePath);

            // End
            DebugLogger.LogDebug("SmartReportUtility.ReadSmartReportConfigurationFile: End");
            return content;
        }
        #endregion

        #region GetSmartReportAllOtherConfigurationData
        /// <summary>
        /// For XML, gathers files from every configuration subfolder except the current module's.
        /// For CSS, returns the central CSS files. Any other item yields an empty list.
        /// </summary>
        public List<string> GetSmartReportAllOtherConfigurationData(FileType module, ConfigurationItem item, string uniqueFolderName)
        {
            DebugLogger.LogDebug("SmartReportUtility.GetSmartReportAllOtherConfigurationData: Start");
            List<string> filesList = new List<string>();
            #region For XML
            if (item == ConfigurationItem.Xml)
            {
                // Each subfolder of the root configuration folder is a candidate module. Only
                // folders whose names parse as FileType are read.
                foreach (string folder in Directory.EnumerateDirectories(GetRootConfigurationFolder))
                {
                    string folderName = Path.GetFileName(folder);
                    // The skip test compares names case-sensitively, while the parse below ignores
                    // case. A folder named "smartreport" is therefore not skipped when module is
                    // SmartReport, but is still read as that module. Numeric folder names also
                    // parse into FileType.
                    if (!string.IsNullOrEmpty(folderName) && !folderName.Equals(module.ToString()))
                    {
                        if (Enum.TryParse(folderName, true, out FileType enumType))
                        {
                            List<string> files = GetAllFiles(enumType, item, uniqueFolderName);
                            // A null or empty result from GetAllFiles simply adds nothing.
                            if (files != null && files.Count > 0)
                            {
                                filesList.AddRange(files);
                            }
                        }
                    }
                }
            }
            #endregion
            #region For Common css files
            else if (item == ConfigurationItem.Css)
            {
                // CSS files come from one central folder, so module and uniqueFolderName play no
                // part here.
                string folderPath = GetCssCentralFolderPath;
                List<string> files = GetFilesPath(folderPath);
                filesList.AddRange(files);
            }
            #endregion
            DebugLogger.LogDebug("SmartReportUtility.GetSmartReportAllOtherConfigurationData: End");
            return filesList;
        }
        #endregion

        #region GetDefaultSmartReportFiles
        /// <summary>
        /// Returns the files of the Default module for XML, sorted, or the central CSS files for
        /// CSS. Any other item yields an empty list.
        /// </summary>
        public List<string> GetDefaultSmartReportFiles(ConfigurationItem item)
        {
            DebugLogger.LogDebug("SmartReportUtility.GetDefaultSmartReportFiles: Start");
            List<string> filesList = new List<string>();
            #region For XML
            if (item == ConfigurationItem.Xml)
            {
                // For XML
                List<string> files = GetAllFiles(nameof(FileType.Default), item, true);
                if (files != null && files.Count > 0)
                {
                    // List.Sort with no comparer uses the culture-sensitive default string order.
                    files.Sort();
                    filesList.AddRange(files);
                }
            }
            #endregion
            #region For CSS
            else if (item == ConfigurationItem.Css)
            {
                string folderPath = GetCssCentralFolderPath;
                List<string> files = GetFilesPath(folderPath);
                filesList.AddRange(files);
            }
            #endregion
            DebugLogger.LogDebug("SmartReportUtility.GetDefaultSmartReportFiles: End");
            return filesList;
        }
        #endregion

        #region ApplyFilter
        /// <summary>
        /// Returns whether smartReportData passes every filter in XmlWiHierarchy, folded left to
        /// right with no operator precedence: A And B Or C evaluates as (A And B) Or C. With no
        /// filters, or no matching properties, the result is true.
        /// </summary>
        private bool ApplyFilter(XMLStrct XmlWiHierarchy, SmartReportData smartReportData)
        {
            // Start
            DebugLogger.LogStart("SmartReportUtility", "ApplyFilter");
            bool isValid = true;
            // The result starts at true, so an item with no applicable filters passes.
            if (XmlWiHierarchy.filter != null && XmlWiHierarchy.filter.Count > 0)
            {
                for (int index = 0; index < XmlWiHierarchy.filter.Count; index++)
                {
                    // ElementAt walks the filter dictionary in its enumeration order, which fixes
                    // the order of the left-to-right fold.
                    KeyValuePair<string, List<Filter>> propertyElement = XmlWiHierarchy.filter.ElementAt(index);
                    string propKey = propertyElement.Key;
                    // Square brackets are stripped from the key, so "[Title]" matches a property
                    // named "title" case-insensitively.
                    propKey = propKey.Replace("[", "");
                    propKey = propKey.Replace("]", "");
                    // if there are filters based on wiml properties
                    if (!string.IsNullOrEmpty(propertyElement.Key) && smartReportData.Properties.Any(x => string.Equals(x.Name, propKey, StringComparison.OrdinalIgnoreCase)))
                    {
                        PropertyPair property = smartReportData.Properties.Find(x => string.Equals(x.Name, propKey, StringComparison.OrdinalIgnoreCase));
                        if (property != null && property.Value != null)
                        {
                            // Both the property value and the filter text are lowercased, so the
                            // matching ignores case.
                            string propValue = property.Value.ToLower();

                            // For HTML properties, only the text content is compared, so tag names
                            // and attributes cannot match. If parsing throws, the lowercased raw
                            // value is used instead.
                            if (property.IsHtml)
                            {
                                try
                                {
                                    HtmlAgilityPack.HtmlDocument htmlDoc = new HtmlAgilityPack.HtmlDocument();
                                    htmlDoc.LoadHtml(property.Value);

                                    propValue = htmlDoc.DocumentNode.InnerText.ToLower();
                                }
                                catch (Exception ex)
                                {
                                    DebugLogger.LogError(ex);
                                }
                            }

                            for (int filterIndex = 0; filterIndex < propertyElement.Value.Count; filterIndex++)
                            {
                                Filter filter = propertyElement.Value[filterIndex];
                                // The unescaped text is written back into the Filter object, so
                                // the decoded value stays on that instance after this call. For
                                // example, "%20" becomes a space.
                                filter.propertyValue = Uri.UnescapeDataString(filter.propertyValue);

                                // Both names parse case-insensitively, and spaces are removed from
                                // operatorValue, so "Start With" parses as StartWith. An unknown
                                // name makes Enum.Parse throw, and nothing in this method catches
                                // it.
                                OperatorType operatorType = (OperatorType)Enum.Parse(typeof(OperatorType), filter.operatorType, true);
                                OperatorValue operatorValue = (OperatorValue)Enum.Parse(typeof(OperatorValue), filter.operatorValue.Replace(" ", ""), true);

                                // Filters with empty text are skipped and leave the current result
                                // unchanged.
                                if (!string.IsNullOrEmpty(filter.propertyValue))
                                {
                                    // Position alone decides whether a filter combines with the
                                    // running result. Only the very first filter of the first
                                    // property sets the result directly. If that first property is
                                    // absent on the item, later filters combine with the initial
                                    // true.
                                    if (filterIndex > 0 || index > 0)
                                    {
                                        // And keeps true only if the result so far is true and
                                        // this test passes. Once false, it stays false under And.
                                        if (operatorType == OperatorType.And && operatorValue == OperatorValue.Contains)
                                        {
                                            if (isValid && propValue.Contains(filter.propertyValue.ToLower()))
                                            {
                                                isValid = true;
                                            }
                                            else
                                            {
                                                isValid = false;
                                            }
                                        }
                                        else if (operatorType == OperatorType.Or && operatorValue == OperatorValue.Contains)
                                        {
                                            // Or keeps any earlier true. Only a false result can
                                            // be raised by this test passing.
                                            if (isValid || propValue.Contains(filter.propertyValue.ToLower()))
                                            {
                                                isValid = true;
                                            }
                                            else
                                            {
                                                isValid = false;
                                            }

                                        }
                                        else if (operatorType == OperatorType.And && operatorValue == OperatorValue.StartWith)
                                        {
                                            // StartsWith(string) without a comparison type
                                            // compares with the current culture, whereas Contains
                                            // compares ordinally.
                                            if (isValid && propValue.StartsWith(filter.propertyValue.ToLower()))
                                            {
                                                isValid = true;
                                            }
                                            else
                                            {
                                                isValid = false;
                                            }
                                        }
                                        else if (operatorType == OperatorType.Or && operatorValue == OperatorValue.StartWith)
                                        {
                                            if (isValid || propValue.StartsWith(filter.propertyValue.ToLower()))
                                            {
                                                isValid = true;
                                            }
                                            else
                                            {
                                                isValid = false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // For the first filter, operatorType is ignored and the
                                        // test alone sets the result. An operatorValue other than
                                        // Contains or StartWith leaves it at true.
                                        if (operatorValue == OperatorValue.Contains)
                                        {
                                            if (propValue.Contains(filter.propertyValue.ToLower()))
                                            {
                                                isValid = true;
                                            }
                                            else
                                            {
                                                isValid = false;
                                            }
                                        }
                                        else if (operatorValue == OperatorValue.StartWith)
                                        {
                                            if (propValue.StartsWith(filter.propertyValue.ToLower()))
                                            {
                                                isValid = true;
                                            }
                                            else
                                            {
                                                isValid = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // End
            DebugLogger.LogEnd("SmartReportUtility", "ApplyFilter");
            return isValid;
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Returns whether path resolves to a location under folder, comparing prefixes without
        /// regard to case. An empty folder means the current directory.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string path)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                // The trailing separator stops a sibling from passing as a prefix. For example,
                // base "C:\\cfg\\" rejects "C:\\cfg2\\x.xml", which would otherwise start with
                // "C:\\cfg".
                baseFull += Path.DirectorySeparatorChar;
            }
            // GetFullPath collapses "." and ".." segments first, so "C:\\cfg\\..\\x" becomes
            // "C:\\x" and fails the prefix test.
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        #region Get Smart report related fields
        /// <summary>
        /// GetSmartReportRelatedFieldsAsync
        /// </summary>
        private SmartReportDataSource GetSmartReportRelatedFields(SmartReportServerElementHierarchy srElementHierarchy, bool applySorting = false, ConfigureParameterField configField = null, bool isConfigLinkType = false, float tzoffset = 0, string dateTimeFormat = null, bool isTimeStampShow = true, Dictionary<int, Dictionary<string, string>> versionProperties = null, FileType fileType = FileType.SmartReport)
        {
            // Builds a SmartReportDataSource from the elements of the hierarchy. It returns null,
            // not an empty collection, when there are no elements.
            if (srElementHierarchy == null || srElementHierarchy.SmartReportServerElements == null || srElementHierarchy.SmartReportServerElements.Count == 0)
            {
                return null;
            }

            SmartReportDataSource smartReportCollection = new SmartReportDataSource();
            SmartReportData workItemData = null;

            foreach (SmartReportServerElement item in srElementHierarchy.SmartReportServerElements)
            {
                if (item != null && item.ServerElement != null && item.XmlWiHierarchy != null)
                {
                    // The link-type check runs only when mApplyLinkTypeFilter is set and the
                    // element has a parent (ParentId > 0). Root elements, and all elements when
                    // the flag is off, go straight to data extraction.
                    if (!mApplyLinkTypeFilter || item.ParentId <= 0 || srElementHierarchy.IsLinkTypeFilterMappedInXML(mWiServerElementLinkCol, item.XmlWiHierarchy, item.ID, item.ParentId))
                    {
                        try
                        {
                            // A non-empty versionProperties limits output to the elements whose
                            // ids are keys in it. A null or empty map lets every element through.
                            if (versionProperties != null && versionProperties.Count > 0 && !versionProperties.ContainsKey(item.ServerElement.Id))
                            {
                                continue;
                            }
                            // Calls the per-element overload with the same settings to produce the
                            // row data, then filters that row inline.
                            workItemData = GetSmartReportRelatedFields(item, applySorting, configField, isConfigLinkType, tzoffset, dateTimeFormat, isTimeStampShow, versionProperties, fileType);

                            // For Filter
                            bool isValid = true;
                            // This is the same fold as ApplyFilter, including writing the
                            // unescaped filter text back into each Filter, but run on
                            // workItemData.
                            if (item.XmlWiHierarchy.filter != null && item.XmlWiHierarchy.filter.Count > 0)
                            {
                                for (int index = 0; index < item.XmlWiHierarchy.filter.Count; index++)
                                {
                                    KeyValuePair<string, List<Filter>> propertyElement = item.XmlWiHierarchy.filter.ElementAt(index);
                                    string propKey = propertyElement.Key;
                                    propKey = propKey.Replace("[", "");
                                    propKey = propKey.Replace("]", "");
                                    // if there are filters based on wiml properties
                                    if (!string.IsNullOrEmpty(propertyElement.Key) && workItemData.Properties.Any(x => string.Equals(x.Name, propKey, StringComparison.OrdinalIgnoreCase)))
                                    {
                                        PropertyPair property = workItemData.Properties.Find(x => string.Equals(x.Name, propKey, StringComparison.OrdinalIgnoreCase));
                                        if (property != null && property.Value != null)
                                        {
                                            string propValue = property.Value.ToLower();

                                            if (property.IsHtml)
                                            {
                                                try
                                                {
                                                    HtmlAgilityPack.HtmlDocument htmlDoc = new HtmlAgilityPack.HtmlDocument();
                                                    htmlDoc.LoadHtml(property.Value);

                                                    propValue = htmlDoc.DocumentNode.InnerText.ToLower();
                                                }
                                                catch (Exception ex)
                                                {
                                                    DebugLogger.LogError(ex);
                                                }
                                            }

                                            for (int filterIndex = 0; filterIndex < propertyElement.Value.Count; filterIndex++)
                                            {
                                                Filter filter = propertyElement.Value[filterIndex];
                                                filter.propertyValue = Uri.UnescapeDataString(filter.propertyValue);

                                                OperatorType operatorType = (OperatorType)Enum.Parse(typeof(OperatorType), filter.operatorType, true);
                                                OperatorValue operatorValue = (OperatorValue)Enum.Parse(typeof(OperatorValue), filter.operatorValue.Replace(" ", ""), true);

                                                if (!string.IsNullOrEmpty(filter.propertyValue))
                                                {
                                                    if (filterIndex > 0 || index > 0)
                                                    {
                                                        if (operatorType == OperatorType.And && operatorValue == OperatorValue.Contains)
                                                        {
                                                            if (isValid && propValue.Contains(filter.propertyValue.ToLower()))
                                                            {
                                                                isValid = true;
                                                            }
                                                            else
                                                            {
                                                                isValid = false;
                                                            }
                                                        }
                                                        else if (operatorType == OperatorType.Or && operatorValue == OperatorValue.Contains)
                                                        {
                                                            if (isValid || propValue.Contains(filter.propertyValue.ToLower()))
                                                            {
                                                                isValid = true;
                                                            }
                                                            else
                                                            {
                                                                isValid = false;
                                                            }

                                                        }
                                                        else if (operatorType == OperatorType.And && operatorValue == OperatorValue.StartWith)
                                                        {
                                                            if (isValid && propValue.StartsWith(filter.propertyValue.ToLower()))
                                                            {
                                                                isValid = true;
                                                            }
                                                            else
                                                            {
                                                                isValid = false;
                                                            }
                                                        }
                                                        else if (operatorType == OperatorType.Or && operatorValue == OperatorValue.StartWith)
                                                        {
                                                            if (isValid || propValue.StartsWith(filter.propertyValue.ToLower()))
                                                            {
                                                                isValid = true;
                                                            }
                                                            else
                                                            {
                                                                isValid = false;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (operatorValue == OperatorValue.Contains)
                                                        {
                                                            if (propValue.Contains(filter.propertyValue.ToLower()))
                                                            {
                                                                isValid = true;
                                                            }
                                                            else
                                                            {
                                                                isValid = false;
                                                            }
                                                        }
                                                        else if (operatorValue == OperatorValue.StartWith)
                                                        {
                                                            if (propValue.StartsWith(filter.propertyValue.ToLower()))
                                                            {
                                                                isValid = true;
                                                            }
                                                            else
                                                            {
                                                                isValid = false;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Rows without a WorkItemType are never added. Rows that pass the
                            // filters are added.
                            if (workItemData != null && !string.IsNullOrEmpty(workItemData.WorkItemType) && isValid)
                            {
                                smartReportCollection.Add(workItemData);
                            }
                            else if (workItemData != null && !string.IsNullOrEmpty(workItemData.WorkItemType) && !isValid && isConfigLinkType)
                            {
                                smartReportCollection.Add(workItemData);
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception while handling one element, including a failed enum
                            // parse or missing row data, is logged by work item id. That element
                            // is skipped and the rest are still processed.
                            DebugLogger.LogDebug(string.Format("GetSmartReportRelatedFields: Unable to fetch wiID-\"{0}\" ", item.ServerElement.Id));
                        }
                    }
                }
            }
            if (applySorting)
            {
                if (smartReportCollection != null && smartReportCollection.Count > 0)
                {
                    // The sort is ascending by WorkItemId, for example ids 30, 4, 12 come out as
                    // 4, 12, 30.
                    smartReportCollection.Sort((d1, d2) => d1.WorkItemId.CompareTo(d2.WorkItemId));
                }
            }
            return smartReportCollection;
        }
        #endregion
        #region Remove Extra Div
        /// <summary>
        /// Replaces a div that holds only a br, in four spellings with optional single spaces, by a
        /// bare br. Matching is exact and case-sensitive, so "&lt;DIV&gt;&lt;br&gt;&lt;/DIV&gt;" is
        /// left as is.
        /// </summary>
        private string RemoveExtraDiv(string propertyValue)
        {
            DebugLogger.LogStart("SmartReportUtility", "RemoveExtraDiv");
            try
            {
                // The replacements run in sequence on the result of the previous one. For example,
                // "a<div><br></div>b" becomes "a<br>b".
                if (propertyValue.Contains("<div><br></div>"))
                {
                    propertyValue = propertyValue.Replace("<div><br></div>", "<br>");
                }

                if (propertyValue.Contains("<div><br> </div>"))
                {
                    propertyValue = propertyValue.Replace("<div><br> </div>", "<br>");
                }

                if (propertyValue.Contains("<div> <br></div>"))
                {
                    propertyValue = propertyValue.Replace("<div> <br></div>", "<br>");
                }

                if (propertyValue.Contains("<div> <br> </div>"))
                {
                    propertyValue = propertyValue.Replace("<div> <br> </div>", "<br>");
                }

            }
            catch (Exception ex)
            {
                // A null input throws at the first Contains. The exception is logged here and the
                // method returns null.
                DebugLogger.LogDebug(ex);
            }
            DebugLogger.LogEnd("SmartReportUtility", "RemoveExtraDiv");
            return propertyValue;
        }
        #endregion

        #endregion
    }
}
