/*
 * Holds the private core steps that remove a work item section from a version package, break its
 * link, and lock or unlock a whole package. Remove and break follow one path: they check both
 * section tags, load the package through a RevModelController built from the "collectionId"
 * setting, and strip the links that CollectLinksToRemove gathers for every link into the context
 * item. They then either drop the item from RootItems or remove its parent link, close the gap in
 * SmartDocsIndex among its siblings, persist with UpdatePackage, maybe call
 * PerformDeletePropagation, and decrement the parent's ChildCount. Lock stamps update ids on live
 * infos, locks every root item and clears PackageRoot.IsLive; unlock flips both flags back. Each
 * method logs its start and end, and on failure logs the exception and rethrows it.
 */
using torneTo.BAL.Models.SmartDocs;
using torneTo.BAL.Models.VariantManagement;
using torneTo.Web.Common;
using torneTo.Web.Common.Utility;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using Integration.Mongo;
using Integration.Mongo.RevisionLink;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using HtmlAgilityPack;
using Aspose.Words;
using System.Security.Claims;
using System.Drawing.Printing;
using Newtonsoft.Json;
using GemBox.Document.Tables;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// This class manages Variant Management related core repository functions.
    /// </summary>
    public partial class VariantManagementRepository : IContentModel, ISaveAsTemplateComponent, IVersionManagement, IRollback, IIndexableMongoMeta, ISyncToSourceControl
    {
        #region Core Remove operations
        /// <summary>
        /// Removes the context section from its version package under the parent section.
        /// adjustIndex controls renumbering of later siblings, excludeFromPackage controls marking
        /// the item as excluded when both items are live, and firePropagationEvent asks for delete
        /// propagation when either item is not live. Every failure throws, and both branches set
        /// the result to true, so any call that returns gives true.
        /// </summary>
        private bool RemoveWorkItemCore(SmartDocsSection parentSmartDocsSection, SmartDocsSection contextSmartDocsSection, bool adjustIndex = true, bool excludeFromPackage = true, bool firePropagationEvent = false)
        {
            DebugLogger.LogStart("VariantManagementRepository", "RemoveWorkItemCore");
            // Stays false until one of the two removal branches completes; an exception skips the
            // return entirely.
            bool operationSuccessful = false;
            try
            {
                // Reused for every backend call below; each result is checked right after the call
                // that produced it.
                OperationResult operationResult = null;

                // Both tags are required because the parent's WorkItemInfo and the context's
                // WorkItemInfo, PackageId and IsRoot drive every later step.
                RevSmartSectionTag parentSectionTag = parentSmartDocsSection.TagSection;
                if (parentSectionTag == null)
                {
                    throw new System.Exception(string.Format("Unable to find Parent SmartDocs Section Tag with ID: {0}", parentSmartDocsSection.Id));
                }

                RevSmartSectionTag contextSectionTag = contextSmartDocsSection.TagSection;
                if (contextSectionTag == null)
                {
                    throw new System.Exception(string.Format("Unable to find Context SmartDocs Section Tag with ID: {0}", contextSmartDocsSection.Id));
                }

                // Live flags are read once, before any package change, and are used both for the
                // exclusion check and for the propagation condition at the end.
                bool parentIsLive = parentSectionTag.WorkItemInfo.IsLive;
                bool contextIsLive = contextSectionTag.WorkItemInfo.IsLive;

                //Get the versionPackage of the current context section.
                RevModelController revModelController = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()), "", "", "", "");

                // The package is loaded by the context tag's PackageId, so the context section
                // decides which package is edited even if the parent belongs elsewhere.
                operationResult = revModelController.GetVersionPackage(null, null, contextSectionTag.PackageId);
                if (operationResult.OperationStatus != OperationStatusTypes.Success)
                {
                    throw new System.Exception("Failed to get Version Package ID: " + contextSectionTag.PackageId);
                }

                // A successful status with a Tag that is not a RevVersionPackage is treated as not
                // found.
                RevVersionPackage versionPackage = operationResult.Tag as RevVersionPackage;
                if (versionPackage == null)
                {
                    throw new System.Exception("Unable to find Version Package with ID: " + contextSectionTag.PackageId);
                }


                // Exclusion applies only when both parent and context are live, and only if a
                // matching link is found first; otherwise nothing is excluded.
                if (excludeFromPackage)
                {
                    if (parentIsLive && contextIsLive)
                    {
                        // Scans the links GetLinksTo returns for the parent's info for one whose
                        // target is the context item and whose LinkType equals the section's link
                        // type; the loop stops at the first match.
                        RevLink[] revLinks = versionPackage.GetLinksTo(parentSectionTag.WorkItemInfo);
                        bool found = false;
                        for (int linkIter = 0; linkIter < revLinks.Length; linkIter++)
                        {
                            RevLink link = revLinks[linkIter];
                            if (link.ToWorkItem == contextSectionTag.WorkItemInfo &&
                                link.LinkType == contextSmartDocsSection.LinkType)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found)
                        {
                            // Marks the context item as excluded in the package object; this runs
                            // before any link removal below.
                            versionPackage.AddExcludedWorkItem(contextSectionTag.WorkItemInfo);
                        }
                    }
                }

                // Gathers, for each link GetLinksTo returns for the context item, the link ids
                // CollectLinksToRemove yields, into one flat list that may hold ids from several
                // starting links.
                List<string> linksToRemoveList = new List<string>();
                versionPackage
                    .GetLinksTo(contextSectionTag.WorkItemInfo)
                    .ToList()
                    .ForEach(link =>
                    {
                        linksToRemoveList.AddRange(VariantManagementUtility.CollectLinksToRemove(versionPackage, link, null));
                    });

                // An empty list skips the removal call entirely, so items without dependent links
                // go straight to the root/child handling.
                if (linksToRemoveList.Count > 0)
                {
                    // Don't do any validation here
                    // Remove the links from our package
                    operationResult = VariantManagementUtility.RemoveLinksFromPackage(versionPackage, linksToRemoveList, mPersistenceServer);
                    if (operationResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        throw new System.Exception("Failed to remove links.");
                    }
                }

                // If it's root item in package, remove it from our package and also fix 'Index' values
                if (contextSectionTag.IsRoot)
                {
                    // Keeps every root entry except ones equal to the context item's info, so
                    // duplicate equal entries are all removed.
                    versionPackage.RootItems = versionPackage.RootItems.Where(link => !link.Equals(contextSectionTag.WorkItemInfo)).ToList();

                    // Persists the shortened root list before renumbering; if this fails the
                    // indexes are left as they were.
                    operationResult = mPersistenceServer.VariantManagementPersistence.UpdatePackage(versionPackage);
                    if (operationResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        throw new System.Exception("Failed to update Version Package ID: " + contextSectionTag.PackageId);
                    }

                    // Index repair runs only with adjustIndex and a positive index; an item at
                    // index 0 or below leaves its siblings' numbering untouched.
                    if (adjustIndex)
                    {
                        if (contextSectionTag.WorkItemInfo.SmartDocsIndex > 0)
                        {
                            // Fix indexes of WIs, which were placed above our deleted WI
                            versionPackage
                                .RootItems
                                .ForEach(info =>
                                {
                                    // Shifts later roots down by one to close the gap, e.g. roots
                                    // at 1,2,3,4 with 2 removed become 1,2,3; root 1 is unchanged.
                                    if (info.SmartDocsIndex > contextSectionTag.WorkItemInfo.SmartDocsIndex)
                                    {
                                        info.SmartDocsIndex--;
                                    }
                                });

                            // Update the index of work item in package
                            operationResult = mPersistenceServer.VariantManagementPersistence.UpdatePackage(versionPackage);
                            if (operationResult.OperationStatus != OperationStatusTypes.Success)
                            {
                                throw new System.Exception("Failed to update indexes.");
                            }
                        }
                    }

                    // Reached only after every persist call in the root branch has succeeded.
                    operationSuccessful = true;
                }
                else
                {
                    // Remove link from package
                    RevLink parentLink = versionPackage
                        .Items
                        .ToList()
                        .Find(link => link.FromWorkItem.Path == parentSectionTag.WorkItemInfo.Path &&
                            link.ToWorkItem.Path == contextSectionTag.WorkItemInfo.Path);

                    // For a non-root item the parent link is matched by the Path of both ends, not
                    // by link type, and the first match is used.
                    if (parentLink == null)
                    {
                        throw new System.Exception("Failed to find link between Parent & Root WI in package.");
                    }

                    // Removes only that single parent link by its id, in addition to any links
                    // removed above.
                    operationResult = VariantManagementUtility.RemoveLinksFromPackage(versionPackage, new List<string>() { parentLink.Id }, mPersistenceServer);
                    if (operationResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        throw new System.Exception("Failed to remove links.");
                    }

                    if (adjustIndex)
                    {
                        // Same guard as the root branch: positive index and adjustIndex both
                        // required.
                        if (contextSectionTag.WorkItemInfo.SmartDocsIndex > 0)
                        {
                            // Fix indexes of WIs, which were placed above our deleted WI
                            versionPackage
                                .Items
                                .FindAll(link =>
                                    link.ToWorkItem.ParentPath == contextSectionTag.WorkItemInfo.ParentPath)
                                    .ForEach(link =>
                                    {
                                        // Siblings are the package links whose target shares the
                                        // removed item's ParentPath; e.g. siblings at 3,4,5 with 3
                                        // removed become 3,4.
                                        if (link.ToWorkItem.SmartDocsIndex > contextSectionTag.WorkItemInfo.SmartDocsIndex)
                                        {
                                            link.ToWorkItem.SmartDocsIndex--;
                                        }
                                    }
                                );

                            // Update the index of work item in package
                            operationResult = mPersistenceServer.VariantManagementPersistence.UpdatePackage(versionPackage);
                            if (operationResult.OperationStatus != OperationStatusTypes.Success)
                            {
                                throw new System.Exception("Failed to update indexes.");
                            }
                        }
                    }

                    operationSuccessful = true;
                }

                // Root items always trigger propagation, whatever the flag; for non-root items the
                // flag must be set and at least one of the two items must not be live, e.g. flag
                // set with both live gives no propagation.
                if ((firePropagationEvent && (!parentIsLive || !contextIsLive)) || contextSectionTag.IsRoot)
                {
                    this.PerformDeletePropagation(contextSectionTag.PackageId, parentSectionTag.WorkItemInfo.Path, contextSectionTag.WorkItemInfo);
                }

                // Save the parentSmartDocsSection w.r.t. the removed link
                parentSectionTag.ChildCount--;
                // Writes the tag back after decrementing ChildCount so the section carries the
                // updated count; this happens only after all package changes succeeded.
                parentSmartDocsSection.TagSection = parentSectionTag;
            }
            catch (System.Exception ex)
            {
                // LogEnd is repeated here because the LogEnd after the try block is skipped when
                // the exception is rethrown.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "RemoveWorkItemCore");
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "RemoveWorkItemCore");
            return operationSuccessful;
        }

        /// <summary>
        /// Breaks the link between parent and context sections. Unlike the remove path it deletes
        /// the real link on the server elements when both are live instead of marking the item
        /// excluded, and it always repairs indexes when the item's index is positive. Every failure
        /// throws, and any call that returns gives true.
        /// </summary>
        private bool BreakWorkItemLinkCore(SmartDocsSection parentSmartDocsSection, SmartDocsSection contextSmartDocsSection, bool firePropagationEvent = false)
        {
            DebugLogger.LogStart("VariantManagementRepository", "BreakWorkItemLinkCore");
            bool operationSuccessful = false;
            try
            {
                OperationResult operationResult = null;

                // Both tags are required because the later steps read the parent's WorkItemInfo
                // and the context's WorkItemInfo, PackageId and IsRoot.
                RevSmartSectionTag parentSectionTag = parentSmartDocsSection.TagSection;
                if (parentSectionTag == null)
                {
                    throw new System.Exception(string.Format("Unable to find Parent SmartDocs Section Tag with ID: {0}", parentSmartDocsSection.Id));
                }

                RevSmartSectionTag contextSectionTag = contextSmartDocsSection.TagSection;
                if (contextSectionTag == null)
                {
                    throw new System.Exception(string.Format("Unable to find Context SmartDocs Section Tag with ID: {0}", contextSmartDocsSection.Id));
                }

                // Captured before any change and reused for the server-side deletion check and the
                // propagation condition.
                bool parentIsLive = parentSectionTag.WorkItemInfo.IsLive;
                bool contextIsLive = contextSectionTag.WorkItemInfo.IsLive;

                //Get the versionPackage of the current context section.
                RevModelController revModelController = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()), "", "", "", "");

                // The context tag's PackageId selects the package to edit.
                operationResult = revModelController.GetVersionPackage(null, null, contextSectionTag.PackageId);
                if (operationResult.OperationStatus != OperationStatusTypes.Success)
                {
                    throw new System.Exception("Failed to get Version Package ID: " + contextSectionTag.PackageId);
                }

                // A Tag that is not a RevVersionPackage is treated as a missing package.
                RevVersionPackage versionPackage = operationResult.Tag as RevVersionPackage;
                if (versionPackage == null)
                {
                    throw new System.Exception("Unable to find Version Package with ID: " + contextSectionTag.PackageId);
                }


                // Server-side links are touched only when both items are live; otherwise only the
                // package copy changes.
                if (parentIsLive && contextIsLive)
                {
                    // Both elements are fetched by section Id and refreshed, so the link scan
                    // below sees their current links.
                    IServerElement parentWI = (IServerElement)mPersistenceServer.ServerElements.Get(parentSmartDocsSection.Id, true, true, true);
                    if (parentWI == null)
                    {
                        throw new System.Exception(string.Format("Failed to get parent WorkItem with ID: {0}", parentSmartDocsSection.Id));
                    }
                    parentWI.Refresh();

                    IServerElement contextWI = (IServerElement)mPersistenceServer.ServerElements.Get(contextSmartDocsSection.Id, true, true, true);
                    if (contextWI == null)
                    {
                        throw new System.Exception(string.Format("Failed to get context WorkItem with ID: {0}", contextSmartDocsSection.Id));
                    }
                    contextWI.Refresh();

                    bool found = false;
                    // Looks for a related link from the parent whose target id is the context
                    // element and whose Name equals the section's link type; non-related links are
                    // skipped by the as-cast.
                    for (int linkIter = 0; linkIter < parentWI.Links.Count; linkIter++)
                    {
                        IServerElementRelatedLink link = parentWI.Links[linkIter] as IServerElementRelatedLink;
                        if (link != null &&
                            link.RelatedWorkItemId == contextWI.Id &&
                            link.Name == contextSmartDocsSection.LinkType)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        // Deletes links of that type from the parent to the context element; when
                        // no match was found nothing is deleted and the method still goes on to
                        // edit the package.
                        operationResult = parentWI.DeleteLinks(new List<int> { contextWI.Id }, contextSmartDocsSection.LinkType);
                        if (operationResult.OperationStatus != OperationStatusTypes.Success)
                        {
                            throw new System.Exception("Failed to update delete links from ADO.");
                        }
                    }
                }

                // Collects the ids CollectLinksToRemove yields for each link GetLinksTo returns
                // for the context item, as in the remove path.
                List<string> linksToRemoveList = new List<string>();
                versionPackage
                    .GetLinksTo(contextSectionTag.WorkItemInfo)
                    .ToList()
                    .ForEach(link =>
                    {
                        linksToRemoveList.AddRange(VariantManagementUtility.CollectLinksToRemove(versionPackage, link, null));
                    });

                // With no collected ids the removal call is skipped.
                if (linksToRemoveList.Count > 0)
                {
                    // Don't do any validation here
                    // Remove the links from our package
                    operationResult = VariantManagementUtility.RemoveLinksFromPackage(versionPackage, linksToRemoveList, mPersistenceServer);
                    if (operationResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        throw new System.Exception("Failed to remove links.");
                    }
                }

                // If it's root item in package, remove it from our package and also fix 'Index' values
                if (contextSectionTag.IsRoot)
                {
                    // Drops every root entry equal to the context item's info, then persists
                    // before renumbering.
                    versionPackage.RootItems = versionPackage.RootItems.Where(link => !link.Equals(contextSectionTag.WorkItemInfo)).ToList();

                    operationResult = mPersistenceServer.VariantManagementPersistence.UpdatePackage(versionPackage);
                    if (operationResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        throw new System.Exception("Failed to update Version Package ID: " + contextSectionTag.PackageId);
                    }

                    // Unlike RemoveWorkItemCore there is no adjustIndex switch; only a positive
                    // index is needed to renumber.
                    if (contextSectionTag.WorkItemInfo.SmartDocsIndex > 0)
                    {
                        // Fix indexes of WIs, which were placed above our deleted WI
                        versionPackage
                            .RootItems
                            .ForEach(info =>
                            {
                                // Closes the gap among roots, e.g. indexes 1,2,3 with 1 removed
                                // become 1,2.
                                if (info.SmartDocsIndex > contextSectionTag.WorkItemInfo.SmartDocsIndex)
                                {
                                    info.SmartDocsIndex--;
                                }
                            });

                        // Update the index of work item in package
                        operationResult = mPersistenceServer.VariantManagementPersistence.UpdatePackage(versionPackage);
                        if (operationResult.OperationStatus != OperationStatusTypes.Success)
                        {
                            throw new System.Exception("Failed to update indexes.");
                        }
                    }

                    operationSuccessful = true;
                }
                else
                {
                    // Remove link from package
                    RevLink parentLink = versionPackage
                        .Items
                        .ToList()
                        .Find(link => link.FromWorkItem.Path == parentSectionTag.WorkItemInfo.Path &&
                            link.ToWorkItem.Path == contextSectionTag.WorkItemInfo.Path);

                    // The parent link is matched by both end Paths; a missing link aborts before
                    // any index change.
                    if (parentLink == null)
                    {
                        throw new System.Exception("Failed to find link between Parent & Root WI in package.");
                    }

                    operationResult = VariantManagementUtility.RemoveLinksFromPackage(versionPackage, new List<string>() { parentLink.Id }, mPersistenceServer);
                    if (operationResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        throw new System.Exception("Failed to remove links.");
                    }

                    // Renumbering applies to package links whose target shares the removed item's
                    // ParentPath and sits above its index.
                    if (contextSectionTag.WorkItemInfo.SmartDocsIndex > 0)
                    {
                        // Fix indexes of WIs, which were placed above our deleted WI
                        versionPackage
                            .Items
                            .FindAll(link =>
                                link.ToWorkItem.ParentPath == contextSectionTag.WorkItemInfo.ParentPath)
                                .ForEach(link =>
                                {
                                    if (link.ToWorkItem.SmartDocsIndex > contextSectionTag.WorkItemInfo.SmartDocsIndex)
                                    {
                                        link.ToWorkItem.SmartDocsIndex--;
                                    }
                                }
                            );

                        // Update the index of work item in package
                        operationResult = mPersistenceServer.VariantManagementPersistence.UpdatePackage(versionPackage);
                        if (operationResult.OperationStatus != OperationStatusTypes.Success)
                        {
                            throw new System.Exception("Failed to update indexes.");
                        }
                    }

                    operationSuccessful = true;
                }

                // Same rule as the remove path: root items always propagate, non-root items only
                // when the flag is set and either item is not live.
                if ((firePropagationEvent && (!parentIsLive || !contextIsLive)) || contextSectionTag.IsRoot)
                {
                    this.PerformDeletePropagation(contextSectionTag.PackageId, parentSectionTag.WorkItemInfo.Path, contextSectionTag.WorkItemInfo);
                }

                // Save the parentSmartDocsSection w.r.t. the removed link
                parentSectionTag.ChildCount--;
                // Stores the tag with the decremented ChildCount back on the parent section.
                parentSmartDocsSection.TagSection = parentSectionTag;
            }
            catch (System.Exception ex)
            {
                // Logs the end as well, since the normal LogEnd below is skipped on rethrow.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "BreakWorkItemLinkCore");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "BreakWorkItemLinkCore");
            return operationSuccessful;
        }
        #endregion // Core Remove operations

        #region Core Lock operations
        /// <summary>
        /// Unlocks a locked package and makes its root live again. It throws when the package is
        /// missing or already unlocked, and returns false without throwing when only the final
        /// update fails.
        /// </summary>
        private bool UnLockVersionPackageCore(string packageId)
        {
            DebugLogger.LogStart("VariantManagementRepository", "UnLockVersionPackageCore");
            bool operationSuccessful = false;
            try
            {
                RevModelController revModelController = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()), "", "", "", "");
                // new Guid throws a FormatException for a string that is not a GUID; the catch
                // below logs it and rethrows.
                OperationResult operationResult = revModelController.GetVersionPackage(null, null, new Guid(packageId).ToString());
                // Status and type are checked together, so the direct cast on the next line cannot
                // fail.
                if (operationResult.OperationStatus != OperationStatusTypes.Success || operationResult.Tag as RevVersionPackage == null)
                {
                    throw new System.Exception("Unable to find Version Package with ID: " + packageId);
                }
                RevVersionPackage revVersionPackage = (RevVersionPackage)operationResult.Tag;
                // Unlocking an unlocked package is an error rather than a no-op.
                if (!revVersionPackage.Locked)
                {
                    throw new System.Exception("Package with ID: " + packageId + " is not locked.");
                }

                revVersionPackage.Locked = false;
                // The root is switched back to live in the same update that clears the lock.
                revVersionPackage.PackageRoot.IsLive = true;

                // Only this status decides the return value; a failed update gives false instead
                // of an exception.
                operationResult = mPersistenceServer.VariantManagementPersistence.UpdatePackage(revVersionPackage);

                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    operationSuccessful = true;
                }
            }
            catch (System.Exception ex)
            {
                // LogEnd runs here as well because the later LogEnd is skipped when the exception
                // is rethrown.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "UnLockVersionPackageCore");
                throw;
            }

            DebugLogger.LogEnd("VariantManagementRepository", "UnLockVersionPackageCore");
            return operationSuccessful;
        }

        /// <summary>
        /// Locks an unlocked package by stamping update ids on its live work item infos, locking
        /// each root subtree, then marking the package locked with a non-live root. It throws on a
        /// missing or already locked package and on a failed id update, and returns false when only
        /// the final update fails.
        /// </summary>
        private bool LockVersionPackageCore(string packageId)
        {
            DebugLogger.LogStart("VariantManagementRepository", "LockVersionPackageCore");
            bool operationSuccessful = false;

            try
            {
                RevModelController revModelController = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()), "", "", "", "");
                // packageId must parse as a GUID; otherwise the constructor throws and the catch
                // logs and rethrows.
                OperationResult operationResult = revModelController.GetVersionPackage(null, null, new Guid(packageId).ToString());
                if (operationResult.OperationStatus != OperationStatusTypes.Success || operationResult.Tag as RevVersionPackage == null)
                {
                    throw new System.Exception("Unable to find Version Package with ID: " + packageId);
                }
                RevVersionPackage revVersionPackage = (RevVersionPackage)operationResult.Tag;
                // Locking twice is rejected, so the flag flip below always starts from unlocked.
                if (revVersionPackage.Locked)
                {
                    throw new System.Exception("Package with ID: " + packageId + " is already locked.");
                }

                // Fetch the workitem details
                List<RevWorkItemInfo> revWiInfos = new List<RevWorkItemInfo> { revVersionPackage.PackageRoot };
                // The shared list starts with PackageRoot and is filled from each root item by
                // GetRevWorkItemInfosRecursively, so it holds the root plus what each subtree
                // adds.
                revVersionPackage.RootItems.ForEach(rootItem =>
                {
                    GetRevWorkItemInfosRecursively(revVersionPackage, rootItem, revWiInfos);
                });
                if (revWiInfos.Count > 0)
                {
                    // Update ids are set before any item is locked or the package flag is changed;
                    // a false result throws before this method's own UpdatePackage call.
                    if (!SetUpdateIdInLiveRevWorkItemInfos(revVersionPackage, revWiInfos))
                    {
                        DebugLogger.LogInfo("Failed to set updateId in live work items.");
                        throw new System.Exception("Failed to set updateId in live work items.");
                    }
                }

                // Lock all the workitems in the package
                revVersionPackage.RootItems.ForEach(rootItem =>
                {
                    // Each root item is locked with PackageRoot passed as its parent, after the
                    // update-id step has succeeded.
                    LockWorkItem(revVersionPackage, rootItem, revVersionPackage.PackageRoot);
                });

                // Change the [Locked] value of package
                revVersionPackage.Locked = true;
                // The root is marked not live together with setting the lock, and both are saved
                // in the single update below.
                revVersionPackage.PackageRoot.IsLive = false;

                // Update the whole package with new value
                operationResult = mPersistenceServer.VariantManagementPersistence.UpdatePackage(revVersionPackage);

                // A non-success status leaves the result false without throwing, so callers must
                // check the return value.
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    operationSuccessful = true;
                }
            }
            catch (System.Exception ex)
            {
                // Failure is logged with a matching LogEnd and the original exception is rethrown
                // unchanged.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "LockVersionPackageCore");
                throw;
            }

            DebugLogger.LogEnd("VariantManagementRepository", "LockVersionPackageCore");
            return operationSuccessful;
        }
        #endregion // Core Lock operations
    }
}
