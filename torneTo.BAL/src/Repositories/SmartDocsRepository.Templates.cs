/*
 * Template files are handled as serialized SmartDocsFile content, and a file whose
 * SmartDocsMetaInfo is null counts as a meta template. BeforAddTemplateFile sorts files for the
 * listing, and GetTemplateFileContent searches the resource repository category by category.
 * Compatibility checks and save as template both walk the WIMappings tree through links, with
 * CollectTemplateTypes and RemoveDeletedTypes. Both treat CONST_WORKITEM_TYPE_ANY as a type that
 * is always present. The version members load the document with GetSmartDocFileModel, read its
 * FileVersions and rebuild sections from GetDocumentVersionContent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using System.Text;
using torneTo.Web.Common;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// The template and version members of SmartDocsRepository that ResourceRepository calls
    /// through ISaveAsTemplateComponent and IVersionManagement. A SmartDocs template file holds a
    /// SmartDocsFile: a meta template only its Template, a document template also document content.
    /// </summary>
    public partial class SmartDocsRepository
    {
        /// <summary>
        /// The order is the search order of GetTemplateFileContent, so a template name found in an
        /// earlier category hides the same name in a later one.
        /// </summary>
        private static readonly string[] CONST_TEMPLATE_CATEGORIES = { "My Meta Templates", CONST_TEMPLATE_BASIC_TYPE, "Document Templates" };

        /// <summary>
        /// Gives the listing the template's guid and whether it is a meta template; a document
        /// template is listed only when document templates are asked for, and a file that is no
        /// SmartDocs template not at all.
        /// </summary>
        public string BeforAddTemplateFile(string fileContent, bool isCalledFromTemplateDesigner, bool withContent, ref string tempGuidId, ref bool isMetaTemplate, bool loadDocumentTemplateFiles)
        {
            SmartDocsFile templateFile = null;
            // Content that fails to deserialize is logged and then handled like any other
            // non-template: the method returns null.
            try
            {
                templateFile = CommonUtility.Deserialize<SmartDocsFile>(fileContent);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            if (templateFile == null || templateFile.Template == null)
            {
                return null;
            }
            // isMetaTemplate is set before the document-template filter, so the caller gets it
            // even when the file is left out with null.
            isMetaTemplate = templateFile.SmartDocsMetaInfo == null;
            if (!isMetaTemplate && !loadDocumentTemplateFiles)
            {
                return null;
            }
            tempGuidId = templateFile.Template.TemplateGuid;
            // An empty string, not null, marks a listed template without content; null always
            // means the file is not listed.
            return withContent ? fileContent : string.Empty;
        }

        /// <summary>Success when every work item type the template maps exists on the server.</summary>
        public OperationResult CheckTemplateCompatiblity(string fileContent, IList<string> persistenceWorkItemList)
        {
            SmartDocsTemplate template = CommonUtility.Deserialize<SmartDocsFile>(fileContent)?.Template;
            List<string> types = new List<string>();
            if (template != null && template.WIMappings != null)
            {
                CollectTemplateTypes(template.WIMappings, types);
            }
            // A template with no typed mappings leaves types empty, and All is then true, so the
            // result is Success. For example, types Requirement and Task against a server list of
            // requirement and Bug give Failed: Task is missing, while Requirement matches because
            // case is ignored.
            bool compatible = template != null && persistenceWorkItemList != null
                && types.All(type => string.Equals(type, CONST_WORKITEM_TYPE_ANY, StringComparison.OrdinalIgnoreCase) || persistenceWorkItemList.Contains(type, StringComparer.OrdinalIgnoreCase));
            return new OperationResult(compatible ? OperationStatusTypes.Success : OperationStatusTypes.Failed);
        }

        /// <summary>
        /// The template file content made from a document (save as template): the document's
        /// template under a new guid; excludeDeletedWIType drops the levels whose work item type is
        /// no longer on the server.
        /// </summary>
        public string GetFileContent(string newFileName, string fileServerPath, bool excludeDeletedWIType)
        {
            SmartDocsFile document = GetSmartDocFileModel(fileServerPath, false);
            if (document == null || document.Template == null)
            {
                return null;
            }
            // TemplateGuid and WIMappings are changed on the template object of the loaded
            // document model, not on a copy.
            SmartDocsTemplate template = document.Template;
            template.TemplateGuid = Guid.NewGuid().ToString();
            if (excludeDeletedWIType && template.WIMappings != null)
            {
                // The server's work item types are only fetched when pruning is asked for and
                // there are mappings to prune.
                ICollection<string> serverTypes = mPersistenceServer.GetWorkitemTypes(null);
                RemoveDeletedTypes(template.WIMappings, serverTypes);
            }
            // The result carries only Template, so BeforAddTemplateFile later lists this file as a
            // meta template.
            return CommonUtility.Serialize(new SmartDocsFile { Template = template });
        }

        /// <summary>The content of the template named templateName (or with the guid templateGuid), searched in the template categories in order.</summary>
        public Stream GetTemplateFileContent(string templateName, string areaPath = null, string templateGuid = null, bool isCalledFromTemplateDesigner = false)
        {
            foreach (string category in CONST_TEMPLATE_CATEGORIES)
            {
                TemplateFileCollection templateFiles = mResourceRepository.GetTemplateFiles(FileType.SmartDocs, category, false, true, isCalledFromTemplateDesigner, true);
                // Name matching is case-sensitive under the current culture. Guid matching
                // deserializes each file's content in turn and ignores case.
                TemplateFile templateFile = templateFiles?.Find(file => string.IsNullOrEmpty(templateGuid)
                    ? string.Compare(file.Name, templateName, StringComparison.CurrentCulture) == 0
                    : string.Equals(CommonUtility.Deserialize<SmartDocsFile>(file.FileContent)?.Template?.TemplateGuid, templateGuid, StringComparison.OrdinalIgnoreCase));
                // A match whose content is empty is skipped, and the search goes on in the next
                // category.
                if (templateFile != null && !string.IsNullOrEmpty(templateFile.FileContent))
                {
                    return new MemoryStream(Encoding.UTF8.GetBytes(templateFile.FileContent));
                }
            }
            return null;
        }

        /// <summary>The versions of a document, without the deleted ones.</summary>
        public FileVersionCollection GetVersionCollection(string filePath)
        {
            DebugLogger.LogStart("IVersionManagement:SmartDocsRepository", "GetVersionCollection");
            FileVersionCollection versionCollection = new FileVersionCollection();
            SmartDocsFile smartDocsFile = GetSmartDocFileModel(filePath, false);
            // A missing file throws a fault here, while OpenVersionByVersionId reports the same
            // case through its result instead.
            if (smartDocsFile == null)
            {
                throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)WAStatusCode.VersionNotFound, Details = CONST_VERSION_NOT_FOUND_OR_DELETED }, HttpStatusCode.InternalServerError);
            }
            if (smartDocsFile.FileVersions != null && smartDocsFile.FileVersions.Versions != null)
            {
                // Null entries are skipped as well. A file without FileVersions or Versions gives
                // an empty collection.
                versionCollection.AddRange(smartDocsFile.FileVersions.Versions.Where(version => version != null && !version.IsDeleted));
            }
            DebugLogger.LogEnd("IVersionManagement:SmartDocsRepository", "GetVersionCollection");
            return versionCollection;
        }

        /// <summary>A saved version as a read-only document (its sections and the template it was saved with), serialized into VersionContent.</summary>
        public VersionManagementResult OpenVersionByVersionId(string filePath, string versionId, string asOfDate, float tzOffset = 0, bool isDateFormatApply = false)
        {
            DebugLogger.LogStart("IVersionManagement:SmartDocsRepository", "OpenVersionByVersionId");
            VersionManagementResult versionResult = new VersionManagementResult();
            try
            {
                SmartDocsFile smartDocsFile = GetSmartDocFileModel(filePath, false);
                // GetDocumentVersionContent is only called for a version that exists and is not
                // deleted.
                VersionMeta version = smartDocsFile?.FileVersions?.Versions?.Find(x => x != null && x.VersionId == versionId && !x.IsDeleted);
                SmartDocsSection rootSection = version == null ? null : GetDocumentVersionContent(filePath, versionId, smartDocsFile);
                if (rootSection != null)
                {
                    SmartDocsSectionCollection sections = GetSmartDocsSectionFlatCollectionFromHierarchy(rootSection, tzOffset, isDateFormatApply);
                    sections.ForEach(section => section.IsReadOnly = true);
                    SmartDocsResult documents = new SmartDocsResult
                    {
                        SmartDocsSectionCollection = sections,
                        SmartDocsFile = new SmartDocsFile { Template = version.Template ?? smartDocsFile.Template, FileVersions = smartDocsFile.FileVersions }
                    };
                    versionResult.VersionContent = CommonUtility.Serialize(documents);
                    versionResult.OperationStatus = true;
                }
                else
                {
                    versionResult.WaStatusCode = WAStatusCode.VersionNotFound;
                }
            }
            catch (Exception ex)
            {
                // After an exception the result keeps OperationStatus false and the WaStatusCode
                // it was constructed with.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("IVersionManagement:SmartDocsRepository", "OpenVersionByVersionId");
            return versionResult;
        }

        /// <summary>
        /// The walk is depth first and records a parent's type before its links' types. Items
        /// without a type are skipped, and duplicates are kept.
        /// </summary>
        private static void CollectTemplateTypes(IEnumerable<SmartDocsTemplateItem> items, List<string> types)
        {
            foreach (SmartDocsTemplateItem item in items.Where(x => x != null))
            {
                if (!string.IsNullOrEmpty(item.wiType))
                {
                    types.Add(item.wiType);
                }
                if (item.links != null)
                {
                    CollectTemplateTypes(item.links, types);
                }
            }
        }

        private static void RemoveDeletedTypes(List<SmartDocsTemplateItem> items, ICollection<string> serverTypes)
        {
            // Removing an item also drops its whole links subtree. For example, A with link B
            // (type gone from the server) and B's link C leaves only A. Items with no type or the
            // any type are always kept.
            items.RemoveAll(item => item != null && !string.IsNullOrEmpty(item.wiType) && !string.Equals(item.wiType, CONST_WORKITEM_TYPE_ANY, StringComparison.OrdinalIgnoreCase)
                && !serverTypes.Contains(item.wiType, StringComparer.OrdinalIgnoreCase));
            // Only items that survived the removal are descended into.
            foreach (SmartDocsTemplateItem item in items.Where(x => x != null && x.links != null))
            {
                RemoveDeletedTypes(item.links, serverTypes);
            }
        }
    }
}
