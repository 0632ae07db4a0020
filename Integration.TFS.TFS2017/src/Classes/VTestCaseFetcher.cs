/*
 * Returns test case work items by delegating to the nearest requirement fetcher found among its
 * ancestors, either the direct parent or one further up the ParentFetcher chain. Fetch records the
 * given parent in ParentFetcher, which CheckParentHasType then walks upward. The located
 * requirement fetcher is called with only the cache, and its list becomes this fetcher's result.
 * Exceptions are logged rather than thrown, and the elapsed time is logged either way.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Integration.TFS.Utility;
using System;
using System.Collections.Generic;
using Integration.TFS.TFS2017.Implementation;

namespace Integration.TFS.TFS2017.Classes
{
    class VTestCaseFetcher : IVirtualWorkItemFetcher
    {

        VirtualWorkItemDefinition definition;

        WIProject _wiProject;
        List<VirtualWorkItemDefinition> _children;

        /// <summary>
        /// The child definition list stored here is the same one exposed through
        /// ChildrenDefinition.
        /// </summary>
        public VTestCaseFetcher(VirtualWorkItemDefinition definition, WIProject wiProject, List<VirtualWorkItemDefinition> children)
        {
            this.definition = definition;
            _wiProject = wiProject;
            _children = children;
        }
        /// <summary>
        /// Selects test cases of a team project whose state is not empty.
        /// </summary>
        const string queryString =
           "SELECT [System.Id],[System.WorkItemType],[System.Title],[System.AssignedTo],[System.State],[System.Tags] " +
           "FROM workitems WHERE [System.TeamProject] = '@project' AND [System.WorkItemType] = 'Test Case' AND [System.State] <> ''";
        /// <summary>
        /// Of the parameters, only virtualData and parentFetcher are read here.
        /// </summary>
        public List<VirtualWorkItem> Fetch(
                    VirtualDataCache virtualData, IVirtualWorkItemFetcher parentFetcher,
             List<IVirtualWorkItemFetcher> childernFetcher, object parentData, object childData,
             Random random, DateTimePatternInfo dateTimePatternInfo)
        {
            DebugLogger.LogStart("VTestCaseFetcher", "Fetch");
            long beginTicks = DateTime.Now.Ticks;
            List<VirtualWorkItem> tfsworkItems = new List<VirtualWorkItem>();
            try
            {

                // A null argument leaves any earlier ParentFetcher in place.
                if (parentFetcher != null)
                    this.ParentFetcher = parentFetcher;

                IVirtualWorkItemFetcher _parentFetch = null;

                // the requirement fetcher is needed to 
                // get parent test cases
                if (parentFetcher.Definition.VType == VType.Requirement)
                    _parentFetch = parentFetcher;
                else
                {
                    // we need to check if parent object has a requirement
                    _parentFetch = CheckParentHasType(this.ParentFetcher, VType.Requirement);
                }

                // With no requirement ancestor, the result stays an empty list.
                if (_parentFetch != null)
                    tfsworkItems = _parentFetch.Fetch(
                        virtualData,
                        null,
                        null,
                        null,
                        string.Empty,
                        null, null);
            }
            catch (Exception ex)
            {
                // The result is whatever tfsworkItems held when the exception was thrown, so
                // usually the empty list.
                DebugLogger.LogError(ex);
            }

            // Elapsed ticks are wrapped in a DateTime so Minute and Second can be read; for
            // example, 900,000,000 ticks (90 seconds) logs as 1 mins and 30 secs.
            long enddata = (DateTime.Now.Ticks - beginTicks);
            DateTime compTime = new DateTime(enddata);
            DebugLogger.LogInfo("Time taken to get my requests is: " + compTime.Minute.ToString() + "mins and " + compTime.Second.ToString() + "secs.");

            DebugLogger.LogEnd("VTestCaseFetcher", "Fetch");

            return tfsworkItems;
        }


        /// <summary>
        /// Checks the given fetcher's parent rather than the fetcher itself, recursing until a
        /// match or a fetcher with no parent, which yields null; for the chain Suite, Plan,
        /// Requirement, a call with Suite checks Plan and then recurses with Plan to find
        /// Requirement.
        /// </summary>
        private IVirtualWorkItemFetcher CheckParentHasType(IVirtualWorkItemFetcher parentFetcher, VType vType)
        {

            IVirtualWorkItemFetcher tempWorker = null;
            if (parentFetcher.ParentFetcher != null)
            {
                if (parentFetcher.ParentFetcher.Definition.VType == vType)
                    tempWorker = parentFetcher.ParentFetcher;
                else
                {
                    tempWorker = CheckParentHasType(parentFetcher.ParentFetcher, vType);
                }
            }


            return tempWorker;
        }

        #region IVirtualWorkItemFetcher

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
            get { return _children; }
            set { _children = value; }
        }
        public object ChildData
        {
            get;
            set;
        }
        public object ParentData
        {
            get;
            set;
        }
        public IVirtualWorkItemFetcher ParentFetcher
        {
            get;
            set;
        }
        /// <summary>
        /// Never assigned by this class itself.
        /// </summary>
        public List<IVirtualWorkItemFetcher> Children { get; set; }
        #endregion
    }
}
