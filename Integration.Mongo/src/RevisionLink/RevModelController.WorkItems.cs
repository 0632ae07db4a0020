using System;
using System.Collections.Generic;
using System.Linq;
using Integration.Mongo.Utility;
using MongoDB.Driver;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;

namespace Integration.Mongo.RevisionLink
{
    /// <summary>
    /// The work items of a version package: its root items and the links between its items, each
    /// work item named by its path in the package. The workspace names the package's workspace;
    /// the package id alone finds the package.
    /// </summary>
    public partial class RevModelController
    {
        #region Work Items of a Version Package

        /// <summary>
        /// Stores the work item info in the package: a top-level item (no parent path) joins the
        /// root items unless one has its path; the info of an item under a parent replaces its
        /// copies on the package's links. Returns the position of the stored info (in the root
        /// items, else of the first link to it), or -1 when the package or the item is not found.
        /// </summary>
        public int AddWorkItemInfo(string packageId, string workspaceId, RevWorkItemInfo workItemInfo)
        {
            RevVersionPackage package = FindPackage(packageId);
            if (package == null)
            {
                return -1;
            }
            int index;
            if (string.IsNullOrEmpty(workItemInfo.ParentPath))
            {
                package.RootItems = package.RootItems ?? new List<RevWorkItemInfo>();
                index = package.RootItems.FindIndex(item => item.Path == workItemInfo.Path);
                if (index < 0)
                {
                    package.RootItems.Add(workItemInfo);
                    index = package.RootItems.Count - 1;
                }
            }
            else
            {
                List<RevLink> links = package.Items ?? new List<RevLink>();
                index = links.FindIndex(link => link.ToWorkItem.Path == workItemInfo.Path);
                foreach (RevLink link in links)
                {
                    if (link.FromWorkItem.Path == workItemInfo.Path)
                    {
                        link.FromWorkItem = workItemInfo;
                    }
                    if (link.ToWorkItem.Path == workItemInfo.Path)
                    {
                        link.ToWorkItem = workItemInfo;
                    }
                }
                if (index < 0)
                {
                    return -1;
                }
            }
            SavePackage(package);
            return index;
        }

        /// <summary>
        /// Takes the work item (by its path) out of the package's root items; its links stay.
        /// </summary>
        public OperationResult RemoveWorkItemInfo(string packageId, string workspaceId, RevWorkItemInfo workItemInfo)
        {
            return MongoUtility.Run(() =>
            {
                RevVersionPackage package = FindPackage(packageId);
                if (package == null || package.RootItems == null || package.RootItems.RemoveAll(item => item.Path == workItemInfo.Path) == 0)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "Work item not found in the version package.");
                }
                SavePackage(package);
                return new OperationResult(OperationStatusTypes.Success);
            });
        }

        /// <summary>
        /// Links the two work items in the package, unless they are linked with the link type already.
        /// </summary>
        public OperationResult AddWorkItemLink(RevLinkParam linkParam)
        {
            return MongoUtility.Run(() =>
            {
                RevVersionPackage package = FindPackage(linkParam.VersionPackageId);
                if (package == null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "Version package not found.");
                }
                package.Items = package.Items ?? new List<RevLink>();
                if (package.Items.Exists(link => IsLink(link, linkParam)))
                {
                    return new OperationResult(OperationStatusTypes.Failed, "The work items are already linked.");
                }
                var newLink = new RevLink
                {
                    Id = Guid.NewGuid().ToString(),
                    CollectionId = mCollectionId,
                    FromWorkItem = linkParam.FromWorkItemInfo,
                    ToWorkItem = linkParam.ToWorkitemInfo,
                    LinkType = linkParam.LinkType,
                    IterationPath = linkParam.IterationPath,
                    ParameterValues = linkParam.ParameterValues,
                    AddedBy = UserName,
                    AddedDateUtc = DateTime.UtcNow,
                    LastUpdatedBy = UserName,
                    LastUpdatedUtc = DateTime.UtcNow
                };
                package.Items.Add(newLink);
                SavePackage(package);
                return new OperationResult(OperationStatusTypes.Success, newLink);
            });
        }

        /// <summary>
        /// Removes the package's links of the link type from the one work item to the other.
        /// </summary>
        public OperationResult RemoveWorkItemLink(RevLinkParam linkParam)
        {
            return MongoUtility.Run(() =>
            {
                RevVersionPackage package = FindPackage(linkParam.VersionPackageId);
                if (package == null || package.Items == null || package.Items.RemoveAll(link => IsLink(link, linkParam)) == 0)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "The work items are not linked in the version package.");
                }
                SavePackage(package);
                return new OperationResult(OperationStatusTypes.Success);
            });
        }

        /// <summary>
        /// Records the shared steps on every copy of the test case in the package.
        /// </summary>
        public OperationResult AddSharedStepsInfo(RevSharedStepParam sharedStepParam)
        {
            return UpdateTestCaseCopies(sharedStepParam, testCase => testCase.SharedStepsRevInfo = new List<RevSharedStepsInfo>(sharedStepParam.SharedStepInfoList ?? new List<RevSharedStepsInfo>()));
        }

        /// <summary>
        /// Takes the given shared steps (all of them without a list) off every copy of the test case in the package.
        /// </summary>
        public OperationResult RemoveSharedStepsInfo(RevSharedStepParam sharedStepParam)
        {
            return UpdateTestCaseCopies(sharedStepParam, testCase =>
            {
                if (testCase.SharedStepsRevInfo != null)
                {
                    testCase.SharedStepsRevInfo.RemoveAll(info => sharedStepParam.SharedStepInfoList == null
                        || sharedStepParam.SharedStepInfoList.Exists(removed => removed.SharedStepsWorkItem?.Path == info.SharedStepsWorkItem?.Path));
                }
            });
        }

        /// <summary>
        /// The children of the work item at parentPath in the package: the direct ones and those
        /// up to levelsBelow levels further down; the Tag is a RevChildrenRelationsInfo.
        /// </summary>
        public OperationResult LoadPackageChildItems(string packageId, string parentPath, int levelsBelow)
        {
            return MongoUtility.Run(() =>
            {
                RevVersionPackage package = FindPackage(packageId);
                if (package == null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "Version package not found.");
                }
                var relations = new RevChildrenRelationsInfo { ParentItemPath = parentPath };
                var parents = new List<string> { parentPath };
                for (int depth = 1; depth <= levelsBelow + 1 && parents.Count > 0; depth++)
                {
                    List<RevLink> links = (package.Items ?? new List<RevLink>()).FindAll(link => parents.Contains(link.FromWorkItem.Path));
                    relations.ChildRelations.AddRange(links.Select(link => new RevChildRelationInfo { ChildItemPath = link.ToWorkItem.Path, ChildLinkType = link.LinkType, Depth = depth }));
                    parents = links.Select(link => link.ToWorkItem.Path).Distinct().ToList();
                }
                return new OperationResult(OperationStatusTypes.Success, relations);
            });
        }

        #endregion

        #region Private Methods

        private static bool IsLink(RevLink link, RevLinkParam linkParam)
        {
            return link.FromWorkItem.Path == linkParam.FromWorkItemInfo.Path && link.ToWorkItem.Path == linkParam.ToWorkitemInfo.Path && link.LinkType == linkParam.LinkType;
        }

        private OperationResult UpdateTestCaseCopies(RevSharedStepParam sharedStepParam, Action<RevWorkItemInfo> update)
        {
            return MongoUtility.Run(() =>
            {
                RevVersionPackage package = FindPackage(sharedStepParam.VersionPackageId);
                string path = sharedStepParam.TestCaseInfo.Path;
                List<RevWorkItemInfo> copies = package == null ? new List<RevWorkItemInfo>()
                    : (package.RootItems ?? new List<RevWorkItemInfo>()).Concat((package.Items ?? new List<RevLink>()).SelectMany(link => new[] { link.FromWorkItem, link.ToWorkItem }))
                        .Where(item => item.Path == path).ToList();
                if (copies.Count == 0)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "Test case not found in the version package.");
                }
                copies.ForEach(update);
                SavePackage(package);
                return new OperationResult(OperationStatusTypes.Success);
            });
        }

        private void SavePackage(RevVersionPackage package)
        {
            Stamp(package);
            mPackages.ReplaceOne(p => p.Id == package.Id, package);
        }

        #endregion
    }
}
