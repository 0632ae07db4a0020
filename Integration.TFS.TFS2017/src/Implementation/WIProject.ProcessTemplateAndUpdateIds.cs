using System.Threading.Tasks;
using System.Xml;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using torneTo.Web.Common;
using Torrarix.TfsClients.Api;
using Integration.TFS.TFS2017.Implementation;

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class WIProject : IWIProject
    {
        /// <summary>
        /// Extracts the details of control contributions from XML for Control Hyperlink.
        /// </summary>
        /// <param name="workItemType">The work item type whose form layout is searched.</param>
        /// <returns>A list of tuples containing the details of control contributions.</returns>
        private List<(Page page, Section section, Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models.Group group, Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models.Control control, string controlValue)> ExtractControlContributionDetails(string workItemType)
        {
            DebugLogger.LogStart("WIProject", "ExtractControlContributionDetails");
            var list = new List<(Page page, Section section, Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models.Group group, Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models.Control control, string controlValue)>();
            try
            {
                // Specify the ControlContribution Id to filter
                string controlContributionId = "ms-devlabs.vsts-extensions-multivalue-control.multivalue-form-control";
                // Form layouts are cached by work item type name, and CheckIsVisibleField fills
                // that cache. If it has not run for this type, the result is an empty list.
                if (mTypeBasedFormLayout == null)
                {
                    DebugLogger.LogInfo("mTypeBasedFormLayout is NULL");
                }
                else
                {
                    if (mTypeBasedFormLayout.ContainsKey(workItemType))
                    {
                        XmlDocument refreshedDocument = mTypeBasedFormLayout[workItemType];
                        // Find ControlContribution with specific ControlContribution Id
                        var controlContributions = refreshedDocument
                                                .GetElementsByTagName("ControlContribution")
                                                .Cast<XmlElement>()
                                                .Where(cc => cc.GetAttribute("Id") == controlContributionId)
                                                .ToList();
                        // ToList never returns null, so an empty match list simply leaves the loop
                        // with nothing to do.
                        if (controlContributions != null)
                        {
                            foreach (XmlElement controlContribution in controlContributions)
                            {
                                // Each contribution is wrapped on its own, so one malformed
                                // element is logged and skipped without losing the others.
                                try
                                {
                                    // Optionally extract the Input Value if needed
                                    string controlLabel = controlContribution.GetAttribute("Label") != null ? controlContribution.GetAttribute("Label") : "N/A";
                                    string controlValue = controlContribution
                                        .GetElementsByTagName("Input")
                                        .Cast<XmlElement>()
                                        .FirstOrDefault()?.GetAttribute("Value") ?? "N/A";

                                    //Get the name of the control Page label

                                    string pageLabel = "N/A";
                                    var contributionPage = CommonUtility.GetAncesstorOfXmlNode(controlContribution, "Page", "Label");
                                    if (contributionPage != null)
                                    {
                                        pageLabel = contributionPage.Attributes["Label"]?.Value ?? "N/A";
                                    };
                                    //Get the name of the control Group label
                                    string groupLabel = "N/A";
                                    var contributionGroup = CommonUtility.GetAncesstorOfXmlNode(controlContribution, "Group", "Label");
                                    if (contributionGroup != null)
                                    {
                                        groupLabel = contributionGroup.Attributes["Label"]?.Value ?? "N/A";
                                    }
                                    Page page = new Page();
                                    page.Label = pageLabel;

                                    Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models.Group group = new Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models.Group();
                                    group.Label = groupLabel;

                                    Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models.Control control = new Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models.Control();
                                    control.Label = controlLabel;

                                    // The XML form has no section id, so a fixed "N/A" stands in
                                    // for it in the tuple.
                                    Section section = new Section();
                                    section.Id = "N/A";

                                    DebugLogger.LogInfo($@"Page: {pageLabel}, Section: {section.Id}, Group: {groupLabel}, Control: {controlLabel}, Value: {controlValue}");
                                    list.Add((page, section, group, control, controlValue));
                                }
                                catch (Exception ex)
                                {
                                    DebugLogger.LogError(ex);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("WIProject", "ExtractControlContributionDetails");
            return list;
        }

        public Guid GetCurrentProcessTemplateGuid()
        {
            DebugLogger.LogStart("WIProject", "GetCurrentProcessTemplateGuid");
            Guid processId = Guid.Empty;

            try
            {
                var result = _tfsClient.ProjectClient.GetProject(this.Id, true);
                string processTemplateGuid = string.Empty;

                // The processTemplate capability with its templateTypeId entry is the first source
                // of the process id. A value that does not parse as a Guid leaves processId empty,
                // so the fallback below runs.
                if (result.Result.Capabilities.ContainsKey("processTemplate"))
                {
                    if (result.Result.Capabilities["processTemplate"].ContainsKey("templateTypeId"))
                    {
                        processTemplateGuid = result.Result.Capabilities["processTemplate"]["templateTypeId"];

                        bool ok = Guid.TryParse(processTemplateGuid, out var g);
                        if (ok)
                        {
                            processId = g;
                        }
                    }
                    else
                    {
                        DebugLogger.LogError("Key 'templateTypeId' not found in 'processTemplate' capabilities.");
                    }
                }
                else
                {
                    DebugLogger.LogError("Key 'processTemplate' not found in team project capabilities.");
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            try
            {
                // The second lookup runs only when the capabilities gave no Guid, including when
                // the first block threw.
                if (processId == Guid.Empty)
                {
                    DebugLogger.LogInfo("Process Template Id not found in capabilities. Trying to get it from project name.");
                    // Index 1 of the returned array is read as the template id. An array shorter
                    // than two items throws and is caught below, leaving Guid.Empty.
                    string processTemplateGuid = this._tfsClient.GetProcessTemplateNameProject(Name)[1];
                    if (string.IsNullOrEmpty(processTemplateGuid))
                    {
                        DebugLogger.LogError("Process Template Id not found.");
                    }
                    else if (!string.IsNullOrEmpty(processTemplateGuid) && Guid.TryParse(processTemplateGuid, out var g))
                    {
                        processId = g;
                        DebugLogger.LogInfo(string.Format("!!!-Process Template Id found : {0}", processId));
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("WIProject", "GetCurrentProcessTemplateGuid");
            return processId;
        }

        public List<string> GetMultiValueControlBindedFieldsName(string workItemName, Guid processTemplateGuid)
        {
            DebugLogger.LogStart("WIProject", "GetMultiValueControlBindedFieldsName");
            List<string> multiValueControlBindedFields = new List<string>();
            try
            {
                string workItemType = string.Empty;
                var workItemTypeRest = WorkItemTypesRest.FirstOrDefault(x => x.Name == workItemName);

                if (workItemTypeRest == null)
                {
                    DebugLogger.LogError("workItemType is null");
                }
                else
                {
                    workItemType = workItemTypeRest.ReferenceName;
                }

                // Both a known process template and a resolved reference name are needed. A work
                // item name not found in WorkItemTypesRest, or an empty Guid, yields an empty
                // list.
                if (processTemplateGuid != Guid.Empty && !string.IsNullOrEmpty(workItemType))
                {
                    if (WorkItemFormLayouts == null)
                    {
                        DebugLogger.LogError("WorkItemFormLayouts is NULL. Ensure it's initialized properly.");
                    }
                    else
                    {
                        // The layouts are looked up by reference name, not by display name. Null
                        // pages, sections, groups and controls are skipped at every level.
                        if (WorkItemFormLayouts.TryGetValue(workItemType, out var apiLayout))
                        {
                            if (apiLayout != null && apiLayout.Pages != null)
                            {
                                foreach (var page in apiLayout.Pages)
                                {
                                    if (page != null && page.Sections != null)
                                    {
                                        foreach (var section in page.Sections)
                                        {
                                            if (section != null && section.Groups != null)
                                            {
                                                foreach (var group in section.Groups)
                                                {
                                                    if (group != null && group.Controls != null)
                                                    {
                                                        foreach (Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models.Control apiControl in group.Controls)
                                                        {
                                                            if (apiControl != null && apiControl.IsContribution)
                                                            {
                                                                string controlLabel = apiControl.Label;

                                                                if (apiControl.Contribution != null
                                                                    && apiControl.Contribution.ContributionId == "ms-devlabs.vsts-extensions-multivalue-control.multivalue-form-control"
                                                                    && apiControl.Contribution.Inputs != null
                                                                    && apiControl.Contribution.Inputs.ContainsKey(CONST_ATT_FIELD_NAME_FORM_LAYOUT_CONTROL))
                                                                {
                                                                    // Only multivalue contributions that declare the
                                                                    // field-name input add an entry, so the list can
                                                                    // hold duplicates if one field is bound twice.
                                                                    multiValueControlBindedFields.Add(apiControl.Contribution.Inputs[CONST_ATT_FIELD_NAME_FORM_LAYOUT_CONTROL].ToString());
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    DebugLogger.LogError("Process template Id not found.");
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("WIProject", "GetMultiValueControlBindedFieldsName");
            return multiValueControlBindedFields;
        }

        /// <summary>
        /// Checks to see if the 'fieldName' field will be part of the 'workItemType' work items.
        /// The check considers the field layout definitions implied by the process defined on the catalog resource associated with the project.
        /// </summary>
        /// <param name="workItemType">The name of the work item type. </param>
        /// <param name="fieldName">The name of the work item field. </param>
        /// <param name="xmlDocument">The form layout of the work item type, if already loaded</param>
        /// <returns>True if the work item is visible on the dialog as per form layout-</returns>
        public bool CheckIsVisibleField(string workItemType, string fieldName, XmlDocument xmlDocument = null)
        {
            bool visibility = false;
            // Both visibility and field order depend on the native process template, so any load
            // still in progress is awaited first.
            if (mNativeProcessTemplateTask != null)
            {
                mNativeProcessTemplateTask.Wait();
            }
            if (xmlDocument == null && WorkItemTypesRest != null)
            {
                // The first call for a type parses its XmlForm and caches the document. Later
                // calls reuse it. A type not in WorkItemTypesRest leaves xmlDocument null.
                if (mTypeBasedFormLayout == null || !mTypeBasedFormLayout.ContainsKey(workItemType))
                {
                    if (mTypeBasedFormLayout == null)
                    {
                        mTypeBasedFormLayout = new Dictionary<string, XmlDocument>();
                    }

                    var workItemTypeReference = this.WorkItemTypesRest.Find(wi => wi.Name == workItemType);
                    if (workItemTypeReference != null)
                    {
                        xmlDocument = new XmlDocument();
                        xmlDocument.LoadXml(workItemTypeReference.XmlForm);
                        mTypeBasedFormLayout.Add(workItemType, xmlDocument);
                    }
                }
                else
                {
                    xmlDocument = mTypeBasedFormLayout[workItemType];
                }
            }
            // When no native template is available, the result is always false.
            if (_nativeProcessTemplate != null)
            {
                visibility = _nativeProcessTemplate.CheckIsVisibleField(workItemType, fieldName, xmlDocument);
            }
            return visibility;
        }



        public List<string> GetFieldNamesOrderList(string workItemType, bool onlyHtmlFields, XmlDocument xmlDocument = null)
        {
            List<string> orderList = new List<string>();
            if (mNativeProcessTemplateTask != null)
            {
                mNativeProcessTemplateTask.Wait();
            }

            // Without a native template, an empty list is returned.
            if (_nativeProcessTemplate != null)
            {
                orderList = _nativeProcessTemplate.GetFieldNameOrder(workItemType, onlyHtmlFields, xmlDocument);
            }
            return orderList;
        }

        /// <summary>
        /// Runs an ad-hoc query on the project and returns its result. Use this method to return query results that
        /// have strict relation between work items.
        /// </summary>
        /// <param name="tmCustomField">Traceability Matrix query type field</param>
        /// <returns>Result of the query (expand option: Links) which work items are linked together.</returns>
        public string GetQueryCount(TraceabilityMatrixQueryTypeField tmCustomField)
        {
            // A new QueryRunner is built for each call, using the project's collection, name and
            // credentials.
            QueryRunner f = new QueryRunner(this._project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials, this._tfsClient);
            return f.GetQueryCount(tmCustomField);
        }
        /// <summary>
        /// This method runs query on the project and returns its result. Use this method to return query results where query filtering is based on Work item type.
        /// </summary>
        /// <param name="tmCustomFields">Traceability Matrix custom field</param>
        /// <returns>Result of the query (expand option: Links) which work items are linked together.</returns>
        public string GetQueryCountForWIType(TraceabilityMatrixCustomeFields tmCustomFields)
        {
            QueryRunner f = new QueryRunner(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials, this._tfsClient);
            return f.GetQueryCountForWIType(tmCustomFields);
        }

        /// <summary>
        /// This method runs query on the project and returns its result. Use this method to return query results where query filtering is based on Work item type.
        /// </summary>
        /// <param name="workItemIdCollection">List of work item Ids</param>
        /// <returns>Result of the query (expand option: Links) which work items are linked together.</returns>
        public int GetQueryCountForWIDirectLink(List<int> workItemIdCollection)
        {
            QueryRunner f = new QueryRunner(this._project.Store.TeamProjectCollection, this._project.Name, this, this._teamProjectCollection.Credentials, this._tfsClient);
            return f.GetQueryCountForWIDirectLink(workItemIdCollection);
        }

        /// <summary>
        /// This method runs query on the project and returns its result. Use this method to return query results where query filtering is based on Work item type.
        /// </summary>
        /// <param name="workItemIdCollection">List of work item Ids</param>
        /// <returns>Result of the query (expand option: Links) which work items are linked together.</returns>
        public int GetQueryCountForWIDirectLink(string workItemIdCollection)
        {
            QueryRunner f = new QueryRunner(this._project.Store.TeamProjectCollection, this._project.Name, this, this._teamProjectCollection.Credentials, this._tfsClient);
            return f.GetQueryCountForWIDirectLink(workItemIdCollection);
        }

        public string GetCurrentIterationPath(string teamId = null)
        {
            return _tfsClient.GetCurrentIterationPath(teamId);
        }

        /// <summary>
        /// For Git type team project based dialog, if repo hasn't created, then identifier 'Blogger' won't be added as user alias to display it in avatar.
        /// </summary>
        public bool HasRepoCreated
        {
            get
            {
                bool repoCreated = false;
                if (IsGitProject)
                {
                    string teamProjectCollectionName = _teamProjectCollection.Name;
                    string collectionName = String.Empty;
                    if (!VstsHandler.IsVstsConnected(_teamProjectCollection.Name))
                    {
                        collectionName = _teamProjectCollection.Name.Substring(_teamProjectCollection.ConfigurationServer.Name.Length);
                        // By concept, collection name should not start with '/'
                        if (collectionName.StartsWith("/"))
                        {
                            collectionName = collectionName.Remove(0, 1);
                        }
                    }

                    OperationResult repoCheckOutput = TFSUtility.CheckRepo(teamProjectCollectionName, collectionName, Name, _tfsClient.GitCredentials, null);
                    // A successful check with no tag, or with any status code other than
                    // Repo_Not_Found, counts as created. Failed checks and non-Git projects report
                    // false.
                    if (repoCheckOutput.OperationStatus == OperationStatusTypes.Success)
                    {
                        if (repoCheckOutput.Tag == null)
                        {
                            repoCreated = true;
                        }
                        else if (repoCheckOutput.Tag is WAStatusCode)
                        {
                            WAStatusCode stateCode = (WAStatusCode)repoCheckOutput.Tag;
                            if (stateCode != WAStatusCode.Repo_Not_Found)
                            {
                                repoCreated = true;
                            }
                        }
                    }
                }
                return repoCreated;
            }
        }

        /// <summary>
        /// Retrieves work item update Id for given work item with current revised date and revision.
        /// </summary>
        /// <param name="workItem">The intended work item instance for which the updateId is to be fetched</param>
        /// <param name="latest">A bool argument set to true if update is to be fetched with the latest updates on the work item
        /// If set to false, the update is fetched on basis of revision and revised date of the work item passed in argument</param>
        /// <param name="byChangedDate">A bool argument set to true if update is to be fetched with basis of revisedDate<=work item's revisedDate or
        /// revisedDate<=System.CreatedDate</param>
        /// <returns>The revision/update Id of work item</returns>
        public int GetWorkItemUpdateId(IWorkItem workItem, bool latest = true, bool byChangedDate = false)
        {
            Dictionary<int, int> updateIdsDic = GetWorkItemsUpdateIds(new List<IWorkItem> { workItem }, latest, byChangedDate);
            // The indexer throws KeyNotFoundException when the work item was null and so was
            // skipped when the list was built.
            return updateIdsDic[workItem.Id];
        }

        /// <summary>
        /// Retrieves work items update Ids for given list work item Ids with revised date and revision.
        /// </summary>
        /// <param name="workItems">List of work items with their ID, Revised date and current revision</param>
        /// <param name="latest">A bool argument set to true if update is to be fetched with the latest updates on the work item. 
        /// If set to false, the update is fetched on basis of revision and revised date of the work item passed in argument</param>
        /// <param name="byChangedDate">A bool argument set to true if update is to be fetched with basis of revisedDate<=work item's revisedDate or
        /// revisedDate<=System.CreatedDate</param>
        /// <returns>Dictionary with workItem Id as key and its revision/update Id as value</returns>
        public Dictionary<int, int> GetWorkItemsUpdateIds(List<IWorkItem> workItems, bool latest = true, bool byChangedDate = false)
        {
            List<Tuple<int, DateTime, int?, DateTime?>> workItemWithChangedDateTimeInfo = new List<Tuple<int, DateTime, int?, DateTime?>>();
            for (int i = 0; i < workItems.Count; i++)
            {
                if (workItems[i] != null)
                {
                    // Rev is passed only when latest is false. ChangedDate is passed as the as-of
                    // filter only when latest is false and byChangedDate is true. When latest is
                    // true, both are null, so the newest update is chosen.
                    workItemWithChangedDateTimeInfo.Add(new Tuple<int, DateTime, int?, DateTime?>(workItems[i].Id, workItems[i].ChangedDate, (!latest ? workItems[i].Rev : null), !latest && byChangedDate ? workItems[i].ChangedDate : null));
                }
            }
            // The second argument is useCacheUpdates, so this path always reads the cache first.
            return GetWorkItemsUpdateIds(workItemWithChangedDateTimeInfo, true);
        }

        /// <summary>
        /// Retrieves work item update Id for given work item with current revised date and revision.
        /// </summary>
        /// <param name="workItemId">The ID of the work item</param>
        /// <param name="revisedDate">The revised date of the work item</param>
        /// <param name="revision">The revision of the work item</param>
        /// <param name="asOfDateTime">The as of date and time to filter updates, if revision not provided</param>
        /// <returns>Dictionary with workItem Id as key and its revision/update Id as value</returns>
        public int GetWorkItemUpdateId(int workItemId, DateTime revisedDate, int revision = -1, DateTime asOfDateTime = default(DateTime))
        {
            // Ids of zero or below return -1 at once, without any server or cache access.
            if (workItemId <= 0)
            {
                return -1;
            }

            var workItemInfo = new List<Tuple<int, DateTime, int?, DateTime?>>()
            {
                new Tuple<int, DateTime, int?, DateTime?>(
                    workItemId,
                    revisedDate,
                    revision != -1 ? revision : null,
                    asOfDateTime != default(DateTime) ? asOfDateTime : null)
            };
            var revIds = GetWorkItemsUpdateIds(workItemInfo, useCacheUpdates: true);

            return revIds[workItemId];
        }

        /// <summary>
        /// Retrieves work items update Ids for given list work item Ids with revised date and revision.
        /// </summary>
        /// <param name="workItemInfo">List of work items with their ID, Revised date and current revision</param>
        /// <returns>Dictionary with workItem Id as key and its revision/update Id as value</returns>
        public Dictionary<int, int> GetWorkItemsUpdateIds(List<Tuple<int, DateTime, int?, DateTime?>> workItemInfo, bool useCacheUpdates = true)
        {
            var workItemUpdateIds = new Dictionary<int, int>();
            try
            {
                var witClient = new Microsoft.TeamFoundation.WorkItemTracking.WebApi.WorkItemTrackingHttpClient(new Uri(this.TfsClient.ServerUri), this.TfsClient.GetVssCredentials());
                var fetchUpdateTasks = new List<Task<Tuple<int, int>>>();

                workItemInfo.ForEach(tuple =>
                {
                    var task = new Task<Tuple<int, int>>(() =>
                    {
                        List<WorkItemUpdate> updatesList = null;
                        // The cache key joins the collection id and the work item id, so equal ids
                        // in different collections never share an entry. A cache miss or disabled
                        // caching falls through to the batched fetch below, as does a latest lookup
                        // or a cached list that lacks the requested revision.
                        if (useCacheUpdates)
                        {
                            updatesList = RedisHelper.Get<List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemUpdate>>($"WIUpdt.{this.TfsClient.CollectionId}.{tuple.Item1}");
                            if (updatesList != null && ((!tuple.Item3.HasValue && !tuple.Item4.HasValue) || (tuple.Item3.HasValue && !updatesList.Exists(update => update.Rev >= tuple.Item3))))
                            {
                                updatesList = null;
                            }
                        }

                        WorkItemUpdate matchedUpdate = null;
                        if (updatesList == null)
                        {
                            updatesList = this.GetUpdateIdBatchWise(witClient, new Guid(this.Id), tuple.Item1);
                            // The fetched list is written back with a three-hour expiry. Until it
                            // expires, updates made on the server after this point may not be seen
                            // by later cached lookups by as-of date.
                            RedisHelper.Set($"WIUpdt.{this.TfsClient.CollectionId}.{tuple.Item1}", updatesList, TimeSpan.FromHours(3));
                        }

                        // Item4 is set only when an as-of date was supplied. Of those updates that
                        // fall at or before that date, FindLast keeps the latest, because the list
                        // is walked from the end.
                        if (tuple.Item4.HasValue)
                        {
                            //x <= currentDate
                            matchedUpdate = updatesList.FindLast((update) =>
                            {
                                //If revised date is not set in update, it should be fetched from CreatedDate field
                                if (update.RevisedDate.Year >= 9999 || update.RevisedDate.Year <= 1990)
                                {
                                    if (update.Fields.TryGetValue("System.CreatedDate", out var createdDateUpdate))
                                    {
                                        DateTime creationDate = (DateTime)createdDateUpdate.NewValue;
                                        return creationDate <= tuple.Item4;
                                    }

                                    return false;
                                }

                                return update.RevisedDate <= tuple.Item4;
                            });
                            // When no update falls on or before the as-of date, the last update
                            // whose Rev equals Item3 is used. If Item3 is null, Rev is compared
                            // with null and nothing matches, so the result stays -1.
                            if (matchedUpdate == null)
                            {
                                if (updatesList != null && updatesList.Count > 0)
                                {
                                    //If update with date < currentDate is not found, fetch update wth same revision as current
                                    matchedUpdate = updatesList.FindLast((update) => update.Rev == tuple.Item3);
                                }
                            }
                        }
                        else if (tuple.Item3.HasValue)
                        {
                            if (updatesList != null && updatesList.Count > 0)
                            {
                                matchedUpdate = updatesList.FindLast((update) => update.Rev == tuple.Item3);
                            }
                        }
                        else if (updatesList != null && updatesList.Count > 0)
                        {
                            matchedUpdate = updatesList.LastOrDefault();
                        }

                        if (matchedUpdate != null)
                        {
                            return new Tuple<int, int>(tuple.Item1, matchedUpdate.Id);
                        }

                        // -1 marks a work item for which no update matched. Callers receive it as
                        // an ordinary value in the dictionary.
                        return new Tuple<int, int>(tuple.Item1, -1);
                    });
                    fetchUpdateTasks.Add(task);
                });

                // The tasks are created unstarted and passed to the pool runner with a limit of
                // 50. Each work item's update history is fetched separately, so large inputs cost
                // one request per item not found in the cache.
                CommonUtility.RunTaskPool(fetchUpdateTasks, 50).GetAwaiter().GetResult();

                // Results are keyed by work item id. When the same id appears twice, the later
                // task's value overwrites the earlier one.
                fetchUpdateTasks.ForEach(task => workItemUpdateIds[task.Result.Item1] = task.Result.Item2);
            }
            catch (Microsoft.TeamFoundation.TeamFoundationServerUnauthorizedException tfusauthex)
            {
                DebugLogger.LogError(tfusauthex);
                // An unauthorized error is rethrown with its stack intact, so callers can tell an
                // authentication failure apart from other faults.
                throw;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // throw ex resets the stack trace to this point, while the error itself has
                // already been logged above.
                throw ex;
            }

            return workItemUpdateIds;
        }

        public UpdateInfo GetWorkItemUpdate(int workItemId, DateTime revisedDate, int revision = -1, DateTime asOfDateTime = default(DateTime))
        {
            if (workItemId <= 0)
            {
                return null;
            }

            var workItemInfo = new List<Tuple<int, DateTime, int?, DateTime?>>()
            {
                new Tuple<int, DateTime, int?, DateTime?>(
                    workItemId,
                    revisedDate,
                    revision != -1 ? revision : null,
                    asOfDateTime != default(DateTime) ? asOfDateTime : null)
            };
            var revisionInfo = GetWorkItemsUpdates(workItemInfo);

            // The indexer throws when the result has no entry for the id.
            return revisionInfo[workItemId];
        }
    }
}
