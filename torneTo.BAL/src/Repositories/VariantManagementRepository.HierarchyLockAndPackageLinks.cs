/*
 * Reads and rewrites version packages for the variant-management repository. The first group of
 * methods locks or re-versions one SmartDocs section's work item. LockHierarchyCore loads the
 * section's package through a RevModelController, marks the item and the items linked under it as
 * not live, regenerates the sections with SmartDocsGeneratorLive and saves the package. The two
 * version setters remove a section and re-add it at the same index with a new work item info. The
 * link methods create, update, read and remove package-to-package links of the up, down,
 * sub-package and variant kinds, passing work to the persistence layer or controller and turning
 * the result status into a bool or a list. Each Core method logs start and end, and on any
 * exception logs it, closes the log scope and rethrows.
 */
using System;
using torneTo.Web.Common;
using torneTo.Web.Common.Utility;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.BAL.Models.VariantManagement;
using System.Collections.Generic;
using Integration.Mongo.RevisionLink;
using System.Linq;
using torneTo.Web.Persistence;
using Integration.Mongo;
using MongoDB.Bson.Serialization.Attributes;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using System.IO;
using Newtonsoft.Json;
using torneTo.Web.Common.Mongo;
using Newtonsoft.Json.Linq;
using MongoDB.Driver;
using System.Net.Http;
using System.ServiceModel.Syndication;
using GemBox.Document;
using System.Xml;
using System.Net.Http.Headers;
using System.ServiceModel.Channels;
using System.Text.Json;
using System.Text.Json.Serialization;
using Azure.AI.OpenAI;
using Azure;
using System.Web.UI;
using System.Xml.Serialization;
using System.Threading;
using RevisionLink = torneTo.Web.Common.Entities.RevisionLink;

namespace torneTo.BAL.Repositories
{
    public partial class VariantManagementRepository : IContentModel, ISaveAsTemplateComponent, IVersionManagement, IRollback, IIndexableMongoMeta, ISyncToSourceControl
    {
        #region IContentModel

        #region Private Products Stuff

        /// <summary>Locks the hierarchy core.</summary>
        /// <param name="parentSmartDocsSection">The parent smart docs section.</param>
        /// <param name="contextSmartDocsSection">The context smart docs section.</param>
        /// <param name="tzOffset">The tz offset.</param>
        /// <returns>SmartDocsSectionCollection.</returns>
        /// <exception cref="System.Exception"></exception>
        private SmartDocsSectionCollection LockHierarchyCore(SmartDocsSection parentSmartDocsSection, SmartDocsSection contextSmartDocsSection, float tzOffset = 0.0f)
        {
            // Locks the context section's work item, and the work items reached from it through
            // the package links, under the parent section's work item, then rebuilds that section
            // and saves the package. The sections built by the generator are returned. Every
            // failed check throws, and the catch below logs and rethrows it, so callers never
            // receive a null result from a failed check.
            DebugLogger.LogStart("VariantManagementRepository", "LockHierarchyCore");
            SmartDocsSectionCollection smartDocsSectionsCol = null;
            try
            {
                // Both sections must carry a tag. The context tag supplies the package id, work
                // item info and revision link id used below. The parent tag contributes only its
                // work item info.
                RevisionLink.RevSmartSectionTag parentSectionTag = parentSmartDocsSection.TagSection;
                if (parentSectionTag == null)
                {
                    throw new Exception(string.Format("Unable to find Parent SmartDocs Section Tag with ID: {0}", parentSmartDocsSection.Id));
                }

                RevisionLink.RevSmartSectionTag contextSectionTag = contextSmartDocsSection.TagSection;
                if (contextSectionTag == null)
                {
                    throw new Exception(string.Format("Unable to find Context SmartDocs Section Tag with ID: {0}", contextSmartDocsSection.Id));
                }

                // A controller is created for each call from the logged-in user and the
                // collectionId server setting. Guid.Parse throws FormatException when the setting
                // is not a GUID, and that exception goes through the catch like any other.
                RevModelController controller = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()));

                // The package is loaded only by the context tag's PackageId. The parent section's
                // package is never fetched.
                OperationResult operationResult = controller.GetVersionPackage(packageId: contextSectionTag.PackageId);
                if (operationResult.OperationStatus != OperationStatusTypes.Success)
                {
                    throw new Exception("Failed to get Version Package ID: " + contextSectionTag.PackageId);
                }

                // Tag is cast with "as", so a successful result whose Tag is some other type also
                // ends in the "Unable to find" exception.
                RevisionLink.RevVersionPackage versionPackage = operationResult.Tag as RevisionLink.RevVersionPackage;
                if (versionPackage == null)
                {
                    throw new Exception("Unable to find Version Package with ID: " + contextSectionTag.PackageId);
                }

                // The template is needed only for its Numbering, which the generator receives
                // below.
                SmartDocsTemplate template = VariantManagementUtility.GetSmartDocsTemplate(mPersistenceServer, versionPackage.Template, versionPackage.Id, controller);
                if (template == null)
                {
                    throw new Exception("Failed to get template: " + versionPackage.Template);
                }

                // A package with its Locked flag set is refused here, before any object has been
                // changed.
                if (versionPackage.Locked)
                {
                    throw new Exception("Package with ID: " + contextSectionTag.PackageId + " is locked.");
                }

                // For a root section, the matching root entry is captured by Path so its slot in
                // RootItems can be swapped later. If no root item has that path this stays null,
                // IndexOf later returns -1, and Insert at -1 throws ArgumentOutOfRangeException.
                RevisionLink.RevWorkItemInfo rootContextWorkItemInfo = null;
                if (contextSectionTag.IsRoot)
                {
                    rootContextWorkItemInfo = versionPackage.RootItems.Find(info => info.Path == contextSectionTag.WorkItemInfo.Path);
                }

                // Filled by GetRevWorkItemInfosRecursively from the package, starting at the
                // context tag's work item. When it stays empty, the whole update-id step below is
                // skipped.
                List<RevisionLink.RevWorkItemInfo> contextWorkItemInfosCol = new List<RevisionLink.RevWorkItemInfo>();
                GetRevWorkItemInfosRecursively(versionPackage, contextSectionTag.WorkItemInfo, contextWorkItemInfosCol);

                // Verify for any Work Item Update ID
                if (contextWorkItemInfosCol.Count > 0)
                {
                    // A false return aborts before anything is locked or saved. After this call,
                    // the tag's own info takes its WorkItemUpdateId from the package entry. That
                    // entry is the root item with the same Path if there is one; otherwise it is
                    // the target of the tag's revision link.
                    if (!SetUpdateIdInLiveRevWorkItemInfos(versionPackage, contextWorkItemInfosCol))
                    {
                        DebugLogger.LogInfo("Failed to set updateId in live work items.");
                        throw new Exception("Failed to set updateId in live work items.");
                    }
                    // This lookup is by Path only and runs whether or not the tag is a root, so a
                    // non-root tag whose path matches a root item takes that root item's update
                    // id.
                    RevisionLink.RevWorkItemInfo rootContextLiveWorkItemInfo = versionPackage.RootItems.Find(info => info.Path == contextSectionTag.WorkItemInfo.Path);
                    if (rootContextLiveWorkItemInfo != null)
                    {
                        contextSectionTag.WorkItemInfo.WorkItemUpdateId = rootContextLiveWorkItemInfo.WorkItemUpdateId;
                    }
                    else
                    {
                        // This fallback is used only when the link exists and its target path
                        // equals the tag's path. In any other case the tag keeps its current
                        // WorkItemUpdateId.
                        RevisionLink.RevLink revLink = versionPackage.GetRevLink(contextSectionTag.RevLinkId);
                        if (revLink != null && contextSectionTag.WorkItemInfo.Path == revLink.ToWorkItem.Path)
                        {
                            contextSectionTag.WorkItemInfo.WorkItemUpdateId = revLink.ToWorkItem.WorkItemUpdateId;
                        }
                    }
                }
                // LockWorkItem changes the tag's work item info in place and returns that same
                // instance. From here on, lockedWorkItemInfo and contextSectionTag.WorkItemInfo
                // refer to one object.
                RevisionLink.RevWorkItemInfo lockedWorkItemInfo = LockWorkItem(versionPackage, contextSectionTag.WorkItemInfo, parentSectionTag.WorkItemInfo);
                // The context section is given as the package root section, so generation starts
                // at this section rather than at the package top.
                SmartDocsGeneratorLive sdGenerator = new SmartDocsGeneratorLive(versionPackage, template.Numbering, packageRootSection: contextSmartDocsSection);
                List<SmartDocsGeneratorItem> sdItemsList = new List<SmartDocsGeneratorItem>();
                // The link is found by Id in Items and may be null. It is used both to repoint the
                // link target and as ParentRevLink for the generator.
                RevisionLink.RevLink revisionLink = versionPackage.Items.Find(link => link.Id == contextSectionTag.RevLinkId);
                // For a root, the locked info goes back into the same slot, which keeps the order
                // of the roots. Example: RootItems [A, B, C] with context B at index 1: B is
                // removed, giving [A, C], then the locked B is inserted at 1, giving [A, B', C].
                if (contextSectionTag.IsRoot)
                {
                    int index = versionPackage.RootItems.IndexOf(rootContextWorkItemInfo);
                    versionPackage.RootItems.Remove(rootContextWorkItemInfo);
                    versionPackage.RootItems.Insert(index, lockedWorkItemInfo);
                }
                else
                {
                    if (revisionLink != null)
                    {
                        // For a non-root, the link's target becomes the tag's info, which is the
                        // locked instance returned above.
                        revisionLink.ToWorkItem = contextSectionTag.WorkItemInfo;
                    }
                }
                // A single generator item is seeded at the section's current Index, under the
                // parent section and the parent's work item. RequireToRefresh is false.
                sdItemsList.Add(new SmartDocsGeneratorItem()
                {
                    CurrentRevWiInfo = lockedWorkItemInfo,
                    CurrentSmartDocsTemplateItem = contextSmartDocsSection.SectionHierarchy,
                    Index = contextSmartDocsSection.Index,
                    ParentSmartDocsSection = parentSmartDocsSection,
                    ParentRevLink = revisionLink,
                    ParentRevWiInfo = parentSectionTag.WorkItemInfo,
                    RequireToRefresh = false
                });
                sdGenerator.NextSetOfGeneratorItems.AddRange(sdItemsList);
                // Execute produces the collection that this method returns.
                smartDocsSectionsCol = sdGenerator.Execute();

                // Update Package with update link ids
                mPersistenceServer.VariantManagementPersistence.UpdatePackage(versionPackage);
            }
            catch (Exception ex)
            {
                // A bare "throw;" rethrows with the original stack trace after the log scope is
                // closed.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "LockHierarchyCore");
                throw;
            }
            // Reached only on success, so each run writes exactly one LogEnd.
            DebugLogger.LogEnd("VariantManagementRepository", "LockHierarchyCore");
            return smartDocsSectionsCol;
        }

        /// <summary>Locks the work item.</summary>
        /// <param name="versionPackage">The version package.</param>
        /// <param name="contextWorkItem">The workitem.</param>
        /// <param name="parentWorkItem">The parent work item.</param>
        /// <returns>RevisionLink.RevWorkItemInfo.</returns>
        private RevisionLink.RevWorkItemInfo LockWorkItem(RevisionLink.RevVersionPackage versionPackage, RevisionLink.RevWorkItemInfo contextWorkItem, RevisionLink.RevWorkItemInfo parentWorkItem)
        {
            // GetLinksTo is materialized into a list first. For each link it returns, FromWorkItem
            // is set to this item and the recursion continues into the link's ToWorkItem with this
            // item as the parent. Example: for A linked to B and B linked to C, A.ParentPath
            // becomes the parent's path, B.ParentPath becomes A.Path and C.ParentPath becomes
            // B.Path. All three get IsLive false.
            List<RevisionLink.RevLink> childItems = versionPackage.GetLinksTo(contextWorkItem).ToList();

            // Lock all child items
            contextWorkItem.IsLive = false;
            // parentWorkItem must not be null. For the first call it is the parent section's work
            // item, and in each recursive call it is the item one level up.
            contextWorkItem.ParentPath = parentWorkItem.Path;
            if (childItems.Count > 0)
            {
                childItems.ForEach(relation =>
                {
                    relation.FromWorkItem = contextWorkItem;
                    // Find Child Items recursively.
                    LockWorkItem(versionPackage, relation.ToWorkItem, contextWorkItem);
                });
            }
            // Returns the same instance it was given; no copy is made.
            return contextWorkItem;
        }

        /// <summary>Sets the context version of work item.</summary>
        /// <param name="parentSmartDocsSection">The parent smart docs section.</param>
        /// <param name="contextSmartDocsSection">The context smart docs section.</param>
        /// <param name="columns">The columns.</param>
        /// <param name="updateId">The update id.</param>
        /// <param name="revId">The rev id.</param>
        /// <param name="isLive">if set to <c>true</c> [is live].</param>
        /// <param name="tzOffset">The tz offset.</param>
        /// <returns>SmartDocsSectionCollection.</returns>
        /// <exception cref="System.Exception"></exception>
        private SmartDocsSectionCollection SetWorkItemVersionCore(SmartDocsSection parentSmartDocsSection, SmartDocsSection contextSmartDocsSection, SmartDocDisplayPropsCollection columns, int updateId = -1, int revId = -1, bool isLive = false, float tzOffset = 0.0f)
        {
            // Pins one work item section to a given update id and revision, or to live. It does
            // this by removing the section from its parent and adding a fresh work item info back
            // at the same index. The result is the collection returned by the add step, sorted.
            DebugLogger.LogStart("VariantManagementRepository", "SetWorkItemVersionCore");
            SmartDocsSectionCollection addContextSDCol = null;
            try
            {
                // At least one of revId or updateId must be set, unless isLive is true, and live
                // excludes both. Examples: (-1, -1, false) throws; (5, -1, false) passes with
                // update id -1; (-1, -1, true) passes; (5, -1, true) throws.
                if (revId == -1 && updateId == -1 && !isLive)
                {
                    throw new Exception("Either (Revision ID & AsOfDate) or isLive set to True is required to continue operation.");
                }
                if (isLive)
                {
                    if (revId != -1 || updateId != -1)
                    {
                        throw new Exception("Locked Work Item data not allowed when live is set to true.");
                    }
                }

                // The parent tag is only checked for null in this method. The parent section
                // itself is what the remove and add calls use.
                RevisionLink.RevSmartSectionTag parentSectionTag = parentSmartDocsSection.TagSection;
                if (parentSectionTag == null)
                {
                    throw new Exception(string.Format("Unable to find Parent SmartDocs Section Tag with ID: {0}", parentSmartDocsSection.Id));
                }

                RevisionLink.RevSmartSectionTag contextSectionTag = contextSmartDocsSection.TagSection;
                if (contextSectionTag == null)
                {
                    throw new Exception(string.Format("Unable to find Context SmartDocs Section Tag with ID: {0}", contextSmartDocsSection.Id));
                }


                // Remove SmartDoc Section
                int index = contextSmartDocsSection.Index;
                // The index and the last-child flag are read before removal, because removal
                // changes the parent's children. They tell AddExistingWorkItemCore where to put
                // the item back.
                bool isLast = parentSmartDocsSection.LastChildId == contextSmartDocsSection.UniqueId;
                // The removal is the first half of a re-insert: indexes stay and the item is not
                // excluded from the package.
                if (!RemoveWorkItemCore(parentSmartDocsSection, contextSmartDocsSection, adjustIndex: false, excludeFromPackage: false))
                {
                    // A false result from RemoveWorkItemCore stops the method before anything is
                    // added.
                    throw new Exception("Failed to remove Work Item from Package");
                }

                // Set WI version on specific location
                RevisionLink.RevWorkItemInfo workItemInfo = new RevisionLink.RevWorkItemInfo
                {
                    WorkItemId = contextSmartDocsSection.Id,
                    WorkItemUpdateId = updateId,
                    WorkItemRev = revId,
                    Type = contextSmartDocsSection.Type,
                    IsLive = isLive
                };
                // The new info holds only the id, type, version and live flag. Other fields of the
                // old tag info, such as ParentPath, are not carried over. The saved index,
                // last-child flag and tzOffset go to AddExistingWorkItemCore.
                addContextSDCol = AddExistingWorkItemCore(parentSmartDocsSection, new RevisionLink.RevWorkItemInfo[] { workItemInfo }, columns, lastContextIndex: index, wasContextLastChildOfParent: isLast, tzOffset: tzOffset);
                if (addContextSDCol == null)
                {
                    throw new Exception("Failed to add Work Item in Package");
                }
                // SortEx is applied to the collection before it is returned.
                addContextSDCol.SortEx();
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "SetWorkItemVersionCore");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "SetWorkItemVersionCore");
            return addContextSDCol;
        }

        /// <summary>Updates the change work item type core.</summary>
        /// <param name="parentSmartDocsSection">The parent smart docs section.</param>
        /// <param name="contextSmartDocsSection">The context smart docs section.</param>
        /// <param name="columns">The columns.</param>
        /// <param name="revId">The rev id.</param>
        /// <param name="asOfDate">As of date.</param>
        /// <param name="isLive">if set to <c>true</c> [is live].</param>
        /// <param name="tzOffset">The tz offset.</param>
        /// <returns>SmartDocsSectionCollection.</returns>
        /// <exception cref="System.Exception"></exception>
        private SmartDocsSectionCollection UpdateChangeWiTypeCore(SmartDocsSection parentSmartDocsSection, SmartDocsSection contextSmartDocsSection, SmartDocDisplayPropsCollection columns, int revId = -1, DateTime asOfDate = default(DateTime), bool isLive = false, float tzOffset = 0.0f)
        {
            // Same remove-and-reinsert pattern as SetWorkItemVersionCore. Here the version is
            // given as a revision or a date. A date without a revision is resolved to the item's
            // update at that date; a revision alone leaves the update id -1.
            DebugLogger.LogStart("VariantManagementRepository", "UpdateChangeWiTypeCore");
            // Null until the add step succeeds. Any exception before that is logged and rethrown
            // rather than returned as null.
            SmartDocsSectionCollection addContextSDCol = null;
            try
            {
                // A revision, a date or isLive is required, and live excludes both the revision
                // and the date. Unlike SetWorkItemVersionCore, a revision and a date may be given
                // together; the date is then ignored, because the lookup below runs only when
                // revId is -1.
                if (revId == -1)
                {
                    if (asOfDate == default(DateTime) && !isLive)
                    {
                        throw new Exception("Either (Revision ID & AsOfDate) or isLive set to True is required to continue operation.");
                    }
                }
                if (isLive)
                {
                    if (revId != -1  || asOfDate != default(DateTime))
                    {
                        throw new Exception("Locked Work Item data not allowed when live is set to true.");
                    }
                }

                // As in SetWorkItemVersionCore, the parent tag is only checked for null.
                RevisionLink.RevSmartSectionTag parentSectionTag = parentSmartDocsSection.TagSection;
                if (parentSectionTag == null)
                {
                    throw new Exception(string.Format("Unable to find Parent SmartDocs Section Tag with ID: {0}", parentSmartDocsSection.Id));
                }

                RevisionLink.RevSmartSectionTag contextSectionTag = contextSmartDocsSection.TagSection;
                if (contextSectionTag == null)
                {
                    throw new Exception(string.Format("Unable to find Context SmartDocs Section Tag with ID: {0}", contextSmartDocsSection.Id));
                }


                // The update is resolved from the section id, the current time, -1 and asOfDate,
                // and only for a date without a revision or live flag. The lookup runs before
                // removal, so an exception from it leaves the section in place.
                UpdateInfo asOfUpdate = revId == -1 && !isLive ? mPersistenceServer.ServerElements.GetWorkItemUpdate(contextSmartDocsSection.Id, DateTime.Now, -1, asOfDate) : null;

                // Remove SmartDoc Section
                int index = contextSmartDocsSection.Index;
                // Captured before removal, for the same reason as in SetWorkItemVersionCore.
                bool isLast = parentSmartDocsSection.LastChildId == contextSmartDocsSection.UniqueId;
                // Removal keeps the indexes and keeps the item in the package, so the re-add below
                // fills the same slot.
                if (!RemoveWorkItemCore(parentSmartDocsSection, contextSmartDocsSection, adjustIndex: false, excludeFromPackage: false))
                {
                    throw new Exception("Failed to remove Work Item from Package");
                }

                // Set WI version on specific location
                RevisionLink.RevWorkItemInfo workItemInfo = new RevisionLink.RevWorkItemInfo
                {
                    WorkItemId = contextSmartDocsSection.Id,
                    WorkItemUpdateId = asOfUpdate != null ? asOfUpdate.Id : -1,
                    WorkItemRev = asOfUpdate != null ? asOfUpdate.Rev : revId,
                    Type = contextSmartDocsSection.Type,
                    IsLive = isLive
                };
                // The info added here takes both update id and revision from asOfUpdate when one
                // was found; otherwise update id -1 and revision revId. Examples: revId 7 gives
                // (-1, 7). A date that resolves to update 42 at rev 3 gives (42, 3). Live gives
                // (-1, -1) with IsLive true. A date lookup that returns null gives (-1, -1) and
                // not live.
                addContextSDCol = AddExistingWorkItemCore(parentSmartDocsSection, new RevisionLink.RevWorkItemInfo[] { workItemInfo }, columns, lastContextIndex: index, wasContextLastChildOfParent: isLast, tzOffset: tzOffset);
                if (addContextSDCol == null)
                {
                    throw new Exception("Failed to add Work Item in Package");
                }
                // SortEx is applied to the collection before it is returned.
                addContextSDCol.SortEx();
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "UpdateChangeWiTypeCore");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "UpdateChangeWiTypeCore");
            return addContextSDCol;
        }
        #endregion

        #region Linked Packages

        /// <summary>Creates the linked package core.</summary>
        /// <param name="fromPackageId">From package id.</param>
        /// <param name="toPackageId">To package id.</param>
        /// <param name="comments">The comments.</param>
        /// <param name="upLink">if set to <c>true</c> [up link].</param>
        /// <param name="propagationType">The default propagation type.</param>
        /// <returns>true if operation is successful; otherwise, false.</returns>
        /// <exception cref="System.Exception"></exception>
        private bool CreateLinkedPackageLinkCore(string fromPackageId, string toPackageId, string comments = "", bool upLink = true, RevisionLink.RevPropagationType propagationType = RevisionLink.RevPropagationType.InstanceCreated)
        {
            // Creates an up or down link from one package to another. Returns true only when the
            // persistence call reports Success. Any other status gives false, while exceptions are
            // logged and rethrown.
            DebugLogger.LogStart("VariantManagementRepository", "CreateLinkedPackageLinkCore");
            bool isLinkCreated = false;
            try
            {
                RevModelController controller = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()));
                // upLink picks CONST_PKG_LINK_UP or CONST_PKG_LINK_DOWN as the link type. comments
                // and propagationType are passed through, with InstanceCreated as the default
                // propagation.
                OperationResult operationResult = mPersistenceServer.VariantManagementPersistence.CreateLinkFromPackageToPackage(fromPackageId, toPackageId, upLink ? CONST_PKG_LINK_UP : CONST_PKG_LINK_DOWN, comments, propagationType);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    isLinkCreated = true;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "CreateLinkedPackageLinkCore");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "CreateLinkedPackageLinkCore");
            return isLinkCreated;
        }

        /// <summary>Updates the linked package link core.</summary>
        /// <param name="fromPackageId">From package id.</param>
        /// <param name="toPackageId">To package id.</param>
        /// <param name="comments">The comments.</param>
        /// <param name="propagationType">Default propagation type.</param>
        /// <returns>Operation status.</returns>
        /// <exception cref="System.Exception"></exception>
        private bool UpdateLinkedPackageLinkCore(string fromPackageId, string toPackageId, string linkType, string comments = "", RevisionLink.RevPropagationType propagationType = RevisionLink.RevPropagationType.InstanceCreated)
        {
            // Unlike the create and remove methods, this takes the link type string directly from
            // the caller, so it can update any link kind the persistence layer accepts. Returns
            // true only on Success.
            DebugLogger.LogStart("VariantManagementRepository", "UpdateLinkedPackageLinkCore");
            bool isLinkUpdated = false;
            try
            {
                var controller = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()));
                // Comments and propagation type are handed on unchanged. A non-success status
                // leaves the result false without throwing.
                OperationResult operationResult = mPersistenceServer.VariantManagementPersistence.UpdateLinkFromPackageToPackage(fromPackageId, toPackageId, linkType, comments, propagationType);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    isLinkUpdated = true;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "UpdateLinkedPackageLinkCore");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "UpdateLinkedPackageLinkCore");
            return isLinkUpdated;
        }

        /// <summary>Gets the linked packages core.</summary>
        /// <param name="fromPackageId">From package id.</param>
        /// <param name="upLink">if set to <c>true</c> [up link].</param>
        /// <param name="versionId">The version id.</param>
        /// <returns>List&lt;RevisionLink.RevVersionPackageLinkInfo&gt;.</returns>
        /// <exception cref="System.Exception"></exception>
        private List<RevisionLink.RevVersionPackageLinkInfo> GetLinkedPackagesCore(string fromPackageId, bool upLink = true, string versionId = "")
        {
            // Returns the links of the chosen direction from the controller, optionally for one
            // versionId. A non-success status returns null, not an empty list, so callers must
            // check for null.
            DebugLogger.LogStart("VariantManagementRepository", "GetLinkedPackagesCore");
            List<RevisionLink.RevVersionPackageLinkInfo> revPackageLinksCollection = null;
            try
            {
                var controller = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()));
                OperationResult operationResult = controller.GetLinkedPackages(fromPackageId, upLink ? CONST_PKG_LINK_UP : CONST_PKG_LINK_DOWN, versionId: versionId);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // The direct cast throws InvalidCastException when Tag holds another type, and
                    // that exception is logged and rethrown. A null Tag gives a null result.
                    revPackageLinksCollection = (List<RevisionLink.RevVersionPackageLinkInfo>)operationResult.Tag;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "GetLinkedPackagesCore");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "GetLinkedPackagesCore");
            return revPackageLinksCollection;
        }

        /// <summary>Removes the linked package link core.</summary>
        /// <param name="fromPackageId">From package id.</param>
        /// <param name="toPackageId">To package id.</param>
        /// <returns>true if operation is successful; otherwise, false.</returns>
        /// <exception cref="System.Exception"></exception>
        private bool RemoveLinkedPackageLinkCore(string fromPackageId, string toPackageId, bool upLink = true)
        {
            // Removes the up or down link between two packages. The link type constant is chosen
            // by upLink exactly as in CreateLinkedPackageLinkCore. Returns true only on Success.
            DebugLogger.LogStart("VariantManagementRepository", "RemoveLinkedPackageLinkCore");
            bool isLinkRemoved = false;
            try
            {
                RevModelController controller = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()));
                OperationResult operationResult = mPersistenceServer.VariantManagementPersistence.RemoveLinkFromPackageToPackage(fromPackageId, toPackageId, upLink ? CONST_PKG_LINK_UP : CONST_PKG_LINK_DOWN);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    isLinkRemoved = true;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "RemoveLinkedPackageLinkCore");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "RemoveLinkedPackageLinkCore");
            return isLinkRemoved;
        }
        #endregion

        #region Subpackage
        /// <summary>Creates the sub package core.</summary>
        /// <param name="fromPackageId">From package id.</param>
        /// <param name="toPackageId">To package id.</param>
        /// <param name="comments">The comments.</param>
        /// <param name="propagationType">The default propagation type.</param>
        /// <returns>true if operation is successful; otherwise, false.</returns>
        /// <exception cref="System.Exception"></exception>
        private bool CreateSubPackageLinkCore(string fromPackageId, string toPackageId, string comments = "", RevisionLink.RevPropagationType propagationType = RevisionLink.RevPropagationType.InstanceCreated)
        {
            // Same as CreateLinkedPackageLinkCore, but with no direction: the link type is always
            // CONST_PKG_LINK_SUB_PACKAGE. Returns true only when persistence reports Success.
            DebugLogger.LogStart("VariantManagementRepository", "CreateLinkedPackageCore");
            bool isLinkCreated = false;
            try
            {
                RevModelController controller = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()));
                OperationResult operationResult = mPersistenceServer.VariantManagementPersistence.CreateLinkFromPackageToPackage(fromPackageId, toPackageId, CONST_PKG_LINK_SUB_PACKAGE, comments, propagationType);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    isLinkCreated = true;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "CreateSubPackageLinkCore");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "CreateSubPackageLinkCore");
            return isLinkCreated;
        }

        /// <summary>Gets the sub packages core.</summary>
        /// <param name="fromPackageId">From package id.</param>
        /// <param name="versionId">The version id.</param>
        /// <returns>List&lt;RevisionLink.RevVersionPackageLinkInfo&gt;.</returns>
        /// <exception cref="System.Exception"></exception>
        private List<RevisionLink.RevVersionPackageLinkInfo> GetSubPackagesCore(string fromPackageId, bool isIncludedAs, string versionId)
        {
            // Reads sub-package links through the controller. isIncludedAs and versionId go to
            // GetLinkedPackages as its third and fourth arguments, and versionId has no default
            // here. A non-success status returns null.
            DebugLogger.LogStart("VariantManagementRepository", "GetSubPackagesCore");
            List<RevisionLink.RevVersionPackageLinkInfo> revPackageLinksCollection = null;
            try
            {
                var controller = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()));
                OperationResult operationResult = controller.GetLinkedPackages(fromPackageId, CONST_PKG_LINK_SUB_PACKAGE, isIncludedAs, versionId);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // As in GetLinkedPackagesCore, a Tag of another type throws
                    // InvalidCastException and a null Tag yields null.
                    revPackageLinksCollection = (List<RevisionLink.RevVersionPackageLinkInfo>)operationResult.Tag;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "GetSubPackagesCore");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "GetSubPackagesCore");
            return revPackageLinksCollection;
        }

        /// <summary>Removes the sub package link core.</summary>
        /// <param name="fromPackageId">From package id.</param>
        /// <param name="toPackageId">To package id.</param>
        /// <returns>true if operation is successful; otherwise, false.</returns>
        /// <exception cref="System.Exception"></exception>
        private bool RemoveSubPackageLinkCore(string fromPackageId, string toPackageId)
        {
            // Removes the sub-package link between two packages with the fixed sub-package link
            // type. Returns true only on Success.
            DebugLogger.LogStart("VariantManagementRepository", "RemoveSubPackageLinkCore");
            bool isLinkRemoved = false;
            try
            {
                RevModelController controller = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()));
                OperationResult operationResult = mPersistenceServer.VariantManagementPersistence.RemoveLinkFromPackageToPackage(fromPackageId, toPackageId, CONST_PKG_LINK_SUB_PACKAGE);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    isLinkRemoved = true;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "RemoveSubPackageLinkCore");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "RemoveSubPackageLinkCore");
            return isLinkRemoved;
        }

        /// <summary>Adds the version identifier in linked and sub packages core.</summary>
        /// <param name="sourcePackageId">The source package identifier.</param>
        /// <param name="versionId">The version identifier.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        private bool AddVersionIDInLinkedAndSubPackagesCore(string sourcePackageId, string versionId)
        {
            // Hands sourcePackageId and versionId to one controller call that applies the version
            // id to the source's linked and sub packages. Returns true only when that single call
            // reports Success.
            DebugLogger.LogStart("VariantManagementRepository", "AddVersionIDInLinkedAndSubPackagesCore");
            bool isVersionIdAddedInAllPackages = false;
            try
            {
                RevModelController controller = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()));
                OperationResult operationResult = controller.AddVersionIdInLinkedAndSubPackages(sourcePackageId, versionId);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    isVersionIdAddedInAllPackages = true;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "AddVersionIDInLinkedAndSubPackagesCore");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "AddVersionIDInLinkedAndSubPackagesCore");
            return isVersionIdAddedInAllPackages;
        }
        #endregion

        #region Variant
        /// <summary>Removes the package variant link core.</summary>
        /// <param name="fromPackageId">From package id.</param>
        /// <param name="toPackageId">To package id.</param>
        /// <returns>true if operation is successful; otherwise, false.</returns>
        /// <exception cref="System.Exception"></exception>
        private bool RemovePackageVariantLinkCore(string fromPackageId, string toPackageId)
        {
            // Removes a variant link with the fixed CONST_PKG_LINK_VARIANT type, calling
            // persistence directly without creating a controller. Returns true only on Success.
            DebugLogger.LogStart("VariantManagementRepository", "RemovePackageVariantLinkCore");
            bool isLinkRemoved = false;
            try
            {
                OperationResult operationResult = mPersistenceServer.VariantManagementPersistence.RemoveLinkFromPackageToPackage(fromPackageId, toPackageId, CONST_PKG_LINK_VARIANT);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    isLinkRemoved = true;
                }
            }
            catch (Exception ex)
            {
                // Logged, log scope closed, then rethrown unchanged, as in the other link methods.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "RemovePackageVariantLinkCore");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "RemoveSubPackageLinkCore");
            return isLinkRemoved;
        }
        #endregion
        #endregion
    }
}
