/*
 * Builds the data behind smart reports: it fetches work items at given revisions, walks their
 * links into a tree, maps stylesheet classes to the XML templates that use them, and gathers test
 * case details. GetWorkItemsTask splits id and revision arrays into chunks, runs GetWorkItems for
 * each chunk on a task, and merges the per-chunk current and latest lists; GetWorkItems calls
 * GetBaseWorkItems under a lock on this instance. GetLinksStructureRecursive takes a latest and a
 * current element list and sets Links on each parent, sharing one visited-id builder across the
 * whole recursion. GetAllCssFileDependantInfo parses class names from each stylesheet, then hands
 * the results to GetXMLDepenedantClasses. QueryTestCaseDetail rebuilds the mTestCaseDetails field
 * that TestCaseFormat returns.
 */
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;

namespace torneTo.BAL
{
    partial class SmartReportUtility
    {
        #region SFBaseWorkItemRetrieval

        /// <summary>
        /// Get Linked workitems recursively
        /// </summary>
        /// <param name="linkedIds"></param>
        /// <param name="linkedRevisions"></param>
        /// <param name="workItemInfos"></param>
        /// <param name="parentParam"></param>
        /// <param name="levelCount"></param>
        /// <param name="parentId"></param>
        /// <param name="cateredIds"></param>
        /// <param name="fileCreationTime"></param>
        /// <param name="latestWorkitemsObjects"></param>
        /// <param name="currentWorkitemsObjects"></param>
        private void GetLinksStructureRecursive(int[] linkedIds, int[] linkedRevisions, SmartReportParamCollection workItemInfos, SmartReportParam parentParam, ref int levelCount,
            int parentId, StringBuilder cateredIds, DateTime fileCreationTime,List<IServerElement> latestWorkitemsObjects, List<IServerElement> currentWorkitemsObjects)
        {
            // Recursion stops once levelCount passes 8. levelCount is passed by ref and restored
            // after each child call, so it counts the depth of the current branch and siblings
            // start from the same depth.
            if (levelCount > 8)
            {
                return;
            }
            // Collects the children found at this level; at the end it becomes parentParam.Links,
            // replacing whatever was there.
            List<SmartReportParam> linksList = new List<SmartReportParam>();
            SmartReportParam param = null;
            // Either list being empty ends this level before parentParam.Links is touched, so the
            // parent keeps its previous Links value rather than getting an empty list.
            if (latestWorkitemsObjects.Count == 0 || currentWorkitemsObjects.Count == 0)
            {
                return;
            }

            // Every level scans the full latest list. linkedIds decides which entries belong to
            // this parent, so depth is bounded by levelCount and by the visited ids, not by the
            // list.
            foreach (IServerElement workItem in latestWorkitemsObjects)
            {
                if (workItem != null)
                {
                    // cateredIds holds visited ids as "id-" pieces. Splitting on '-' and comparing
                    // whole strings avoids partial matches: "12-345-" splits into "12", "345" and
                    // an empty piece, so id 34 is not seen as visited. Each id is taken at most
                    // once in the tree, which also stops link cycles.
                    if (!cateredIds.ToString().Split('-').Contains(workItem.Id.ToString()) && linkedIds.Contains(workItem.Id))
                    {
                        param = new SmartReportParam();
                        // The revision comes from the workItemInfos entry with the same id, while
                        // the id is read from the matching entry in the current list.
                        SmartReportParam paramWithRev = workItemInfos.WorkItemList.Find(info => info.WorkItemId == workItem.Id);
                        param.WorkItemRevisionId = paramWithRev.WorkItemRevisionId;
                        IServerElement latestWorkitem = currentWorkitemsObjects.Find(info => info.Id == workItem.Id);
                        param.WorkItemId = latestWorkitem.Id;
                        // Marking the id before recursing keeps a child that links back to this
                        // item from adding it again.
                        cateredIds.Append(workItem.Id.ToString()).Append("-");
                        linksList.Add(param);
                        int[] workItemLinksListId = null;
                        int[] workItemLinksListRevision = null;
                        // Reads the links of this item, passing fileCreationTime along.
                        List<LinkInfo> linkList = BalCommonUtility.GetWorkItemLinkInfoCollection(workItem, fileCreationTime, false, null,
                            false, null);
                        if (linkList.Count > 0)
                        {
                            // Each kept link takes two slots, so the arrays are sized at twice the
                            // link count. Slots not used by skipped links stay 0 at the end of the
                            // arrays.
                            workItemLinksListId = new int[linkList.Count * 2];
                            workItemLinksListRevision = new int[linkList.Count * 2];
                            int counter = 0;
                            for (int count = 0; count < linkList.Count; count++)
                            {
                                LinkInfo link = linkList[count];
                                // A link back to the item this one was reached from is skipped, as
                                // is any related id with no entry in workItemInfos.
                                if (link.RelatedWorkItemId != parentId
                                    && workItemInfos.WorkItemList.Exists(item => item.WorkItemId == link.RelatedWorkItemId))
                                {
                                    // Each kept link is written as a pair: the id with its stored
                                    // revision, then the id with that revision plus one. For
                                    // related item 200 at revision 5, the arrays gain 200/5 and
                                    // then 200/6.
                                    workItemLinksListId[counter] = link.RelatedWorkItemId;
                                    SmartReportParam paramRevisionId = workItemInfos.WorkItemList
                                        .Find(item => item.WorkItemId == link.RelatedWorkItemId);
                                    workItemLinksListRevision[counter] = paramRevisionId.WorkItemRevisionId;
                                    counter++;
                                    workItemLinksListId[counter] = link.RelatedWorkItemId;
                                    workItemLinksListRevision[counter] = paramRevisionId.WorkItemRevisionId + 1;
                                    counter++;
                                }
                            }
                        }
                        // The length check is true whenever the item had any links at all, because
                        // the arrays are allocated before the filtering.
                        if (workItemLinksListId != null && workItemLinksListId.Length > 0)
                        {
                            levelCount++;
                            // The child's links are attached to param, the entry just added to
                            // linksList, and workItem.Id becomes the parentId the child skips.
                            GetLinksStructureRecursive(workItemLinksListId,
                                                    workItemLinksListRevision, workItemInfos, param,
                                                    ref levelCount, workItem.Id, cateredIds,fileCreationTime,latestWorkitemsObjects,currentWorkitemsObjects);
                            levelCount--;
                        }
                    }
                }
            }
            // An empty linksList is assigned too, so a parent whose candidates were all visited or
            // unlisted ends with an empty Links list.
            parentParam.Links = linksList;
        }

        /// <summary>
        /// Gets the test case element.
        /// </summary>
        /// <param name="workItemIds">The work item ids.</param>
        /// <returns>test cases list in operationresult format</returns>
        private OperationResult GetBaseWorkItems(List<int> workItemIds, List<int> workItemRevIds = null)
        {
            // Any exception from the server calls returns a Failed result with a null payload.
            // Callers read the list through Tag.
            try
            {
                List<IServerElement> wItems = new List<IServerElement>();
                List<IServerElement> latestItems = new List<IServerElement>();
                IServerElementBase[] iwItems;

                // Without revisions, all ids go to the server in one batch call.
                if (workItemRevIds == null)
                {
                    iwItems = mPersistenceServer.ServerElements.Get(workItemIds.ToArray(), true, true, true, null, false, true);
                    for (int count = 0; count < iwItems.Length; count++)
                    {
                        // The as cast leaves null for any entry that is not an IServerElement, so
                        // the list length matches the returned array.
                        latestItems.Add(iwItems[count] as IServerElement);
                    }
                }
                else
                {
                    // With revisions, workItemRevIds is read at the same index as workItemIds, so
                    // it must be at least as long.
                    for (int index = 0; index < workItemIds.Count; index++)
                    {
                        int workItemId = workItemIds[index];
                        // Ids below 1 are dropped without a placeholder, so later items shift down
                        // one position in the output.
                        if (workItemId >= 1)
                        {
                            int workItemRevId = workItemRevIds[index];
                            IServerElement item = null;
                            // A positive revision fetches that exact revision. Zero or negative
                            // falls back to a single-id batch call whose sixth flag is true,
                            // unlike the batch call above.
                            if (workItemRevId > 0)
                                item = mPersistenceServer.ServerElements.Get(workItemId, workItemRevId, true, true) as IServerElement;
                            else
                            {
                                IServerElementBase[] retItem = mPersistenceServer.ServerElements.Get(new int[] { workItemId }, true, true, true, null, true, true);
                                if (retItem != null)
                                    item = retItem[0] as IServerElement;
                            }
                            // A null item is still added, so a missing revision keeps its slot;
                            // GetWorkItems checks these nulls to find which pair member was not
                            // found.
                            latestItems.Add(item);
                        }
                    }
                    IServerElementBase[] tempItems = latestItems.ToArray();
                    iwItems = tempItems;
                    
                }
                // In both branches the returned items are the ones in latestItems; iwItems only
                // decides whether they are copied.
                if (iwItems != null)
                {
                    foreach (IServerElement wItem in latestItems)
                    {
                        wItems.Add(wItem);
                    }
                }
                return new OperationResult(OperationStatusTypes.Success, wItems);
            }
            catch (Exception ex)
            {
                return new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
        }

        /// <summary>
        /// Retrieves the workitems of the given ids and revisions from server in parallel chunks
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="revisions"></param>
        private async Task<IDictionary<string, List<IServerElement>>> GetWorkItemsTask(int[] ids, int[] revisions)
        {
            IDictionary<string, List<IServerElement>> workItemsObjects =
                new Dictionary<string, List<IServerElement>>();
            // Ids and revisions are split with the same argument, so for arrays of equal length,
            // chunk i of one lines up with chunk i of the other, and revisionsList[i] exists for
            // every i.
            List<List<int>> workitemsList = Utility.SplitCollectionIntoChunks(ids.ToList(), 10);
            List<List<int>> revisionsList = Utility.SplitCollectionIntoChunks(revisions.ToList(), 10);
            List<Task<IDictionary<string,List<IServerElement>>>> retrieveTasks = new List<Task<IDictionary<string, List<IServerElement>>>>();
            for (int i = 0; i < workitemsList.Count; i++)
            {
                int[] workItemIdsList = workitemsList[i].ToArray();
                int[] workItemRevisionsList = revisionsList[i].ToArray();
                // Each lambda captures arrays declared inside the loop body, so the tasks do not
                // share the loop variable.
                var retrieveTask = new Task<IDictionary<string,List<IServerElement>>>(() => GetWorkItems(workItemIdsList, workItemRevisionsList));
                // Tasks start on the thread pool right away, but GetWorkItems locks on this
                // instance, so the fetches themselves run one after another.
                retrieveTask.Start();
                retrieveTasks.Add(retrieveTask);
            }

            // Tasks are awaited in creation order, so the merged lists keep the chunk order of the
            // input.
            foreach (var task in retrieveTasks)
            {
                try
                {
                    // A failing chunk is logged and its items left out, while the rest still
                    // merge. A result without the keys, which GetWorkItems returns when nothing
                    // was fetched, throws at the indexer below and is handled the same way.
                    IDictionary<string,List<IServerElement>> result = await task;
                    List<IServerElement> currentrevisionlist = result["CurrentRevisionList"];
                    List<IServerElement> latestrevisionlist = result["LatestRevisionList"];
                    // The first chunk's list becomes the stored list, and later chunks are
                    // appended to it.
                    if(workItemsObjects.ContainsKey("CurrentRevisionList"))
                    {
                        workItemsObjects["CurrentRevisionList"].AddRange(currentrevisionlist);
                    }
                    else
                    {
                        workItemsObjects["CurrentRevisionList"] = currentrevisionlist;
                    }
                    if(workItemsObjects.ContainsKey("LatestRevisionList"))
                    {
                        workItemsObjects["LatestRevisionList"].AddRange(latestrevisionlist);
                    }
                    else
                    {
                        workItemsObjects["LatestRevisionList"] = latestrevisionlist;
                    }
                }
                catch (Exception e)
                {
                    DebugLogger.LogError(e, e.Message);
                }
            }
            // If no chunk contributed, the dictionary has neither key, so callers must check
            // before indexing.
            return workItemsObjects;
        }

        /// <summary>
        /// Takes ids and revisions laid out in pairs and sorts the fetched items by position: even
        /// positions go to CurrentRevisionList and odd positions to LatestRevisionList.
        /// </summary>
        private IDictionary<string,List<IServerElement>> GetWorkItems(int[] ids, int[] revisions)
        {

            IDictionary<string, List<IServerElement>> workItemsObjects =
                new Dictionary<string, List<IServerElement>>();
            List<IServerElement> workItemsObjectsLocalRevisionOne = new List<IServerElement>();
            List<IServerElement> workItemsObjectsLocalRevisionTwo = new List<IServerElement>();
            // The lock on this serializes every call on this instance, including the parallel
            // tasks from GetWorkItemsTask.
            lock (this)
            {
                // A failed fetch gives a null Tag, which skips the split and returns an empty
                // dictionary.
                List<IServerElement> workItemsObjectsLocal = GetBaseWorkItems(ids.ToList(),revisions.ToList()).Tag as List<IServerElement>;
                if (workItemsObjectsLocal != null && workItemsObjectsLocal.Count > 0)
                {
                    for (int total = 0; total < workItemsObjectsLocal.Count; total++)
                    {
                        List<int> previousWorkItemIds = new List<int>();
                        IServerElement currentCount = workItemsObjectsLocal[total];
                        // (total + 1) % 2 == 0 picks the odd indexes 1, 3, 5, which are the second
                        // member of each pair.
                        if ((total + 1) % 2 == 0)
                        {
                            // When the second revision is missing, the first member's item is
                            // fetched again with no revision, and that result goes to the latest
                            // list. For items [A@3, null], index 1 is null, so A's id is
                            // refetched. A failed refetch adds nothing.
                            if (currentCount == null)
                            {
                                IServerElement prevCount = workItemsObjectsLocal[total - 1];
                                if (prevCount != null)
                                {
                                    previousWorkItemIds.Add(prevCount.Id);
                                    List<IServerElement> workItemsPrev =
                                        GetBaseWorkItems(previousWorkItemIds, null).Tag as List<IServerElement>;
                                    if (workItemsPrev.Count > 0 && workItemsPrev[0] != null)
                                        workItemsObjectsLocalRevisionTwo.Add(workItemsPrev[0]);
                                }
                            }
                            else
                                workItemsObjectsLocalRevisionTwo.Add(currentCount);
                        }
                        else
                            workItemsObjectsLocalRevisionOne.Add(currentCount);
                    }
                    // Even-index items go to the current list as they are, nulls included, so the
                    // two lists can differ in length.
                    workItemsObjects.Add("CurrentRevisionList", workItemsObjectsLocalRevisionOne);
                    workItemsObjects.Add("LatestRevisionList", workItemsObjectsLocalRevisionTwo);
                }
            }
            return workItemsObjects;
        }
        #endregion SFBaseWorkItemRetrieval

        #region SF CSS Dependancy Analyzer
        /// <summary>
        /// Records on each stylesheet entry the XML templates whose classes it covers, and returns
        /// the same list it was given.
        /// </summary>
        private List<SmartReportCssDependantInfo> GetXMLDepenedantClasses(FileType module, List<SmartReportCssDependantInfo> cssDependantInfo)
        {
            // Null or empty input is returned as is, without reading any template.
            if (cssDependantInfo == null || cssDependantInfo.Count == 0)
            {
                return cssDependantInfo;
            }

            DebugLogger.LogDebug("SmartReportUtility.GetXMLDepenedantClasses: Start");
            Stopwatch st = new Stopwatch();
            st.Start();

            // Template paths come from two sources and are not deduplicated. The Contains check
            // below keeps a class-matched entry from listing a path twice.
            List<string> allReportTemplates = GetAllOtherSmartReportFiles(module,
                                                                ConfigurationItem.Xml);

            allReportTemplates.AddRange(GetSmartReportFilesPath(module, ConfigurationItem.Xml));

            string templatePath = string.Empty;
            List<string> xmlClasses = null;

            for (int templateIndex = 0; templateIndex < allReportTemplates.Count; templateIndex++)
            {
                templatePath = allReportTemplates[templateIndex];
                xmlClasses = null;
                string ext = Path.GetExtension(templatePath);
                // The extension comparison is case-sensitive, so only an exact match with the
                // legacy mapping extension is skipped.
                if (!string.IsNullOrEmpty(templatePath) && string.Compare(ext, CONST_LEGACY_REPORT_MAPPING_EXTENSION, StringComparison.InvariantCulture) != 0)
                {
                    try
                    {
                        string templateContent = File.ReadAllText(templatePath);

                        xmlClasses = SFGetXMLUniqueCssList(templateContent);

                        // A template that uses no classes is counted as dependant on every
                        // stylesheet, without the duplicate check used below.
                        if (xmlClasses == null || xmlClasses.Count == 0)
                        {
                            cssDependantInfo.ForEach(x => x.XmlDependantFiles.Add(templatePath));
                            continue;
                        }
                        SmartReportCssDependantInfo cssIterator = null;

                        for (int cssClassIndex = 0; cssClassIndex < cssDependantInfo.Count; cssClassIndex++)
                        {
                            cssIterator = cssDependantInfo[cssClassIndex];
                            // Stylesheets with no parsed classes are passed over here, so they
                            // only pick up templates that use no classes.
                            if (cssIterator != null && cssIterator.InternalClasses != null && cssIterator.InternalClasses.Count>0)
                            {
                                // Except with a case-insensitive comparer yields the template
                                // classes the stylesheet does not define, and the template depends
                                // on it only when none are left. Template {hdr, Row} against
                                // stylesheet {HDR, row, foot} leaves nothing, so it matches;
                                // adding class x to the template breaks the match.
                                IEnumerable<string> exceptClasses = xmlClasses.Except(cssIterator.InternalClasses, StringComparer.OrdinalIgnoreCase);
                                if (exceptClasses != null && exceptClasses.Any() == false)
                                {
                                    if (cssIterator.XmlDependantFiles == null)
                                    {
                                        cssIterator.XmlDependantFiles = new List<string>();
                                    }

                                    if (!cssIterator.XmlDependantFiles.Contains(templatePath))
                                    {
                                        cssIterator.XmlDependantFiles.Add(templatePath);
                                    }
                                }
                               
                            }
                        }                       
                    }
                    catch (Exception ex)
                    {
                        // A template that cannot be read or parsed is logged and skipped, and the
                        // other templates are still processed.
                        DebugLogger.LogError(ex);
                    }

                }
            }
            st.Stop();
            DebugLogger.LogDebug(string.Format("Time taken to GetXMLDepenedantClasses is {0}:{1}:{2} min:secs:mil ", st.Elapsed.Minutes, st.Elapsed.Seconds, st.Elapsed.Milliseconds));
            DebugLogger.LogDebug("SmartReportUtility.GetXMLDepenedantClasses: End");
            return cssDependantInfo;
        }

        /// <summary>
        /// Iterates each css and gets its unique class names
        /// </summary>
        /// <param name="module">smartreport module(qc/mts)</param>
        /// <param name="filePaths">file paths</param>
        /// <returns></returns>
        private List<SmartReportCssDependantInfo> GetAllCssFileDependantInfo(FileType module, List<string> filePaths)
        {
            // Null or empty input returns null, not an empty list, and the XML scan does not run.
            if (filePaths == null || filePaths.Count == 0)
            {
                return null;
            }

            DebugLogger.LogDebug("SmartReportUtility.GetAllCssFileClassName: Start");
            Stopwatch st = new Stopwatch();
            st.Start();
            List<SmartReportCssDependantInfo> cssDependantInfoList = new List<SmartReportCssDependantInfo>();

            List<string> templateClasses = null;//all uniqe css classes in one file

            SmartReportCssDependantInfo cssDependantInfo = null;
            for (int cssIndex = 0; cssIndex < filePaths.Count; cssIndex++)
            {

                string filePath = filePaths[cssIndex];
                // Paths with an empty name part, such as a bare ".css", are skipped and get no
                // entry.
                if (!string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(filePath)))
                {
                    templateClasses = new List<string>();
                    cssDependantInfo = new SmartReportCssDependantInfo(filePath);
                    string content = File.ReadAllText(filePath);
                    // An empty file still gets an entry, but InternalClasses is not assigned and
                    // the parsing below is skipped.
                    if (string.IsNullOrEmpty(content))
                    {
                        cssDependantInfoList.Add(cssDependantInfo);
                        continue;
                    }
                    try
                    {
                        // Each match is one rule: an optional leading character other than }, then
                        // the selector text up to {, then the body up to the next }. Captures[0]
                        // is the whole match, selector and body together.
                        MatchCollection allMatches = Regex.Matches(content, @"[^}]?([^{]*{[^}]*})", RegexOptions.Multiline);
                        for (int matchCount = 0; matchCount < allMatches.Count; matchCount++)
                        {
                            if (allMatches[matchCount] != null && allMatches[matchCount].Captures != null && allMatches[matchCount].Captures.Count > 0 &&
                                allMatches[matchCount].Captures[0] != null)
                            {
                                string classname = allMatches[matchCount].Captures[0].ToString().Trim();
                                // Only rules whose trimmed text starts with a dot are kept, so a
                                // rule starting with "div .x" adds nothing.
                                if (classname.StartsWith(".") && classname.Length > 1)
                                {
                                    int index = 1;
                                    // IndexOf finds the first brace, and length leaves out both
                                    // the leading dot and the brace. For ".title:before { color:
                                    // red }" the brace is at 14, so Substring(1, 13) gives
                                    // "title:before ", which becomes "title". A grouped ".a, .b {"
                                    // is kept whole as "a, .b".
                                    int length = classname.IndexOf("{", StringComparison.CurrentCulture) - 1;
                                    string uniqueClassname = classname.Substring(index, length).Trim().Replace(":before", "").Replace(":after", "");
                                    // Names are not deduplicated, so a class defined in several
                                    // rules appears several times.
                                    templateClasses.Add(uniqueClassname);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A parse error keeps the classes found before it, and the entry is still
                        // added.
                        DebugLogger.LogError(ex, filePath);
                    }
                    cssDependantInfo.InternalClasses = templateClasses;
                    cssDependantInfoList.Add(cssDependantInfo);
                }
            }

            st.Stop();
            DebugLogger.LogDebug(string.Format("Time taken to GetAllCssFileClassName is {0}:{1}:{2} min:secs:mil ", st.Elapsed.Minutes, st.Elapsed.Seconds, st.Elapsed.Milliseconds));

            // The XML template scan runs once, on the full list, after every stylesheet is parsed.
            cssDependantInfoList = GetXMLDepenedantClasses(module, cssDependantInfoList);
            DebugLogger.LogDebug("SmartReportUtility.GetAllCssFileClassName: End");
            return cssDependantInfoList;
        }
        #endregion SF CSS Dependancy Analyzer

        /// <summary>
        /// Handle path with or  files with no extension.
        /// </summary>
        /// <param name="reportFilePath"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public string GetValidExtentionedFilePath(string reportFilePath, ConfigurationItem extension = ConfigurationItem.Xml)
        {
            // Null or empty input is returned unchanged, so a null path comes back as null.
            if (string.IsNullOrEmpty(reportFilePath))
                return reportFilePath;
            //File name without extension
            if ((Path.HasExtension(reportFilePath) == false))
            {
                // The extension is the enum name, so "report" with the default becomes
                // "report.Xml".
                reportFilePath = string.Format("{0}.{1}", reportFilePath, extension);
            }
            // Any path, extended or not, that does not exist on disk comes back as an empty string
            // rather than null.
            if (File.Exists(reportFilePath) == false)
            {
                reportFilePath = string.Empty;
            }
            return reportFilePath;
        }

        /// <summary>
        /// Gets the common css files which rae present in smart report folder
        /// </summary>
        /// <returns></returns>
        private string GetCssCentralFolderPath
        {
            get
            {
                // The common css are uploaded in this path
                var cssCentralFolders = Path.Combine(CommonUtility.WorkspaceFolder, "SmartReport Templates", CONST_SMART_REPORT_CSS_CENTRAL_FOLDER);
                // The path is rebuilt and logged on every read, so it follows the current
                // CommonUtility.WorkspaceFolder.
                DebugLogger.LogDebug("SmartReportUtility.GetCssCentralFolderPath");
                return cssCentralFolders;
            }
        }

        /// <summary>
        /// Gets the root path of smartreport folder
        /// </summary>
        /// <returns></returns>
        private string GetRootConfigurationFolder
        {
            get
            {
                // Same root as the central css folder, without the last segment; it is also
                // rebuilt and logged on every read.
                var configurationFolder = Path.Combine(CommonUtility.WorkspaceFolder, "SmartReport Templates");

                DebugLogger.LogDebug("SmartReportUtility.GetRootConfigurationFolder");
                return configurationFolder;
            }
        }


        /// <summary>
        /// Fills mTestCaseDetails with one entry per test case the server returns, plus empty
        /// placeholders for requested test cases it did not return.
        /// </summary>
        private void QueryTestCaseDetail(SmartReportServerElementHierarchy mSmartReportServerElements,
            List<TestCaseStepsOutput> testCases, bool fetchTestResult, bool fetchTestSteps,
            bool fetchParameterValues, bool fetchSharedParameters, List<TestCaseParameterOutput> parameterOutputs, string testCaseSharedParameterUrl)
        {
            // Returns without touching mTestCaseDetails only when there are no parameter outputs
            // and either there are no test cases or none of the three fetch flags is set.
            if ((testCases == null || testCases.Count == 0 || !(fetchTestResult | fetchTestSteps | fetchParameterValues))
                && (parameterOutputs == null || parameterOutputs.Count == 0))
            {
                return;
            }

            DebugLogger.LogStart("SmartReportUtility", "QueryTestCaseDetail");
            TestCaseDetailedCollection testCaseDetails = null;

            // The field is replaced before the try, so after a failure it holds only what was
            // added before the exception.
            mTestCaseDetails = new List<SmartReportTestCaseFormat>();
            Stopwatch st = new Stopwatch();
            st.Start();
            try
            {
                List<int> tcIds = new List<int>();
                List<int> ids = testCases == null ? null : (testCases.Select(o => o.TestCaseId).ToList());

                List<int> revisions = testCases == null ? null : (testCases.Select(o => o.Rev).ToList());

                // Parameter output ids are used only when there are no test case ids. Revisions
                // stay null when testCases is null and line up by index with ids otherwise.
                if (ids == null || ids.Count == 0)
                {
                    ids = parameterOutputs == null ? null : (parameterOutputs.Select(o => o.TestCaseId).ToList());
                }

                testCaseDetails = mPersistenceServer.ServerElements.
                    GetTestCaseDetailsFromTestProject(ids, fetchTestResult,
                    fetchTestSteps, true, fetchParameterValues, true, revisions);

                if (testCaseDetails != null && testCaseDetails.Count > 0)
                {
                    TestCaseDetailedInfo testCaseInfo = null;
                    SmartReportTestCaseFormat testCaseDetail = null;
                    for (int index = 0; index < testCaseDetails.Count; index++)
                    {
                        testCaseInfo = testCaseDetails[index];
                        if (testCaseInfo != null && testCaseInfo.TestCaseID > 0)
                        {
                            // Only ids for which GetTestCaseDetail returns null get an entry here.
                            if (GetTestCaseDetail(testCaseInfo.TestCaseID) == null)
                            {
                                TestCaseStepsOutput testCase = null;
                                TestCaseParameterOutput testCaseParameterOutput = null;
                                if (testCases != null && testCases.Count > 0)
                                {
                                    // The matched test case and parameter output are both stamped
                                    // with the shared parameter URL passed in.
                                    testCase = testCases.Find(t => t.TestCaseId == testCaseInfo.TestCaseID);
                                    testCase.SharedParamterUri = testCaseSharedParameterUrl;
                                }

                                if (parameterOutputs != null && parameterOutputs.Count > 0)
                                {
                                    testCaseParameterOutput = parameterOutputs.Find(t => t.TestCaseId == testCaseInfo.TestCaseID);
                                    if (testCaseParameterOutput != null)
                                    {
                                        testCaseParameterOutput.SharedParamterUri = testCaseSharedParameterUrl;
                                    }
                                }

                                // The first two branches build the same entry. The matched
                                // testCase is passed whenever one was found, and null otherwise.
                                if (testCase != null && testCaseParameterOutput != null)
                                {
                                    testCaseDetail = new SmartReportTestCaseFormat(testCaseInfo.TestCaseID,
                                    testCaseInfo.Steps, testCaseInfo.TestCaseResults, testCase,
                                    testCaseParameterOutput, testCaseInfo.ParameterValues);
                                }
                                else if (testCase != null && testCaseParameterOutput == null)
                                {
                                    testCaseDetail = new SmartReportTestCaseFormat(testCaseInfo.TestCaseID,
                                   testCaseInfo.Steps, testCaseInfo.TestCaseResults, testCase,
                                   testCaseParameterOutput, testCaseInfo.ParameterValues);
                                }
                                else
                                {
                                    testCaseDetail = new SmartReportTestCaseFormat(testCaseInfo.TestCaseID,
                                    testCaseInfo.Steps, testCaseInfo.TestCaseResults, null,
                                    testCaseParameterOutput, testCaseInfo.ParameterValues);
                                }

                                if (mSmartReportServerElements != null && mSmartReportServerElements.AllTestCaseIdInTestPoint != null
                                    && mSmartReportServerElements.AllTestCaseIdInTestPoint.Count > 0)
                                {
                                    // When test point data exists, the entry's ID is swapped for
                                    // Item1 of the first tuple whose Item2 equals that ID. A tuple
                                    // (42, 1001) turns ID 1001 into 42. With no match or a
                                    // non-positive Item1, the test case id stays.
                                    Tuple<int, int> suiteEntry = mSmartReportServerElements.AllTestCaseIdInTestPoint.
                                        FirstOrDefault(t => testCaseDetail != null && t.Item2 == testCaseDetail.ID);
                                    int suiteId = suiteEntry == null ? 0 : suiteEntry.Item1;

                                    if (suiteId > 0)
                                    {
                                        testCaseDetail.ID = suiteId;
                                    }

                                }
                                mTestCaseDetails.Add(testCaseDetail);
                            }
                        }
                    }
                    // tcIds ends up holding the requested test case ids the server did not return.
                    // It stays empty when the server returned nothing, so no placeholders are made
                    // then.
                    tcIds = testCaseDetails.Select(x => x.TestCaseID).ToList();
                    tcIds = testCases.Select(x => x.TestCaseId).ToList().Except(tcIds).ToList();
                }
                // Placeholders are appended after the real entries.
                var emptyTcDetailedList = CreateEmptySmartReportTestCaseModel(tcIds);
                if (emptyTcDetailedList != null && emptyTcDetailedList.Count > 0)
                {
                    mTestCaseDetails.AddRange(emptyTcDetailedList);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not thrown, and the timing and end marker below are logged
                // either way.
                DebugLogger.LogError(ex);
            }

            st.Stop();
            DebugLogger.LogDebug(string.Format("Time taken is fetch TestCaseDetails: {0}", st.Elapsed));
            DebugLogger.LogEnd("SmartReportUtility", "QueryTestCaseDetail");
        }

        
        /// <summary>
        /// Gets the test case details
        /// </summary>
        private List<SmartReportTestCaseFormat> TestCaseFormat
        {
            get
            {
                // Returns the list field itself, so it reflects the last QueryTestCaseDetail call,
                // and changes made through it alter the stored list.
                return mTestCaseDetails;
            }
        }

        private List<SmartReportTestCaseFormat> SharedStepsFormat
        {
            get
            {
                // Returns the mSharedStepsDetail list itself, not a copy.
                return mSharedStepsDetail;
            }
        }

        /// <summary>
        /// Gets the workitems linked to the virtual entity
        /// </summary>

        private List<SmartReportData> VirtualEntityLinkedWorkItem
        {
            get
            {
                // Returns the mVirtualEntityLinkedWI list itself, not a copy.
                return mVirtualEntityLinkedWI;
            }
        }
    }
}
