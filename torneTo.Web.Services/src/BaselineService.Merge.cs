/*
 * Merges work item changes between the items of two baselines, and also exposes two small lookups
 * over BaselineRepository. MergeBaseline reads tokens, a secondary project GUID and both baseline
 * paths from request headers, opens one or two persistence servers, loads both baselines and pairs
 * each work item with its counterpart through GetMappedWorkItemLinkInfo. It then runs a three-way
 * comparison: a title or description is written to the other side only when it changed against an
 * older revision and the two current items still differ, and fields flagged read-only by the admin
 * panel configuration are left alone. The save results are reduced to one summary OperationResult,
 * and that result's Tag selects the prefixed message string returned to the caller.
 * ExternalGetBaselineInfo and CompareBaselineSetting each open the default persistence server and
 * delegate to the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using System.Web;
using torneTo.BAL;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using Newtonsoft.Json;
namespace torneTo.Web.Services {
    /// <summary>
    /// BaselineService host the IBaselineService
    /// </summary>
    public partial class BaselineService : IBaselineService {


        #region Merging of Baselines
        /// <summary>
        /// MergeBaseline by direction
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="fieldTypes"></param>
        /// <param name="tzoffset"></param>
        /// <param name="isAllLinks"></param>
        /// <param name="isAllAttachments"></param>
        /// <param name="isSource"></param>
        /// <returns></returns>
        public string MergeBaseline(int direction, int fieldTypes, double tzoffset, bool isAllLinks, bool isAllAttachments,
            bool isSource) {
            // Expected outcomes come back as a message string rather than an exception, including
            // a missing baseline; a missing old revision or any repository failure is thrown from
            // the catch block below instead.
            DebugLogger.LogStart("BaselineService", "MergeBaseline");


            // Enum.ToObject does not check that the integer is a defined member. An undefined
            // direction therefore reaches the switch, matches no case and merges nothing, so the
            // call ends with the info message. An undefined field type matches neither field
            // branch, so nothing is saved.
            MergeBaselinesFieldTypes mergeFieldTypes = (MergeBaselinesFieldTypes)Enum.ToObject(typeof(MergeBaselinesFieldTypes), fieldTypes);
            MergeBaselinesDirection mergeDirection = (MergeBaselinesDirection)Enum.ToObject(typeof(MergeBaselinesDirection), direction);
            DebugLogger.LogInfo("mergeFieldTypes: " + mergeFieldTypes.ToString() + " , mergeDirection: " + mergeDirection.ToString());
            // Both tokens come from headers. When they are equal, the merge stays on one server
            // unless a secondary project GUID is supplied.
            string sourceToken = HttpContext.Current.Request.Headers["tokenkey"];
            string targetToken = HttpContext.Current.Request.Headers["targetokenkey"];
            string secondaryProjectGuid = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["secondaryProjectGuid"]);
            string sourceBaselinePath = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["sourceBaseline"]);
            string targetBaselinePath = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["targetBaseline"]);
            DebugLogger.LogDebug(string.Format("sourceBaselinePath: {0}, targetBaselinePath: {1}, mergeFieldTypes: {2}, mergeDirection: {3}, isAllLinks: {4}, isAllAttachments: {5}, isSource: {6}", sourceBaselinePath, targetBaselinePath, mergeFieldTypes, mergeDirection, isAllLinks, isAllAttachments, isSource));
            // This initial value is returned only when a merge happened and the summary Tag
            // matches none of the three read-only codes checked at the end; every other path
            // overwrites it.
            string returnMessage = "Merge Successfully";
            bool isBaselineMerged = false;
            bool hasError = false;
            bool hasSuccess = false;
            OperationResult[] operationResults = null;
            // This status is shared by every item in the loop. The title/description branch only
            // ever moves it to UpdatePartialSuccessWithReadOnlyError, so one read-only field marks
            // the whole merge. The rich-text branch replaces it with each helper call's result, so
            // it then reflects the last item compared.
            WAStatusCode SuccessReturnStatus = WAStatusCode.Success;
            IPersistenceServer sourcePS, targetPS;
            BaselineRepository sourceBR, targetBR;
            // The two sides are chosen in one of three ways. Different tokens give two servers.
            // Equal tokens with no secondary project give one server and one repository for both
            // sides. A secondary project GUID puts that project on the side chosen by isSource,
            // and the default server goes on the other side.
            if (string.Compare(sourceToken, targetToken, StringComparison.CurrentCulture) != 0) {
                // The tokenkey header is set to the matching token just before each lookup. After
                // this block it holds targetToken, not the token the request arrived with.
                HttpContext.Current.Request.Headers["tokenkey"] = sourceToken;
                sourcePS = BALCommon.GetPersistenceServer(string.Empty, sourceToken);
                HttpContext.Current.Request.Headers["tokenkey"] = targetToken;
                targetPS = BALCommon.GetPersistenceServer(string.Empty, targetToken);
                sourceBR = new BaselineRepository(sourcePS);
                targetBR = new BaselineRepository(targetPS);
            }
            else if (string.IsNullOrEmpty(secondaryProjectGuid)) {
                // Source and target share one object here, so reads and saves on either side below
                // go to the same server.
                sourcePS = targetPS = BALCommon.GetPersistenceServer(string.Empty, sourceToken);
                sourceBR = targetBR = new BaselineRepository(sourcePS);
            }
            else {
                if (isSource) {
                    // The secondary project header is empty during the default lookup. It is
                    // restored before the secondary server is opened with the target token.
                    HttpContext.Current.Request.Headers["secondaryProjectGuid"] = string.Empty;
                    targetPS = BALCommon.GetPersistenceServer(null, null);
                    HttpContext.Current.Request.Headers["secondaryProjectGuid"] = secondaryProjectGuid;
                    sourcePS = BALCommon.GetPersistenceServer(secondaryProjectGuid, targetToken);
                    sourceBR = new BaselineRepository(sourcePS);
                    targetBR = new BaselineRepository(targetPS);
                }
                else {
                    // This mirrors the branch above, with the secondary project on the target
                    // side; here the header stays empty afterwards.
                    HttpContext.Current.Request.Headers["secondaryProjectGuid"] = string.Empty;
                    sourcePS = BALCommon.GetPersistenceServer(null, null);
                    targetPS = BALCommon.GetPersistenceServer(secondaryProjectGuid, targetToken);
                    sourceBR = new BaselineRepository(sourcePS);
                    targetBR = new BaselineRepository(targetPS);
                }

            }
            // Each path is resolved only in its own side's repository, so with two servers the
            // source path must exist on the source server.
            Baseline sourceBaseline = sourceBR.GetBaseline(sourceBaselinePath, tzoffset);
            Baseline targetBaseline = targetBR.GetBaseline(targetBaselinePath, tzoffset);
            // A missing baseline ends the call with an error-prefixed message before any work item
            // is read or changed.
            if (sourceBaseline == null || targetBaseline == null) {
                DebugLogger.LogDebug(string.Format("source: {0}, target: {1}", sourceBaseline == null, targetBaseline == null));
                return "error-Failed to merge workitem(s)";
            }

            DebugLogger.LogDebug("source baseline => name: " + sourceBaseline.BaselineLabel + " , Path: " + sourceBaseline.RelServerPath + ", rootFolder: " + sourceBaseline.RootFolder);
            DebugLogger.LogDebug("target baseline => name: " + targetBaseline.BaselineLabel + " , Path: " + targetBaseline.RelServerPath + ", rootFolder: " + targetBaseline.RootFolder);

            List<int> sourceWorkItemIds = new List<int>();
            List<WorkItemInfo> sourceWI = sourceBaseline.WorkItemInfos;
            List<WorkItemInfo> targetWI = targetBaseline.WorkItemInfos;

            List<int> targetWorkItemIds = new List<int>();
            // Empty or null work item lists are only logged here; processing continues.
            if (sourceWI == null || sourceWI.Count == 0 || targetWI == null || targetWI.Count == 0) {
                DebugLogger.LogDebug(string.Format("source: {0}, target: {1}",
                    sourceWI == null, targetWI == null));
            }
            // Mapping between Master-Source and Master-Target Workitems Ids

            Dictionary<int, int> sourceTargetWorkitemIds = new Dictionary<int, int>();
            // The source item ids and revisions come from the target baseline, not the source
            // baseline. Each key/value pair is an id and a revision as later passed to GetItems;
            // for example, key 42 with value 7 asks GetItems for item 42 at revision 7.
            Dictionary<int, int> sourceIdRevs = CommonUtility.GetDictionaryFromCollection(targetBaseline.SourceWorkItemIdsRevs);
            var sourceWI_Revs = new List<int>();
            // Keys and values are copied into two lists in the same enumeration order. Index i of
            // sourceWorkItemIds and sourceWI_Revs therefore belongs to the same item, which the
            // id/revision arrays passed to GetItems rely on.
            foreach (var sourceIdRev in sourceIdRevs)
            {
                sourceWI_Revs.Add(sourceIdRev.Value);
                sourceWorkItemIds.Add(sourceIdRev.Key);
            }
            var targetWI_Revs = new List<int>();
            foreach (WorkItemInfo targetWorkitem in targetWI)
            {
                targetWorkItemIds.Add(targetWorkitem.WorkItemId);
                // Every target item is paired with revision 1, so in TargetToSource the old state
                // used for comparison is revision 1 of each item.
                targetWI_Revs.Add(1);
            }
            try {
                // Read-only rules come from the source server's collection first. Only when
                // isSource is set and that collection has no ConfigField does the target
                // collection's setting replace it.
                var collectionId = sourcePS.ServerSettings.Settings["collectionId"].ToString();
                Feature aReadOnlyFeature = CommonUtility.GetReadOnlyFieldsFromAdminPanelReadOnlySection(collectionId);
                if (isSource && aReadOnlyFeature.ConfigField == null) {
                    var collectionId2 = targetPS.ServerSettings.Settings["collectionId"].ToString();
                    Feature aReadOnlyFeature2 = CommonUtility.GetReadOnlyFieldsFromAdminPanelReadOnlySection(collectionId2);
                    aReadOnlyFeature = aReadOnlyFeature2;
                }

                switch (mergeDirection) {
                    case MergeBaselinesDirection.SourceToTarget:
                        //foreach source workitem
                        IServerElementBase[] targetWorkItems = sourcePS.ServerElements.Get(sourceWorkItemIds.ToArray(), true, true, true, null, true, true);
                        IServerElementBase[] sourceWorkItems = sourcePS.ServerElements.GetItems(sourceWorkItemIds.ToArray(), sourceWI_Revs.ToArray(), true, true, true);
                        List<IServerElement> targetWIList = new List<IServerElement>();

                        int wi = 0;
                        foreach (var targetWorkItem in targetWorkItems) {
                            IServerElement myWorkItem = (IServerElement)targetWorkItem;
                            if (myWorkItem != null) {
                                // The same dictionary is passed by ref for every item. The
                                // ContainsKey check afterwards decides whether this item has a
                                // counterpart; items without an entry are not updated.
                                sourceBR.GetMappedWorkItemLinkInfo(myWorkItem.Id, targetBaseline.SourceWorkItemIdsRevs, targetWorkItemIds, ref sourceTargetWorkitemIds);
                                if (sourceTargetWorkitemIds.ContainsKey(myWorkItem.Id)) {
                                    // Can be null
                                    IServerElement sourceWorkItem = sourceWorkItems.FirstOrDefault(s => s.Id == myWorkItem.Id) as IServerElement;
                                    if (sourceWorkItem == null) {
                                        throw new Exception("Old review information not found");
                                    }
                                    int myItemId = sourceTargetWorkitemIds[myWorkItem.Id];
                                    //if updated, fetch with revision
                                    var fetchedTargetItem = targetPS.ServerElements.Get(new[] { myItemId }, true, true, true, null, true, true);
                                    // The field type is compared by enum name. A value matching
                                    // neither branch still fetches the counterpart but saves
                                    // nothing.
                                    if (string.Compare(mergeFieldTypes.ToString(), MergeBaselinesFieldTypes.TitleAndDescription.ToString(), StringComparison.CurrentCulture) == 0) {
                                        foreach (IServerElement my in fetchedTargetItem) {
                                            if (my != null) {
                                                bool isItemMerged = false;
                                                // Three-way test: the source must have changed since
                                                // the stored revision (old against current source),
                                                // and the current source must still differ from the
                                                // current target. Example: stored title A, source
                                                // now B, target A gives an update; if the target is
                                                // already B, the item is skipped.
                                                if (string.Compare(sourceWorkItem.Title, myWorkItem.Title, StringComparison.CurrentCulture) != 0 || string.Compare(sourceWorkItem.Description, myWorkItem.Description, StringComparison.CurrentCulture) != 0) {
                                                    if (string.Compare(myWorkItem.Title, my.Title, StringComparison.CurrentCulture) != 0 || string.Compare(myWorkItem.Description, my.Description, StringComparison.CurrentCulture) != 0) {
                                                        //not equal, then update target
                                                        isBaselineMerged = true;
                                                        isItemMerged = true;
                                                        // Open is called before any property is assigned.
                                                        // The item is marked merged and queued for saving
                                                        // even when both fields turn out read-only and are
                                                        // left unchanged.
                                                        my.Open();
                                                        //Update Title
                                                        IServerElementProperty descriptionField;
                                                        IServerElementProperty anyField = my.Properties["System.Title"];
                                                        if (anyField != null) {
                                                            // A read-only title is not written. Instead, the
                                                            // overall status is lowered to partial success
                                                            // rather than failing the item.
                                                            bool IsTitltReadOnly = BalCommonUtility.CheckReadOnlyFieldsFromSetting(anyField, my, aReadOnlyFeature);
                                                            if (IsTitltReadOnly) {
                                                                SuccessReturnStatus = WAStatusCode.UpdatePartialSuccessWithReadOnlyError;
                                                            }
                                                            else {
                                                                // Each field is copied only if the source changed
                                                                // that field. Example: if only the description
                                                                // changed in the source, the title keeps the
                                                                // target's current value, even if the target's title
                                                                // differs.
                                                                my.Title = string.Compare(sourceWorkItem.Title, myWorkItem.Title, StringComparison.CurrentCulture) != 0 ? myWorkItem.Title : my.Title;
                                                            }
                                                        }
                                                        //Update Description
                                                        descriptionField = my.Properties["System.Description"];
                                                        if (descriptionField != null) {
                                                            bool IsReadOnly = BalCommonUtility.CheckReadOnlyFieldsFromSetting(descriptionField, my, aReadOnlyFeature);
                                                            if (IsReadOnly) {
                                                                SuccessReturnStatus = WAStatusCode.UpdatePartialSuccessWithReadOnlyError;
                                                            }
                                                            else {
                                                                my.Description = string.Compare(sourceWorkItem.Description, myWorkItem.Description, StringComparison.CurrentCulture) != 0 ? myWorkItem.Description : my.Description;
                                                            }
                                                        }
                                                    }
                                                }
                                                if (isItemMerged) {
                                                    // targetWIList is declared outside the item loop and
                                                    // never cleared, so each BatchSave below receives
                                                    // every item queued so far, not only this item's.
                                                    targetWIList.Add(my);
                                                }
                                            }
                                        }

                                        DebugLogger.LogDebug(string.Format("WI List is null: {0}, count: {1}", targetWIList == null, targetWIList.Count));
                                        operationResults = targetPS.ServerElements.BatchSave(targetWIList, true);
                                        // These flags are overwritten by each batch, so the
                                        // summary built below reflects only the most recent save.
                                        hasError = operationResults.ToList().Any(x => x.OperationStatus == OperationStatusTypes.Failed);
                                        hasSuccess = operationResults.ToList().Any(x => x.OperationStatus == OperationStatusTypes.Success);
                                    }
                                    else if (string.Compare(mergeFieldTypes.ToString(), MergeBaselinesFieldTypes.AllRichTextFields.ToString(), StringComparison.CurrentCulture) == 0) {
                                        StringBuilder sourceEmbeddedPath = new StringBuilder();
                                        StringBuilder targetEmbeddedPath = new StringBuilder();
                                        // HTML property references are collected from the current
                                        // source item. The two embedded-path builders are created
                                        // empty for each mapped item and passed to the copy
                                        // helper.
                                        List<string> serverElementHtmlPropertyReferences = BalCommonUtility.GetServerElementHtmlPropertyReferences(myWorkItem);
                                        foreach (IServerElement my in fetchedTargetItem) {
                                            if (my != null) {
                                                bool isItemMerged = false;
                                                // The helper reports through isItemMerged whether
                                                // the target item was changed, and its return value
                                                // replaces SuccessReturnStatus on every call. Area
                                                // and iteration paths are taken from the current
                                                // source item.
                                                SuccessReturnStatus = BalCommonUtility.CopyWorkItemsFieldsAfterComparison(myWorkItem, sourceWorkItem, targetPS, my, sourceEmbeddedPath, "", "", targetEmbeddedPath, sourceToken, ref isItemMerged, false, myWorkItem.AreaPath, myWorkItem.IterationPath, serverElementHtmlPropertyReferences);
                                                if (isItemMerged) {
                                                    isBaselineMerged = true;
                                                    targetWIList.Add(my);
                                                }
                                            }
                                        }

                                        DebugLogger.LogDebug(string.Format("WI List is null: {0}, count: {1}", targetWIList == null, targetWIList.Count));
                                        operationResults = targetPS.ServerElements.BatchSave(targetWIList, true);
                                        hasError = operationResults.ToList().Any(x => x.OperationStatus == OperationStatusTypes.Failed);
                                        hasSuccess = operationResults.ToList().Any(x => x.OperationStatus == OperationStatusTypes.Success);
                                    }
                                }
                                // This runs for every non-null source item, mapped or not, once
                                // anything is queued, and replaces operationResults with one
                                // summary entry. Failures together with successes give
                                // UpdateSuccessWithReadOnlyError. Only failures give
                                // UpdateFailureDueToReadOnlyError. No failures give partial
                                // success or None, depending on SuccessReturnStatus.
                                if (targetWIList.Count > 0) {
                                    if (hasError) {
                                        if (hasSuccess) {
                                            List<OperationResult> partialResults = new List<OperationResult> { new OperationResult(OperationStatusTypes.Success, WAStatusCode.UpdateSuccessWithReadOnlyError.ToString(), null) };
                                            operationResults = partialResults.ToArray();
                                        }
                                        else {
                                            List<OperationResult> failedResults = new List<OperationResult> { new OperationResult(OperationStatusTypes.Failed, WAStatusCode.UpdateFailureDueToReadOnlyError.ToString(), null) };
                                            operationResults = failedResults.ToArray();
                                        }
                                    }
                                    else {
                                        List<OperationResult> successResults = new List<OperationResult>();
                                        if (SuccessReturnStatus == WAStatusCode.UpdatePartialSuccessWithReadOnlyError) {
                                            successResults.Add(new OperationResult(OperationStatusTypes.Success, WAStatusCode.UpdatePartialSuccessWithReadOnlyError.ToString(), null));
                                        }
                                        else {
                                            successResults.Add(new OperationResult(OperationStatusTypes.Success, WAStatusCode.None.ToString()));
                                        }
                                        operationResults = successResults.ToArray();
                                    }
                                }
                                wi++;
                            }
                        }
                        break;
                    case MergeBaselinesDirection.TargetToSource:
                        // This mirrors SourceToTarget. The current target items are read from the
                        // target server and compared with their revision 1 from GetItems; changes
                        // flow into the mapped items on the source server.
                        IServerElementBase[] sourceWorkItemsT = targetPS.ServerElements.Get(targetWorkItemIds.ToArray(), true, true, true, null, true, true);
                        IServerElementBase[] targetWorkItemsT = targetPS.ServerElements.GetItems(targetWorkItemIds.ToArray(), targetWI_Revs.ToArray(), true, true, true);
                        List<IServerElement> sourceWIList = new List<IServerElement>();
                        foreach (IServerElement sourceWorkItem in sourceWorkItemsT) {
                            if (sourceWorkItem != null) {
                                //Targt workitemid mapping with source
                                targetBR.GetMappedWorkItemLinkInfo(sourceWorkItem.Id, targetBaseline.SourceWorkItemIdsRevs, sourceWorkItemIds, ref sourceTargetWorkitemIds);
                                if (sourceTargetWorkitemIds.ContainsKey(sourceWorkItem.Id)) {
                                    var myItemId = sourceTargetWorkitemIds[sourceWorkItem.Id];
                                    // The counterpart is read fresh from the source server and is
                                    // the item that gets written.
                                    var targetWorkitems = sourcePS.ServerElements.Get(new[] { myItemId }, true, true, true, null, true, true);
                                    IServerElement targetOld = targetWorkItemsT.FirstOrDefault(s => s.Id == sourceWorkItem.Id) as IServerElement;
                                    if (targetOld == null) {
                                        throw new Exception("Old review information not found");
                                    }
                                    if (string.Compare(mergeFieldTypes.ToString(), MergeBaselinesFieldTypes.TitleAndDescription.ToString(), StringComparison.CurrentCulture) == 0) {
                                        foreach (IServerElement target in targetWorkitems) {
                                            if (target != null) {
                                                bool isItemMerged = false;
                                                // This is the same three-way rule, with revision 1
                                                // of the target item as the old state. The target
                                                // must have changed since revision 1 and must still
                                                // differ from the current source-side item.
                                                if (string.Compare(targetOld.Title, sourceWorkItem.Title, StringComparison.CurrentCulture) != 0 || string.Compare(targetOld.Description, sourceWorkItem.Description, StringComparison.CurrentCulture) != 0) {
                                                    if (string.Compare(target.Title, sourceWorkItem.Title, StringComparison.CurrentCulture) != 0 || string.Compare(target.Description, sourceWorkItem.Description, StringComparison.CurrentCulture) != 0) {
                                                        //not equal, then update target
                                                        isBaselineMerged = true;
                                                        isItemMerged = true;
                                                        target.Open();
                                                        //Update Title
                                                        IServerElementProperty descriptionField;
                                                        IServerElementProperty anyField = target.Properties["System.Title"];
                                                        if (anyField != null) {
                                                            // The read-only check receives the property of the
                                                            // item being written, together with the target-side
                                                            // item whose values are copied.
                                                            bool IsReadOnlyField = BalCommonUtility.CheckReadOnlyFieldsFromSetting(anyField, sourceWorkItem, aReadOnlyFeature);
                                                            if (IsReadOnlyField) {
                                                                SuccessReturnStatus = WAStatusCode.UpdatePartialSuccessWithReadOnlyError;
                                                            }
                                                            else {
                                                                // Only fields that changed since revision 1 are
                                                                // copied; an unchanged field keeps the source-side
                                                                // value.
                                                                target.Title = string.Compare(targetOld.Title, sourceWorkItem.Title, StringComparison.CurrentCulture) != 0 ? sourceWorkItem.Title : target.Title;
                                                            }
                                                        }
                                                        descriptionField = target.Properties["System.Description"];
                                                        if (descriptionField != null) {
                                                            bool IsReadOnlyField = BalCommonUtility.CheckReadOnlyFieldsFromSetting(descriptionField, sourceWorkItem, aReadOnlyFeature);
                                                            if (IsReadOnlyField) {
                                                                SuccessReturnStatus = WAStatusCode.UpdatePartialSuccessWithReadOnlyError;
                                                            }
                                                            else {
                                                                target.Description = string.Compare(targetOld.Description, sourceWorkItem.Description, StringComparison.CurrentCulture) != 0 ? sourceWorkItem.Description : target.Description;
                                                            }
                                                        }
                                                    }
                                                }
                                                if (isItemMerged) {
                                                    sourceWIList.Add(target);
                                                }
                                            }
                                        }
                                        DebugLogger.LogDebug(string.Format("WI List is null: {0}, count: {1}", sourceWIList == null, sourceWIList.Count));
                                        // Saves go to the source server, because in this direction
                                        // the source-side items are the ones updated. The list
                                        // again accumulates across items.
                                        operationResults = sourcePS.ServerElements.BatchSave(sourceWIList, true);
                                        hasError = operationResults.ToList().Any(x => x.OperationStatus == OperationStatusTypes.Failed);
                                        hasSuccess = operationResults.ToList().Any(x => x.OperationStatus == OperationStatusTypes.Success);
                                    }
                                    else if (string.Compare(mergeFieldTypes.ToString(), MergeBaselinesFieldTypes.AllRichTextFields.ToString(), StringComparison.CurrentCulture) == 0) {
                                        StringBuilder sourceEmbeddedPath = new StringBuilder();
                                        StringBuilder targetEmbeddedPath = new StringBuilder();
                                        List<string> serverElementHtmlPropertyReferences = BalCommonUtility.GetServerElementHtmlPropertyReferences(sourceWorkItem);
                                        foreach (IServerElement target in targetWorkitems) {
                                            if (target != null) {
                                                bool isItemMerged = false;
                                                // The arguments follow the same order as the other
                                                // direction. The current target item is the changed
                                                // side, its revision 1 is the old state, and the
                                                // source server is the destination.
                                                SuccessReturnStatus = BalCommonUtility.CopyWorkItemsFieldsAfterComparison(sourceWorkItem, targetOld, sourcePS, target, sourceEmbeddedPath, "", "", targetEmbeddedPath, sourceToken, ref isItemMerged, false, sourceWorkItem.AreaPath, sourceWorkItem.IterationPath, serverElementHtmlPropertyReferences);
                                                if (isItemMerged) {
                                                    isBaselineMerged = true;
                                                    sourceWIList.Add(target);
                                                }
                                            }
                                        }
                                        DebugLogger.LogDebug(string.Format("WI List is null: {0}, count: {1}", sourceWIList == null, sourceWIList.Count));
                                        operationResults = sourcePS.ServerElements.BatchSave(sourceWIList, true);
                                        hasError = operationResults.ToList().Any(x => x.OperationStatus == OperationStatusTypes.Failed);
                                        hasSuccess = operationResults.ToList().Any(x => x.OperationStatus == OperationStatusTypes.Success);
                                    }
                                }
                                // This is the same summary as in SourceToTarget, except that a
                                // complete failure also sets SuccessReturnStatus to
                                // UpdateFailureDueToReadOnlyError.
                                if (sourceWIList.Count > 0) {
                                    if (hasError) {
                                        if (hasSuccess) {
                                            List<OperationResult> partialResults = new List<OperationResult> { new OperationResult(OperationStatusTypes.Success, WAStatusCode.UpdateSuccessWithReadOnlyError.ToString(), null) };
                                            operationResults = partialResults.ToArray();
                                        }
                                        else {
                                            List<OperationResult> failedResults = new List<OperationResult> { new OperationResult(OperationStatusTypes.Failed, WAStatusCode.UpdateFailureDueToReadOnlyError.ToString(), null) };
                                            SuccessReturnStatus = WAStatusCode.UpdateFailureDueToReadOnlyError;
                                            operationResults = failedResults.ToArray();
                                        }
                                    }
                                    else {
                                        List<OperationResult> successResults = new List<OperationResult>();
                                        if (SuccessReturnStatus == WAStatusCode.UpdatePartialSuccessWithReadOnlyError) {
                                            successResults.Add(new OperationResult(OperationStatusTypes.Success, WAStatusCode.UpdatePartialSuccessWithReadOnlyError.ToString(), null));
                                        }
                                        else {
                                            successResults.Add(new OperationResult(OperationStatusTypes.Success, WAStatusCode.None.ToString()));
                                        }
                                        operationResults = successResults.ToArray();
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception msg) {
                // Any exception, including the missing-revision one, is logged and propagated. The
                // caller therefore receives an exception instead of a message string.
                DebugLogger.LogError(msg);
                throw msg;
            }

            // isBaselineMerged is set as soon as one item qualifies for update, whatever the save
            // outcome. When no item qualifies, the info message is returned.
            if (isBaselineMerged) {
                // Only the first result's Tag chooses the message. An empty array or a null Tag
                // gives plain success. A Tag matching none of the three codes leaves the initial
                // message from the start of the method.
                if (operationResults.Length > 0 && operationResults[0].Tag != null) {
                    string opertaionStatus = operationResults[0].Tag.ToString();
                    // Each returned string begins with a severity word followed by a hyphen:
                    // error, warning, success or info.
                    if (opertaionStatus == WAStatusCode.UpdateSuccessWithReadOnlyError.ToString()) {
                        returnMessage = "warning-Merge successfully except for the work items(s) that contains at least one field value which is read only and that is not allowed";
                    }
                    else if (opertaionStatus == WAStatusCode.UpdateFailureDueToReadOnlyError.ToString()) {
                        returnMessage = "error-The work item(s) cannot be merge because at least one field contains a value which is read only and that is not allowed.";
                    }
                    else if (opertaionStatus == WAStatusCode.UpdatePartialSuccessWithReadOnlyError.ToString()) {
                        returnMessage = "success-Merge successfully except for the field(s) that contains a value which is read only and that is not allowed.";
                    }
                }
                else {
                    returnMessage = "success-Merge successfully";
                }

            }
            else {
                // This is also reached when the direction or field type value matched no branch,
                // because then nothing is marked merged.
                returnMessage = "info-Merge cannot be done as there is no change in workitem(s)";
            }

            DebugLogger.LogDebug("returnMessage: " + returnMessage);
            DebugLogger.LogEnd("BaselineService", "MergeBaseline");

            return returnMessage;
        }

        /// <summary>
        /// Get the base line info to external method
        /// </summary>
        /// <param name="baselineExternalParam"></param>
        /// <returns></returns>
        public OperationResult ExternalGetBaselineInfo(BaselineExternalParam baselineExternalParam) {
            // The default result is Failed with no exception attached. It is returned unchanged
            // when the persistence server is null.
            DebugLogger.LogStart("BaselineService", "ExternalGetBaselineInfo");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try {
                // Label, project URI, collection id and folder must all be non-empty. Otherwise a
                // Failed result carrying an exception is returned rather than thrown. A null
                // parameter object fails on the first property read, and that exception is
                // rethrown after logging.
                if (string.IsNullOrEmpty(baselineExternalParam.BaselineLabel) ||
                    string.IsNullOrEmpty(baselineExternalParam.ProjectUri) ||
                    string.IsNullOrEmpty(baselineExternalParam.CollectionId) ||
                    string.IsNullOrEmpty(baselineExternalParam.Folder)) {
                    DebugLogger.LogInfo("Required parameters is/are null/empty.");
                    Exception ex = new Exception("Required parameters are not specified.Value cannot be null/empty.");
                    operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
                }
                else {
                    // This uses the default persistence server, with no project GUID or token
                    // passed.
                    IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null);
                    if (persistenceServer == null) {
                        DebugLogger.LogInfo("Persistance Server is Null.");
                    }
                    else {
                        BaselineRepository baselineRepository = new BaselineRepository(persistenceServer);
                        // The result comes straight from the repository; this method adds only
                        // validation and logging.
                        operationResult = baselineRepository.ExternalGetBaselineInfo(baselineExternalParam);
                    }
                }
            }
            catch (Exception ex) {
                DebugLogger.LogError(ex);
                // A bare throw keeps the original stack. CompareBaselineSetting, by contrast, does
                // not rethrow.
                throw;
            }
            DebugLogger.LogEnd("BaselineService", "ExternalGetBaselineInfo");
            return operationResult;
        }


        /// <summary>
        /// Compare Baseline setting
        /// </summary>
        /// <returns></returns>
        public bool CompareBaselineSetting() {
            // false is returned when the setting is off, when the server is null and when an
            // exception occurs, so a false result does not tell these cases apart.
            bool returnResult = false;
            DebugLogger.LogStart("BaselineService", "CompareBaselineSetting");
            try {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null);
                if (persistenceServer == null) {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else {
                    BaselineRepository baselineRepository = new BaselineRepository(persistenceServer);
                    returnResult = baselineRepository.GetComapareBaselineSetting();
                }
            }
            catch (Exception ex) {
                // The exception is logged and not rethrown, so the method falls through and
                // returns false.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("BaselineService", "CompareBaselineSetting");
            return returnResult;
        }
        #endregion

    }
}
