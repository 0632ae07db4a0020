using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Integration.Mongo.RevisionLink;
using Newtonsoft.Json;
using torneTo.BAL.Models.VariantManagement;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Persistence;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// Lookups of VariantManagementRepository over a package, its file and its template, and what
    /// follows in the package store when a package file is added, renamed or deleted. A package
    /// file's content id is the id of its package.
    /// </summary>
    public partial class VariantManagementRepository
    {
        /// <summary>
        /// The items of the package's template for the work item type, at any level of the template.
        /// </summary>
        private SmartDocsTemplateItemCollection GetTemplateItemsByType(RevVersionPackage package, string workItemType)
        {
            var items = new SmartDocsTemplateItemCollection();
            SmartDocsTemplate template = VariantManagementUtility.GetSmartDocsTemplate(mPersistenceServer, package.Template, package.Id);
            var pending = new Stack<SmartDocsTemplateItem>(template?.WIMappings ?? new List<SmartDocsTemplateItem>());
            var visited = new HashSet<SmartDocsTemplateItem>();
            while (pending.Count > 0)
            {
                SmartDocsTemplateItem item = pending.Pop();
                // Recursive items can lead back to themselves, so each item is looked at once.
                if (!visited.Add(item))
                {
                    continue;
                }
                if (item.wiType == workItemType)
                {
                    items.Add(item);
                }
                (item.links ?? new SmartDocsTemplateItemCollection()).ForEach(pending.Push);
            }
            return items;
        }

        /// <summary>
        /// The stored package of the package file; null when the file or its package is not found.
        /// </summary>
        private RevVersionPackage GetVersionPackageContentFromRepository(string filePath, ResourceRepository resourceRepository)
        {
            ISourceControlFile packageFile = resourceRepository.GetFileWithoutId(filePath);
            if (packageFile == null)
            {
                return null;
            }
            var controller = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()));
            return controller.GetVersionPackage(packageFile.FileContentGuid.ToString()).Tag as RevVersionPackage;
        }

        /// <summary>
        /// The package as it was at the version: the version file (FileVersions.FileName) at the
        /// version's changeset. docTemplate, when not yet set, becomes the template the version was
        /// made with.
        /// </summary>
        private RevVersionPackage GetPackageVersionContent(string versionId, RevVersionPackage versionPackage, ref SmartDocsTemplate docTemplate)
        {
            if (versionPackage == null || versionPackage.FileVersions == null || versionPackage.FileVersions.Versions == null)
            {
                return null;
            }
            VersionMeta version = versionPackage.FileVersions.Versions.FirstOrDefault(meta => meta != null && !meta.IsDeleted && meta.VersionId == versionId);
            if (version == null)
            {
                return null;
            }
            docTemplate = docTemplate ?? version.Template;
            using (Stream stream = mResourceRepository.GetPreviousVersionFile(versionPackage.FileVersions.FileName, FileType.VariantManagement.ToString(), false, versionId))
            {
                return stream == null ? null : JsonConvert.DeserializeObject<RevVersionPackage>(new StreamReader(stream).ReadToEnd());
            }
        }

        /// <summary>
        /// The root of a new package: a work item info of the template's top type titled with the
        /// package name, not yet bound to a work item.
        /// </summary>
        private RevWorkItemInfo CreatePackageRoot(string packageName, SmartDocsTemplate template)
        {
            return new RevWorkItemInfo
            {
                Type = template.WIMappings?.FirstOrDefault()?.wiType,
                IsLive = true,
                ParentPath = string.Empty,
                FieldValues = new RevWorkItemFieldValues { Fields = new List<RevDisplayProp> { new RevDisplayProp { Name = "Title", Value = packageName } } }
            };
        }

        private string GetProjectIdFromAccessToken(string accessTokenKey)
        {
            return mPersistenceServer.ConnectedProjectId(accessTokenKey);
        }

        /// <summary>
        /// Records the added package file in the package store.
        /// </summary>
        public void AfterAddFile(ScFileItem fileItem, string accessTokenKey = "", string newFileRelServerPath = "")
        {
            mPersistenceServer.VariantManagementPersistence.AddPackage(fileItem);
        }

        public void AfterRenameFile(string oldServerPath, string newServerPath, bool isFile, string newName, string oldName, bool isWithWorkItemId)
        {
            mPersistenceServer.VariantManagementPersistence.RenamePackage(oldServerPath, newServerPath, isFile, newName, oldName, isWithWorkItemId);
        }

        public void AfterDeletedFile(string relServerPath, bool isFile, DeleteJobData deleteJobData)
        {
            mPersistenceServer.VariantManagementPersistence.DeletePackage(relServerPath, isFile, deleteJobData);
        }
    }
}
