using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Integration.Mongo.RevisionLink;
using Newtonsoft.Json;
using torneTo.BAL.Models.VariantManagement;
using torneTo.Web.Common;
using torneTo.Web.Common.Utility;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Entities.SmartDocs;
using torneTo.Web.Common.Entities.Variant_Management;
using torneTo.Web.Common.Interfaces;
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
        private const string CONST_VERSION_MANAGEMENT_SUBFOLDER_NAME = "PackageManagement";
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
        /// The root of a new package: a new work item of the template's top type titled with the
        /// package name (the context that items are added under and that new items inherit from).
        /// </summary>
        private RevWorkItemInfo CreatePackageRoot(string packageName, SmartDocsTemplate template)
        {
            string type = string.IsNullOrEmpty(template.RootWI) ? template.WIMappings?.FirstOrDefault()?.wiType : template.RootWI;
            OperationResult result = mPersistenceServer.ServerElements.Create(type, new Dictionary<string, string> { { "System.Title", packageName } });
            IServerElement root = result.OperationStatus == OperationStatusTypes.Success ? (IServerElement)result.Tag : null;
            if (root == null || root.Save(true).OperationStatus != OperationStatusTypes.Success)
            {
                throw new Exception("Failed to create the package root work item of type: " + type + ", message: '" + result.Message + "'");
            }
            return new RevWorkItemInfo
            {
                WorkItemId = root.Id,
                Type = type,
                WorkItemRev = root.Rev,
                WorkItemUpdateId = root.UpdateId,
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

        /// <summary>
        /// Splits the revisions into lists in which each work item appears once, in order: the
        /// first revision of every work item in the first list, a second revision in the second...
        /// </summary>
        private void DistintWorkItemWithRev(List<List<RevWorkItemInfo>> distinctRevInfoLists, List<RevWorkItemInfo> revInfos)
        {
            foreach (RevWorkItemInfo revInfo in revInfos)
            {
                List<RevWorkItemInfo> list = distinctRevInfoLists.FirstOrDefault(infos => !infos.Any(info => info.WorkItemId == revInfo.WorkItemId));
                if (list == null)
                {
                    list = new List<RevWorkItemInfo>();
                    distinctRevInfoLists.Add(list);
                }
                list.Add(revInfo);
            }
        }

        /// <summary>
        /// The ids of the source and target work items of the variants, each once.
        /// </summary>
        private int[] GetDistinctWorkItemIds(VariantCollection variantCollection)
        {
            return variantCollection.SourceVariantCollection.Concat(variantCollection.TargetVariantCollection)
                .SelectMany(variant => new[] { variant.SourceWorkItem, variant.TargetWorkItem }).Where(info => info != null)
                .Select(info => info.WorkItemId).Distinct().ToArray();
        }

        /// <summary>
        /// Fills what the variants show but do not store: titles and assignees of their work
        /// items, the target's layout and the creation date in the collection's pattern.
        /// </summary>
        private void UpdateVariantCollectionForGet(List<IServerElement> workItems, List<Variant> variants)
        {
            foreach (Variant variant in variants)
            {
                foreach (VariantWorkItemInfo info in new[] { variant.SourceWorkItem, variant.TargetWorkItem }.Where(info => info != null))
                {
                    IServerElement workItem = workItems.Find(element => element.Id == info.WorkItemId);
                    if (workItem != null)
                    {
                        info.WorkItemTitle = workItem.Title;
                        info.AssignedTo = workItem.Properties.Contains("System.AssignedTo") ? workItem.Properties["System.AssignedTo"].Value?.ToString() : null;
                    }
                }
                IServerElement target = variant.TargetWorkItem == null ? null : workItems.Find(element => element.Id == variant.TargetWorkItem.WorkItemId);
                variant.WorkItemLayout = target?.GetWorkItemLayoutInfo(false);
                variant.CreatedDateAsString = GetGeneralSettingDate(variant.CreatedDate.ToString());
            }
        }

        /// <summary>
        /// Copies the values of the copy's editable fields onto the variant in the same project.
        /// </summary>
        private void CopyFieldsToSameProject(IServerElement copyServerElement, ref IServerElement targetServerElement, CreateVariantInfo createVariantInfo)
        {
            CopyFieldValues(copyServerElement, targetServerElement, new string[0]);
        }

        /// <summary>
        /// Copies the source's field values onto the variant in the target project, where it has
        /// the field and can edit it; project, area and iteration stay the target project's.
        /// </summary>
        private void CopyFields(string targetProjectName, IServerElement sourceServerElement, IServerElement targetServerElement, CreateVariantInfo createVariantInfo, IPersistenceServer secondaryPersistenceServer)
        {
            CopyFieldValues(sourceServerElement, targetServerElement, new[] { "System.TeamProject", "System.AreaPath", "System.IterationPath", "System.AreaId", "System.IterationId" });
        }

        private static void CopyFieldValues(IServerElement source, IServerElement target, string[] skippedFields)
        {
            for (int index = 0; index < source.Properties.Count; index++)
            {
                IServerElementProperty field = source.Properties[index];
                if (field == null || skippedFields.Contains(field.ReferenceName) || !target.Properties.Contains(field.ReferenceName))
                {
                    continue;
                }
                IServerElementProperty targetField = target.Properties[field.ReferenceName];
                if (targetField.IsEditable && !targetField.IsComputed)
                {
                    targetField.Value = field.Value;
                }
            }
        }

        /// <summary>
        /// Copies every attachment of the source onto the variant; a failed copy is logged.
        /// </summary>
        private void CopyAttachments(IServerElement sourceServerElement, IServerElement targetServerElement)
        {
            for (int index = 0; index < sourceServerElement.Attachments.Count; index++)
            {
                IServerElementAttachment attachment = sourceServerElement.Attachments[index];
                OperationResult result = attachment == null ? null : sourceServerElement.CopyAttachmentTo(attachment.Id, targetServerElement);
                if (result != null && result.OperationStatus != OperationStatusTypes.Success)
                {
                    DebugLogger.LogError(string.Format("Failed to copy attachment {0} of work item {1}: {2}", attachment.Id, sourceServerElement.Id, result.Message));
                }
            }
        }

        /// <summary>
        /// Links the variant to the work items the request names, with their link types.
        /// </summary>
        private void CopyLinks(CreateVariantInfo createVariantInfo, IServerElement sourceServerElement, IServerElement targetServerElement)
        {
            WorkItemInfoWithLinks links = createVariantInfo.WorkItemLinksInfo;
            if (links == null || links.LinkWId == null || links.LinkType == null)
            {
                return;
            }
            for (int index = 0; index < links.LinkWId.Count && index < links.LinkType.Count; index++)
            {
                OperationResult result = targetServerElement.CreateLinkToExistingWorkItem(new[] { links.LinkWId[index] }, links.LinkType[index], createVariantInfo.LinkComment);
                if (result.OperationStatus != OperationStatusTypes.Success)
                {
                    DebugLogger.LogError(string.Format("Failed to link variant {0} to work item {1}: {2}", targetServerElement.Id, links.LinkWId[index], result.Message));
                }
            }
        }

        /// <summary>
        /// When the work item's parent path names no item of the package (the parent was
        /// switched), the work item moves under the last live item of the parent's work item.
        /// </summary>
        private void ChangeParentInfoIfLastLiveExists(RevVersionPackage package, List<RevWorkItemInfo> rootItems, string parentPath, RevWorkItemInfo workItemInfo)
        {
            if (string.IsNullOrEmpty(parentPath) || string.IsNullOrEmpty(workItemInfo.ParentPath))
            {
                return;
            }
            List<RevWorkItemInfo> items = (rootItems ?? new List<RevWorkItemInfo>()).Concat((package.Items ?? new List<RevLink>()).Select(link => link.ToWorkItem)).ToList();
            if (items.Any(item => item.Path == workItemInfo.ParentPath))
            {
                return;
            }
            // The last segment of a path is the parent's key, "id_updateId_isLive".
            string parentKey = workItemInfo.ParentPath.Substring(workItemInfo.ParentPath.LastIndexOf('\\') + 1);
            int parentId;
            if (int.TryParse(parentKey.Split('_')[0], out parentId))
            {
                RevWorkItemInfo lastLive = items.LastOrDefault(item => item.IsLive && item.WorkItemId == parentId);
                if (lastLive != null)
                {
                    workItemInfo.ParentPath = lastLive.Path;
                }
            }
        }

        /// <summary>
        /// Puts the work item where its context says: a top-level item among the root items, any
        /// other one linked from the item at its parent path with the link type, unless it is already.
        /// </summary>
        private void UpdateLinkInfoAsPerContext(RevVersionPackage package, string parentPath, RevWorkItemInfo workItemInfo, string linkType)
        {
            package.Items = package.Items ?? new List<RevLink>();
            if (string.IsNullOrEmpty(workItemInfo.ParentPath))
            {
                if (!package.RootItems.Any(item => item.Path == workItemInfo.Path))
                {
                    package.RootItems.Add(workItemInfo);
                }
                return;
            }
            RevWorkItemInfo parent = package.RootItems.Concat(package.Items.Select(link => link.ToWorkItem)).FirstOrDefault(item => item.Path == workItemInfo.ParentPath);
            if (parent != null && !package.Items.Any(link => link.FromWorkItem.Path == parent.Path && link.ToWorkItem.Path == workItemInfo.Path))
            {
                package.Items.Add(new RevLink { Id = Guid.NewGuid().ToString(), FromWorkItem = parent, ToWorkItem = workItemInfo, LinkType = linkType });
            }
        }

        /// <summary>
        /// A package file's content is given by the caller: a package is kept in the package store
        /// and its file names it by content id, so the content is taken as it is; none is made
        /// without one.
        /// </summary>
        public Stream GetContentModel(string name, string parentFolder, string templateName, Stream content)
        {
            return content;
        }

        /// <summary>
        /// Writes the package, its live work items fixed at the given update ids, as the next
        /// version of its version file (a new file in the PackageManagement folder the first time,
        /// and for a copy to another team); the version file's path, empty when it was not written.
        /// </summary>
        private string CreateVersionCore(RevVersionPackage versionPackage, ResourceRepository resourceRepository, string accessTokenKey, ResourceRepository secondaryResourceRepository, bool isSameProjectDifferentTeam, Dictionary<int, int> liveWorkItemUpdateIds)
        {
            ResourceRepository repository = isSameProjectDifferentTeam ? secondaryResourceRepository : resourceRepository;
            var version = JsonConvert.DeserializeObject<RevVersionPackage>(JsonConvert.SerializeObject(versionPackage));
            if (liveWorkItemUpdateIds != null)
            {
                foreach (RevWorkItemInfo info in (version.RootItems ?? new List<RevWorkItemInfo>()).Concat((version.Items ?? new List<RevLink>()).SelectMany(link => new[] { link.FromWorkItem, link.ToWorkItem })))
                {
                    if (info != null && info.IsLive && liveWorkItemUpdateIds.ContainsKey(info.WorkItemId))
                    {
                        info.WorkItemUpdateId = liveWorkItemUpdateIds[info.WorkItemId];
                    }
                }
            }
            using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(version))))
            {
                string versionFileName = versionPackage.FileVersions?.FileName;
                if (!isSameProjectDifferentTeam && !string.IsNullOrEmpty(versionFileName))
                {
                    repository.CheckInFile(versionFileName, stream, FileType.VariantManagement.ToString());
                    return versionFileName;
                }
                string folderPath = "/" + CONST_VERSION_MANAGEMENT_SUBFOLDER_NAME;
                if (!repository.CheckFolderAlreadyExist(CONST_VERSION_MANAGEMENT_SUBFOLDER_NAME, "/", FileType.VariantManagement.ToString()))
                {
                    folderPath = repository.AddFolder(CONST_VERSION_MANAGEMENT_SUBFOLDER_NAME, "/", FileType.VariantManagement.ToString())?.RelServerPath;
                }
                return folderPath == null ? string.Empty : repository.AddFile(Guid.NewGuid().ToString(), folderPath, FileType.VariantManagement.ToString(), stream, accessTokenKey: accessTokenKey)?.RelServerPath ?? string.Empty;
            }
        }

        /// <summary>
        /// Gives the package the structure it had at the version (root, root items, links,
        /// excluded items and variants); the VersionContent is the package as restored.
        /// </summary>
        public RollbackVersionResult RollbackVersion(RollbackVersionParam rollbackParam, float tzoffset = 0)
        {
            var result = new RollbackVersionResult { WaStatusCode = WAStatusCode.Rollback_Not_Posssible };
            try
            {
                RevVersionPackage package = GetVersionPackageContentFromRepository(rollbackParam.FilePath, mResourceRepository);
                SmartDocsTemplate template = null;
                RevVersionPackage version = string.IsNullOrEmpty(rollbackParam.VersionId) ? null : GetPackageVersionContent(rollbackParam.VersionId, package, ref template);
                if (package == null || version == null || version.PackageRoot == null)
                {
                    result.WaStatusCode = WAStatusCode.Rollback_File_Not_Found;
                    return result;
                }
                package.PackageRoot = version.PackageRoot;
                package.RootItems = version.RootItems;
                package.Items = version.Items;
                package.ExcludedWorkItems = version.ExcludedWorkItems;
                package.PackageVariants = version.PackageVariants;
                result.OperationStatus = mPersistenceServer.VariantManagementPersistence.UpdatePackage(package).OperationStatus == OperationStatusTypes.Success;
                result.WaStatusCode = result.OperationStatus ? WAStatusCode.Rollback_Successfull : WAStatusCode.RollbackFailed;
                result.VersionContent = result.OperationStatus ? CommonUtility.Serialize(package) : null;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                result.WaStatusCode = WAStatusCode.RollbackFailed;
            }
            return result;
        }

        /// <summary>
        /// A package template is a smart document file whose template is used as it is.
        /// </summary>
        public string BeforAddTemplateFile(string fileContent, bool isCalledFromTemplateDesigner, bool withContent, ref string tempGuidId, ref bool isMetaTemplate, bool loadDocumentTemplateFiles)
        {
            return fileContent;
        }

        /// <summary>
        /// The template fits the project when the project has every work item type it maps, at any level.
        /// </summary>
        public OperationResult CheckTemplateCompatiblity(string fileContent, IList<string> persistenceWorkItemList)
        {
            SmartDocsTemplate template = string.IsNullOrEmpty(fileContent) ? null : CommonUtility.Deserialize<SmartDocsFile>(fileContent)?.Template;
            var pending = new Stack<SmartDocsTemplateItem>(template?.WIMappings ?? new List<SmartDocsTemplateItem>());
            var visited = new HashSet<SmartDocsTemplateItem>();
            while (pending.Count > 0)
            {
                SmartDocsTemplateItem item = pending.Pop();
                if (!visited.Add(item))
                {
                    continue;
                }
                if (!persistenceWorkItemList.Contains(item.wiType))
                {
                    return new OperationResult(OperationStatusTypes.Failed, string.Format("Work item type {0} is not in the project.", item.wiType));
                }
                (item.links ?? new SmartDocsTemplateItemCollection()).ForEach(pending.Push);
            }
            return new OperationResult(template == null ? OperationStatusTypes.Failed : OperationStatusTypes.Success);
        }

        /// <summary>
        /// A package file has no content of its own to give: its package is in the package store.
        /// </summary>
        public string GetFileContent(string newFileName, string fileServerPath, bool excludeDeletedWIType)
        {
            return null;
        }

        /// <summary>
        /// Packages keep no template stream of their own.
        /// </summary>
        public Stream GetTemplateFileContent(string templateName, string areaPath = null, string templateGuid = null, bool isCalledFromTemplateDesigner = false)
        {
            return null;
        }

        /// <summary>
        /// Packages index no template copies in Mongo.
        /// </summary>
        public void AddTemplateFileCopiesInBulkToMongo(ScItemCollection scItems)
        {
        }

        public List<SmartDoctemplateInfo> GetTemplatesInfo(List<string> filePaths)
        {
            return new List<SmartDoctemplateInfo>();
        }

        public List<UpdateTemplateStatus> UpdateAllTemplate(List<string> filePaths)
        {
            return new List<UpdateTemplateStatus>();
        }

        /// <summary>
        /// The packages the package is a variant of (UpLinks) and its own variants (DownLinks);
        /// the Tag is a RevVersionPackageLinkInfoDual.
        /// </summary>
        public OperationResult GetVariantPackages(string fromPackageId)
        {
            try
            {
                return new OperationResult(OperationStatusTypes.Success, new RevVersionPackageLinkInfoDual
                {
                    UpLinks = GetPackageVariantsReversedCore(fromPackageId) ?? new List<RevVersionPackageLinkInfo>(),
                    DownLinks = GetPackageVariantsCore(fromPackageId) ?? new List<RevVersionPackageLinkInfo>()
                });
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                return new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
        }

        /// <summary>
        /// Adds a new work item of the type (and title) under the context section and puts its
        /// sections in the cached page in document order; the Tag is a SmartDocsResult with the
        /// context section first, the new sections after it and where the first one is on the page.
        /// </summary>
        public OperationResult AddNewWorkItem(SmartDocsSection contextSmartDocsSection, SmartDocDisplayPropsCollection columns, string workItemType, string pagingUniqueId, string workItemTitle = null, float tzOffset = 0)
        {
            DebugLogger.LogStart("VariantManagementRepository", "AddNewWorkItem");
            OperationResult opResult;
            try
            {
                // As when adding existing work items, the cached page must exist before anything is created.
                if (!RedisHelper.KeyExist(pagingUniqueId))
                {
                    throw new Exception("Paging Unique ID not found.");
                }
                RevSmartDocsPagingCache pagingCache = RedisHelper.Get<RevSmartDocsPagingCache>(pagingUniqueId);
                SmartDocsSectionCollection generated = AddNewWorkItemCore(contextSmartDocsSection, columns, workItemType, workItemTitle, true, tzOffset);
                List<SmartDocsSection> newSections = generated.FindAll(section => section.UniqueId != contextSmartDocsSection.UniqueId);
                if (newSections.Count == 0)
                {
                    opResult = new OperationResult(OperationStatusTypes.Failed);
                }
                else
                {
                    int contextIndex = pagingCache.SmartDocsSections.FindIndex(section => section.UniqueId == contextSmartDocsSection.UniqueId);
                    if (contextIndex >= 0)
                    {
                        pagingCache.SmartDocsSections[contextIndex] = contextSmartDocsSection;
                    }
                    pagingCache.SmartDocsSections.AddRange(newSections);
                    pagingCache.SmartDocsSections.SortEx();
                    RedisHelper.Set(pagingUniqueId, pagingCache, TimeSpan.FromHours(3));
                    var sections = new SmartDocsSectionCollection { contextSmartDocsSection };
                    sections.AddRange(newSections);
                    opResult = new OperationResult(OperationStatusTypes.Success, new SmartDocsResult { SmartDocsSectionCollection = sections, ApproximateIndex = pagingCache.SmartDocsSections.IndexOf(newSections.First()) });
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                opResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            DebugLogger.LogEnd("VariantManagementRepository", "AddNewWorkItem");
            return opResult;
        }

        /// <summary>
        /// A new package named packageName in the folder, on the template, with the root
        /// elements, stored and added as a package file (its content id the package id); the Tag
        /// is the package. A name already used in the folder fails.
        /// </summary>
        public OperationResult CreateVersionPackage(string packageName, string folder, string template, List<RevWorkItemInfo> rootElements, string description = "", List<string> tags = null)
        {
            DebugLogger.LogStart("VariantManagementRepository", "CreateVersionPackage");
            OperationResult opResult;
            try
            {
                var controller = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()));
                if (controller.GetVersionPackage(folder, packageName).Tag != null)
                {
                    throw new Exception("Error: Package with this name already exists in current folder.");
                }
                SmartDocsTemplate smartDocsTemplate = VariantManagementUtility.GetSmartDocsTemplate(mPersistenceServer, template);
                if (smartDocsTemplate == null)
                {
                    throw new Exception("Error: Failed to get Smart Docs Template '" + template + "'.");
                }
                var package = new RevVersionPackage
                {
                    Id = Guid.NewGuid().ToString(),
                    CollectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString(),
                    VersionPackageName = packageName,
                    Folder = folder,
                    Template = template,
                    PackageRoot = CreatePackageRoot(packageName, smartDocsTemplate),
                    RootItems = new List<RevWorkItemInfo>(),
                    Items = new List<RevLink>(),
                    AddedBy = mPersistenceServer.DisplayName,
                    AddedDateUtc = DateTime.UtcNow
                };
                opResult = mPersistenceServer.VariantManagementPersistence.UpdatePackage(package);
                if (opResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // The root elements are added under the package root as the UI adds existing items, so they are locked with their fields and links.
                    if (rootElements != null && rootElements.Count > 0)
                    {
                        SmartDocsSection rootSection = new FullSmartDocsGeneratorOffline(package, smartDocsTemplate, mRevWiFieldsDetailMode, mPersistenceServer, 0).Generate()[0];
                        AddExistingWorkItemCore(rootSection, rootElements.ToArray(), null);
                        package = controller.GetVersionPackage(null, null, package.Id).Tag as RevVersionPackage;
                    }
                    mResourceRepository.AddFile(packageName, folder, FileType.VariantManagement.ToString(), new MemoryStream(), templateName: template, description: description,
                        tags: tags == null ? string.Empty : string.Join("|", tags), createContent: false, contentId: Guid.Parse(package.Id));
                    opResult = new OperationResult(OperationStatusTypes.Success, package);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                opResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            DebugLogger.LogEnd("VariantManagementRepository", "CreateVersionPackage");
            return opResult;
        }

        /// <summary>
        /// A page of the package's smart document, the package named by its file or else by
        /// folder and name or id. The whole document is generated for the first page and kept
        /// three hours under the page's unique id, later pages are cut from it and refreshed
        /// against the work items; without paging info the whole document is given. The Tag is a
        /// SmartDocsResult.
        /// </summary>
        public OperationResult GetSmartDocsOnVersionPackage(string filePath, SmartDocDisplayPropsCollection columns, string folder, string packageName, string packageId, RevPagingInfo pagingInfo, float tzOffset = 0)
        {
            DebugLogger.LogStart("VariantManagementRepository", "GetSmartDocsOnVersionPackage");
            OperationResult opResult;
            try
            {
                if (pagingInfo == null)
                {
                    opResult = GetSmartDocsOnVersionPackageUnPaged(filePath, folder, packageName, packageId, tzOffset);
                }
                else
                {
                    var controller = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()));
                    RevVersionPackage package = !string.IsNullOrEmpty(filePath) ? GetVersionPackageContentFromRepository(filePath, mResourceRepository)
                        : controller.GetVersionPackage(folder, packageName, packageId).Tag as RevVersionPackage;
                    if (package == null)
                    {
                        throw new Exception("Failed to get version package with name: " + packageName + " & ID: " + packageId);
                    }
                    SmartDocsTemplate template = VariantManagementUtility.GetSmartDocsTemplate(mPersistenceServer, package.Template, package.Id, controller);
                    bool isCached = !string.IsNullOrEmpty(pagingInfo.UniqueId) && RedisHelper.KeyExist(pagingInfo.UniqueId);
                    RevSmartDocsPagingCache pagingCache = isCached ? RedisHelper.Get<RevSmartDocsPagingCache>(pagingInfo.UniqueId) : null;
                    if (pagingCache == null)
                    {
                        var generator = new FullSmartDocsGeneratorOffline(package, template, mRevWiFieldsDetailMode, mPersistenceServer, 0);
                        pagingCache = new RevSmartDocsPagingCache { SmartDocsSections = generator.Generate(), TraversedItems = generator.TraversedLiveIds.ToList(), DeletedItems = new List<string>() };
                    }
                    var testCases = new TestCaseDetailedCollection();
                    Dictionary<int, IServerElement> workItems = CollectAndGetAllWIsFromPackage(pagingCache.SmartDocsSections, ref testCases, pagingInfo);
                    SmartDocsSectionCollection page = GetSmartDocsSectionCollection(pagingCache.SmartDocsSections, package, template, workItems, pagingInfo, pagingCache.TraversedItems, pagingCache.DeletedItems, tzOffset, testCases);
                    if (columns != null && columns.Count > 0 && page.Count > 0)
                    {
                        SetColumnsDataInSmartDocsSections(ref page, workItems.Values.ToList(), testCases, null, null, "", tzOffset, columns);
                    }
                    if (!string.IsNullOrEmpty(pagingInfo.UniqueId))
                    {
                        RedisHelper.Set(pagingInfo.UniqueId, pagingCache, TimeSpan.FromHours(3));
                    }
                    opResult = new OperationResult(OperationStatusTypes.Success, new SmartDocsResult { SmartDocsSectionCollection = page, SmartDocsFile = new SmartDocsFile { Template = template } });
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                opResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            DebugLogger.LogEnd("VariantManagementRepository", "GetSmartDocsOnVersionPackage");
            return opResult;
        }
    }
}
