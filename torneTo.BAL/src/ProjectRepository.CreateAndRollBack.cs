/*
 * Creates test-case and linked work items on the persistence server held in mPersistenceServer,
 * reads a two-level parent and child tree of work items, and rolls work items back to given
 * revisions. Each public method reports through an OperationResult: it starts from a failed
 * default, replaces it on success, and catches any exception into a Failed result that carries the
 * exception and its message. SetFieldsOfWorkItemInfo maps one server element to a WorkItemInfo and
 * is reused for every node of the parent tree. RollBackWorkItem splits the requested items into
 * batches of 50, hands each batch to ProcessRollBackCore on parallel tasks, and reduces all the
 * batch results to one.
 */
using torneTo.Web.Persistence;
using torneTo.Web.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace torneTo.BAL
{
    public partial class ProjectRepository
    {
        #region public methods
        /// <summary>
        /// Create and Update Work Item.
        /// </summary>
        /// <param name="testCasesPublish">object of testCasesPublish.</param>
        /// <returns>OperationResult.</returns>
        public OperationResult CreateWorkItemTestCase(TestCasesPublish testCasesPublish)
        {
            // Filled only when a snapshot is added to the description; it then replaces the work
            // item's Description.
            string wiDescription = string.Empty;
            int workItemId = 0;
            bool isWiExistAndModified = false;
            List<int> workItems = new List<int>();
            OperationResult workItemOperationResult = null;
            // Default result until a later step succeeds; it stays Failed with id 0 when the
            // lookup, creation or first save does not succeed.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed, workItemId);
            IServerElement createdWorkItem = null;
            // The id string "0" means a new test case is created; any other value is an existing
            // work item to update.
            isWiExistAndModified = testCasesPublish.WorkItemId != "0" ? true : false;
            try
            {
                if (isWiExistAndModified == true)
                {
                    // A non-numeric id throws a FormatException here, and the catch turns it into
                    // a Failed result.
                    workItemId = Convert.ToInt32(testCasesPublish.WorkItemId);
                    workItems.Add(workItemId);
       
                    // Loads the existing work item by id; only the first returned element is used.
                    var serverElement = mPersistenceServer.ServerElements.Get(workItems.ToArray(), true, true, true, null, true, true);
                    if (serverElement.Length > 0)
                    {
                        // Success is set only when the id was found. If nothing came back,
                        // workItemOperationResult is still null when its status is read below, so
                        // that read throws and the catch returns Failed.
                        workItemOperationResult = new OperationResult(OperationStatusTypes.Success, workItemId);
                        createdWorkItem = serverElement[0] as IServerElement;
                    }
                }
                else
                {
                    // Creates a new element of the test-case type; on success the new element is
                    // in the result's Tag.
                    workItemOperationResult = mPersistenceServer.ServerElements.Create(CONST_TEST_CASE_WI_TYPE);
                    if (workItemOperationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        createdWorkItem = workItemOperationResult.Tag as IServerElement;
                    }
                }
                if (workItemOperationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // Sets the team field before the first save, so the team is in place from the
                    // first saved revision on.
                    this.mPersistenceServer.SetTeamFieldValue(createdWorkItem);
                    createdWorkItem.PartialOpen();
                    createdWorkItem.Title = testCasesPublish.Title;
                    // The first save gives a new item its server id. Every later step
                    // (attachments, links, steps) runs only after this save succeeds.
                    OperationResult saveResult = createdWorkItem.Save();
                    if (saveResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // Read after the save because a new work item has no id until it is saved;
                        // later results report this id.
                        workItemId = createdWorkItem.Id;                        
                        if (testCasesPublish.Snapshot != null)
                        {
                            string attachmentName = string.Empty;
                            string srsDocIdRefName = string.Empty;
                            string srsItemIdRefName = string.Empty;
                            if (testCasesPublish.AttachmentName != null)
                            {
                                attachmentName = testCasesPublish.AttachmentName;
                                // Removes each character the platform forbids in file names, so
                                // the name can be used for the temp file and the upload. For
                                // example, on Windows "Login:Step/1" becomes "LoginStep1".
                                foreach (char invalidFileNameChar in Path.GetInvalidFileNameChars())
                                {
                                    attachmentName = attachmentName.Replace(invalidFileNameChar.ToString(), "");
                                }
                            }
                            string base64Image = string.Empty;
                            // Splits a data URI at its first comma: for
                            // "data:image/png;base64,AAAA" the type group is "png;base64" and the
                            // data group is "AAAA". Input without the "data:image/" form leaves
                            // base64Image empty.
                            var match = System.Text.RegularExpressions.Regex.Match(testCasesPublish.Snapshot, @"data:image/(?<type>.+?),(?<data>.+)");

                            if (match.Success)
                            {
                                base64Image = match.Groups["data"].Value;
                            }

                            byte[] imgBytes = Convert.FromBase64String(base64Image);

                            Uri screenShotLink = null;
                            // Sends the decoded bytes to the server as "<name>.PNG". The returned
                            // link is kept only when the upload succeeds and is later embedded in
                            // the description.
                            using (Stream mStream = new MemoryStream(imgBytes))
                            {
                                //upload the screenshot to tfs, if added
                                OperationResult result = this.mPersistenceServer.UploadFileToTfsServer(mStream, attachmentName + ".PNG");

                                if (result.OperationStatus == OperationStatusTypes.Success)
                                {
                                    screenShotLink = new Uri(result.Tag as string);
                                }
                            }

                            // A second stream over the same bytes is opened because the upload
                            // stream was disposed when its using block ended.
                            using (MemoryStream ms = new MemoryStream(imgBytes))
                            {
                                Image screenShot = Image.FromStream(ms);
                                // The image is written to the system temp folder under the cleaned
                                // attachment name before it is attached from that path.
                                string imagePath = string.Format(@"{0}\{1}.{2}", Path.GetTempPath(), attachmentName, CONST_WI_ATTACHMENT_IMAGE_FILE_EXTENSION);
                                if (isWiExistAndModified)
                                {
                                    // When updating, attachments with the same name are deleted
                                    // first, so re-publishing a snapshot replaces it rather than
                                    // adding a copy.
                                    BalCommonUtility.DeleteWorkItemAttachments(createdWorkItem, attachmentName); // Delete previous attachments for the modified snapshot for uniqueness of snapshots
                                }
                                screenShot.Save(imagePath, System.Drawing.Imaging.ImageFormat.Png);
                                createdWorkItem.Attachments.Add(imagePath);
                                // The snapshot is always attached; only when IsAddSnapshot is true
                                // is the description rebuilt to show it.
                                if (testCasesPublish.IsAddSnapshot == true)
                                {
                                    // Marks the connection as a token-based one when the server
                                    // credential holds the "CreoAuthAccessToken" item; that flag
                                    // changes how the description is generated.
                                    var isOutlookConnection = this.mPersistenceServer.ServerSettings.ServerCredential.Items.ContainsKey("CreoAuthAccessToken");
                                    // The two SRS reference names are still empty strings at this
                                    // point, so the description carries only the snapshot, its
                                    // stream and the uploaded link.
                                    wiDescription = CommonUtility.GenerateWiDescriptionWithSnapshotAndDesc(attachmentName, ms, string.Empty, srsDocIdRefName, srsItemIdRefName, false, isOutlookConnection, screenShotLink);
                                    createdWorkItem.Description = wiDescription;
                                }
                            }
                            // Saves the new attachment and description together. Its result is not
                            // checked, so the method goes on to links and steps either way.
                            createdWorkItem.Save();
                        }

                        //for Update WI, Delete all Related Links
                        if (isWiExistAndModified == true)
                        {
                            // On update, existing tested-by links are removed before the requested
                            // links are added, so the saved links match LinkIds rather than adding
                            // to old ones.
                            BalCommonUtility.DeleteWorkItemRelatedLinks(createdWorkItem, CONST_TESTED_BY_WI_LINK_TYPE, CONST_WI_LINK_COMMENT);
                        }
                        if (testCasesPublish.LinkIds != null && testCasesPublish.LinkIds.Count > 0)
                        {
                            //Add Parent Link, always at position 0.
                            int linkId = testCasesPublish.LinkIds.First();
                            // The first id in LinkIds becomes the parent link. Each remaining id,
                            // in order, becomes a tested-by link with the standard comment.
                            createdWorkItem.Links.AddLinkedWorkItem(linkId, CONST_PARENT_WI_LINK_TYPE, string.Empty);                            
                            foreach (int itemToBeLinked in testCasesPublish.LinkIds.Skip(1))
                            {
                                createdWorkItem.Links.AddLinkedWorkItem(itemToBeLinked, CONST_TESTED_BY_WI_LINK_TYPE, CONST_WI_LINK_COMMENT);
                            }
                            createdWorkItem.Save();
                        }
                        // The outcome of creating the test steps decides the returned status.
                        // Either way the result carries the saved work item's id.
                        OperationResult teststepResult = this.mPersistenceServer.ServerElements.CreateTestCaseStep(createdWorkItem.Id, testCasesPublish.Step);                        
                        if (teststepResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            operationResult = new OperationResult(OperationStatusTypes.Success, workItemId);
                        }
                        else
                        {
                            operationResult = new OperationResult(OperationStatusTypes.Failed, workItemId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                operationResult = new OperationResult(OperationStatusTypes.Failed, workItemId, e);
                operationResult.Message = e.Message;
            }

            return operationResult;
        }
        /// <summary>
        /// Create Child Work Item with Multiple Links.
        /// </summary>
        /// <param name="workItemInfoWithLinks">object of workItemInfoWithLinks.</param>
        /// <returns>OperationResult.</returns>
        public OperationResult CreateWorkItemWithMultipleLinks(WorkItemInfoWithLinks workItemInfoWithLinks)
        {
            // Default result with no tag. It is returned unchanged when creation or the first save
            // fails.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);

            try
            {
                OperationResult result = this.mPersistenceServer.ServerElements.Create(workItemInfoWithLinks.WorkItemType);
                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    IServerElement createdWorkItem = result.Tag as IServerElement;
                    if (createdWorkItem == null)
                    {
                        DebugLogger.LogInfo("Server element is Null");
                        // Creation reported success but the Tag was not a server element, so the
                        // Failed default is returned after logging.
                        return operationResult;
                    }

                    //Fetch and Set the team
                    this.mPersistenceServer.SetTeamFieldValue(createdWorkItem);

                    createdWorkItem.Title = workItemInfoWithLinks.WorkItemTitle;

                    // Tags the new item as "id:" plus the given tag text. For example, Tags "A12"
                    // gives "id:A12"; the parent later gets a matching "is:A12" entry.
                    createdWorkItem.Properties[CONST_REF_NAME_TAG].Value = "id:" + workItemInfoWithLinks.Tags;

                    // Remaining work is set only when the work item type has that field. It takes
                    // the value of the first field named "Est" and stays untouched when there is
                    // none.
                    if (createdWorkItem.Properties.Contains(CONST_REF_NAME_REMAINING_WORK))
                    {
                        IServerElementProperty remaining = createdWorkItem.Properties[CONST_REF_NAME_REMAINING_WORK];
                        if (remaining != null)
                        {
                            for (int i = 0; i < workItemInfoWithLinks.WorkItemFields.Count; i++)
                            {
                                if ("Est" == workItemInfoWithLinks.WorkItemFields[i].Name)
                                {
                                    remaining.Value = workItemInfoWithLinks.WorkItemFields[i].Value;
                                    break;
                                }
                            }
                        }
                    }


                    // Validation problems trigger SetMandatoryFieldsOfWorkItem. A non-empty
                    // message from it does not stop the save; it only marks the returned info with
                    // InvalidFieldValue.
                    var list = createdWorkItem.Validate() as IList<IServerElementProperty>;
                    string mandatoryMessage = string.Empty;
                    if (list != null && list.Count > 0)
                    {
                        mandatoryMessage = createdWorkItem.SetMandatoryFieldsOfWorkItem();
                    }

                    WAStatusCode waStatusCode = mandatoryMessage == string.Empty ? WAStatusCode.Success : WAStatusCode.InvalidFieldValue;
                    OperationResult saveResult = createdWorkItem.Save();
                    if (saveResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // Saving Links
                        for (int i = 0; i < workItemInfoWithLinks.LinkWId.Count; i++)
                        {
                            createdWorkItem.Links.AddLinkedWorkItem(workItemInfoWithLinks.LinkWId[i], workItemInfoWithLinks.LinkType[i], string.Empty);
                        }
                        // Links are added and saved only after the first save has given the item
                        // its id.
                        createdWorkItem.Save(true);
                        
                        // Built after both saves, so the id, revision, revised date and tags are
                        // those of the saved item. Estimation is empty when the field is missing
                        // or null.
                        WorkItemInfo workItemInfo = new WorkItemInfo
                        {
                            WorkItemId = createdWorkItem.Id,
                            WorkItemType = createdWorkItem.Type,
                            WorkItemTitle = createdWorkItem.Title,
                            State = createdWorkItem.State,
                            RevisedDate = createdWorkItem.RevisedDate.ToString(CultureInfo.CurrentCulture),
                            RevisionNumber = createdWorkItem.Revision,
                            StatusCode = waStatusCode,
                            Tags = createdWorkItem.Properties[CONST_REF_NAME_TAG].Value.ToString(),
                            Estimation = createdWorkItem.Properties.Contains(CONST_REF_NAME_REMAINING_WORK) ? createdWorkItem.Properties[CONST_REF_NAME_REMAINING_WORK].Value?.ToString() ?? string.Empty : string.Empty
                        };

                        List<int> workItemIds = new List<int>() { workItemInfoWithLinks.Wid };
                        
                        // Loads the parent given by Wid so its tag field can point back to the new
                        // child.
                        IServerElementBase[] parentWorkItems = this.mPersistenceServer.ServerElements.Get(workItemIds.ToArray(), true, true, true, null, true, true);
                        for (int i = 0; i < parentWorkItems.Length; i++)
                        {
                            var parentWorkItem = parentWorkItems[i] as IServerElement;
                            if (parentWorkItem == null)
                            {
                                // A result that is not a server element ends the loop without
                                // touching any parent.
                                break;
                            }

			    parentWorkItem.PartialOpen();

                            // The tag field may be empty. In that case no duplicate check is made
                            // and the entry is appended to nothing, giving ";is:A12".
                            string value = parentWorkItem.Properties[CONST_REF_NAME_TAG].Value?.ToString();

                            bool isAlreadyPresent = false;
                            if (!string.IsNullOrEmpty(value))
                            {
                                // Each ";"-separated entry is trimmed and its first three
                                // characters (the "id:" or "is:" prefix) dropped before comparing.
                                // For example, "id:A7; is:A12" yields "A7" and "A12", so "A12"
                                // counts as present and is not added again.
                                isAlreadyPresent = value.Split(';').Any(t => t.Trim().Length >= 3 && t.Trim().Substring(3) == workItemInfoWithLinks.Tags);
                            }

                            if (!isAlreadyPresent)
                            {
                                var element = parentWorkItem.Properties[CONST_REF_NAME_TAG];
                                element.Value = element.Value?.ToString() + ";is:" + workItemInfoWithLinks.Tags;
                            }
                            parentWorkItem.Save(true);
			    // Only the first parent returned is updated; the loop ends after one pass.
			    break;
                        }

                        // Success carries the WorkItemInfo of the new child. The parent tag update
                        // does not change this status.
                        operationResult = new OperationResult(OperationStatusTypes.Success, workItemInfo);                        
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, e);
                operationResult.Message = e.Message;
            }

            return operationResult;
        }
        /// <summary>
        /// Set Text, State, Child Work Item Type etc.
        /// </summary>
        /// <param name="serverElement">Object of serverElement.</param>
        /// <returns>WorkItemInfo.</returns>
        public WorkItemInfo SetFieldsOfWorkItemInfo(IServerElement serverElement)
        {
            // Estimation stays empty when the type has no remaining-work field or its value is
            // null.
            string estimation = string.Empty;
            if (serverElement.Properties.Contains(CONST_REF_NAME_REMAINING_WORK))
            {
                object estimationValue = serverElement.Properties[CONST_REF_NAME_REMAINING_WORK].Value;
                if (estimationValue != null)
                {
                    estimation = estimationValue.ToString();
                }
            }
            // Only id, title, type, estimation, area path and revision are filled; the other
            // WorkItemInfo members keep their defaults.
            WorkItemInfo workItemInfo = new WorkItemInfo
            {
                WorkItemId = serverElement.Id,
                WorkItemTitle = serverElement.Title,
                WorkItemType = serverElement.Type,
                Estimation = estimation,
                AreaPath = serverElement.AreaPath,
                RevisionNumber = serverElement.Revision
            };
            return workItemInfo;
        }
        /// <summary>
        /// Gets linked Child WorkItem(s) if exit with Sequence Hierarchy.
        /// </summary>
        /// <param name="workItemIds">workItemId (Workbench WI).</param>
        /// <returns>Returns linked Child WorkItem(s) in OperationResult.</returns>
        public OperationResult GetParentWorkItemInfoCollection(List<int> workItemIds)
        {
            OperationResult operationResult;

            try
            {
                string workItemIdsString = string.Empty;
                // Joins the ids with ", ", so [3, 8, 15] becomes "3, 8, 15". An empty list leaves
                // the string empty, and that empty string goes into the query.
                if (workItemIds.Count > 0)
                {
                    workItemIdsString += workItemIds[0].ToString();
                    for (int i = 1; i < workItemIds.Count; i++)
                    {
                        workItemIdsString = workItemIdsString + ", " + workItemIds[i].ToString();
                    }
                }
                WorkItemInfoCollection mineLevelWorkItems = new WorkItemInfoCollection();
                // The joined ids replace the "@Ids" placeholder in the query text.
                string wiQuery = CONST_PARENT_WORKITEM_INFO.Replace("@Ids", string.Format("{0}", workItemIdsString));
                // Each query result becomes a top-level entry, and its direct children become that
                // entry's Children. Deeper descendants are not read. An element that cannot be
                // cast to IServerElement throws, and the catch returns Failed.
                foreach (IServerElement item in this.mPersistenceServer.ServerElements.GetByQuery(wiQuery, false, true, 0, true, true).Cast<IServerElement>().ToList())
                {
                    WorkItemInfoCollection SCMLevelWorkItems = new WorkItemInfoCollection();
                    WorkItemInfo miwDetails = this.SetFieldsOfWorkItemInfo(item);
                    foreach (IServerElement SCMitem in item.Children.Cast<IServerElement>().ToList())
                    {
                        WorkItemInfo SCMDetails = this.SetFieldsOfWorkItemInfo(SCMitem);
                        SCMLevelWorkItems.Add(SCMDetails);
                    }
                    miwDetails.Children = SCMLevelWorkItems;
                    mineLevelWorkItems.Add(miwDetails);
                }
                operationResult = new OperationResult(OperationStatusTypes.Success, mineLevelWorkItems);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, e);
                operationResult.Message = e.Message;
            }

            return operationResult;
        }
        /// <summary>
        /// Rollback the Work Items
        /// </summary>
        /// <param name="rollbackWorkItem"></param>
        /// <returns></returns>
        public torneTo.Web.Common.OperationResult RollBackWorkItem(torneTo.Web.Common.RollbackWorkItem rollbackWorkItem)
        {
            // Start and end markers are logged around the whole rollback, including the failure
            // paths.
            DebugLogger.LogStart("ProjectRepository", "RollBackWorkItem");
            torneTo.Web.Common.OperationResult operationResult = new torneTo.Web.Common.OperationResult(torneTo.Web.Common.OperationStatusTypes.Failed);

            try
            {
                // Splits the requests into parallel id and revision arrays, so ids[i] is rolled
                // back to rev[i].
                torneTo.Web.Common.RollbackWorkItemInfo[] workItems = rollbackWorkItem.WorkItemCollection.ToArray();
                int[] ids = new int[workItems.Length];
                int[] rev = new int[workItems.Length];
                for (int i = 0; i < workItems.Length; i++)
                {
                    torneTo.Web.Common.RollbackWorkItemInfo item = workItems[i];
                    ids[i] = item.WorkItemId;
                    rev[i] = item.RevisionNumber;
                }

                if (ids.Length != 0)
                {
                    // Reads the "tokenkey" header from the current HTTP request, so this path
                    // needs a live request context. The token is passed to the field lookup and to
                    // every batch.
                    string accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
                    Dictionary<string, List<string>> referenceNameDictionary = new Dictionary<string, List<string>>();

                    // get work items with revisio using batches of 50 work items
                    int batchCount = 50;
                    int total = ids.Length;
                    List<Dictionary<int, int>> workItemsWithRev = new List<Dictionary<int, int>>();
                    List<int> idsLst = ids.ToList();
                    List<int> revLst = rev.ToList();
                    // Groups the ids into dictionaries of at most 50 entries each, mapping id to
                    // target revision. For example, 120 ids give batches of 50, 50 and 20.
                    for (int index = 0; index < total; index += batchCount)
                    {
                        IEnumerable<int> idsInRange = idsLst.GetRange(index, Math.Min(batchCount, ids.Length - index));
                        IEnumerable<int> revInRange = revLst.GetRange(index, Math.Min(batchCount, rev.Length - index));

                        var keys = revInRange.ToArray();
                        var idsInRangeLst = idsInRange.ToList();
                        // ToDictionary throws on a repeated id inside one batch, which ends the
                        // whole rollback in the catch. IndexOf takes the revision at the id's
                        // first position.
                        Dictionary<int, int> batch = idsInRange.ToDictionary(i => i, i => keys[idsInRangeLst.IndexOf(i)]);
                        workItemsWithRev.Add(batch);
                    }

                    // collect rich text field reference names per work item type
                    List<torneTo.Web.Common.OperationResult[]> listResult = new List<torneTo.Web.Common.OperationResult[]>();
                    // Only a rollback of the rich-text-fields type builds the field map. For other
                    // types the dictionary passed to each batch stays empty.
                    if (string.Compare(rollbackWorkItem.TypeOfRollback, CONST_ROLLBACK_TYPEOFROLLBACK_RICHTEXTFIELDS, StringComparison.CurrentCulture) == 0)
                    {
                        var result = this.mPersistenceServer.GetWorkitemFieldWithItemAndFieldWise(accessTokenKey);
                        if (result.Count > 0)
                        {
                            foreach (var entry in result)
                            {
                                string workItemType = entry.Key;
                                // For each work item type, keeps the reference names of fields
                                // whose type is HTML, in any letter case. "System.Title" is then
                                // added, so the title is rolled back along with them.
                                var fieldList = entry.Value
                                .Select(pair => pair.Value)
                                .Where(info => info.Type.ToLower() == CONST_HTML)
                                .Select(info => info.ReferenceName).ToList();
                                fieldList.Add("System.Title");

                                referenceNameDictionary.Add(workItemType, fieldList);
                            }
                        }
                    }

                    // collect results
                    List<OperationResult> outcomes = new List<OperationResult>();

                    // With more than one batch, the batches are split into two halves and each
                    // half is run to completion before the next starts. For example, 3 batches
                    // give a first half of 1 and a second half of 2.
                    if (workItemsWithRev.Count > 1)
                    {
                        var firstHalf = workItemsWithRev.Take(workItemsWithRev.Count / 2).ToList();
                        var secondHalf = workItemsWithRev.Skip(workItemsWithRev.Count / 2).ToList();
                        var accHalves = new ArrayList() { firstHalf, secondHalf };
                        foreach (var item in accHalves)
                        {
                            if (item is List<Dictionary<int, int>> halfBatch)
                            {
                                CommonUtility.RunTaskPool(halfBatch.Select(workItemWithRev => new Task(() =>
                                {
                                    var batchResult = this.ProcessRollBackCore(workItemWithRev, rollbackWorkItem, accessTokenKey, referenceNameDictionary);
                                    // Tasks run at the same time, so adding to the shared list is
                                    // locked; the order of the list follows task completion.
                                    lock (listResult)
                                    {
                                        listResult.Add(batchResult);
                                    }
                                })).ToList(), 20).Wait();
                            }
                        }
                    }
                    else
                    {
                        CommonUtility.RunTaskPool(workItemsWithRev.Select(workItemWithRev => new Task(() =>
                        {
                            var batchResult = this.ProcessRollBackCore(workItemWithRev, rollbackWorkItem, accessTokenKey, referenceNameDictionary);
                            lock (listResult)
                            {
                                listResult.Add(batchResult);
                            }
                        })).ToList(), 20).Wait();
                    }

                    // Flattens every batch's result array into one list and drops null entries.
                    outcomes.AddRange(listResult.SelectMany(opResult => opResult, (opResult, item) => new { opResult, item }).Where(a => a.item != null).Select(a => a.item));

                    var operationResultArr = outcomes.ToArray();
                    if (operationResultArr != null && operationResultArr.Length > 0)
                    {
                        // The first failed result, if any, sets the returned status and tag;
                        // otherwise the first collected result does.
                        var chosenResult = operationResultArr.FirstOrDefault(r => r != null && r.OperationStatus != torneTo.Web.Common.OperationStatusTypes.Success) ?? operationResultArr[0];
                        if (chosenResult != null)
                        {
                            // A fresh result is made from the chosen status and tag only, so the
                            // chosen result's message and exception are not carried over.
                            operationResult = new torneTo.Web.Common.OperationResult(chosenResult.OperationStatus, chosenResult.Tag);
                        }
                    }
                }
                else
                {
                    DebugLogger.LogDebug("No Workitem list is found to rollback");
                    // An empty work item collection is reported as Failed with the RollbackFailed
                    // code as the tag.
                    operationResult = new torneTo.Web.Common.OperationResult(torneTo.Web.Common.OperationStatusTypes.Failed, torneTo.Web.Common.WAStatusCode.RollbackFailed.ToString());
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                // Any exception, including a repeated id in a batch or a missing HTTP context,
                // ends as Failed with the RollbackFailed code and the exception message.
                operationResult = new torneTo.Web.Common.OperationResult(torneTo.Web.Common.OperationStatusTypes.Failed, torneTo.Web.Common.WAStatusCode.RollbackFailed.ToString(), e);
                operationResult.Message = e.Message;
            }
            DebugLogger.LogEnd("ProjectRepository", "RollBackWorkItem");
            return operationResult;
        }
        #endregion public methods

    }
}
