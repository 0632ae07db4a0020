using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Newtonsoft.Json;
using torneTo.Web.Common;
using torneTo.Web.Persistence;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// Helpers of SmartDocsRepository that the copy, rollback and display code call: links,
    /// attachments and test steps of copied work items, server spellings of work item types, the
    /// content of a work item's source-control file and embedded description images. A copied
    /// work item is paired with its source by position: the distinct copies come in the order of
    /// the distinct source work items.
    /// </summary>
    public partial class SmartDocsRepository
    {
        public event Func<string, string> OnGetWorkItemType;

        /// <summary>True when the application runs in the DalvoRo API mode with the login dialog shown.</summary>
        private bool IsDalvoRoAPIModeShowLoginDialog
        {
            get
            {
                return string.Equals(CommonUtility.DalvoRoApplicationMode, "API", StringComparison.OrdinalIgnoreCase)
                    && CommonUtility.HasConfigurationState(ConfigurationStateFields.ShowLoginDialog);
            }
        }

        /// <summary>The server's spelling of a work item type (types compare case-insensitively), or null.</summary>
        private string GetServerTypeFromWorkItemTypes(string workItemType, ICollection<string> workItemTypes)
        {
            if (string.IsNullOrEmpty(workItemType) || workItemTypes == null)
            {
                return null;
            }
            return workItemTypes.FirstOrDefault(type => string.Equals(type, workItemType, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The text of the source-control file bound to the work item, empty when there is none.</summary>
        private string GetScItemContent(int workItemId, ResourceRepository resourceRepository, string fileType)
        {
            try
            {
                ScItem scItem = resourceRepository.GetScItem(workItemId.ToString(), fileType);
                if (scItem != null)
                {
                    using (Stream stream = resourceRepository.GetFile(scItem.RelServerPath, fileType, true))
                    {
                        if (stream != null)
                        {
                            return new StreamReader(stream).ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Embeds the server images of a description as base64 data, so an export carries them.
        /// Images that cannot be downloaded keep their address.
        /// </summary>
        private string ExtractAndReplaceImagePathFromHtmlString(string html)
        {
            HtmlDocument htmlDocument = new HtmlDocument();
            htmlDocument.LoadHtml(html);
            HtmlNodeCollection imgNodes = htmlDocument.DocumentNode.SelectNodes("//img");
            if (imgNodes == null)
            {
                return html;
            }
            foreach (HtmlNode imgNode in imgNodes)
            {
                try
                {
                    Uri uri;
                    if (!ImageHandler.TryGetServerImageUri(imgNode, out uri))
                    {
                        continue;
                    }
                    OperationResult result = mPersistenceServer.DownloadFileFromTfsServerAsStream(uri);
                    Stream stream = result != null && result.OperationStatus == OperationStatusTypes.Success ? (result.Tag as torneTo.Web.Persistence.Interfaces.IDownloadedFile)?.FileData : null;
                    if (stream != null)
                    {
                        using (stream)
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            stream.CopyTo(memoryStream);
                            string extension = Path.GetExtension(uri.AbsolutePath).TrimStart('.').ToLowerInvariant();
                            string mime = string.IsNullOrEmpty(extension) ? "png" : (extension == "jpg" ? "jpeg" : extension);
                            imgNode.SetAttributeValue("src", "data:image/" + mime + ";base64," + Convert.ToBase64String(memoryStream.ToArray()));
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                }
            }
            return htmlDocument.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Writes the test steps of a saved test case: from the test case details read from the
        /// server, or else from the steps a document or version kept (TestCaseFields.Steps holds
        /// the test case details as JSON).
        /// </summary>
        private void CreateTescaseSteps(IServerElement serverElement, WorkItemProperties workItemProperties, TestCaseDetailedInfo testCaseDetailedInfo)
        {
            try
            {
                if (testCaseDetailedInfo == null && workItemProperties != null && workItemProperties.TestCaseFields != null && !string.IsNullOrEmpty(workItemProperties.TestCaseFields.Steps))
                {
                    testCaseDetailedInfo = JsonConvert.DeserializeObject<TestCaseDetailedInfo>(workItemProperties.TestCaseFields.Steps);
                }
                if (serverElement != null && testCaseDetailedInfo != null && testCaseDetailedInfo.Steps != null && testCaseDetailedInfo.Steps.Count > 0)
                {
                    OperationResult result = mPersistenceServer.ServerElements.CreateTestCaseStep(serverElement.Id, testCaseDetailedInfo.Steps);
                    if (result == null || result.OperationStatus != OperationStatusTypes.Success)
                    {
                        DebugLogger.LogError("Test steps are not created for work item " + serverElement.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Writes one display field of a test case: the raw value of the work item it was copied
        /// from when there is one; else parameters and local data source from the values the
        /// document kept. The steps are not a plain value: CreateTescaseSteps writes them after the
        /// save. Other fields take the shown value (an empty date clears the field).
        /// </summary>
        private void SetDisplayPropertiesOfTestCaseWorkitem(SmartDocsSection childSection, IServerElementProperty serverElementProperty, WorkItemProperties property, IServerElement childServerElement, IServerElementBase oldServerElement)
        {
            IServerElement oldElement = oldServerElement as IServerElement;
            string referenceName = property.ReferenceName;
            if (oldElement != null && oldElement.Properties != null && oldElement.Properties.Contains(referenceName))
            {
                serverElementProperty.Value = oldElement.Properties[referenceName].Value;
            }
            else if (referenceName == "Microsoft.VSTS.TCM.Parameters" || referenceName == "Microsoft.VSTS.TCM.LocalDataSource")
            {
                if (property.TestCaseFields != null)
                {
                    serverElementProperty.Value = referenceName == "Microsoft.VSTS.TCM.Parameters" ? property.TestCaseFields.Parameters : property.TestCaseFields.LocalDataSource;
                }
            }
            else if (referenceName != "Microsoft.VSTS.TCM.Steps")
            {
                serverElementProperty.Value = serverElementProperty.FieldType == "DateTime" && string.IsNullOrWhiteSpace(property.PropertyValue) ? null : property.PropertyValue;
            }
        }

        /// <summary>
        /// Links each copied child to its copied parent with the child's link type (ghost links
        /// get none); a child link the server refuses falls back to a related link.
        /// </summary>
        private void TaskLinksCreation(SmartDocsFile smartDocsFile, Dictionary<SmartDocsMetaInfo, List<SmartDocsMetaInfo>> parentChildRelation, ICollection<string> workItemTypes, List<IServerElementBase> createdElements, List<SmartDocsMetaInfo> metaInfoCollection)
        {
            DebugLogger.LogStart("SmartDocsRepository", "TaskLinksCreation");
            foreach (KeyValuePair<SmartDocsMetaInfo, List<SmartDocsMetaInfo>> relation in parentChildRelation)
            {
                IServerElement parent = createdElements.Find(x => x != null && x.Id == relation.Key.Id) as IServerElement;
                if (parent == null || relation.Value == null)
                {
                    continue;
                }
                bool linked = false;
                foreach (SmartDocsMetaInfo child in relation.Value.Where(x => x != null && !x.IsGhostLink && x.Id != parent.Id))
                {
                    string linkType = string.IsNullOrEmpty(child.LinkType) ? CONST_CHILD_WI_LINK_TYPE : child.LinkType;
                    OperationResult result = parent.CreateLinkToExistingWorkItem(new[] { child.Id }, linkType, null);
                    if (result.OperationStatus != OperationStatusTypes.Success && linkType == CONST_CHILD_WI_LINK_TYPE)
                    {
                        result = parent.CreateLinkToExistingWorkItem(new[] { child.Id }, CONST_RELATED_WI_LINK_TYPE, null);
                    }
                    linked |= result.OperationStatus == OperationStatusTypes.Success;
                }
                if (linked)
                {
                    parent.Save();
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "TaskLinksCreation");
        }

        /// <summary>Copies the attachments of each source work item onto its copy, in the background.</summary>
        private Task AddExistingAttachments(List<IServerElementBase> createdElements, List<IServerElementBase> sourceElements, bool isChangeProject)
        {
            List<Tuple<IServerElement, IServerElement>> pairs = PairCopiesWithSources(createdElements, sourceElements);
            return Task.Run(() =>
            {
                foreach (Tuple<IServerElement, IServerElement> pair in pairs)
                {
                    try
                    {
                        IServerElementAttachmentCollection attachments = pair.Item1.Attachments;
                        if (attachments == null || attachments.Count == 0)
                        {
                            continue;
                        }
                        for (int index = 0; index < attachments.Count; index++)
                        {
                            pair.Item1.CopyAttachmentTo(attachments[index].Id, pair.Item2);
                        }
                        pair.Item2.Save();
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }
                }
            });
        }

        /// <summary>Links each copy to the work item it was copied from (related link).</summary>
        private void LinkWithSourceWorkItems(List<IServerElementBase> createdElements, List<IServerElementBase> sourceElements, bool checkLinkTypeBidirectionally, bool isChangeProject, bool saveWithUpdateId = false)
        {
            foreach (Tuple<IServerElement, IServerElement> pair in PairCopiesWithSources(createdElements, sourceElements))
            {
                OperationResult result = pair.Item2.CreateLinkToExistingWorkItem(new[] { pair.Item1.Id }, CONST_RELATED_WI_LINK_TYPE, null, checkLinkTypeBidirectionally);
                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    pair.Item2.Save(!saveWithUpdateId);
                }
            }
        }

        /// <summary>Copies the links of each source work item onto its copy once the attachment copy is done.</summary>
        private void AddExistingLinks(List<IServerElementBase> createdElements, List<IServerElementBase> sourceElements, Task attachmentTask)
        {
            if (attachmentTask != null)
            {
                attachmentTask.Wait();
            }
            foreach (Tuple<IServerElement, IServerElement> pair in PairCopiesWithSources(createdElements, sourceElements))
            {
                AddExistingLinkInWorkItems(pair.Item1, pair.Item2);
            }
        }

        /// <summary>(source, copy) pairs: the distinct copies taken in order against the source work items.</summary>
        private static List<Tuple<IServerElement, IServerElement>> PairCopiesWithSources(List<IServerElementBase> createdElements, List<IServerElementBase> sourceElements)
        {
            List<IServerElement> copies = createdElements.Where(x => x != null).Distinct().OfType<IServerElement>().ToList();
            List<IServerElement> sources = sourceElements.OfType<IServerElement>().ToList();
            List<Tuple<IServerElement, IServerElement>> pairs = new List<Tuple<IServerElement, IServerElement>>();
            for (int index = 0; index < copies.Count && index < sources.Count; index++)
            {
                pairs.Add(Tuple.Create(sources[index], copies[index]));
            }
            return pairs;
        }
    }
}
