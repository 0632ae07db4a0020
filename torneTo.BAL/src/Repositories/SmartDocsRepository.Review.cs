using System;
using System.Collections.Generic;
using System.Linq;
using torneTo.Web.Common;
using torneTo.Web.Common.Mongo;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// Members of SmartDocsRepository that ResourceRepository and ReviewRepository call: the root
    /// work items of documents, a review's documents built from its work item hierarchy, and the
    /// document version a review is bound to.
    /// </summary>
    public partial class SmartDocsRepository
    {
        /// <summary>The root work item ids of the documents (ids of zero or less are left out).</summary>
        public List<int> GetWidsFromDocuments(List<string> relServerPaths)
        {
            List<int> workItemIds = new List<int>();
            foreach (string relServerPath in relServerPaths ?? new List<string>())
            {
                SmartDocsFile smartDocsFile = GetSmartDocFileModel(relServerPath, false);
                if (smartDocsFile != null && smartDocsFile.SmartDocsMetaInfo != null && smartDocsFile.SmartDocsMetaInfo.Id > 0)
                {
                    workItemIds.Add(smartDocsFile.SmartDocsMetaInfo.Id);
                }
            }
            return workItemIds;
        }

        /// <summary>
        /// A review bound through a document: one document under the first work item, holding all
        /// the hierarchy, numbered like a document (1, 1.1, 1.2 ...).
        /// </summary>
        public List<SmartDocsMetaInfo> CreateSmartDocsMetaInfosWithSmartDocsHierarchy(List<SmartReportParam> smartReportParams)
        {
            List<SmartDocsMetaInfo> documents = new List<SmartDocsMetaInfo>();
            SmartReportParam root = smartReportParams?.FirstOrDefault(x => x != null);
            if (root != null)
            {
                List<SmartReportParam> children = new List<SmartReportParam>(root.Links ?? new List<SmartReportParam>());
                children.AddRange(smartReportParams.Where(x => x != null && x != root));
                documents.Add(CreateMetaInfo(root, children, null, 0, "1"));
            }
            return documents;
        }

        /// <summary>A review of plain work items: one document per top work item, with its links below it.</summary>
        public List<SmartDocsMetaInfo> CreateSmartDocsMetaInfosWithSmartReportHierarchy(List<SmartReportParam> smartReportParams)
        {
            return (smartReportParams ?? new List<SmartReportParam>()).Where(x => x != null)
                .Select((param, index) => CreateMetaInfo(param, param.Links, null, index, (index + 1).ToString())).ToList();
        }

        /// <summary>
        /// The document version the review was bound to (BindReviewWithSmartDocs), its root section
        /// first in VersionContent; LinkedFileIsDeleted when the document is deleted.
        /// </summary>
        public VersionManagementResult GetSmartDocsSectionsForBindedReview(int reviewId, string componentName, MetaFile<SmartDocsFile> smartDocsMetaFile)
        {
            VersionManagementResult result = new VersionManagementResult();
            if (smartDocsMetaFile == null || smartDocsMetaFile.isDeleted || smartDocsMetaFile.MetaModel == null)
            {
                result.WaStatusCode = WAStatusCode.LinkedFileIsDeleted;
                return result;
            }
            SmartDocsFile smartDocsFile = smartDocsMetaFile.MetaModel;
            ModuleInfo moduleInfo = smartDocsFile.LinkModules?.ModuleList?.FirstOrDefault(m => m.ModuleName == componentName);
            List<LinkMetaInfo> linkInfo = null;
            if (moduleInfo != null && moduleInfo.LinkInfo != null && moduleInfo.LinkInfo.TryGetValue(reviewId.ToString(), out linkInfo))
            {
                string versionId = linkInfo.FirstOrDefault(x => x.Key == CONST_VERSION_ID)?.Value;
                SmartDocsSection rootSection = string.IsNullOrEmpty(versionId) ? null : GetDocumentVersionContent(null, versionId, smartDocsFile);
                if (rootSection != null)
                {
                    result.VersionContent = CommonUtility.Serialize(new SmartDocsResult
                    {
                        SmartDocsFile = smartDocsFile,
                        SmartDocsSectionCollection = new SmartDocsSectionCollection { rootSection }
                    });
                    result.OperationStatus = true;
                    return result;
                }
            }
            result.WaStatusCode = WAStatusCode.VersionNotFound;
            return result;
        }

        private static SmartDocsMetaInfo CreateMetaInfo(SmartReportParam param, List<SmartReportParam> links, SmartDocsMetaInfo parent, int index, string indentString)
        {
            SmartDocsMetaInfo metaInfo = new SmartDocsMetaInfo
            {
                UniqueId = Guid.NewGuid().ToString(),
                Id = param.WorkItemId,
                RevisionId = param.WorkItemRevisionId,
                UpdateId = param.WorkItemUpdateId,
                ParentId = parent == null ? 0 : parent.Id,
                ParentPath = parent == null ? string.Empty : parent.ParentPath + "/" + parent.Id,
                Index = index,
                Level = parent == null ? 0 : parent.Level + 1,
                IndentString = indentString,
                LinkType = parent == null ? null : CONST_CHILD_WI_LINK_TYPE,
                Children = new List<SmartDocsMetaInfo>()
            };
            List<SmartReportParam> children = (links ?? new List<SmartReportParam>()).Where(x => x != null).ToList();
            for (int childIndex = 0; childIndex < children.Count; childIndex++)
            {
                metaInfo.Children.Add(CreateMetaInfo(children[childIndex], children[childIndex].Links, metaInfo, childIndex, indentString + "." + (childIndex + 1)));
            }
            return metaInfo;
        }
    }
}
