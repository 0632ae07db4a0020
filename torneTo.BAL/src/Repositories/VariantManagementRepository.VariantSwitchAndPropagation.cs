/*
 * Switches one variant work item in a version package for another and keeps the package, its
 * variant list and a Redis paging cache in step. SwitchVariantCore removes the selected section
 * and inserts the target at the same slot. Around that it records Delete and Insert propagation
 * rules, updates PackageVariants through AddVariantRevWorkItemInfoToPackage and rewrites the
 * cached section list. PerformAddPropagation and PerformDeletePropagation reload the package on
 * each call and recurse over a work item's child links one awaited child at a time; they rewrite
 * items, links and shared steps through RevModelController, and the add path also writes
 * PropagationInfo records. The other methods list a section's links, refresh package entries to
 * the latest work item revisions, and nest a flat section list under its first element. Each
 * package access builds a controller from the logged-in user and the collectionId setting of
 * mPersistenceServer.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Utility;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Entities.Variant_Management;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using torneTo.BAL.Models.VariantManagement;
using Integration.Mongo.RevisionLink;
using Integration.Mongo.Variant_Management;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;
using Newtonsoft.Json;

namespace torneTo.BAL.Repositories
{
    public partial class VariantManagementRepository : IContentModel, ISaveAsTemplateComponent, IVersionManagement,
        IRollback, IIndexableMongoMeta, ISyncToSourceControl
    {
        #region 'Private'

        /// <summary>
        /// Switches work items with a targeted work item according to various input.
        /// </summary>
        /// <param name="vpSmDto">Props containing package specification for a hierarchy.</param>
        /// <param name="targetWorkItemId">Target Work item ID whose revision will be switched.</param>
        /// <returns>As result type containing the switch variant hierarchy on the road to succeed.</returns>
        private OperationResult SwitchVariantCore(
            VersionPackageSmartDocsDTO[] vpSmDto,
            int targetWorkItemId
            )
        {
            DebugLogger.LogStart(nameof(VariantManagementRepository), nameof(SwitchVariantCore));

            // Starts as Warning and is replaced with Success only after every step has run. Each
            // failure branch below throws rather than returning this value, so callers see either
            // Success or an exception.
            var operationResult = new OperationResult(OperationStatusTypes.Warning);
            SmartDocsSectionCollection modifiedSmartDocsSections = null;

            try
            {
                // Only the first element of vpSmDto is read anywhere in this method. The slot
                // index and the last-child flag are captured before RemoveWorkItemCore runs. They
                // are handed to AddExistingWorkItemCore so the target takes the removed item's
                // place, for example index 3 of a parent whose LastChildId equals the context id.
                int indexOfSwitchElement = vpSmDto[0].ContextSmartDocsSection.Index;
                bool isLastElement = vpSmDto[0].ParentSmartDocsSection.LastChildId == vpSmDto[0].ContextSmartDocsSection.UniqueId;

                // Only the selected element is removed, keeping the indexes for the target that
                // takes its slot, and it is excluded from the package; if removal fails nothing
                // else has run yet, so the fault leaves the package untouched.
                if (!this.RemoveWorkItemCore(
                    vpSmDto[0].ParentSmartDocsSection,
                    vpSmDto[0].ContextSmartDocsSection,
                    adjustIndex: false,
                    excludeFromPackage: true))
                {
                    // Reported as HTTP 500 with detail status 248. The WebFaultException catch
                    // below only logs the end and rethrows it unchanged.
                    var details = $"Unable to remove selected workitem.";
                    throw new WebFaultException<ExceptionDetails>(
                        new ExceptionDetails { Details = details, Status = 248 },
                        System.Net.HttpStatusCode.InternalServerError);
                }

                // The Delete rule is recorded for the parent and the removed context section only
                // after removal succeeded, and before the target is inserted, so the Delete rule
                // always precedes the Insert rule.
                this.CheckCreateReplacePropogationRule(vpSmDto[0].ParentSmartDocsSection, vpSmDto[0].ContextSmartDocsSection, RevPropagationType.Delete);

                // Describes the target as the single item to add, with revision and update ID both
                // set to -1 and IsLive set to true. Only the work item ID comes from the caller.
                var targetVariant = new RevWorkItemInfo
                {
                    WorkItemId = targetWorkItemId,
                    WorkItemRev = -1,
                    WorkItemUpdateId = -1,
                    IsLive = true,
                };

                // The returned collection is used below with element 0 as the parent, matching the
                // parent argument of the earlier Delete rule, and element 1 as the inserted
                // section. Its TagSection supplies the package ID and work item info for the
                // variant update.
                modifiedSmartDocsSections = this.AddExistingWorkItemCore(
                                    vpSmDto[0].ParentSmartDocsSection,
                                    new RevWorkItemInfo[] { targetVariant },
                                    vpSmDto[0].Columns,
                                    null,
                                    indexOfSwitchElement,
                                    isLastElement,
                                    false);

                // By this point the selected item has already been removed and its Delete rule
                // recorded. This throw leaves those changes in place.
                if (modifiedSmartDocsSections == null)
                {
                    var details = $"Unable to add target workitem into selected hierarchy.";
                    throw new WebFaultException<ExceptionDetails>(
                        new ExceptionDetails { Details = details, Status = 248 },
                        System.Net.HttpStatusCode.InternalServerError);
                }

                // Passing the old context's work item info as variantToRemove makes the
                // switched-out entry leave PackageVariants and the target enter in the same
                // package update.
                this.AddVariantRevWorkItemInfoToPackage(
                    modifiedSmartDocsSections[1].TagSection.WorkItemInfo,
                    modifiedSmartDocsSections[1].TagSection.PackageId,
                    vpSmDto[0].ContextSmartDocsSection.TagSection.WorkItemInfo);

                // Mirrors the Delete rule call above, using the parent and inserted section from
                // the returned collection.
                this.CheckCreateReplacePropogationRule(modifiedSmartDocsSections[0], modifiedSmartDocsSections[1], RevPropagationType.Insert);
                
                // A switch comment is written for the target work item only when the caller
                // supplied a non-empty LinkComment.
                if (!string.IsNullOrEmpty(vpSmDto[0].LinkComment))
                {
                    this.AddSwitchVarinatComments(targetWorkItemId, vpSmDto[0].LinkComment, true);
                }

                // The paging cache entry must already exist under PagingUniqueId. If it is
                // missing, a plain Exception is thrown after the package changes above have
                // already been made.
                string key = vpSmDto[0].PagingUniqueId;
                RevSmartDocsPagingCache result = null;
                if (RedisHelper.KeyExist(key))
                {
                    result = RedisHelper.Get<RevSmartDocsPagingCache>(key);
                }
                else
                    throw new Exception($"Paging Unique ID is not found.");

                // A count above 1 means at least one section besides the parent was returned. Only
                // then is the cached list rewritten.
                if (modifiedSmartDocsSections != null && modifiedSmartDocsSections.Count > 1)
                {
                    // The cached copy of the parent is swapped for the caller's parent section
                    // object at the same list position, so the order of the cache is preserved.
                    var fetchedParent = result.SmartDocsSections.Find(section => section.UniqueId == vpSmDto[0].ParentSmartDocsSection.UniqueId);
                    var indexOfParent = result.SmartDocsSections.IndexOf(fetchedParent);
                    result.SmartDocsSections.Remove(fetchedParent);
                    result.SmartDocsSections.Insert(indexOfParent, vpSmDto[0].ParentSmartDocsSection);

                    // Drops the switched-out item and its whole subtree. For a context path A\B,
                    // this removes the section whose path is A\B and every section whose
                    // ParentPath begins with A\B, such as A\B or A\B\C.
                    var sectionsToRemove = result.SmartDocsSections.FindAll(section => (section.TagSection.WorkItemInfo.Path == vpSmDto[0].ContextSmartDocsSection.TagSection.WorkItemInfo.Path || section.TagSection.WorkItemInfo.ParentPath.StartsWith(vpSmDto[0].ContextSmartDocsSection.TagSection.WorkItemInfo.Path)));
                    result.SmartDocsSections.RemoveAll(section => sectionsToRemove.Contains(section));

                    // Starting at 1 skips the parent, which was already reinserted above. With 4
                    // returned sections, GetRange(1, 3) appends the inserted section and its three
                    // descendants' slots, that is, sections 1 to 3.
                    result.SmartDocsSections.AddRange(modifiedSmartDocsSections.GetRange(1, modifiedSmartDocsSections.Count - 1));
                    // After the additions the list is reordered with SortEx, then written back
                    // under the same key with a three-hour expiry.
                    result.SmartDocsSections.SortEx();

                    RedisHelper.Set(key, result, TimeSpan.FromHours(3));
                }

                // The result carries the whole returned collection, parent included, not just the
                // inserted sections.
                var opResult = new SmartDocsResult()
                {
                    SmartDocsSectionCollection = modifiedSmartDocsSections
                };

                operationResult = new OperationResult(OperationStatusTypes.Success, opResult);
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                // Both catch blocks only log the end and rethrow, so LogEnd is paired with
                // LogStart on every exit path.
                DebugLogger.LogEnd(nameof(VariantManagementRepository), nameof(SwitchVariantCore));
                throw;
            }
            catch (Exception)
            {
                DebugLogger.LogEnd(nameof(VariantManagementRepository), nameof(SwitchVariantCore));
                throw;
            }

            DebugLogger.LogEnd(nameof(VariantManagementRepository), nameof(SwitchVariantCore));
            return operationResult;
        }

        /// <summary>
        /// Adds variant work item information to variant package info.
        /// </summary>
        /// <param name="contextVariant">Work item information of targeted variant.</param>
        /// <param name="packageId">Version package info context for targeted variant.</param>
        private void AddVariantRevWorkItemInfoToPackage(
            RevWorkItemInfo contextVariant,
            string packageId,
            RevWorkItemInfo variantToRemove = null)
        {
            DebugLogger.LogStart(nameof(VariantManagementRepository), nameof(AddVariantRevWorkItemInfoToPackage));

            // The collection GUID is parsed from the collectionId server setting. Guid.Parse
            // throws if the setting is not a valid GUID, before any package is read.
            var revCtrl = new RevModelController(
                this.mPersistenceServer.TfsLoggedInUserInfo,
                Guid.Parse(this.mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()));

            // The package is looked up by its ID alone, with project and workspace passed as null.
            var result = revCtrl.GetVersionPackage(projectId: null, workspaceId: null, versionPackageId: packageId);

            // A failed status and a tag that is not a RevVersionPackage both throw before anything
            // is changed.
            if (result.OperationStatus != OperationStatusTypes.Success)
            {
                throw new Exception("Failed to get Version Package ID: " + packageId);
            }

            var package = result.Tag as RevVersionPackage;
            if (package == null)
            {
                throw new Exception("Unable to find Version Package with ID: " + packageId);
            }

            // Tracks whether the in-memory package differs from the stored one. Both the removal
            // and the addition below set it, and only then is UpdatePackage called.
            bool changed = false;

            // Variant info is fetched for the new variant's work item ID, not for the one being
            // removed. A failed status throws before the package is touched.
            var variantInfoResult = this.mVariantMongoController.GetVariantInfo(contextVariant.WorkItemId, Variant.COLLECTION_NAME);
            if (variantInfoResult.OperationStatus != OperationStatusTypes.Success)
            {
                throw new Exception(String.Format("Failed to get Variant Info for Work Item ID: {0}", contextVariant.WorkItemId));
            }

            if (variantToRemove != null)
            {
                // Matches by Path and removes only the first matching entry. If nothing matches,
                // the package is left as is and changed stays false.
                var fetchedVariant = package.PackageVariants.Find(info => info.WorkItem.Path == variantToRemove.Path);
                if (fetchedVariant != null)
                {
                    package.PackageVariants.Remove(fetchedVariant);
                    changed = true;
                }
            }

            // A null tag throws here. Any removal made above was only in memory, so it is
            // discarded because UpdatePackage has not run yet.
            var variantInfo = variantInfoResult.Tag as VariantCollection;
            if (variantInfo == null)
            {
                throw new Exception(String.Format("Unable to find Variant Info for Work Item ID: {0}", contextVariant.WorkItemId));
            }

            // The group for the new entry comes from the first target-variant entry if there is
            // one, otherwise from the first source-variant entry. For example, with no targets and
            // sources in group G, the new variant is added under G; with both lists empty, nothing
            // is added.
            if (variantInfo.TargetVariantCollection.Count > 0)
            {
                string contextVariantGroup = variantInfo.TargetVariantCollection[0].VariantGroup;
                package.PackageVariants.Add(new RevVariantInfo
                {
                    VariantGroup = contextVariantGroup,
                    WorkItem = contextVariant
                });
                changed = true;
            }
            else if (variantInfo.SourceVariantCollection.Count > 0)
            {
                string contextVariantGroup = variantInfo.SourceVariantCollection[0].VariantGroup;
                package.PackageVariants.Add(new RevVariantInfo
                {
                    VariantGroup = contextVariantGroup,
                    WorkItem = contextVariant
                });
                changed = true;
            }

            // With no matching variant to remove and both variant collections empty, no write is
            // made at all.
            if (changed)
            {
                revCtrl.UpdatePackage(package);
            }

            DebugLogger.LogEnd(nameof(VariantManagementRepository), nameof(AddVariantRevWorkItemInfoToPackage));
        }

        /// <summary>
        /// Performs Propagation sequentially for adding workitem and its children.
        /// </summary>
        /// <param name="packageId">Version package info context for targeted variant.</param>
        private async Task PerformAddPropagation(string packageId,
            string parentPath,
            RevWorkItemInfo contextRevWorkItemInfo,
            string linkType)
        {
            // Both controllers are built from the same user and collection. piCtrl is used only to
            // create the PropagationInfo records below.
            var revCtrl = new RevModelController(
                this.mPersistenceServer.TfsLoggedInUserInfo,
                Guid.Parse(this.mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()));

            var piCtrl = new PropagationInfoController(
                this.mPersistenceServer.TfsLoggedInUserInfo,
                Guid.Parse(this.mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()));

            // Blocks the calling thread for 500 ms with Wait, not await, before reading the
            // package. Every recursive call repeats this, so an item with three descendants adds 4
            // × 0.5 s = 2 s of waiting.
            Task.Delay(500).Wait();
            // The package is read again on each call rather than passed in by the caller.
            var result = revCtrl.GetVersionPackage(projectId: null, workspaceId: null, versionPackageId: packageId);

            if (result.OperationStatus != OperationStatusTypes.Success)
            {
                throw new Exception("Failed to get Version Package ID: " + packageId);
            }

            var package = result.Tag as RevVersionPackage;
            if (package == null)
            {
                throw new Exception("Unable to find Version Package with ID: " + packageId);
            }

            // The copy gets a fresh SharedStepsRevInfo list. Assigning it replaces only the copy's
            // reference, so the shared-steps entries added below never reach the list held by
            // contextRevWorkItemInfo.
            var replacementRevWorkItemInfo = new RevWorkItemInfo(contextRevWorkItemInfo);
            replacementRevWorkItemInfo.SharedStepsRevInfo = new List<RevSharedStepsInfo>();

            // change the context variant with the variant that is coming for replacement...

            if (package.PackageRoot.Path == parentPath)
            {
                // A parent equal to the package root turns the replacement into a top-level item
                // with an empty ParentPath. The empty-ParentPath check further down relies on
                // this.
                replacementRevWorkItemInfo.ParentPath = string.Empty;
            }
            else
            {
                replacementRevWorkItemInfo.ParentPath = parentPath;
                // this is a non cloneable variant...
                if (replacementRevWorkItemInfo.Type == null)
                {
                    // Only non-top-level copies get their Type filled from the context item, and
                    // only when the copy's Type is null.
                    replacementRevWorkItemInfo.Type = contextRevWorkItemInfo.Type;
                }
            }

            // because of parameter mutable list, there can be a chance a specific recommended WorkItem is not Live or doesn't exists...
            this.ChangeParentInfoIfLastLiveExists(package, package.RootItems, parentPath, replacementRevWorkItemInfo);

            // Finds the links that point to this item's path; whether any exist chooses between
            // the two branches below. The list is taken from the package as loaded at the start of
            // this call.
            var linkInfos = package.Items.FindAll(info => info.ToWorkItem.Path == replacementRevWorkItemInfo.Path);
            // replace if the workitem in path is linked to multiple workitems like shared steps, for the first time fetch the linked work item's info
            // then subsequently update the latest links
            RevLink linkInfo = null;
            // Resolved on the first non-Test Case link and then reused as the From item for every
            // later link.
            RevWorkItemInfo parentWorkItemInfo = null;
            // The linked type is the first link's From type unless that is Test Case, in which
            // case the second link's type is used, or the first again when there is only one link.
            // For links from [Test Case, X, X], the type is X.
            if (linkInfos.Count >= 1)
            {
                // linked workitem type should be same for all the links, except the nested tesecases...
                var linkedWorkItemType = linkInfos.First().FromWorkItem.Type != "Test Case" ? 
                    linkInfos.First().FromWorkItem.Type : 
                    (linkInfos.Count > 1 ? linkInfos[1] : linkInfos.First()).FromWorkItem.Type;

                // Test Case sources are excluded and IDs are made distinct, so an item linked
                // several times is fetched once.
                int[] linkedWorkItemIds = linkInfos.Where(info => info.FromWorkItem.Type != "Test Case").Select(info => info.FromWorkItem.WorkItemId).Distinct().ToArray();
                SmartDocsTemplateItemCollection fetchedTemplate = default;
                // The template lookup runs on a thread-pool task at the same time as the work item
                // fetch below. fetchedTemplate is read only after WaitAll joins that task.
                System.Threading.Tasks.Task templateTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    fetchedTemplate = this.GetTemplateItemsByType(package, linkedWorkItemType.ToString());
                });

                IServerElementBase[] linkedWorkItems = mPersistenceServer.ServerElements.Get(linkedWorkItemIds, true, true, true);

                // After the join, the null check covers only the template; the fetched work items
                // are not checked here.
                Task.WaitAll(templateTask);
                if (fetchedTemplate == null)
                {
                    throw new Exception($"Fatching template for work items of type, {linkedWorkItemType} failed.");
                }

                // Each fetched linked item is added to the package under the Locked workspace with
                // its current revision, update ID and iteration path. Its fields are chosen by the
                // template matching its type, and its SmartDocsIndex is taken from the context
                // item.
                foreach (IServerElement linkedWorkItem in linkedWorkItems)
                {
                    var templateInfo = fetchedTemplate.FirstOrDefault(info => info.wiType == linkedWorkItem.Type);
                    var newRevWorkItemInfo = new RevWorkItemInfo
                    {
                        WorkItemId = linkedWorkItem.Id,
                        WorkItemRev = linkedWorkItem.Rev,
                        WorkItemUpdateId = linkedWorkItem.UpdateId,
                        IsLive = true,
                        FieldValues = new RevWorkItemFieldValues { Fields = VariantManagementUtility.GetWorkItemFieldsToSave(mRevWiFieldsDetailMode, linkedWorkItem, templateInfo.displayProps) },
                        SmartDocsIndex = contextRevWorkItemInfo.SmartDocsIndex,
                        IterationPath = linkedWorkItem.IterationPath
                    };

                    revCtrl.AddWorkItemInfo(packageId, ReferenceName.Locked, newRevWorkItemInfo);
                    this.ChangeParentInfoIfLastLiveExists(package, package.RootItems, parentPath, newRevWorkItemInfo);
                }

                // With three non-Test Case links, indexes 0 and 1 each add a link and a
                // propagation record, then remove the old link and save the package. Index 2 also
                // adds the one shared-steps entry, saves the shared steps and continues, so its
                // old link stays.
                for (int index = 0; index < linkInfos.Count; index++)
                {
                    linkInfo = linkInfos[index];
                    if (linkInfo.FromWorkItem.Type != "Test Case")
                    {
                        if (parentWorkItemInfo == null)
                        {
                            // The parent is the first package link whose From item has the same
                            // work item ID but a different ParentPath from the context item's.
                            parentWorkItemInfo = package.Items.Find(info => info.FromWorkItem.WorkItemId == linkInfo.FromWorkItem.WorkItemId &&
                                info.FromWorkItem.ParentPath != contextRevWorkItemInfo.ParentPath).FromWorkItem;
                        }

                        // The From item of the link that shares the context item's ParentPath. It
                        // is recorded as the ToWorkItem being replaced in the propagation record.
                        RevWorkItemInfo updatedWorkItemInfo = package.Items.Find(info => 
                            info.FromWorkItem.WorkItemId == linkInfo.FromWorkItem.WorkItemId &&
                            info.FromWorkItem.ParentPath == contextRevWorkItemInfo.ParentPath).FromWorkItem;
                        // The new link runs from the resolved parent to the replacement and keeps
                        // the old link's type and iteration path, with no parameter values.
                        revCtrl.AddWorkItemLink(new RevLinkParam
                        {
                            ProjectId = string.Empty,
                            WorkspaceId = ReferenceName.Locked,
                            VersionPackageId = packageId,
                            FromWorkItemInfo = parentWorkItemInfo,
                            ToWorkitemInfo = replacementRevWorkItemInfo,
                            LinkType = linkInfo.LinkType,
                            IterationPath = linkInfo.IterationPath,
                            ParameterValues = new List<RevParameterValue>()
                        });
                        // Each rebuilt link gets an insert-link propagation record at
                        // version-package level for this package only. It names the old and the
                        // replacement To items.
                        piCtrl.Create(new List<PropagationInfo>
                        {
                            new PropagationInfo
                            {
                                ExceptionDetails = new List<PropagationExceptionInfo>
                                {
                                    new PropagationExceptionInfo
                                    {
                                        ProjectId = string.Empty,
                                        WorkspaceId = ReferenceName.Locked,
                                        VersionPackageId = packageId,
                                        FromWorkItem = parentWorkItemInfo,
                                        ExceptionType = PropagationExceptionInfo.EXCEPTION_TYPE_INSERT_LINK,
                                        RevisionNo = 0,
                                        LinkInfo = new PropagationExceptionLinkInfo
                                        {
                                            ToWorkItem = new PropagationExceptionWorkItemInfo(null, updatedWorkItemInfo),
                                            ReplacementToWorkItem = new PropagationExceptionWorkItemInfo(null, replacementRevWorkItemInfo),
                                            LinkType = linkInfo.LinkType,
                                            IterationPath = linkInfo.IterationPath,
                                        },
                                    },
                                },
                                Level = PropagationInfo.LEVEL_VERSION_PACKAGE,
                                TargetIds = new List<string> { packageId },
                                Type = PropagationInfo.TYPE_INSERT,
                                UserId = 0,
                                WorkitemId = parentWorkItemInfo.WorkItemId,
                            },
                        });

                        // True only at the last index of more than one link, so the replacement
                        // carries at most one shared-steps entry.
                        if (index != 0 && index == linkInfos.Count - 1)
                        {
                            RevWorkItemInfo sharedStepsRevWorkItemInfo = package.Items.Find(info =>
                                info.FromWorkItem.WorkItemId == linkInfo.FromWorkItem.WorkItemId &&
                                info.FromWorkItem.ParentPath == contextRevWorkItemInfo.ParentPath).FromWorkItem;

                            replacementRevWorkItemInfo.SharedStepsRevInfo.Add(new RevSharedStepsInfo(sharedStepsRevWorkItemInfo, linkInfo.FromWorkItem.SmartDocsSeqId));
                        }

                        // A single link also reaches the save. In that case the list passed is
                        // still empty, because the entry above needs index != 0.
                        if ((index != 0 && index == linkInfos.Count - 1) || linkInfos.Count == 1)
                        {
                            revCtrl.AddSharedStepsInfo(new RevSharedStepParam
                            {
                                ProjectId = string.Empty,
                                WorkspaceId = ReferenceName.Locked,
                                VersionPackageId = packageId,
                                TestCaseInfo = replacementRevWorkItemInfo,
                                SharedStepInfoList = replacementRevWorkItemInfo.SharedStepsRevInfo,
                            });

                            // Continue skips the removal below, so the last link, or the only
                            // link, stays in package.Items.
                            continue;
                        }
                    }

                    package.Items.Remove(linkInfo);
                    // Links whose From item is a Test Case always fall through to here. Each
                    // removal is saved immediately, once per iteration.
                    revCtrl.UpdateVersionPackage(package);
                }
            }
            else
            {
                // With no link pointing to the item, every outgoing link from the context path is
                // recreated with the replacement as its From item.
                foreach (RevLink linkToNext in package.Items.FindAll(info => info.FromWorkItem.Path == contextRevWorkItemInfo.Path))
                {
                    // Every recreated link uses the linkType argument, not the old link's type,
                    // and the context item's iteration path.
                    revCtrl.AddWorkItemLink(new RevLinkParam
                    {
                        ProjectId = string.Empty,
                        WorkspaceId = ReferenceName.Locked,
                        VersionPackageId = packageId,
                        FromWorkItemInfo = replacementRevWorkItemInfo,
                        ToWorkitemInfo = linkToNext.ToWorkItem,
                        LinkType = linkType,
                        IterationPath = contextRevWorkItemInfo.IterationPath,
                        ParameterValues = new List<RevParameterValue>()
                    });

                    // The propagation record names the replacement as From and the existing target
                    // as both the To item and the link's context.
                    piCtrl.Create(new List<PropagationInfo>
                    {
                        new PropagationInfo
                        {
                            ExceptionDetails = new List<PropagationExceptionInfo>
                            {
                                new PropagationExceptionInfo
                                {
                                    ProjectId = string.Empty,
                                    WorkspaceId = ReferenceName.Locked,
                                    VersionPackageId = packageId,
                                    FromWorkItem = replacementRevWorkItemInfo,
                                    ExceptionType = PropagationExceptionInfo.EXCEPTION_TYPE_INSERT_LINK,
                                    RevisionNo = 0,
                                    LinkInfo = new PropagationExceptionLinkInfo
                                    {
                                        ToWorkItem = new PropagationExceptionWorkItemInfo(null, linkToNext.ToWorkItem),
                                        ReplacementToWorkItem = new PropagationExceptionWorkItemInfo(null, replacementRevWorkItemInfo),
                                        LinkType = linkType,
                                        IterationPath = contextRevWorkItemInfo.IterationPath,
                                    },
                                },
                            },
                            Level = PropagationInfo.LEVEL_VERSION_PACKAGE,
                            TargetIds = new List<string> { packageId },
                            Type = PropagationInfo.TYPE_INSERT,
                            UserId = 0,
                            WorkitemId = replacementRevWorkItemInfo.WorkItemId,
                        },
                    });
                }

                // The replacement item is added only after its outgoing links are written.
                int addedRevWorkItemInfoId = revCtrl.AddWorkItemInfo(packageId, ReferenceName.Locked, replacementRevWorkItemInfo);

                // Parent info is adjusted again now that the item exists. The link info is then
                // aligned with the same parentPath and linkType.
                this.ChangeParentInfoIfLastLiveExists(package, package.RootItems, parentPath, replacementRevWorkItemInfo);
                this.UpdateLinkInfoAsPerContext(package, parentPath, replacementRevWorkItemInfo, linkType);

                // For non-Test Case items siblings under the old parent path move to the
                // replacement's parent path; a new top-level item also resets the package's
                // context fields from its type template.
                if (replacementRevWorkItemInfo.Type != "Test Case")
                {
                    package.Items.ConvertAll(link => link.ToWorkItem).FindAll(info => info.ParentPath == contextRevWorkItemInfo.ParentPath)
                        .ForEach(info => info.ParentPath = replacementRevWorkItemInfo.ParentPath);

                    if (string.IsNullOrEmpty(replacementRevWorkItemInfo.ParentPath))
                    {
                        package.FieldSelectionDetail.ContextFields = this.GetTemplateItemsByType(package, replacementRevWorkItemInfo.Type).First().displayProps;
                    }
                }
                // One save covers the sibling ParentPath moves and the ContextFields reset, which
                // were made only in memory.
                revCtrl.UpdateVersionPackage(package);

                // The Mongo variant record is swapped from the context ID to the replacement. A
                // false result throws after the package has already been saved.
                bool success = await this.mVariantMongoController.UpdateContextWorkItemIdOnSwitch(this.mPersistenceServer.TfsLoggedInUserInfo,
                    variantToDelete: contextRevWorkItemInfo.WorkItemId, rplacementVariantInfo: replacementRevWorkItemInfo);
                if (!success)
                {
                    throw new Exception($"Unable to update compared variant's ID on a MongoDB collection of variants, {Variant.COLLECTION_NAME}.");
                }
            }

            // fetch the child work items of context work item, and update the info for it's disparity with replacement work item...
            var loadResult = revCtrl.LoadPackageChildItems(packageId, contextRevWorkItemInfo.Path, 0);
            // Children are loaded by the context item's path with 0 as the last argument. A failed
            // status stops the recursion with an exception.
            if (loadResult.OperationStatus != OperationStatusTypes.Success)
            {
                throw new Exception($"Failed to load children of the Revision Link Workitem having Path: {contextRevWorkItemInfo.Path}");
            }

            // A null tag or null ChildRelations leaves the path list empty, so the loop below does
            // nothing and the recursion ends at this item.
            var children = (loadResult.Tag as RevChildrenRelationsInfo)?.ChildRelations;

            var childrenPaths = new List<string>();
            children?.ForEach(child => childrenPaths.Add(child.ChildItemPath));

            // Children are processed one at a time. Each awaited call finishes its whole subtree,
            // including its own 500 ms delays, before the next child starts.
            foreach (var childPath in childrenPaths)
            {
                int numOfParentSplits = contextRevWorkItemInfo.Path.Split('\\').Length - 1;

                string newPath = string.Empty;
                if (numOfParentSplits > 0)
                {
                    var parts = childPath.Split('\\');

                    for (int partIndex = 0; partIndex <= numOfParentSplits; partIndex++)
                    {
                        parts[partIndex] = replacementRevWorkItemInfo.Path.Split('\\')[partIndex];
                    }

                    newPath = String.Join("\\", parts);
                }
                else
                {
                    newPath = replacementRevWorkItemInfo.Path + childPath;
                }

                // The child's parent path stays empty when the context item is top-level, and is
                // otherwise the replacement's path. The child's info comes from the first link in
                // this call's package that points to the child path.
                await this.PerformAddPropagation(packageId, contextRevWorkItemInfo.ParentPath == string.Empty ? string.Empty :
                    replacementRevWorkItemInfo.Path, package.Items.FirstOrDefault(info => info.ToWorkItem.Path == childPath).ToWorkItem, ReferenceName.LinkTypeForwardShort);
            }
        }
        
        /// <summary>
        /// Performs Propagation sequentially employing recursion for deleting workitem and its children.
        /// </summary>
        /// <param name="packageId">Version package info context for targeted variant.</param>
        private async Task PerformDeletePropagation(string packageId,
            string parentPath,
            RevWorkItemInfo contextRevWorkItemInfo)
        {
            // Only the revision controller is built here, because the delete path writes no
            // propagation records.
            var revCtrl = new RevModelController(
                this.mPersistenceServer.TfsLoggedInUserInfo,
                Guid.Parse(this.mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()));

            // The same 500 ms blocking wait runs before each reload of the package, once per
            // recursive call.
            Task.Delay(500).Wait();
            var result = revCtrl.GetVersionPackage(projectId: null, workspaceId: null, versionPackageId: packageId);

            if (result.OperationStatus != OperationStatusTypes.Success)
            {
                throw new Exception("Failed to get Version Package ID: " + packageId);
            }

            var package = result.Tag as RevVersionPackage;
            if (package == null)
            {
                throw new Exception("Unable to find Version Package with ID: " + packageId);
            }

            // Unlike the add path, the copy keeps its shared-steps list. RemoveSharedStepsInfo
            // therefore receives whatever list the copy carries over from the context item.
            var replacementRevWorkItemInfo = new RevWorkItemInfo(contextRevWorkItemInfo);

            // change the context variant with the variant that is coming for replacement...

            if (package.PackageRoot.Path == parentPath)
            {
                // A parent equal to the package root gives an empty ParentPath, the same top-level
                // rule used in the add path.
                replacementRevWorkItemInfo.ParentPath = string.Empty;
            }
            else
            {
                replacementRevWorkItemInfo.ParentPath = parentPath;
            }

            // because of parameter mutable list, there can be a chance a specific recommended WorkItem is not Live or doesn't exists...
            this.ChangeParentInfoIfLastLiveExists(package, package.RootItems, parentPath, replacementRevWorkItemInfo);

            // Shared steps are removed only when the context item is a Test Case.
            if (contextRevWorkItemInfo.Type == "Test Case")
            {
                revCtrl.RemoveSharedStepsInfo(new RevSharedStepParam
                {
                    ProjectId = string.Empty,
                    WorkspaceId = ReferenceName.Locked,
                    VersionPackageId = packageId,
                    TestCaseInfo = replacementRevWorkItemInfo,
                    SharedStepInfoList = replacementRevWorkItemInfo.SharedStepsRevInfo,
                });
            }

            // The item is removed first. The parent-info adjustment that follows runs against the
            // package as loaded at the start of this call.
            revCtrl.RemoveWorkItemInfo(packageId, ReferenceName.Locked, replacementRevWorkItemInfo);

            this.ChangeParentInfoIfLastLiveExists(package, package.RootItems, parentPath, replacementRevWorkItemInfo);

            // Matches on WorkItemId rather than path, so every link pointing to that work item is
            // removed, including links under other parents. Each removal passes the link's own
            // type, iteration path and parameters.
            foreach (RevLink linkToPrevious in package.Items.FindAll(info => info.ToWorkItem.WorkItemId == contextRevWorkItemInfo.WorkItemId))
            {
                revCtrl.RemoveWorkItemLink(new RevLinkParam
                {
                    ProjectId = string.Empty,
                    WorkspaceId = ReferenceName.Locked,
                    VersionPackageId = packageId,
                    FromWorkItemInfo = linkToPrevious.FromWorkItem,
                    ToWorkitemInfo = linkToPrevious.ToWorkItem,
                    LinkType = linkToPrevious.LinkType,
                    IterationPath = linkToPrevious.IterationPath,
                    ParameterValues = linkToPrevious.ParameterValues
                });
            }

            // fetch the child work items of context work item, and update the info for it's disparity with replacement work item...
            var loadResult = revCtrl.LoadPackageChildItems(packageId, contextRevWorkItemInfo.Path, 0);
            if (loadResult.OperationStatus != OperationStatusTypes.Success)
            {
                throw new Exception($"Failed to load children of the Revision Link Workitem having Path: {contextRevWorkItemInfo.Path}");
            }

            var children = (loadResult.Tag as RevChildrenRelationsInfo)?.ChildRelations;

            var childrenPaths = new List<string>();
            // Only child relations with the forward link type are followed; children joined by any
            // other link type are not visited.
            var childrenRelation = children?.FindAll(child => child.ChildLinkType == ReferenceName.LinkTypeForward);
            if (childrenRelation != null)
            {
                childrenRelation.ForEach(child => childrenPaths.Add(child.ChildItemPath));
            }

            foreach (var childPath in childrenPaths)
            {
                int numOfParentSplits = contextRevWorkItemInfo.Path.Split('\\').Length - 1;

                string newPath = numOfParentSplits > 0 ? (string.Join("/", childPath.Split('\\').Skip(numOfParentSplits).Take(numOfParentSplits)).Trim('/')) : "";

                // Each forward child is passed to PerformAddPropagation, not back to this method.
                // Its parent path is empty when the context item is top-level and the
                // replacement's path otherwise.
                await this.PerformAddPropagation(packageId, contextRevWorkItemInfo.ParentPath == string.Empty ? string.Empty :
                    replacementRevWorkItemInfo.Path, package.Items.FirstOrDefault(info => info.ToWorkItem.Path == childPath).ToWorkItem, ReferenceName.LinkTypeForwardShort);
            }
        }

        /// <summary>
        /// Gets the links of the context workitem path in a SmartDocs structured package.
        /// </summary>
        /// <param name="contextSmartDocsSection">Section of the context workitem.</param>
        /// <returns>Result of links in context of the packge.</returns>
        private RevLinksDTO GetLinkedWorkItemsInPackageCore(
            SmartDocsSection contextSmartDocsSection)
        {
            // The list is created before the try, so a package with no matching links still
            // returns an empty list rather than null.
            var retLinksDto = new RevLinksDTO
            {
                LinkedWorkItems = new List<Tuple<RevWorkItemInfo, string>>()
            };
            // Logged under a literal name that differs from the method's own name.
            DebugLogger.LogStart(nameof(VariantManagementRepository), "GetLinkedWorkItemsInPackage");

            try
            {
                RevSmartSectionTag contextSectionTag = contextSmartDocsSection.TagSection;
                // A section without a tag cannot identify its package, so this throws before any
                // lookup.
                if (contextSectionTag == null)
                {
                    throw new Exception("Context section tag not found.");
                }

                var revCtrl = new RevModelController(
                    this.mPersistenceServer.TfsLoggedInUserInfo,
                    Guid.Parse(this.mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()));

                var result = revCtrl.GetVersionPackage(projectId: null, workspaceId: null, versionPackageId: contextSectionTag.PackageId);

                if (result.OperationStatus != OperationStatusTypes.Success)
                {
                    throw new Exception("Failed to get Version Package ID: " + contextSectionTag.PackageId);
                }

                var package = result.Tag as RevVersionPackage;
                if (package == null)
                {
                    throw new Exception("Unable to find Version Package with ID: " + contextSectionTag.PackageId);
                }

                // For the package root, each root item is returned with an empty link type. For
                // any other item, each link from GetLinksTo contributes its ToWorkItem and
                // LinkType.
                if (contextSectionTag.WorkItemInfo.Path == package.PackageRoot.Path)
                {
                    var rootLinks = new List<Tuple<RevWorkItemInfo, string>>();

                    package.RootItems.ForEach(info => rootLinks.Add(new Tuple<RevWorkItemInfo, string>(info, string.Empty)));

                    retLinksDto.LinkedWorkItems.AddRange(rootLinks);
                }
                else
                {
                    package.GetLinksTo(contextSectionTag.WorkItemInfo).ToList().ForEach(link => retLinksDto.LinkedWorkItems.Add(new Tuple<RevWorkItemInfo, string>(link.ToWorkItem, link.LinkType)));
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown. LogEnd runs only on the success path.
                DebugLogger.LogError(ex);
                throw;
            }

            DebugLogger.LogEnd(nameof(VariantManagementRepository), "GetLinkedWorkItemsInPackage");
            return retLinksDto;
        }

        /// <summary>
        /// Refreshes the connected packages for one or more work items.
        /// <para>
        /// Updates the package's work item info to the latest revision and fills the column data of the refreshed sections.
        /// </para>
        /// </summary>
        /// <returns>The updated model of SmartDocsSectionCollection.</returns>
        private SmartDocsSectionCollection RefreshPackageModelCore(
            SmartDocsSectionCollection contextSmartDocsSectionCollection,
            SmartDocDisplayPropsCollection columnsList)
        {
            DebugLogger.LogStart(nameof(VariantManagementRepository), nameof(RefreshPackageModelCore));

            SmartDocsSection updatedSection = null;
            var modifiedSmartDocsSectionCollection = new SmartDocsSectionCollection();

            try
            {
                // IDs follow section order. Test Case sections also fill two parallel lists, one
                // ID and one -1 each; sections 10 (not a Test Case), 20 and 30 (Test Cases) give
                // [20, 30] and [-1, -1].
                var workItemIds = contextSmartDocsSectionCollection.Select(x => x.Id).ToArray();
                var TCworkItemIds = new List<int>();
                var TCRevisionIds = new List<int>();
                foreach (SmartDocsSection smartDocsSection in contextSmartDocsSectionCollection)
                {
                    if (smartDocsSection.Type == "Test Case")
                    {
                        TCworkItemIds.Add(smartDocsSection.Id);
                        TCRevisionIds.Add(-1);
                    }
                }
                
                // Both fetches complete before the count check, which compares only lengths and
                // not which IDs came back.
                IServerElementBase[] workItems = this.mPersistenceServer.ServerElements.Get(workItemIds, true, true, true);
                TestCaseDetailedCollection testCaseDetailedDetail = this.mPersistenceServer.ServerElements.GetTestCaseCollection(TCworkItemIds, TCRevisionIds);
                if (workItemIds.Length != workItems.Length)
                {
                    throw new Exception("Failed to get one or more workItem(s).");
                }


                var revCtrl = new RevModelController(
                    this.mPersistenceServer.TfsLoggedInUserInfo,
                    Guid.Parse(this.mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()));

                // The package ID comes from the first section only, and every section in the
                // collection is applied to that one package.
                string versionPackageId = contextSmartDocsSectionCollection[0].TagSection.PackageId;
                var result = revCtrl.GetVersionPackage(projectId: null, workspaceId: null, versionPackageId: versionPackageId);

                if (result.OperationStatus != OperationStatusTypes.Success)
                {
                    throw new Exception("Failed to get Version Package ID: " + versionPackageId);
                }

                var package = result.Tag as RevVersionPackage;
                if (package == null)
                {
                    throw new Exception("Unable to find Version Package with ID: " + versionPackageId);
                }

                // A locked package throws before any section or package entry is changed.
                if (package.Locked)
                {
                    throw new Exception("Package with ID: " + versionPackageId + " is locked.");
                }

                // The checks run per section in order: tag, live state, then work item. A throw on
                // a later section leaves earlier caller sections already updated, while the
                // package itself is not saved.
                foreach (var contextSmartDocsSection in contextSmartDocsSectionCollection)
                {
                    RevSmartSectionTag contextSectionTag = contextSmartDocsSection.TagSection;
                    var workItem = (IServerElement) workItems.FirstOrDefault(x => x.Id == contextSmartDocsSection.Id);
                    TestCaseDetailedInfo workItemTestCaseDetailed = null;
                    if (testCaseDetailedDetail != null && testCaseDetailedDetail.Count > 0)
                    {
                        workItemTestCaseDetailed = testCaseDetailedDetail.Find(x => x.TestCaseID == contextSmartDocsSection.Id);
                    }
                    if (contextSectionTag == null)
                    {
                        throw new Exception("Context section tag not found for workitem: " + contextSmartDocsSection.Id);
                    }

                    if (!contextSectionTag.WorkItemInfo.IsLive)
                    {
                        throw new Exception("Refresh package cannot be called for Locked Work Item.");
                    }


                    if (workItem == null)
                    {
                        throw new Exception("Failed to get workItem id: " + contextSmartDocsSection.Id);
                    }

                    // Refreshed before its fields are read, so the new info reflects the current
                    // revision.
                    workItem.Refresh();

                    // The section's template display props decide which fields are stored. Test
                    // Case detail is passed when one was found for this ID.
                    SmartDocsTemplateItem template = contextSmartDocsSection.SectionHierarchy;
                    // ParentPath and SmartDocsIndex are carried over from the old info, while
                    // type, revision and update ID come from the refreshed work item.
                    var newRevWorkItemInfo = new RevWorkItemInfo
                    {
                        WorkItemId = workItem.Id,
                        Type = workItem.Type,
                        WorkItemRev = workItem.Rev,
                        WorkItemUpdateId = workItem.UpdateId,
                        IsLive = true,
                        FieldValues = new RevWorkItemFieldValues
                            {
                                 Fields = VariantManagementUtility.GetWorkItemFieldsToSave(this.mRevWiFieldsDetailMode, workItem, template.displayProps, workItemTestCaseDetailed)
                            },
                        ParentPath = contextSectionTag.WorkItemInfo.ParentPath,
                        SmartDocsIndex = contextSectionTag.WorkItemInfo.SmartDocsIndex,
                    };

                    // A package-root section replaces PackageRoot outright and skips the link
                    // rewiring below.
                    if (contextSectionTag.IsPackageRoot)
                    {
                        package.PackageRoot = newRevWorkItemInfo;
                    }
                    else
                    {
                        RevWorkItemInfo fetchedParent = null;

                        // Root items are found by the old path and replaced at the same index, so
                        // the order of RootItems is kept.
                        if (contextSectionTag.IsRoot)
                        {
                            fetchedParent = package.RootItems.Find(info => info.Path == contextSectionTag.WorkItemInfo.Path);

                            if (fetchedParent != null)
                            {
                                var indexOfParent = package.RootItems.IndexOf(fetchedParent);
                                package.RootItems[indexOfParent] = newRevWorkItemInfo;
                            }
                        }

                        // Links are rewired for non-root items, and for root items only if they
                        // were found. Links from the old info get the new From, and links pointing
                        // to the old path get the new To.
                        if (!contextSectionTag.IsRoot || (contextSectionTag.IsRoot && fetchedParent != null))
                        {
                            package.GetLinksTo(contextSectionTag.WorkItemInfo).ToList().ForEach(link => link.FromWorkItem = newRevWorkItemInfo);
                            package.Items.Where(x => x.ToWorkItem.Path == contextSectionTag.WorkItemInfo.Path).ToList().ForEach(link => link.ToWorkItem = newRevWorkItemInfo);
                        }
                    }
                    // The caller's section object is modified directly, so the input collection
                    // reflects the new info, revision and update ID.
                    updatedSection = contextSmartDocsSection;
                    updatedSection.TagSection.WorkItemInfo = newRevWorkItemInfo;
                    updatedSection.RevisionId = newRevWorkItemInfo.WorkItemRev;
                    updatedSection.UpdateId = newRevWorkItemInfo.WorkItemUpdateId;
                    modifiedSmartDocsSectionCollection.Add(updatedSection);
                }

                // A single save after the loop writes all section changes through
                // VariantManagementPersistence.
                this.mPersistenceServer.VariantManagementPersistence.UpdatePackage(package);
                List<IServerElement> allWorkitems = workItems.Cast<IServerElement>().ToList();
                // Column data is filled only when sections, work items and columns are all
                // non-empty. The collection is passed by ref.
                if (modifiedSmartDocsSectionCollection != null && modifiedSmartDocsSectionCollection.Count > 0 && allWorkitems.Count > 0 && columnsList != null && columnsList.Count > 0)
                { 
                    SetColumnsDataInSmartDocsSections(
                        ref modifiedSmartDocsSectionCollection,
                        allWorkitems,
                        testCaseDetailedDetail,
                        null,
                        null,
                        "",
                        0.00f,
                        columnsList);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, the end is logged, and the exception is rethrown.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd(nameof(VariantManagementRepository), nameof(RefreshPackageModelCore));
                throw;
            }

            DebugLogger.LogEnd(nameof(VariantManagementRepository), nameof(RefreshPackageModelCore));

            return modifiedSmartDocsSectionCollection;
        }

        /// <summary>
        /// Sets the childrens in smartdoc sections by parent id.
        /// </summary>
        /// <param name="smartDocsSections">The smart docs sections.</param>
        /// <returns></returns>
        private SmartDocsSectionCollection SetChildrensInSmartDocsSectionByParentId(SmartDocsSectionCollection smartDocsSections)
        {
            DebugLogger.LogStart(nameof(VariantManagementRepository), nameof(SetChildrensInSmartDocsSectionByParentId));
            // Null or empty input returns this empty collection.
            var updatedSmartDocsSection = new SmartDocsSectionCollection();
            try
            {
                if (smartDocsSections != null && smartDocsSections.Count > 0)
                {
                    // The first section is moved out of the caller's collection, so the input is
                    // changed as a side effect.
                    updatedSmartDocsSection.Add(smartDocsSections[0]);
                    smartDocsSections.Remove(smartDocsSections[0]);
                    if (smartDocsSections.Count > 0)
                    {
                        // Children are built from the remaining sections using the ParentId of the
                        // new first element. For [P, C1, C2], the result is [P] with children
                        // built from [C1, C2] using C1's ParentId.
                        updatedSmartDocsSection[0].Childrens = SetChildrenInSmartDocsSectionByParentIdRecursively(smartDocsSections, smartDocsSections[0].ParentId);
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                throw;
            }
            DebugLogger.LogEnd(nameof(VariantManagementRepository), nameof(SetChildrensInSmartDocsSectionByParentId));
            return updatedSmartDocsSection;
        }
        #endregion
    }
}
