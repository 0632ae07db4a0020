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
using torneTo.Web.Common.Entities.Variant_Management;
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
            return GetPreviousSmartDocFileModel<RevVersionPackage>(versionPackage.FileVersions.FileName, versionId, FileType.VariantManagement.ToString(), mResourceRepository);
        }

        /// <summary>
        /// The JSON model of the file at the version (a changeset id); a new T when nothing is read.
        /// </summary>
        private T GetPreviousSmartDocFileModel<T>(string filePath, string version, string fileType, ResourceRepository repository)
        {
            using (Stream contentStream = repository.GetPreviousVersionFile(filePath, fileType, false, version))
            {
                string data = contentStream == null ? string.Empty : new StreamReader(contentStream).ReadToEnd();
                return string.IsNullOrEmpty(data) ? Activator.CreateInstance<T>() : JsonConvert.DeserializeObject<T>(data);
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

        /// <summary>
        /// Appends the param and, depth first, every param linked below it.
        /// </summary>
        private void GetSmartReportParamFlatListFromHirarchy(SmartReportParam hirarchyParam, ref List<SmartReportParam> flatLstParam)
        {
            if (hirarchyParam != null)
            {
                flatLstParam.Add(hirarchyParam);
                foreach (SmartReportParam linkParam in hirarchyParam.Links ?? new List<SmartReportParam>())
                {
                    GetSmartReportParamFlatListFromHirarchy(linkParam, ref flatLstParam);
                }
            }
        }

        /// <summary>
        /// The variant group of each work item that has variants: the group of its first variant
        /// as source, else of its first variant as target.
        /// </summary>
        private Dictionary<int, string> GetWorkItemVariantGroupsCore(List<int> workItemIds)
        {
            var variantGroups = new Dictionary<int, string>();
            foreach (int workItemId in workItemIds.Distinct())
            {
                var variants = mVariantMongoController.GetVariantInfo(workItemId, Variant.COLLECTION_NAME).Tag as VariantCollection;
                Variant variant = variants?.TargetVariantCollection.FirstOrDefault() ?? variants?.SourceVariantCollection.FirstOrDefault();
                if (variant != null)
                {
                    variantGroups[workItemId] = variant.VariantGroup;
                }
            }
            return variantGroups;
        }

        /// <summary>
        /// The variants of the variant group.
        /// </summary>
        private List<Variant> GetWorkItemVariantsOfSameGroupCore(string variantGroup)
        {
            var groups = mVariantMongoController.GetVariantsByGroupName(new List<string> { variantGroup }).Tag as Dictionary<string, List<Variant>>;
            return groups != null && groups.ContainsKey(variantGroup) ? groups[variantGroup] : new List<Variant>();
        }

        /// <summary>
        /// The date (a DateTime string) in the collection's date pattern; the string as given when
        /// it is not a date.
        /// </summary>
        private string GetGeneralSettingDate(string date)
        {
            DateTime dateTime;
            if (!DateTime.TryParse(date, out dateTime))
            {
                return date;
            }
            string datePattern = CommonUtility.GetDatePatternFromSettings(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString(), mPersistenceServer.ServerSettings.Settings["collectionName"].ToString());
            return CommonUtility.GetFormattedDateTimePattern(dateTime, datePattern, 0, false, false);
        }

        /// <summary>
        /// The whole smart document of a package, named by its file or else by folder and name or
        /// id; the Tag is a SmartDocsResult.
        /// </summary>
        private OperationResult GetSmartDocsOnVersionPackageUnPaged(string filePath, string folder, string packageName, string packageId, float tzOffset = 0)
        {
            try
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    RevVersionPackage package = GetVersionPackageContentFromRepository(filePath, mResourceRepository);
                    if (package == null)
                    {
                        return new OperationResult(OperationStatusTypes.Failed, "Version package not found.");
                    }
                    folder = package.Folder;
                    packageName = package.VersionPackageName;
                    packageId = package.Id;
                }
                SmartDocsResult result = GetSmartDocsOnVersionPackageCoreUnPaged(folder, packageName, packageId, tzOffset);
                return result == null ? new OperationResult(OperationStatusTypes.Failed, "Version package not found.") : new OperationResult(OperationStatusTypes.Success, result);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                return new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
        }
    }
}
