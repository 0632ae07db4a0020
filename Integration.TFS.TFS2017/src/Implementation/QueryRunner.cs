/*
 * Runs work item queries for one team project and turns their results into WorkItem wrappers. It
 * uses the object-model WorkItemStore when CommonUtility reports IwbServerConfigured, and the REST
 * client on WIProject otherwise. Query text is rewritten first: @currentIteration, id lists and
 * the project name are put in as quoted WIQL literals. Link and tree results are reduced to
 * distinct ids, fetched in bulk through WIProject.GetItems, then returned flat or rebuilt into
 * trees by WalkLinks or WalkWebApiLinksUltra. The count, id-check and parallel fetch helpers share
 * the store, the project name, the credentials and the parent link type found by the constructor.
 */
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Diagnostics;
using torneTo.Web.Common;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using WorkItemLink = Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemLink;

namespace Integration.TFS.TFS2017.Implementation
{
    /// <summary>
    /// QueryRunner
    /// </summary>
    internal class QueryRunner
    {
        /// <summary>
        /// WorkItemStore
        /// </summary>
        public Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemStore WorkItemStore { get; private set; }

        /// <summary>
        /// TeamProjectName
        /// </summary>
        public string TeamProjectName { get; private set; }

        /// <summary>
        /// CurrentUserDisplayName
        /// </summary>
        public string CurrentUserDisplayName { get; private set; }

        /// <summary>
        /// Backing field of WIProject. The constructor stores the project here directly, and
        /// methods read it through either name. The project supplies GetItems, update ids,
        /// iteration root nodes, the REST client and the local store used by the count helpers.
        /// </summary>
        private WIProject _wiProject;
        /// <summary>
        /// Work Item Project
        /// </summary>
        protected WIProject WIProject
        {
            get { return _wiProject; }
            private set { _wiProject = value; }
        }

        /// <summary>
        /// Id of the link type end whose immutable name is System.LinkTypes.Hierarchy-Reverse, set
        /// by the constructor. It stays 0 when no end matches or when the lookup throws. WalkLinks
        /// labels a link "Parent" when its LinkTypeId equals this value or is 0.
        /// </summary>
        private int mParentLinkId;
        /// <summary>
        /// Credentials handed to every WorkItem wrapper this class creates. They are assigned after
        /// the constructor's try block, so they are kept even when the link type lookup fails.
        /// </summary>
        private ICredentials mCredentials;
        /// <summary>
        /// Optional client, used only to look up the current iteration path. The Guid and string
        /// RunQuery overloads call it before running anything, so they need it to be non-null. With
        /// null they end in their catch block and return IsTree null.
        /// </summary>
        private TFSClient _tfsClient;
        /// <summary>
        /// Immutable name found together with mParentLinkId, or null when none was found. The REST
        /// link walkers compare a link's Rel to it only when it is non-empty, and a match gives the
        /// label "Parent".
        /// </summary>
        string mParentLinkImmutableName;
        const string CONST_WORK_ITEM_TREE_QUERY = @"SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.Tags] FROM WorkItemLinks WHERE ([Source].[System.TeamProject] = @project  AND  [Source].[System.WorkItemType] <> ''  AND  [Source].[System.Id] IN (@Ids)) And ([System.Links.LinkType] = 'System.LinkTypes.Hierarchy-Forward') And ([Target].[System.WorkItemType] <> ''  AND  [Target].[System.Id] IN (@Ids)) @OrderBy ";
        /// <summary>
        /// Same template without the link type condition, used when the original query is a direct
        /// link query. Any link type between two ids of the set is returned.
        /// </summary>
        const string CONST_WORK_ITEM_TREE_DIRECT_LINK_QUERY = @"SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.Tags] FROM WorkItemLinks WHERE ([Source].[System.TeamProject] = @project  AND  [Source].[System.WorkItemType] <> ''  AND  [Source].[System.Id] IN (@Ids)) And ([Target].[System.WorkItemType] <> ''  AND  [Target].[System.Id] IN (@Ids)) @OrderBy ";
        const string CONST_WORK_ITEM_FLAT_QUERY = @"SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.Tags] FROM WorkItems WHERE [System.Id] IN (@Ids) @OrderBy ";
        const string CONST_GET_VALID_WORKITEMS_QUERY = "SELECT [System.Id] FROM WorkItems WHERE [System.Id] in(@wIDs)";
        /// <summary>
        /// Prefix for flat queries built by CreateQueryString. It ends with "where ", so the caller
        /// appends a parenthesised condition, then ORDER BY and mode text.
        /// </summary>
        const string CONST_QUERYSTRING_WORKITEM = "SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItems where ";
        /// <summary>
        /// Link query counterpart of the prefix above. It selects from WorkItemLinks and adds
        /// [System.Links.LinkType] to the columns.
        /// </summary>
        const string CONST_QUERYSTRING_WORKITEM_LINKS = "SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItemLinks where ";
        /// <summary>
        /// Marker in a link type filter list meaning no link type condition. CreateQueryString
        /// skips the link type clause when the list contains it.
        /// </summary>
        const string CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL = "[Any]";
        const string CONST_WORK_ITEM_DIRECT_LINK_QUERY_COUNT = @"SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItemLinks WHERE [Source].[System.Id] in (@ids)  order by Source.[System.Id] mode (MayContain)";

        /// <summary>
        /// QueryRunner
        /// </summary>
        /// <param name="teamProjectCollection">uri</param>
        /// <param name="teamProjectName">team project</param>
        /// <param name="wiProject">wiProject</param>
        /// <param name="credentials">credential info</param>
        /// <param name="tfsClient">tfsClient</param>
        public QueryRunner(TfsTeamProjectCollection teamProjectCollection,
            string teamProjectName, WIProject wiProject, ICredentials credentials, TFSClient tfsClient = null)
        {
            // Store used for query definitions, object-model queries, link types and single item
            // fetches. RunFlatQuery and the count helpers build their queries on
            // WIProject.LocalWIProject.Store instead.
            WorkItemStore = teamProjectCollection.GetService<WorkItemStore>();
            TeamProjectName = teamProjectName;
            _wiProject = wiProject;
            _tfsClient = tfsClient;

            // A failure while reading link types is logged and swallowed. mParentLinkId is left at
            // 0 and mParentLinkImmutableName null, so construction still succeeds and the walkers
            // fall back to their other link naming rules.
            try
            {
                Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkTypeEndCollection linkTypeEnds = WorkItemStore.WorkItemLinkTypes.LinkTypeEnds;
                if (linkTypeEnds != null)
                {
                    int i = 0;
                    // Scans every link type end; Hierarchy-Reverse is the child-to-parent end. If
                    // several ends matched, the last one seen would win.
                    foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkTypeEnd tmpLinkType in linkTypeEnds)
                    {
                        i++;
                        if (tmpLinkType.ImmutableName == "System.LinkTypes.Hierarchy-Reverse")
                        {
                            mParentLinkId = tmpLinkType.Id;
                            mParentLinkImmutableName = tmpLinkType.ImmutableName;
                        }
                    }
                }
                else
                {
                    DebugLogger.LogDebug("WorkItemLinkTypeEndCollection is null");
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            mCredentials = credentials;
        }

        /// <summary>
        /// Run Query 
        /// </summary>
        /// <param name="queryGuid">query Guid</param>
        /// <returns>IWIQueryResult</returns>
        public Torrarix.TfsClients.Api.IWIQueryResult RunQuery(Guid queryGuid)
        {
            // Shorthand for the full overload. Tree results stay trees, the project check is off
            // and no team id is given. Update ids are fetched, and cached update ids may be used.
            return RunQuery(queryGuid, false, false);
        }

        /// <summary>
        /// Run Query
        /// </summary>
        /// <param name="queryGuid">query Guid</param>
        /// <param name="transformTreeToList">If IWIQueryResult.IsTree is true, then flatten the hierarchy into a list of work items</param>
        /// <param name="runQueryIfExistInCurrentProject"></param>
        /// <param name="shouldGetUpdateID">Revisions will be in same number as update ids if false, the update id will not get fetched.</param>
        /// <returns>IWIQueryResult</returns>
        public Torrarix.TfsClients.Api.IWIQueryResult RunQuery(Guid queryGuid, bool transformTreeToList, bool runQueryIfExistInCurrentProject = false, string teamId = null, bool shouldGetUpdateID = true, bool useCacheUpdates = true)
        {
            // The result takes one of three shapes. IsTree false holds a flat list. IsTree true
            // holds root items with their children hung below them. IsTree null follows any
            // exception, which is logged and not rethrown. The work items come either from an
            // object-model query definition or from the REST QueryByIdAsync result, depending on
            // the configuration state.
            DebugLogger.LogStart("QuerryRunner", "RunQuery");
            var allWI = new List<WorkItem>();
            var result = new WIQueryResult();
            try
            {
                // Snapshot of all link types. It is passed to WalkLinks or WalkWebApiLinksUltra,
                // which use it to turn link type ids or reference names into display names.
                var linkTypes = new List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkType>(WorkItemStore.WorkItemLinkTypes);

                // Object-model path: the stored definition's text is rewritten and run here.
                // Otherwise the REST branch asks the server to run the saved query by id, and no
                // macro rewriting is done.
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.IwbServerConfigured))
                {
                    Microsoft.TeamFoundation.WorkItemTracking.Client.QueryDefinition queryDef = WorkItemStore.GetQueryDefinition(queryGuid);
                    if (queryDef == null)
                    {
                        // Thrown only to reach the catch below, so the caller sees IsTree null
                        // rather than this exception.
                        throw new Exception("Unable to get Query having GUID: " + queryGuid);
                    }

                    //if runQueryIfExistInCurrentProject is set don't run the query if the
                    //query does not belong to the project I am running the query in. If it does belong to the
                    //project then run it.
                    bool shouldRunQuery = true;
                    if (runQueryIfExistInCurrentProject)
                    {
                        // The query's project Guid must equal WIProject.Id parsed as a Guid. A
                        // mismatch skips everything and returns the new result with no work items
                        // assigned here. An Id that is not a Guid throws a FormatException, which
                        // ends in the catch.
                        shouldRunQuery = queryDef.Project.Guid == new Guid(_wiProject.Id);
                    }

                    if (shouldRunQuery)
                    {
                        string currentIterationPath = null;
                        string queryText = queryDef.QueryText;

                        // A team can be named inside the text as "<id:...>". The id is the text
                        // after the marker up to the next '>'. For "...@CurrentIteration('[P]\T
                        // <id:T1>')" the split yields "T1", and that team's current iteration path
                        // is looked up.
                        if (queryText.Contains("<id:"))
                        {
                            int index = queryText.IndexOf("<id:");
                            string idTextPart = queryText.Substring(index + 4);
                            var temp0 = idTextPart.Split(new char[] { '>' }, StringSplitOptions.RemoveEmptyEntries);
                            currentIterationPath = _tfsClient.GetCurrentIterationPath(temp0[0]);
                        }
                        else
                        {
                            // Without a marker, the teamId argument, which may be null, picks the
                            // team whose current iteration is used.
                            currentIterationPath = _tfsClient.GetCurrentIterationPath(teamId);
                        }
                        
                        // Rewriting happens only when "@currentIteration" is found, in any letter
                        // case, at an index above 0. The macro is then replaced by a quoted
                        // literal path before the Query object is built.
                        if (queryText.IndexOf("@currentIteration", StringComparison.OrdinalIgnoreCase) > 0)
                        {
                            if (queryText.Contains("<id:"))
                            {
                                // The span to replace runs from the first "@currentIteration" to
                                // the first ')' after "<id:", inclusive. For
                                // "[System.IterationPath] = @CurrentIteration('[P]\T <id:T1>') +
                                // 1" the span is "@CurrentIteration('[P]\T <id:T1>')". That leaves
                                // " + 1" outside it for the shift logic below.
                                var startIndex = queryText.IndexOf("@currentIteration", 0, StringComparison.OrdinalIgnoreCase);
                                var endIndex = queryText.IndexOf(")", queryText.IndexOf("<id:", StringComparison.OrdinalIgnoreCase));
                                string toBeReplaced = queryText.Substring(startIndex, endIndex - startIndex + 1);
                                // "+ 1" or "- 1" moves to the next or previous root iteration
                                // after the current one; past the last root (or before the first)
                                // there is none, and the path is left empty, as for a team without
                                // a current iteration. All occurrences of that text are then
                                // removed from the query.
                                if (queryText.Contains("+ 1") || queryText.Contains("- 1"))
                                {
                                    //check with root's
                                    var strTeamIterIndex = this.WIProject.IterationRootNodes.Count;
                                    // The shift applies only when the current path equals a root
                                    // node path, ignoring case. If none matches, both the path and
                                    // the "+ 1" or "- 1" text are left unchanged. With roots [I1,
                                    // I2, I3] and current I2, "+ 1" gives I3 and "- 1" gives I1.
                                    for (int i = 0; i < strTeamIterIndex; i++)
                                    {
                                        if (string.Compare(this.WIProject.IterationRootNodes[i].Path, currentIterationPath, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            // "+ 1" is tested first, so a query containing both
                                            // offsets moves forward.
                                            if (queryText.Contains("+ 1"))
                                            {
                                                currentIterationPath = i + 1 < strTeamIterIndex ? this.WIProject.IterationRootNodes[i + 1].Path : null;
                                                queryText = queryText.Replace("+ 1", "");
                                                break;
                                            }
                                            else if (queryText.Contains("- 1"))
                                            {
                                                currentIterationPath = i > 0 ? this.WIProject.IterationRootNodes[i - 1].Path : null;
                                                queryText = queryText.Replace("- 1", "");
                                                break;
                                            }
                                        }
                                    }
                                }
                                // Doubling single quotes keeps a path such as "P\Sprint's" inside
                                // one literal: 'P\Sprint''s'. A null path concatenates as nothing,
                                // giving ''.
                                queryText = queryText.Replace(toBeReplaced, "'" + EscapeWiqlValue(currentIterationPath) + "'");
                            }
                            else
                            {
                                // Same shift over the root nodes for a query without a team
                                // marker, applied to the path found for teamId.
                                if (queryText.Contains("+ 1") || queryText.Contains("- 1"))
                                {
                                    //check with root's
                                    var strTeamIterIndex = this.WIProject.IterationRootNodes.Count;
                                    for (int i = 0; i < strTeamIterIndex; i++)
                                    {
                                        if (string.Compare(this.WIProject.IterationRootNodes[i].Path, currentIterationPath, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            if (queryText.Contains("+ 1"))
                                            {
                                                currentIterationPath = i + 1 < strTeamIterIndex ? this.WIProject.IterationRootNodes[i + 1].Path : null;
                                                queryText = queryText.Replace("+ 1", "");
                                                break;
                                            }
                                            else if (queryText.Contains("- 1"))
                                            {
                                                currentIterationPath = i > 0 ? this.WIProject.IterationRootNodes[i - 1].Path : null;
                                                queryText = queryText.Replace("- 1", "");
                                                break;
                                            }
                                        }
                                    }
                                }
                                // Every occurrence of the macro, in any letter case, becomes the
                                // quoted path. The pattern holds no regex metacharacters, so it
                                // matches the literal text.
                                queryText = Regex.Replace(queryText, "@currentIteration", "'" + EscapeWiqlValue(currentIterationPath) + "'", RegexOptions.IgnoreCase);
                            }
                        }

                        // Built on WorkItemStore with the parameter dictionary that TFSUtility
                        // builds for the team project name.
                        Microsoft.TeamFoundation.WorkItemTracking.Client.Query runnableQuery = new Microsoft.TeamFoundation.WorkItemTracking.Client.Query(WorkItemStore, queryText, TFSUtility.GetParamsDictionary(TeamProjectName));

                        // List definitions run as plain queries and give a flat result. Tree and
                        // one-hop definitions run as link queries.
                        if (queryDef.QueryType == Microsoft.TeamFoundation.WorkItemTracking.Client.QueryType.List)
                        {
                            // When update ids are not wanted, each item is wrapped with -1 as its
                            // update id, and no batch lookup is made.
                            if (!shouldGetUpdateID)
                            {
                                Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemCollection currentQueryResult = runnableQuery.RunQuery();
                                foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem item in currentQueryResult)
                                {
                                    allWI.Add(new WorkItem(item, true, WIProject, mCredentials, -1, true));
                                }
                            }
                            else
                            {
                                Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemCollection currentQueryResult = runnableQuery.RunQuery();
                                // Each item contributes (Id, ChangedDate, null, null) to one
                                // batched GetWorkItemsUpdateIds call. The returned map must hold
                                // every queried id. A missing key throws KeyNotFoundException,
                                // which ends in the catch with IsTree null.
                                List<Tuple<int, DateTime, int?, DateTime?>> tmpUpdateIds = new List<Tuple<int, DateTime, int?, DateTime?>>();
                                foreach(Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem item in currentQueryResult)
                                {
                                    tmpUpdateIds.Add(new Tuple<int, DateTime, int?, DateTime?>(item.Id, item.ChangedDate, null, null));
                                }
                                Dictionary<int, int> updateIds = WIProject.GetWorkItemsUpdateIds(tmpUpdateIds, useCacheUpdates);
                                // The query result is enumerated a second time to wrap each item
                                // with its update id.
                                foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem item in currentQueryResult)
                                {
                                    allWI.Add(new WorkItem(item, true, WIProject, mCredentials, updateIds[item.Id]));
                                }
                            }
                                result.IsTree = false;
                                result.WorkItems = new WrapperCollection<Torrarix.TfsClients.Api.IWorkItem>(new List<Torrarix.TfsClients.Api.IWorkItem>(allWI));
                        }
                        else
                        {
                            IList<Torrarix.TfsClients.Api.IWorkItem> linkedWI = new List<Torrarix.TfsClients.Api.IWorkItem>();
                            List<int> ids = new List<int>();
                            // Tree and one-hop definitions yield link rows. Rows whose SourceId is
                            // 0 become the roots in WalkLinks.
                            List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo> sourceWI = runnableQuery.RunLinkQuery().ToList();
                            // Every source and target id is collected once, in first-seen order.
                            // GetItems then fetches each item a single time, even when it appears
                            // in many links.
                            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo linkObj in sourceWI)
                            {
                                if (!ids.Contains(linkObj.SourceId))
                                {
                                    ids.Add(linkObj.SourceId);
                                }
                                if (!ids.Contains(linkObj.TargetId))
                                {
                                    ids.Add(linkObj.TargetId);
                                }
                            }
                            // The fetched items act as the cache that WalkLinks searches before
                            // falling back to WorkItemStore.GetWorkItem.
                            linkedWI = _wiProject.GetItems(ids.ToArray(), true, true);

                            //if client want to treat both tree and direct link the same way just return the flat list.
                            if (transformTreeToList)
                            {
                                result.IsTree = false;
                                result.WorkItems = new WrapperCollection<Torrarix.TfsClients.Api.IWorkItem>(new List<Torrarix.TfsClients.Api.IWorkItem>(linkedWI));
                            }
                            else
                            {
                                // OneHop gets level 2; every other link type gets -1. WalkLinks
                                // turns 2 into 1 for the roots. The roots' own walk turns 1 into 0
                                // and still lists their children, and the children's walk with 0
                                // returns an empty list. So one-hop trees hold roots plus one
                                // level. A level of -1 is never decremented and walks to full
                                // depth.
                                allWI = WalkLinks(sourceWI, linkTypes, null, linkedWI, queryDef.QueryType == Microsoft.TeamFoundation.WorkItemTracking.Client.QueryType.OneHop ? 2 : -1, true);
                                
                                result.IsTree = true;
                                result.WorkItems = new WrapperCollection<Torrarix.TfsClients.Api.IWorkItem>(new List<Torrarix.TfsClients.Api.IWorkItem>(allWI));
                            }
                        }
                    }
                }
                else
                {
                    // Blocking on Result turns a REST failure into an AggregateException, which
                    // the outer catch handles.
                    WorkItemQueryResult query = this.WIProject.WorkItemTrackingWebApiClient.QueryByIdAsync(this.WIProject.Id, queryGuid).Result;
                    IList<Torrarix.TfsClients.Api.IWorkItem> witList = new List<Torrarix.TfsClients.Api.IWorkItem>();

                    if (query == null)
                    {
                        throw new Exception("Unable to get Query having GUID: " + queryGuid);
                    }

                    // Flat REST results list work item references. Duplicates are removed before
                    // the bulk fetch, and both update id settings are passed through unchanged.
                    if (query.QueryType == Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.QueryType.Flat)
                    {
                        DebugLogger.LogDebug("QueryType : " + query.QueryType.ToString());
                        var workItemInstances1 = query.WorkItems.ToArray();
                        List<int> ids = new List<int>();

                        foreach (WorkItemReference workItem in workItemInstances1)
                        {
                            ids.Add(workItem.Id);
                        }
                        ids = ids.Distinct().ToList();

                        witList = _wiProject.GetItems(ids.ToArray(), true, true, null, shouldGetUpdateID, useCacheUpdates);

                        result.IsTree = false;
                        result.WorkItems = new WrapperCollection<Torrarix.TfsClients.Api.IWorkItem>(new List<Torrarix.TfsClients.Api.IWorkItem>(witList));
                    }
                    else
                    {
                        List<int> ids = new List<int>();
                        List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemLink> workItemLinks = null;
                        // Tree and one-hop REST results carry WorkItemRelations. Rows with a null
                        // Source are top-level entries. Both ends of every row are collected, once
                        // each.
                        if (query.WorkItemRelations != null)
                        {
                            workItemLinks = query.WorkItemRelations.ToList();
                            foreach (Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemLink linkObj in workItemLinks)
                            {
                                if (linkObj.Source != null)
                                {
                                    if (!ids.Contains(linkObj.Source.Id))
                                    {
                                        ids.Add(linkObj.Source.Id);
                                    }
                                }
                                if (linkObj.Target != null)
                                {
                                    if (!ids.Contains(linkObj.Target.Id))
                                    {
                                        ids.Add(linkObj.Target.Id);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without relations, the ids come from WorkItems and workItemLinks
                            // stays null. The result below is then returned flat, even when the
                            // caller asked for a tree.
                            WorkItemReference[] workItemInstances1 = query.WorkItems.ToArray();
                            foreach (WorkItemReference workItem in workItemInstances1)
                            {
                                ids.Add(workItem.Id);
                            }
                            ids = ids.Distinct().ToList();
                        }
                        // Both calls pass true as the last argument, so useCacheUpdates is not
                        // forwarded on this path; only shouldGetUpdateID differs.
                        if (!shouldGetUpdateID)
                        {
                            witList = _wiProject.GetItems(ids.ToArray(), true, true, null, shouldGetUpdateID, true);
                        }
                        else
                        {
                            witList = _wiProject.GetItems(ids.ToArray(), true, true, null, true, true);
                        }
                        //if client want to treat both tree and direct link the same way just return the flat list.
                        if (transformTreeToList)
                        {
                            result.IsTree = false;
                            result.WorkItems = new WrapperCollection<Torrarix.TfsClients.Api.IWorkItem>(new List<Torrarix.TfsClients.Api.IWorkItem>(witList));
                        }
                        else if (workItemLinks != null)
                        {
                            // Elapsed time is taken in ticks and logged through the Minute and
                            // Second parts of a DateTime built from it. A run of 95 seconds logs
                            // as 1 minute and 35 seconds. Runs of an hour or more wrap the minute
                            // count.
                            long ticks = DateTime.Now.Ticks;
                            if (!shouldGetUpdateID)
                            {
                                // Both branches make the same call. Level 2 for OneHop keeps roots
                                // at depth 1 and their children at depth 2; -1 removes the depth
                                // limit.
                                allWI = WalkWebApiLinksUltra(workItemLinks, linkTypes, witList, query.QueryType == Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.QueryType.OneHop ? 2 : -1, shouldGetUpdateID);
                            }
                            else
                            {
                                allWI = WalkWebApiLinksUltra(workItemLinks, linkTypes, witList, query.QueryType == Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.QueryType.OneHop ? 2 : -1, shouldGetUpdateID);
                            }
                            ticks = DateTime.Now.Ticks - ticks;
                            DebugLogger.LogDebug("#Time taken to fetch Wis = " + new DateTime(ticks).Minute + "Mins and " + new DateTime(ticks).Second + "secs.");
                            result.IsTree = true;
                            result.WorkItems = new WrapperCollection<Torrarix.TfsClients.Api.IWorkItem>(new List<Torrarix.TfsClients.Api.IWorkItem>(allWI));
                        }
                        else
                        {
                            // Reached only when the REST result had no relations, so there is
                            // nothing to walk.
                            result.IsTree = false;
                            result.WorkItems = new WrapperCollection<Torrarix.TfsClients.Api.IWorkItem>(new List<Torrarix.TfsClients.Api.IWorkItem>(witList));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Each branch assigns WorkItems as its last step. After a failure, WorkItems keeps
                // whatever the new result object held, and IsTree null marks the failure.
                result.IsTree = null;
                Helper.Log(LogLevel.Error, ex);
            }
            DebugLogger.LogEnd("QuerryRunner", "RunQuery");
            return result;
        }

        /// <summary>
        /// Run Query 
        /// </summary>
        /// <param name="queryString">query text</param>
        /// <returns>IWIQueryResult</returns>
        public Torrarix.TfsClients.Api.IWIQueryResult RunQuery(string queryString, bool transformTreeToList, int top = 0, bool shouldGetUpdateID = true, bool useCacheUpdates = true)
        {
            // Runs caller-supplied WIQL through the object model. Link and tree queries follow the
            // Guid overload's path: collect ids, fetch in bulk, walk. Flat queries with a positive
            // top first try the REST WIQL endpoint with that limit.
            var allWI = new List<WorkItem>();
            var result = new WIQueryResult();
            try
            {
                // "$$PROJECTNAME$$" is replaced with the team project name as it stands, before
                // any other rewriting.
                string qry = queryString.Replace("$$PROJECTNAME$$", TeamProjectName);

                //query for current iteration of the team passed in a query parameter<id:team_id>
                WIProject wiProject = this.WIProject;
                string currentIterationPath = null;
                // The team marker is detected in the rewritten text but parsed from the original
                // queryString, which the project name substitution did not touch. The id is the
                // text between "<id:" and the next '>'.
                if (qry.Contains("<id:"))
                {
                    int index = queryString.IndexOf("<id:");
                    string idTextPart = queryString.Substring(index + 4);
                    string[] temp0 = idTextPart.Split(new char[] { '>' }, StringSplitOptions.RemoveEmptyEntries);
                    currentIterationPath = _tfsClient.GetCurrentIterationPath(temp0[0]);
                }
                else
                {
                    // Without a marker, the client is asked with a null team id.
                    currentIterationPath = _tfsClient.GetCurrentIterationPath(null);
                }

                // Same rewriting rules as the Guid overload, with one difference. A query without
                // a team marker gets no root-iteration shift here, so any "+ 1" or "- 1" text
                // stays in place.
                if (qry.IndexOf("@currentIteration", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    if (qry.Contains("<id:"))
                    {
                        var startIndex = qry.IndexOf("@currentIteration", 0, StringComparison.OrdinalIgnoreCase);
                        var endIndex = qry.IndexOf(")", qry.IndexOf("<id:", StringComparison.OrdinalIgnoreCase));
                        // As in the Guid overload, the replaced span ends at the first ')' after
                        // "<id:", so a trailing "+ 1" stays outside it.
                        string toBeReplaced = qry.Substring(startIndex, endIndex - startIndex + 1);
                        if (qry.Contains("+ 1") || qry.Contains("- 1"))
                        {
                            //check with root's
                            var strTeamIterIndex = this.WIProject.IterationRootNodes.Count;
                            // Shifts to the neighbouring root iteration when the current path
                            // matches a root node, ignoring case.
                            for (int i = 0; i < strTeamIterIndex; i++)
                            {
                                if (string.Compare(this.WIProject.IterationRootNodes[i].Path, currentIterationPath, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    if (qry.Contains("+ 1"))
                                    {
                                        currentIterationPath = i + 1 < strTeamIterIndex ? this.WIProject.IterationRootNodes[i + 1].Path : null;
                                        qry = qry.Replace("+ 1", "");
                                        break;
                                    }
                                    else if (qry.Contains("- 1"))
                                    {
                                        currentIterationPath = i > 0 ? this.WIProject.IterationRootNodes[i - 1].Path : null;
                                        qry = qry.Replace("- 1", "");
                                        break;
                                    }
                                }
                            }
                        }
                        qry = qry.Replace(toBeReplaced, "'" + EscapeWiqlValue(currentIterationPath) + "'");
                    }
                    else
                    {
                        qry = Regex.Replace(qry, "@currentIteration", "'" + EscapeWiqlValue(currentIterationPath) + "'", RegexOptions.IgnoreCase);
                    }
                }


                Microsoft.TeamFoundation.WorkItemTracking.Client.Query runnableQuery = new Microsoft.TeamFoundation.WorkItemTracking.Client.Query(WorkItemStore, qry, TFSUtility.GetParamsDictionary(TeamProjectName));
                var linkTypes = new List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkType>(WorkItemStore.WorkItemLinkTypes);


                // IsLinkQuery and IsTreeQuery come from parsing the rewritten text. In either case
                // the result is read as link rows.
                if (runnableQuery.IsLinkQuery || runnableQuery.IsTreeQuery)
                {
                    IList<Torrarix.TfsClients.Api.IWorkItem> linkedWI = new List<Torrarix.TfsClients.Api.IWorkItem>();
                    List<int> ids = new List<int>();

                    List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo> sourceWI = runnableQuery.RunLinkQuery().ToList();


                    foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo linkObj in sourceWI)
                    {
                        if (!ids.Contains(linkObj.SourceId))
                        {
                            ids.Add(linkObj.SourceId);
                        }
                        if (!ids.Contains(linkObj.TargetId))
                        {
                            ids.Add(linkObj.TargetId);
                        }
                    }
                    // The last argument is true in both calls, so useCacheUpdates is not forwarded
                    // for link queries.
                    if (!shouldGetUpdateID)
                    {
                        linkedWI = _wiProject.GetItems(ids.ToArray(), true, true, null, shouldGetUpdateID, true);
                    }
                    else
                    {
                        linkedWI = _wiProject.GetItems(ids.ToArray(), true, true, null, true, true);
                    }

                    //if client want to treat both tree and direct link the same way just return the flat list.
                    if (transformTreeToList)
                    {
                        result.IsTree = false;
                        result.WorkItems = new WrapperCollection<Torrarix.TfsClients.Api.IWorkItem>(new List<Torrarix.TfsClients.Api.IWorkItem>(linkedWI));
                    }
                    else
                    {
                        // Both branches use level -1, so link queries from this overload are
                        // walked to full depth; only the update id flag differs.
                        if (!shouldGetUpdateID)
                        {
                            allWI = WalkLinks(sourceWI, linkTypes, null, linkedWI, -1, shouldGetUpdateID);
                        }
                        else
                        {
                            allWI = WalkLinks(sourceWI, linkTypes, null, linkedWI, -1, true);
                        }
                        result.IsTree = true;
                        result.WorkItems = new WrapperCollection<Torrarix.TfsClients.Api.IWorkItem>(new List<Torrarix.TfsClients.Api.IWorkItem>(allWI));
                    }
                }
                else
                {
                    result.IsTree = false;
                    // A positive top limits the flat result. The REST endpoint is tried first with
                    // the parsed query text. If it throws, qn stays null and the object-model ids
                    // are truncated instead. With top 3 and five ids, the loop adds the first
                    // three while top counts down 3, 2, 1, then stops at 0.
                    if (top > 0)
                    {
                        Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemQueryResult qn = null;
                        try
                        {
                            // Result blocks on the REST call. A failure here is only logged, so
                            // the object-model fallback below can run.
                            qn = WIProject.WorkItemTrackingWebApiClient.QueryByWiqlAsync(new Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.Wiql { Query = runnableQuery.QueryString }, null, top).Result;
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError("Unable to fetch using REST Api.");
                            DebugLogger.LogError(ex);
                        }

                        List<int> ids = new List<int>();

                        if (qn == null)
                        {
                            List<int> sourceWI1 = runnableQuery.RunRegularQuery().ToList();
                            if (sourceWI1 != null)
                            {
                                for (int i = 0; i < sourceWI1.Count && top > 0; i++, top--)
                                {
                                    ids.Add(sourceWI1[i]);
                                }
                            }
                        }
                        else
                        {
                            Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemReference[] workItemInstances1 = qn.WorkItems.ToArray();
                            foreach (Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemReference workItem in workItemInstances1)
                            {
                                ids.Add(workItem.Id);
                            }
                            // Duplicate references are dropped before fetching.
                            ids = ids.Distinct().ToList();
                        }
                        var witList = WIProject.GetItems(ids.ToArray(), true, true, null, shouldGetUpdateID, useCacheUpdates).ToList();
                        result.WorkItems = new WrapperCollection<Torrarix.TfsClients.Api.IWorkItem>(new List<Torrarix.TfsClients.Api.IWorkItem>(witList));
                    }
                    else
                    {
                        // Without a limit, the whole flat query runs on the object model. The (Id,
                        // ChangedDate) tuples are built in both cases but read only when update
                        // ids are fetched.
                        Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemCollection currentQueryResult = runnableQuery.RunQuery();
                        List<Tuple<int, DateTime, int?, DateTime?>> tmpUpdateIds = new List<Tuple<int, DateTime, int?, DateTime?>>();
                        foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem item in currentQueryResult)
                        {
                            tmpUpdateIds.Add(new Tuple<int, DateTime, int?, DateTime?>(item.Id, item.ChangedDate, null, null));
                        }
                        if (!shouldGetUpdateID)
                        {
                            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem item in currentQueryResult)
                            {
                                allWI.Add(new WorkItem(item, true, WIProject, mCredentials, -1, shouldGetUpdateID));
                            }
                        }
                        else
                        {
                            // Every item needs an entry in the returned map. A missing id throws
                            // KeyNotFoundException, and the method returns IsTree null.
                            Dictionary<int, int> updateIds = WIProject.GetWorkItemsUpdateIds(tmpUpdateIds, useCacheUpdates);
                            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem item in currentQueryResult)
                            {
                                allWI.Add(new WorkItem(item, true, WIProject, mCredentials, updateIds[item.Id]));
                            }
                        }
                        

                        result.WorkItems = new WrapperCollection<Torrarix.TfsClients.Api.IWorkItem>(new List<Torrarix.TfsClients.Api.IWorkItem>(allWI));
                    }
                }
            }
            catch (Exception ex)
            {
                // Same failure contract as the Guid overload: the error is logged, not rethrown,
                // and IsTree is set to null.
                result.IsTree = null;
                Helper.Log(LogLevel.Error, ex);
            }
            return result;
        }

        /// <summary>
        /// This method is added to hadle the bifurcate querying mechanism i.e. it will first
        /// run the First query and pass the result to the second query as @ids
        /// </summary>
        /// <param name="queryString"> query to be retrieved</param>
        /// <param name="ids">Result of first query that it is passed to tree query</param>
        /// <param name="transformTreeToList">to transform the list format.</param>
        /// <returns>The resultant work items</returns>
        public Torrarix.TfsClients.Api.IWIQueryResult RunQuery(string queryString, string ids, bool transformTreeToList)
        {
            // Replaces the user query's conditions with a fixed template over a known id list. The
            // original query only decides the template (tree, direct link or flat) and supplies
            // its ORDER BY or mode text. ids must be a ready comma-separated list, because it is
            // inserted into the WIQL unchanged.
            var allWI = new List<WorkItem>();
            var result = new WIQueryResult();
            // Matches "ORDER BY", in any case, and the rest of its line; with Multiline, '.' stops
            // at a newline. For "... ORDER BY [System.Id] mode (Recursive)" the match is "ORDER BY
            // [System.Id] mode (Recursive)", so the mode clause travels with the sort clause.
            string OrderBy = @"(ORDER BY).*";
            // Fallback when there is no ORDER BY: the first "mode", in any case, up to the end of
            // its line.
            string ModePattern = @"(mode).*";
            try
            {
                // @project becomes a quoted, escaped literal, so the original text parses and its
                // query kind can be read.
                string qry = queryString.Replace("@project", string.Format("{0}{1}{2}", "'", EscapeWiqlValue(TeamProjectName), "'"));
                Microsoft.TeamFoundation.WorkItemTracking.Client.Query runnableQuery = new Microsoft.TeamFoundation.WorkItemTracking.Client.Query(WorkItemStore, qry, TFSUtility.GetParamsDictionary(TeamProjectName));
                var linkTypes = new List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkType>(WorkItemStore.WorkItemLinkTypes);
                string strOrderSortClause = string.Empty;
                Regex re;
                Match m;
                if (runnableQuery.IsLinkQuery || runnableQuery.IsTreeQuery)
                {
                    //Already exist case. New Query for Tree got fired with ids passed as Dependent ids
                    if ((runnableQuery.IsTreeQuery && runnableQuery.IsLinkQuery) || runnableQuery.IsTreeQuery)
                    {
                        // @Ids appears twice in the template, and both are replaced, so source and
                        // target are restricted to the same set. With ids "5,9", only hierarchy
                        // links between items 5 and 9 are returned.
                        qry = CONST_WORK_ITEM_TREE_QUERY.Replace("@Ids", string.Format("{0}", ids));
                        qry = qry.Replace("@project", string.Format("{0}{1}{2}", "'", EscapeWiqlValue(TeamProjectName), "'"));
                        re = new Regex(OrderBy, RegexOptions.IgnoreCase | RegexOptions.Multiline);
                        m = re.Match(runnableQuery.QueryString);
                        // The sort clause is copied from the original text. If neither an ORDER BY
                        // nor a mode clause is found, the @OrderBy token is not replaced.
                        if (m.Success)
                        {
                            strOrderSortClause = m.Value;
                            qry = qry.Replace("@OrderBy", strOrderSortClause);
                        }
                        else
                        {
                            re = new Regex(ModePattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
                            m = re.Match(runnableQuery.QueryString);
                            if (m.Success)
                            {
                                string strMode = m.Value;
                                qry = qry.Replace("@OrderBy", strMode);  
                            }
                        }
                        // runnableQuery is replaced here, so the query kind read by the depth
                        // choice below comes from the template.
                        runnableQuery = new Microsoft.TeamFoundation.WorkItemTracking.Client.Query(WorkItemStore, qry, TFSUtility.GetParamsDictionary(TeamProjectName));
                    }
                    else if (runnableQuery.IsLinkQuery)
                    {
                        qry = CONST_WORK_ITEM_TREE_DIRECT_LINK_QUERY.Replace("@Ids", string.Format("{0}", ids));
                        qry = qry.Replace("@project", string.Format("{0}{1}{2}", "'", EscapeWiqlValue(TeamProjectName), "'"));
                        re = new Regex(OrderBy, RegexOptions.IgnoreCase | RegexOptions.Multiline);
                        m = re.Match(runnableQuery.QueryString);
                        if (m.Success)
                        {
                            strOrderSortClause = m.Value;
                            qry = qry.Replace("@OrderBy", strOrderSortClause);
                        }
                        else
                        {
                            re = new Regex(ModePattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
                            m = re.Match(runnableQuery.QueryString);
                            if (m.Success)
                            {
                                string strMode = m.Value;
                                qry = qry.Replace("@OrderBy", strMode);
                            }
                        }
                        runnableQuery = new Microsoft.TeamFoundation.WorkItemTracking.Client.Query(WorkItemStore, qry, TFSUtility.GetParamsDictionary(TeamProjectName));
                    }
                    IList<Torrarix.TfsClients.Api.IWorkItem> linkedWI = new List<Torrarix.TfsClients.Api.IWorkItem>();
                    List<int> witIds = new List<int>();
                    // Both ends of every link row are gathered once each for a single GetItems
                    // call.
                    List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo> sourceWI = runnableQuery.RunLinkQuery().ToList();
                    foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo linkObj in sourceWI)
                    {
                        if (!witIds.Contains(linkObj.SourceId))
                        {
                            witIds.Add(linkObj.SourceId);
                        }
                        if (!witIds.Contains(linkObj.TargetId))
                        {
                            witIds.Add(linkObj.TargetId);
                        }
                    }
                    // GetItems is called without update id arguments, unlike in the other
                    // overloads.
                    linkedWI = _wiProject.GetItems(witIds.ToArray(), true, true);

                    //if client want to treat both tree and direct link the same way just return the flat list.
                    if (transformTreeToList)
                    {
                        result.IsTree = false;
                        result.WorkItems = new WrapperCollection<Torrarix.TfsClients.Api.IWorkItem>(new List<Torrarix.TfsClients.Api.IWorkItem>(linkedWI));
                    }
                    else
                    {
                        // The depth comes from the rebuilt query. A link query that is not a tree
                        // query gets level 2, roots plus one level; tree queries get -1, full
                        // depth.
                        allWI = WalkLinks(sourceWI, linkTypes, null, linkedWI, runnableQuery.IsLinkQuery && !runnableQuery.IsTreeQuery ? 2 : -1, true);
                        result.IsTree = true;
                        result.WorkItems = new WrapperCollection<Torrarix.TfsClients.Api.IWorkItem>(new List<Torrarix.TfsClients.Api.IWorkItem>(allWI));
                    }
                }
                else
                {
                    // With no ORDER BY, m.Value is empty and @OrderBy is replaced by nothing.
                    re = new Regex(OrderBy, RegexOptions.IgnoreCase | RegexOptions.Multiline);
                    m = re.Match(runnableQuery.QueryString);
                    strOrderSortClause = m.Value;
                    
                    qry = CONST_WORK_ITEM_FLAT_QUERY.Replace("@Ids", string.Format("{0}", ids));
                    qry = qry.Replace("@project", string.Format("{0}{1}{2}", "'", EscapeWiqlValue(TeamProjectName), "'"));
                    qry = qry.Replace("@OrderBy", strOrderSortClause);
                    // Built without the parameter dictionary; the flat template holds no @project
                    // token.
                    runnableQuery = new Microsoft.TeamFoundation.WorkItemTracking.Client.Query(WorkItemStore, qry);
                    Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemCollection results = runnableQuery.RunQuery();
                    List<Tuple<int, DateTime, int?, DateTime?>> tmpUpdateIds = new List<Tuple<int, DateTime, int?, DateTime?>>();
                    foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem item in results)
                    {
                        tmpUpdateIds.Add(new Tuple<int, DateTime, int?, DateTime?>(item.Id, item.ChangedDate, null, null));
                    }
                    // Cached update ids are allowed here (true). Each returned item needs an entry
                    // in the map, or the method returns IsTree null.
                    Dictionary<int, int> updateIds = this.WIProject.GetWorkItemsUpdateIds(tmpUpdateIds, true);
                    foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem item in results)
                    {
                        allWI.Add(new WorkItem(item, true, this.WIProject, mCredentials, updateIds[item.Id]));
                    }
                    result.IsTree = false;
                    result.WorkItems = new WrapperCollection<Torrarix.TfsClients.Api.IWorkItem>(new List<Torrarix.TfsClients.Api.IWorkItem>(allWI));
                }
            }
            catch (Exception ex)
            {
                result.IsTree = null;
                Helper.Log(LogLevel.Error, ex);
            }
            return result;
        }

        /// <summary>
        /// Method to run flat query
        /// </summary>
        /// <param name="queryString">The query string to run</param>
        /// <returns>result</returns>
        public List<Torrarix.TfsClients.Api.IWorkItem> RunFlatQuery(string queryString, bool shouldGetUpdateID = true)
        {
            // Runs a flat WIQL query on the local project store and wraps each item, with its
            // update id when shouldGetUpdateID is true. Failures are logged, not thrown. A failing
            // item is skipped, and a failing query returns an empty list.
            List<Torrarix.TfsClients.Api.IWorkItem> result = new List<Torrarix.TfsClients.Api.IWorkItem>();
            try
            {
                // Timed in two phases, the query and then the conversion. Each phase is logged
                // through a DateTime built from the elapsed ticks.
                long ticks = DateTime.Now.Ticks;
                Microsoft.TeamFoundation.WorkItemTracking.Client.Query runnableQuery = new Microsoft.TeamFoundation.WorkItemTracking.Client.Query(WIProject.LocalWIProject.Store, queryString);
                Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemCollection queryResults = runnableQuery.RunQuery();
                DebugLogger.LogInfo("RunQuery");

                ticks = DateTime.Now.Ticks - ticks;
                DateTime dt1 = new DateTime(ticks);
                DebugLogger.LogInfo("Time taken to get my requests is: " + dt1.Minute + "mins and " + dt1.Second + "secs.");

                ticks = DateTime.Now.Ticks;
                List<Tuple<int, DateTime, int?, DateTime?>> tmpUpdateIds = new List<Tuple<int, DateTime, int?, DateTime?>>();
                foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem item in queryResults)
                {
                    tmpUpdateIds.Add(new Tuple<int, DateTime, int?, DateTime?>(item.Id, item.ChangedDate, null, null));
                }
                // Stays null when update ids are not wanted; it is read only in the matching
                // branch below.
                Dictionary<int, int> updateIds = null;
                if (shouldGetUpdateID)
                {
                    updateIds = this.WIProject.GetWorkItemsUpdateIds(tmpUpdateIds, true);
                }

                if (queryResults != null && queryResults.Count > 0)
                {
                    for (int i = 0; i < queryResults.Count; i++)
                    {
                        if (queryResults[i] != null)
                        {
                            // A conversion error, including a missing update id key, skips only
                            // this item.
                            try
                            {
                                if (shouldGetUpdateID)
                                {
                                    result.Add(new WorkItem(queryResults[i], true, WIProject, mCredentials, updateIds[queryResults[i].Id]));
                                }
                                else
                                {
                                    result.Add(new WorkItem(queryResults[i], true, WIProject, mCredentials, -1, shouldGetUpdateID));
                                }
                            }
                            catch (Exception ex)
                            {
                                DebugLogger.LogError(ex, "QuerryRunner.RunFlatQuery while conversion");
                            }
                        }
                    }
                }
                DebugLogger.LogInfo("creating work item");

                ticks = DateTime.Now.Ticks - ticks;
                dt1 = new DateTime(ticks);
                DebugLogger.LogInfo("Time taken to get my requests is: " + dt1.Minute + "mins and " + dt1.Second + "secs.");
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, "QuerryRunner.RunFlatQuery");
            }
            return result;
        }

        /// <summary>
        /// Returns the ids that the id-check query gives back for the given list. An exception is
        /// logged and yields an empty list. Long id lists are split so that each query's id text
        /// stays within 31900 characters.
        /// </summary>
        public List<int> RunQueryValidWorkItemsIds(List<int> workItemsIds)
        {
            DebugLogger.LogDebug("QueryRunner.RunQueryValidWorkItemsIds(): Start");
            var workItemsIdsResult = new List<int>();
            try
            {
                string wIDs = string.Join(",", workItemsIds.Select(n => n.ToString()).ToArray());

                // The limit applies to the joined id text, not the id count. 8000 five-digit ids
                // join to 47999 characters, so ExecuteQueryInChunks halves them into two lists of
                // 4000, about 24000 characters each.
                if (wIDs.Length > 31900)
                {
                    workItemsIdsResult = this.ExecuteQueryInChunks(workItemsIds, 31900);
                }
                else
                {
                    string tempQry = CONST_GET_VALID_WORKITEMS_QUERY.Replace("@wIDs", wIDs);

                    Microsoft.TeamFoundation.WorkItemTracking.Client.Query tempRunnableQuery = new Microsoft.TeamFoundation.WorkItemTracking.Client.Query(this.WorkItemStore, tempQry, TFSUtility.GetParamsDictionary(TeamProjectName));
                    // RunRegularQuery returns only ids, so no work item fields are fetched for the
                    // check.
                    int[] result = tempRunnableQuery.RunRegularQuery();
                    if (result != null && result.Length > 0)
                    {
                        // OfType only copies the int array into a list.
                        workItemsIdsResult = result.OfType<int>().ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("QueryRunner.RunQueryValidWorkItemsIds(): End");
            return workItemsIdsResult;
        }

        /// <summary>
        /// Halves the list recursively. Each half is queried when its id text fits maxQueryLength
        /// and split again otherwise, and results are appended first half first. A list of zero or
        /// one id returns an empty list, which also ends the recursion.
        /// </summary>
        private List<int> ExecuteQueryInChunks(List<int> workItemsIds, int maxQueryLength)
        {
            var workItemsIdsResult = new List<int>();
            try
            {
                if (workItemsIds.Count <= 1)
                {
                    return workItemsIdsResult;
                }

                // Integer division puts the extra id in the second half: 7 ids split into 3 and 4.
                int slicingIndex = workItemsIds.Count / 2;
                var firstHalf = workItemsIds.Take(slicingIndex).ToList();
                var secondHalf = workItemsIds.Skip(slicingIndex).ToList();
                string wIDs1 = string.Join(",", firstHalf.Select(n => n.ToString()).ToArray());
                string wIDs2 = string.Join(",", secondHalf.Select(n => n.ToString()).ToArray());

                // A half whose id text is still too long recurses. For 16000 five-digit ids, each
                // half joins to 47999 characters and is split again into quarters of about 24000.
                if (wIDs1.Length > maxQueryLength)
                {
                    workItemsIdsResult.AddRange(this.ExecuteQueryInChunks(firstHalf, maxQueryLength));
                }
                else
                {
                    string tempQry1 = CONST_GET_VALID_WORKITEMS_QUERY.Replace("@wIDs", wIDs1);

                    Microsoft.TeamFoundation.WorkItemTracking.Client.Query tempRunnableQuery = new Microsoft.TeamFoundation.WorkItemTracking.Client.Query(this.WorkItemStore, tempQry1, TFSUtility.GetParamsDictionary(TeamProjectName));
                    int[] result1 = tempRunnableQuery.RunRegularQuery();
                    if (result1 != null && result1.Length > 0)
                    {
                        workItemsIdsResult.AddRange(result1.OfType<int>().ToList());
                    }
                }


                if (wIDs2.Length > maxQueryLength)
                {
                    workItemsIdsResult.AddRange(this.ExecuteQueryInChunks(secondHalf, maxQueryLength));
                }
                else
                {
                    string tempQry2 = CONST_GET_VALID_WORKITEMS_QUERY.Replace("@wIDs", wIDs2);

                    Microsoft.TeamFoundation.WorkItemTracking.Client.Query tempRunnableQuery = new Microsoft.TeamFoundation.WorkItemTracking.Client.Query(this.WorkItemStore, tempQry2, TFSUtility.GetParamsDictionary(TeamProjectName));
                    int[] result = tempRunnableQuery.RunRegularQuery();
                    if (result != null && result.Length > 0)
                    {
                        workItemsIdsResult.AddRange(result.OfType<int>().ToList());
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception in either half is logged and ends the method, which returns
                // whatever was collected before it.
                DebugLogger.LogError(ex);
            }
            return workItemsIdsResult;
        }

        /// <summary>
        /// Get Query count
        /// </summary>
        /// <param name="tmCustomFields">Custome Field</param>
        /// <returns>string</returns>
        public string GetQueryCount(TraceabilityMatrixQueryTypeField tmCustomFields)
        {
            // Returns "column:row" counts for the two saved queries named by the custom fields.
            // Link and tree queries count distinct target ids; flat queries count their rows. On
            // failure the error is logged and the counts computed so far are returned. For
            // example, "0:12" comes back when the row count succeeded and the column query then
            // failed.
            int rowTotalCount = 0;
            int colTotalCount = 0;
            try
            {
                Stopwatch timer = new Stopwatch();
                timer.Start();
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.IwbServerConfigured))
                {
                    QueryDefinition rowQueryDef = WorkItemStore.GetQueryDefinition(tmCustomFields.RowQueryGuid);
                    QueryDefinition colQueryDef = WorkItemStore.GetQueryDefinition(tmCustomFields.ColumnQueryGuid);

                    if (rowQueryDef == null)
                    {
                        throw new Exception("Unable to get row query guid ");
                    }
                    if (colQueryDef == null)
                    {
                        throw new Exception("Unable to get column query guid ");
                    }
                    // The local store cache is refreshed before querying, and both queries are
                    // built on that store rather than on WorkItemStore.
                    this.WIProject.LocalWIProject.Store.RefreshCache();

                    // Only two macros are supplied as variables, project and currentIteration.
                    // currentIteration comes from WIProject with no team, not from the TFSClient.
                    Dictionary<string, string> queryVars = new Dictionary<string, string>();
                    queryVars.Add("project", this.WIProject.LocalWIProject.Name);
                    string currentIterationPath = this.WIProject.GetCurrentIterationPath(null);
                    queryVars.Add("currentIteration", currentIterationPath);

                    Query rowQuery = new Query(this.WIProject.LocalWIProject.Store, rowQueryDef.QueryText, queryVars);
                    Query colQuery = new Query(this.WIProject.LocalWIProject.Store, colQueryDef.QueryText, queryVars);

                    // Link rows include top-level rows whose target is a root. So every item that
                    // appears as a target is counted once, roots included.
                    if (rowQuery.IsLinkQuery || rowQuery.IsTreeQuery)
                    {
                        var directlinks = rowQuery.RunLinkQuery().ToList();
                        rowTotalCount = directlinks.Select(wli => wli.TargetId).Distinct().ToList().Count;
                    }
                    else
                    {
                        // RunCountQuery returns the row count without fetching items.
                        rowTotalCount = rowQuery.RunCountQuery();
                    }

                    if (colQuery.IsLinkQuery || colQuery.IsTreeQuery)
                    {
                        var directlinks = colQuery.RunLinkQuery().ToList();
                        colTotalCount = directlinks.Select(wli => wli.TargetId).Distinct().ToList().Count;
                    }
                    else
                    {
                        colTotalCount = colQuery.RunCountQuery();
                    }
                }
                else
                {
                    // REST branch: the saved queries run on the server. Flat ones are counted by
                    // distinct references; others by distinct non-null targets in
                    // WorkItemRelations.
                    WorkItemQueryResult rowQuery = this.WIProject.WorkItemTrackingWebApiClient.QueryByIdAsync(this.WIProject.Id, tmCustomFields.RowQueryGuid).Result;
                    List<int> toBeCounted = new List<int>();

                    if (rowQuery == null)
                    {
                        throw new Exception("Unable to get Query having GUID: " + tmCustomFields.RowQueryGuid);
                    }

                    if (rowQuery.QueryType == Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.QueryType.Flat)
                    {
                        var workItemInstances1 = rowQuery.WorkItems.ToArray();
                        foreach (WorkItemReference workItem in workItemInstances1)
                        {
                            toBeCounted.Add(workItem.Id);
                        }
                        toBeCounted = toBeCounted.Distinct().ToList();
                    }
                    else
                    {
                        // WorkItemRelations is read without a null check. If it is null, ToList
                        // throws and the catch returns the counts so far.
                        var rowLinks = rowQuery.WorkItemRelations.ToList();
                        toBeCounted = rowLinks.Where(wi => wi.Target != null).Select(wli => wli.Target.Id).Distinct().ToList();
                    }

                    rowTotalCount = toBeCounted.Count;

                    WorkItemQueryResult colQuery = this.WIProject.WorkItemTrackingWebApiClient.QueryByIdAsync(this.WIProject.Id, tmCustomFields.ColumnQueryGuid).Result;
                    toBeCounted = new List<int>();

                    if (colQuery == null)
                    {
                        throw new Exception("Unable to get Query having GUID: " + tmCustomFields.ColumnQueryGuid);
                    }

                    if (colQuery.QueryType == Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.QueryType.Flat)
                    {
                        var workItemInstances1 = colQuery.WorkItems.ToArray();
                        foreach (WorkItemReference workItem in workItemInstances1)
                        {
                            toBeCounted.Add(workItem.Id);
                        }
                        toBeCounted = toBeCounted.Distinct().ToList();
                    }
                    else
                    {
                        var colLinks = colQuery.WorkItemRelations.ToList();
                        toBeCounted = colLinks.Where(wi => wi.Target != null).Select(wli => wli.Target.Id).Distinct().ToList();
                    }

                    colTotalCount = toBeCounted.Count;
                }
                timer.Stop();
                DebugLogger.LogDebug(string.Format("###Time taken GetQueryCount() is: {0}:{1}:{2} min:sec:mil",
                    timer.Elapsed.Minutes, timer.Elapsed.Seconds, timer.Elapsed.Milliseconds));
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            // Column count first, then row count, separated by a colon.
            return colTotalCount + ":" + rowTotalCount;
        }

        /// <summary>
        /// This method gets the result of tree count query by dividing all the Source ids into chuncks 
        /// and execute query on chuncks of id
        /// All results of chuncks are joined and returned as list. Further this function expexts that 
        /// the input should be valide work items ids.
        /// </summary>
        /// <param name="list">the work item ids to be passed as Source ids in query </param>
        /// <param name="orignalQuery">the query text to be executed</param>
        /// <param name="variables">the variables to be passed to query e.g. project name, teams etc.</param>
        /// <returns>the joined lsit of every chuncks result</returns>
        public List<WorkItemLinkInfo> RunLinkQueryFromSourceInChuncks(List<int> list, string orignalQuery, Dictionary<string, string> variables)
        {
            // Splits the source ids into about five chunks and runs the query once per chunk as
            // separate tasks through CommonUtility.RunTaskPool. It then waits and concatenates the
            // link rows in chunk order.
            DebugLogger.LogStart("QueryRunner", "RunLinkQueryFromSourceInChuncks");
            // 23 ids give chunks of 4, so six chunks: five of 4 and one of 3. Fewer than 5 ids
            // make the size 0, which is reset to the count, giving one chunk. An empty list gives
            // no chunks and an empty result.
            int chunksSize = list.Count / 5;
            if (chunksSize <= 0)
            {
                chunksSize = list.Count;
            }
            int batchCount = list.Count;
            var taskPool = new List<Task<List<WorkItemLinkInfo>>>();
            var batches = new List<List<int>>();

            for (int i = 0; i < batchCount; i += chunksSize)
            {
                // GetRange on a copy yields the chunk's ids as a new list.
                var templist = list.ToList();
                var batch = templist.GetRange(i, Math.Min(chunksSize, list.Count - i));
                batches.Add(batch);
            }
            foreach (var ints in batches)
            {
                // Each foreach iteration has its own ints variable, so each task captures its own
                // chunk. The tasks are created unstarted and handed to RunTaskPool with the value
                // 20.
                var pTask = new Task<List<WorkItemLinkInfo>>(() =>
                {
                    // Split into chunk of Ids
                   return ExecuteLinkQueryFromSource(ints, orignalQuery, variables);                  
                });
                taskPool.Add(pTask);
            }
            CommonUtility.RunTaskPool(taskPool, 20).Wait();
            List<WorkItemLinkInfo> finalResults = new List<WorkItemLinkInfo>();
            foreach (Task<List<WorkItemLinkInfo>> querryResult in taskPool)
            {
                // Reading Result of a faulted task throws. This method has no catch, so the
                // exception reaches the caller.
                List<WorkItemLinkInfo> res = querryResult.Result;
                if (res != null && res.Count > 0)
                {
                    finalResults.AddRange(res);
                }
                DebugLogger.LogEnd("QueryRunner", "RunLinkQueryFromSourceInChuncks");
            }
            return finalResults;
        }
        /// <summary>
        /// This method executes the provided array if ids by using the query text  and variables passed by
        /// passing the array of sources to the query text after appending @ids
        /// In case of any Exception while getting the query result i.e due to no of ids passed or 
        /// invalid wi id is passed, another try catch is placed eneblling to fetch the valid ids and 
        /// resulting in reducing the exception case. 
        /// </summary>
        /// <param name="ints">the ids  of work items to be passed as sources</param>
        /// <param name="orignalQuery">the query text</param>
        /// <param name="variables">variables to be passed to query</param>
        /// <returns></returns>
        private List<WorkItemLinkInfo> ExecuteLinkQueryFromSource(List<int> ints, string orignalQuery, Dictionary<string, string> variables)
        {
            // Puts one chunk of ids in place of @ids and runs the link query. If the error message
            // contains either of the two server error codes tested below, the chunk is re-split
            // and each batch retried recursively in parallel. A chunk of more than 20 ids is split
            // into batches of 19; with 20 or fewer, the whole chunk forms a single batch. Any
            // other error yields an empty list.
            DebugLogger.LogStart("QueryRunner", "ExecuteLinkQueryFromSource");
            string idsChunks = string.Join(",", ints);
            // Replace is case-sensitive: only the lowercase "@ids" token is filled.
            string formattedQuery = orignalQuery.Replace("@ids", idsChunks);
            Microsoft.TeamFoundation.WorkItemTracking.Client.Query runnableQuery =
                new Microsoft.TeamFoundation.WorkItemTracking.Client.Query(WIProject.LocalWIProject.Store, formattedQuery, variables);
            List<WorkItemLinkInfo> directlinks = new List<WorkItemLinkInfo>();
            try
            {
                // The whole chunk is sent in one link query. Errors are examined below rather than
                // rethrown.
                directlinks = runnableQuery.RunLinkQuery().ToList();
            }
            catch (Exception ex)
            {
               if (!string.IsNullOrEmpty(ex.Message) && (ex.Message.Contains("VS402337")) || ex.Message.Contains("VS403309"))
               {
                    // 45 ids are split into batches of 19, 19 and 7.
                    int chunksSize1 = ints.Count;
                    if (chunksSize1 > 20)
                    {
                        chunksSize1 = 19;
                    }
                    int chunkCount = ints.Count;
                    var taskPool = new List<Task<List<WorkItemLinkInfo>>>();
                    List<List<int>> batches1 = new List<List<int>>();

                    for (int i = 0; i < chunkCount; i += chunksSize1)
                    {
                        var templist = ints.ToList();
                        var batch = templist.GetRange(i, Math.Min(chunksSize1, ints.Count - i));
                        batches1.Add(batch);
                    }
                    foreach (var ints1 in batches1)
                    {
                        var pTask = new Task<List<WorkItemLinkInfo>>(() =>
                        {
                            return ExecuteLinkQueryFromSource(ints1, orignalQuery, variables);
                        });
                        taskPool.Add(pTask);
                    }
                    CommonUtility.RunTaskPool(taskPool, 20).Wait();

                    // Batch results are appended in batch order.
                    foreach (Task<List<WorkItemLinkInfo>> querryResult in taskPool)
                    {
                        List<WorkItemLinkInfo> res = querryResult.Result;
                        if (res != null && res.Count > 0)
                        {
                            directlinks.AddRange(res);
                        }
                    }
               }
                DebugLogger.LogEnd("QueryRunner", "ExecuteLinkQueryFromSource");
            }
            return directlinks;
        }

        /// <summary>
        /// This method gets the valid ids from a list . Method passes both the list to queryInchuncks
        /// and separates only the valid wis from these list.All the valid wis are then joined and returned.
        /// </summary>
        /// <param name="sourceWIIds">the Ids to be passed as Source Ids</param>
        /// <param name="linkedWIIds">the Ids to be passed as Target Ids</param>
        /// <param name="orignalQuery">the query text</param>
        /// <param name="variables">the variables to be passed to the query</param>
        /// <returns></returns>
        public List<WorkItemLinkInfo> RunLinkQueryInChunks(List<int> sourceWIIds, List<int> linkedWIIds, string orignalQuery, Dictionary<string, string> variables)
        {
            // Runs the chunked link query for sourceWIIds and keeps only rows that link into the
            // given sets. Rows with TargetId 0 are dropped. Top-level rows (SourceId 0) are kept
            // when their target is one of the source ids. Other links are kept when their target
            // is in linkedWIIds. With sources [1, 2] and linked [7], rows 0→1 and 1→7 are kept,
            // while 1→9 and 0→5 are dropped.
            List<WorkItemLinkInfo> directlinks = new List<WorkItemLinkInfo>();
            DebugLogger.LogStart("QueryRunner", "RunLinkQueryInChunks");
            try
            {
                var finalResults = RunLinkQueryFromSourceInChuncks(sourceWIIds, orignalQuery, variables);
                foreach (WorkItemLinkInfo itemLinkInfo in finalResults)
                {
                    // Rows with TargetId 0 carry no item and are skipped.
                    if (itemLinkInfo.TargetId != 0)
                    {
                        if (itemLinkInfo.SourceId == 0)    //indirect link
                        {
                            // A null source list drops every top-level row.
                            if (sourceWIIds != null)
                            {
                                var pairExists = sourceWIIds.FindIndex(x => x == itemLinkInfo.TargetId);
                                if (pairExists > -1)
                                {
                                    directlinks.Add(itemLinkInfo);
                                }
                            }
                        }
                        else
                        {
                            if (linkedWIIds != null)
                            {
                                var pairExists = linkedWIIds.FindIndex(x => x == itemLinkInfo.TargetId);
                                if (pairExists > -1)
                                {
                                    directlinks.Add(itemLinkInfo);
                                }
                            }
                        }
                    }
                }               
            }
            catch (Exception ex)
            {
                // Any failure is logged, and the rows kept so far are returned.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("QueryRunner", "RunLinkQueryInChunks");
            return directlinks;
        }

        /// <summary>
        /// Counts the distinct target work items directly linked from the given source work item ids.
        /// The source ids are queried in chunks.
        /// </summary>
        /// <param name="WiId">List of source work item Ids</param>
        /// <returns>total count of query</returns>
        public int GetQueryCountForWIDirectLink(List<int> WiId)
        {
            // Refreshes the local store and runs the direct link count template over the source
            // ids in chunks, with only the project variable. It then counts distinct target ids,
            // so an item linked from several sources counts once. There is no catch, so a failure
            // propagates to the caller.
            DebugLogger.LogStart("QueryRunner", "GetQueryCountForWIDirectLink");
            this.WIProject.LocalWIProject.Store.RefreshCache();
            Dictionary<string, string> queryVars = new Dictionary<string, string>();
            queryVars.Add("project", this.WIProject.LocalWIProject.Name);
            List<WorkItemLinkInfo> directlinks = new List<WorkItemLinkInfo>();
            directlinks = RunLinkQueryFromSourceInChuncks(WiId, CONST_WORK_ITEM_DIRECT_LINK_QUERY_COUNT, queryVars);
            int totalCount = directlinks.Select(wli => wli.TargetId).Distinct().ToList().Count;
            DebugLogger.LogEnd("QueryRunner", "GetQueryCountForWIDirectLink");
            return totalCount;
        }

        /// <summary>
        /// Takes in the String Query and returns the total nnumber of Target work items as the count.
        /// </summary>
        /// <param name="query">The String Query</param>
        /// <returns>the count of target WIs</returns>
        public int GetQueryCountForWIDirectLink(string query)
        {
            // No cache refresh and no catch. Link and tree queries count distinct targets; other
            // queries use RunCountQuery.
            DebugLogger.LogStart("QueryRunner", "GetQueryCountForWIDirectLink");
            Dictionary<string, string> queryVars = new Dictionary<string, string>();
            queryVars.Add("project", this.WIProject.LocalWIProject.Name);
            Microsoft.TeamFoundation.WorkItemTracking.Client.Query runnableQuery =
                new Microsoft.TeamFoundation.WorkItemTracking.Client.Query(this.WIProject.LocalWIProject.Store, query, queryVars);
            int totalCount = 0;
            if (runnableQuery.IsLinkQuery || runnableQuery.IsTreeQuery)
            {
                var directlinks = runnableQuery.RunLinkQuery().ToList();
                totalCount = directlinks.Select(wli => wli.TargetId).Distinct().ToList().Count;
            }
            else
            {
                totalCount = runnableQuery.RunCountQuery();
            }
            DebugLogger.LogEnd("QueryRunner", "GetQueryCountForWIDirectLink");
            return totalCount;
        }

        /// <summary>
        /// This method retrieves the total count of the WIs present in the row and column and passes the total
        /// count in the form of string separted by ":" which specifies the total count of the Column and Row WIs
        /// </summary>
        /// <param name="tmCustomFields">The row and column wiType and the operators expression</param>
        /// <returns>the total count as string</returns>
        public string GetQueryCountForWIType(TraceabilityMatrixCustomeFields tmCustomFields)
        {
            // Counts work items of the row type and of the column type in the project, under the
            // same area and iteration filter, and returns "column:row". Both are flat count
            // queries built by CreateQueryString. No exception is caught.
            string areaIterationClause = GetTmAreaIterationClause(tmCustomFields);
            string queryString1 = CreateQueryString(false, null, tmCustomFields.rowWIType, string.Empty, null, areaIterationClause, true);
            string queryString2 = CreateQueryString(false, null, tmCustomFields.colWIType, string.Empty, null, areaIterationClause, true);

            this.WIProject.LocalWIProject.Store.RefreshCache();
            Dictionary<string, string> queryVars = new Dictionary<string, string>();
            queryVars.Add("project", this.WIProject.LocalWIProject.Name);

            Query rowQuery = new Query(this.WIProject.LocalWIProject.Store, queryString1, queryVars);
            Query colQuery = new Query(this.WIProject.LocalWIProject.Store, queryString2, queryVars);

            int rowWITotalCount = rowQuery.RunCountQuery();
            int colWITotalCount = colQuery.RunCountQuery();
            return colWITotalCount.ToString() + ":" + rowWITotalCount.ToString();
        }

        /// <summary>
        /// Builds the area and iteration filter appended after a where condition. Single quotes in
        /// the paths are doubled, and the operators are inserted as given. For areaOperator
        /// "Under", areaPath "P\A", iterationOperator "=" and iterationPath "P\I1", the result is "
        /// AND [System.AreaPath] Under 'P\A' AND [System.IterationPath] = 'P\I1'".
        /// </summary>
        private string GetTmAreaIterationClause(TraceabilityMatrixCustomeFields tmCustomFields, bool includeSource = false)
        {
            string areaClause = string.Empty;
            string iterationClause = string.Empty;
            // With includeSource, "[Source]." is placed before both field names, for link queries.
            var source = includeSource ? "[Source]." : string.Empty;
            var areaPath = tmCustomFields.areaPath;
            var iterationPath = tmCustomFields.iterationPath;
            // A null or empty path is left as it is and formats as ''.
            if (!string.IsNullOrEmpty(areaPath) && areaPath.Contains("'"))
            {
                areaPath = areaPath.Replace("'", "''");
            }
            if (!string.IsNullOrEmpty(iterationPath) && iterationPath.Contains("'"))
            {
                iterationPath = iterationPath.Replace("'", "''");
            }
            // Default form, with the bare literal after the operator.
            areaClause = string.Format("[System.AreaPath] {0} '{1}'", tmCustomFields.areaOperator, areaPath);
            iterationClause = string.Format("[System.IterationPath] {0} '{1}'", tmCustomFields.iterationOperator, iterationPath);
            // The "In" and "Not In" operators, in any letter case, need a parenthesised list, so
            // the literal is wrapped, giving [System.AreaPath] In ('path'). Other operators take
            // the bare literal.
            if (CommonUtility.IsWiqlListOperator(tmCustomFields.areaOperator))
            {
                areaClause = string.Format("[System.AreaPath] {0} ('{1}')", tmCustomFields.areaOperator, areaPath);
            }
            if (CommonUtility.IsWiqlListOperator(tmCustomFields.iterationOperator))
            {
                iterationClause = string.Format("[System.IterationPath] {0} ('{1}')", tmCustomFields.iterationOperator, iterationPath);
            }
            return string.Format(" AND {2}{0} AND {2}{1}", areaClause, iterationClause, source);
        }

        /// <summary>
        /// Escapes single quotes of a value placed in a WIQL string literal
        /// </summary>
        /// <param name="value">the value to escape</param>
        /// <returns>the escaped value</returns>
        private static string EscapeWiqlValue(string value)
        {
            // A null value stays null, which string concatenation turns into an empty literal.
            // "Sprint's" becomes "Sprint''s".
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// This method composes	queryText containing all the formatted values including
        /// values for source and target including the linkTypes, work Item Types.
        /// If none of the optional values like wiIDs, linkTypess, linkWITtype are passed
        /// then it computes the normal query.
        /// </summary>
        /// <param name="isLinkQuery">a binary value determining whether the query is flat or a direct link query</param>
        /// <param name="wiIDs">the work item ids list to be passed in the query </param>
        /// <param name="wiType">the source Work item type to be passed in the query</param>
        /// <param name="linkWIType">the target Work item type to be passed in the query</param>
        /// <param name="linkTypes">the list of link types to be passed in the query</param>
        /// <returns>the comlete query String</returns>
        private string CreateQueryString(bool isLinkQuery, List<int> wiIDs, string wiType, string linkWIType, List<string> linkTypes, string areaIterationClause, bool includeProject)
        {
            // Builds a flat or link WIQL query from optional filters. Each filter that is present
            // adds one condition. The conditions are joined with AND inside parentheses, followed
            // by areaIterationClause. That clause starts with " AND ", so at least one condition
            // must be present whenever it is non-empty.
            string queryText = string.Empty;
            string prefix = CONST_QUERYSTRING_WORKITEM;
            string postfix = " ORDER BY [System.Id]";
            string postPostFix = string.Empty;
            List<string> conditionalWhereClause = new List<string>();
            string whereClause;
            if (isLinkQuery)
            {
                if (!string.IsNullOrEmpty(linkWIType))
                {
                    conditionalWhereClause.Add(string.Format("[Target].[System.WorkItemType] = '{0}'", EscapeWiqlValue(linkWIType)));
                }
                if (!string.IsNullOrEmpty(wiType))
                {
                    conditionalWhereClause.Add(string.Format("[Source].[System.WorkItemType] = '{0}'", EscapeWiqlValue(wiType)));
                }
                if (linkTypes != null)
                {
                    // RemoveAll changes the caller's list, dropping its empty entries.
                    linkTypes.RemoveAll(x => string.IsNullOrEmpty(x));
                    if ((linkTypes.Count > 0) && (!linkTypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL)))
                    {
                        // One type gives " = 'A'"; two give " In ('A','B')".
                        bool singleEntry = (linkTypes.Count == 1);
                        string oper = (singleEntry == true) ? " = " : " In (";
                        string OpenCloseBrace = (singleEntry == true) ? "" : ")";
                        // Every type name is escaped and quoted.
                        string linkTypeClause = string.Format("'{0}'", string.Join("','", linkTypes.Select(EscapeWiqlValue)));
                        if (!string.IsNullOrEmpty(linkTypeClause))
                        {
                            conditionalWhereClause.Add(string.Format("[System.Links.LinkType] {0}{1}{2} ", oper, linkTypeClause, OpenCloseBrace));
                        }
                    }
                }
                // In link mode, the id condition is added for any non-null list. Flat mode also
                // requires at least one id.
                if (wiIDs != null)
                {
                    string iDClase = string.Join(",", wiIDs.Distinct());
                    conditionalWhereClause.Add(string.Format("[Source].[System.Id] In ({0}) ", iDClase));
                }
                if (includeProject)
                {
                    // The project condition uses the local project's name.
                    conditionalWhereClause.Add(string.Format("[Source].[System.TeamProject] = '{0}'", EscapeWiqlValue(WIProject.LocalWIProject.Name)));
                }
                postfix = " ORDER BY [Source].[System.Id]";
                prefix = CONST_QUERYSTRING_WORKITEM_LINKS;
                // Link queries end with mode(MayContain), after ordering by the source id.
                postPostFix = "mode(MayContain)";
            }
            else
            {
                if (!string.IsNullOrEmpty(wiType))
                {
                    conditionalWhereClause.Add(string.Format("[System.WorkItemType] = '{0}'", EscapeWiqlValue(wiType)));
                }
                if (wiIDs != null && wiIDs.Count > 0)
                {
                    string iDClase = string.Join(",", wiIDs.Distinct());
                    conditionalWhereClause.Add(string.Format("[System.Id] In ({0}) ", iDClase));
                }
                if (includeProject)
                {
                    conditionalWhereClause.Add(string.Format("[System.TeamProject] = '{0}'", EscapeWiqlValue(WIProject.LocalWIProject.Name)));
                }
            }
            whereClause = string.Join(" AND ", conditionalWhereClause);
            // Flat example: with wiType "Bug", includeProject and project "P", this gives "...
            // where ([System.WorkItemType] = 'Bug' AND [System.TeamProject] = 'P'  AND
            // [System.AreaPath] ...)  ORDER BY [System.Id] ".
            queryText = string.Format("{0} ({1} {2}) {3} {4}", prefix, whereClause, areaIterationClause, postfix, postPostFix);

            return queryText;
        }

        /// <summary>
        /// This method fetches workItem Ids from QueryGuid. In case the method is not able to found the
        /// query Guid passed then it raises an exception indicating UnableToGetQuery error.
        /// </summary>
        /// <param name="queryGuid"></param>
        /// <returns>the List of Ids</returns>
        public List<int> GetWorkItemIdsFromQueryGuid(Guid queryGuid)
        {
            // Returns the ids a saved query yields. A list query gives all its rows; a link or
            // tree query gives its distinct target ids, roots included. The object-model branch
            // supplies the project and currentIteration variables. Errors are logged, and the ids
            // gathered so far are returned, usually none.
            DebugLogger.LogInfo("QueryRunner.GetWorkItemIdsFromQueryGuid() Start");
            List<int> workItemIds = new List<int>();
            try
            {
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.IwbServerConfigured))
                {
                    QueryDefinition queryDef = WorkItemStore.GetQueryDefinition(queryGuid);
                    if (queryDef == null)
                    {
                        throw new Exception("Unable to get Query having GUID: " + queryGuid);
                    }

                    Dictionary<string, string> queryVars = new Dictionary<string, string>();
                    queryVars.Add("project", this.WIProject.LocalWIProject.Name);
                    string currentIterationPath = this.WIProject.GetCurrentIterationPath(null);
                    queryVars.Add("currentIteration", currentIterationPath);

                    Query runnableQuery = new Query(WorkItemStore, queryDef.QueryText, queryVars);
                    // QueryType decides the shape: list queries yield ids directly, other types
                    // yield link rows.
                    if (queryDef.QueryType == Microsoft.TeamFoundation.WorkItemTracking.Client.QueryType.List)
                    {
                        workItemIds = runnableQuery.RunRegularQuery().ToList();
                    }
                    else
                    {
                        var sourceWI = runnableQuery.RunLinkQuery().ToList();
                        workItemIds = sourceWI.Select(wli => wli.TargetId).Distinct().ToList();
                    }
                }
                else
                {
                    // REST branch: tree results read WorkItemRelations without a null check, so a
                    // null there lands in the catch.
                    WorkItemQueryResult query = this.WIProject.WorkItemTrackingWebApiClient.QueryByIdAsync(this.WIProject.Id, queryGuid).Result;
                    if (query == null)
                    {
                        throw new Exception("Unable to get Query having GUID: " + queryGuid);
                    }

                    if (query.QueryType == Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.QueryType.Flat)
                    {
                        var workItemInstances1 = query.WorkItems.ToArray();
                        foreach (WorkItemReference workItem in workItemInstances1)
                        {
                            workItemIds.Add(workItem.Id);
                        }
                        workItemIds = workItemIds.Distinct().ToList();
                    }
                    else
                    {
                        var workItemLinks = query.WorkItemRelations.ToList();
                        workItemIds = workItemLinks.Where(wi => wi.Target != null).Select(wli => wli.Target.Id).Distinct().ToList();
                    }
                }

            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            DebugLogger.LogInfo("QueryRunner.GetWorkItemIdsFromQueryGuid() End");
            return workItemIds;
        }

        /// <summary>
        /// Fetch TFS WorkItems pagewise
        /// </summary>
        /// <param name="workItemIds">The WorkItem ids</param>
        /// <returns>work item collection</returns>
        public List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem> GetWorkItemsPageWise(List<int> workItemIds, WorkItemExpand expand = WorkItemExpand.None)
        {
            // Fetches full REST work items in batches of 200 ids, one unstarted task per batch,
            // handed to RunTaskPool with 20. Results are concatenated in batch order; 450 ids give
            // batches of 200, 200 and 50. Results are added only after the wait, so if the wait
            // throws, the returned list is empty.
            DebugLogger.LogStart("VsoQueryRunner", "GetWorkItemsPageWise");
            List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem> composedWI = new List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem>();
            try
            {
                int batchSize = 200;
                int batchCount = workItemIds.Count;
                List<Task<List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem>>> taskPool = new List<Task<List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem>>>();
                for (int i = 0; i < batchCount; i += batchSize)
                {
                    // list is the same list, not a copy. GetRange copies the slice, and
                    // idsEnumeration is declared inside the loop, so each task gets its own range.
                    var list = workItemIds;
                    var idsEnumeration = list.GetRange(i, Math.Min(batchSize, workItemIds.Count - i));
                    var pTask = new Task<List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem>>(() =>
                    {
                        return WIProject.WorkItemTrackingWebApiClient.GetWorkItemsAsync(idsEnumeration, null, null, expand).Result;
                    });
                    taskPool.Add(pTask);
                }
                CommonUtility.RunTaskPool(taskPool, 20).Wait();
                foreach (Task<List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem>> task in taskPool)
                {
                    composedWI.AddRange(task.Result);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VsoQueryRunner", "GetWorkItemsPageWise");
            return composedWI;
        }

        /// <summary>
        /// Fetches one REST work item per id, at the revision with the same index in revisionIds. A
        /// revision number of 0 or less fetches the latest version instead. Each fetch runs as its
        /// own Task.Run. The method waits for all of them and collects the results in the
        /// dictionary's enumeration order.
        /// </summary>
        public List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem> GetWorkItemsPageWiseByRevision(List<int> workItemIds, List<int> revisionIds, WorkItemExpand expand = WorkItemExpand.None)
        {
            DebugLogger.LogStart("VsoQueryRunner", "GetWorkItemsPageWiseByRevision");
            List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem> composedWI = new List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem>();
            try
            {
                // Pairing by index needs revisionIds to be at least as long as workItemIds, and
                // ToDictionary needs distinct ids. Breaking either rule throws, which is logged
                // and yields an empty list.
                var workItemsData = workItemIds.Select((id, index) => new
                {
                    id = id,
                    revision = revisionIds[index]
                }).ToDictionary(x => x.id, x => x.revision);

                int batchCount = workItemsData.Count;
                List<Task<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem>> taskPool = new List<Task<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem>>();
                foreach (KeyValuePair<int, int> witData in workItemsData)
                {
                    int workItemId = witData.Key;
                    int revisionNumber = witData.Value;
                    if (revisionNumber > 0)
                    {
                        // Task.Run with a lambda that returns a Task<WorkItem> unwraps it, so the
                        // pool holds Task<WorkItem>.
                        taskPool.Add(Task.Run(() =>
                        {
                            return this.WIProject.WorkItemTrackingWebApiClient.GetRevisionAsync(workItemId, revisionNumber, expand);
                        }));
                    }
                    else
                    {
                        taskPool.Add(Task.Run(() =>
                        {
                            return this.WIProject.WorkItemTrackingWebApiClient.GetWorkItemAsync(workItemId, null, null, expand);
                        }));
                    }

                }
                // If any fetch fails, Wait throws an AggregateException and the method returns an
                // empty list.
                Task.WhenAll(taskPool).Wait();

                foreach (Task<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem> task in taskPool)
                {
                    composedWI.Add(task.Result);

                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VsoQueryRunner", "GetWorkItemsPageWiseByRevision");
            return composedWI;
        }

        /// <summary>
        /// Walk Links to create a tree
        /// </summary>
        /// <param name="workItemLinks">The WorkItem links</param>
        /// <param name="linkTypes">All Possible LinkTypes</param>
        /// <param name="current">The current node in the tree, which has links to be walked.</param>
        /// <param name="wiCache">An IEnumerable of WorkItem from query result</param>
        /// <param name="level">Tree depth starting at 1.</param>
        /// <returns>List of Root WorkItem</returns>
        private List<WorkItem> WalkLinks(List<WorkItemLinkInfo> workItemLinks, List<WorkItemLinkType> linkTypes, WorkItem current, IList<Torrarix.TfsClients.Api.IWorkItem> wiCache, int level, bool shouldGetUpdateID = true)
        {
            // Builds a tree from object-model link rows, recursively. At each call, the links
            // whose SourceId equals the current item's id become children. Each child is wrapped
            // afresh and labelled, and its link is removed from a copy, which is passed to every
            // child's walk. Every child call therefore gets fewer links than its parent call had.
            // Along any path a link is used at most once, which bounds the recursion even when
            // links form cycles.
            TestDelegate dele = (workItemLinks2, linkInfo2) =>
            {
                // Linear search of the fetched items for the link's target. A missing target is
                // loaded from WorkItemStore.
                WorkItem workItem = null;
                foreach (Torrarix.TfsClients.Api.IWorkItem iWorkItem in wiCache)
                {
                    if (iWorkItem != null && iWorkItem.Id == linkInfo2.TargetId)
                    {
                        workItem = iWorkItem as WorkItem;
                        break;
                    }
                }
                if (workItem == null)
                {
                    if (!shouldGetUpdateID)
                    {
                        workItem = new WorkItem(WorkItemStore.GetWorkItem(linkInfo2.TargetId), false, WIProject, mCredentials, -1, shouldGetUpdateID);
                    }
                    else
                    {
                        workItem = new WorkItem(WorkItemStore.GetWorkItem(linkInfo2.TargetId), false, WIProject, mCredentials);
                    }
                }
                else
                {
                    // A new wrapper around the same underlying item is made for each link. An item
                    // reached through two links appears as two wrappers, each with its own label
                    // and children.
                    if (!shouldGetUpdateID)
                    {
                        workItem = new WorkItem(workItem.LocalWorkItem, false, WIProject, mCredentials, -1, shouldGetUpdateID);
                    }
                    else
                    {
                        workItem = new WorkItem(workItem.LocalWorkItem, false, WIProject, mCredentials, workItem.UpdateId);
                    }
                }
                string linkType = string.Empty;
                // LinkTypeId 0 (the top-level rows) and the parent end id both give "Parent".
                // Otherwise the forward end name is used when some link type's forward end has
                // this id, else the reverse end name. Single throws when no link type, or more
                // than one, matches, and the exception leaves the walk.
                if (linkInfo2.LinkTypeId == mParentLinkId || linkInfo2.LinkTypeId == 0)
                {
                    linkType = "Parent";
                }
                else if (linkTypes.Find((lt) => { return (lt.ForwardEnd.Id == linkInfo2.LinkTypeId); }) == null)
                {
                    linkType = linkTypes.Single((lt) => { return (lt.ReverseEnd.Id == linkInfo2.LinkTypeId); }).ReverseEnd.Name;
                }
                else
                {
                    linkType = linkTypes.Single((lt) => { return (lt.ForwardEnd.Id == linkInfo2.LinkTypeId); }).ForwardEnd.Name;
                }
                workItem.RelationShipToParentInternal = linkType;
                // Removal is from the copy made for the children, not from the list the Where
                // below enumerates, so that enumeration is not disturbed.
                workItemLinks2.Remove(linkInfo2);
                return workItem;
            };
            // Level 0 means the depth budget is spent. Positive levels count down by one per call;
            // negative levels never reach 0.
            if (level == 0)
            {
                return new List<WorkItem>();
            }
            if (level > 0)
            {
                level--;
            }
            int currentId = 0;
            // The top call has no current item and selects the rows whose SourceId is 0.
            if (current != null)
            {
                currentId = current.LocalWorkItem.Id;
            }
            // The copy is made before the children are selected, because the selection removes
            // consumed links from it as it runs.
            var workItemLinksForChildren = new List<WorkItemLinkInfo>(workItemLinks);
            // ToList forces the selection, and with it the removals, before any child walk starts.
            var result = workItemLinks.Where(
                (linkInfo) =>
                {
                    return linkInfo.SourceId == currentId;
                    // 0 case occurs for queries of type linksFromBeforeTomorrow or tree query types
                }).Select<
                WorkItemLinkInfo, WorkItem>((linkInfo) => dele(workItemLinksForChildren, linkInfo)).ToList();

            // Both branches recurse the same way. The second passes no flag, and its default true
            // matches that branch.
            if (!shouldGetUpdateID)
            {
                result.ForEach(w => w.ChildrenInternal = WalkLinks(
                    workItemLinksForChildren,
                    linkTypes,
                    w,
                    wiCache,
                    level,
                    shouldGetUpdateID));
            }
            else
            {
                result.ForEach(w => w.ChildrenInternal = WalkLinks(
                    workItemLinksForChildren,
                    linkTypes,
                    w,
                    wiCache,
                    level));
            }

            return result;
        }

        /// <summary>
        /// Builds a tree from REST link rows without recursion. It indexes the fetched items by id,
        /// link reference names by display name and rows by source id, picks the roots, then walks
        /// breadth first while tracking depth. Items are the cached wrappers themselves. An item
        /// reached twice keeps the last label set and is listed under each parent.
        /// </summary>
        private List<WorkItem> WalkWebApiLinksUltra(List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemLink> workItemLinks, List<WorkItemLinkType> linkTypes, IList<Torrarix.TfsClients.Api.IWorkItem> wiCache, int level, bool shouldGetUpdateID = true)
        {
            if (workItemLinks == null || workItemLinks.Count == 0)
            {
                return new List<WorkItem>();
            }
            if (level == 0)
            {
                return new List<WorkItem>();
            }
            long ticks = DateTime.Now.Ticks;

            // The first wrapper for each id wins. Entries that are null or not WorkItem are
            // skipped, so links to them are ignored during the walk.
            Dictionary<int, WorkItem> workItemWiIdMap = new Dictionary<int, WorkItem>(wiCache.Count);
            for (int z = 0; z < wiCache.Count; z++)
            {
                Torrarix.TfsClients.Api.IWorkItem workItem = wiCache[z];
                if (workItem != null)
                {
                    WorkItem item = workItem as WorkItem;
                    if (item != null && !workItemWiIdMap.ContainsKey(item.Id))
                    {
                        workItemWiIdMap.Add(item.Id, item);
                    }
                }
            }

            // Maps from reference name to display name, one for forward ends and one for reverse
            // ends. The first name seen for a reference name is kept.
            Dictionary<string, string> linkTypeForwardReferenceMap = new Dictionary<string, string>(linkTypes.Count);
            Dictionary<string, string> linkTypeReverseReferenceMap = new Dictionary<string, string>(linkTypes.Count);
            for (int z = 0; z < linkTypes.Count; z++)
            {
                WorkItemLinkType linkType = linkTypes[z];
                if (linkType != null)
                {
                    if (linkType.ForwardEnd != null)
                    {
                        if (!linkTypeForwardReferenceMap.ContainsKey(linkType.ForwardEnd.ImmutableName))
                            linkTypeForwardReferenceMap.Add(linkType.ForwardEnd.ImmutableName, linkType.ForwardEnd.Name);
                    }
                    if (linkType.ReverseEnd != null)
                    {
                        if (!linkTypeReverseReferenceMap.ContainsKey(linkType.ReverseEnd.ImmutableName))
                            linkTypeReverseReferenceMap.Add(linkType.ReverseEnd.ImmutableName, linkType.ReverseEnd.Name);
                    }
                }
            }

            // Rows are grouped by source id, with rows lacking a Source grouped under 0. Rows
            // without a Target are skipped entirely.
            Dictionary<int, List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemLink>> sourceIdLinkMap = new Dictionary<int, List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemLink>>(workItemLinks.Count / 2 + 8);
            HashSet<int> linkRootIds = new HashSet<int>();
            HashSet<int> nonRootIds = new HashSet<int>();
            
            for (int x = 0; x < workItemLinks.Count; x++)
            {
                Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemLink linkObj = workItemLinks[x];
                if (linkObj == null || linkObj.Target == null)
                    continue;

                Int32 sourceId = 0;
                if (linkObj.Source != null)
                {
                    sourceId = linkObj.Source.Id;
                    nonRootIds.Add(linkObj.Target.Id);
                }
                else
                {
                    linkRootIds.Add(linkObj.Target.Id);
                }

                List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemLink> sourceList;
                if (!sourceIdLinkMap.TryGetValue(sourceId, out sourceList))
                {
                    sourceList = new List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemLink>();
                    sourceIdLinkMap.Add(sourceId, sourceList);
                }
                sourceList.Add(linkObj);
            }

            // A target of a top-level row is a root only if no sourced row points at it. Rows
            // null→1, null→2 and 1→2 give the roots {1}, since 2 is reached from 1.
            if (nonRootIds.Count > 0)
            {
                linkRootIds.RemoveWhere(id => nonRootIds.Contains(id));
            }

            // If no root ids found, fall back to entries with Source == null
            List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemLink> nullSources;
            // If that leaves no roots, every target of a top-level row becomes a root again, as
            // happens when all of them are also targets of sourced rows.
            if (linkRootIds.Count == 0 && sourceIdLinkMap.TryGetValue(0, out nullSources))
            {
                for (int x = 0; x < nullSources.Count; x++)
                {
                    if (nullSources[x] != null && nullSources[x].Target != null)
                    {
                        linkRootIds.Add(nullSources[x].Target.Id);
                    }
                }
            }

            Dictionary<int, List<WorkItem>> childrenMap = new Dictionary<int, List<WorkItem>>();
            // The queue holds (id, depth) pairs. Roots are enqueued in the HashSet's enumeration
            // order.
            Queue<System.Tuple<int, int>> bfsQueue = new Queue<Tuple<int, int>>(linkRootIds.Count);
            List<WorkItem> result = new List<WorkItem>(linkRootIds.Count);
            foreach (var rootId in linkRootIds)
            {
                WorkItem root;
                // A root missing from the fetched items is dropped, along with everything
                // reachable only through it.
                if (workItemWiIdMap.TryGetValue(rootId, out root))
                {
                    result.Add(root);
                    bfsQueue.Enqueue(new Tuple<int, int>(rootId, 1));
                }
            }
            // Any positive level limits depth; 0 already returned above, and a negative level
            // means no limit.
            bool limitLevel = level > 0;
            while (bfsQueue.Count > 0)
            {
                var state = bfsQueue.Dequeue();
                int currentId = state.Item1;
                int depth = state.Item2;
                // Roots start at depth 1, and an item at depth level or deeper is not expanded.
                // With level 2, the roots are expanded but their children at depth 2 are not,
                // giving roots plus one level.
                if (limitLevel && depth >= level)
                    continue;
                
                
                List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemLink> linkedEdges;
                // Items with no outgoing rows are leaves.
                if (!sourceIdLinkMap.TryGetValue(currentId, out linkedEdges) || linkedEdges == null)
                    continue;

                for (int index = 0; index < linkedEdges.Count; index++)
                {
                    var linkInfo = linkedEdges[index];
                    if (linkInfo == null || linkInfo.Target == null)
                        continue;

                    int targetId = linkInfo.Target.Id;
                    WorkItem targetItem;
                    // Rows to items outside the fetched set are skipped, and nothing below them is
                    // walked.
                    if (!workItemWiIdMap.TryGetValue(targetId, out targetItem))
                        continue;

                    string linkType;
                    // Label order: a match with the parent end name gives "Parent"; otherwise the
                    // forward display name for the Rel value is used, then the reverse one. An
                    // unknown Rel gives an empty label.
                    if (!string.IsNullOrEmpty(mParentLinkImmutableName) && linkInfo.Rel == mParentLinkImmutableName)
                    {
                        linkType = "Parent";
                    }
                    else if (!linkTypeForwardReferenceMap.TryGetValue(linkInfo.Rel, out linkType)
                        && !linkTypeReverseReferenceMap.TryGetValue(linkInfo.Rel, out linkType))
                    {
                        linkType = string.Empty;
                    }
                    targetItem.RelationShipToParentInternal = linkType;

                    // Children are recorded per source id and attached after the walk. Id 0 has no
                    // item to attach them to.
                    if (currentId != 0)
                    {
                        List<WorkItem> childList;
                        if (!childrenMap.TryGetValue(currentId, out childList))
                        {
                            childList = new List<WorkItem>();
                            childrenMap.Add(currentId, childList);
                        }
                        childList.Add(targetItem);
                    }

                    // A target reached by several paths is enqueued and expanded once per path.
                    bfsQueue.Enqueue(new Tuple<int, int>(targetId, depth + 1));
                }
            }

            // Assigning replaces any ChildrenInternal the cached wrapper held. Items with no
            // recorded children keep what they had.
            foreach (KeyValuePair<int, List<WorkItem>> childEntry in childrenMap)
            {
                WorkItem parentItem;
                if (workItemWiIdMap.TryGetValue(childEntry.Key, out parentItem))
                {
                    parentItem.ChildrenInternal = childEntry.Value;
                }
            }

            DateTime dt1 = DateTime.Now;
            long walkTicks = dt1.Ticks - ticks;
            DebugLogger.LogDebug("WalkWebApiLinksUltra() built tree of " + workItemWiIdMap.Count + " items in " + new DateTime(walkTicks).Second + "s " + new DateTime(walkTicks).Millisecond + "ms.");

            return result;
        }

        /// <summary>
        /// Shape of WalkLinks' per-link step: it takes the list to prune and the link, and returns
        /// the wrapped target.
        /// </summary>
        private delegate WorkItem TestDelegate(List<WorkItemLinkInfo> workItemLinks, WorkItemLinkInfo linkInfo);
        /// <summary>
        /// Same shape for REST link rows, used by WalkWebApiLinks.
        /// </summary>
        private delegate WorkItem WebApiDelegate(List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemLink> workItemLinks, Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemLink linkInfo);

        /// <summary>
        /// Recursive REST counterpart of WalkLinks. At each call, rows whose Source is null, or
        /// whose Source id equals the current item's id, become children. Each target is wrapped
        /// afresh and labelled, and the consumed row is removed from the copy passed down. Labels
        /// come from Rel: the parent end name gives "Parent", otherwise the forward or reverse
        /// display name. Single throws when no link type matches.
        /// </summary>
        private List<WorkItem> WalkWebApiLinks(List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemLink> workItemLinks, List<WorkItemLinkType> linkTypes, WorkItem current, IList<Torrarix.TfsClients.Api.IWorkItem> wiCache, int level, bool shouldGetUpdateID = true)
        {
            WebApiDelegate dele =
            (workItemLinks2, linkInfo2) =>
            {
                WorkItem workItem = null;
                foreach (Torrarix.TfsClients.Api.IWorkItem iWorkItem in wiCache)
                {
                    if (iWorkItem != null && iWorkItem.Id == linkInfo2.Target.Id)
                    {
                        workItem = iWorkItem as WorkItem;
                        break;
                    }
                }
                if (workItem == null)
                {
                    // A target missing from the fetched items is loaded from WorkItemStore and
                    // wrapped with the constructor's default update id arguments.
                    workItem = new WorkItem(WorkItemStore.GetWorkItem(linkInfo2.Target.Id), false, WIProject, mCredentials);
                }
                else
                {
                    if (!shouldGetUpdateID)
                    {
                        workItem = new WorkItem(workItem.LocalWorkItem, false, WIProject, mCredentials, -1, shouldGetUpdateID);
                    }
                    else
                    {
                        workItem = new WorkItem(workItem.LocalWorkItem, false, WIProject, mCredentials, workItem.UpdateId);
                    }
                }
                string linkType = string.Empty;
                if (!string.IsNullOrEmpty(mParentLinkImmutableName) && linkInfo2.Rel == mParentLinkImmutableName)
                {
                    linkType = "Parent";
                }
                else if (linkTypes.Find((lt) => { return (lt.ForwardEnd.ImmutableName == linkInfo2.Rel); }) == null)
                {
                    linkType = linkTypes.Single((lt) => { return (lt.ReverseEnd.ImmutableName == linkInfo2.Rel); }).ReverseEnd.Name;
                }
                else
                {
                    linkType = linkTypes.Single((lt) => { return (lt.ForwardEnd.ImmutableName == linkInfo2.Rel); }).ForwardEnd.Name;
                }
                workItem.RelationShipToParentInternal = linkType;
                workItemLinks2.Remove(linkInfo2);
                return workItem;
            };
            if (level == 0)
            {
                return new List<WorkItem>();
            }
            if (level > 0)
            {
                level--;
            }
            int currentId = 0;
            if (current != null)
            {
                currentId = current.LocalWorkItem.Id;
            }
            var workItemLinksForChildren = new List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemLink>(workItemLinks);
            var result = workItemLinks.Where(
                (linkInfo) =>
                {
                    return ((linkInfo.Source == null) || ((linkInfo.Source != null) && (linkInfo.Source.Id == currentId)));
                    // 0 case occurs for queries of type linksFromBeforeTomorrow or tree query types
                }).Select<
                Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemLink, WorkItem>((linkInfo) => dele(workItemLinksForChildren, linkInfo)).ToList();

            if (!shouldGetUpdateID)
            {
                result.ForEach(w => w.ChildrenInternal = WalkWebApiLinks(
                    workItemLinksForChildren,
                    linkTypes,
                    w,
                    wiCache,
                    level,
                    shouldGetUpdateID));
            }
            else
            {
                result.ForEach(w => w.ChildrenInternal = WalkWebApiLinks(
                    workItemLinksForChildren,
                    linkTypes,
                    w,
                    wiCache,
                    level,
                    true));
            }
            return result;
        }

        /// <summary>
        /// Resolve Current User Display Name
        /// </summary>
        private void ResolveCurrentUserDisplayName()
        {
            IGroupSecurityService css = WorkItemStore.TeamProjectCollection.GetService<IGroupSecurityService>();
            string userName = string.Format(@"{0}\{1}", Environment.UserDomainName, Environment.UserName);
            Identity ident = css.ReadIdentity(SearchFactor.AccountName, userName, QueryMembership.None);
            if (ident != null)
            {
                CurrentUserDisplayName = ident.DisplayName;
            }
            else
            {
                // Fallback when no identity is found: the account name without its domain.
                CurrentUserDisplayName = Environment.UserName;
            }
        }
    }
}
