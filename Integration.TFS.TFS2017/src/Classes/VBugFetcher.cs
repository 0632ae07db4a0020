/*
 * Adds bug work items to a tree of virtual work items that the fetcher chain passes in as parent
 * data. Fetch takes the parent tree and reads all test case results from the shared
 * VirtualDataCache. It then decides once whether requirement branches may be searched, and walks
 * the tree in place. For each Test Run node, results from that run are matched to its Test Results
 * links, and each bug linked to a result is loaded through the WIProject and hung under that link
 * with the properties the definition lists. Errors are logged at each level and the walk carries
 * on, so a bad node loses only its own bugs.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Integration.TFS.TFS2017.Implementation;
using Integration.TFS.Utility;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Integration.TFS.TFS2017.Classes
{
    /// <summary>
    /// Built by VirtualWorkItemFactory for both the Bug and Issue virtual types; it creates no new
    /// top-level items and only returns the parent tree with bugs added.
    /// </summary>
    internal class VBugFetcher : IVirtualWorkItemFetcher
    {
        /// <summary>
        /// Supplies VProperties, the field names copied onto each bug item; the constructor sets it
        /// and the Definition property can replace it.
        /// </summary>
        private VirtualWorkItemDefinition definition;

        public VirtualWorkItemDefinition Definition
        {
            get
            {
                return definition;
            }
            set
            {
                definition = value;
            }
        }

        public List<VirtualWorkItemDefinition> ChildrenDefinition
        {
            get
            {
                return _children;
            }
            set
            {
                _children = value;
            }
        }

        public object ChildData { get; set; }

        public object ParentData { get; set; }

        public IVirtualWorkItemFetcher ParentFetcher { get; set; }

        public List<IVirtualWorkItemFetcher> Children { get; set; }
        /// <summary>
        /// Work item store used to load each associated bug by id.
        /// </summary>
        private WIProject _wiProject;

        /// <summary>
        /// Child definitions handed in by the factory; in this class they are only exposed through
        /// ChildrenDefinition.
        /// </summary>
        private List<VirtualWorkItemDefinition> _children;

        public VBugFetcher(VirtualWorkItemDefinition definition, WIProject wiProject,
            List<VirtualWorkItemDefinition> children)
        {
            this.definition = definition;
            _wiProject = wiProject;
            _children = children;
        }

        /// <summary>
        /// Returns the parent tree itself, changed in place, not a copy; with no parent data the
        /// result is an empty list. Of the arguments, only virtualData, parentFetcher and
        /// parentData are read.
        /// </summary>
        public List<VirtualWorkItem> Fetch(VirtualDataCache virtualData, IVirtualWorkItemFetcher parentFetcher,
            List<IVirtualWorkItemFetcher> childernFetcher, object parentData, object childData, Random random,
            DateTimePatternInfo dateTimePatternInfo)
        {
            DebugLogger.LogStart(GetType().Name, "Fetch");
            var startTime = DateTime.Now.Ticks;
            var retItems = new List<VirtualWorkItem>();

            try
            {
                // A null parentFetcher keeps any fetcher stored earlier.
                if (parentFetcher != null)
                {
                    ParentFetcher = parentFetcher;
                }
                if (parentData != null)
                {
                    // Parent data must be a List<VirtualWorkItem>; anything else becomes null
                    // here, both helpers log the resulting error, and Fetch then returns null.
                    var myParentData = parentData as List<VirtualWorkItem>;
                    var overalResults = new List<TestCaseResult>();
                    // The cache must hold a List<TestCaseResult>; any other collection type throws
                    // InvalidCastException, which the outer catch logs, and the empty list is
                    // returned.
                    overalResults = (List<TestCaseResult>)virtualData.TestCaseResults;
                    // Computed once from the top level and then applied to the whole recursive
                    // walk.
                    var updateForReq = ValidateUpdateForRequirement(myParentData);
                    myParentData = ExtractAndUpdateData(myParentData, overalResults, updateForReq);
                    retItems = myParentData;
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            // The elapsed ticks are turned into a DateTime so that its Minute and Second read as a
            // duration; for example, 95 seconds logs 1 min and 35 secs.
            startTime = DateTime.Now.Ticks - startTime;
            var spendTime = new DateTime(startTime);
            DebugLogger.LogInfo($"Time taken to get my requests is: {spendTime.Minute}mins and {spendTime.Second}secs.");
            DebugLogger.LogEnd("VBugFetcher", "Fetch");
            return retItems;
        }

        /// <summary>
        /// Returns false as soon as any top-level Test Plan has a direct Test Suite link, otherwise
        /// true; only the top level and its direct links are checked. For example, Plan linking
        /// (Suite, Run) gives false, and Plan linking only Run gives true. An exception, such as
        /// one from a null list, is logged and leaves the flag at true.
        /// </summary>
        private bool ValidateUpdateForRequirement(List<VirtualWorkItem> items)
        {
            bool flag = true;
            try
            {
                foreach (VirtualWorkItem item in items)
                {
                    if ((item.VType == "Test Plan") && (item.Links != null))
                    {
                        foreach (VirtualWorkItem item1 in item.Links)
                        {
                            if (item1.VType == "Test Suite")
                            {
                                flag = false;
                                break;
                            }
                        }
                        // Stops the outer loop as well once a suite has been found.
                        if (!flag)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }
            return flag;
        }

        /// <summary>
        /// Walks the tree depth first and changes it in place, returning the same list it was
        /// given. A Test Run node ends this walk: its links are searched for Test Results but never
        /// recursed into. Other nodes recurse into their links; when updateForReq is false,
        /// Requirement, User Story and Product Backlog Item nodes are not descended into, so their
        /// subtrees get no bugs.
        /// </summary>
        private List<VirtualWorkItem> ExtractAndUpdateData(List<VirtualWorkItem> items, List<TestCaseResult> overAllresults, bool updateForReq = true)
        {
            try
            {
                foreach (VirtualWorkItem item in items)
                {
                    try
                    {
                        if (item.VType == "Test Run")
                        {
                            // Item ids are strings; a non-numeric id throws, and the per-item
                            // catch skips this run.
                            var runId = Convert.ToInt32(item.Id);
                            var results = new List<TestCaseResult>();
                            if (overAllresults.Count != 0)
                            {
                                // Keeps only results whose run id equals this run's id; for
                                // example, run "42" keeps results whose TestRun.Id is "42".
                                // Results without a run reference are dropped rather than
                                // throwing.
                                results = overAllresults.FindAll(x => (x.TestRun != null && x.TestRun.Id != null && Convert.ToInt32(x.TestRun.Id) == runId));
                            }
                            // The run's links are scanned only if at least one of its results has
                            // an associated bug.
                            bool canFlag = false;
                            if (results != null)
                            {
                                foreach (TestCaseResult result in results)
                                {
                                    if (result.AssociatedBugs != null && result.AssociatedBugs.Count > 0)
                                    {
                                        canFlag = true;
                                        break;
                                    }
                                }
                                if (canFlag && item.Links != null && item.Links.Count > 0)
                                {
                                    foreach (VirtualWorkItem link in item.Links)
                                    {
                                        try
                                        {
                                            if (link.VType == "Test Results")
                                            {
                                                var resultId = Convert.ToInt32(link.Id);
                                                // Pairs the link with the run's result of the same
                                                // id; if none matches, result is null, the next line
                                                // throws, and the per-link catch moves on to the
                                                // next link.
                                                TestCaseResult result = results.Find(x => x.Id == resultId);
                                                if (result.AssociatedBugs != null && result.AssociatedBugs.Count > 0)
                                                {
                                                    foreach (ShallowReference associatedBug in result.AssociatedBugs)
                                                    {
                                                        try
                                                        {
                                                            if (associatedBug != null)
                                                            {
                                                                // One bug id goes into each GetItems call, so wis[0]
                                                                // is that bug's work item; an empty answer makes
                                                                // wis[0] throw, which the per-bug catch logs.
                                                                var wiIdArray = new List<int>();
                                                                wiIdArray.Add(Convert.ToInt32(associatedBug.Id));
                                                                var wis = _wiProject.GetItems(wiIdArray.ToArray(), false, true);
                                                                VirtualWorkItem newItem = new VirtualWorkItem();
                                                                newItem.Id = wis[0].Id.ToString();
                                                                var title = wis[0].Title;
                                                                newItem.Title = title;
                                                                newItem.VType = wis[0].Type;
                                                                var innerProperties = new List<VirtualProperty>();
                                                                // Each name in the definition's VProperties is
                                                                // looked up in the work item's fields; a lookup that
                                                                // throws or a null field value leaves out only that
                                                                // property.
                                                                foreach (var field in definition.VProperties)
                                                                {
                                                                    var virtualField = new VirtualProperty();
                                                                    try
                                                                    {

                                                                        var wiField = wis[0].Fields[field];
                                                                        virtualField.Name = wiField.Name;
                                                                        virtualField.ReferenceName = wiField.ReferenceName;
                                                                        virtualField.IsHtml = wiField.IsHtml;
                                                                        virtualField.Value = wiField.Value.ToString();
                                                                        virtualField.FieldType = wiField.FieldDataType;
                                                                        innerProperties.Add(virtualField);
                                                                    }
                                                                    catch (Exception e)
                                                                    {
                                                                        DebugLogger.LogError(e);
                                                                    }
                                                                }
                                                                newItem.VirtualProperties = innerProperties;
                                                                // Bugs are appended under the Test Results link, and
                                                                // its Links list is created on first use; each bug
                                                                // adds one node every time the walk runs.
                                                                if (link.Links == null)
                                                                {
                                                                    link.Links = new List<VirtualWorkItem>();
                                                                }
                                                                link.Links.Add(newItem);
                                                            }
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            DebugLogger.LogError(e);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            DebugLogger.LogError(e);
                                        }
                                    }
                                }
                            }
                        }
                        else if (item.Links != null && item.Links.Count > 0)
                        {
                            // With updateForReq true, every non-run branch is searched; for
                            // example, a Requirement that links a Test Run gets that run's bugs.
                            if (updateForReq)
                            {
                                item.Links = ExtractAndUpdateData(item.Links, overAllresults, updateForReq);
                            }
                            else
                            {
                                // When a top-level plan links suites directly, branches of
                                // requirement type are skipped.
                                if (item.VType != "Requirement" && item.VType != "User Story" && item.VType != "Product Backlog Item")
                                {   
                                    item.Links = ExtractAndUpdateData(item.Links, overAllresults, updateForReq);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        DebugLogger.LogError(e);
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            return items;
        }

        /// <summary>
        /// Climbs the ParentFetcher chain one recursive step per level until a fetcher's definition
        /// has vType or the chain ends, and returns the object created at the level where the climb
        /// stops.
        /// </summary>
        private object CheckParentHasTypeAndExtractData(IVirtualWorkItemFetcher parentFetcher, VType vType)
        {
            var value = new object();

            if (parentFetcher != null)
            {
                if (parentFetcher.Definition.VType != vType)
                {
                    // Check for parent fetcher until we get a parent fetcher with the required vtype
                    if (parentFetcher.ParentFetcher != null)
                    {
                        value = CheckParentHasTypeAndExtractData(parentFetcher.ParentFetcher, vType);
                    }
                }
            }

            return value;
        }
    }
}
