/*
 * Implements this repository's attachment, smart report, hyperlink, query count and
 * configure-parameter operations. Work items, uploads and downloads go through the shared
 * mPersistenceServer field, and stored configure parameters go through the Mongo helpers.
 * Attachments come in as base64, are written to a temp file and uploaded, and go back out as
 * base64 prefixed with their file type. Smart report operations find XML and CSS configuration
 * files by case-insensitive file name through SmartReportUtility, then return those paths, render
 * HTML or build a document. Many methods catch and log exceptions and return a failed result,
 * false, null or an empty value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.Mongo;
using MongoDB.Bson;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Web;
using System.ServiceModel.Web;


namespace torneTo.BAL
{
    public partial class ProjectRepository
    {
        /// <summary>
        /// Collects the work item ids from every entry of the request and passes them, with the
        /// first entry's property list and the flags, to GetWorkItemWithHtmlFields, whose result is
        /// returned unchanged. Nothing here catches exceptions, so failures from that call reach
        /// the caller.
        /// </summary>
        public OperationResult GetWorkItemFieldsByWorkItemIds(UpdateWorkItemCollection requestData, bool getConfigureParam, float tzoffset = 0)
        {
            DebugLogger.LogDebug("ProjectRepository.GetWorkItemFieldsByWorkItemId:: Start");
            // A null request returns null rather than a failed OperationResult, so callers must
            // check for null as well as for the status.
            if (requestData == null)
            {
                DebugLogger.LogError("required data is/are null or empty");
                return null;
            }

            List<int> workItemIds = new List<int>();

            // Entries that are null or have no id list are skipped, and the remaining lists are
            // flattened in order. Entries {1,2} and {3} give 1,2,3. Duplicate ids are kept.
            workItemIds = requestData.Where(x => null != x && null != x.WorkItemIds).SelectMany(x => x.WorkItemIds).ToList();

            List<int> listUpdatedWorkItemIds = new List<int>();
            listUpdatedWorkItemIds.AddRange(workItemIds);

            // Only the first entry's WorkItemProperty is used, even when several entries carry
            // different ones. An empty request gives null here.
            List<WorkItemProperties> workItemProperty = requestData.Select(x => x.WorkItemProperty).FirstOrDefault();

            // tzoffset is passed through untouched so the callee can apply it to date fields.
            OperationResult operationResult = GetWorkItemWithHtmlFields(listUpdatedWorkItemIds, workItemProperty, getConfigureParam, tzoffset);

            DebugLogger.LogDebug("ProjectRepository.GetWorkItemFieldsByWorkItemId:: End");

            return operationResult;
        }

        /// <summary>
        /// Decodes the base64 content, keeps a copy under the system temp folder and uploads the
        /// same bytes to the server. On success it returns an AttachmentInfo built from the upload
        /// URI. On a failed upload or any exception the Failed result created first is returned,
        /// with no AttachmentInfo.
        /// </summary>
        public OperationResult AddAttachment(string base64, string name, string tag, string fileType)
        {
            AttachmentInfo attachmentInfo = null;
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // Invalid base64 throws FormatException here. The catch below logs it and the
                // method returns Failed.
                var byteArray = Convert.FromBase64String(base64);
                using (var stream = new MemoryStream(byteArray))
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    OperationResult operationResultTfs = null;
                    // The temp folder is made absolute and given a trailing separator so the
                    // prefix test below matches whole folder names only. Without the separator, a
                    // sibling folder such as "Temp2" would pass a "Temp" prefix test.
                    string tempFolder = Path.GetFullPath(Path.GetTempPath());
                    if (!tempFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        tempFolder += Path.DirectorySeparatorChar;
                    }

                    // The file name is combined with the temp folder and resolved. A name such as
                    // "..\x.txt" resolves outside the folder, fails the prefix test and throws, so
                    // nothing is written or uploaded.
                    string tempFilePath = Path.GetFullPath(Path.Combine(tempFolder, name));
                    if (!tempFilePath.StartsWith(tempFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new ArgumentException("Invalid attachment file name.", "name");
                    }

                    // OpenWrite does not truncate an existing file, so a shorter upload with the
                    // same name leaves the old file's trailing bytes in the temp copy. The upload
                    // itself uses the memory stream, not this file.
                    using (var fileStream = File.OpenWrite(tempFilePath))
                    {
                        stream.CopyTo(fileStream);
                    }

                    // CopyTo left the memory stream at its end. Rewinding is required, or the
                    // upload would read zero bytes.
                    stream.Seek(0, SeekOrigin.Begin);
                    operationResultTfs = mPersistenceServer.UploadFileToTfsServer(stream, name);
                    if (operationResultTfs.OperationStatus == OperationStatusTypes.Success)
                    {
                        // The upload result's Tag holds the attachment URI as a string. The file
                        // id is read from that URI's query parameter named by CONST_FILE_GUID.
                        Uri uri = new Uri(operationResultTfs.Tag as string);
                        string fileGuid = CommonUtility.GetParameterValueFromUri(uri.AbsoluteUri, CONST_FILE_GUID);
                        attachmentInfo = new AttachmentInfo { FileId = fileGuid, FileName = name, Uri = uri, FileType = fileType };
                        operationResult = new OperationResult(operationResultTfs.OperationStatus, attachmentInfo);
                        return operationResult;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return operationResult;
        }

        /// <summary>
        /// Reads the attachments of one work item and maps each one's name, URI and comment (as
        /// Tag) to an AttachmentInfo carrying the work item id. It returns null when the id is not
        /// numeric, when no work item is found, or when the item is not an IServerElement. It
        /// returns an empty list when the item has no attachments.
        /// </summary>
        public List<AttachmentInfo> GetAttachments(string wiId)
        {
            List<AttachmentInfo> attachments = null;
            try
            {
                // A non-numeric id throws here and is swallowed by the empty catch, so the method
                // returns null without logging.
                int id = Convert.ToInt32(wiId);
                int[] ids = { id };
                IServerElement serverElement = null;

                var workItem = mPersistenceServer.ServerElements.Get(ids);
                if (workItem.Length == 0)
                {
                    return null;
                }

                serverElement = workItem[0] as IServerElement;

                if (null == serverElement)
                {
                    return null;
                }

                var count = serverElement.Attachments.Count;
                // The list is created before the loop. If an exception occurs part-way through,
                // the attachments mapped so far are still returned.
                attachments = new List<AttachmentInfo>();
                for (int i = 0; i < count; i++)
                {
                    var serverElementAttachment = serverElement.Attachments[i];

                    AttachmentInfo attachmentInfo = new AttachmentInfo();
                    attachmentInfo.FileName = serverElementAttachment.Name;
                    attachmentInfo.Uri = serverElementAttachment.Uri;
                    attachmentInfo.Tag = serverElementAttachment.Comment;
                    attachmentInfo.WorkitemId = serverElement.Id;

                    attachments.Add(attachmentInfo);
                }

            }
            catch (Exception)
            {
            }

            return attachments;
        }


        /// <summary>
        /// Removes attachments whose comment equals CONST_SMARTNOTE_INSERTFILE_TAG and whose URI is
        /// not among the given AttachmentInfos, changing serverElement in memory only. Attachments
        /// with other comments are never removed. It returns 0 when no exception occurs and -1 when
        /// one was caught and logged.
        /// </summary>
        public int DeleteAttachment(IServerElement serverElement, List<AttachmentInfo> attachmentInfos)
        {
            int isSuccess = 0;
            try
            {
                // When the caller lists as many attachments as the element has, and the first
                // listed one has a URI, the method treats the lists as matching and removes
                // nothing.
                if (attachmentInfos.Count == serverElement.Attachments.Count && attachmentInfos[0].Uri != null)
                {
                    return isSuccess;
                }

                // Iterates from the last index down so RemoveAt does not shift the elements still
                // to be visited. Counting upward would skip the item after each removal.
                for (int i = serverElement.Attachments.Count - 1; i >= 0; i--)
                {
                    // TrueForAll is true for an empty list, so with no AttachmentInfos every
                    // attachment carrying the tag is removed. URIs are compared with the Uri
                    // equality operator.
                    if (attachmentInfos.TrueForAll(att => att.Uri != serverElement.Attachments[i].Uri) && CONST_SMARTNOTE_INSERTFILE_TAG == serverElement.Attachments[i].Comment)
                    {
                        serverElement.Attachments.RemoveAt(i);
                        isSuccess = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                isSuccess = -1;
            }

            return isSuccess;
        }


        /// <summary>
        /// Downloads the attachment's content and returns the same AttachmentInfo instance with
        /// Base64String filled in. The caller's object is therefore changed. It returns Failed when
        /// the download yields no data or throws.
        /// </summary>
        public OperationResult GetAttachmentContent(AttachmentInfo attachmentInfo)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            AttachmentInfo att = null;
            try
            {
                List<Task<object>> tasks = new List<Task<object>>();
                var uri = attachmentInfo.Uri;
                // The AttachmentInfo is passed as the task's state so it can be read back through
                // AsyncState after the wait. The task returns the download result's Tag.
                tasks.Add(Task.Factory.StartNew(state => mPersistenceServer.DownloadFileFromTfsServerAsStream(uri).Tag, attachmentInfo));

                var taskArray = tasks.ToArray();

                // WaitAll blocks the calling thread. A fault in the task surfaces here as an
                // AggregateException, which the catch below logs.
                Task.WaitAll(taskArray);

                foreach (Task<object> task in tasks)
                {
                    byte[] data = null;
                    if (null != task)
                    {
                        // The Tag must be an IDownloadedFile with a non-null FileData stream.
                        // Otherwise data is never read and the result stays Failed.
                        var result = task.Result as torneTo.Web.Persistence.Interfaces.IDownloadedFile;
                        att = task.AsyncState as AttachmentInfo;
                        if (null != result && null != att && null != result.FileData)
                        {
                            using (Stream input = result.FileData)
                            {
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    input.CopyTo(ms);
                                    data = ms.ToArray();
                                }
                            }

                            var base64String = Convert.ToBase64String(data);

                            // The file type is prepended with a comma. FileType "x" with the bytes
                            // 01 02 03 gives "x,AQID".
                            string base64StringWithFileType = att.FileType + "," + base64String;

                            att.Base64String = base64StringWithFileType;
                            operationResult = new OperationResult(OperationStatusTypes.Success, att);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return operationResult;
        }

        /// <summary>
        /// This function is used to get smartreport desired configuration file paths (XMl, CSS, XSL etc). If smartPartModuleName is not provided it will search for default smartreport files else,
        /// will search for title profile files. Each of will check based on its own name.
        /// Note: 1. Do not confuse this method with getRequirementDocumentHtml. Both different functionality, and can't be replaced.
        ///       2. This service operation is kind of duplicate of getRequirementDocumentHtml and meant for outside/external calls to use.
        /// </summary>
        /// <param name="smartReportExternalParam"></param>
        /// <returns>OperationResult</returns>
        public OperationResult GenerateSmartReportHtmlExternalService(SmartReportExternalParam smartReportExternalParam)
        {
            DebugLogger.LogInfo("SmartReportUtility.GenerateSmartReportHtmlExternalService():: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed, "Unable to generates report. Could not connect to server.");

            //Return if persistence server is null.
            if (null == mPersistenceServer)
            {
                return operationResult;
            }

            try
            {
                List<int> workItemIds = new List<int>();
                List<int> revisionIds = new List<int>();
                // Splits the requested work item details into parallel id and revision lists,
                // which are used for the batch fetch below.
                GetWorkItemAndRevisionIds(smartReportExternalParam.WorkItemDetails, workItemIds, revisionIds);

                // The URL is built with "openedWorkItemId" in place of an id. The report generator
                // receives it as the default work item link.
                string defaultWorkItemUrl = VstsHandler.GetServerCompatibleWorkItemUrl(smartReportExternalParam.ServerUrl, smartReportExternalParam.CollectionName, smartReportExternalParam.ProjectName, "openedWorkItemId");
                string smartPartPath = string.Empty;
                string cssPath = string.Empty;
                FileType smartPartModuleFiletype = FileType.Default;

                SmartReportUtility smartReportUtility = new SmartReportUtility(mPersistenceServer);

                // With no module name, the XML report file is searched among the default smart
                // report files. Otherwise it is searched among the configuration files of the
                // named module.
                if (string.IsNullOrEmpty(smartReportExternalParam.SmartPartModuleName))
                {
                    List<string> files = new List<string>();
                    files = smartReportUtility.GetDefaultSmartReportFiles(ConfigurationItem.Xml);
                    foreach (string filePath in files)
                    {
                        // Only the file name part is compared, without regard to case.
                        // "Report.XML" matches a request for "report.xml" in any folder, and the
                        // first match wins.
                        if (string.Compare(new FileInfo(filePath).Name.ToLower(), smartReportExternalParam.SmartPartName.ToLower()) == 0)
                        {
                            smartPartPath = filePath;
                            break;
                        }
                    }
                }
                else
                {
                    // The module name is parsed case-insensitively as a FileType. An unknown name
                    // throws ArgumentException, which the catch below turns into a Failed result
                    // carrying the exception.
                    smartPartModuleFiletype = (FileType)Enum.Parse(typeof(FileType), smartReportExternalParam.SmartPartModuleName, true);
                    SmartReportConfiguration smartReportsConfigurationContent = smartReportUtility.GetSmartReportConfigurationFiles(smartPartModuleFiletype, ConfigurationItem.Xml);
                    foreach (string filePath in smartReportsConfigurationContent.XmlFiles)
                    {
                        if (string.Compare(new FileInfo(filePath).Name.ToLower(), smartReportExternalParam.SmartPartName.ToLower()) == 0)
                        {
                            smartPartPath = filePath;
                            break;
                        }
                    }
                }

                // The CSS file is always looked up among the Css configuration files, whatever
                // module was requested.
                SmartReportConfiguration smartReportsConfigurationCssContent = smartReportUtility.GetSmartReportConfigurationFiles(FileType.Css, ConfigurationItem.Css);
                foreach (string filePath in smartReportsConfigurationCssContent.CssFiles)
                {
                    if (string.Compare(new FileInfo(filePath).Name.ToLower(), smartReportExternalParam.CssName.ToLower()) == 0)
                    {
                        cssPath = filePath;
                        break;
                    }
                }

                // Each of the three is required. A missing XML file, a missing CSS file or an
                // empty id list returns this message before any work item is fetched.
                if (String.IsNullOrEmpty(smartPartPath) || String.IsNullOrEmpty(cssPath) || workItemIds.Count == 0)
                {
                    operationResult = new OperationResult(OperationStatusTypes.Failed, "Required parameter(s) is/are missing or invalid.");
                    return operationResult;
                }

                // Result blocks until the asynchronous batch fetch completes. Ids and revisions
                // are paired by position.
                List<IServerElement> query = mPersistenceServer.ServerElements.GetItemsInBatchAsync(workItemIds.ToArray(), revisionIds.ToArray(), true, true, true).Result;

                List<SmartReportParam> smartReportParamCollection = smartReportExternalParam.WorkItemDetails;

                SmartReportDataSource smartReportParam = null;
                smartReportParam = smartReportUtility.GenerateSmartReportDatasource(query, smartReportParamCollection, defaultWorkItemUrl, smartPartPath, false);
                string htmlContent = smartReportUtility.GetSmartReportHtmlFormat(smartReportParam, FileType.Css, smartPartPath, cssPath, false);

                // GetSmartReportHtmlFormat signals failure with null, which becomes a Failed
                // result with a fixed message.
                operationResult = htmlContent != null ? new OperationResult(OperationStatusTypes.Success, htmlContent) : new OperationResult(OperationStatusTypes.Failed, "Error in generating smart report's html. See error for detail");
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, ex);
            }

            DebugLogger.LogInfo("SmartReportUtility.GenerateSmartReportHtmlExternalService():: End");

            return operationResult;
        }

        /// <summary>
        /// Passes the query fields straight to the server elements and returns their count string.
        /// Exceptions are not caught here.
        /// </summary>
        public string GetQueryCount(TraceabilityMatrixQueryTypeField tmCustomFields)
        {
            return mPersistenceServer.ServerElements.GetQueryCount(tmCustomFields);
        }

        public string GetQueryCountForWIType(TraceabilityMatrixCustomeFields tmCustomFields)
        {
            return mPersistenceServer.ServerElements.GetQueryCountForWIType(tmCustomFields);
        }

        /// <summary>
        /// Two overloads give the direct-link count either from a list of work item ids or from a
        /// query string. Both delegate unchanged.
        /// </summary>
        public int GetQueryCountForWIDirectLink(List<int> workItemIdCollection)
        {
            return mPersistenceServer.ServerElements.GetQueryCountForWIDirectLink(workItemIdCollection);
        }

        public int GetQueryCountForWIDirectLink(string workItemIdQuery)
        {
            return mPersistenceServer.ServerElements.GetQueryCountForWIDirectLink(workItemIdQuery);
        }

        /// <summary>
        /// Loads the requested work items with their children and renders them through the report
        /// and CSS files in workItemInfos. It returns either the HTML alone or a generated document
        /// with its bytes and exported file paths. With no ids it returns a new ExportFileResult
        /// with no fields set.
        /// </summary>
        public ExportFileResult GetSmartReportByWorkItemId(SmartReportParamCollection workItemInfos, float tzoffset)
        {
            DebugLogger.LogDebug("ProjectRepository.GetSmartReportByWorkItemId:: Start");
            IList<int> workItemIds = workItemInfos.AllWorkItemIDs;
            string reportFilePath = workItemInfos.ReportFilePath;
            string cssFilePath = workItemInfos.CssFilePath;
            string defaultWorkItemUrl = workItemInfos.DefaultWorkItemURL;
            ExportFileResult exportFileResult = new ExportFileResult();
            ExportFilePathResult exportedFilesPath = new ExportFilePathResult();
            if (workItemIds.Count > 0)
            {
                IServerElementBase[] elements = mPersistenceServer.ServerElements.Get(workItemIds.ToArray(), true, true, true, null, false, true);
                foreach (IServerElement element in elements)
                {
                    // Children must be attached to each element before rendering so the smart
                    // section HTML can include them. The foreach casts every returned element to
                    // IServerElement.
                    element.AddWorkItemChildren(true, true, true);
                }

                SmartReportUtility smartUtility = new SmartReportUtility(mPersistenceServer);
                var SmartSectionHtml = smartUtility.GetSmartSectionHtml(smartUtility, reportFilePath, cssFilePath, elements, defaultWorkItemUrl, FileType.Document, true, false, tzoffset);
                // When only HTML is requested, the image handling and document generation below
                // are skipped entirely.
                if (workItemInfos.GetHtml)
                {
                    exportFileResult = new ExportFileResult { Success = true, Html = SmartSectionHtml };
                    return exportFileResult;
                }
                ImageHandler handler = new ImageHandler(mPersistenceServer);
                string tempImagesGuid = Guid.NewGuid().ToString();
                // Images in the HTML are rewritten into temporary copies grouped under a fresh
                // GUID. The document is then built from that HTML and records its file paths in
                // exportedFilesPath.
                byte[] documentFromChunksHtml = BalCommonUtility.GenerateDocumentFromChunksHtml(handler.EditWorkItemImageHtml(SmartSectionHtml, false, true, tempImagesGuid), exportedFilesPath, mPersistenceServer);
                // Removal of the temporary images is started without awaiting it, after the
                // document bytes exist, so the method does not wait for the cleanup.
                Task.Run((() => handler.RemoveTempImages(tempImagesGuid)));
                exportFileResult = new ExportFileResult { FileBytes = documentFromChunksHtml, Success = true, Html = SmartSectionHtml, FilesPath = exportedFilesPath };
            }
            DebugLogger.LogDebug("ProjectRepository.GetSmartReportByWorkItemId:: End");
            return exportFileResult;
        }

        /// <summary>
        /// This function is used to add hyperlink in a work item
        /// </summary>
        /// <param name="addHyperLinkToWorkItemParam"></param>
        /// <returns>true if hyperLink added in work item</returns>
        public bool AddHyperlinkToWorkItem(AddHyperLinkToWorkItemParam addHyperLinkToWorkItemParam)
        {
            DebugLogger.LogStart("ProjectRepository", "AddHyperlinkToWorkItem");
            bool isHyperLinkAdded = false;
            // A null parameter or an empty hyperlink skips all work and returns false without
            // logging an error.
            if (null != addHyperLinkToWorkItemParam && !string.IsNullOrEmpty(addHyperLinkToWorkItemParam.HyperLink))
            {
                try
                {
                    int workItemId = addHyperLinkToWorkItemParam.Id;
                    // Only positive ids are accepted. Zero or a negative id is logged and the
                    // method returns false.
                    if (addHyperLinkToWorkItemParam.Id > 0)
                    {
                        string workItemType = "";
                        string versionStamp = "";
                        string comment = addHyperLinkToWorkItemParam.Comments;
                        List<int> workItemIds = new List<int> { workItemId };
                        string hyperLink = HttpUtility.UrlDecode(addHyperLinkToWorkItemParam.HyperLink);
                        // The work item type and version stamp are passed as empty strings, and
                        // the link is added to the single id in the list. Only a non-null Success
                        // result counts as added.
                        OperationResult addHyperLinkOperationResult = BalCommonUtility.AddHyperlinkLinkInWorkItem(mPersistenceServer, workItemIds, null, workItemType, hyperLink, versionStamp, comment);

                        if (null != addHyperLinkOperationResult && addHyperLinkOperationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            isHyperLinkAdded = true;
                        }
                        else
                        {
                            DebugLogger.LogDebug("ProjectRepository.AddHyperlinkToWorkItem:: hyperLink not added for " + workItemId.ToString());
                        }
                    }
                    else
                    {
                        DebugLogger.LogDebug("ProjectRepository.AddHyperlinkToWorkItem:: workitem id not found(Param missing) for adding hyperLink");
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                }
            }
            DebugLogger.LogEnd("ProjectRepository", "AddHyperlinkToWorkItem");
            return isHyperLinkAdded;
        }

        /// <summary>
        /// This function is used to get configuration file paths(xml,css,xsl etc). If smartPartModuleName is not provided it will search for default smartreport files else,
        /// will search for title profile files. Each of will check based on its own name.
        /// Note: 1. Do not confuse this method with getRequirementDocumentHtml. Both different functionality, and can't be replaced.
        ///       2. This service operation is kind of duplicate of getRequirementDocumentHtml and meant for outside/external calls to use.
        ///       3. This is meant to be used of external call and result returned is only based on configuration files paths. It does not hit tfs/db.
        /// </summary>
        /// <param name="smartPartName"></param>
        /// <param name="smartPartModuleName"></param>
        /// <param name="cssFileName"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetConfigruationFilePathsForExternalService(string smartPartName, string smartPartModuleName, string cssFileName)
        {
            DebugLogger.LogStart("ProjectRepository", "GetConfigruationFilePathsForExternalService");
            Dictionary<string, string> filePathResult = new Dictionary<string, string>();
            string smartPartFilePath = string.Empty;
            string cssFilePath = string.Empty;

            FileType smartPartModuleFiletype;
            SmartReportUtility smartReportUtility = new SmartReportUtility(mPersistenceServer);

            try
            {
                // The same file lookup as in GenerateSmartReportHtmlExternalService, without
                // fetching any work items. Unknown module names throw from Enum.Parse and are
                // logged.
                if (string.IsNullOrEmpty(smartPartModuleName))
                {
                    List<string> files = new List<string>();
                    files = smartReportUtility.GetDefaultSmartReportFiles(ConfigurationItem.Xml);
                    foreach (string filePath in files)
                    {
                        if (string.Compare(new FileInfo(filePath).Name.ToLower(), smartPartName.ToLower()) == 0)
                        {
                            smartPartFilePath = filePath;
                            break;
                        }
                    }
                }
                else
                {
                    smartPartModuleFiletype = (FileType)Enum.Parse(typeof(FileType), smartPartModuleName, true);
                    SmartReportConfiguration smartReportsConfigurationContent = smartReportUtility.GetSmartReportConfigurationFiles(smartPartModuleFiletype, ConfigurationItem.Xml);
                    foreach (string filePath in smartReportsConfigurationContent.XmlFiles)
                    {
                        if (string.Compare(new FileInfo(filePath).Name.ToLower(), smartPartName.ToLower()) == 0)
                        {
                            smartPartFilePath = filePath;
                            break;
                        }
                    }
                }
                SmartReportConfiguration smartReportsConfigurationCssContent = smartReportUtility.GetSmartReportConfigurationFiles(FileType.Css, ConfigurationItem.Css);
                foreach (string filePath in smartReportsConfigurationCssContent.CssFiles)
                {
                    if (string.Compare(new FileInfo(filePath).Name.ToLower(), cssFileName.ToLower()) == 0)
                    {
                        cssFilePath = filePath;
                        break;
                    }
                }
            }
            catch(Exception ex) 
            {   DebugLogger.LogError(ex); }
            // Both paths must be found. Otherwise an empty dictionary is returned, even when one
            // of them was found or an exception interrupted the search. On success the keys are
            // "smartpart" and "css".
            if (!string.IsNullOrEmpty(smartPartFilePath) && !string.IsNullOrEmpty(cssFilePath))
            {
                DebugLogger.LogDebug(string.Format("Smartpart Path: {0} Css Path {1}", smartPartFilePath, cssFilePath));
                filePathResult.Add("smartpart", smartPartFilePath);
                filePathResult.Add("css", cssFilePath);
            }
            DebugLogger.LogEnd("ProjectRepository", "GetConfigruationFilePathsForExternalService");

            return filePathResult;
        }

        /// <summary>
        /// this function is used to save config params for Data boud Form and Data bound table
        /// <param name="projectConfigureField"></param>
        /// <returns>true if saved in DB</returns>
        /// </summary>
        public bool SaveConfigParamsToDb(ProjectConfigureField projectConfigureField)
        {
            DebugLogger.LogStart("ProjectRepository", "SaveConfigParamsToDb");
            bool isSuccess = false;
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // Only the first ConfigureParameterField and its first value are used below. Here
                // it is checked that the field exists, has a name and has a value list.
                if (null == projectConfigureField || projectConfigureField.ListConfigureFieldRefValues.Count <= 0 || string.IsNullOrEmpty(projectConfigureField.ListConfigureFieldRefValues[0].ConfigureFieldRefName) || projectConfigureField.ListConfigureFieldRefValues[0].ConfigureParameterFieldValues == null)
                {
                    DebugLogger.LogError("One of the required parameters are null or empty");
                    // This fault is raised inside the try, so the catch below logs it and the
                    // caller only receives false. The same holds for the fault raised when saving
                    // fails.
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = 20, Details = string.Empty }, HttpStatusCode.NotImplemented);
                }
                ConfigureParameterField configureParameterField = projectConfigureField.ListConfigureFieldRefValues[0];
                string strProjectId = projectConfigureField.ProjectId.ToString();
                // The collection id from the server settings is read only for logging.
                string strCollectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                DebugLogger.LogInfo(string.Format("ProjectId:{0} CollectionId:{1}", strProjectId, strCollectionId));
                // The stored document is keyed by the project id parsed as a Guid, despite the
                // variable's name. A non-Guid project id throws FormatException, which is logged,
                // and the method returns false.
                Guid collectionId = new Guid(strProjectId);

                List<ProjectConfigureField> projectConfigurePathRefs = MongoSearchHelper.Search<ProjectConfigureField>(CommonUtility.CONST_MONGO_COL_NAME_CONFIG_PARAM, GetSearchPathProjectConfigureParams(collectionId));

                // With no stored document for this project, the whole incoming object is inserted
                // as is.
                if (null == projectConfigurePathRefs || projectConfigurePathRefs.Count == 0)
                {
                    operationResult = MongoMetaModelHelper.AddMongoMetaModel<ProjectConfigureField>(CommonUtility.CONST_MONGO_COL_NAME_CONFIG_PARAM, projectConfigureField);
                }
                else
                {
                    List<ConfigureParameterField> listConfigureParameterField = projectConfigurePathRefs[0].ListConfigureFieldRefValues;
                    bool isAlreadyExistsCFN = false;//Configure Parameter field Name 
                    bool isFieldValueAlreadyExists = false;
                    if (null == listConfigureParameterField)
                    {
                        DebugLogger.LogInfo("configure Parameter field is null");
                    }
                    else
                    {
                        foreach (ConfigureParameterField item in listConfigureParameterField)
                        {
                            // Walks every stored field. The field with the same name takes the
                            // incoming selection and value, and every other field is deselected.
                            // Stored A (selected) and B, with incoming B, leave A unselected and B
                            // with the incoming IsSelected.
                            if (null != item.ConfigureFieldRefName && item.ConfigureFieldRefName == configureParameterField.ConfigureFieldRefName)
                            {
                                isAlreadyExistsCFN = true;

                                item.IsSelected = configureParameterField.IsSelected;
                                List<ConfigureParameterFieldValues> configureFieldRefValues = item.ConfigureParameterFieldValues;
                                string fieldValue = string.Empty;
                                if (null == configureFieldRefValues)
                                {
                                    DebugLogger.LogInfo("configure Parameter field value list is null");
                                }
                                else
                                {
                                    for (int i = 0; i < configureFieldRefValues.Count; i++)
                                    {
                                        var configureFieldRefValueItem = configureFieldRefValues[i];
                                        // Values are matched by ConfigureFieldValue. Only the
                                        // incoming first value is compared, and the first equal
                                        // stored value is replaced by it.
                                        if (configureFieldRefValueItem.ConfigureFieldValue == configureParameterField.ConfigureParameterFieldValues[0].ConfigureFieldValue)
                                        {
                                            fieldValue = configureFieldRefValueItem.ConfigureFieldValue;
                                            isFieldValueAlreadyExists = true;
                                            item.ConfigureParameterFieldValues[i] = configureParameterField.ConfigureParameterFieldValues[0];
                                            break;
                                        }
                                    }
                                }

                                if (isFieldValueAlreadyExists)
                                {
                                    DebugLogger.LogInfo(string.Format("fieldName:{0} fieldValue{1} is exist", item.ConfigureFieldRefName, fieldValue));
                                }
                                else
                                {
                                    DebugLogger.LogInfo(string.Format("fieldName:{0} fieldValue{1} is not exist", item.ConfigureFieldRefName, fieldValue));
                                    // When no stored value matches, the incoming value is
                                    // appended. If the stored value list was null, this Add
                                    // throws; the exception is logged and the method returns
                                    // false.
                                    item.ConfigureParameterFieldValues.Add(configureParameterField.ConfigureParameterFieldValues[0]);
                                }


                            }
                            else
                            {
                                item.IsSelected = false;
                            }

                        }

                        if (isAlreadyExistsCFN)//update the object
                        {
                            DebugLogger.LogInfo("configureParameterField is exist:" + configureParameterField.ConfigureFieldRefName);
                            // Both branches write back only the field list of the stored document,
                            // located by the same project search path, with Guid.Empty as the
                            // second id.
                            operationResult = MongoMetaModelHelper.UpdateMongoMetaModel<List<ConfigureParameterField>>(CommonUtility.CONST_MONGO_COL_NAME_CONFIG_PARAM, collectionId, Guid.Empty, listConfigureParameterField, GetSearchPathProjectConfigureParams(collectionId));
                        }
                        else//add obeject
                        {
                            DebugLogger.LogInfo("configureParameterField is not exist:" + configureParameterField.ConfigureFieldRefName);
                            // A field name not stored yet is appended after the loop has
                            // deselected all existing fields. The added field keeps whatever
                            // IsSelected it arrived with.
                            listConfigureParameterField.Add(configureParameterField);
                            projectConfigureField.ListConfigureFieldRefValues = listConfigureParameterField;
                            operationResult = MongoMetaModelHelper.UpdateMongoMetaModel<List<ConfigureParameterField>>(CommonUtility.CONST_MONGO_COL_NAME_CONFIG_PARAM, collectionId, Guid.Empty, listConfigureParameterField, GetSearchPathProjectConfigureParams(collectionId));
                        }
                    }
                }

                // A stored field list that is null leaves operationResult as Failed, so that case
                // also ends in the fault below and returns false.
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    isSuccess = true;
                }
                else
                {
                    DebugLogger.LogError("Fail to save in Db");
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = 20, Details = string.Empty }, HttpStatusCode.NotImplemented);

                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("ProjectRepository", "SaveConfigParamsToDb");
            return isSuccess;

        }

        /// <summary>
        /// this function is used to get work itemfield value parameters
        /// <param name="WorkItemFieldPropertyPair"></param>
        /// <param name="ProjectId"></param>
        /// <returns>ConfigureParameterFieldValues</returns>
        /// </summary>
        public ConfigureParameterFieldValues GetWorkItemFieldValueParams(PropertyPair workItemFieldPropertyPair, string projectId)
        {
            DebugLogger.LogStart("ProjectRepository", "GetWorkItemFieldValueParams");
            // This fault is thrown before the try, so unlike in SaveConfigParamsToDb it reaches
            // the caller.
            if (null == workItemFieldPropertyPair || string.IsNullOrEmpty(workItemFieldPropertyPair.Name) || string.IsNullOrEmpty(workItemFieldPropertyPair.Value))
            {
                DebugLogger.LogError("One of the required parameters are null or empty");
                throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = 20, Details = string.Empty }, HttpStatusCode.NotImplemented);

            }

            // The project id is parsed outside the try. A malformed id throws FormatException to
            // the caller.
            Guid collectionId = new Guid(projectId);
            List<ProjectConfigureField> projectConfigurePathRefs = MongoSearchHelper.Search<ProjectConfigureField>(CommonUtility.CONST_MONGO_COL_NAME_CONFIG_PARAM, GetSearchPathProjectConfigureParams(collectionId));

            ConfigureParameterFieldValues configureParameterFieldValues = new ConfigureParameterFieldValues();
            try
            {
                if (null != projectConfigurePathRefs && projectConfigurePathRefs.Count > 0)
                {
                    ProjectConfigureField projectConfigureField = projectConfigurePathRefs[0];
                    List<ConfigureParameterField> listConfigureParameterField = projectConfigureField.ListConfigureFieldRefValues;
                    if (null == listConfigureParameterField)
                    {
                        DebugLogger.LogInfo("configure parameter field is null");
                    }
                    else
                    {
                        // Only the first stored field with the requested name is searched, because
                        // of the break below.
                        foreach (ConfigureParameterField item in listConfigureParameterField.Where(t => t.ConfigureFieldRefName == workItemFieldPropertyPair.Name))
                        {
                            // When several values equal the requested one, the last of them is
                            // kept because each match overwrites the variable. A null value list
                            // throws, is logged, and the empty result is returned.
                            foreach (ConfigureParameterFieldValues cfValues in item.ConfigureParameterFieldValues.Where(v => v.ConfigureFieldValue == workItemFieldPropertyPair.Value))
                            {
                                configureParameterFieldValues = cfValues;
                            }

                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("ProjectRepository", "GetWorkItemFieldValueParams");
            // When nothing matches, a new ConfigureParameterFieldValues with default members is
            // returned, never null.
            return configureParameterFieldValues;
        }

        /// <summary>
        /// copy test plan
        /// </summary>
        /// <param name="persistenceServer">persistence server</param>
        /// <param name="param">copy test plan param</param>
        /// <returns></returns>
        public bool CopyTestPlan(IPersistenceServer persistenceServer, CopyTestPlanParam param)
        {
            bool isSuccess = false;
            DebugLogger.LogInfo("ProjectRepository.CopyTestPlan() Start");

            // The copy runs on the persistence server passed in by the caller, not on
            // mPersistenceServer. Any status other than Success returns false after logging.
            OperationResult result = persistenceServer.ServerElements.CopyTestPlan(param);
            if (result.OperationStatus == OperationStatusTypes.Success)
            {
                isSuccess = true;
            }
            else
            {
                DebugLogger.LogError("Unable to copy test plan.");
            }

            DebugLogger.LogInfo("ProjectRepository.CopyTestPlan() End");
            return isSuccess;
        }
    }
}
