/*
 * Supports smart report builds in four ways: it loads shared step details into the shared
 * mSharedStepsDetail list, wraps calls to the SFUtility SmartReport engine (CSS lists, work item
 * lists, HTML output and XML validation), turns flat link data into nested hierarchies, and maps
 * legacy report config names. The three hierarchy builders walk a flat collection depth first,
 * look up each item's own links in that collection and recurse. One StringBuilder of visited ids,
 * passed through every call, keeps an id from entering the tree twice.
 * GetSmartReportHierarchyRecursive then copies such a tree into SmartReportParam objects, and
 * CheckForLegacyReportConfigPath maps an old report config name to a new one through a mapping
 * file. Most methods with a try block log and swallow failures, while the CSS and HTML wrappers
 * log and rethrow.
 */
namespace torneTo.BAL
{
    using Aspose.Words;
    using Aspose.Words.Drawing;
    using Aspose.Words.Loading;
    using HtmlAgilityPack;
    using torneTo.Web.Common;
    using torneTo.Web.Common.Entities.TestCases;
    using torneTo.Web.Persistence;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using Util = SFUtility;
    using static SFUtility.SmartReport;
    using System.Collections.Concurrent;
    using Newtonsoft.Json;
    using Integration.Mongo;

    /// <summary>
    /// Class to encapsulate all the Smart Report related functionality
    /// </summary>
    internal partial class SmartReportUtility
    {
        /// <summary>
        /// To Query Shared Steps Details Method
        /// </summary>
        /// <param name="sharedSteps"> sharedSteps param</param>
        private void QuerySharedStepsDetails(List<SharedStepStepsOutput> sharedSteps, bool fetchParameterValues)
        {
            DebugLogger.LogStart("SmartReportUtility", "QuerySharedStepsDetails");

            // Returns before mSharedStepsDetail is replaced, so a null or empty request leaves the
            // list from the previous call in place.
            if (sharedSteps is null || sharedSteps.Count == 0)
            {
                return;
            }

            TestCaseDetailedCollection sharedStepsFromSS = null;
            // Each non-empty call starts a fresh list, dropping details from earlier calls; the
            // fetched and placeholder entries added below are all it will hold.
            mSharedStepsDetail = new List<SmartReportTestCaseFormat>();
            var oWatch = new Stopwatch();
            oWatch.Start();

            try
            {

                // Ids are taken in input order with duplicates kept, and one fetch covers all of
                // them.
                var wiIDs = sharedSteps.Select(o => o.SharedStepId).ToList(); //IDs to get from TFS/InMemory
                List<int> missingIds;
                var cachedWis = sharedSteps.Select(o => o.SharedStepId).ToList();
                sharedStepsFromSS = mPersistenceServer.ServerElements.GetSharedStepsCollection(wiIDs);
                if (sharedStepsFromSS is not null && sharedStepsFromSS.Count > 0)
                {
                    TestCaseDetailedInfo sharedStepInfo = null;
                    SmartReportTestCaseFormat sharedStepDetail = null;
                    for (int index = 0; index < sharedStepsFromSS.Count; index++)
                    {
                        sharedStepInfo = sharedStepsFromSS[index];
                        // An entry is skipped when it is null, has a non-positive id, or
                        // GetSharedStepsDetail already returns a detail for that id.
                        if (!(sharedStepInfo is null) && sharedStepInfo.TestCaseID > 0
                            && GetSharedStepsDetail(sharedStepInfo.TestCaseID) is null)
                        {
                            // The preview flag comes from the first input entry whose SharedStepId
                            // matches the fetched id, since Find returns the first match.
                            sharedStepDetail = new SmartReportTestCaseFormat(sharedStepInfo.TestCaseID,
                                sharedStepInfo.Steps, sharedStepInfo.TestCaseResults,
                                sharedSteps.Find(t => t.SharedStepId == sharedStepInfo.TestCaseID).isPreviewAttachment);
                            mSharedStepsDetail.Add(sharedStepDetail);
                        }
                    }
                    // Missing ids are the requested ids the fetch did not return, and Except also
                    // removes duplicates. Example: requesting 5, 8, 8, 11 and fetching 5 and 11
                    // gives missing 8 once.
                    cachedWis = sharedStepsFromSS.Select(x => x.TestCaseID).ToList();
                    missingIds = wiIDs.Except(cachedWis).ToList();
                }
                else
                {
                    // When nothing came back, every requested id counts as missing, duplicates
                    // included; CreateEmptySmartReportTestCaseModel removes them.
                    missingIds = wiIDs;
                }
                // Placeholder entries built from the id alone keep every requested shared step
                // represented in mSharedStepsDetail even when the fetch has no data for it.
                var emptySmartReportTestCaseModels = CreateEmptySmartReportTestCaseModel(missingIds);
                if (emptySmartReportTestCaseModels != null &&
                    emptySmartReportTestCaseModels.Count > 0)
                {
                    mSharedStepsDetail.AddRange(emptySmartReportTestCaseModels);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so mSharedStepsDetail keeps whatever was
                // added before the exception.
                DebugLogger.LogError(ex);
            }

            oWatch.Stop();
            DebugLogger.LogDebug(string.Format("Time taken is fetch SharedStepsFormat: {0}", oWatch.Elapsed));
            DebugLogger.LogEnd("SmartReportUtility", "QuerySharedStepsDetails");
        }

        /// <summary>
        /// Builds one id-only SmartReportTestCaseFormat per distinct id. It returns null rather
        /// than an empty list for null or empty input, so callers must check for null as
        /// QuerySharedStepsDetails does.
        /// </summary>
        private List<SmartReportTestCaseFormat> CreateEmptySmartReportTestCaseModel(List<int> wiIDs)
        {
            if (wiIDs is null || wiIDs.Count == 0)
            {
                return null;
            }
            var result = new List<SmartReportTestCaseFormat>();
            wiIDs = wiIDs.Distinct().ToList();
            for (var index = 0; index < wiIDs.Count; index++)
            {
                result.Add(new SmartReportTestCaseFormat(wiIDs[index]));
            }
            return result;
        }


        /// <summary>
        /// Gets Unique CSS List
        /// </summary>
        /// <param name="xmlContent"> xmlContent param</param>
        /// <returns> returns strings list content</returns>
        private List<string> SFGetXMLUniqueCssList(string xmlContent)
        {
            // Null is returned for null or empty content without calling the engine.
            List<string> uniqueCSS = null;

            // GetError in the catch is read from the same instance whose call failed.
            Util.SmartReport SS = new Util.SmartReport();
            if (string.IsNullOrEmpty(xmlContent))
            {
                return uniqueCSS;
            }

            try
            {
                uniqueCSS = SS.getUniqueCssList(xmlContent);
            }
            catch (Exception e)
            {
                string err = SS.GetError();
                DebugLogger.LogError("Syncfusion SFGetXMLUniqueCssList: " + err);
                DebugLogger.LogError(e);
                // The failure is logged with the engine's own error text, then passed on to the
                // caller.
                throw e;
            }
            return uniqueCSS;
        }

        /// <summary>
        /// Gets XML Work items Method
        /// </summary>
        /// <param name="xmlContent"> xmlContent param</param>
        private IList<Util.XMLStrct> SFGetXMLWorkitems(string xmlContent)
        {
            // Unlike the CSS and HTML wrappers, this one swallows engine failures and leaves the
            // result null. A null or empty list is logged as an error but still returned, so
            // callers must handle both.
            Util.SmartReport SS = new Util.SmartReport();
            IList<Util.XMLStrct> workitems = null;
            try
            {
                workitems = SS.getXMLWorkitems(xmlContent);
            }
            catch (Exception e)
            {
                string err = SS.GetError();
                DebugLogger.LogError("Syncfusion SFGetXMLWorkitems: " + err);
                DebugLogger.LogError("Syncfusion SFGetXMLWorkitems: " + err);
                DebugLogger.LogError(e);
            }
            if (workitems is null || workitems.Count == 0)
            {
                DebugLogger.LogError("Syncfusion SFGetXMLWorkitems is null/empty");
            }

            return workitems;
        }

        /// <summary>
        /// Gets Html Method
        /// </summary>
        /// <param name="xmlContent"> xmlContent param</param>
        /// <param name="smartReportData"> smartReportData param</param>
        /// <param name="cssContent"> cssContent param</param>
        private string SFGetHtml(string xmlContent, string smartReportData, string cssContent, 
            bool onlyBodyHtml = false
            )
        {
            Util.SmartReport SS = new Util.SmartReport();
            String htmlStr = string.Empty;
            var oWatch = new Stopwatch();
            oWatch.Start();

            DebugLogger.LogDebug("SmartReportUtility.SFGetHtml: Start");
            try
            {
                // Only a true flag uses the four-argument overload; false calls the three-argument
                // one rather than passing false through.
                if (onlyBodyHtml)
                    htmlStr = SS.GetHTML(xmlContent, smartReportData, cssContent, onlyBodyHtml
                );
                else
                    htmlStr = SS.GetHTML(xmlContent, smartReportData, cssContent);
            }
            catch (Exception e)
            {
                string err = SS.GetError();
                DebugLogger.LogError("Syncfusion SFGetHtml: " + err);
                DebugLogger.LogError(e);
                // Failures are logged with the engine's error text and rethrown, so no partial
                // HTML is returned.
                throw e;
            }
            oWatch.Stop();
            // The third figure is ElapsedMilliseconds, the whole duration in milliseconds, not the
            // part after the seconds. A run of 1.25 seconds logs 0:1:1250.
            DebugLogger.LogDebug(string.Format("Time taken to Syncfusion GetHtml is : {0}:{1}:{2} min:sec:mil", oWatch.Elapsed.Minutes, oWatch.Elapsed.Seconds, oWatch.ElapsedMilliseconds));
            DebugLogger.LogDebug("SmartReportUtility.SFGetHtml: End");
            return htmlStr;
        }

        /// <summary>
        /// Gets ValidateXML Method
        /// </summary>
        /// <param name="xmlContent"> xmlContent param</param>
        private bool SFValidateXML(string xmlContent)
        {
            Util.SmartReport SS = new Util.SmartReport();
            bool Validate = false;
            try
            {
                // False means either the engine judged the XML invalid or the call threw; the two
                // cases differ only in the log.
                Validate = SS.ValidateXML(xmlContent);
                DebugLogger.LogDebug("Syncfusion SFValidateXML is " + Validate.ToString());
            }
            catch (Exception e)
            {
                string err = SS.GetError();
                DebugLogger.LogError("Syncfusion SFValidateXML: " + err);
                DebugLogger.LogError(e);
            }
            return Validate;
        }

        /// <summary>
        /// Constant holding the string [Any]
        /// </summary>
        private static string CONST_TYPE_ANY = "[Any]";

        /// <summary>
        /// Construct a ordered Hierarchy tree based on the flat Collection of Child and Parent Links
        /// </summary>
        /// <param name="workItemsDirectLinkInfoCollection">Flat collection Child and Parent Links</param>
        /// <param name="workItemHierarchyInfoCollection">Ordered Hierarchy tree based on the flat Collection of Child and Parent Links</param>
        public void SetUpdateIdLinkStructureByDirectLinksHierarchy(List<WorkItemUpdateIdCollection> workItemsDirectLinkInfoCollection, WorkItemHierarchyInfoCollection workItemHierarchyInfoCollection, StringBuilder cateredIds, int level = 0)
        {
            DebugLogger.LogStart("SmartReportUtility", "SetUpdateIdLinkStructureByDirectLinksHierarchy");
            try
            {
                // The top-level call normally starts at 0. Deeper levels go through
                // SetUpdateIdLinkStructureByDirectLinksHierarchyRecursively, whose own guard
                // limits the tree.
                if (level > 8)
                {
                    return;
                }

                foreach (WorkItemUpdateIdCollection workItemsDirectLinkInfo in workItemsDirectLinkInfoCollection)
                {
                    // cateredIds is shared by the whole walk, top level and recursion alike. An id
                    // already placed anywhere in the tree, even under another parent, is skipped
                    // here, so the first depth-first visit wins.
                    if (!UpdateIdAlreadyExists(cateredIds,workItemsDirectLinkInfo))
                    {
                        // Ids are stored as "id-" text so the membership check can split on '-'.
                        // After ids 12 and 7 the builder holds "12-7-", which splits to 12, 7 and
                        // an empty entry, so 7 matches exactly and 1 does not match 12.
                        cateredIds.Append(workItemsDirectLinkInfo.WorkItemId.ToString()).Append("-");

                        WorkItemHierarchyInfo parentWorkItemHierarchyInfo = new WorkItemHierarchyInfo();
                        parentWorkItemHierarchyInfo.Id = workItemsDirectLinkInfo.WorkItemId;
                        parentWorkItemHierarchyInfo.WorkItemUpdateId = workItemsDirectLinkInfo.WorkItemUpdateId;
                        workItemHierarchyInfoCollection.Add(parentWorkItemHierarchyInfo);

                        // The lookup searches the same flat list for this id. It finds this entry
                        // or, when an id appears more than once, the first entry with that id, and
                        // that entry's links become the children.
                        var childLink = workItemsDirectLinkInfoCollection.Find(i => i.WorkItemId == parentWorkItemHierarchyInfo.Id);
                        if (childLink.WorkItemUpdateIdLinkCollection != null && childLink.WorkItemUpdateIdLinkCollection.Count != 0)
                        {
                            // The child depth is computed per sibling, so every sibling in the
                            // same loop starts its subtree at the same depth.
                            var childLevel = level + 1;
                            // Links is set before recursing, so a node whose children are all
                            // skipped as already placed still gets an empty, non-null Links
                            // collection.
                            parentWorkItemHierarchyInfo.Links = new WorkItemHierarchyInfoCollection();
                            this.SetUpdateIdLinkStructureByDirectLinksHierarchyRecursively(childLink.WorkItemUpdateIdLinkCollection, workItemsDirectLinkInfoCollection, parentWorkItemHierarchyInfo.Links, cateredIds, childLevel);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, and the collection keeps the nodes added so
                // far.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartReportUtility", "SetUpdateIdLinkStructureByDirectLinksHierarchy");
        }

        /// <summary>
        /// Construct a ordered Hierarchy tree based on the flat Collection of Child and Parent Links
        /// </summary>
        /// <param name="workItemsDirectLinkInfoCollection">Flat collection Child and Parent Links</param>
        /// <param name="flatWorkItemsDirectLinkInfoCollection">Flat collection Child and Parent Links</param>
        /// <param name="workItemHierarchyInfoCollection">Ordered Hierarchy tree based on the flat Collection of Child and Parent Links</param>
        public void SetUpdateIdLinkStructureByDirectLinksHierarchyRecursively(List<WorkItemUpdateIdLinkCollection> workItemsDirectLinkInfoCollection, List<WorkItemUpdateIdCollection> flatWorkItemsDirectLinkInfoCollection, WorkItemHierarchyInfoCollection workItemHierarchyInfoCollection, StringBuilder cateredIds, int level = 0)
        {
            DebugLogger.LogStart("SmartReportUtility", "SetUpdateIdLinkStructureByDirectLinksHierarchyRecursively");
            try
            {
                // Depths up to 8 are built, and at depth 9 the call returns at once. Example: a
                // chain of 11 linked items under a top-level entry yields only the first nine, and
                // the depth-8 node keeps the empty Links collection its caller created.
                if (level>8)
                {
                    return;
                }

                foreach (WorkItemUpdateIdLinkCollection workItemsDirectLinkInfo in workItemsDirectLinkInfoCollection)
                {
                    // Checked against the shared cateredIds, so a link back to an ancestor or to
                    // an item already placed elsewhere adds nothing, which stops cycles.
                    if (!UpdateIdAlreadyExistsRecursively(cateredIds, workItemsDirectLinkInfo))
                    {
                        cateredIds.Append(workItemsDirectLinkInfo.WorkItemId.ToString()).Append("-");

                        // A link whose target has no entry in the flat list is marked as catered
                        // above but adds no node, so that id will not appear later in the tree
                        // either.
                        var childLink = flatWorkItemsDirectLinkInfoCollection.Find(i => i.WorkItemId == workItemsDirectLinkInfo.WorkItemId);
                        if (childLink != null)
                        {
                            WorkItemHierarchyInfo childWorkItemHierarchyInfo = new WorkItemHierarchyInfo();
                            childWorkItemHierarchyInfo.Id = workItemsDirectLinkInfo.WorkItemId;
                            // Link metadata comes from the link record, while the update id comes
                            // from the target's own flat entry.
                            childWorkItemHierarchyInfo.LinkType = workItemsDirectLinkInfo.LinkType;
                            childWorkItemHierarchyInfo.Comment = workItemsDirectLinkInfo.Comment;
                            childWorkItemHierarchyInfo.LinkTypeRevisedByDisplayName = workItemsDirectLinkInfo.LinkTypeRevisedByDisplayName;
                            childWorkItemHierarchyInfo.LinkTypeRevisedById = workItemsDirectLinkInfo.LinkTypeRevisedById;
                            childWorkItemHierarchyInfo.LinkTypeRevisedDate = workItemsDirectLinkInfo.LinkTypeRevisedDate;
                            childWorkItemHierarchyInfo.WorkItemUpdateId = childLink.WorkItemUpdateId;
                            workItemHierarchyInfoCollection.Add(childWorkItemHierarchyInfo);

                            if (childLink.WorkItemUpdateIdLinkCollection != null && childLink.WorkItemUpdateIdLinkCollection.Count != 0)
                            {
                                // Same depth handling as the top level. Each sibling's subtree
                                // starts one level below this one.
                                var childLevel = level + 1;
                                childWorkItemHierarchyInfo.Links = new WorkItemHierarchyInfoCollection();
                                this.SetUpdateIdLinkStructureByDirectLinksHierarchyRecursively(childLink.WorkItemUpdateIdLinkCollection, flatWorkItemsDirectLinkInfoCollection, childWorkItemHierarchyInfo.Links, cateredIds, childLevel);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartReportUtility", "SetUpdateIdLinkStructureByDirectLinksHierarchyRecursively");
        }

        /// <summary>
        /// Construct a ordered Hierarchy tree based on the flat Collection of Child and Parent Links
        /// </summary>
        /// <param name="workItemsDirectLinkInfoCollection">Flat collection Child and Parent Links</param>
        /// <param name="flatWorkItemsDirectLinkInfoCollection">Flat collection Child and Parent Links</param>
        /// <param name="workItemHierarchyInfoCollection">Ordered Hierarchy tree based on the flat Collection of Child and Parent Links</param>
        public void SetLinkStructureByDirectLinksHierarchy(WorkItemHierarchyInfoCollection workItemsDirectLinkInfoCollection, WorkItemHierarchyInfoCollection flatWorkItemsDirectLinkInfoCollection, WorkItemHierarchyInfoCollection workItemHierarchyInfoCollection, StringBuilder cateredIds, int level = 0)
        {
            DebugLogger.LogStart("SmartReportUtility", "SetLinkStructureByDirectLinksHierarchy");
            try
            {
                // The same nine-level limit applies; this method checks it on itself because it
                // recurses directly.
                if(level>8)
                {
                    return;
                }

                foreach (WorkItemHierarchyInfo workItemsDirectLinkInfo in workItemsDirectLinkInfoCollection)
                {
                    // Matches on Id instead of WorkItemId, with the visited-id text shared across
                    // the recursion the same way.
                    if (!IdAlreadyExists(cateredIds,workItemsDirectLinkInfo))
                    {
                        cateredIds.Append(workItemsDirectLinkInfo.Id.ToString()).Append("-");

                        WorkItemHierarchyInfo parentWorkItemHierarchyInfo = new WorkItemHierarchyInfo();
                        parentWorkItemHierarchyInfo.Id = workItemsDirectLinkInfo.Id;
                        // Only Id and RevisionId are copied; other fields of the source item stay
                        // at their defaults in the new node.
                        parentWorkItemHierarchyInfo.RevisionId = workItemsDirectLinkInfo.RevisionId;
                        workItemHierarchyInfoCollection.Add(parentWorkItemHierarchyInfo);

                        var childLink = flatWorkItemsDirectLinkInfoCollection.Find(i => i.Id == parentWorkItemHierarchyInfo.Id);
                        // Children are followed only when the matching flat entry exists, has
                        // links and has AllLinkTypes false. A node whose entry has AllLinkTypes
                        // true stays a leaf with null Links.
                        if (childLink != null && childLink.Links != null && childLink.Links.Count != 0 && !childLink.AllLinkTypes)
                        {
                            var childLevel = level + 1;
                            parentWorkItemHierarchyInfo.Links = new WorkItemHierarchyInfoCollection();
                            // The child links are walked as a new list, but the lookup still goes
                            // through the full flat collection, so a child's own links come from
                            // its flat entry, not from the nested copy.
                            this.SetLinkStructureByDirectLinksHierarchy(childLink.Links, flatWorkItemsDirectLinkInfoCollection, parentWorkItemHierarchyInfo.Links, cateredIds, childLevel);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartReportUtility", "SetLinkStructureByDirectLinksHierarchy");
        }

        /// <summary>
        /// Tests whether the work item id is already in the '-' separated visited text. The whole
        /// string is rebuilt and split on each call, so the cost grows with the number of items
        /// visited.
        /// </summary>
        private bool UpdateIdAlreadyExists(StringBuilder cateredIds, WorkItemUpdateIdCollection workItemsDirectLinkInfo)
        {
            DebugLogger.LogStart("SmartReportUtility", "UpdateIdAlreadyExists");
            bool retvalue = cateredIds.ToString().Split(new[] { '-' }).Contains(workItemsDirectLinkInfo.WorkItemId.ToString());
            DebugLogger.LogEnd("SmartReportUtility", "UpdateIdAlreadyExists");
            if (retvalue)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same test as UpdateIdAlreadyExists, applied to a link record's WorkItemId.
        /// </summary>
        private bool UpdateIdAlreadyExistsRecursively(StringBuilder cateredIds, WorkItemUpdateIdLinkCollection workItemsDirectLinkInfo)
        {
            DebugLogger.LogStart("SmartReportUtility", "UpdateIdAlreadyExistsRecursively");
            bool retvalue = cateredIds.ToString().Split(new[] { '-' }).Contains(workItemsDirectLinkInfo.WorkItemId.ToString());
            DebugLogger.LogEnd("SmartReportUtility", "UpdateIdAlreadyExistsRecursively");
            if (retvalue)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same test applied to WorkItemHierarchyInfo.Id, used by
        /// SetLinkStructureByDirectLinksHierarchy.
        /// </summary>
        private bool IdAlreadyExists(StringBuilder cateredIds, WorkItemHierarchyInfo workItemsDirectLinkInfo)
        {
            DebugLogger.LogStart("SmartReportUtility", "IdAlreadyExists");
            bool retvalue = cateredIds.ToString().Split(new[] { '-' }).Contains(workItemsDirectLinkInfo.Id.ToString());
            DebugLogger.LogEnd("SmartReportUtility", "IdAlreadyExists");
            if (retvalue)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills the SmartReportParam object in a Recursive way
        /// </summary>
        /// <param name="workItemHierarchyInfoCollection">collection of work items to fill the smart report params object</param>
        /// <param name="smartReportParams">smart report params populated with hierarchy details</param>
        /// <returns></returns>
        public List<SmartReportParam> GetSmartReportHierarchyRecursive(WorkItemHierarchyInfoCollection workItemHierarchyInfoCollection, List<SmartReportParam> smartReportParams)
        {
            DebugLogger.LogStart("SmartReportUtility", "GetSmartReportHierarchyRecursive");
            try
            {
                // Each node becomes one SmartReportParam appended to the caller's list, which is
                // also returned. Children go into a fresh list that becomes that param's Links, so
                // the output mirrors the input tree.
                foreach (WorkItemHierarchyInfo workItemHierarchyInfo in workItemHierarchyInfoCollection)
                {
                    SmartReportParam smartReportParam = new SmartReportParam();
                    smartReportParam.WorkItemId = workItemHierarchyInfo.Id;
                    smartReportParam.WorkItemRevisionId = workItemHierarchyInfo.RevisionId;
                    smartReportParam.WorkItemUpdateId = workItemHierarchyInfo.WorkItemUpdateId;
                    smartReportParams.Add(smartReportParam);

                    // Nodes with AllLinkTypes true, or with null or empty Links, produce a param
                    // whose Links is left unset.
                    if (workItemHierarchyInfo.Links != null && workItemHierarchyInfo.Links.Count > 0 && !workItemHierarchyInfo.AllLinkTypes)
                    {
                        List<SmartReportParam> childLinkSmartReportParams = new List<SmartReportParam>();
                        List<SmartReportParam> linkedSmartReportParams = GetSmartReportHierarchyRecursive(workItemHierarchyInfo.Links, childLinkSmartReportParams);
                        smartReportParam.Links = linkedSmartReportParams;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is logged, and the list is returned with the params added before
                // it.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartReportUtility", "GetSmartReportHierarchyRecursive");
            return smartReportParams;
        }

        /// <summary>
        /// Check for the .rmap if apllicable.
        /// </summary>
        /// <param name="reportPath"></param>
        /// <returns>return reportpath as it is or check for new reportpath from rmap and return</returns>
        public string CheckForLegacyReportConfigPath(string reportPath) 
        {
            DebugLogger.LogStart("SmartReportUtility", "CheckForLegacyReportPath");
            string retValue = string.Empty;
            try
            {
                // Example: for reports/Sales.xml the name is Sales and the mapping file is
                // reports/Legacy-Reports-Config-Mapping.rmap. When GetDirectoryName returns null,
                // the workspace folder is searched instead.
                var configName = Path.GetFileNameWithoutExtension(reportPath);
                var legacyMappingfilePath = System.IO.Path.Combine((Path.GetDirectoryName(reportPath) ?? CommonUtility.WorkspaceFolder), "Legacy-Reports-Config-Mapping.rmap");
                if (File.Exists(legacyMappingfilePath))
                {
                    var document = XDocument.Load(legacyMappingfilePath);
                    // The mapping XPath and the old and new element names come from constants;
                    // only the first descendant of each name within a mapping counts.
                    var mappings = document.XPathSelectElements(CONST_LEGACY_REPORT_MAPPINGS_XPATH).ToList();
                    foreach (var mapping in mappings)
                    {
                        var oldReport = mapping.Descendants(CONST_OLD_CONFIG_NAME).FirstOrDefault();
                        var newReport = mapping.Descendants(CONST_NEW_CONFIG_NAME).FirstOrDefault();

                        if (oldReport != null && newReport != null)
                        {
                            // Names are compared exactly, case included, and the first matching
                            // mapping wins.
                            if (oldReport.Value == configName)
                            {
                                // The mapped value itself is returned, not a path built from it.
                                retValue = newReport.Value;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartReportUtility", "CheckForLegacyReportPath");
            // An empty string means no mapping file, no match or a load error, and callers cannot
            // tell these apart.
            return retValue;
        }
    }
}
