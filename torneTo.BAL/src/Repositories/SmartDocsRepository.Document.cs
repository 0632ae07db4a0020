using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.ServiceModel.Web;
using Newtonsoft.Json;
using torneTo.Web.Common;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// The document operations SmartDocsService calls: open a document, update its sections and
    /// take over changed work item types, built on the flat-collection and meta-info pieces.
    /// </summary>
    public partial class SmartDocsRepository
    {
        /// <summary>
        /// Opens a document: its sections as a flat collection (display properties of the columns
        /// asked for, cached under a new key) with the file's template and versions. Meta info the
        /// reading brought up to date (changed work item types) is checked in. Asked to
        /// (updateFileToUniqueId), a file without unique ids is given them, with its versions, and
        /// is checked in marked as containing them; a failed update answers FileUpdatingFailed.
        /// </summary>
        public SmartDocsResult GetSmartDocsDocument(string filePath, string columnsRefNames, string displayPropertiesKey, string versionId, string asOfDate, IList<string> mappedFields, bool updateFileToUniqueId, float tzoffset)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetSmartDocsDocument");
            SmartDocsFile smartDocsFile = GetSmartDocFileModel(filePath, false);
            if (smartDocsFile == null || smartDocsFile.SmartDocsMetaInfo == null)
            {
                throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)ErrorType.Smartdoc_RootWorkitemNotFound, Details = CONST_FILE_PATH_EPMTY_OR_NULL }, HttpStatusCode.InternalServerError);
            }
            SmartDocDisplayPropsCollection columns = string.IsNullOrEmpty(columnsRefNames) ? null : CommonUtility.Deserialize<SmartDocDisplayPropsCollection>(columnsRefNames);
            string redisKey = string.Empty;
            bool metaInfoUpdated = false;
            bool isWiTypeChanged = false;
            if (updateFileToUniqueId && !smartDocsFile.FileContainsUniqueId)
            {
                if (!UpdateDocumentAndThierVersions(smartDocsFile))
                {
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)WAStatusCode.FileUpdatingFailed, Details = CONST_FILE_UPDATING_FAILED }, HttpStatusCode.InternalServerError);
                }
                smartDocsFile.FileContainsUniqueId = metaInfoUpdated = true;
            }
            SmartDocsSectionCollection sections = GetSmartDocsSectionFlatCollection(smartDocsFile.SmartDocsMetaInfo, smartDocsFile.Template, ref redisKey, ref metaInfoUpdated, ref isWiTypeChanged,
                cacheDisplayProperties: true, workItemTypes: mPersistenceServer.GetWorkitemTypes(null), checkWiTypeChange: true, tzoffset: tzoffset, listcolumnRefNames: columns);
            if (metaInfoUpdated)
            {
                CheckInSmartDocsFile(smartDocsFile, filePath, false);
            }
            removeDisplayPropFromRedis(displayPropertiesKey);
            DebugLogger.LogEnd("SmartDocsRepository", "GetSmartDocsDocument");
            return new SmartDocsResult
            {
                SmartDocsFile = smartDocsFile,
                SmartDocsSectionCollection = sections,
                SmartdocDisplayPropertiesRedisKey = redisKey,
                IsWiTypeChanged = isWiTypeChanged
            };
        }

        /// <summary>
        /// Writes sections (new or edited; isReArrange: their order changed) into the document
        /// named by the first section's FilePath, checks the document in when any was placed, and
        /// gives back the sections it added or changed.
        /// </summary>
        public SmartDocsResult UpdateSection(SmartDocsSectionCollection smartDocsSectionCollection, bool isReArrange, string displayPropertiesKey, float tzoffset)
        {
            DebugLogger.LogStart("SmartDocsRepository", "UpdateSection");
            SmartDocsResult smartDocsResult = new SmartDocsResult();
            string filePath = smartDocsSectionCollection?.FirstOrDefault(x => x != null && !string.IsNullOrEmpty(x.FilePath))?.FilePath;
            SmartDocsFile smartDocsFile = string.IsNullOrEmpty(filePath) ? null : GetSmartDocFileModel(filePath, false);
            if (smartDocsFile != null)
            {
                SmartDocsSectionCollection updated = UpdateSectionIntoDocument(smartDocsFile, smartDocsSectionCollection, mPersistenceServer.GetWorkitemTypes(null), isReArrange, null);
                if (updated.Count > 0)
                {
                    CheckInSmartDocsFile(smartDocsFile, filePath, false);
                }
                smartDocsResult.SmartDocsFile = smartDocsFile;
                smartDocsResult.SmartDocsSectionCollection = updated;
                removeDisplayPropFromRedis(displayPropertiesKey);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "UpdateSection");
            return smartDocsResult;
        }

        /// <summary>
        /// Takes over the work item type a work item of the document was changed to: the meta info
        /// of the item and its subtree is mapped onto the template, the file checked in and the
        /// document given back.
        /// </summary>
        public SmartDocsResult UpdateChangeWiTypeInMetaInfo(string filePath, int workItemId)
        {
            DebugLogger.LogStart("SmartDocsRepository", "UpdateChangeWiTypeInMetaInfo");
            SmartDocsResult smartDocsResult = new SmartDocsResult();
            SmartDocsFile smartDocsFile = GetSmartDocFileModel(filePath, false);
            if (smartDocsFile != null && smartDocsFile.SmartDocsMetaInfo != null)
            {
                List<SmartDocsMetaInfo> metaInfos = new List<SmartDocsMetaInfo>();
                SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(smartDocsFile.SmartDocsMetaInfo, ref metaInfos);
                List<SmartDocsMetaInfo> changed = metaInfos.FindAll(x => x.Id == workItemId);
                Web.Persistence.IServerElementBase[] serverElements = mPersistenceServer.ServerElements.Get(new[] { workItemId }, true, true, true);
                List<SmartDocsMetaInfo> updated = changed.Count == 0 ? null : CheckWorkItemTypeChangeAndGetUpdateMetaInfoList(changed, serverElements, smartDocsFile.Template);
                if (updated != null && updated.Count > 0)
                {
                    CheckInSmartDocsFile(smartDocsFile, filePath, false);
                }
                string redisKey = string.Empty;
                bool metaInfoUpdated = false;
                bool isWiTypeChanged = false;
                smartDocsResult.SmartDocsSectionCollection = GetSmartDocsSectionFlatCollection(smartDocsFile.SmartDocsMetaInfo, smartDocsFile.Template, ref redisKey, ref metaInfoUpdated, ref isWiTypeChanged, cacheDisplayProperties: true);
                smartDocsResult.SmartdocDisplayPropertiesRedisKey = redisKey;
                smartDocsResult.SmartDocsFile = smartDocsFile;
            }
            DebugLogger.LogEnd("SmartDocsRepository", "UpdateChangeWiTypeInMetaInfo");
            return smartDocsResult;
        }
        /// <summary>
        /// Exports the sections as a Word document: one heading per section (its numbering, the id
        /// when asked for, the title) with its display properties (cached under
        /// displayPropertiesKey) below it, styled by the export's CSS rules; the server images are
        /// downloaded for the conversion and removed after it.
        /// </summary>
        public ExportFileResult GenerateDocument(SmartDocExportFileInfo smartDocExportFileInfo, string displayPropertiesKey)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GenerateDocument");
            SmartDocsSectionCollection sections = smartDocExportFileInfo.SmartDocsSectionCollection ?? new SmartDocsSectionCollection();
            UpdateWorkItemCollection displayProperties = GetSectionsDisplayProperties(JsonConvert.SerializeObject(sections.Select(x => x.UniqueId).ToArray()), displayPropertiesKey);
            StringBuilder html = new StringBuilder("<html><head><meta charset=\"utf-8\"/><style>");
            foreach (CssClassRules rule in smartDocExportFileInfo.CssClassRulesCollection ?? new CssClassRulesCollection())
            {
                html.Append(".").Append(rule.ClassName).Append("{").Append(rule.ClassValue).Append("}");
            }
            // The sections sit in one div under the body, each between the div.wiStart and div.wiEnd
            // markers that the Word export cuts its chunks at.
            html.Append("</style></head><body><div>");
            foreach (SmartDocsSection section in sections.Where(x => x != null && !x.IsDeleted))
            {
                int headingLevel = Math.Max(1, Math.Min(section.Level + 1, 9));
                string id = smartDocExportFileInfo.ShowId ? section.Id + " " : string.Empty;
                html.Append("<div class=\"wiStart\"></div>");
                html.AppendFormat("<h{0} class=\"{1}\">{2} {3}{4}</h{0}>", headingLevel, section.HeadingLevelClass, section.IndentString, id, System.Net.WebUtility.HtmlEncode(section.Title));
                UpdateWorkItemInfo properties = displayProperties.Find(x => x.UniqueId == section.UniqueId);
                foreach (WorkItemProperties property in properties?.WorkItemProperty ?? section.Properties ?? new WorkItemPropertiesCollection())
                {
                    html.AppendFormat("<p><b>{0}</b></p><div>{1}</div>", System.Net.WebUtility.HtmlEncode(property.PropertyName), property.PropertyValue);
                }
                html.Append("<div class=\"wiEnd\"></div>");
            }
            html.Append("</div></body></html>");

            ExportFilePathResult filePathResult = new ExportFilePathResult();
            ImageHandler imageHandler = new ImageHandler(mPersistenceServer);
            string imagesFolderId = Guid.NewGuid().ToString();
            byte[] documentBytes = BalCommonUtility.GenerateDocumentFromChunksHtml(imageHandler.EditWorkItemImageHtml(html.ToString(), false, true, imagesFolderId, false, ""), filePathResult, mPersistenceServer);
            imageHandler.RemoveTempImages(imagesFolderId);
            DebugLogger.LogEnd("SmartDocsRepository", "GenerateDocument");
            return new ExportFileResult
            {
                Success = documentBytes != null,
                // The chunked export answers the PDF and keeps the Word document in DocsStream; the UI
                // saves FileBytes as FileName.ReportOutputType.
                FileBytes = smartDocExportFileInfo.DocType == ExportFiletOutputType.pdf ? documentBytes : filePathResult.DocsStream,
                FilesPath = filePathResult,
                FileName = smartDocExportFileInfo.DocName,
                ReportOutputType = smartDocExportFileInfo.DocType,
                Html = html.ToString()
            };
        }
    }
}
