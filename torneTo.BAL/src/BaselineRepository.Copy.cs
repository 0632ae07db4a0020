using torneTo.Web.Common;
using torneTo.Web.Persistence;
using torneTo.Web.Common.Entities.Report;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace torneTo.BAL
{
    /// <summary>
    /// The helpers CopyBaseline runs on each copied work item: attachments, the baseline's
    /// configured fields, and the items to hang under the chosen parent.
    /// </summary>
    public partial class BaselineRepository
    {
        /// <summary>Per copied (target) work item, the temp folders its attachments were downloaded to; they must outlive the batch save.</summary>
        private readonly ConcurrentDictionary<IServerElement, List<string>> mAttachmentDownloadFolders = new ConcurrentDictionary<IServerElement, List<string>>();

        /// <summary>
        /// Downloads every attachment of the source work item and attaches the file to the copy;
        /// a failing attachment is logged and the others are still copied.
        /// </summary>
        private void CopyAttachments(IServerElement srcWorkItem, IServerElement newWorkItem, StringBuilder sbLog)
        {
            DebugLogger.LogStart("BaselineRepository", "CopyAttachments");
            List<string> folders = mAttachmentDownloadFolders.GetOrAdd(newWorkItem, key => new List<string>());
            for (int index = 0, count = srcWorkItem.Attachments.Count; index < count; index++)
            {
                IServerElementAttachment attachment = srcWorkItem.Attachments[index];
                if (attachment == null)
                {
                    continue;
                }
                try
                {
                    string folder = CommonUtility.GetUniqueDownloadFolderPath(CommonUtility.GetTempDownloadFolder());
                    Directory.CreateDirectory(folder);
                    folders.Add(folder);
                    string filePath = Path.Combine(folder, attachment.Name);
                    OperationResult result = mPersistenceServer.DownloadFileFromTfsServer(attachment.Uri, filePath);
                    if (result.OperationStatus == OperationStatusTypes.Success)
                    {
                        result = newWorkItem.CopyAttachmentTo(filePath, newWorkItem);
                    }
                    sbLog.Append(result.OperationStatus == OperationStatusTypes.Success
                        ? string.Format("'{0}' attachment copied", attachment.Name) : string.Format("Failed to copy '{0}' attachment", attachment.Name));
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                    sbLog.Append(string.Format("Failed to copy '{0}' attachment", attachment.Name));
                }
            }
            DebugLogger.LogEnd("BaselineRepository", "CopyAttachments");
        }

        /// <summary>
        /// Deletes the downloaded attachment files of a copied work item once it is saved.
        /// </summary>
        private void DeleteAttachments(IServerElement newWorkItem)
        {
            List<string> folders;
            if (newWorkItem != null && mAttachmentDownloadFolders.TryRemove(newWorkItem, out folders))
            {
                foreach (string folder in folders.Where(Directory.Exists))
                {
                    try
                    {
                        Directory.Delete(folder, true);
                    }
                    catch (IOException ex)
                    {
                        DebugLogger.LogError(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Sets on the copy the fields the baseline settings configure to copy: CopyBaseline's
        /// fields, and FieldsConfigurations' fields for the item's type or "Any" (name and value);
        /// then the title with its prefix and postfix. With no configured field (fieldCount 0)
        /// only the title is set.
        /// </summary>
        private void CopyConfigurableField(IServerElement sourceElement, IPersistenceServer targetProjectPersistenceServer, IServerElement newWorkItem, StringBuilder sbLog,
            string prefix, string postfix, StringBuilder copyFieldsSummary, string accessTokenKey, int fieldCount, bool isReuseBaseline = false, string areaPath = null, string iterationPath = null)
        {
            DebugLogger.LogStart("BaselineRepository", "CopyConfigurableField");
            BaselineSettings baselineSettings = fieldCount > 0 ? GetBaselineSettings() : null;
            if (baselineSettings != null)
            {
                IEnumerable<ConfigField> fields = (baselineSettings.CopyBaseline?.ConfigField ?? new List<ConfigField>()).Concat(
                    (baselineSettings.FieldsConfigurations?.ConfigField ?? new List<ConfigField>()).Where(cf => cf.Items != null && (string.Equals(cf.Name, sourceElement.Type, StringComparison.CurrentCultureIgnoreCase)
                        || string.Equals(cf.Name, CONST_WORKITEM_TYPE_ANY, StringComparison.CurrentCultureIgnoreCase))).SelectMany(cf => cf.Items));
                foreach (ConfigField field in fields.Where(cf => !string.IsNullOrEmpty(cf.Name)))
                {
                    if (newWorkItem.Properties.Contains(field.Name) && newWorkItem.Properties[field.Name].IsEditable)
                    {
                        newWorkItem.Properties[field.Name].Value = field.Value;
                        sbLog.Append(string.Format("'{0}' set on '{1}'", field.Name, newWorkItem.Title));
                    }
                    else
                    {
                        copyFieldsSummary.AppendLine("Work Item Id: " + sourceElement.Id + ", Field not set: " + field.Name);
                    }
                }
            }
            newWorkItem.Title = BalCommonUtility.DecideWorkItemTitle(prefix, postfix, sourceElement.Title);
            DebugLogger.LogEnd("BaselineRepository", "CopyConfigurableField");
        }

        /// <summary>The baseline settings of the connected collection, or the root ones outside collection mode (as BaselineUserSettingsFieldCount reads them).</summary>
        private BaselineSettings GetBaselineSettings()
        {
            RootSettings rootSettings = SettingsHelper.iG4TFSSettings;
            if (rootSettings == null)
            {
                return null;
            }
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.BaselineSettings))
            {
                string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                CollectionSettings collectionSettings = rootSettings.CollectionSettings?.Find(cs => string.Compare(cs.Id, collectionId, StringComparison.CurrentCulture) == 0);
                return collectionSettings?.UserSettings?.BaselineSettings as BaselineSettings;
            }
            return rootSettings.UserSettings?.BaselineSettings as BaselineSettings;
        }

        /// <summary>
        /// The copies to link under the chosen parent: those with no parent among the copied items,
        /// read again from the target project so the links made between the copies are seen.
        /// </summary>
        private IServerElementBase[] GetHierarchicalDataForParentLinking(Dictionary<int, IServerElement> sourceVsTargetWorkItems, IPersistenceServer targetProjectPersistenceServer)
        {
            int[] targetIds = sourceVsTargetWorkItems.Values.Where(wi => wi != null).Select(wi => wi.Id).ToArray();
            IServerElementBase[] targets = targetProjectPersistenceServer.ServerElements.Get(targetIds, false, true, true, null, true, true) ?? new IServerElementBase[0];
            return targets.Where(target =>
            {
                IServerElement element = target as IServerElement;
                if (element == null || element.Links == null)
                {
                    return element != null;
                }
                for (int i = 0; i < element.Links.Count; i++)
                {
                    IServerElementRelatedLink link = element.Links[i] as IServerElementRelatedLink;
                    if (link != null && element.Links[i].Name == PARENT_LINK_NAME && targetIds.Contains(link.RelatedWorkItemId))
                    {
                        return false;
                    }
                }
                return true;
            }).ToArray();
        }

        /// <summary>
        /// Records targetBaselineInfo as a baseline made from sourceBaseline (its copies kept apart
        /// when isCopiedBaseline) and writes the source baseline's file back with the new link.
        /// sourceBaseline.RelServerPath names the source baseline's file.
        /// </summary>
        public OperationResult BindBaselineWithBaseline(Baseline sourceBaseline, BaselineInfo targetBaselineInfo, bool isCopiedBaseline = false)
        {
            DebugLogger.LogStart("BaselineRepository", "BindBaselineWithBaseline");
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                if (isCopiedBaseline)
                {
                    sourceBaseline.TargetCopiedBaselines = sourceBaseline.TargetCopiedBaselines ?? new BaselineInfoCollection();
                    sourceBaseline.TargetCopiedBaselines.Add(targetBaselineInfo);
                }
                else
                {
                    sourceBaseline.TargetBaselines = sourceBaseline.TargetBaselines ?? new BaselineInfoCollection();
                    sourceBaseline.TargetBaselines.Add(targetBaselineInfo);
                }
                result = WriteBaselineFile(sourceBaseline);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            DebugLogger.LogEnd("BaselineRepository", "BindBaselineWithBaseline");
            return result;
        }

        /// <summary>
        /// Binds the baseline stored at baselineRelServerPath to a review (or, with reviewId -1 and
        /// bindWithReview false, unbinds it) and writes the baseline's file back.
        /// </summary>
        public OperationResult BindReviewWithBaseline(string baselineRelServerPath, int reviewId, string reviewItemUrl, bool bindWithReview)
        {
            DebugLogger.LogStart("BaselineRepository", "BindReviewWithBaseline");
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                Baseline baseline = GetBaselineCore(baselineRelServerPath);
                if (baseline != null)
                {
                    baseline.ReviewId = reviewId;
                    baseline.ReviewItemUrl = reviewItemUrl;
                    baseline.BindWithReview = bindWithReview;
                    if (!bindWithReview)
                    {
                        baseline.ReviewTitle = string.Empty;
                    }
                    baseline.RelServerPath = baselineRelServerPath;
                    result = WriteBaselineFile(baseline);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            DebugLogger.LogEnd("BaselineRepository", "BindReviewWithBaseline");
            return result;
        }

        /// <summary>Writes the baseline, zipped as CreateBaseLine stores it, over its file (baseline.RelServerPath): check out, update, check in.</summary>
        private OperationResult WriteBaselineFile(Baseline baseline)
        {
            ISourceControlFile file = mResourceRepository.GetFileWithoutId(baseline.RelServerPath);
            if (file == null)
            {
                return new OperationResult(OperationStatusTypes.Failed, "The baseline file was not found.");
            }
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            OperationResult result = file.CheckOut(parameters);
            if (result.OperationStatus == OperationStatusTypes.Success)
            {
                using (MemoryStream stream = new MemoryStream(CommonUtility.Zip(baseline.GenerateXml())))
                {
                    result = file.UpdateFile(stream);
                }
                result = result.OperationStatus == OperationStatusTypes.Success ? file.CheckIn(parameters) : file.DiscardCheckOut(parameters);
            }
            return result;
        }

        /// <summary>
        /// The HTML of a smart section over a baseline (the section's QueryGuid names the baseline):
        /// its work items at the revisions the baseline holds, through the section's report and CSS.
        /// </summary>
        public string GetReportHtmlOfBaselineTypeSmartSection(IBaselineRepository baselineRepository, SmartSection smartSection, float tzOffset = 0)
        {
            DebugLogger.LogStart("BaselineRepository", "GetReportHtmlOfBaselineTypeSmartSection");
            Baseline baseline = baselineRepository.GetBaseline(smartSection.QueryGuid);
            if (baseline?.WorkItemInfos == null || baseline.WorkItemInfos.Count == 0)
            {
                return null;
            }
            List<int> workItemIds = baseline.WorkItemInfos.Select(wi => wi.WorkItemId).ToList();
            List<int> revisions = baseline.WorkItemInfos.Select(wi => wi.RevisionNumber).ToList();
            SmartReportParamCollection parameters = new SmartReportParamCollection()
            {
                AllWorkItemIDs = workItemIds,
                AllWorkItemRevisions = revisions,
                CssFilePath = smartSection.CssPath,
                ReportFilePath = smartSection.ReportPath,
                DefaultWorkItemURL = smartSection.WorkItemUrl,
                WorkItemList = baseline.WorkItemInfos.Select(wi => new SmartReportParam() { WorkItemId = wi.WorkItemId, WorkItemRevisionId = wi.RevisionNumber }).ToList(),
                FileCreationDateTime = baseline.FileCreationDateTime
            };
            SmartReportUtility smartReportUtility = new SmartReportUtility(mPersistenceServer);
            List<IServerElement> workItems = mPersistenceServer.ServerElements.GetItemsInBatchAsync(workItemIds.ToArray(), revisions.ToArray(), true, true, true).Result;
            SmartReportDataSource dataSource = smartReportUtility.GenerateSmartReportDatasourceOnRevisionId(workItems, parameters, true, tzOffset);
            DebugLogger.LogEnd("BaselineRepository", "GetReportHtmlOfBaselineTypeSmartSection");
            return dataSource == null ? null : smartReportUtility.GetSmartReportHtmlFormat(dataSource, FileType.Html, parameters.ReportFilePath, parameters.CssFilePath, true);
        }
    }
}
