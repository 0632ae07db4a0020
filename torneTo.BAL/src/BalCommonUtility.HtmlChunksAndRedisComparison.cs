/*
 * Helpers for report export and for difference reports. One helper builds a work item query
 * string. Others fetch server elements in parallel batches of ids, and split an exported HTML page
 * into HTML and table chunks that are converted to Word documents in parallel. Exported HTML or
 * Word output is saved to the temp folder while a status under a guid key steps from Running to
 * Complete or Fail in Redis. Per-page work item comparison results are stored in Redis under one
 * shared key layout: a prefix, access token, report generation id and page number.
 * SaveWorkItemComparisionModelToRedis writes those pages, and the readers scan them from page 1 up
 * to a given count. CreateHtmlChunks yields tuples in the shape CreateDocumentsFromHtmlInChunks
 * takes, and IsTableChunk reads the kind key those tasks return.
 */
using Aspose.Words;
using Aspose.Words.Tables;
using HtmlAgilityPack;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using Newtonsoft.Json;
using SFUtility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web.UI;
namespace torneTo.BAL
{
    public static partial class BalCommonUtility
    {
        /// <summary>
        /// Method to get querystring for workitems list upon selecting a baseline set
        /// </summary>
        /// <param name="wiIds">wiIds</param>
        /// <returns></returns>
        public static String GetQueryStringToFetchWorkItems(List<int> wiIds, LinkedWorkItemsFilter linkWifilter)
        {
            DebugLogger.LogStart("BalCommonUtility", "GetQueryStringToFetchWorkItems");
            // Stays empty when there is no filter or type list, and also after any exception, so
            // callers can receive an empty query string.
            string query = string.Empty;
            try
            {
                // A null filter or null type list yields no query at all, not an unfiltered one.
                if (linkWifilter == null || linkWifilter.WorkItemTypes == null)
                {
                    DebugLogger.LogInfo("LinkedWorkItemsFilter is null");
                }
                else
                {
                    // This plain join survives only when the type list is empty, where it is
                    // already the empty string, so an empty list adds no type clause.
                    var WiTypes = String.Join(",", linkWifilter.WorkItemTypes);
                    var linkedWis = linkWifilter.WorkItemTypes;
                    if (linkedWis != null && linkedWis.Count > 0)
                    {
                        // Distinct().ToList() makes a new list, so the Sort below reorders this
                        // copy and leaves the caller's filter list untouched; sorting gives the
                        // same query for the same set of types in any order.
                        linkedWis = linkedWis.Distinct().ToList();
                        linkedWis.Sort();

                        // Each type is quoted and embedded single quotes are doubled, e.g. Bug and
                        // Dev's Task become 'Bug','Dev''s Task'; a null entry is kept and
                        // String.Join renders it as empty text, giving ''.
                        WiTypes = String.Format("'{0}'", String.Join("','", linkedWis.Select(t => t == null ? t : t.Replace("'", "''"))));
                        // An [Any] entry anywhere in the list drops the type clause, so every type
                        // matches.
                        if (linkedWis.Contains("[Any]"))
                        {
                            WiTypes = string.Empty;
                        }
                    }

                    string workitemTypeFilter = string.Empty;
                    if (!string.IsNullOrEmpty(WiTypes))
                    {
                        // The clause ends with AND so it sits directly before the id clause.
                        workitemTypeFilter = String.Format(" ([System.WorkItemType] In ({0})) AND ", WiTypes);
                    }

                    // Example: ids 5,7 with types Bug and Task give the base query, then
                    // ([System.WorkItemType] In ('Bug','Task')) AND ([System.Id] In (5,7)) ORDER
                    // BY [System.Id]; an empty id list leaves In () with nothing inside.
                    query = String.Format("{0} {1} ([System.Id] In ({2})) ORDER BY [System.Id]", CONST_QUERYSTRING_WORKITEM, workitemTypeFilter, string.Join(",", wiIds));
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("BalCommonUtility", "GetQueryStringToFetchWorkItems");
            return query;
        }

        /// <summary>
        /// This method saves word doc temp location in Redis
        /// </summary>
        /// <param name="dstDocument">destination document</param>
        /// <param name="guid">id</param>
        private static void SaveWordDocInTempLocation(Document dstDocument, string guid, ExportFilePathResult exportFilePathResult)
        {
            DebugLogger.LogStart("BalCommonUtility", "SaveWordDocInTempLocation");
            try
            {
                // The guid key moves from Running to Complete or Fail, and each write resets a
                // one-hour expiry, so whoever reads this key can tell an export in progress from a
                // finished or failed one.
                RedisHelper.SaveInCache(guid, TaskResult.Running.ToString(), TimeSpan.FromHours(1));
                Stopwatch sw = new Stopwatch();
                sw.Restart();
                // The file name is the guid plus the docx extension in the system temp folder, so
                // a repeated guid overwrites the earlier file.
                string wordDocLocation = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Format("{0}.{1}", guid, ExportFiletOutputType.docx));
                // The path is recorded before saving, so after a failed save the result still
                // carries this path while the key says Fail.
                exportFilePathResult.Docx = wordDocLocation;
                dstDocument.Save(wordDocLocation);
                sw.Stop();
                // Complete is only written after Save has returned.
                RedisHelper.SaveInCache(guid, TaskResult.Complete.ToString(), TimeSpan.FromHours(1));
            }
            catch (Exception ex)
            {
                RedisHelper.SaveInCache(guid, TaskResult.Fail.ToString(), TimeSpan.FromHours(1));
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("BalCommonUtility", "SaveWordDocInTempLocation");
        }

        /// <summary>
        /// method to add approval signature in the review
        /// </summary>
        /// <param name="templateDocument">templateDocument</param>
        /// <param name="responseSignature">responseSignature</param>
        /// <param name="smartReportDataSource">smartReportDataSource</param>
        /// <param name="serverElements">serverElements</param>
        public static void AddApprovalSignature(Document templateDocument, ReviewReportApprovalSignature responseSignature, SmartReportDataSource smartReportDataSource, List<IServerElement> serverElements)
        {
            //Get work item signature on report            
            
            try
            {
                // DocumentBuilder writes into the output document.
                DocumentBuilder builder = new DocumentBuilder(templateDocument);
                // Content is appended after whatever the template already holds, and the break
                // starts it on a new paragraph.
                builder.MoveToDocumentEnd();
                builder.Font.Color = Color.Black;
                builder.InsertBreak(BreakType.ParagraphBreak);
                // Cells the builder inserts take this width unless the helpers change it. The
                // three helpers then write through this shared builder in a fixed order: reviewer
                // block, approver signatures, work item signature. Reordering the calls reorders
                // the output.
                builder.CellFormat.Width = 160;

                //Get reviewer
                AddDocumnentApprovel(builder, responseSignature, serverElements);

                //Get approval signature
                AddApproversSignatures(builder, responseSignature, serverElements);

                //Get Report Repository 
                WorkItemSignature(smartReportDataSource, true, builder, responseSignature, serverElements);

                
            }
            catch (Exception ex)
            {
                // Failures are logged at debug level and swallowed, so content already written by
                // an earlier helper stays in the document.
                DebugLogger.LogDebug(ex);
            }
            DebugLogger.LogEnd("BalCommonUtility", "WorkItemSignature");
        }


        /// <summary>
        /// Create HTML chunks for creating word documents
        /// </summary>
        /// <param name="lsTuplesHtml">lsTuplesHtml</param>
        /// <param name="mPersistenceServer">mPersistenceServer</param>
        /// <returns></returns>
        private static List<Task> CreateDocumentsFromHtmlInChunks(List<Tuple<string, List<string>>> lsTuplesHtml, IPersistenceServer mPersistenceServer)
        {
            DebugLogger.LogEnd("BalCommonUtility", "CreateDocumentsFromHtmlInChunks");
            SetAsposeLicense();
            List<Task> chunkDocumentTasks = new List<Task>();
            try
            {
                foreach (var tpl in lsTuplesHtml)
                {
                    // The chunk's strings are joined here on the calling thread, before the task
                    // exists. Aggregate with no seed throws on an empty list, which lands in the
                    // catch below and returns the tasks built so far without running them.
                    var chunkString = tpl.Item2.Aggregate((i, j) => i + j);
                    // Tasks are created unstarted. Each yields its chunk kind paired with the
                    // converted Document, so IsTableChunk can tell table chunks from other chunks
                    // afterwards.
                    var task = new Task<KeyValuePair<string, Document>>(() =>
                    {
                        // Table chunks pass an extra true to the converter, while every other
                        // kind, such as Html, uses the shorter call; both read the server URI from
                        // the SetServerUri setting.
                        if (tpl.Item1 == CONST_HTML_TABLE)
                        {
                            return new KeyValuePair<string, Document>(tpl.Item1, HTMLToWordConverter.ConvertHtmlToDoc(chunkString, Convert.ToString(mPersistenceServer.ServerSettings.Settings["SetServerUri"]), ConvertHtmlToDocOutputType.Docx, true));
                        }
                        else
                        {
                            return new KeyValuePair<string, Document>(tpl.Item1, HTMLToWordConverter.ConvertHtmlToDoc(chunkString, Convert.ToString(mPersistenceServer.ServerSettings.Settings["SetServerUri"]), ConvertHtmlToDocOutputType.Docx));

                        }
                    });
                    chunkDocumentTasks.Add(task);
                }

                // The unstarted tasks go to CommonUtility.RunTaskPool with 2, and Wait blocks
                // until that returns; the returned list keeps the input tuple order.
                CommonUtility.RunTaskPool(chunkDocumentTasks, 2).Wait();
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("BalCommonUtility", "CreateDocumentsFromHtmlInChunks");
            return chunkDocumentTasks;
        }

        /// <summary>
        /// Create html chunks from a html document
        /// </summary>
        /// <param name="doc">doc</param>
        /// <returns></returns>
        private static List<Tuple<String, List<String>>> CreateHtmlChunks(HtmlDocument doc)
        {
            DebugLogger.LogEnd("BalCommonUtility", "CreateHtmlChunks");
            // Pending plain HTML entries. They are flushed as an Html chunk when a top-level table
            // starts, when 100 or more entries have built up at a group or work item end, or at
            // the end.
            List<string> lstInnerHtml = new List<string>();
            // Pending table rows, wrapped in the saved opening tag and a closing tag when flushed.
            // They are flushed by any div or group content, by reaching a table's row cap, or at
            // the end.
            List<string> lstTableHtml = new List<string>();
            // Gathers the outer HTML of each node between a start marker and its end marker, so
            // one group or work item becomes a single entry and is never split across chunks.
            StringBuilder tempTableSection = new StringBuilder();
            // The threshold is checked only at end markers, so an Html chunk can exceed 100
            // entries when br nodes were added in between.
            int numberOfNodesInAChunk = 100;
            List<Tuple<string, List<string>>> tuples = new List<Tuple<string, List<string>>>();
            try
            {
                // Only children of the first div directly under body are walked. With no body,
                // SelectSingleNode gives null, and the resulting exception is logged with an empty
                // list returned.
                var divNodeList = doc.DocumentNode.SelectSingleNode("//body").ChildNodes["div"];
                // True between a start marker and its end marker; while set, nodes are copied into
                // tempTableSection.
                bool isWiNode = false;
                // Opening tag of the last top-level table, used to wrap later table chunks.
                string trailingTableNode = string.Empty;
                // While set, every node enters the marker block below, not only divs, and
                // top-level table handling is skipped.
                bool isGroupByNode = false;
                if (divNodeList != null && divNodeList.ChildNodes != null)
                {
                    foreach (var node in divNodeList.ChildNodes)

                    {
                        // A br joins whichever list is pending, the HTML list first, and is
                        // dropped when neither is pending; inside a marker pair it also reaches
                        // tempTableSection below.
                        if (node.Name == "br")
                        {
                            if (lstInnerHtml.Count > 0)
                            {
                                lstInnerHtml.Add(node.OuterHtml);
                            }
                            else if (lstTableHtml.Count > 0)
                            {
                                lstTableHtml.Add(node.OuterHtml);
                            }
                        }

                        // Any div, or any node inside a group, first closes off pending table
                        // rows, so a table chunk never spans a div.
                        if (isGroupByNode || node.Name == "div")
                        {
                            if (lstTableHtml.Count > 0)
                            {
                                lstTableHtml.Add("</table>");
                                // The saved opening tag goes in front so the chunk parses as a
                                // whole table; e.g. rows r1, r2 become the opening tag, r1, r2,
                                // </table>.
                                lstTableHtml.Insert(0, trailingTableNode);
                                tuples.Add(new Tuple<string, List<string>>(CONST_HTML_TABLE, lstTableHtml));
                                lstTableHtml = new List<string>();
                            }


                            // Start markers set both flags and skip the rest of the loop, so the
                            // marker itself is not copied into the section.
                            if (node.Attributes["class"] != null && node.Attributes["class"].Value != null && node.Attributes["class"].Value == "groupByStart")
                            {
                                isGroupByNode = true;
                                isWiNode = true;
                                continue;
                            }
                            else if (node.Attributes["class"] != null && node.Attributes["class"].Value != null && node.Attributes["class"].Value == "groupByEnd")
                            {
                                // Clearing both flags before the copy step below keeps the end
                                // marker out of the section, which then becomes one entry.
                                isGroupByNode = false;
                                isWiNode = false;
                                lstInnerHtml.Add(tempTableSection.ToString());
                                tempTableSection.Clear();
                                // For example, the 100th finished group or work item emits a chunk
                                // of 100 entries, and the list starts over empty.
                                if (lstInnerHtml.Count >= numberOfNodesInAChunk)
                                {
                                    tuples.Add(new Tuple<string, List<string>>("Html", lstInnerHtml));
                                    lstInnerHtml = new List<string>();
                                }
                            }
                            // Work item markers follow the same rules as group markers and share
                            // the same two flags.
                            if (node.Attributes["class"] != null && node.Attributes["class"].Value != null && node.Attributes["class"].Value == "wiStart")
                            {
                                isGroupByNode = true;
                                isWiNode = true;
                                continue;
                            }
                            else if (node.Attributes["class"] != null && node.Attributes["class"].Value != null && node.Attributes["class"].Value == "wiEnd")
                            {
                                isGroupByNode = false;
                                isWiNode = false;
                                lstInnerHtml.Add(tempTableSection.ToString());
                                tempTableSection.Clear();
                                if (lstInnerHtml.Count >= numberOfNodesInAChunk)
                                {
                                    tuples.Add(new Tuple<string, List<string>>("Html", lstInnerHtml));
                                    lstInnerHtml = new List<string>();
                                }
                            }
                        }

                        // Nodes inside a marker pair, including nested tables and plain divs, are
                        // copied whole into the pending section.
                        if (isWiNode)
                        {
                            tempTableSection.Append(node.OuterHtml);
                        }

                        // Only top-level tables are split into row chunks; a table inside a marker
                        // pair stays whole in its section.
                        if (!isGroupByNode && node.Name == "table")
                        {
                            // Keeps the text up to the first > as the opening tag, e.g. <table
                            // class="x">, so chunks keep the table's attributes.
                            var endingTableTagIndex = node.OuterHtml.IndexOf(">");
                            trailingTableNode = node.OuterHtml.Substring(0, endingTableTagIndex + 1);
                            // Pending HTML is flushed first so chunks follow document order.
                            if (lstInnerHtml.Count > 0)
                            {
                                tuples.Add(new Tuple<string, List<string>>("Html", lstInnerHtml));
                                lstInnerHtml = new List<string>();
                            }
                            // Only direct children named tr count as rows; rows nested under
                            // another child element such as a tbody are not collected.
                            var trNodeList = node.ChildNodes;
                            HtmlNode trTmpNode = null;
                            for (int i = 0; i < trNodeList.Count; i++)
                            {
                                trTmpNode = trNodeList[i];
                                if (trTmpNode != null && !String.IsNullOrEmpty(trTmpNode.Name) && String.Equals(trTmpNode.Name, "tr", StringComparison.OrdinalIgnoreCase))
                                {
                                    // The cap is the table's own child-node count, text nodes
                                    // included. When the list reaches it, the filled chunk is
                                    // emitted and the current row starts a fresh one.
                                    if (lstTableHtml.Count < trNodeList.Count)
                                    {
                                        lstTableHtml.Add(trTmpNode.OuterHtml);
                                    }
                                    else if (lstTableHtml.Count >= trNodeList.Count)
                                    {
                                        if (lstTableHtml.Count > 0)
                                        {
                                            lstTableHtml.Add("</table>");
                                            lstTableHtml.Insert(0, trailingTableNode);
                                            tuples.Add(new Tuple<string, List<string>>(CONST_HTML_TABLE, lstTableHtml));
                                            lstTableHtml = new List<string>() { trTmpNode.OuterHtml  };
                                        }
                                       
                                    }
                                }
                                
                                
                            }
                        }
                    }
                }
                // At most one list can be pending here: rows only collect after their table
                // flushed the HTML list, and every later div or end marker flushes the rows first.
                if (lstInnerHtml.Count > 0)
                {
                    tuples.Add(new Tuple<string, List<string>>("Html", lstInnerHtml));
                }
                else if (lstTableHtml.Count > 0)
                {
                    lstTableHtml.Add("</table>");
                    lstTableHtml.Insert(0, trailingTableNode);
                    tuples.Add(new Tuple<string, List<string>>(CONST_HTML_TABLE, lstTableHtml));
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the chunks built so far are returned.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("BalCommonUtility", "CreateHtmlChunks");
            return tuples;
        }

        /// <summary>
        /// Set Asopse table width
        /// </summary>
        /// <param name="tbl">tbl</param>
        private static void SetTableWidth(Table tbl)
        {
            // Every column seen in any row gets a width. Each column then takes the widest
            // width seen in any row, and the second pass applies it to every cell so the columns
            // line up.
            List<double> widths = new List<double>();
            // Example: rows with widths 100, 50 and 80, 70, 40 give 100, 70, 40, and a shorter row
            // only has its own cells set.
            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                for (int j = 0; j < tbl.Rows[i].Cells.Count; j++)
                {
                    var iCellWidth = tbl.Rows[i].Cells[j].CellFormat.Width;
                    // The first row to reach column j seeds that column's width.
                    if (widths.Count <= j)
                    {
                        widths.Add(iCellWidth);
                    }
                    if (widths[j] < iCellWidth)
                    {
                        widths[j] = iCellWidth;
                    }
                }
            }

            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                for (int j = 0; j < tbl.Rows[i].Cells.Count; j++)
                {
                    tbl.Rows[i].Cells[j].CellFormat.Width = widths[j];
                }
            }
        }
        /// <summary>
        /// Reads the kind key of a conversion task. The cast only succeeds for
        /// Task&lt;KeyValuePair&lt;string, Document&gt;&gt;, and Result blocks until the task ends,
        /// throwing an AggregateException if it faulted.
        /// </summary>
        private static bool IsTableChunk(Task chunkTask)
        {
            bool isTable = false;
            if (((Task<KeyValuePair<string, Document>>)chunkTask).Result.Key == CONST_HTML_TABLE)
            {
                isTable = true;
            }

            return isTable;
        }

        /// <summary>
        /// This method saves html in a temp file and tracks its status in redis
        /// </summary>
        /// <param name="html">html</param>
        /// <param name="guid">guid</param>
        public static void SaveHtmlInTemp(string html, string guid)
        {
            DebugLogger.LogStart("BalCommonUtility", "SaveHtmlInTemp");
            try
            {
                // Same Running, Complete or Fail sequence and one-hour expiry under the guid key
                // as the Word save above.
                RedisHelper.SaveInCache(guid, TaskResult.Running.ToString(), TimeSpan.FromHours(1));
                // Written as guid.html in the temp folder. A StreamWriter given only a path
                // creates or overwrites the file in UTF-8, and WriteLine adds a trailing newline.
                string htmlLocation = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Format("{0}.{1}", guid, ExportFiletOutputType.html));
                using (StreamWriter sr = new StreamWriter(htmlLocation))
                {
                    sr.WriteLine(html);
                    sr.Close();
                }
                RedisHelper.SaveInCache(guid, TaskResult.Complete.ToString(), TimeSpan.FromHours(1));
            }
            catch (Exception ex)
            {
                RedisHelper.SaveInCache(guid, TaskResult.Fail.ToString(), TimeSpan.FromHours(1));
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("BalCommonUtility", "SaveHtmlInTemp");
        }

        /// <summary>
        /// Get work items in chunks
        /// </summary>
        /// <param name="workItemsIds">workItemsIds</param>
        /// <param name="persistenceServer">persistenceServer</param>
        /// <returns></returns>
        internal static IServerElementBase[] GetWorktItemsInChunks(List<int> workItemsIds, IPersistenceServer persistenceServer, bool skipWiOfflineVersion, bool anyProject, bool getAllLatest)
        {
            DebugLogger.LogStart("ReviewRepository", "GetWorktItemsInChunks");
            var serverElementGetList = new List<IServerElementBase[]>();
            var serverElementGetTasks = new List<Task>();

            // Ids are fetched 50 at a time; e.g. 120 ids make chunks of 50, 50 and 20, while an
            // empty list makes no tasks and returns an empty array.
            int chunkFrequency = 50;
            int len = workItemsIds.Count;
            List<int[]> chunks = new List<int[]>();

            for (int i = 0; i < len; i += chunkFrequency)
            {
                // The last chunk takes only the remaining ids, so GetRange never runs past the
                // end.
                var chunk = workItemsIds.GetRange(i, Math.Min(chunkFrequency, workItemsIds.Count - i));
                chunks.Add(chunk.ToArray());
            }

            for (int i = 0; i < chunks.Count; i++)
            {
                // Declared inside the loop so each closure keeps its own chunk, not the shared
                // loop index.
                int[] serverElementsToGet = chunks[i];
                var serverElementGetTask = new Task(() =>
                {
                    // The three caller flags pass through unchanged, and the trailing null, true,
                    // true are the same for every chunk.
                    var fetchedElements = persistenceServer.ServerElements.Get(serverElementsToGet, skipWiOfflineVersion, anyProject, getAllLatest, null, true, true);
                    // Tasks can finish concurrently, so adding to the shared list is locked. The
                    // list grows in completion order, so the result need not follow the id order.
                    lock (serverElementGetList)
                    {
                        serverElementGetList.Add(fetchedElements);
                    }
                });
                serverElementGetTasks.Add(serverElementGetTask);
            }


            // The tasks are unstarted; RunTaskPool receives them with 20, and Wait blocks the
            // caller until it returns.
            CommonUtility.RunTaskPool(serverElementGetTasks, 20).Wait();
            DebugLogger.LogEnd("ReviewRepository", "GetWorktItemsInChunks");
            // Flattens the per-chunk arrays into one array.
            return serverElementGetList.SelectMany(s => s).ToArray();
        }

        /// <summary>
        /// Replaces each deletion and insertion tag with markup built from the grid row format
        /// constants around the tag's inner HTML. On any error the input comes back unchanged,
        /// since html is only reassigned after every replacement.
        /// </summary>
        public static string RemoveInsDeleteTagsFromHtml(string html)
        {
            try
            {
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(html);
                if (doc.DocumentNode != null)
                {
                    // Formatting the deleted text used for rendering
                    IEnumerable<HtmlNode> delNodes = doc.DocumentNode.Descendants(CONST_SMD_DEL_TAG);
                    IEnumerable<HtmlNode> insNodes = doc.DocumentNode.Descendants(CONST_SMD_INSERT_TAG);

                    if (delNodes != null)
                    {
                        // ToList snapshots the matches first, because Descendants is lazy and
                        // replacing nodes while walking it could break the enumeration.
                        foreach (HtmlNode node in delNodes.ToList())
                        {
                            HtmlNode newNode = HtmlNode.CreateNode(string.Format(CONST_SMD_GRID_ROW_DELETE, node.InnerHtml));
                            // The new node takes the old node's place under the same parent, so
                            // sibling order is kept.
                            node.ParentNode.ReplaceChild(newNode, node);
                        }
                    }

                    // Formatting the new text used for rendering
                    if (insNodes != null)
                    {
                        foreach (HtmlNode node in insNodes.ToList())
                        {
                            HtmlNode newNode = HtmlNode.CreateNode(string.Format(CONST_SMD_GRID_ROW_ADD, node.InnerHtml));
                            node.ParentNode.ReplaceChild(newNode, node);
                        }
                    }

                    html = doc.DocumentNode.OuterHtml;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return html;
        }

        /// <summary>
        /// This method gets the revision information of the server element at the current version
        /// </summary>
        /// <param name="serverElement">Server element</param>
        /// <returns></returns>
        public static RevisionInfo GetRevisionInfoOfServerElement(IServerElement serverElement)
        {
            DebugLogger.LogStart("BalCommonUtility", "GetRevisionInfoOfServerElement");
            IServerElementRevisionCollection revisions = serverElement.Revisions;
            // Only the revision whose Version equals the element's current Revision is used, and
            // the first match wins.
            int contextVersion = serverElement.Revision;

            if (revisions != null && revisions.Count > 0)
            {
                for (int index = 0; index < revisions.Count; index++)
                {
                    IServerElementRevision revision = revisions[index];

                    if (revision != null && revision.Version == contextVersion)
                    {
                        RevisionInfo revisionInfo = new RevisionInfo();
                        revisionInfo.RevisionNumber = revision.Version;

                        // Missing fields or null values become empty strings, so both text fields
                        // are non-null in a returned result.
                        IServerElementProperty lastChangedByProperty = revision.Fields["System.ChangedBy"];
                        if (lastChangedByProperty != null && lastChangedByProperty.Value != null)
                        {
                            revisionInfo.LastChangedBy = lastChangedByProperty.Value.ToString();
                        }
                        else
                        {
                            revisionInfo.LastChangedBy = string.Empty;
                        }

                        IServerElementProperty lastChangedDateProperty = revision.Fields["System.ChangedDate"];
                        if (lastChangedDateProperty != null && lastChangedDateProperty.Value != null)
                        {
                            // The value's ToString form is stored as is; no date formatting is
                            // applied here.
                            revisionInfo.LastChangedDate = lastChangedDateProperty.Value.ToString();
                        }
                        else
                        {
                            revisionInfo.LastChangedDate = string.Empty;
                        }
                        DebugLogger.LogEnd("BalCommonUtility", "GetRevisionInfoOfServerElement");
                        return revisionInfo;
                    }
                }
            }
            DebugLogger.LogEnd("BalCommonUtility", "GetRevisionInfoOfServerElement");
            // Null means there are no revisions, or none matches the current revision number.
            return null;
        }

        /// <summary>
        /// This method returns credentials expiry days for MR in a collection
        /// Credentials when cached as part of user session is refereshed when expiry time is reached
        /// </summary>
        /// <param name="persistenceServer">persistenceServer</param>
        /// <returns></returns>
        internal static CredentialsExpiryDuration GetMrCredentialsExpiryDuration(IPersistenceServer persistenceServer)
        {
            DebugLogger.LogStart("BalCommonUtility", "GetMrCredentialsExpiryDuration");
            RootSettings iG4TFSSettings = SettingsHelper.iG4TFSSettings;

            // Ninety days is the fallback when any settings level is missing, the entry is absent
            // or empty, or its text does not parse.
            CredentialsExpiryDuration credentialsExpiryDuration = CredentialsExpiryDuration.NinetyDays;

            string collectinId = persistenceServer.ServerSettings.Settings["collectionId"] as string;

            // Collection settings are matched to this server's collectionId with an exact,
            // case-sensitive current-culture comparison, and the first match is used.
            var currentCollectionSettings = iG4TFSSettings.CollectionSettings.Find(cs => string.Compare(cs.Id, collectinId, StringComparison.CurrentCulture) == 0);
            if (currentCollectionSettings != null && currentCollectionSettings.UserSettings != null && currentCollectionSettings.UserSettings.ReviewManagementSettings != null)
            {
                // The as cast yields null for a settings object of another type, which also falls
                // back to the default.
                ReviewManagementSettings reviewSettings = currentCollectionSettings.UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                if (reviewSettings != null &&
                    reviewSettings.CredentialsExpiryConfigurations != null &&
                    reviewSettings.CredentialsExpiryConfigurations.ConfigField != null)
                {
                    // ?.Value gives null when no entry named CredentialsExpiryTime exists, leaving
                    // the default in place.
                    string expiryDurationValue = reviewSettings.CredentialsExpiryConfigurations.ConfigField.Find(x => x.Name == "CredentialsExpiryTime")?.Value;

                    // On failure Enum.TryParse sets the out value to the enum's zero value, so the
                    // default has to be restored explicitly; this overload parses names
                    // case-sensitively.
                    if (!string.IsNullOrEmpty(expiryDurationValue) && !Enum.TryParse<CredentialsExpiryDuration>(expiryDurationValue, out credentialsExpiryDuration))
                    {
                        credentialsExpiryDuration = CredentialsExpiryDuration.NinetyDays;
                    }
                }
            }

            DebugLogger.LogEnd("BalCommonUtility", "GetMrCredentialsExpiryDuration");

            return credentialsExpiryDuration;
        }

        /// <summary>
        /// Save the difference report workitem comparison model in redis in chunks
        /// </summary>
        /// <param name="comparisionModel"></param>
        /// <param name="accessToken"></param>
        /// <param name="userInterfaceReportGenerationId"></param>
        /// <returns></returns>
        internal static bool SaveWorkItemComparisionModelToRedis(WorkItemComparisionResultForRedis comparisionModel, BaselineWorkItemComparisonResult currentResult, string accessToken, string userInterfaceReportGenerationId, int chunkNumber, bool saveDeletedComparisions = false)
        {
            DebugLogger.LogStart("BalCommonUtility", "SaveWorkItemComparisionModelToRedis");
            bool result = false;
            // Same key layout the readers build: prefix, access token, -, report generation id, -,
            // chunk number; e.g. chunk 3 ends in -3.
            string key = CONST_DIFFERENCE_REPORT_WORKITEM_COMPARISION_MODEL_REDIS_KEY + accessToken + "-" + userInterfaceReportGenerationId + "-" + chunkNumber.ToString();

            try
            {
                // Read-modify-write: an existing page wins over comparisionModel, which only seeds
                // a page not yet stored.
                WorkItemComparisionResultForRedis storedResult = GetWorkItemComparisionModelFromRedis(accessToken, userInterfaceReportGenerationId, chunkNumber);

                if (storedResult != null)
                {

                    if (currentResult != null)
                    {
                        if (!saveDeletedComparisions)
                        {
                            // Results are keyed by FirstWorkItemId as text; the first result
                            // stored for an id is kept and later ones with that id are ignored.
                            if (!storedResult.WorkItemComparisionResultCollection.ContainsKey(currentResult.FirstWorkItemId.ToString()))
                            {
                                storedResult.WorkItemComparisionResultCollection.Add(currentResult.FirstWorkItemId.ToString(), currentResult);
                            }

                        }
                        else
                        {
                            // With saveDeletedComparisions set, the result goes to the deleted
                            // collection instead, under the same first-wins rule.
                            if (!storedResult.DeletedWorkItemComparisionResultCollection.ContainsKey(currentResult.FirstWorkItemId.ToString()))
                            {
                                storedResult.DeletedWorkItemComparisionResultCollection.Add(currentResult.FirstWorkItemId.ToString(), currentResult);
                            }
                        }
                    }

                    // The whole page is serialized and written back, resetting its 24-hour expiry;
                    // with a null currentResult the stored page is rewritten unchanged.
                    string trimmedResult = JsonConvert.SerializeObject(storedResult);
                    result = RedisHelper.SaveInCache(key, trimmedResult, TimeSpan.FromHours(24));
                }
                else
                {
                    // The passed model is changed here, so the caller's instance also gains the
                    // result.
                    if (currentResult != null)
                    {
                        if (!saveDeletedComparisions)
                        {
                            if (!comparisionModel.WorkItemComparisionResultCollection.ContainsKey(currentResult.FirstWorkItemId.ToString()))
                            {
                                comparisionModel.WorkItemComparisionResultCollection.Add(currentResult.FirstWorkItemId.ToString(), currentResult);
                            }

                        }
                        else
                        {
                            if (!comparisionModel.DeletedWorkItemComparisionResultCollection.ContainsKey(currentResult.FirstWorkItemId.ToString()))
                            {
                                comparisionModel.DeletedWorkItemComparisionResultCollection.Add(currentResult.FirstWorkItemId.ToString(), currentResult);
                            }
                        }
                    }

                    string trimmedResult = JsonConvert.SerializeObject(comparisionModel);
                    // Returns what SaveInCache reports; an exception leaves result false.
                    result = RedisHelper.SaveInCache(key, trimmedResult, TimeSpan.FromHours(24));
                }


            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("BalCommonUtility", "SaveWorkItemComparisionModelToRedis");
            return result;
        }

        /// <summary>
        /// Fetch the workitem comparison result from Redis for a current difference report instance
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userInterfaceReportGenerationId"></param>
        /// <returns></returns>
        public static WorkItemComparisionResultForRedis GetWorkItemComparisionModelFromRedis(string accessToken, string userInterfaceReportGenerationId, int chunkNumber)
        {
            DebugLogger.LogStart("BalCommonUtility", "GetWorkItemComparisionModelFromRedis");
            String key = CONST_DIFFERENCE_REPORT_WORKITEM_COMPARISION_MODEL_REDIS_KEY + accessToken + "-" + userInterfaceReportGenerationId + "-" + chunkNumber.ToString();
            try
            {
                // Returns null when the key is missing, holds null, or fails to read or
                // deserialize, so callers see all three as an absent page.
                if (RedisHelper.KeyExist(key))
                {
                    string comparisonString = RedisHelper.LoadFromCache(key);
                    if (comparisonString != null)
                    {
                        WorkItemComparisionResultForRedis comparision = JsonConvert.DeserializeObject<WorkItemComparisionResultForRedis>(comparisonString);
                        DebugLogger.LogEnd("BalCommonUtility", "GetWorkItemComparisionModelFromRedis");
                        return comparision;
                    }
                    else
                    {
                        DebugLogger.LogEnd("BalCommonUtility", "GetWorkItemComparisionModelFromRedis");
                        return null;
                    }
                }
                else
                {
                    DebugLogger.LogEnd("BalCommonUtility", "GetWorkItemComparisionModelFromRedis");
                    return null;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("BalCommonUtility", "GetWorkItemComparisionModelFromRedis");
                return null;
            }
        }

        /// <summary>
        /// Collects work item ids from pages 1 through redisPageCount. Only the main comparison
        /// collection is read, not the deleted one, and a count of 0 returns an empty list.
        /// </summary>
        public static List<string> GetDifferenceReportWorkItemIdsFromRedis(string accessToken, string userInterfaceReportGenerationId, int redisPageCount)
        {
            DebugLogger.LogStart("BalCommonUtility", "GetDifferenceReportWorkItemIdsFromRedis");
            List<string> parsedWorkItemIds = new List<string>();
            try
            {
                for (int pageIndex = 1; pageIndex <= redisPageCount; pageIndex++)
                {
                    string key = CONST_DIFFERENCE_REPORT_WORKITEM_COMPARISION_MODEL_REDIS_KEY + accessToken + "-" + userInterfaceReportGenerationId + "-" + (pageIndex).ToString();

                    // A single missing page discards everything gathered and returns null, so ids
                    // come back only when every page exists.
                    if (RedisHelper.KeyExist(key))
                    {
                        string cachedResult = RedisHelper.LoadFromCache(key);
                        WorkItemComparisionResultForRedis oLDiffReportModel = JsonConvert.DeserializeObject<WorkItemComparisionResultForRedis>(cachedResult);

                        // Ids arrive page by page, and within a page in the order the deserialized
                        // dictionary enumerates its keys.
                        parsedWorkItemIds.AddRange(oLDiffReportModel.WorkItemComparisionResultCollection.Keys.ToList());
                    }
                    else
                    {
                        DebugLogger.LogEnd("BalCommonUtility", "GetDifferenceReportWorkItemIdsFromRedis");
                        return null;
                    }
                }
                DebugLogger.LogEnd("BalCommonUtility", "GetDifferenceReportWorkItemIdsFromRedis");
                return parsedWorkItemIds;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // On an exception the ids gathered so far are logged and returned, unlike a
                // missing page, which returns null.
                if (parsedWorkItemIds != null && parsedWorkItemIds.Count > 0)
                {
                    DebugLogger.LogDebug("Printing already catered Ids");
                    for (int i = 0; i < parsedWorkItemIds.Count; i++)
                    {
                        if (parsedWorkItemIds[i] != null)
                        {
                            DebugLogger.LogDebug(parsedWorkItemIds[i] + ",");
                        }

                    }
                }
                DebugLogger.LogEnd("BalCommonUtility", "GetDifferenceReportWorkItemIdsFromRedis");
                return parsedWorkItemIds;
            }
        }

        /// <summary>
        /// Sums the main comparison counts over pages 1 to redisPageSize; missing or unreadable
        /// pages count as zero.
        /// </summary>
        public static bool CheckProgressOfDifferenceReportModelPopulation(int previousResultCount, string accessToken, string userInterfaceReportGenerationId, int redisPageSize, ref int workItemProcessedTrack)
        {
            DebugLogger.LogStart("BalCommonUtility", "CheckProgressOfDifferenceReportModelPopulation");
            bool isUIUpdationRequired = false;
            int currentCount = 0;
            for (int reportPage = 1; reportPage <= redisPageSize; reportPage++)
            {
                WorkItemComparisionResultForRedis comparisionResult = GetWorkItemComparisionModelFromRedis(accessToken, userInterfaceReportGenerationId, reportPage);
                if (comparisionResult != null && comparisionResult.WorkItemComparisionResultCollection != null && comparisionResult.WorkItemComparisionResultCollection.Count > 0)
                {
                    currentCount = currentCount + comparisionResult.WorkItemComparisionResultCollection.Count;
                }
            }
            // The ref value always takes the fresh total, whether or not it grew.
            workItemProcessedTrack = currentCount;
            // Only strict growth asks for a UI update: previous 40 with pages of 25 and 20 gives
            // 45, so true and a track of 45, while a total of 40 returns false.
            if (currentCount > previousResultCount)
            {
                isUIUpdationRequired = true;
            }

            DebugLogger.LogEnd("BalCommonUtility", "CheckProgressOfDifferenceReportModelPopulation");
            return isUIUpdationRequired;
        }

        /// <summary>
        /// Get the difference in between two html string
        /// </summary>
        /// <param name="oldString"> OldHtml string</param>
        /// <param name="newString">New html string</param>
        /// <returns></returns>
        public static string GetHtmlDiff(string oldString, string newString)
        {
            DebugLogger.LogStart("BalCommonUtility", "GetHtmlDiff");
            // The comparison itself is done by HtmlDiff, which receives the old string first and
            // the new one second; this method only logs around it.
            HtmlDiff htmlDiff = new HtmlDiff(oldString, newString);
            DebugLogger.LogEnd("BalCommonUtility", "GetHtmlDiff");
            return htmlDiff.getCompareString();
        }
    }
}
