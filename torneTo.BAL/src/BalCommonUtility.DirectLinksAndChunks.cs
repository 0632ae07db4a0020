/*
 * Builds report documents and work-item link data for the business layer. On the document side,
 * one method merges a converted HTML document into a template and saves the result. Another turns
 * report HTML into chunk documents and merges them into a single document. In that merge,
 * consecutive table chunks have their rows joined into one table, and the result is saved as DOCX
 * and PDF. On the data side, two methods join work-item ids into a comma list, fill a query
 * template with it and group the returned link details by source id to build one record per id.
 * Other methods save server elements in batches of 50 through a task pool, pick a repository by
 * FileType and build a filtered link query string.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Entities;
using torneTo.Web.Persistence;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Aspose.Words;
using Aspose.Words.Lists;
using System.Net;
using Aspose.Words.BuildingBlocks;
using System.Net.Http;

namespace torneTo.BAL
{
    public static partial class BalCommonUtility
    {
        #region private methods

        /// <summary>
        /// This methods set the Parameters set in Template File to Smart Report
        /// Doc and create output report accordingly
        /// </summary>
        /// <param name="templatePath"></param>
        /// <param name="htmlDoc"></param>
        /// <returns></returns>
        static void SetTemplateSettingsInDocument(
            string templatePath,
            Document htmlDoc,
            string docxFilePath,
            IPersistenceServer mPersistenceServer,
            SmartDocExportFileInfo exportFileInfo)
        {
            // The template document is the output, and htmlDoc is changed in place before it is
            // appended. The steps are: copy margins and paragraph spacing from the template, build
            // the property list, append htmlDoc using the template's styles, update properties and
            // list styles, drop blank sections, and save to docxFilePath.
            DebugLogger.LogStart("BalCommonUtility", "SetTemplateSettingsInDocument");

            // Load Template file
            Document templateDoc = new Document(templatePath);

            // Copy the Page Setting of Template into the HtmlDoc and WorkDoc 
            htmlDoc.FirstSection.PageSetup.LeftMargin = templateDoc.FirstSection.PageSetup.LeftMargin;
            // Only FirstSection is read from the template and written on htmlDoc, so any later
            // section of htmlDoc keeps its own page setup.
            htmlDoc.FirstSection.PageSetup.RightMargin = templateDoc.FirstSection.PageSetup.RightMargin;
            htmlDoc.FirstSection.PageSetup.TopMargin = templateDoc.FirstSection.PageSetup.TopMargin;
            htmlDoc.FirstSection.PageSetup.BottomMargin = templateDoc.FirstSection.PageSetup.BottomMargin;
            htmlDoc.FirstSection.PageSetup.HeaderDistance = templateDoc.FirstSection.PageSetup.HeaderDistance;
            htmlDoc.FirstSection.PageSetup.FooterDistance = templateDoc.FirstSection.PageSetup.FooterDistance;

            // Copy the custom properties from Template Doc 
            Aspose.Words.Properties.CustomDocumentProperties customDocumentProperties = templateDoc.CustomDocumentProperties;
            // Both property collections are taken from templateDoc, the document that is later
            // saved. They are handed to UpdateDocumentProperties together with finalProperties.
            Aspose.Words.Properties.BuiltInDocumentProperties builtInDocumentProperties = templateDoc.BuiltInDocumentProperties;

            // Copy the Paragraph Settings from Template Doc 
            foreach (Aspose.Words.Paragraph paragraph in htmlDoc.FirstSection.Body.Paragraphs)
            {
                // List items get automatic space after so list spacing is left to Word. Every
                // other paragraph copies space before, space after and first-line indent from the
                // template's first body paragraph.
                if (paragraph.ParagraphFormat.IsListItem)
                {
                    paragraph.ParagraphFormat.SpaceAfterAuto = true;
                }
                else
                {
                    paragraph.ParagraphFormat.SpaceAfter = templateDoc.FirstSection.Body.FirstParagraph.ParagraphFormat.SpaceAfter;
                    paragraph.ParagraphFormat.SpaceBefore = templateDoc.FirstSection.Body.FirstParagraph.ParagraphFormat.SpaceBefore;
                    paragraph.ParagraphFormat.FirstLineIndent = templateDoc.FirstSection.Body.FirstParagraph.ParagraphFormat.FirstLineIndent;
                }
            }

            DocumentPropertyModelCollection systemProperties = null;
            DocumentPropertyModelCollection customProperties = null;
            // this is just to maintain the order of the properties in the final document
            DocumentPropertyModelCollection finalProperties = new DocumentPropertyModelCollection();


            // Custom properties are added before system ones, so finalProperties lists them in
            // that order. For example, custom [A, B] and system [C] give [A, B, C]. If neither
            // JSON string is set or deserializes to a collection,
            // finalProperties.DocumentProperties stays null.
            if (exportFileInfo != null && !string.IsNullOrEmpty(exportFileInfo.DocumentProperties))
            {
                customProperties = JsonConvert.DeserializeObject<DocumentPropertyModelCollection>(exportFileInfo.DocumentProperties);
                if (customProperties != null)
                {
                    // The list is created only when the first non-null collection arrives, so
                    // either block can be the one that creates it.
                    if (finalProperties.DocumentProperties == null)
                        finalProperties.DocumentProperties = new DocumentPropertyModels();
                    if (customProperties.DocumentProperties != null)
                        finalProperties.DocumentProperties.AddRange(customProperties.DocumentProperties);
                }
            }

            if (exportFileInfo != null && !string.IsNullOrEmpty(exportFileInfo.SystemProperties))
            {
                systemProperties = JsonConvert.DeserializeObject<DocumentPropertyModelCollection>(exportFileInfo.SystemProperties);
                if (systemProperties != null)
                {
                    if (finalProperties.DocumentProperties == null)
                        finalProperties.DocumentProperties = new DocumentPropertyModels();
                    if (systemProperties.DocumentProperties != null)
                        finalProperties.DocumentProperties.AddRange(systemProperties.DocumentProperties);
                }
            }

            // Append the generated document to the template
            templateDoc.AppendDocument(htmlDoc, ImportFormatMode.UseDestinationStyles);

            // Replace Document Properties
            UpdateDocumentProperties(templateDoc, mPersistenceServer, finalProperties, customDocumentProperties, builtInDocumentProperties);

            // Updating Body Text in List 
            ApplyBodyTextAndNumberListStyle(templateDoc);

            // A section is dropped when its plain-text rendering is empty after trimming, so the
            // saved document keeps only sections that render some text.
            foreach (Section section in templateDoc.Sections)
            {
                if (section.ToString(Aspose.Words.SaveFormat.Text).Trim() == string.Empty)
                {
                    section.Remove();
                }
            }


            // Aspose picks the save format from the extension of docxFilePath.
            templateDoc.Save(docxFilePath);
            DebugLogger.LogEnd("BalCommonUtility", "SetTemplateSettingsInDocument");
        }
        #endregion private methods

        #region public methods

        #region internal methods

        /// <summary>
        /// Method to Get the hierarchy links between the given work items
        /// </summary>
        /// <param name="workItemsIds"></param>
        /// <param name="revisionIds"></param>
        /// <param name="persistenceServer"></param>
        /// <returns></returns>
        public static WorkItemHierarchyInfoCollection GetDirectLinksOfWorkItems(
            List<int> workItemsIds,
            List<int> revisionIds,
            IPersistenceServer persistenceServer)
        {
            // revisionIds is read in parallel with workItemsIds by index. Each input id gets one
            // record, and its Links list holds only targets that are also in the input. For
            // example, ids [10,20,30] with revisions [1,2,3] and links 10→20 and 10→99 give 10 the
            // Links [{20, rev 2}]; 99 is skipped, and 20 and 30 get empty Links.
            DebugLogger.LogStart("BalCommonUtility", "GetDirectLinksOfWorkItems");
            WorkItemHierarchyInfoCollection wiHierarchyInfoCollection = new WorkItemHierarchyInfoCollection();

            try
            {
                // An empty id list makes this index throw. The catch below logs the error, and an
                // empty collection is returned.
                var wiIds = workItemsIds[0].ToString();

                // Builds the comma list used in the query, for example [10,20,30] gives
                // "10,20,30".
                for (int i = 1; i < workItemsIds.Count; i++)
                {
                    var nextId = workItemsIds[i];
                    wiIds = wiIds + "," + nextId;
                }

                string wiLinkQuery = string.Format(CONST_GET_DIRECT_LINKS_QUERY, wiIds);

                // If Tag is not a List<IServerElementLinkDetail>, the as-cast yields null.
                // elementLinks is then null, and no record is added for any id.
                var elementLinkDetailList = persistenceServer.ServerElements.GetWorkItemLinkInfo(wiLinkQuery).Tag as List<IServerElementLinkDetail>;
                var elementLinks = elementLinkDetailList?.GroupBy(a => a.SourceId);

                if (elementLinks != null)
                {
                    foreach (var workItemId in workItemsIds)
                    {
                        // Each id scans the groups linearly for its SourceId. An id with no
                        // outgoing links still gets a record, with an empty Links collection.
                        var workItemLinks = elementLinks.FirstOrDefault(i => i.Key == workItemId);

                        WorkItemHierarchyInfoCollection childHierarchyColl = new WorkItemHierarchyInfoCollection();

                        if (workItemLinks != null)
                        {
                            foreach (var relatedLink in workItemLinks)
                            {
                                if (workItemsIds.Contains(relatedLink.TargetId))
                                {
                                    //Get the indexID of the given Id's from the Workitem Id
                                    var index = workItemsIds.IndexOf(relatedLink.TargetId);

                                    // IndexOf returns the first match, so when an id appears
                                    // twice, both occurrences use the revision at its first
                                    // position. revisionIds must be at least as long as
                                    // workItemsIds, or the index throws and is caught below.
                                    var revisionId = revisionIds[index];
                                    WorkItemHierarchyInfo childWorkItems = new WorkItemHierarchyInfo()
                                    {
                                        Id = relatedLink.TargetId,
                                        RevisionId = revisionId
                                    };
                                    childHierarchyColl.Add(childWorkItems);
                                }
                            }
                        }
                        //Get the indexID of the given Id's from the Workitem Id
                        var indexID = workItemsIds.IndexOf(workItemId);
                        var revisionID = revisionIds[indexID];

                        WorkItemHierarchyInfo workItemlinkInfo = new WorkItemHierarchyInfo()
                        {
                            Id = workItemId,
                            RevisionId = revisionID,
                            Links = childHierarchyColl
                        };

                        // Records follow the order of workItemsIds, and a duplicated input id
                        // yields a duplicated record.
                        wiHierarchyInfoCollection.Add(workItemlinkInfo);
                    }

                }
            }
            catch (Exception e)
            {
                // Errors are only logged, so the caller receives whatever records were added
                // before the failure.
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("BalCommonUtility", "GetDirectLinksOfWorkItems");
            return wiHierarchyInfoCollection;
        }

        /// <summary>
        /// Method to get the direct links of all types of the given work items
        /// </summary>
        /// <param name="workItemsIds"></param>
        /// <param name="revisionIds"></param>
        /// <param name="persistenceServer"></param>
        /// <returns></returns>
        //fetching direct links of work items
        public static WorkItemDirectLinksInfoCollection GetAllDirectLinksOfWorkItems(
            List<int> workItemsIds,
            List<int> revisionIds,
            IPersistenceServer persistenceServer)
        {
            // Link details come from the all-types query, but the link data in the output is read
            // from each source element's own WorkItemLinks. The elements are fetched in one Get
            // call for the distinct source ids. The result holds one WorkItemDirectLinksInfo per
            // input id, and that record's list is empty when the id has no link group.
            DebugLogger.LogStart("BalCommonUtility", "GetAllDirectLinksOfWorkItems");
            WorkItemDirectLinksInfoCollection wiLinksInfoCollection = new WorkItemDirectLinksInfoCollection();

            try
            {
                var wiIds = workItemsIds[0].ToString();

                for (int i = 1; i < workItemsIds.Count; i++)
                {
                    var nextId = workItemsIds[i];
                    wiIds = wiIds + "," + nextId;
                }

                string wiLinkQuery = string.Format(CONST_GET_ALL_TYPES_DIRECT_LINKS_QUERY, wiIds);

                var elementLinkDetailList = persistenceServer.ServerElements.GetWorkItemLinkInfo(wiLinkQuery).Tag as List<IServerElementLinkDetail>;
                var elementLinks = elementLinkDetailList?.GroupBy(a => a.SourceId);
                List<IServerElement> serverElements = new List<IServerElement>();
                // Server elements are fetched only when the query returned at least one detail,
                // and each distinct SourceId is requested once.
                if (elementLinkDetailList != null && elementLinkDetailList.Count > 0)
                {
                    int[] distinctSourceIds = elementLinkDetailList.Select(x => x.SourceId).Distinct().ToArray();

                    IServerElementBase[] serverElementsBase = persistenceServer.ServerElements.Get(distinctSourceIds);
                    if (serverElementsBase != null && serverElementsBase.Count() > 0)
                    {
                        // Cast throws if any returned element is not an IServerElement. The
                        // exception is caught below, which leaves the collection empty.
                        serverElements = serverElementsBase.Cast<IServerElement>().ToList();

                    }
                }
                if (elementLinks != null)
                {
                    IServerElementLinkCollection eachWorkItemLinks = null;
                    List<LinkInfo> linkInfoList = null;
                    LinkInfo linkInfo = null;
                    IServerElementLink eachLink = null;
                    WorkItemDirectLinksInfo workItemlinkInfo = null;

                    foreach (var workItemId in workItemsIds)
                    {
                        // Every detail in a group shares the same SourceId, so each pass of the
                        // inner loop finds the same server element and rebuilds linkInfoList from
                        // it. The record built on the last pass is the one added.
                        var workItemLinks = elementLinks.FirstOrDefault(i => i.Key == workItemId);

                        if (workItemLinks != null)
                        {
                            linkInfoList = new List<LinkInfo>();
                            foreach (var serverElementLinkDetail in workItemLinks)
                            {
                                // When no server elements were loaded, linkInfoList stays the
                                // empty list created above, so the id still gets a record with no
                                // links.
                                if (serverElements.Count > 0)
                                {
                                    var currentserverEle = serverElements.Find(x => x != null && x.Id == serverElementLinkDetail.SourceId);
                                    if (currentserverEle != null)
                                    {
                                        eachWorkItemLinks = currentserverEle.WorkItemLinks;

                                        if (eachWorkItemLinks != null)
                                        {
                                            linkInfoList = new List<LinkInfo>();

                                            for (int j = 0; j < eachWorkItemLinks.Count; j++)
                                            {
                                                eachLink = eachWorkItemLinks[j];
                                                // Only links that are non-null and whose RemovedBy
                                                // equals this fixed string are kept. Their dates are
                                                // turned into text with the default ToString format.
                                                if (eachLink != null && eachLink.RemovedBy == "TFS Everyone")
                                                {
                                                    linkInfo = new LinkInfo()
                                                    {
                                                        RelatedWorkItemId = eachLink.TargetId,
                                                        AddedDateUtc = eachLink.AddedDateUtc.ToString(),
                                                        LinkType = eachLink.Name,
                                                        RemoveDateUtc = eachLink.RemovedDateUTc.ToString(),
                                                    };
                                                    linkInfoList.Add(linkInfo);
                                                }
                                                
                                            }
                                        }
                                    }
                                }

                                workItemlinkInfo = new WorkItemDirectLinksInfo()
                                {
                                    WorkItemId = workItemId,
                                    LinkInfos = linkInfoList
                                };
                            }
                        }
                        else
                        {
                            // Ids with no link group get a record with a fresh empty list, so
                            // every input id appears in the output.
                            workItemlinkInfo = new WorkItemDirectLinksInfo()
                            {
                                WorkItemId = workItemId,
                                LinkInfos = new List<LinkInfo>()
                            };
                        }

                        wiLinksInfoCollection.Add(workItemlinkInfo);
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("BalCommonUtility", "GetAllDirectLinksOfWorkItems");
            return wiLinksInfoCollection;
        }

        /// <summary>
        /// Saves the server elements in chunks using a pool of tasks.
        /// </summary>
        /// <param name="serverElements"></param>
        /// <param name="persistenceServer"></param>
        /// <returns></returns>
        public static OperationResult[] SaveServerElementsInChunks(
            List<IServerElement> serverElements,
            IPersistenceServer persistenceServer)
        {
            // The REST base URI comes from server settings and the token comes from the credential
            // items. A null credential item becomes an empty token string.
            DebugLogger.LogStart("BalCommonUtility", "SaveServerElementsInChunks");
            string attachmentServiceRestApiBaseUri = persistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
            string accessToken = (persistenceServer.ServerSettings.ServerCredential.Items["CreoAuthAccessToken"] ?? string.Empty).ToString();


            List<List<IServerElement>> chunkList = new List<List<IServerElement>>();
            // this should ideally be configurable
            int chunkSize = 50;
            // serverElements must not be null; a null list throws here, and this method has no
            // catch.
            int count = serverElements.Count;

            List<OperationResult> operationResults = new List<OperationResult>();

            List<Task> taskList = new List<Task>();


            //dividing in to 50 size list chunks

            for (int i = 0; i < count; i += chunkSize)
            {
                //Returns count elements from a count to chunk size elemnets in the range
                List<IServerElement> chunk = serverElements.GetRange(i, Math.Min(chunkSize, count - i));
                // GetRange(i, Math.Min(chunkSize, count - i)) keeps the last chunk short. For
                // example, 120 elements give ranges (0,50), (50,50) and (100,20), which is three
                // chunks. An empty list gives no chunks and an empty result.
                chunkList.Add(chunk);
            }


            //Calling Update restapi for 50 records at a time 
            foreach (var serverElementsChunk in chunkList)
            {
                // Each task is constructed without being started and is handed to RunTaskPool with
                // the others. The lambda captures its own chunk through the foreach variable.
                Task task = new Task(() =>
                {
                    // Each REST call is passed the single field name System.History as the fields
                    // to change.
                    var fieldsNameNeedsToChange = new List<string>() { "System.History" };
                    var chunkOperOperationResults = persistenceServer.ServerElements.UpdateFieldsRestAPI(serverElementsChunk.ToList(), accessToken, attachmentServiceRestApiBaseUri, fieldsNameNeedsToChange);
                    // The tasks can finish on different threads, and List<T> is not thread-safe,
                    // so every AddRange runs under a lock on the shared list.
                    lock (operationResults)
                    {
                        operationResults.AddRange(chunkOperOperationResults);
                    }
                });
                taskList.Add(task);
            }

            // Wait blocks until the pool finishes. Any exception surfaces here and leaves the
            // method, because no catch wraps it.
            CommonUtility.RunTaskPool(taskList, 20).Wait();

            // Results are appended as chunks complete, so their order can differ from the order of
            // serverElements.
            OperationResult[] result = operationResults.ToArray();
            DebugLogger.LogEnd("BalCommonUtility", "SaveServerElementsInChunks");
            return result;

        }
        #endregion internal methods
        /// <summary>
        /// ReviewManagement gets a ReviewRepository built with the access-token key. Every other
        /// file type gets a DiscussionRepository, which is built without the key.
        /// </summary>
        public static IDiscussionableRepository GetDiscussionableRepository(
            FileType fileType,
            string accessTokenKey,
            IPersistenceServer persistenceServer)
        {
            if (fileType == FileType.ReviewManagement)
            {
                return new ReviewRepository(persistenceServer, accessTokenKey);
            }
            else
            {
                return new DiscussionRepository(persistenceServer);
            }
        }

        /// <summary>
        /// Only ReviewManagement yields a repository; any other FileType returns null, so callers
        /// must check the result.
        /// </summary>
        public static ILinkableRepository GetLinkableRepository(
            IPersistenceServer persistenceServer,
            string accessTokenKey,
            FileType fileType)
        {
            ILinkableRepository linkableRepository = null;
            if (fileType == FileType.ReviewManagement)
            {
                linkableRepository = new ReviewRepository(persistenceServer, accessTokenKey);
            }
            return linkableRepository;
        }

        /// <summary>
        /// The HTML is parsed, split into chunks, and each chunk is turned into a Document by a
        /// task. The first chunk's document is the target, and later chunks are appended to it as
        /// continuous sections, or have their table rows merged into its last table. The result is
        /// saved as PDF and DOCX on filePathResult, and the PDF bytes are returned.
        /// </summary>
        public static byte[] GenerateDocumentFromChunksHtml(
            string smartReportHtml,
            ExportFilePathResult filePathResult,
            IPersistenceServer persistenceServer)
        {
            try
            {
                DebugLogger.LogStart("BalCommonUtility", "GenerateDocumentFromChunksHtml");
                var workHtmlDoc = new HtmlDocument();
                workHtmlDoc.LoadHtml(smartReportHtml);

                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                // Each chunk is a tuple whose Item1 marks its kind; CONST_HTML_TABLE marks a table
                // chunk.
                var workHtmlChunks = CreateHtmlChunks(workHtmlDoc);
                stopWatch.Stop();
                Utility.Log(LogLevel.Info, string.Format("Time taken From CreateHtmlChunks is: {0}min:{1}sec:{2}mil", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds, stopWatch.Elapsed.Milliseconds));

                stopWatch.Restart();
                // Every entry is later cast to Task<KeyValuePair<string, Document>>, and reading
                // Result blocks until that chunk's document is ready.
                var chunkTasks = CreateDocumentsFromHtmlInChunks(workHtmlChunks, persistenceServer);
                stopWatch.Stop();
                Utility.Log(LogLevel.Info, string.Format("Time taken From CreateDocumentsFromChunksHtml is: {0}min:{1}sec:{2}mil", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds, stopWatch.Elapsed.Milliseconds));

                stopWatch.Restart();

                // exportDocument is the first chunk's document itself, so every later chunk is
                // merged into it in place.
                var firstTask = (Task<KeyValuePair<string, Document>>)chunkTasks[0];
                bool isTable = false;
                var firstDocument = firstTask.Result;
                var exportDocument = firstDocument.Value;
                bool tableFollowsText = false;
                // isTable always describes the chunk being merged next. It starts true only when the
                // first chunk is a table and the second one too (whose rows then join the first
                // table), and is then recomputed through IsTableChunk by looking ahead one chunk.
                if (workHtmlChunks[0].Item1 == CONST_HTML_TABLE && chunkTasks.Count > 1 && IsTableChunk(chunkTasks[1]))
                {
                    isTable = true;
                }

                // For example, chunks [text, table, table, text] run like this. At i=1 the table
                // chunk is appended as a section. The lookahead then finds a table, so isTable
                // becomes true, and the table check resets tableFollowsText. At i=2 the rows join
                // the table from i=1; the next chunk is text, so SetTableWidth finalizes that
                // table. At i=3 the text is appended. With [table, text, table, table], the table
                // at i=2 becomes its own section because tableFollowsText is true, and the rows at
                // i=3 then join that table rather than the first one.
                for (int i = 1; i < chunkTasks.Count; i++)
                {
                    KeyValuePair<string, Document> keyValuePair = ((Task<KeyValuePair<string, Document>>)chunkTasks[i]).Result;
                    /// key value field which would have the table else 
                    var fieldType = keyValuePair.Key;
                    ///Actual Value 
                    Document doc = keyValuePair.Value;

                    //In Word Document will have minimum one section, need to check if there are more than 1 sections
                    foreach (Section section in doc.Sections)
                    {
                        if (section.ToString(Aspose.Words.SaveFormat.Text).Trim() == string.Empty)
                        {
                            section.Remove();

                        }
                        if (isTable)
                        {
                            if (fieldType == CONST_HTML_TABLE)
                            {
                                
                                // The deep search also returns nested tables. The backward scan
                                // keeps the last table whose parent is a Body, so rows are never
                                // appended into a nested table.
                                var tables = exportDocument.GetChildNodes(NodeType.Table, true);
                                section.PageSetup.SectionStart = SectionStart.Continuous;
                                Aspose.Words.Tables.Table lastTable = null;
                                //last table index will be at tables.count-1, will consider only table with parent as a document body neglecting other tables asin nested tables 
                                for (int j = tables.Count - 1; j >= 0; j--)
                                {
                                    if (tables[j].ParentNode.NodeType == NodeType.Body)
                                    {
                                        lastTable = (Aspose.Words.Tables.Table)tables[j];
                                        break;
                                    }
                                }

                                // tableFollowsText is set when a non-table chunk is followed by a table
                                // chunk. In that case the table chunk is appended as its own
                                // continuous section instead of having its rows merged into an
                                // earlier table. That keeps table rows from joining a table that
                                // sits before the intervening text.
                                if (lastTable == null || tableFollowsText)
                                {
                                    section.PageSetup.SectionStart = SectionStart.Continuous;
                                    // ImportNode is needed because the section belongs to doc.
                                    // KeepSourceFormatting keeps the chunk's own styles instead of
                                    // mapping them onto exportDocument's.
                                    var importNode = exportDocument.ImportNode(section, true, ImportFormatMode.KeepSourceFormatting);
                                    exportDocument.AppendChild(importNode);
                                    tableFollowsText = false;
                                }
                                else
                                {
                                    foreach (Node node in section.Body)
                                    {
                                        if (node.NodeType == NodeType.Table)
                                        {
                                            // The rows of doc's first table are imported into
                                            // exportDocument and appended to lastTable. That table
                                            // then grows, and the chunk's own table is not added
                                            // as a separate node.
                                            var ChildTable = (Aspose.Words.Tables.Table)doc.GetChildNodes(NodeType.Table, true)[0];
                                            if (ChildTable.ParentNode.NodeType == NodeType.Body)
                                            {
                                                foreach (Node childNode in ChildTable.ChildNodes)
                                                {
                                                    var importNode = exportDocument.ImportNode(childNode, true);
                                                    lastTable.AppendChild(importNode);
                                                }
                                            }
                                        }
                                    }
                                }

                                int length = chunkTasks.Count;
                                // The lookahead sets isTable for the next chunk. That decides
                                // whether lastTable stays open for more rows or has its width set
                                // now.
                                if (i + 1 < length)
                                {
                                    isTable = IsTableChunk(chunkTasks[i + 1]);
                                }
                                else
                                {
                                    // On the last chunk, no later chunk can add rows, so the
                                    // merged table's width is finalized here.
                                    SetTableWidth(lastTable);
                                }
                                if (!isTable)
                                {
                                    SetTableWidth(lastTable);
                                }
                            }
                        }
                        else
                        {
                            // Non-table chunks, and table chunks that start a new table, are
                            // imported whole as continuous sections. That way no page break
                            // appears between chunks.
                            section.PageSetup.SectionStart = SectionStart.Continuous;
                            var importNode = exportDocument.ImportNode(section, true, ImportFormatMode.KeepSourceFormatting);
                            exportDocument.AppendChild(importNode);

                            int length = chunkTasks.Count;
                            if (i + 1 < length)
                            {
                                isTable = IsTableChunk(chunkTasks[i + 1]);
                            }
                            if (isTable)
                            {
                                tableFollowsText = true;
                            }
                            
                            // When a table chunk arrives while isTable is false, it was appended
                            // as a whole section above, so there is no pending table for tableFollowsText to
                            // protect. The flag is reset.
                            if (fieldType == CONST_HTML_TABLE)
                            {
                                tableFollowsText = false;
                            }
                        }
                    }
                }
                stopWatch.Stop();
                Utility.Log(LogLevel.Info, string.Format("Time taken From appendDocument is: {0}min:{1}sec:{2}mil", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds, stopWatch.Elapsed.Milliseconds));

                var tempPath = Path.GetTempPath();
                // The file name is the temp report prefix plus a new GUID with a pdf extension, so
                // each export gets a distinct file.
                var pfdFilePath = Path.Combine(tempPath, string.Format("{0}{1}.{2}", CONST_TEMP_SMART_REPORT_NAME, Guid.NewGuid(), ExportFiletOutputType.pdf));
                stopWatch.Restart();

                // The PDF is written to a file of this export's own in the temp folder, so
                // concurrent exports do not share it. The bytes returned are read back from that
                // file after the in-memory DOCX and PDF copies have been stored on filePathResult,
                // and the file is then removed; filePathResult.Pdf keeps the name it was written
                // under.
                exportDocument.Save(pfdFilePath, new Aspose.Words.Saving.PdfSaveOptions()
                {
                    OpenHyperlinksInNewWindow = true
                });

                // The document is saved three times in all: as a PDF file, and as DOCX and PDF
                // into memory streams. The two streams end up as byte arrays on filePathResult.
                using (System.IO.MemoryStream docsMS = new System.IO.MemoryStream())
                {
                    exportDocument.Save(docsMS, Aspose.Words.SaveFormat.Docx);
                    docsMS.Position = 0;

                    using (System.IO.MemoryStream pdfMS = new System.IO.MemoryStream())
                    {
                        exportDocument.Save(pdfMS, Aspose.Words.SaveFormat.Pdf);
                        pdfMS.Position = 0;

                        filePathResult.DocsStream = docsMS.ToArray();
                        filePathResult.PdfStream = pdfMS.ToArray();

                        stopWatch.Stop();
                        Utility.Log(LogLevel.Info, string.Format("Time taken From saveDoc is: {0}min:{1}sec:{2}mil", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds, stopWatch.Elapsed.Milliseconds));
                        FileInfo pfdfileInfo = new FileInfo(pfdFilePath);
                        byte[] pdfBytes = System.IO.File.ReadAllBytes(pfdfileInfo.FullName);
                        pfdfileInfo.Delete();
                        filePathResult.Pdf = pfdfileInfo.FullName;
                        DebugLogger.LogEnd("BalCommonUtility", "GenerateDocumentFromChunksHtml");
                        return pdfBytes;
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                ExceptionDetails exDetails = new ExceptionDetails();
                exDetails.Status = (int)WAStatusCode.Failed;
                DebugLogger.LogEnd("BalCommonUtility", "GenerateDocumentFromChunksHtml");
                // Any failure, including a bad chunk cast or a missing first chunk, is logged and
                // surfaced to the web caller as HTTP 500 with the status Failed.
                throw new WebFaultException<ExceptionDetails>(exDetails,
                    System.Net.HttpStatusCode.InternalServerError);
            }
        }

        public static string GetQueryStringToFetchLinksInfo(int sourceWiId, LinkedWorkItemsFilter linkWifilter)
        {
            DebugLogger.LogStart("BalCommonUtility", "GetQueryStringToFetchLinksInfo");
            string query = string.Empty;
            try
            {
                // If the filter or any of its three lists is null, only an info line is logged and
                // an empty query string is returned.
                if (linkWifilter == null || linkWifilter.LinkTypes == null || linkWifilter.WorkItemTypes == null||linkWifilter.FieldsName==null)
                {
                    DebugLogger.LogInfo("LinkedWorkItemsFilter is null");
                }
                else
                {
                    // An empty WorkItemTypes list gives an empty string from Join, so no work-item
                    // type clause is added.
                    string wiQueryFilter = string.Join(",", linkWifilter.WorkItemTypes);
                    var wis = linkWifilter.WorkItemTypes;
                    if (wis != null && wis.Count > 0)
                    {
                        //distinct and sort items in it
                        var distinctWis = wis.Distinct().ToList();
                        distinctWis.Sort();
                        // Values are de-duplicated and sorted, then single-quoted, with any
                        // embedded quote doubled. For example, ["Task","Bug","Task"] becomes
                        // 'Bug','Task'.
                        wiQueryFilter = string.Format("'{0}'", string.Join("','", distinctWis.Select(w => w?.Replace("'", "''"))));
                        // The [Any] entry removes the whole type clause, so any target work-item
                        // type matches.
                        if (distinctWis.Contains("[Any]"))
                        {
                            //clear the filter
                            wiQueryFilter = string.Empty;
                        }
                    }
                    string linkTypeQueryFilter = string.Join(",", linkWifilter.LinkTypes);
                    var linkTypes = linkWifilter.LinkTypes;
                    if (linkTypes != null && linkTypes.Count > 0)
                    {
                        //distinct and sort items in it
                        var distinctLinkTypes = linkTypes.Distinct().ToList();
                        distinctLinkTypes.Sort();
                        linkTypeQueryFilter = string.Format("'{0}'", string.Join("','", distinctLinkTypes.Select(l => l?.Replace("'", "''"))));
                        // [Any] in the link types likewise drops the link-type clause. The check
                        // reads the original list, which gives the same answer as the distinct
                        // list.
                        if (linkTypes.Contains("[Any]"))
                        {
                            //clear the filter
                            linkTypeQueryFilter = string.Empty;
                        }
                    }
                    // The source id is always the first condition, and the other clauses are
                    // joined to it with AND.
                    var joinFormat = string.Format(" [Source].[System.Id] In ({0})", sourceWiId);
                    if (!string.IsNullOrEmpty(linkTypeQueryFilter))
                    {
                        joinFormat = string.Format("{0} AND [System.Links.LinkType] In ({1})", joinFormat, linkTypeQueryFilter);
                    }
                    if (!string.IsNullOrEmpty(wiQueryFilter))
                    {
                        joinFormat = string.Format("{0} AND [Target].[System.WorkItemType] In ({1})", joinFormat, wiQueryFilter);
                    }
                    // For example, sourceWiId 42 with link types ["Child"] and types ["[Any]"]
                    // gives the constant followed by " ( [Source].[System.Id] In (42) AND
                    // [System.Links.LinkType] In ('Child')) ORDER BY [System.Id]
                    // mode(MustContain)".
                    query = string.Format("{0} ({1}) ORDER BY [System.Id] mode(MustContain)", CONST_QUERYSTRING_WORKITEM_LINKS, joinFormat);
                }

            }
            catch (Exception e)
            {
                // query is assigned only at the end of the try block, so any exception leaves the
                // returned query empty.
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("BalCommonUtility", "GetQueryStringToFetchLinksInfo");
            return query;
        }
        #endregion public methods
    }
}
