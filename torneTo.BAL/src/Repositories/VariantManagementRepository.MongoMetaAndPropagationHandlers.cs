/*
 * Searches SmartDocs meta trees, looks up package files in Mongo and starts variant propagation
 * for a repository class that is split across files. Two private depth-first searches walk the
 * Children of a SmartDocsMetaInfo node to locate a section's parent or the section itself.
 * SearchIndexableMongoMeta picks a lookup chain from the search criteria and queries the package
 * collections through MongoSearchHelper, one or two queries in a row. Each step wraps its outcome
 * in an OperationResult. The two propagation handlers load a package's variant links and run a
 * PropagationManager add or delete for each link whose flags ask for it. The other interface
 * members return a fixed success or an empty list without reading their arguments.
 */
using torneTo.BAL.Models.VariantManagement;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Persistence.Implementation.Mongo;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace torneTo.BAL.Repositories {
    public partial class VariantManagementRepository : IContentModel, ISaveAsTemplateComponent, IVersionManagement, IRollback, IIndexableMongoMeta, ISyncToSourceControl {

        #region Private methods

        /// <summary>
        /// Depth-first, pre-order search of the descendants of smartDocsMetaInfo; the node passed
        /// in is never tested itself. For children A (with child C) and B, the visit order is A, C,
        /// B. The first match wins. The method returns null when nothing matches or when an
        /// exception is caught and logged.
        /// </summary>
        private SmartDocsMetaInfo FindParentRecursively(SmartDocsSection smartDocsSection, SmartDocsMetaInfo smartDocsMetaInfo, string sectionParentPath, string rootItemId) {
            DebugLogger.LogStart();
            try {
                foreach (var item in smartDocsMetaInfo.Children) {
                    // A parent match needs both the section's ParentId and the path. The item's
                    // ParentPath is first normalized against rootItemId by
                    // GetCompatibleParentPath, so it is compared in the same form as
                    // sectionParentPath.
                    if (item.Id == smartDocsSection.ParentId && GetCompatibleParentPath(item.ParentPath, rootItemId) == sectionParentPath) {
                        return item;
                    }

                    // Recursing before moving to the next sibling makes the search depth-first, so
                    // a match deep under an earlier child beats one on a later sibling.
                    var foundInChild = FindParentRecursively(smartDocsSection, item, sectionParentPath, rootItemId);
                    if (foundInChild != null) {
                        return foundInChild;
                    }
                }
            } catch (Exception ex) {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd();
            return null;
        }

        /// <summary>
        /// Same depth-first walk as FindParentRecursively, but it looks for the section's own node.
        /// </summary>
        private SmartDocsMetaInfo FindItemRecursively(SmartDocsSection smartDocsSection, SmartDocsMetaInfo smartDocsMetaInfo) {
            DebugLogger.LogStart();
            try {
                foreach (var item in smartDocsMetaInfo.Children) {
                    // Here the section's Id and its ParentPath are compared as stored, without
                    // GetCompatibleParentPath. The same Id may sit under several parents, and only
                    // the path tells those nodes apart.
                    if (item.Id == smartDocsSection.Id && item.ParentPath == smartDocsSection.ParentPath) {
                        return item;
                    }

                    var foundInChild = FindItemRecursively(smartDocsSection, item);
                    if (foundInChild != null) {
                        return foundInChild;
                    }
                }
            } catch (Exception ex) {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd();
            return null;
        }

        #endregion


        #region Mongo meta related methods

        /// <summary>
        /// Returns Success without reading or consuming any argument, including the stream.
        /// </summary>
        public OperationResult AddIndexableMongoMeta(Guid collectionId, string collectionName, Guid projectId, string projectName, Guid teamId, string teamName, Guid fileId, Stream content) {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult UpdateIndexableMongoMeta(Guid projectId, Guid fileId, Stream content) {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult DeleteIndexableMongoMeta(Guid projectId, List<Guid> fileIds, bool isSoftDelete) {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// The result's payload depends on the branch. The two path and template branches return
        /// the matched package-file list, the VersionId branch returns a single team guid, and
        /// failures carry a message.
        /// </summary>
        public OperationResult SearchIndexableMongoMeta(SearchClause searchClause, Guid collectionId = default) {
            DebugLogger.LogStart();
            // Starts as Failed, so every path that does not assign a result reports failure.
            OperationResult mgOperationResult = new OperationResult(OperationStatusTypes.Failed);
            try {
                List<ISearchPart> searchClauseRevVersionPackageFile = null;
                List<RevVersionPackageFile> packageFiles = null;
                List<string> fieldsToProject = null;
                List<RevVersionPackage> revVersionPackages = null;

                switch (searchClause.Criteria) {
                    // A single query: undeleted file entries whose "template" field equals
                    // searchClause.Data.
                    case SearchCriteria.SearchByRelServerPath:
                        searchClauseRevVersionPackageFile = new List<ISearchPart>
                        {
                            new SearchParam { Name = "template", Value = searchClause.Data, Operator = OperatorInParam.Equals, TypeofValue = typeof(string) },
                            new SearchOperator { OperatorBtwClauses = OperatorBtwClause.And },
                            new SearchParam { Name = "isDeleted", Value = false, Operator = OperatorInParam.Equals, TypeofValue = typeof(bool) },
                            new SearchOperator { OperatorBtwClauses = OperatorBtwClause.And },
                            new SearchParam { Name = "isFile", Value = true, Operator = OperatorInParam.Equals, TypeofValue = typeof(bool) },
                        };
                        // just the minimal we need to check if this is indeed the one
                        fieldsToProject = new List<string> { "_id", "fileContentId", "name" };
                        // Only _id, fileContentId and name are projected, which is enough to
                        // identify the file and keeps the documents small.
                        packageFiles = MongoSearchHelper.SearchAndProject<RevVersionPackageFile>("RevVersionPackageFF", searchClauseRevVersionPackageFile, fieldsToProject, false);
                        if (packageFiles?.Count > 0) {
                            mgOperationResult = new OperationResult(OperationStatusTypes.Success, packageFiles);
                        } else {
                            mgOperationResult = new OperationResult(OperationStatusTypes.Failed, "No package files found for SearchByRelServerPath.");
                            DebugLogger.LogError("No package files found for SearchByRelServerPath.");
                        }
                        break;
                    // A two-step lookup. It first finds template records with a matching
                    // TemplateGuid, then finds package files whose fileContentId is one of those
                    // records' PackageId values.
                    case SearchCriteria.SearchByTemplateGuid:
                        searchClauseRevVersionPackageFile = new List<ISearchPart>
                        {
                            new SearchParam { Name = "Template.TemplateGuid", Value = searchClause.Data, Operator = OperatorInParam.Equals, TypeofValue = typeof(string) },
                        };
                        // just the minimal we need to check if this is indeed the one
                        fieldsToProject = new List<string> { "_id" };
                        var templatePackageFiles = MongoSearchHelper.SearchAndProject<RevVersionPackageTemplate>("RevVersionPackageTemplate", searchClauseRevVersionPackageFile, fieldsToProject, false);
                        if (templatePackageFiles?.Count > 0) {
                            // The capacity is the number of matches, an upper bound, because
                            // entries that fail to parse are left out.
                            List<Guid> fileContentGuids = new List<Guid>(templatePackageFiles.Count);

                            // Iterate through templatePackageFiles and add valid GUIDs to the list
                            foreach (var templatePackageFile in templatePackageFiles) {
                                // A PackageId that does not parse as a Guid is skipped without an
                                // error. Only when every one fails does the branch report "No
                                // valid file content GUIDs".
                                if (Guid.TryParse(templatePackageFile.PackageId, out Guid fileContentGuid)) {
                                    fileContentGuids.Add(fileContentGuid);
                                }
                            }

                            if (fileContentGuids.Count > 0) {
                                // Search for package files with the updated fileContentId criteria
                                searchClauseRevVersionPackageFile = new List<ISearchPart> {
                                    new SearchParam { Name = "fileContentId", Value = fileContentGuids, Operator = OperatorInParam.In, TypeofValue = typeof(List<Guid>) },
                                    new SearchOperator { OperatorBtwClauses = OperatorBtwClause.And },
                                    new SearchParam { Name = "isDeleted", Value = false, Operator = OperatorInParam.Equals, TypeofValue = typeof(bool) },
                                    new SearchOperator { OperatorBtwClauses = OperatorBtwClause.And },
                                    new SearchParam { Name = "isFile", Value = true, Operator = OperatorInParam.Equals, TypeofValue = typeof(bool) },
                                };
                                fieldsToProject = new List<string>
                                {
                                    "_id",
                                    "fileContentId",
                                    "name"
                                };
                                packageFiles = MongoSearchHelper.SearchAndProject<RevVersionPackageFile>("RevVersionPackageFF", searchClauseRevVersionPackageFile, fieldsToProject, false);
                                if (packageFiles?.Count > 0) {
                                    mgOperationResult = new OperationResult(OperationStatusTypes.Success, packageFiles);
                                } else {
                                    mgOperationResult = new OperationResult(OperationStatusTypes.Failed, "No package files found for SearchByTemplateGuid.");
                                    DebugLogger.LogError("No package files found for SearchByTemplateGuid.");
                                }
                            } else {
                                mgOperationResult = new OperationResult(OperationStatusTypes.Failed, "No valid file content GUIDs found for SearchByTemplateGuid.");
                                DebugLogger.LogError("No valid file content GUIDs found for SearchByTemplateGuid.");
                            }
                        } else {
                            mgOperationResult = new OperationResult(OperationStatusTypes.Failed, "No template files found for SearchByTemplateGuid.");
                            DebugLogger.LogError("No template files found for SearchByTemplateGuid.");
                        }
                        break;
                    // Also a two-step lookup. Packages holding a version with this VersionId
                    // supply their Id as the fileContentId for the file query, and the result is
                    // the owning team's guid.
                    case SearchCriteria.VersionId:
                        searchClauseRevVersionPackageFile = new List<ISearchPart> {
                            new SearchParam { Name = "FileVersions.Versions.VersionId", Value = searchClause.Data, Operator = OperatorInParam.Equals, TypeofValue = typeof(string) }
                        };

                        // just the minimal we need to check if this is indeed the one
                        fieldsToProject = new List<string> { "_id" };
                        revVersionPackages = MongoSearchHelper.SearchAndProject<RevVersionPackage>("RevVersionPackage", searchClauseRevVersionPackageFile, fieldsToProject, false);

                        if (revVersionPackages?.Count > 0) {
                            List<Guid> fileContentGuids = new List<Guid>(revVersionPackages.Count);

                            foreach (var revVersionPackage in revVersionPackages) {
                                // Only package Ids that parse as Guids go into the second query.
                                if (Guid.TryParse(revVersionPackage.Id, out Guid fileContentGuid)) {
                                    fileContentGuids.Add(fileContentGuid);
                                }
                            }

                            if (fileContentGuids.Count > 0) {
                                // Search for package files with the updated fileContentId criteria
                                searchClauseRevVersionPackageFile = new List<ISearchPart> {
                                    new SearchParam { Name = "fileContentId", Value = fileContentGuids, Operator = OperatorInParam.In, TypeofValue = typeof(List<Guid>) },
                                    new SearchOperator { OperatorBtwClauses = OperatorBtwClause.And },
                                    new SearchParam { Name = "isDeleted", Value = false, Operator = OperatorInParam.Equals, TypeofValue = typeof(bool) },
                                    new SearchOperator { OperatorBtwClauses = OperatorBtwClause.And },
                                    new SearchParam { Name = "isFile", Value = true, Operator = OperatorInParam.Equals, TypeofValue = typeof(bool) },
                                };

                                // Only teamGuid is projected, because that is all this branch
                                // returns.
                                fieldsToProject = new List<string> { "teamGuid" };
                                packageFiles = MongoSearchHelper.SearchAndProject<RevVersionPackageFile>("RevVersionPackageFF", searchClauseRevVersionPackageFile, fieldsToProject, false);

                                if (packageFiles?.Count > 0) {
                                    // When several files match, only the first one's TeamGuid is
                                    // returned.
                                    var packageFile = packageFiles.FirstOrDefault();
                                    mgOperationResult = new OperationResult(OperationStatusTypes.Success, packageFile.TeamGuid);
                                } else {
                                    // Failures in this branch carry an empty string instead of a
                                    // message. The reason is written to the log only.
                                    mgOperationResult = new OperationResult(OperationStatusTypes.Failed, string.Empty);
                                    DebugLogger.LogError("No package files found for the given version ID.");
                                }
                            } else {
                                mgOperationResult = new OperationResult(OperationStatusTypes.Failed, string.Empty);
                                DebugLogger.LogError("No valid file content GUIDs found for the given version ID.");
                            }
                        } else {
                            mgOperationResult = new OperationResult(OperationStatusTypes.Failed, string.Empty);
                            DebugLogger.LogError("No file contents found for the given version ID.");
                        }
                        break;
                    default:
                        // Any criteria without its own case ends here as Failed, and the criteria
                        // value is logged.
                        mgOperationResult = new OperationResult(OperationStatusTypes.Failed, "Unsupported search criteria.");
                        DebugLogger.LogError($"Unsupported search criteria: {searchClause.Criteria}");
                        break;
                }
            } catch (Exception ex) {
                DebugLogger.LogError(ex);
                // A thrown exception replaces any partly built result with Failed and attaches the
                // exception.
                mgOperationResult = new OperationResult(OperationStatusTypes.Failed, "An error occurred during search operation.", ex);
            }
            
            DebugLogger.LogEnd();
            return mgOperationResult;
        }
        /// <summary>
        /// As async void with no await, the body runs on the caller's thread. The caller cannot
        /// await it or observe its outcome, and exceptions inside are caught and logged here.
        /// </summary>
        public async void AddPropagationOnELChangeSuccess(string packageId, RevWorkItemInfo contextRevWorkItemInfo, string parentPath, string linkType) {
            try {
                var packageLinks = GetPackageVariantsCore(packageId, true);
                foreach (var packageLink in packageLinks) {
                    // Bitwise tests on a flags value. A link is handled if it has Add or
                    // SourceNodeDeleted set, so flags Add|Delete pass, while flags Delete alone
                    // are skipped.
                    if ((packageLink.PropagationType & RevPropagationType.Add) == RevPropagationType.Add || (packageLink.PropagationType & RevPropagationType.SourceNodeDeleted) == RevPropagationType.SourceNodeDeleted) {
                        // A new PropagationManager is built for each qualifying link. It receives
                        // that link's Id and full flags together with the shared work item,
                        // parentPath and linkType.
                        var propagationManager = new Models.VariantManagement.PropagationManager(mRevWiFieldsDetailMode, mPersistenceServer, packageLink.Id, contextRevWorkItemInfo, packageLink.PropagationType, parentPath, linkType);
                        propagationManager.PerformAdd();
                    }
                }
            } catch (Exception ex) {
                DebugLogger.LogError(ex);
            }
        }
        /// <summary>
        /// Mirrors the add handler for deletions, with the same fire-and-forget behaviour and the
        /// same logging of exceptions.
        /// </summary>
        public async void AddPropagationOnELDeleteSuccess(string packageId, RevWorkItemInfo contextRevWorkItemInfo, string parentPath) {
            try {
                var packageLinks = GetPackageVariantsCore(packageId, true);
                foreach (var packageLink in packageLinks) {
                    // Delete or SourceNodeDeleted qualifies. A link flagged SourceNodeDeleted is
                    // therefore propagated by both this handler and the add handler.
                    if ((packageLink.PropagationType & RevPropagationType.Delete) == RevPropagationType.Delete || (packageLink.PropagationType & RevPropagationType.SourceNodeDeleted) == RevPropagationType.SourceNodeDeleted) {
                        // No link type is passed for deletions, so the linkType argument is null.
                        var propagationManager = new Models.VariantManagement.PropagationManager(mRevWiFieldsDetailMode, mPersistenceServer, packageLink.Id, contextRevWorkItemInfo, packageLink.PropagationType, parentPath, null);
                        propagationManager.PerformDelete();
                    }
                }
            } catch (Exception ex) {
                DebugLogger.LogError(ex);
            }
        }
        #endregion

        #region Search methods

        /// <summary>
        /// Ignores fileIds and returns a new empty list.
        /// </summary>
        public List<Guid> FilterFileIds(List<Guid> fileIds) {
            return new List<Guid>();
        }

        /// <summary>
        /// Returns Success without reading projectIds.
        /// </summary>
        public OperationResult BeforeBackwardCompatibilityHandling(List<Guid> projectIds) {
            return new OperationResult(OperationStatusTypes.Success);
        }
        #endregion
    }
}
