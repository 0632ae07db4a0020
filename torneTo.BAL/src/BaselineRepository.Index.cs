using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Persistence.Implementation.Mongo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace torneTo.BAL
{
    /// <summary>
    /// The Mongo index of baseline files: per file, the baseline's label and the ids of the work
    /// items it holds, so the baselines holding a work item can be found.
    /// </summary>
    public class BaselineIndexInfo
    {
        public string BaselineLabel { get; set; }

        public List<int> WorkItemIds { get; set; }
    }

    public partial class BaselineRepository
    {
        private const string CONST_BASELINE_META_COLLECTION = "BaselineMetaFiles";

        /// <summary>
        /// The repository holds no unmanaged resource; the persistence server belongs to the caller.
        /// </summary>
        public void Dispose()
        {
            this.mResourceRepository = null;
        }

        /// <summary>
        /// The stored direct links of a baseline work item that the admin panel's link types allow
        /// (all of them when no link type is configured), matched by link type name as the link
        /// conversion in BalCommonUtility does.
        /// </summary>
        public List<LinkInfo> FilterLinksByAdminPanelConfiguration(List<LinkInfo> linkInfos, List<string> linkTypes)
        {
            return linkTypes == null || linkTypes.Count == 0 ? linkInfos : linkInfos.FindAll(link => linkTypes.Exists(type => type == link.LinkType));
        }

        private BaselineIndexInfo ReadBaselineIndexInfo(Stream content)
        {
            Baseline baseline = ExternalConvertToBaselineFromFile(content);
            return baseline == null ? null : new BaselineIndexInfo
            {
                BaselineLabel = baseline.BaselineLabel,
                WorkItemIds = baseline.WorkItemInfos == null ? new List<int>() : baseline.WorkItemInfos.Select(wi => wi.WorkItemId).ToList()
            };
        }

        public OperationResult AddIndexableMongoMeta(Guid collectionId, string collectionName, Guid projectId, string projectName, Guid teamId, string teamName, Guid fileId, Stream content)
        {
            BaselineIndexInfo indexInfo = ReadBaselineIndexInfo(content);
            if (indexInfo == null)
            {
                return new OperationResult(OperationStatusTypes.Failed, "The baseline file is empty.");
            }
            return MongoMetaModelHelper.AddMongoMetaModel<MetaFile<BaselineIndexInfo>>(CONST_BASELINE_META_COLLECTION, new MetaFile<BaselineIndexInfo>
            {
                CollectionId = collectionId,
                CollectionName = collectionName,
                ProjectId = projectId,
                ProjectName = projectName,
                TeamId = teamId,
                TeamName = teamName,
                FileId = fileId,
                isDeleted = false,
                MetaModel = indexInfo
            });
        }

        public OperationResult UpdateIndexableMongoMeta(Guid projectId, Guid fileId, Stream content)
        {
            BaselineIndexInfo indexInfo = ReadBaselineIndexInfo(content);
            return indexInfo == null ? new OperationResult(OperationStatusTypes.Failed, "The baseline file is empty.")
                : MongoMetaModelHelper.UpdateMongoMetaModel<BaselineIndexInfo>(CONST_BASELINE_META_COLLECTION, projectId, fileId, indexInfo);
        }

        public OperationResult DeleteIndexableMongoMeta(Guid projectId, List<Guid> fileIds, bool isSoftDelete)
        {
            return MongoMetaModelHelper.DeleteMongoMetaModel<BaselineIndexInfo>(CONST_BASELINE_META_COLLECTION, projectId, fileIds, isSoftDelete);
        }

        /// <summary>
        /// ByWorkItemId and ArtifactsUsingWorkItem: the baselines of the collection holding the work
        /// item (Data) as artifacts. Other criteria are not indexed for baselines and fail.
        /// </summary>
        public OperationResult SearchIndexableMongoMeta(SearchClause searchClause, Guid collectionId = default(Guid))
        {
            if (searchClause.Criteria != SearchCriteria.ByWorkItemId && searchClause.Criteria != SearchCriteria.ArtifactsUsingWorkItem)
            {
                return new OperationResult(OperationStatusTypes.Failed);
            }
            List<ISearchPart> searchParts = new List<ISearchPart>
            {
                new SearchParam { Name = "metaModel.WorkItemIds", Value = Convert.ToInt32(searchClause.Data), Operator = OperatorInParam.Equals, TypeofValue = typeof(int) },
                new SearchOperator { OperatorBtwClauses = OperatorBtwClause.And },
                new SearchParam { Name = "isDeleted", Value = false, Operator = OperatorInParam.Equals, TypeofValue = typeof(bool) },
                new SearchOperator { OperatorBtwClauses = OperatorBtwClause.And },
                new SearchParam { Name = "collectionId", Value = collectionId, Operator = OperatorInParam.Equals, TypeofValue = typeof(Guid) }
            };
            List<MetaFile<BaselineIndexInfo>> metaFiles = MongoSearchHelper.FindMetaFiles<MetaFile<BaselineIndexInfo>>(CONST_BASELINE_META_COLLECTION, searchParts);
            ArtifactsInfoCollection artifacts = metaFiles != null && metaFiles.Count > 0
                ? MongoSearchHelper.SearchBy<BaselineIndexInfo>(mPersistenceServer, metaFiles, FileType.Baselining) : new ArtifactsInfoCollection();
            return new OperationResult(OperationStatusTypes.Success, artifacts);
        }
    }
}
