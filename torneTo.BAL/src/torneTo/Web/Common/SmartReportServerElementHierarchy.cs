/*
 * Builds a tree of SmartReportServerElement levels by matching a flat set of server elements
 * against a configured XML hierarchy, where each XML entry names a work item type or the [Any]
 * wildcard, a list of named properties and the child entries under links. Each constructor fills
 * one level through its own SetServerElementsHierarchy overload. One overload follows each
 * element's Children, one admits elements by a link dictionary, and one looks up elements named by
 * report parameters, with an optional link-detail list. An admitted element may get a nested level
 * through CreateLinkHierarchy, with its id as the parent id. While a level is built,
 * CheckPropertiesToBeQueried records which test cases, shared steps, parameters and
 * linked-work-item parents later queries need, and MergeAllFieldsOfLinkedHierarchy folds each
 * child level's records, ids and flags into its parent, so the top instance holds the totals for
 * the whole tree.
 */
using torneTo.Web.Persistence;
using Sf = SFUtility;
using System;
using System.Collections.Generic;
using System.Linq;
using torneTo.Web.Common;
using torneTo.BAL;

namespace torneTo.Web.Common
{
    internal class SmartReportServerElementHierarchy
    {
        /// <summary>
        /// Property key that asks for linked work items of an element; when an XML entry lists it,
        /// CheckPropertiesToBeQueried records the element as a linked-work-item parent and merges
        /// the entry's settings into the tree-wide linked-work-item setting.
        /// </summary>
        public static string CONST_REF_VIRTUALENTITY_LINKEDWI = "iG.LinkedWorkitemType";
        public static string CONST_ATTACHMENT = "Attachment";
        public static string CONST_REF_TESTRESULT = "iG.TestResult";
        /// <summary>
        /// Property whose value, when present, stands in for the element's own id in the Test Point
        /// steps record and in the plain linked-work-item parent list.
        /// </summary>
        public static string CONST_REF_TESTCASEID = "Test Case Id";
        public static string CONST_WI_TYPE_TESTPOINT = "Test Point";
        public static string CONST_WI_TYPE_TESTCASE = "Test Case";
        public static string CONST_WI_TYPE_SHAREDSTEP = "Shared Steps";
        /// <summary>
        /// Wildcard with three uses here: as an XML workItemType it matches any element whose type
        /// has no entry of its own and stops XML-order sorting; as the only link type it admits any
        /// link from the parent; in the merged linked-work-item link type it stands for all types.
        /// </summary>
        public static string CONST_TYPE_ANY = "[Any]";
        /// <summary>
        /// Reference name looked up in the link type definitions when the link filter is off, so a
        /// dictionary-based level then admits elements through child-type links from the parent.
        /// </summary>
        public static string CONST_LINKTYPE_CHILD_REFERENCE = "System.LinkTypes.Hierarchy-Forward";
        private bool mIsTestStepsPropertyExist = false;
        private bool mIsTestResultPropertyExist = false;
        private bool mIncludeSubSharedSteps = false;
        /// <summary>
        /// Decides whether the link-type checks run; each constructor sets it before building, and
        /// CreateLinkHierarchy passes it down so child levels start from the same setting.
        /// </summary>
        private bool mApplyLinkFilter = false;
        /// <summary>
        /// Passed unchanged to every child level, so the whole tree agrees on whether
        /// linked-work-item parents are kept with revisions and update ids or as plain ids.
        /// </summary>
        private bool mIsVELinkedWITypeRevBased = false;
        /// <summary>
        /// Ids of the elements admitted at this level, sorted and without duplicates once the build
        /// ends; the WorkitemIDsTopLevel property hands out this same list object.
        /// </summary>
        private List<int> mWorkitemIDsTopLevel = new List<int>();
        /// <summary>
        /// Ids from all levels below this one, sorted and without duplicates; the dictionary-based
        /// link check reads it to keep an element already placed under another element from also
        /// showing at the top level.
        /// </summary>
        private List<int> mWorkitemIDsLinked = new List<int>();
        /// <summary>
        /// Source-to-target link details, set only by the parameter-based constructor and handed to
        /// every child level it creates.
        /// </summary>
        private List<IServerElementLinkDetail> mServerElementLinksCol;
        private List<TestCaseStepsOutput> mAllTestCasesInHierarchy = new List<TestCaseStepsOutput>();
        private List<SharedStepStepsOutput> mAllSharedStepsInHierarchy = new List<SharedStepStepsOutput>();
        /// <summary>
        /// Plain ids of linked-work-item parents; an element with a positive Test Case Id value
        /// contributes that id instead of its own.
        /// </summary>
        private List<int> mAllVirtualEntityLinkedWIParentIDsInHierarchy = new List<int>();
        /// <summary>
        /// Work item id mapped to revision, filled only in revision-based mode when the element has
        /// no positive update id; the first revision seen for an id is kept.
        /// </summary>
        private Dictionary<int, int> mAllVirtualEntityLinkedWIRevParentIDsInHierarchy = new Dictionary<int, int>();
        /// <summary>
        /// Pairs of work item id and update id, filled only in revision-based mode when the update
        /// id is positive.
        /// </summary>
        private List<Tuple<int, int>> mAllVirtualEntityLinkedWIUpdateParentIDsInHierarchy = new List<Tuple<int, int>>();
        /// <summary>
        /// Pairs of Test Point id and the test case id read from its Test Case Id property.
        /// </summary>
        private List<Tuple<int, int>> mTestCaseIdInTestPoint = new List<Tuple<int, int>>();
        private List<SmartReportServerElement> mSmartReportServerElements = new List<SmartReportServerElement>();
        private List<TestCaseParameterOutput> mAllTestCasesParameterOutputs = new List<TestCaseParameterOutput>();
        /// <summary>
        /// Tree-wide linked-work-item setting: work item types and link types as sorted comma
        /// lists, plus properties keyed by name with the first value kept.
        /// </summary>
        private SFUtility.smartReportLinkedWorkitem mAllVirtualEntityLinkedWIProperty=new Sf.smartReportLinkedWorkitem();

        /// <summary>
        /// Builds a level by following each element's Children list; this build path stores the
        /// link filter flag but never runs a link check, and IsLinkTypeFilterApplied ends false.
        /// </summary>
        public SmartReportServerElementHierarchy (List<Sf.XMLStrct> xmlWIHierarchy, List<IServerElement> serverElements, bool applyLinkTypeFIlter, int parentWiId = -1,bool sortingAsPerXml= true, bool isLinkedWITypeRevisionBased = false)
        {
            SortingAsPerXML = sortingAsPerXml;
            XmlWIHierarchy = xmlWIHierarchy;
            mParentWorkItemId = parentWiId;
            mApplyLinkFilter = applyLinkTypeFIlter;
            mIsVELinkedWITypeRevBased = isLinkedWITypeRevisionBased;
            // The flags and parent id above must be set first, because the build reads them and
            // passes them to every child level it creates.
            SetServerElementsHierarchy(serverElements, xmlWIHierarchy);
            IsLinkTypeFilterApplied = false;
        }

        /// <summary>
        /// Builds a level from the full element list, admitting each element by the links recorded
        /// for its parent in the dictionary, which is keyed by parent id.
        /// </summary>
        public SmartReportServerElementHierarchy(List<Sf.XMLStrct> xmlWIHierarchy, List<IServerElement> serverElements, Dictionary<int, List<LinkInfo>> wiLinkInfoDic, List<LinkTypeInfo> linkTypeDefinition, bool applyLinkTypeFIlter, int parentWiId = -1, bool sortingAsPerXml = true, bool isLinkedWITypeRevisionBased = false)
        {
            SortingAsPerXML = sortingAsPerXml;
            XmlWIHierarchy = xmlWIHierarchy;
            mParentWorkItemId = parentWiId;
            mIsVELinkedWITypeRevBased = isLinkedWITypeRevisionBased;
            // Filtering turns on only when requested, both link collections have entries and the
            // first XML entry is configured for link types; only the first entry's flag counts for
            // the whole level. Otherwise mApplyLinkFilter keeps its false default.
            if (applyLinkTypeFIlter && wiLinkInfoDic != null && wiLinkInfoDic.Count > 0 && linkTypeDefinition != null && linkTypeDefinition.Count > 0 && xmlWIHierarchy != null && xmlWIHierarchy.Count > 0 && xmlWIHierarchy[0].isConfigLinkType)
            {
                mApplyLinkFilter = true;
            }
            SetServerElementsHierarchy(serverElements, xmlWIHierarchy, wiLinkInfoDic, linkTypeDefinition);
            IsLinkTypeFilterApplied = true;
        }
        /// <summary>
        /// Builds a level from report parameters, each naming a work item id with an optional
        /// revision, an update id and its own nested parameters in Links; the link-detail list,
        /// when given, filters by parent-to-target links.
        /// </summary>
        public SmartReportServerElementHierarchy(List<Sf.XMLStrct> xmlWIHierarchy, List<IServerElement> serverElements, List<SmartReportParam> workItemInfos, List<IServerElementLinkDetail> serverElementLinksCol, bool applyLinkTypeFIlter, int parentWiId = -1, bool sortingAsPerXml = true, bool isLinkedWITypeRevisionBased = false)
        {
            SortingAsPerXML = sortingAsPerXml;
            XmlWIHierarchy = xmlWIHierarchy;
            mServerElementLinksCol = serverElementLinksCol;
            // A null or empty link list turns filtering off, which also keeps the link check from
            // searching a missing list.
            mApplyLinkFilter = applyLinkTypeFIlter && serverElementLinksCol!=null && serverElementLinksCol.Count>0;
            mParentWorkItemId = parentWiId;
            mIsVELinkedWITypeRevBased = isLinkedWITypeRevisionBased;
            SetServerElementsHierarchy(serverElements, xmlWIHierarchy, workItemInfos);
            IsLinkTypeFilterApplied = true;
        }

        /// <summary>
        /// Both id lists are returned as the live objects; MergeAllFieldsOfLinkedHierarchy appends
        /// to a child's top-level list through this property.
        /// </summary>
        public List<int> WorkitemIDsTopLevel { get { return mWorkitemIDsTopLevel; } }
        public List<int> WorkitemIDsLinked { get { return mWorkitemIDsLinked; } }

        /// <summary>
        /// Reports which constructor built the level, not whether links were filtered: the two
        /// link-aware constructors set it to true even when mApplyLinkFilter stays false.
        /// </summary>
        public bool IsLinkTypeFilterApplied { get; private set; }

        public bool SortingAsPerXML { get; private set;}

        public List<Sf.XMLStrct> XmlWIHierarchy { get; private set; }

        /// <summary>
        /// These three flags turn true when any element of this level or of any merged child level
        /// asked for the matching property, and nothing here turns them back to false.
        /// </summary>
        public bool IsAllHierarchyTestResultPropertyExist { get; private set; }

        public bool IsAllHierarchyTestStepsPropertyExist { get; private set; }

        public bool IsAllHierarchyTestStepsParameterValuesPropertyExist { get; private set; }

        public List<SmartReportServerElement> SmartReportServerElements
        {
            get { return mSmartReportServerElements; }
        }

        public List<int> AllVirtualEntityLinkedWIParentIDs
        {
            get { return mAllVirtualEntityLinkedWIParentIDsInHierarchy; }
        }

        public Dictionary<int, int> AllVirtualEntityLinkedWIRevParentIDs
        {
            get { return mAllVirtualEntityLinkedWIRevParentIDsInHierarchy; }
        }

        public List<Tuple<int, int>> AllVirtualEntityLinkedWIUpdateParentIDs
        {
            get { return mAllVirtualEntityLinkedWIUpdateParentIDsInHierarchy; }
        }

        public List<Tuple<int, int>> AllTestCaseIdInTestPoint
        {
            get { return mTestCaseIdInTestPoint; }
        }

        public List<TestCaseStepsOutput> AllTestCases
        {
            get { return mAllTestCasesInHierarchy; }
        }

        public List<SharedStepStepsOutput> AllSharedSteps
        {
            get { return mAllSharedStepsInHierarchy; }
        }

        public SFUtility.smartReportLinkedWorkitem AllVirtualEntityLinkedWIProperty
        {
            get { return mAllVirtualEntityLinkedWIProperty; }
        }

        public List<TestCaseParameterOutput> AllTestCaseParameters
        {
            get { return mAllTestCasesParameterOutputs; }
        }

        public bool IsVirtualEntityLinkedWITypeRevisionBased
        {
            get { return mIsVELinkedWITypeRevBased; }
        }
            
        

        bool mPreviewAttachment = true;

        /// <summary>
        /// Id of the element this level hangs under, or -1 at the top; compared to element Id in
        /// the dictionary-based build, to TemporaryId for test results in the parameter-based
        /// build, and used as the source id by both link checks.
        /// </summary>
        int mParentWorkItemId = -1;

        #region private methods 

        /// <summary>
        /// Resolves a Test Results element to the entry for this parent: it takes the Id of the
        /// element whose TemporaryId equals mParentWorkItemId, then looks for an element with the
        /// wanted TemporaryId whose Title contains that Id as text.
        /// </summary>
        private IServerElement GetSpecficSeverElementforTestResult(List<IServerElement> serverElements, IServerElement serverElement, SmartReportParam info)
        {
            // Returns null if no element has the parent's TemporaryId, so this item is dropped.
            IServerElement parentElement = serverElements.FirstOrDefault(x => x != null && x.TemporaryId == mParentWorkItemId);
            if (parentElement == null)
                return null;
            int ParentWorkTemporaryId = parentElement.Id;
            serverElement = serverElements.FirstOrDefault(x => x != null && x.TemporaryId == info.WorkItemId && !string.IsNullOrEmpty(x.Title) && x.Title.Contains(ParentWorkTemporaryId.ToString())); //Title consists of work item id's of test result and its parent work item id.
            return serverElement;
        }
        
        /// <summary>
        /// Walks the report parameters in order; each one that resolves to an element and passes
        /// the XML and link checks becomes a SmartReportServerElement, and its own parameters in
        /// Links build the next level. Elements are only looked up in the flat list, never created,
        /// and empty inputs leave the level empty.
        /// </summary>
        private void SetServerElementsHierarchy(List<IServerElement> serverElements, List<Sf.XMLStrct> xmlWIHierarchy, List<SmartReportParam> workItemInfos)
        {
            if (serverElements == null || serverElements.Count == 0 || workItemInfos == null || workItemInfos.Count==0 || xmlWIHierarchy == null || xmlWIHierarchy.Count == 0)
                return;

            SmartReportParam info = null;
            IServerElement serverElement = null;
            string wiType = string.Empty;

            for (int i = 0; i < workItemInfos.Count; i++)
            {
                info = workItemInfos[i];
                // Parameters with an id of zero or less are skipped.
                if (info != null && (info.WorkItemId>0))
                {
                    // Looks first for a matching Id and only then for a matching TemporaryId, so
                    // an element whose Id equals the wanted number wins.
                    serverElement = serverElements.FirstOrDefault(x => x != null && x.Id == info.WorkItemId);
                    if(serverElement==null)
                        serverElement = serverElements.FirstOrDefault(x => x != null && x.TemporaryId == info.WorkItemId);

                    // When a positive revision is asked for and the found element has another one,
                    // the search repeats by TemporaryId and Revision together; if no element has
                    // that pair, serverElement becomes null and the parameter is skipped.
                    if (info.WorkItemRevisionId>0 && serverElement != null && info.WorkItemRevisionId != serverElement.Revision)
                    {
                        DebugLogger.LogInfo("serverElement revision not match: serverElement TemporaryId is : " + serverElement.TemporaryId.ToString() + " serverElement revision is : " + serverElement.Revision.ToString() +" and required WorkItemRevisionId is : "+ info.WorkItemRevisionId.ToString());
                        serverElement = serverElements.FirstOrDefault(x => x != null && x.TemporaryId == info.WorkItemId && x.Revision == info.WorkItemRevisionId);
                    }

                    if (serverElement != null)
                    {
                        // The type is captured before the Test Results swap below, so the XML
                        // lookup uses the type of the first match even if the swap changes or
                        // nulls the element.
                        wiType = serverElement.Type;

                        // A Test Results element is replaced by the one whose Title carries the
                        // parent's Id; if none is found the element is null, and reading its
                        // TemporaryId in the try below throws, so the error is logged and nothing
                        // is added for this parameter.
                        if (serverElement.Type == "Test Results")
                        {
                            serverElement = GetSpecficSeverElementforTestResult(serverElements, serverElement, info);     
                        }
                        
                        // Case-insensitive exact type match first, then the [Any] entry; with
                        // neither, the element is skipped.
                        Sf.XMLStrct xmlHierarchy = xmlWIHierarchy.FirstOrDefault(x => string.Equals(x.workItemType, wiType, StringComparison.InvariantCultureIgnoreCase));
                        if (xmlHierarchy == null)
                        {
                            xmlHierarchy = xmlWIHierarchy.FirstOrDefault(x => string.Equals(x.workItemType, CONST_TYPE_ANY, StringComparison.InvariantCultureIgnoreCase));
                        }
                            
                        // The link check uses the field list and this level's parent; at the top
                        // level, where the parent is -1, it always passes.
                        if (xmlHierarchy != null && IsLinkTypeFilterMappedInXML(this.mServerElementLinksCol, xmlHierarchy, info.WorkItemId, this.mParentWorkItemId))
                        {
                            try
                            {
                                SmartReportServerElement smartReportServerElement = new SmartReportServerElement(serverElement, xmlHierarchy, mParentWorkItemId);

                                int revisionId=-1, updateId=-1;
                                // Revision and update id come from the parameter, with missing
                                // ones filled from the element; they must be set before
                                // CheckPropertiesToBeQueried, which reads them.
                                GetUpdateAndRevisionId(serverElement, info, out revisionId, out updateId);
                                smartReportServerElement.RevisionId = revisionId;
                                smartReportServerElement.UpdateId = updateId;
                                CheckPropertiesToBeQueried(serverElement, xmlHierarchy, ref smartReportServerElement);
                                // The child level searches the same flat element list with the
                                // parameter's own Links, using this element's TemporaryId as its
                                // parent id.
                                smartReportServerElement.Links = CreateLinkHierarchy(serverElements, xmlHierarchy.links, info.Links, false, serverElement.TemporaryId);
                                mWorkitemIDsTopLevel.Add(serverElement.TemporaryId);
                                mSmartReportServerElements.Add(smartReportServerElement);  
                            }
                            catch(Exception e)
                            {
                                DebugLogger.LogError(e, "SetServerElementsHierarchy");
                            }
                        }
                            
                    }
                }
            }

            // XML-order sorting reorders only the element list; the id list is tidied separately.
            if (SortingAsPerXML)
            {
                SetSortingInXMLOrder();
            }
            // Sort then Distinct leaves ascending unique ids, e.g. 7, 3, 7 becomes 3, 7.
            mWorkitemIDsTopLevel.Sort();
            mWorkitemIDsTopLevel = mWorkitemIDsTopLevel.Distinct().ToList();
        }

        /// <summary>
        /// Starts both values at -1, takes the parameter's values when one is given, then fills
        /// from the element: the update id only when it is -1 and the revision is not, and the
        /// revision only when it is -1. Because the update check runs first, no parameter gives the
        /// element's Rev with update -1; parameter rev 5, update -1 gives 5 and the element's
        /// update id; parameter rev -1, update 3 gives the element's Rev and 3.
        /// </summary>
        private bool GetUpdateAndRevisionId(IServerElement serverElement, SmartReportParam reportHierarchy, out int revisionId, out int updateId)
        {
            bool result = false;
            revisionId = -1;
            updateId = -1;
            if (reportHierarchy!=null)
            {
                revisionId = reportHierarchy.WorkItemRevisionId;
                updateId = reportHierarchy.WorkItemUpdateId;
            }
            if(serverElement!=null)
            {
                // If reading Rev or UpdateId throws, the error is logged, the values taken so far
                // stay and the method returns false.
                try
                {
                    int serverRev = serverElement.Rev;
                    int serverUpdateId = serverElement.UpdateId;
                    if (updateId != revisionId && updateId == -1)
                    {
                        updateId = serverUpdateId;
                    }
                    if (serverRev != revisionId && revisionId == -1)
                    {
                        revisionId = serverRev;
                    }
                    
                    result = true;
                }
                catch(Exception ex)
                {
                    DebugLogger.LogError(ex, "GetUpdateAndRevisionId");
                }
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the element list grouped by the order of the XML entries, keeping build order
        /// within each group; WorkItemType is compared to workItemType exactly and
        /// case-sensitively, and elements equal to no entry's type are not carried into the rebuilt
        /// list.
        /// </summary>
        private void SetSortingInXMLOrder()
        {
            List<SmartReportServerElement> smartReportServerElements = new List<SmartReportServerElement>();
            var xmlHierarchy = XmlWIHierarchy;
            // Returning here keeps the elements in build order.
            if (xmlHierarchy.FirstOrDefault(x => string.Equals(x.workItemType, CONST_TYPE_ANY, StringComparison.InvariantCultureIgnoreCase)) != null)
                return; // if [Any] type is already there.

            foreach (var xmlItem in xmlHierarchy)
            {
                var filteredSerRS = mSmartReportServerElements.FindAll(x => x.WorkItemType == xmlItem.workItemType);
                smartReportServerElements.AddRange(filteredSerRS);
            }

            mSmartReportServerElements.Clear();
            mSmartReportServerElements.AddRange(smartReportServerElements);
        }

        /// <summary>
        /// Dictionary-based build: every element of the full list is tried at each level, and
        /// IsLinkTypeFilterMappedInXML decides whether it belongs under the current parent,
        /// removing one matched link from the shared dictionary each time it admits an element.
        /// </summary>
        private void SetServerElementsHierarchy(List<IServerElement> serverElements, List<Sf.XMLStrct> xmlWIHierarchy, Dictionary<int, List<LinkInfo>> wiLinkInfoDic, List<LinkTypeInfo> linkTypeDefinition)
        {
            if (serverElements == null || serverElements.Count == 0 || xmlWIHierarchy == null || xmlWIHierarchy.Count == 0)
                return;
            IServerElement serverElement = null;
            string wiType = string.Empty;
            bool isLinkFilterApplicable = false;
            int workItemId = -1;
            List<IServerElement> relatedServerElements = null;
            for (int i=0; i < serverElements.Count; i++)
            {
                serverElement = serverElements[i];
                // The parent itself is skipped so it is not listed as its own child; at the top
                // level the parent id is -1.
                if (serverElement != null && mParentWorkItemId != serverElement.Id)
                {
                    wiType = serverElement.Type; 
                    workItemId = serverElement.Id;
                    Sf.XMLStrct xmlHierarchy = xmlWIHierarchy.FirstOrDefault(x => string.Equals(x.workItemType, wiType, StringComparison.InvariantCultureIgnoreCase));
                    if (xmlHierarchy == null)
                    {
                        xmlHierarchy = xmlWIHierarchy.FirstOrDefault(x => string.Equals(x.workItemType, CONST_TYPE_ANY, StringComparison.InvariantCultureIgnoreCase));
                    }

                    if (xmlHierarchy != null)
                    {
                        // The final true asks the check to remove the matched link from the
                        // dictionary.
                        isLinkFilterApplicable = IsLinkTypeFilterMappedInXML(wiLinkInfoDic, linkTypeDefinition, xmlHierarchy, workItemId, this.mParentWorkItemId, true);
                        if (isLinkFilterApplicable)
                        {
                            try
                            {
                                SmartReportServerElement smartReportServerElement = new SmartReportServerElement(serverElement, xmlHierarchy, mParentWorkItemId);

                                int revisionId = -1, updateId = -1;
                                // No parameter here, so the revision is the element's Rev and the
                                // update id stays -1.
                                GetUpdateAndRevisionId(serverElement, null, out revisionId, out updateId);
                                smartReportServerElement.RevisionId = revisionId;
                                smartReportServerElement.UpdateId = updateId;

                                CheckPropertiesToBeQueried(serverElement, xmlHierarchy, ref smartReportServerElement);
                                // Child levels get the whole list again, not just this element's
                                // children; the link check picks which of them sit under this
                                // element.
                                relatedServerElements = serverElements;
                                smartReportServerElement.Links = CreateLinkHierarchy(relatedServerElements, xmlHierarchy.links, wiLinkInfoDic, linkTypeDefinition, serverElement.Id, isLinkFilterApplicable, xmlHierarchy);

                                mWorkitemIDsTopLevel.Add(serverElement.Id);
                                mSmartReportServerElements.Add(smartReportServerElement);

                            }
                            catch (Exception e)
                            {
                                DebugLogger.LogError(e, "SetServerElementsHierarchy");
                            }
                            // Here the ids are sorted and deduplicated after each admitted element
                            // rather than once after the loop; the resulting list is the same.
                            mWorkitemIDsTopLevel.Sort();
                            mWorkitemIDsTopLevel = mWorkitemIDsTopLevel.Distinct().ToList();
                        }
                    }
                }
            }

            if (SortingAsPerXML)
            {
                SetSortingInXMLOrder();
            }
        }

        /// <summary>
        /// Link check for the parameter-based build; the first argument shadows the field of the
        /// same name. When filtering applies it needs a link from the parent to the item, of any
        /// type if the entry lists only [Any], otherwise of a type whose reference name the entry
        /// lists. Example: entry types {X}, parent 10, item 20 passes only with a detail SourceId
        /// 10, TargetId 20, LinkTypeReferenceName X.
        /// </summary>
        public bool IsLinkTypeFilterMappedInXML(List<IServerElementLinkDetail> mServerElementLinksCol, Sf.XMLStrct hierarchy, int workItemId, int parentId)
        {
            bool result = true;
            if (!mApplyLinkFilter || parentId <=0 || !hierarchy.isConfigLinkType || hierarchy.linkTypes==null || hierarchy.linkTypes.Count==0)
            {
                return result; //Apply run time checks for hierarchy defined without link type filtering
            }

            result = false;
            List<IServerElementLinkDetail> linkDetailFiltered=null;
            if(hierarchy.linkTypes.Count==1 && hierarchy.linkTypes.Contains(CONST_TYPE_ANY) )
            {
                linkDetailFiltered = mServerElementLinksCol.FindAll(x => x.SourceId == parentId && x.TargetId == workItemId);
            }
            else
            {
                linkDetailFiltered = mServerElementLinksCol.FindAll(x => x.SourceId == parentId && x.TargetId == workItemId && hierarchy.linkTypes.Contains(x.LinkTypeReferenceName));
            }
            if(linkDetailFiltered!=null && linkDetailFiltered.Count>0)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Link check for the dictionary-based build. With filtering off and the parent present in
        /// the dictionary, only a child-type link from the parent to the item counts; otherwise it
        /// follows the XML entry's link types, mapped from reference names to link type names
        /// through linkTypeDefinition. A match can remove that link from the parent's list.
        /// </summary>
        public bool IsLinkTypeFilterMappedInXML(Dictionary<int, List<LinkInfo>> wiLinkTypeInfoCol, List<LinkTypeInfo> linkTypeDefinition, Sf.XMLStrct hierarchy, int workItemId, int parentId, bool removeLinkInfo)
        {
            bool result = false;
            bool childLinkExistsInCol=false;

            // This branch uses parent-to-child links even when the XML entry lists link types,
            // since filtering is off.
            if(!mApplyLinkFilter && parentId>0 && wiLinkTypeInfoCol.ContainsKey(parentId))
            {
                childLinkExistsInCol = true;
            }
            else
            {  
                // Only ids merged from elements handled earlier in the loop count, since the
                // linked list grows as each admitted element's child level is merged.
                if (parentId == -1 && mWorkitemIDsLinked.Contains(workItemId))
                {
                    return false; //Don't traverse the hierarchy in case it is setting on top level and already added with another hierarchy.
                }
                // Top-level items and entries without link types pass without looking at links.
                if (parentId <= 0 || !hierarchy.isConfigLinkType || hierarchy.linkTypes == null || hierarchy.linkTypes.Count == 0)
                {
                    return true;
                }
                // A parent with no recorded links admits nothing.
                if (!wiLinkTypeInfoCol.ContainsKey(parentId))
                {
                    return false;
                }
            }

            List<LinkInfo> linkInfos = wiLinkTypeInfoCol[parentId];
            if(childLinkExistsInCol)
            {
                // The child link type is found by reference name and matched against each link's
                // LinkType text with Contains; if no definition has that reference name, the
                // parent's list is used as it stands.
                var linkDefs = linkTypeDefinition.FirstOrDefault(x => string.Equals(x.ReferenceName, CONST_LINKTYPE_CHILD_REFERENCE, StringComparison.OrdinalIgnoreCase));
                if (linkDefs != null)
                    linkInfos = linkInfos.FindAll(x => x.RelatedWorkItemId == workItemId && x.LinkType.Contains(linkDefs.Name)).ToList();
            }
            else if (hierarchy.linkTypes.Count == 1 && hierarchy.linkTypes.Contains(CONST_TYPE_ANY))
            {
                linkInfos = linkInfos.FindAll(x => x.RelatedWorkItemId == workItemId);
            }
            else
            {
                // Reference names from the entry are turned into link type names, since LinkInfo
                // carries names, and a link must equal one of them; if no definition matches, the
                // parent's list is used as it stands.
                var linkDefs = linkTypeDefinition.FindAll(x => hierarchy.linkTypes.Contains(x.ReferenceName)).ToList();
                if (linkDefs != null && linkDefs.Count > 0)
                {
                    List<string> LinkRefNames = linkDefs.Select(x => x.Name).ToList();
                    linkInfos = linkInfos.FindAll(x => x.RelatedWorkItemId == workItemId && LinkRefNames.Any(x.LinkType.Equals));
                }
            }
            if (linkInfos != null && linkInfos.Count > 0)
            {
                // Removing the first matched link from the dictionary's own list means a later
                // element with the same id needs another link from this parent; the dictionary
                // object is shared by every level of the tree, so the removal is seen everywhere.
                if(removeLinkInfo)
                {
                    wiLinkTypeInfoCol[parentId].Remove(linkInfos[0]);
                }
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Builds the child level for an element in the children walk (traverseServerElement true)
        /// or in the parameter-based build, passing down the filter flag, the sorting choice and
        /// the revision flag, then merges the child's records into this level. Empty inputs return
        /// null, which leaves the element without links.
        /// </summary>
        private SmartReportServerElementHierarchy CreateLinkHierarchy(List<IServerElement> serverElements, List<Sf.XMLStrct> xmlWIHierarchy, List<SmartReportParam> workItemInfos, bool traverseServerElement, int parentWIId)
        {
            SmartReportServerElementHierarchy linkedHierarchy = null;
            if (traverseServerElement)
            {
                if (serverElements == null || serverElements.Count == 0 || xmlWIHierarchy == null || xmlWIHierarchy.Count == 0)
                    return null;

                linkedHierarchy = new SmartReportServerElementHierarchy(xmlWIHierarchy, serverElements, this.mApplyLinkFilter, parentWIId, this.SortingAsPerXML, mIsVELinkedWITypeRevBased);
            }
            else
            {
                if (serverElements == null || serverElements.Count == 0 || xmlWIHierarchy == null || xmlWIHierarchy.Count == 0 || workItemInfos == null || workItemInfos.Count == 0)
                    return null;

                // The parameter-based child shares this level's link-detail list and works out its
                // own filter flag from it.
                linkedHierarchy = new SmartReportServerElementHierarchy(xmlWIHierarchy, serverElements, workItemInfos, mServerElementLinksCol, this.mApplyLinkFilter,parentWIId, this.SortingAsPerXML, mIsVELinkedWITypeRevBased);
            }

            MergeAllFieldsOfLinkedHierarchy(linkedHierarchy);

            return linkedHierarchy;
        }

        /// <summary>
        /// When the filter applies, a call with empty link data still builds a level, because the
        /// link filter decides membership. A null XML list is treated like an empty one.
        /// </summary>
        private SmartReportServerElementHierarchy CreateLinkHierarchy(List<IServerElement> serverElements, List<Sf.XMLStrct> xmlWIHierarchy, Dictionary<int, List<LinkInfo>> wiLinkInfoDic, List<LinkTypeInfo> linkTypeDefinition, int parentWIId, bool isLinkFilterApplicable=false, Sf.XMLStrct parenXmlWIHierarchy=null)
        {
            SmartReportServerElementHierarchy linkedHierarchy = null;
            // Missing inputs end the call only when the filter does not apply.
            if (serverElements == null || serverElements.Count == 0 || xmlWIHierarchy == null || xmlWIHierarchy.Count == 0 || wiLinkInfoDic == null || wiLinkInfoDic.Count == 0 || linkTypeDefinition == null || linkTypeDefinition.Count == 0)
            {
                if (!isLinkFilterApplicable)
                    return null;
            }
            if (xmlWIHierarchy != null && xmlWIHierarchy.Count > 0)
            {
                linkedHierarchy = new SmartReportServerElementHierarchy(xmlWIHierarchy, serverElements, wiLinkInfoDic, linkTypeDefinition, this.mApplyLinkFilter, parentWIId, this.SortingAsPerXML, mIsVELinkedWITypeRevBased);
            }
            else if (isLinkFilterApplicable && parenXmlWIHierarchy != null)
            {
                linkedHierarchy = new SmartReportServerElementHierarchy(new List<Sf.XMLStrct> { parenXmlWIHierarchy }, serverElements, wiLinkInfoDic, linkTypeDefinition, this.mApplyLinkFilter, parentWIId, this.SortingAsPerXML, mIsVELinkedWITypeRevBased);
            }

            // A null level is ignored by the merge.
            MergeAllFieldsOfLinkedHierarchy(linkedHierarchy);

            return linkedHierarchy;
        }

        /// <summary>
        /// Appends all Test Point pairs of the given level without removing duplicates; the
        /// argument must not be null.
        /// </summary>
        public void MergeAllTestCaseIdInTestPoint(SmartReportServerElementHierarchy linkHierarchy)
        {
            if (linkHierarchy.AllTestCaseIdInTestPoint.Count > 0)
            {
                mTestCaseIdInTestPoint.AddRange(linkHierarchy.AllTestCaseIdInTestPoint);
            }
        }
        
        /// <summary>
        /// Folds a child level into this one: linked ids; test case, shared step and parameter
        /// records deduplicated by id, with this level's existing entries winning; linked-work-item
        /// parents and settings; and the three property flags. Does nothing when the child has no
        /// elements.
        /// </summary>
        private void MergeAllFieldsOfLinkedHierarchy(SmartReportServerElementHierarchy linkHierarchy)
        {
            if (linkHierarchy == null || linkHierarchy.SmartReportServerElements == null || linkHierarchy.SmartReportServerElements.Count==0)
                return;

            // This is the child's own top-level list, so the AddRange below extends that list
            // object too; Distinct then yields a new list for the merge.
            List<int> allWorkitemIDsLinked = linkHierarchy.WorkitemIDsTopLevel;
            allWorkitemIDsLinked.AddRange(linkHierarchy.WorkitemIDsLinked);

            allWorkitemIDsLinked.Sort();
            allWorkitemIDsLinked = allWorkitemIDsLinked.Distinct().ToList();

            // Ids already here stay; the result is sorted and unique.
            this.mWorkitemIDsLinked.AddRange(allWorkitemIDsLinked);
            this.mWorkitemIDsLinked.Sort();
            this.mWorkitemIDsLinked = this.mWorkitemIDsLinked.Distinct().ToList();


            var AllTestCasesInHierarchy = linkHierarchy.AllTestCases;
            var AllVirtualEntityLinkedWIParentIDsInHierarchy = linkHierarchy.AllVirtualEntityLinkedWIParentIDs;
            var AllVirtualEntityLinkedWIRevParentIDsInHierarchy = linkHierarchy.AllVirtualEntityLinkedWIRevParentIDs;
            var AllVirtualEntityLinkedWIUpdateParentIDsInHierarchy = linkHierarchy.AllVirtualEntityLinkedWIUpdateParentIDs;
            var AllSharedStepsInHierarchy = linkHierarchy.AllSharedSteps;
            var AllVirtualEntityLinkedWIProperty = linkHierarchy.AllVirtualEntityLinkedWIProperty;
            var AlllTestCasesParameterOutputs = linkHierarchy.AllTestCaseParameters;

            this.MergeAllTestCaseIdInTestPoint(linkHierarchy);

            if (AllTestCasesInHierarchy != null && AllTestCasesInHierarchy.Count > 0)
            {
                // Only test cases whose TestCaseId is not present yet are added, so options
                // recorded at this level win over the child's.
                this.mAllTestCasesInHierarchy.AddRange(AllTestCasesInHierarchy.Where(p2 => this.mAllTestCasesInHierarchy.All(p1 => p1.TestCaseId != p2.TestCaseId)));
            }

            if (AllVirtualEntityLinkedWIParentIDsInHierarchy != null && AllVirtualEntityLinkedWIParentIDsInHierarchy.Count > 0)
            {
                // Union keeps each id once; the list is sorted at the end of the merge.
                this.mAllVirtualEntityLinkedWIParentIDsInHierarchy = this.mAllVirtualEntityLinkedWIParentIDsInHierarchy.Union(AllVirtualEntityLinkedWIParentIDsInHierarchy).ToList();
            }

            // Revision and update records are merged only when the child is revision-based, which
            // holds whenever this level is, since the flag is passed down.
            if (linkHierarchy.IsVirtualEntityLinkedWITypeRevisionBased)
            {
                if (AllVirtualEntityLinkedWIRevParentIDsInHierarchy != null && AllVirtualEntityLinkedWIRevParentIDsInHierarchy.Count > 0)
                {
                    foreach (var allVirtualEntityLinkedWIRevParentIDInHierarchy in AllVirtualEntityLinkedWIRevParentIDsInHierarchy)
                    {
                        // Keys of zero or less are skipped and an existing key keeps its revision.
                        if (allVirtualEntityLinkedWIRevParentIDInHierarchy.Key > 0 && !mAllVirtualEntityLinkedWIRevParentIDsInHierarchy.ContainsKey(allVirtualEntityLinkedWIRevParentIDInHierarchy.Key))
                        {
                            mAllVirtualEntityLinkedWIRevParentIDsInHierarchy.Add(allVirtualEntityLinkedWIRevParentIDInHierarchy.Key, allVirtualEntityLinkedWIRevParentIDInHierarchy.Value);
                        }
                    }
                }


                if (AllVirtualEntityLinkedWIUpdateParentIDsInHierarchy != null && AllVirtualEntityLinkedWIUpdateParentIDsInHierarchy.Count > 0)
                {
                    foreach (var allVirtualEntityLinkedWIUpdateParentIDinHierarchy in AllVirtualEntityLinkedWIUpdateParentIDsInHierarchy)
                    {
                        // Tuple equality compares both items, so the same id with another update
                        // id is a new entry.
                        if (allVirtualEntityLinkedWIUpdateParentIDinHierarchy != null && !mAllVirtualEntityLinkedWIUpdateParentIDsInHierarchy.Contains(allVirtualEntityLinkedWIUpdateParentIDinHierarchy))
                        {
                            mAllVirtualEntityLinkedWIUpdateParentIDsInHierarchy.Add(allVirtualEntityLinkedWIUpdateParentIDinHierarchy);
                        }
                    }
                }
            }


            if (AllSharedStepsInHierarchy != null && AllSharedStepsInHierarchy.Count > 0)
            {
                this.mAllSharedStepsInHierarchy.AddRange(AllSharedStepsInHierarchy.Where(p2 => this.mAllSharedStepsInHierarchy.All(p1 => p1.SharedStepId != p2.SharedStepId)));
            }

            // Only a setting that has properties is merged.
            if (AllVirtualEntityLinkedWIProperty != null && AllVirtualEntityLinkedWIProperty.properties!=null && AllVirtualEntityLinkedWIProperty.properties.Count>0)
            {
                this.MergeAllVirtualEntityLinkedWIProperty(AllVirtualEntityLinkedWIProperty);
            }

            if (AlllTestCasesParameterOutputs != null && AlllTestCasesParameterOutputs.Count > 0)
            {
                this.mAllTestCasesParameterOutputs.AddRange(AlllTestCasesParameterOutputs.Where(p2 => this.mAllTestCasesParameterOutputs.All(p1 => p1.TestCaseId != p2.TestCaseId)));
            }

            // Each flag becomes true if either level set it.
            if (!IsAllHierarchyTestStepsPropertyExist)
            {
                IsAllHierarchyTestStepsPropertyExist = linkHierarchy.IsAllHierarchyTestStepsPropertyExist;
            }

            if (!IsAllHierarchyTestStepsParameterValuesPropertyExist)
            {
                IsAllHierarchyTestStepsParameterValuesPropertyExist = linkHierarchy.IsAllHierarchyTestStepsParameterValuesPropertyExist;
            }

            if (!IsAllHierarchyTestResultPropertyExist)
            {
                IsAllHierarchyTestResultPropertyExist = linkHierarchy.IsAllHierarchyTestResultPropertyExist;
            }

            // The final ordering keeps shared steps, parent ids and test cases ascending by id
            // after the additions above.
            this.mAllSharedStepsInHierarchy = this.mAllSharedStepsInHierarchy.OrderBy(x=>x.SharedStepId).ToList();
            this.mAllVirtualEntityLinkedWIParentIDsInHierarchy.Sort();
            this.mAllTestCasesInHierarchy = this.mAllTestCasesInHierarchy.OrderBy(x=>x.TestCaseId).ToList();
        }

        /// <summary>
        /// Children walk: every element with an XML entry becomes a SmartReportServerElement, and
        /// when the element has children and its entry has child entries, those children build the
        /// next level. No link check is made here.
        /// </summary>
        private void SetServerElementsHierarchy(List<IServerElement> serverElements, List<Sf.XMLStrct> xmlWIHierarchy)
        {
            if (serverElements == null || serverElements.Count == 0 || xmlWIHierarchy == null || xmlWIHierarchy.Count == 0)
                return;

            SmartReportParam info = null;
            IServerElement serverElement = null;
            string wiType = string.Empty;

            for (int i = 0; i < serverElements.Count; i++)
            {
                serverElement = serverElements[i];
                if (serverElement != null)
                {
                    wiType = serverElement.Type;
                    Sf.XMLStrct xmlHierarchy = xmlWIHierarchy.FirstOrDefault(x => string.Equals(x.workItemType, wiType, StringComparison.InvariantCultureIgnoreCase));
                    if (xmlHierarchy == null)
                    {
                        xmlHierarchy = xmlWIHierarchy.FirstOrDefault(x => string.Equals(x.workItemType, CONST_TYPE_ANY, StringComparison.InvariantCultureIgnoreCase));
                    }

                    if (xmlHierarchy != null)
                    {
                        try
                        {
                            SmartReportServerElement smartReportServerElement = new SmartReportServerElement(serverElement, xmlHierarchy, mParentWorkItemId);
                            int revisionId = -1, updateId = -1;
                            // info is always null in this build, so revision and update id come
                            // from the element alone.
                            GetUpdateAndRevisionId(serverElement, info, out revisionId, out updateId);
                            smartReportServerElement.RevisionId = revisionId;
                            smartReportServerElement.UpdateId = updateId;
                            CheckPropertiesToBeQueried(serverElement, xmlHierarchy, ref smartReportServerElement);
                            // Elements without children, or whose entry has no links, get no child
                            // level.
                            if (serverElement.Children != null && serverElement.Children.Count() > 0 && xmlHierarchy.links != null && xmlHierarchy.links.Count > 0)
                            {
                                // Cast enumerates the children here, so a child that is not an
                                // IServerElement throws and the catch logs it, dropping this
                                // element.
                                List<IServerElement> ChildServerElements = serverElement.Children.Cast<IServerElement>().ToList();
                                // Child levels use Id as the parent id here, not TemporaryId.
                                smartReportServerElement.Links = CreateLinkHierarchy(ChildServerElements, xmlHierarchy.links, null, true, serverElement.Id);
                            }

                            mWorkitemIDsTopLevel.Add(serverElement.Id);
                            mSmartReportServerElements.Add(smartReportServerElement);

                        }
                        catch (Exception e)
                        {
                            DebugLogger.LogError(e, "SetServerElementsHierarchy");
                        }
                    }
                }
            }

            if (SortingAsPerXML)
            {
                SetSortingInXMLOrder();
            }
            mWorkitemIDsTopLevel.Sort();
            mWorkitemIDsTopLevel = mWorkitemIDsTopLevel.Distinct().ToList();
        }

        /// <summary>
        /// Reads which properties the element's XML entry asks for and records what later queries
        /// need: steps for test cases and shared steps, parameters, test results, and
        /// linked-work-item parents and settings. Most records are added once per id, so the first
        /// element to ask for an id sets its options.
        /// </summary>
        private void CheckPropertiesToBeQueried(IServerElement serverElement, Sf.XMLStrct xmlHierarchy, ref SmartReportServerElement smartReportElement)
        {
            int revisionId = -1;
            if (serverElement == null || string.IsNullOrEmpty(serverElement.Type) || xmlHierarchy == null || xmlHierarchy.properties == null || xmlHierarchy.properties.Count == 0)
                return;

            string wiType = serverElement.Type;
            int workItemId = serverElement.Id;
            int linkedWorkItemUpdateId = -1;
            int tempTestCaseId = -1;

            // A Test Case Id value that Convert.ToInt32 cannot turn into an int throws to the
            // caller's catch, so the element is not added.
            if (serverElement.Properties.Contains(CONST_REF_TESTCASEID))
            {
                tempTestCaseId = Convert.ToInt32(serverElement.Properties[CONST_REF_TESTCASEID].Value);
            }

            // RevisionId and UpdateId were set on the element just before this call.
            if (smartReportElement != null)
            {
                revisionId = smartReportElement.RevisionId;
                linkedWorkItemUpdateId = smartReportElement.UpdateId;
            }

            bool isStepsPropertyPresent = xmlHierarchy.properties.Any(x => string.Equals(x.Item1, "Microsoft.VSTS.TCM.Steps", StringComparison.OrdinalIgnoreCase));
            // The test result request counts only for Test Case elements.
            bool isTestResultPropertyPresent = xmlHierarchy.properties.Any(x => string.Equals(x.Item1, CONST_REF_TESTRESULT, StringComparison.OrdinalIgnoreCase)) && string.Equals(wiType, CONST_WI_TYPE_TESTCASE, StringComparison.OrdinalIgnoreCase);
            bool isLinkedWIPropertyPresent = xmlHierarchy.properties.Any(x => string.Equals(x.Item1, CONST_REF_VIRTUALENTITY_LINKEDWI, StringComparison.OrdinalIgnoreCase));
            bool isParametersPropertyPresent = xmlHierarchy.properties.Any(x => string.Equals(x.Item1, "Microsoft.VSTS.TCM.Parameters", StringComparison.OrdinalIgnoreCase));

            if (isStepsPropertyPresent)
            {
                // Test Case and Test Point elements record test steps; any other type records
                // shared steps below.
                if (string.Equals(wiType, CONST_WI_TYPE_TESTCASE, StringComparison.OrdinalIgnoreCase) || string.Equals(wiType, CONST_WI_TYPE_TESTPOINT, StringComparison.OrdinalIgnoreCase))
                {
                    int testCaseIdToCheck = workItemId;
                    IsAllHierarchyTestStepsPropertyExist = true;

                    // A Test Case keeps its own id; a Test Point uses its test case id and records
                    // the pair. Example: Test Point 501 with Test Case Id 42 records (501, 42) and
                    // a steps entry for 42. A Test Point without that property uses its own id.
                    if (tempTestCaseId>-1)
                    {
                        testCaseIdToCheck = string.Equals(wiType , CONST_WI_TYPE_TESTCASE, StringComparison.OrdinalIgnoreCase) ? workItemId : tempTestCaseId;
                        if (string.Equals(wiType, CONST_WI_TYPE_TESTPOINT, StringComparison.OrdinalIgnoreCase))
                            mTestCaseIdInTestPoint.Add(new Tuple<int, int>(workItemId, tempTestCaseId));
                    }

                    // Only the first element to request a test case adds it; its options and
                    // revision stand.
                    if (this.mAllTestCasesInHierarchy.Find(t => t.TestCaseId == testCaseIdToCheck) == null)
                    {
                        List<Sf.smartReportStepsDetail> listStepsDetail = xmlHierarchy.properties.FindAll(x => string.Equals(x.Item1, "Microsoft.VSTS.TCM.Steps", StringComparison.OrdinalIgnoreCase)).Select(x => x.Item2 as Sf.smartReportStepsDetail).ToList();
                        listStepsDetail.RemoveAll(x => x == null);
                        bool isPreviewAttachment = false;
                        bool isIncludeSubSharedSteps = false;
                        bool isIncludeParameterValuesInSteps = false;
                        bool isIncludeSharedParameterInSteps = false;
                        if (listStepsDetail != null && listStepsDetail.Count > 0)
                        {
                            // Each option is true when any Steps detail of the entry sets it.
                            isPreviewAttachment = listStepsDetail.FindIndex(x => x.isPreviewAttachment) > -1; ;
                            isIncludeSubSharedSteps = listStepsDetail.FindIndex(x => x.isIncludeSubSharedSteps) > -1;
                            isIncludeParameterValuesInSteps = listStepsDetail.FindIndex(x => x.isIncludeParameterValues) > -1;
                            isIncludeSharedParameterInSteps = listStepsDetail.FindIndex(x => x.isIncludeSharedParameters) > -1;
                        }

                        mAllTestCasesInHierarchy.Add(new TestCaseStepsOutput { TestCaseId = testCaseIdToCheck, isPreviewAttachment = isPreviewAttachment, isIncludeSubSharedSteps = isIncludeSubSharedSteps, isIncludeParameterValuesInSteps = isIncludeParameterValuesInSteps, isIncludeSharedParameterInSteps = isIncludeSharedParameterInSteps, Rev = revisionId });
                    }
                }
                else if (this.mAllSharedStepsInHierarchy.Find(t => t.SharedStepId == workItemId) == null)
                {
                    // Any other type asking for steps gets one shared step record per id, with the
                    // preview and parameter-value options taken from its Steps details.
                    List<Sf.smartReportStepsDetail> listStepsDetail = xmlHierarchy.properties.FindAll(x => string.Equals(x.Item1, "Microsoft.VSTS.TCM.Steps", StringComparison.OrdinalIgnoreCase)).Select(x => x.Item2 as Sf.smartReportStepsDetail).ToList();
                    listStepsDetail.RemoveAll(x => x == null);
                    bool isPreviewAttachment = false;
                    bool isIncludeParameterValuesInSteps = false;
                    if (listStepsDetail != null && listStepsDetail.Count > 0)
                    {
                        isPreviewAttachment = listStepsDetail.FindIndex(x => x.isPreviewAttachment) > -1;
                        isIncludeParameterValuesInSteps = listStepsDetail.FindIndex(x => x.isIncludeParameterValues) > -1;
                    }

                    mAllSharedStepsInHierarchy.Add(new SharedStepStepsOutput { SharedStepId = workItemId, isPreviewAttachment = isPreviewAttachment, isIncludeParameterValues = isIncludeParameterValuesInSteps });

                }
            }

            // The parameter flag is set for any type, even when no record is added.
            if (isParametersPropertyPresent)
            {
                IsAllHierarchyTestStepsParameterValuesPropertyExist = true;
                if (string.Equals(wiType, CONST_WI_TYPE_TESTCASE, StringComparison.OrdinalIgnoreCase))
                {
                    bool isIncludeSharedParameterInParameterSection = false;
                    var parameterOutput = mAllTestCasesParameterOutputs.Find(t => t.TestCaseId == workItemId);

                    var listParametersDetail = xmlHierarchy.properties.FindAll(x => string.Equals(x.Item1, "Microsoft.VSTS.TCM.Parameters", StringComparison.OrdinalIgnoreCase)).Select(x => x.Item2 as Sf.smartReportParametersDetail).ToList();

                    // A first request for a test case adds one record whose shared-parameter
                    // option is true if any Parameters detail sets it.
                    if (parameterOutput == null)
                    {
                        listParametersDetail.RemoveAll(x => x == null);
                        if (listParametersDetail != null && listParametersDetail.Count > 0)
                        {
                            isIncludeSharedParameterInParameterSection = listParametersDetail.FindIndex(x => x.isIncludeSharedParameters) > -1;
                        }
                        mAllTestCasesParameterOutputs.Add(new TestCaseParameterOutput { TestCaseId = workItemId, IsIncludeSharedParameterInParameterSection = isIncludeSharedParameterInParameterSection });
                    }
                    else
                    {
                        if (listParametersDetail != null && listParametersDetail.Count > 0)

                        {
                            isIncludeSharedParameterInParameterSection = listParametersDetail.FindIndex(x => x.isIncludeSharedParameters) > -1;

                            if (mAllTestCasesParameterOutputs.FindIndex(x => x.TestCaseId == workItemId) > -1)
                            {
                                mAllTestCasesParameterOutputs.Add(new TestCaseParameterOutput { TestCaseId = workItemId, IsIncludeSharedParameterInParameterSection = isIncludeSharedParameterInParameterSection });
                            }
                            else
                            {
                                mAllTestCasesParameterOutputs.Add(new TestCaseParameterOutput { TestCaseId = workItemId, IsIncludeSharedParameterInParameterSection = isIncludeSharedParameterInParameterSection });
                            }
                        }
                    }



                }
                else if (this.mAllSharedStepsInHierarchy.Find(t => t.SharedStepId == workItemId) == null)
                {
                    // For types other than Test Case, the shared step record is added here only if
                    // the steps block above did not add one; its parameter-value option comes from
                    // the Steps details, not the Parameters ones.
                    List<Sf.smartReportStepsDetail> listStepsDetail = xmlHierarchy.properties.FindAll(x => string.Equals(x.Item1, "Microsoft.VSTS.TCM.Steps", StringComparison.OrdinalIgnoreCase)).Select(x => x.Item2 as Sf.smartReportStepsDetail).ToList();
                    listStepsDetail.RemoveAll(x => x == null);
                    bool isIncludeParameterValuesInSteps = false;
                    if (listStepsDetail != null && listStepsDetail.Count > 0)
                    {
                        isIncludeParameterValuesInSteps = listStepsDetail.FindIndex(x => x.isIncludeParameterValues) > -1;

                    }

                    mAllSharedStepsInHierarchy.Add(new SharedStepStepsOutput { SharedStepId = workItemId, isIncludeParameterValues = isIncludeParameterValuesInSteps });

                }
            }

            // Test result requests add a bare test case record only when none exists, so a record
            // with step options from above is kept.
            if (isTestResultPropertyPresent)
            {
                IsAllHierarchyTestResultPropertyExist = true;
                if (this.mAllTestCasesInHierarchy.Find(t => t.TestCaseId == workItemId) == null)
                {
                    mAllTestCasesInHierarchy.Add(new TestCaseStepsOutput { TestCaseId = workItemId });
                }
            }


            if (isLinkedWIPropertyPresent)
            {
                try
                {
                    List<Sf.smartReportLinkedWorkitem> listLinkedWIProperty = xmlHierarchy.properties.FindAll(x => string.Equals(x.Item1, CONST_REF_VIRTUALENTITY_LINKEDWI, StringComparison.OrdinalIgnoreCase)).Select(x => x.Item2 as Sf.smartReportLinkedWorkitem).ToList();
                    bool isVirtualEntityLinkedWIAdded = false;
                    // Revision-based mode records the element by update id when that is positive,
                    // otherwise by revision.
                    if (mIsVELinkedWITypeRevBased)
                        {
                            if (linkedWorkItemUpdateId > 0)
                            {
                                Tuple<int, int> AllWorkItemIdAndUpdateId = new Tuple<int, int>(workItemId, linkedWorkItemUpdateId);
                                if (!mAllVirtualEntityLinkedWIUpdateParentIDsInHierarchy.Contains(AllWorkItemIdAndUpdateId))
                                {
                                    mAllVirtualEntityLinkedWIUpdateParentIDsInHierarchy.Add(AllWorkItemIdAndUpdateId);
                                    isVirtualEntityLinkedWIAdded = true;
                                }
                            }
                            else //when rev is specified
                            {
                                if (!mAllVirtualEntityLinkedWIRevParentIDsInHierarchy.ContainsKey(workItemId))
                                {
                                    mAllVirtualEntityLinkedWIRevParentIDsInHierarchy.Add(workItemId, revisionId);
                                    isVirtualEntityLinkedWIAdded = true;
                                }
                            }
                        }

                    // The plain id list is used when no revision-based record was added in this
                    // call.
                    if (!isVirtualEntityLinkedWIAdded)
                    {
                        if (!mAllVirtualEntityLinkedWIParentIDsInHierarchy.Contains(workItemId))
                        {
                            // When the element carries a positive Test Case Id, that id is stored,
                            // while the presence check above uses the element's own id.
                            if (tempTestCaseId > 0)
                            {
                                mAllVirtualEntityLinkedWIParentIDsInHierarchy.Add(tempTestCaseId);
                            }
                            else
                            {
                                mAllVirtualEntityLinkedWIParentIDsInHierarchy.Add(workItemId);
                            }
                        }
                    }

                    // Each linked-work-item detail is merged into the tree-wide setting; details
                    // that are null are ignored by the merge.
                    foreach (var LinkedWIProperty in listLinkedWIProperty)
                    {
                        this.MergeAllVirtualEntityLinkedWIProperty(LinkedWIProperty);
                    }
                }
                catch(Exception e)
                {
                    // Failures in the linked-work-item step are logged here, so the caller still
                    // adds the element.
                    DebugLogger.LogError(e, "CheckPropertiesToBeQueried VirtualEntityLinkedWI");
                }

            }


        }

        /// <summary>
        /// Merges one linked-work-item setting into the tree-wide one: work item types and link
        /// types become sorted, deduplicated comma lists, and properties are added by key with
        /// existing keys kept.
        /// </summary>
        private void MergeAllVirtualEntityLinkedWIProperty(SFUtility.smartReportLinkedWorkitem allLinkedWIProperty)
        {
            if (allLinkedWIProperty == null || allLinkedWIProperty.properties==null || allLinkedWIProperty.properties.Count==0)
                return;

            if (mAllVirtualEntityLinkedWIProperty == null)
            {
                // The given object itself is adopted, so later merges change it.
                mAllVirtualEntityLinkedWIProperty = allLinkedWIProperty;
            }
            else
            {
                // Example: Bug,Task merged with Task,Epic gives Bug,Epic,Task. A null side formats
                // as empty text and the empty piece is removed.
                var mergedWorkItemType = String.Format("{0},{1}", mAllVirtualEntityLinkedWIProperty.workItemType, allLinkedWIProperty.workItemType ).Split(',').ToList();
                mergedWorkItemType = mergedWorkItemType.Distinct().ToList();

                mergedWorkItemType.RemoveAll(x => x == string.Empty);
                mergedWorkItemType.Sort();
                mAllVirtualEntityLinkedWIProperty.workItemType = string.Join(",", mergedWorkItemType);

                // Once the link type holds [Any], it is left alone.
                if (string.IsNullOrEmpty(mAllVirtualEntityLinkedWIProperty.linkType) || !mAllVirtualEntityLinkedWIProperty.linkType.Contains(CONST_TYPE_ANY))
                {
                    var mergedLinkType = String.Format("{0},{1}", mAllVirtualEntityLinkedWIProperty.linkType, allLinkedWIProperty.linkType).Split(',').ToList();
                    mergedLinkType = mergedLinkType.Distinct().ToList();
                    mergedLinkType.RemoveAll(x => x == string.Empty);
                    mergedLinkType.Sort();
                    mAllVirtualEntityLinkedWIProperty.linkType = string.Join(",", mergedLinkType);
                    // An empty result or one holding [Any] collapses to exactly [Any], e.g. X
                    // merged with [Any] gives [Any].
                    if (string.IsNullOrEmpty(mAllVirtualEntityLinkedWIProperty.linkType) || mAllVirtualEntityLinkedWIProperty.linkType.Contains(CONST_TYPE_ANY))
                    {
                        mAllVirtualEntityLinkedWIProperty.linkType = CONST_TYPE_ANY;
                    }
                }

                foreach (var property in allLinkedWIProperty.properties)
                {
                    // Empty keys are skipped; a key already present keeps its first value.
                    if (!string.IsNullOrEmpty(property.Key) && !mAllVirtualEntityLinkedWIProperty.properties.ContainsKey(property.Key))
                    {
                        mAllVirtualEntityLinkedWIProperty.properties.Add(property.Key, property.Value);
                    }
                }

            }
        }


        #endregion
    }
}
