using System;
using System.Collections.Generic;
using System.Linq;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.Persistence;

namespace torneTo.BAL
{
    public partial class BaselineRepository
    {
        /// <summary>
        /// True when a parent id is given as a number and no such work item exists in this project:
        /// the copy then stops. An empty or non-numeric id means no parent linking (false).
        /// </summary>
        public bool IsValidParentWorkItem(string parentId)
        {
            int id;
            if (string.IsNullOrEmpty(parentId) || !int.TryParse(parentId, out id))
            {
                return false;
            }
            IServerElementBase[] elements = mPersistenceServer.ServerElements.Get(new[] { id }, false, true, true, null, true, true);
            return elements == null || !elements.Any(e => e != null);
        }

        public OperationResult DownloadFileFromTfsServer(Uri fileUri, string downloadPath)
        {
            return mPersistenceServer.DownloadFileFromTfsServer(fileUri, downloadPath);
        }

        public OperationResult DownloadFileFromTfsServerAsStream(Uri fileUri)
        {
            return mPersistenceServer.DownloadFileFromTfsServerAsStream(fileUri);
        }

        /// <summary>
        /// Renames the baseline named by its label, or by its server path ("/A/B.baseline"); the result's Tag is
        /// the RenameJobResult. A label that names no baseline is a Warning.
        /// </summary>
        public OperationResult RenameBaseline(string label, string newLabel)
        {
            string relServerPath = label.StartsWith("/") ? label
                : GetAllBaselinesInfo(0).GetFlatCollection().Find(item => item.Name == label)?.RelServerPath;
            if (relServerPath == null)
            {
                return new OperationResult(OperationStatusTypes.Warning);
            }
            RenameJobResult renameJobResult = mResourceRepository.RenameScItem(newLabel, relServerPath, false);
            return string.IsNullOrEmpty(renameJobResult.RelServerPath)
                ? new OperationResult(OperationStatusTypes.Failed)
                : new OperationResult(OperationStatusTypes.Success, renameJobResult);
        }

        /// <summary>
        /// The admin link-comparison settings of the connected collection.
        /// </summary>
        public LinkComparisonConfiguration GetLinkComparisonConfiguration()
        {
            string collectionName = this.mPersistenceServer.ServerSettings.Settings["collectionName"] as string;
            string collectionId = this.mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
            return new LinkComparisonConfiguration
            {
                IsContextualToggleBtnVisible = SettingsHelper.GetLinkComparisonValue(collectionName, collectionId, ConfigurableElements.ContextualToggleBtnVissiblity.ToString()),
                IsGlobalLinkComparison = SettingsHelper.GetLinkComparisonValue(collectionName, collectionId, ConfigurableElements.GlobalLinkComparison.ToString())
            };
        }

        /// <summary>
        /// All baseline files and folders of the project as the server holds them, with their created info (baselines carry no work item).
        /// </summary>
        public ScItemCollection GetAllBaselinesInfo(double tzoffset)
        {
            return mResourceRepository.GetScItemCollection(FileType.Baselining.ToString(), true, false, true);
        }

        /// <summary>
        /// Rebinds reviews after baselines moved or went away. With isParamInt the list holds the
        /// review ids of deleted baselines (their path is cleared); otherwise it holds the new
        /// server paths of renamed or moved baselines, whose bound reviews get the new path.
        /// </summary>
        public BindingInfoCollection UpdateBaselineInfoInReview(bool isParamInt, List<string> lstRelServerPath)
        {
            Dictionary<string, int> dictionary = new Dictionary<string, int>();
            List<int> reviewIds = new List<int>();
            foreach (string item in lstRelServerPath)
            {
                int reviewId;
                if (isParamInt)
                {
                    if (int.TryParse(item, out reviewId))
                    {
                        reviewIds.Add(reviewId);
                    }
                    continue;
                }
                Baseline baseline = GetBaseline(item);
                if (baseline != null && baseline.BindWithReview && !dictionary.ContainsKey(item))
                {
                    dictionary.Add(item, baseline.ReviewId);
                }
            }
            if (dictionary.Count == 0 && reviewIds.Count == 0)
            {
                return new BindingInfoCollection();
            }
            return new ReviewRepository(mPersistenceServer, null).BindBaselineWithReview(dictionary, reviewIds, isParamInt);
        }

        /// <summary>
        /// The baseline named by the label in the folder, for outside callers.
        /// </summary>
        public OperationResult ExternalGetBaselineInfo(BaselineExternalParam baselineExternalParam)
        {
            string folder = baselineExternalParam.Folder.TrimEnd('/');
            Baseline baseline = GetBaseline(folder + "/" + baselineExternalParam.BaselineLabel + ".baseline");
            if (baseline == null)
            {
                return new OperationResult(OperationStatusTypes.Failed, null, new Exception("Baseline " + baselineExternalParam.BaselineLabel + " does not exist."));
            }
            // The external service reads a list of baseline summaries; with Expand, each carries its work items.
            var info = new WebApiBaselineInfo
            {
                BaselineLabel = baselineExternalParam.BaselineLabel,
                CreatedDate = baseline.Properties?.CreatedDate ?? baseline.FileCreationDateTime,
                CreatedBy = new UserInformation { DisplayName = baseline.Properties?.CreatedBy },
                Description = baseline.Properties?.Description,
                FolderName = baselineExternalParam.Folder,
                WorkItemsCount = baseline.WorkItemInfos?.Count ?? 0,
                workItemsInfo = baselineExternalParam.Expand && baseline.WorkItemInfos != null
                    ? baseline.WorkItemInfos.Select(item => new WebApiBaselineWorkItemInfo { WorkItemId = item.WorkItemId, RevisionId = item.RevisionNumber }).ToList() : null
            };
            return new OperationResult(OperationStatusTypes.Success, new List<WebApiBaselineInfo> { info });
        }

        /// <summary>
        /// The baseline smart report: the same report the review module builds, without signatures.
        /// </summary>
        public ExportFileResult GenerateSmartReport(SmartReportParamCollection workItemInfos, bool onlyBodyHtml = false, float tzoffset = 0.0f)
        {
            return new ReviewRepository(mPersistenceServer, null).GenerateSmartReport(workItemInfos, onlyBodyHtml, tzoffset);
        }

        public string GenerateSmartReportDatasource(SmartReportParamCollection workItemInfos, bool onlyBodyHtml = false, float tzOffset = 0)
        {
            return new ReviewRepository(mPersistenceServer, null).GenerateSmartReportDatasource(workItemInfos, onlyBodyHtml, tzOffset);
        }
    }
}
