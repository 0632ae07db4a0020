/*
 * Creates and maintains variant links between work items. Variant records are built from a source
 * and its target work items and stored through mVariantMongoController. Link comments go either to
 * a live work item's discussion or to the stored variant record. A section of a smart-docs
 * document can be swapped for a newly created variant, which updates the package, propagation and
 * the Redis paging cache in turn. Every method brackets its work with DebugLogger start and end
 * calls and shares mPersistenceServer for work item access.
 */
using torneTo.BAL.Models.VariantManagement;
using torneTo.Web.Common;
using torneTo.Web.Common.Utility;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Entities.Variant_Management;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using Integration.Mongo.RevisionLink;
using Integration.Mongo.Variant_Management;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;


namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// Variant Management operations process repository
    /// Exposes method implicitly accessed by rest web service
    /// </summary>
    public partial class VariantManagementRepository : IContentModel, ISaveAsTemplateComponent, IVersionManagement, IRollback, IIndexableMongoMeta, ISyncToSourceControl
    {
        #region "Private methods"

        /// <summary>
        /// Create existing variants
        /// </summary>
        /// <param name="createVariantWithExistingInfo">Information of variants to create</param>
        /// <returns>list of variants</returns>
        private VariantCollection CreateExistingVariantCore(CreateExistingVariantInfo createVariantWithExistingInfo)
        {
            DebugLogger.LogStart("VariantManagementRepository", "CreateExistingVariantCore");
            // Starts as Failed and is only replaced by the result of AddVariantInfo, so the method
            // never reports success before the store call.
            var operationResult = new OperationResult(OperationStatusTypes.Failed);
            var newVariants = new List<Variant>();
            // Returned unchanged, as an empty collection, when the target lookup yields null or no
            // elements. In that case no exception is raised and nothing is stored.
            VariantCollection createdTargetVariantWorkItems = new VariantCollection();

            try
            {
                // A work item cannot be a variant of itself. For example, source 42 with targets
                // [42, 57] throws here, before any lookup or write.
                if (createVariantWithExistingInfo.TargetWorkItems.Any(x => x.WorkItemId == createVariantWithExistingInfo.SourceWorkItem.WorkItemId))
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = CONST_WI_SELF_LINK_ERR_MSG, Status = 260 }, HttpStatusCode.InternalServerError);

                // The collection id and the target project guid are normalised with
                // GetMongoCompatibleId. The source project guid is taken as returned by
                // ConnectedProjectId.
                string collectionId = CommonUtility.GetMongoCompatibleId(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString());
                string sourceProjectGuid = mPersistenceServer.ConnectedProjectId("");
                string targetProjectGuid = CommonUtility.GetMongoCompatibleId(createVariantWithExistingInfo.TargetProjectGuid.ToString());

                List<int> targetWorkItemIds = createVariantWithExistingInfo.TargetWorkItems.Select(x => x.WorkItemId).ToList();
                // All targets are fetched in one bulk call. Ids that cannot be resolved come back
                // as null entries, which are removed below.
                var targetWorkItems = mPersistenceServer.ServerElements.Get(targetWorkItemIds.ToArray(), true, true, true, null, true, true);

                List<IServerElement> targetServerElements = new List<IServerElement>();
                if (targetWorkItems != null && targetWorkItems.Length > 0)
                {
                    // Null entries are dropped. If every requested id failed to resolve, the
                    // not-found fault is raised. An empty or null fetch result skips this block
                    // entirely.
                    targetServerElements = targetWorkItems.Cast<IServerElement>().ToList().Where(x => x != null).ToList();
                    if(targetServerElements == null || targetServerElements.Count == 0)
                    {
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = CONST_WI_NOT_FOUND_ERR_MSG, Status = 260 }, HttpStatusCode.InternalServerError);
                    }
                    if (targetServerElements[0] != null)
                    {
                        // The client sends the source as-of date as a string. An unparsable value
                        // throws FormatException, which leaves through the generic catch. The
                        // parsed date is passed twice to GetWorkItemUpdateId.
                        DateTime sourceWorkItemAsOfDate = DateTime.Parse(createVariantWithExistingInfo.SourceWorkItem.WorkItemAsOfDate);
                        VariantWorkItemInfo sourceWorkItemInfo = new VariantWorkItemInfo()
                        {
                            WorkItemId = createVariantWithExistingInfo.SourceWorkItem.WorkItemId,
                            WorkItemTitle = createVariantWithExistingInfo.SourceWorkItem.WorkItemTitle,
                            WorkItemRev = createVariantWithExistingInfo.SourceWorkItem.WorkItemRev,
                            ProjectGuid = sourceProjectGuid,
                            WorkItemAsOfDate = sourceWorkItemAsOfDate,
                            WorkItemUpdateId = mPersistenceServer.ServerElements.GetWorkItemUpdateId(createVariantWithExistingInfo.SourceWorkItem.WorkItemId, sourceWorkItemAsOfDate, createVariantWithExistingInfo.SourceWorkItem.WorkItemRev, sourceWorkItemAsOfDate)
                        };
                        // All new variants share one group. It is taken from the source's existing
                        // variants, preferring the first target-side entry, then the first
                        // source-side entry. Otherwise the group is "VG" plus the source id, so
                        // source 1203 with no variants gets "VG1203".
                        string variantGroup = string.Empty;

                        OperationResult result = mVariantMongoController.GetVariantInfo(createVariantWithExistingInfo.SourceWorkItem.WorkItemId, Variant.COLLECTION_NAME);
                        if (result.OperationStatus == OperationStatusTypes.Success)
                        {
                            VariantCollection existingVariantInfo = (VariantCollection)result.Tag;
                            if (existingVariantInfo.TargetVariantCollection.Count > 0)
                            {
                                variantGroup = existingVariantInfo.TargetVariantCollection[0].VariantGroup;
                            }
                            else if (existingVariantInfo.SourceVariantCollection.Count > 0)
                            {
                                variantGroup = existingVariantInfo.SourceVariantCollection[0].VariantGroup;
                            }
                            else
                            {
                                variantGroup = $"VG{createVariantWithExistingInfo.SourceWorkItem.WorkItemId}";
                            }
                        }
                        else
                        {
                            // A failed variant lookup is treated the same as having no existing
                            // variants, so the default group name is used.
                            variantGroup = $"VG{createVariantWithExistingInfo.SourceWorkItem.WorkItemId}";
                        }
                        // Builds one Variant per resolved target, each with a fresh Guid id. The
                        // same sourceWorkItemInfo instance is attached to every variant.
                        foreach (var targetWorkItem in targetServerElements)
                        {
                            if (targetWorkItem != null)
                            {
                                Guid variantId = Guid.NewGuid();

                                // Target details come from the fetched element. The update id
                                // lookup passes default(DateTime) as its last argument, whereas
                                // the source passes its as-of date.
                                VariantWorkItemInfo targetWorkItemInfo = new VariantWorkItemInfo()
                                {
                                    WorkItemId = targetWorkItem.Id,
                                    WorkItemRev = targetWorkItem.Revision,
                                    ProjectGuid = targetProjectGuid,
                                    WorkItemTitle = targetWorkItem.Title,
                                    AssignedTo = targetWorkItem.Properties["System.AssignedTo"].Value.ToString(),
                                    WorkItemAsOfDate = targetWorkItem.RevisedDate,
                                    WorkItemUpdateId = mPersistenceServer.ServerElements.GetWorkItemUpdateId(targetWorkItem.Id, targetWorkItem.RevisedDate, targetWorkItem.Revision, default(DateTime)),
                                };

                                // CreatedDate and CreatedDateAsString come from separate UtcNow
                                // reads. DisplayDate is the UtcNow string formatted through
                                // GetGeneralSettingDate. A null link comment is stored as an empty
                                // string.
                                Variant newVariant = new Variant()
                                {
                                    Id = variantId.ToString(),
                                    CollectionId = collectionId,
                                    SourceWorkItem = sourceWorkItemInfo,
                                    TargetWorkItem = targetWorkItemInfo,
                                    CreatedDate = DateTime.UtcNow,
                                    DisplayDate = GetGeneralSettingDate(DateTime.UtcNow.ToString()),
                                    LinkComment = createVariantWithExistingInfo.LinkComment ?? "",
                                    WorkItemLayout = targetWorkItem.GetWorkItemLayoutInfo(false),
                                    CreatedDateAsString = DateTime.UtcNow.ToString(),
                                    IsDeleted = false,
                                    VariantGroup = variantGroup
                                };
                                newVariants.Add(newVariant);
                            }
                        }
                        // All variants are written in a single call. Only on success is
                        // TargetVariantCollection filled; SourceVariantCollection keeps its
                        // default. On failure the store's message becomes the fault detail.
                        operationResult = mVariantMongoController.AddVariantInfo(newVariants, Variant.COLLECTION_NAME);
                        if (operationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            createdTargetVariantWorkItems.TargetVariantCollection = newVariants;
                        }
                        else
                        {
                            throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = operationResult.Message, Status = 260 }, HttpStatusCode.InternalServerError);
                        }
                    }
                }

            }
            catch (WebFaultException<ExceptionDetails>)
            {
                // Both catch blocks only close the log scope and rethrow, so callers receive the
                // original exception type unchanged.
                DebugLogger.LogEnd("VariantManagementRepository", "CreateExistingVariantCore");
                throw;
            }
            catch (Exception)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "CreateExistingVariantCore");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "CreateExistingVariantCore");
            return createdTargetVariantWorkItems;
        }


        /// <summary>
        /// Update variant
        /// </summary>
        /// <param name="workItemId">ID of the variant</param>
        /// <param name="commentText">Comment text</param>
        /// <param name="isLive">Is the variant live</param>
        /// <returns>Operation result</returns>
        private OperationResult UpdateLinkCommentCore(int workItemId, string commentText, bool isLive)
        {
            DebugLogger.LogStart("VariantManagementRepository", "UpdateLinkCommentCore");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // Live items get the comment added to the work item's discussion. Otherwise the
                // link comment stored in the variant collection is updated for this work item id.
                if (isLive)
                {
                    // The returned object is cast to IServerElement. A null result is turned into
                    // a fault with status 261.
                    var serverElement = (IServerElement)mPersistenceServer.ServerElements.Get(workItemId, true, true, true, null, true);

                    if (serverElement == null)
                    {
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = "Server element is Null", Status = 261 }, HttpStatusCode.InternalServerError);
                    }

                    // The element is refreshed before the comment is added, so the comment applies
                    // to its current server state.
                    serverElement.Refresh();

                    var comment = serverElement.Discussions.AddComment(commentText);

                    if (comment == null)
                    {
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = "Server element is Null", Status = 261 }, HttpStatusCode.InternalServerError);
                    }

                    // The live branch counts as successful only when AddComment returned a comment
                    // object.
                    operationResult = new OperationResult(OperationStatusTypes.Success);
                }
                else
                {
                    operationResult = mVariantMongoController.UpdateLinkComment(workItemId, commentText, Variant.COLLECTION_NAME);
                }

                // This check matters for the Mongo branch. A non-success result there becomes a
                // 261 fault, so the method either returns Success or throws.
                if (operationResult.OperationStatus != OperationStatusTypes.Success)
                {
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = operationResult.Message, Status = 261 }, HttpStatusCode.InternalServerError);
                }
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "UpdateLinkCommentCore");
                throw;
            }
            catch (Exception)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "UpdateLinkCommentCore");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "UpdateLinkCommentCore");
            return operationResult;

        }

        /// <summary>
        /// Update comments for switched variant
        /// </summary>
        /// <param name="workItemId">ID of the variant</param>
        /// <param name="commentText">Comment text</param>
        /// <param name="isLive">Is the work item live</param>
        private void AddSwitchVarinatComments(int workItemId, string commentText, bool isLive)
        {
            DebugLogger.LogStart("VariantManagementRepository", "AddSwitchVarinatComments");

            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // Runs best-effort. A non-success result or any exception is only logged, so a
                // failure to comment never reaches the caller of the switch.
                operationResult = UpdateLinkComment(workItemId,commentText,isLive);
                if(operationResult.OperationStatus != OperationStatusTypes.Success)
                {
                    DebugLogger.LogError(operationResult.Message);
                }
            }
            catch (Exception exc )
            {
                DebugLogger.LogError(exc);
            }

            DebugLogger.LogEnd("VariantManagementRepository", "AddSwitchVarinatComments");

        }

        /// <summary>
        /// Create Reuse Variant
        /// </summary>
        /// <param name="smartDocsSections">Variant work item info</param>
        /// <param name="createVariantInfo">Create variant info</param>
        /// <returns>Created variant</returns>
        private VariantCollection CreateReuseVariantCore(SmartDocsSectionCollection smartDocsSections, CreateVariantInfoCollection createVariantInfo)
        {
            DebugLogger.LogStart("VariantManagementRepository", "CreateReuseVariantCore");
            VariantCollection createdVariantWorkItems = new VariantCollection();
            // An empty section collection skips the loop, and the empty VariantCollection
            // constructed above is returned.
            if (smartDocsSections.Count > 0)
            {
                foreach (var item in smartDocsSections)
                {
                    // For each section, copies its id, revision id and type into a
                    // CreateVariantInfo with an empty link comment.
                    var variantInfo = new CreateVariantInfo();
                    variantInfo.WorkItemId = item.Id;
                    variantInfo.WorkItemRev = item.RevisionId;
                    variantInfo.WorkItemType = item.Type;
                    variantInfo.LinkComment = "";
                }
            }
            DebugLogger.LogEnd("VariantManagementRepository", "CreateReuseVariantCore");
            return createdVariantWorkItems;
        }

        /// <summary>
        /// Create Replace variant
        /// </summary>
        /// <param name="createReplaceVariantInfoCollection">Create replace variant Info</param>
        /// <param name="secondaryPersistenceServer">Context Object</param>
        /// <returns>Operation result</returns>
        private OperationResult CreateReplaceVariantCore(CreateReplaceVariantInfoCollection createReplaceVariantInfoCollection, IPersistenceServer secondaryPersistenceServer)
        {
            DebugLogger.LogStart("VariantManagementRepository", "CreateReplaceVariantCore");
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            SmartDocsSectionCollection updatedParentSection = null;
            // Collects the parent-section collection returned for each inserted variant. These
            // become the result payload after the loop.
            List<SmartDocsSectionCollection> updatedSection = new List<SmartDocsSectionCollection>();
            CreateReplaceVariantInfo createReplaceVariantInfo = null;

            try
            {
                List<CreateVariantInfo> variantsToCreate = new List<CreateVariantInfo>();
                CreateVariantInfo variantToAdd;
                CreateVariantInfoCollection createVariantInfoCollection = new CreateVariantInfoCollection();
                // The target project is copied once. Every variant in this call is created in the
                // same target project.
                createVariantInfoCollection.TargetProjectGuid = createReplaceVariantInfoCollection.TargetProjectGuid;
                createVariantInfoCollection.TargetProjectName = createReplaceVariantInfoCollection.TargetProjectName;
                // The collection id setting is parsed with Guid.Parse, which throws on a malformed
                // value before any variant work starts.
                var revController = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()), string.Empty, string.Empty, string.Empty, string.Empty);

                foreach (var variantInfo in createReplaceVariantInfoCollection.VariantInfoCollection)
                {
                    string packageName = string.Empty;


                    // Looks up the version package of each item's context section to record its
                    // name as SourceVersionPackageName.
                    var operationRes = revController.GetVersionPackage(null, null, variantInfo.ContextSmartDocsSection.TagSection.PackageId);

                    // The name is read when the call succeeds or returns a Tag. Otherwise
                    // packageName stays empty.
                    if (operationRes.OperationStatus == OperationStatusTypes.Success || operationRes.Tag != null)
                    {
                        packageName = ((RevVersionPackage)operationRes.Tag).VersionPackageName;
                    }

                    // Title and link comment come from the collection level and are shared by all
                    // items. Ids, revision, URL, update id and link details come from each item.
                    variantToAdd = new CreateVariantInfo()
                    {
                        WorkItemId = variantInfo.WorkItemId,
                        WorkItemRev = variantInfo.WorkItemRev,
                        WorkItemType = variantInfo.WorkItemType,
                        WorkItemTitle = createReplaceVariantInfoCollection.WorkItemTitle,
                        LinkComment = createReplaceVariantInfoCollection.LinkComment,
                        SourceVersionPackageName = packageName,
                        WorkItemURL = variantInfo.WorkItemURL,
                        WorkItemUpdateId = variantInfo.WorkItemUpdateId,
                        includeAsOfDateLinks = variantInfo.includeAsOfDateLinks,
                        WorkItemLinksInfo = variantInfo.WorkItemLinksInfo
                    };
                    variantsToCreate.Add(variantToAdd);

                }
                createVariantInfoCollection.VariantInfoCollection = variantsToCreate;
                // Passed as the isReplaced argument of CreateVariantCore for every variant in this
                // call.
                bool isReplaced = true;

                foreach (var variant in CreateVariantCore(createVariantInfoCollection, isReplaced, secondaryPersistenceServer).TargetVariantCollection)
                {

                    // Each created variant is placed using the replace-info entry of its source
                    // item, which supplies position, parent and cache id.
                    createReplaceVariantInfo = createReplaceVariantInfoCollection.VariantInfoCollection.FirstOrDefault(x => x.WorkItemId == variant.SourceWorkItem.WorkItemId);
                    // A created variant must map back to a replace-info entry by source work item
                    // id. FirstOrDefault means that when ids repeat, the first entry's placement
                    // is used.
                    if (createReplaceVariantInfo == null)
                    {
                        string errMsg = CONST_WI_NOT_FOUND_ERR_MSG;
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = errMsg, Status = 249 }, HttpStatusCode.InternalServerError);
                    }

                    // Index and last-child status are captured before removal, because removing
                    // the context section changes the parent. insertAfter is true when the
                    // parent's LastChildId equals the context's UniqueId.
                    int idx = createReplaceVariantInfo.ContextSmartDocsSection.Index;
                    bool insertAfter = createReplaceVariantInfo.ParentSmartDocsSection.LastChildId == createReplaceVariantInfo.ContextSmartDocsSection.UniqueId;
                    // Removes the old context link from the parent. A false return aborts with
                    // status 249 before anything is inserted.
                    var isDeleted = RemoveWorkItemCore(createReplaceVariantInfo.ParentSmartDocsSection, createReplaceVariantInfo.ContextSmartDocsSection, false, true, false);

                    if (!isDeleted)
                    {
                        string errMsg = CONST_WI_LINK_DELETION_ERR_MSG;
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = errMsg, Status = 249 }, HttpStatusCode.InternalServerError);
                    }

                    // Delete propagation for the removed section runs after removal and before the
                    // variant is inserted.
                    CheckCreateReplacePropogationRule(createReplaceVariantInfo.ParentSmartDocsSection, createReplaceVariantInfo.ContextSmartDocsSection, RevPropagationType.Delete);

                    // The variant target is inserted as a live link. It carries -1 for both
                    // revision and update id rather than a pinned revision.
                    var wiInfoTobeInserted = new RevWorkItemInfo()
                    {
                        WorkItemId = variant.TargetWorkItem.WorkItemId,
                        WorkItemRev = -1,
                        WorkItemUpdateId = -1,
                        IsLive = true,
                    };

                    // Inserts the variant at the captured index. In the returned collection, as
                    // used below, element 0 is the parent and element 1 is the inserted section.
                    updatedParentSection = AddExistingWorkItemCore(createReplaceVariantInfo.ParentSmartDocsSection, new RevWorkItemInfo[] { wiInfoTobeInserted }, createReplaceVariantInfo.Columns, lastContextIndex: idx, wasContextLastChildOfParent: insertAfter);

                    if (updatedParentSection != null)
                    {
                        // Records the inserted work item in the package of the new section,
                        // passing the replaced section's work item info alongside it.
                        AddVariantRevWorkItemInfoToPackage(updatedParentSection[1].TagSection.WorkItemInfo, updatedParentSection[1].TagSection.PackageId, createReplaceVariantInfo.ContextSmartDocsSection.TagSection.WorkItemInfo);

                        CheckCreateReplacePropogationRule(updatedParentSection[0], updatedParentSection[1], RevPropagationType.Create);

                        var pagingUniqueId = createReplaceVariantInfo.PagingUniqueId;
                        RevSmartDocsPagingCache smartDocsPagingCache = null;
                        // The paging cache entry must still exist. If it does not, a plain
                        // Exception is thrown after the removal and insertion above have already
                        // run.
                        if (RedisHelper.KeyExist(pagingUniqueId))
                        {
                            smartDocsPagingCache = RedisHelper.Get<RevSmartDocsPagingCache>(pagingUniqueId);
                        }
                        else
                        {
                            throw new Exception("Paging Unique ID not found.");
                        }
                        //replace the child section with new items and
                        // invalidate the remaining items in the cache
                        if (updatedParentSection != null && updatedParentSection.Count > 1)
                        {
                            //for parent section, replace the smartDocSection object
                            var targetSection = smartDocsPagingCache.SmartDocsSections.Find(section => section.UniqueId == createReplaceVariantInfo.ParentSmartDocsSection.UniqueId);
                            // The cached parent is swapped for the replace-info parent at the same
                            // index, keeping its position in the list.
                            int indexToReplace = smartDocsPagingCache.SmartDocsSections.IndexOf(targetSection);
                            smartDocsPagingCache.SmartDocsSections.Remove(targetSection);
                            smartDocsPagingCache.SmartDocsSections.Insert(indexToReplace, createReplaceVariantInfo.ParentSmartDocsSection);

                            // Drops the replaced section from the cache. This covers the section
                            // whose Path equals the context path and every section whose
                            // ParentPath starts with that path.
                            var sectionsToRemove = smartDocsPagingCache.SmartDocsSections.FindAll(section => section.TagSection.WorkItemInfo.Path == createReplaceVariantInfo.ContextSmartDocsSection.TagSection.WorkItemInfo.Path || section.TagSection.WorkItemInfo.ParentPath.StartsWith(createReplaceVariantInfo.ContextSmartDocsSection.TagSection.WorkItemInfo.Path));
                            smartDocsPagingCache.SmartDocsSections.RemoveAll(section => sectionsToRemove.Contains(section));

                            // Appends every returned section except the parent at index 0. SortEx
                            // is then applied to the whole list, since the new items were added at
                            // the end.
                            smartDocsPagingCache.SmartDocsSections.AddRange(updatedParentSection.GetRange(1, updatedParentSection.Count - 1));

                            smartDocsPagingCache.SmartDocsSections.SortEx();

                            // Writes the cache back under the same key with a three-hour expiry.
                            RedisHelper.Set<RevSmartDocsPagingCache>(pagingUniqueId, smartDocsPagingCache, TimeSpan.FromHours(3));
                        }

                        updatedSection.Add(updatedParentSection);
                    }
                    else
                    {
                        string errMsg = CONST_WI_ADD_EXISTING_ERR_MSG;
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = errMsg, Status = 249 }, HttpStatusCode.InternalServerError);
                    }
                }
                // Wraps each updated parent collection in a SmartDocsResult. The list becomes the
                // Tag of the Success result.
                var updatedSectionResult = new List<SmartDocsResult>();
                foreach (var sectionCollection in updatedSection)
                {
                    SmartDocsResult smartDocsResult = new SmartDocsResult
                    {
                        SmartDocsSectionCollection = sectionCollection
                    };
                    updatedSectionResult.Add(smartDocsResult);
                }
                result = new OperationResult(OperationStatusTypes.Success, updatedSectionResult);
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                // Both catch blocks only close the log scope and rethrow. Changes already made for
                // earlier variants in the loop stay in place.
                DebugLogger.LogEnd("VariantManagementRepository", "CreateReplaceVariantCore");
                throw;
            }

            catch (Exception)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "CreateReplaceVariantCore");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "CreateReplaceVariantCore");
            return result;
        }

        /// <summary>
        /// Checks create/replace variant propagation rule
        /// </summary>
        /// <param name="parentSmartDocsSection">Parent Smart docs section</param>
        /// <param name="contexttSmartDocsSection">Contxt Smart docs section</param>         
        /// <param name="revPropagationType">Propogation Type</param>
        private void CheckCreateReplacePropogationRule(SmartDocsSection parentSmartDocsSection, SmartDocsSection contexttSmartDocsSection, RevPropagationType revPropagationType)
        {
            DebugLogger.LogStart("VariantManagementRepository", "CheckCreateReplacePropogationRule");

            // newobj is the context section's tag and parentRevObj is the parent's tag. The
            // package lookup uses the context section's package id.
            RevSmartSectionTag newobj = contexttSmartDocsSection.TagSection;
            RevSmartSectionTag parentRevObj = parentSmartDocsSection.TagSection;
            try
            {
                var packageVariants = GetPackageVariantsCore(contexttSmartDocsSection.TagSection.PackageId, true);

                switch (revPropagationType)
                {

                    case RevPropagationType.Create:
                        // Create propagation runs only when the parent link is not live or the
                        // parent is the package root.
                        if (!parentRevObj.WorkItemInfo.IsLive || parentRevObj.IsPackageRoot)
                        {
                            foreach (var vp in packageVariants)
                            {
                                var reviwi = newobj.WorkItemInfo;
                                // Only package variants whose PropagationType has both the Delete
                                // and Create flags set are propagated. A variant with only Create
                                // is skipped.
                                if ((vp.PropagationType & RevPropagationType.Delete) == RevPropagationType.Delete && (vp.PropagationType & RevPropagationType.Create) == RevPropagationType.Create)
                                {
                                    // The manager receives the variant's own PropagationType and
                                    // the context section's LinkType. PerformAdd applies the added
                                    // item under the parent path.
                                    var tempManager = new PropagationManager(mRevWiFieldsDetailMode, mPersistenceServer, vp.Id, reviwi, vp.PropagationType, parentRevObj.WorkItemInfo.Path, contexttSmartDocsSection.LinkType);
                                    tempManager.PerformAdd();
                                }
                            }
                        }
                        break;

                    case RevPropagationType.Delete:
                        // Delete propagation runs when the parent is not live, the context item is
                        // not live, or the context section is a root.
                        if (!parentRevObj.WorkItemInfo.IsLive || (!newobj.WorkItemInfo.IsLive) || newobj.IsRoot)
                        {


                            foreach (var vp in packageVariants)
                            {

                                if ((vp.PropagationType & RevPropagationType.Delete) == RevPropagationType.Delete && (vp.PropagationType & RevPropagationType.Create) == RevPropagationType.Create)
                                {
                                    // Unlike the Create case, this passes the requested Delete
                                    // type instead of the variant's flags, and no link type.
                                    var tempManager = new PropagationManager(mRevWiFieldsDetailMode, mPersistenceServer, vp.Id, newobj.WorkItemInfo, revPropagationType, parentRevObj.WorkItemInfo.Path, null);
                                    tempManager.PerformDelete();
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception)
            {
                // Exceptions are swallowed after logging. A propagation failure therefore does not
                // abort CreateReplaceVariantCore, which continues with the insertion.
                DebugLogger.LogEnd("VariantManagementRepository", "CheckCreateReplacePropogationRule");
            }

            DebugLogger.LogEnd("VariantManagementRepository", "CheckCreateReplacePropogationRule");
        }

        /// <summary>
        /// Check if variant exists
        /// </summary>
        /// <param name="workItemIds">Work Items</param>
        /// <param name="variantFetchLevel">Level of variant fetch</param>
        /// <returns>Operation result</returns>
        private OperationResult IsVariantExistsCore(List<int> workItemIds, VariantFetchLevel variantFetchLevel)
        {
            DebugLogger.LogStart("VariantManagementRepository", "IsVariantExistsCore");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);

            try
            {
                // Delegates the existence check for the given ids and fetch level to the variant
                // store.
                operationResult = mVariantMongoController.IsVariantExists(workItemIds, variantFetchLevel, Variant.COLLECTION_NAME);
            }
            catch (Exception exp)
            {
                // Unlike the other methods here, an exception is not rethrown. It is logged and
                // returned inside a Failed result, so callers must check OperationStatus.
                DebugLogger.LogDebug(exp);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, exp);
            }

            DebugLogger.LogEnd("VariantManagementRepository", "IsVariantExistsCore");

            return operationResult;
        }

        #endregion
    }
}
