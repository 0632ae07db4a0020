/*
 * Copies work item field values from a source item into a target item and rebuilds the title so
 * that an optional prefix and postfix fit within 255 characters. Fields are skipped when the admin
 * panel marks them read-only, when the target lacks them, or when they are the creation and
 * change-tracking fields. CopyWorkItemsFields writes every eligible field.
 * CopyWorkItemsFieldsAfterComparison writes only fields that changed against an older snapshot of
 * the source, and sets its isChanged flag when it writes. Callers pass StringBuilders for the log
 * and the field summary, and both methods append to them across calls. The link helpers split work
 * items into batches handled by parallel tasks, either to gather filtered link lists per item or
 * to add a hyperlink to each item and save each batch; the remaining methods read configuration
 * switches and paths and validate e-mail addresses.
 */
namespace torneTo.BAL
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Dynamic;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using System.Web;
    using torneTo.Web.Common;
    using torneTo.Web.Persistence;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    /// <summary>
    /// Class to hold the functions.
    /// </summary>
    public static partial class BalCommonUtility
    {
        /// <summary>
        /// Method to copy Source Work item fields to Target Work Item field based on Reference Name.
        /// </summary>
        /// <param name="srcWorkItem">SourceWorkItem</param>
        /// <param name="targetProjectPersistanceServer">target Project Persistance Server</param>
        /// <param name="newWorkItem">New Work Item</param>
        /// <param name="sbLog">StringBuilder Object</param>
        /// <param name="prefix">prefix</param>
        /// <param name="postfix">postfix</param>
        /// <param name="copyFieldSumary">Copy Field summary</param>
        /// <param name="accessTokenKey">Access Token Key</param>
        /// <param name="isReuseBaseline">Is Reuse Baseline</param>
        /// <param name="areaPath">area path</param>
        /// <param name="iterationPath">iteration path</param>
        /// <param name="referenceNamesList">List of field reference names which should copy in target project</param>
        /// <returns>WAStatusCode</returns>
        public static WAStatusCode CopyWorkItemsFields(IServerElement srcWorkItem, IPersistenceServer targetProjectPersistanceServer, IServerElement newWorkItem, StringBuilder sbLog, string prefix, string postfix, StringBuilder copyFieldSumary, string accessTokenKey, bool isReuseBaseline = false, string areaPath = null, string iterationPath = null, List<string> referenceNamesList = null)
        {
            DebugLogger.LogStart("BalCommonUtility", "CopyWorkItemsFields");
            string field = string.Empty;
            WAStatusCode result = WAStatusCode.Success;

            // Builds the list of source fields to visit. With a non-empty referenceNamesList there
            // is one entry per listed reference name, in list order, so a repeated name is visited
            // twice. Otherwise every non-null property of the source item is taken, in collection
            // order.
            List<IServerElementProperty> lstsrcFields = null;
            if (referenceNamesList != null && referenceNamesList.Count > 0)
            {
                lstsrcFields = new List<IServerElementProperty>();
                foreach (string referenceName in referenceNamesList)
                {
                    IServerElementProperty requestedField = srcWorkItem.Properties[referenceName];
                    lstsrcFields.Add(requestedField);
                }
            }
            else
            {
                lstsrcFields = new List<IServerElementProperty>();
                IServerElementPropertyCollection sourceFields = srcWorkItem.Properties;
                for (int fieldMapCounter = 0; fieldMapCounter < sourceFields.Count; fieldMapCounter++)
                {
                    IServerElementProperty fields = sourceFields[fieldMapCounter];
                    if (fields != null)
                    {
                        lstsrcFields.Add(fields);
                    }
                }
            }

            // The target server's collectionId setting keys the read-only field lookup below. This
            // line sits outside the per-field try, so an exception here leaves the method before
            // any field is copied.
            string collectionId = targetProjectPersistanceServer.ServerSettings.Settings["collectionId"].ToString();

            for (int fieldMapCounter = 0; fieldMapCounter < lstsrcFields.Count; fieldMapCounter++)
            {
                // Each field runs in its own try, so one failing field is recorded in the summary
                // and the log and the loop moves on to the next.
                try
                {
                    IServerElementProperty srcField = lstsrcFields[fieldMapCounter];

                    if (srcField == null)
                    {
                        continue;
                    }

                    // The admin panel's read-only list is fetched again for every field.
                    // CheckReadOnlyFieldsFromSetting uses it, together with the source field and
                    // the target item, to decide whether the field must be left alone.
                    Feature availableFeatures = CommonUtility.GetReadOnlyFieldsFromAdminPanelReadOnlySection(collectionId);
                    var isAvailable = CheckReadOnlyFieldsFromSetting(srcField, newWorkItem, availableFeatures);

                    DebugLogger.LogInfo("Refernce Name: " + srcField.ReferenceName.ToString() + "isEditable: " + srcField.IsEditable.ToString());

                    // A read-only field is skipped and the result becomes NotImportable. The
                    // remaining fields are still copied, and the status is never set back to
                    // Success during this call.
                    if (isAvailable)
                    {
                        result = WAStatusCode.NotImportable;

                        continue;
                    }

                    // Keeps only fields whose reference name appears in the requested list,
                    // matched with string.Equals, which is ordinal and case-sensitive.
                    if (referenceNamesList != null && referenceNamesList.Count > 0 && !referenceNamesList.Any(x => x.Equals(srcField.ReferenceName)))
                    {
                        continue;
                    }

                    // PartialOpen is called on the target before its properties are tested or
                    // written, once for each field that reaches this point.
                    newWorkItem.PartialOpen();

                    // Presence is tested by display Name, while the writes below index by
                    // ReferenceName. A missing field only adds a line to the summary. The header
                    // is written only while the caller's summary is still empty, so several calls
                    // sharing one builder produce a single header.
                    if (!newWorkItem.Properties.Contains(srcField.Name))
                    {
                        if (copyFieldSumary.Length == 0)
                        {
                            copyFieldSumary.AppendLine();

                            if (isReuseBaseline)
                            {
                                copyFieldSumary.AppendLine("Unable to reuse following fields of following work items.");
                            }
                            else
                            {
                                copyFieldSumary.AppendLine("Unable to copy following fields of following work items.");
                            }
                        }

                        copyFieldSumary.AppendLine("Field Name: " + srcField.Name + " of Work Item ID: " + srcWorkItem.Id.ToString() + " is not available in target project work item.");

                        continue;
                    }

                    field = srcField.Name;

                    // Area and iteration paths are never taken from the source item. They are set
                    // to the caller's values when given; otherwise the target keeps its own.
                    if (srcField.ReferenceName == "System.AreaPath")
                    {
                        if (!string.IsNullOrEmpty(areaPath))
                        {
                            // Sets provided area path.
                            newWorkItem.Properties[srcField.ReferenceName].Value = areaPath;
                        }
                    }
                    else if (srcField.ReferenceName == "System.IterationPath")
                    {
                        if (!string.IsNullOrEmpty(iterationPath))
                        {
                            // Sets provided iteration path.
                            newWorkItem.Properties[srcField.ReferenceName].Value = iterationPath;
                        }
                    }
                    else if (string.Compare(srcField.ReferenceName, "System.CreatedBy", StringComparison.CurrentCulture) != 0 &&
                        string.Compare(srcField.ReferenceName, "System.CreatedDate", StringComparison.CurrentCulture) != 0 &&
                        string.Compare(srcField.ReferenceName, "System.ChangedDate", StringComparison.CurrentCulture) != 0 &&
                        string.Compare(srcField.ReferenceName, "System.ChangedBy", StringComparison.CurrentCulture) != 0)
                    {
                        // Only fields other than System.CreatedBy, CreatedDate, ChangedDate and
                        // ChangedBy reach this line, and they take the source value as it stands.
                        // Those four names are excluded using current-culture comparison.
                        newWorkItem.Properties[srcField.ReferenceName].Value = srcField.Value;
                    }

                    // Logs the value read back from the target by display Name after the write, so
                    // any conversion the target applied shows in the log.
                    sbLog.Append(string.Format(
                        "'{0}' copied with '{1}",
                        srcField.Name,
                        newWorkItem.Properties[srcField.Name].Value));
                }
                catch (Exception exe)
                {
                    // The failure is recorded in the caller's summary and log, and both builders
                    // are also dumped to the debug log in full.
                    copyFieldSumary.AppendLine("Field Name: " + field + " is not copied in target project work item.");

                    sbLog.Append(string.Format(
                                            "Failed to copy '{0}'",
                                            field));
                    DebugLogger.LogError(exe);
                    DebugLogger.LogError(copyFieldSumary);
                    DebugLogger.LogError(sbLog);
                }
            }

            string srcWorkItemTitle = srcWorkItem.Title;

            // After the field loop the title is always rebuilt from the source title plus prefix
            // and postfix, regardless of how the fields fared. DecideWorkItemTitle holds the
            // length rules.
            newWorkItem.Title = BalCommonUtility.DecideWorkItemTitle(prefix, postfix, srcWorkItemTitle);
            DebugLogger.LogEnd("BalCommonUtility", "CopyWorkItemsFields");
            return result;
        }

        /// <summary>
        /// Copies the work items fields after comparison.
        /// </summary>
        /// <param name="srcWorkItem">The source work item.</param>
        /// <param name="srcOldWorkItem">The source old work item.</param>
        /// <param name="targetProjectPersistanceServer">The target project persistance server.</param>
        /// <param name="newWorkItem">The new work item.</param>
        /// <param name="sbLog">The sb log.</param>
        /// <param name="prefix">The prefix.</param>
        /// <param name="postfix">The postfix.</param>
        /// <param name="copyFieldSumary">The copy field sumary.</param>
        /// <param name="accessTokenKey">The access token key.</param>
        /// <param name="isChanged">if set to <c>true</c> [is changed].</param>
        /// <param name="isReuseBaseline">if set to <c>true</c> [is reuse baseline].</param>
        /// <param name="areaPath">The area path.</param>
        /// <param name="iterationPath">The iteration path.</param>
        /// <param name="referenceNamesList">The reference names list.</param>
        /// <returns></returns>
        public static WAStatusCode CopyWorkItemsFieldsAfterComparison(IServerElement srcWorkItem, IServerElement srcOldWorkItem, IPersistenceServer targetProjectPersistanceServer, IServerElement newWorkItem, StringBuilder sbLog, string prefix, string postfix, StringBuilder copyFieldSumary, string accessTokenKey, ref bool isChanged, bool isReuseBaseline = false, string areaPath = null, string iterationPath = null, List<string> referenceNamesList = null)
        {
            DebugLogger.LogDebug("BalCommonUtility.CopyWorkItemsFieldsAfterComparison::Start");
            string field = string.Empty;
            string collectionId = targetProjectPersistanceServer.ServerSettings.Settings["collectionId"].ToString();
            WAStatusCode status = WAStatusCode.Success;

            // The target's team field is set through the target server before any field is
            // compared or written.
            targetProjectPersistanceServer.SetTeamFieldValue(newWorkItem);
            // Source and snapshot fields are paired by position, so both items must list the same
            // properties in the same order. If the snapshot is shorter, the indexing fails and
            // lands in the per-field catch.
            for (int fieldMapCounter = 0; fieldMapCounter < srcWorkItem.Properties.Count; fieldMapCounter++)
            {
                try
                {
                    IServerElementProperty srcField = srcWorkItem.Properties[fieldMapCounter];
                    IServerElementProperty srcOldField = srcOldWorkItem.Properties[fieldMapCounter];

                    if (srcField == null)
                    {
                        continue;
                    }

                    Feature availableFeatures = CommonUtility.GetReadOnlyFieldsFromAdminPanelReadOnlySection(collectionId);
                    // A read-only field is skipped and the status becomes NotChangeable, which it
                    // keeps for the rest of the call.
                    if (CheckReadOnlyFieldsFromSetting(srcField, newWorkItem, availableFeatures))
                    {
                        status = WAStatusCode.NotChangeable;
                        continue;
                    }

                    // Unlike CopyWorkItemsFields, any non-null list filters here. An empty list
                    // therefore skips every field.
                    if (referenceNamesList != null && !referenceNamesList.Any(x => x.Equals(srcField.ReferenceName)))
                    {
                        continue;
                    }

                    newWorkItem.PartialOpen();

                    // A field the target lacks is only reported. The summary header is written
                    // once per shared builder, and the text depends on isReuseBaseline.
                    if (!newWorkItem.Properties.Contains(srcField.Name))
                    {
                        if (copyFieldSumary.Length == 0)
                        {
                            copyFieldSumary.AppendLine();

                            if (isReuseBaseline)
                            {
                                copyFieldSumary.AppendLine("Unable to reuse following fields of following work items.");
                            }
                            else
                            {
                                copyFieldSumary.AppendLine("Unable to copy following fields of following work items.");
                            }
                        }

                        copyFieldSumary.AppendLine("Field Name: " + srcField.Name + " of Work Item ID: " + srcWorkItem.Id.ToString() + " is not available in target project work item.");

                        continue;
                    }

                    field = srcField.Name;

                    if (srcField.ReferenceName == "System.AreaPath")
                    {
                        // The area path is written only when one is given, it differs from the
                        // target's current path under current-culture comparison, and the check
                        // against the snapshot value also passes. Each write sets isChanged.
                        if (!string.IsNullOrEmpty(areaPath) && srcOldWorkItem.Properties[srcField.ReferenceName].Value != areaPath && string.Compare(newWorkItem.Properties[srcField.ReferenceName].Value.ToString(), areaPath, StringComparison.CurrentCulture) != 0)
                        {
                            isChanged = true;

                            // Sets provided area path wherever it is not the same in source Work Item.
                            newWorkItem.Properties[srcField.ReferenceName].Value = areaPath;
                        }
                    }
                    else if (srcField.ReferenceName == "System.IterationPath")
                    {
                        // The iteration path follows the same rule as the area path above.
                        if (!string.IsNullOrEmpty(iterationPath) && srcOldWorkItem.Properties[srcField.ReferenceName].Value != iterationPath && string.Compare(newWorkItem.Properties[srcField.ReferenceName].Value.ToString(), iterationPath, StringComparison.CurrentCulture) != 0)
                        {
                            isChanged = true;

                            // Sets provided iteration path wherever it is not the same in source Work Item.
                            newWorkItem.Properties[srcField.ReferenceName].Value = iterationPath;
                        }
                    }
                    else if (string.Compare(srcField.ReferenceName, "System.CreatedBy", StringComparison.CurrentCulture) != 0 &&
                        string.Compare(srcField.ReferenceName, "System.CreatedDate", StringComparison.CurrentCulture) != 0 &&
                        string.Compare(srcField.ReferenceName, "System.ChangedDate", StringComparison.CurrentCulture) != 0 &&
                        string.Compare(srcField.ReferenceName, "System.ChangedBy", StringComparison.CurrentCulture) != 0 &&
                        string.Compare(Convert.ToString(srcField.Value), Convert.ToString(srcOldField.Value), StringComparison.CurrentCulture) != 0 &&
                        string.Compare(Convert.ToString(newWorkItem.Properties[srcField.ReferenceName].Value), Convert.ToString(srcField.Value), StringComparison.CurrentCulture) != 0)
                    {
                        // A field is written only when the source changed since the old snapshot
                        // and the target does not already hold the new value, both compared as
                        // strings. Example: old Active, source Resolved, target Active, so it is
                        // written and isChanged is set; a target already at Resolved is left
                        // alone. isChanged is only ever set to true, so the caller supplies its
                        // starting value.
                        isChanged = true;
                        newWorkItem.Properties[srcField.ReferenceName].Value = srcField.Value;
                    }

                    sbLog.Append(string.Format(
                        "'{0}' copied with '{1}",
                        srcField.Name,
                        newWorkItem.Properties[srcField.Name].Value));
                }
                catch (Exception exe)
                {
                    copyFieldSumary.AppendLine("Field Name: " + field + " is not copied in target project work item.");

                    sbLog.Append(string.Format(
                                            "Failed to copy '{0}'",
                                            field));
                    DebugLogger.LogError(exe);
                    DebugLogger.LogError(copyFieldSumary);
                    DebugLogger.LogError(sbLog);
                }
            }

            // The title is rebuilt only when the source title changed since the snapshot and also
            // differs from the target's current title. The target title is compared as it stands,
            // so once a prefix or postfix has been applied it never equals the bare source title.
            if (string.Compare(srcWorkItem.Title, srcOldWorkItem.Title, StringComparison.CurrentCulture) != 0 &&
                string.Compare(srcWorkItem.Title, newWorkItem.Title, StringComparison.CurrentCulture) != 0)
            {
                isChanged = true;
                newWorkItem.PartialOpen();
                string srcWorkItemTitle = srcWorkItem.Title;

                newWorkItem.Title = DecideWorkItemTitle(prefix, postfix, srcWorkItemTitle);
            }

            DebugLogger.LogDebug("BalCommonUtility.CopyWorkItemsFieldsAfterComparison::End");
            return status;
        }

        /// <summary>
        /// Work item title shouldn't exceed 255 character.
        /// </summary>
        /// <param name="prefix">empty of width 5</param>
        /// <param name="postfix">empty or width 5</param>
        /// <param name="title">less than 255 width</param>
        /// <returns>title with length=255</returns>
        public static string DecideWorkItemTitle(string prefix, string postfix, string title)
        {
            // Any exception, such as a null prefix, postfix or title, is logged, and the title as
            // built so far is returned.
            try
            {
                DebugLogger.LogDebug("BalCommonUtility.DecideWorkItemTitle::Start");
                // A title of exactly 255 characters comes back untouched. A longer one fails both
                // checks below and also comes back unchanged.
                if (title.Length.Equals(255))
                {
                    return title;
                }

                if (title.Length < 255)
                {
                    // The limit check counts the prefix but not the joining space, so the result
                    // can reach 255. Example: a 250-character title with a 4-character prefix
                    // gives 4 + 1 + 250 = 255.
                    if ((title.Length + prefix.Length) < 255)
                    {
                        title = string.IsNullOrEmpty(prefix) ? title : string.Format("{0} {1}", prefix, title);
                    }
                }

                if (title.Length < 255)
                {
                    // The postfix is checked against the title that may already carry the prefix,
                    // so when both do not fit, the prefix wins. Example: title 245 plus prefix 5
                    // gives 251; a postfix of 5 gives 256, which is not below 255, so it is
                    // dropped.
                    if ((title.Length + postfix.Length) < 255)
                    {
                        title = string.IsNullOrEmpty(postfix) ? title : string.Format("{0} {1}", title, postfix);
                    }
                }

                DebugLogger.LogDebug("BalCommonUtility.DecideWorkItemTitle::End");
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            return title;
        }

        /// <summary>
        /// Iterates serverelement properties to return references of all html properties.
        /// </summary>
        /// <param name="serverElement">IServerElement object.</param>
        /// <returns>List of html property references.</returns>
        public static List<string> GetServerElementHtmlPropertyReferences(IServerElement serverElement)
        {
            DebugLogger.LogDebug("BalCommonUtility.GetServerElementHtmlPropertyReferences:: Start");
            List<string> htmlReferences = new List<string>();
            StringBuilder sb = new StringBuilder();
            try
            {
                // A null element or null property collection gives an empty list. An exception
                // part-way through keeps the references gathered so far.
                if (serverElement != null && serverElement.Properties != null)
                {
                    for (int i = 0; i < serverElement.Properties.Count; i++)
                    {
                        IServerElementProperty field = serverElement.Properties[i];
                        sb.Append(field.Name + "-" + field.ReferenceName + "-" + field.IsHtml.ToString());
                        sb.AppendLine();
                        // Reference names are collected in property order, one for each property
                        // flagged IsHtml.
                        if (field.IsHtml)
                        {
                            htmlReferences.Add(field.ReferenceName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("BalCommonUtility.GetServerElementHtmlPropertyReferences:: End");
            return htmlReferences;
        }

        /// <summary>
        /// Checks whether email has valid format or not
        /// </summary>
        /// <param name="email">email to check</param>
        /// <returns>Valid email - True, Invalid email - False</returns>
        public static bool IsValidEmail(string email)
        {
            try
            {
                DebugLogger.LogDebug("BalCommonUtility.IsValidEmail::Start");

                // MailAddress throws on a null, empty or malformed string, and the catch turns
                // that into false.
                var addr = new System.Net.Mail.MailAddress(email);

                DebugLogger.LogDebug("BalCommonUtility.IsValidEmail::End");
                // Parsing alone is not enough. Forms such as a display name followed by the
                // address in angle brackets parse, but their Address differs from the input, so
                // only a bare address returns true.
                return addr.Address == email;
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e + email);
                DebugLogger.LogDebug("BalCommonUtility.IsValidEmail::End");
                return false;
            }
        }

        /// <summary>
        /// Checks whether Validation needs to be performed or not
        /// </summary>
        /// <param name="persistenceServer">persistenceServer</param>
        /// <param name="virtualWorkItemDefinition">virtualWorkItemDefinition</param>
        /// <returns>true or false</returns>
        public static bool IsValidationForTestApi(IPersistenceServer persistenceServer, VirtualWorkItemDefinition virtualWorkItemDefinition)
        {
            DebugLogger.LogStart("BalCommonUtility", "IsValidationForTestApi");
            try
            {
                // The single definition is wrapped in a one-item list for the server's list-based
                // validation call. Any exception counts as false.
                List<VirtualWorkItemDefinition> lstVirtualWorkItemDefinition = new List<VirtualWorkItemDefinition>();
                lstVirtualWorkItemDefinition.Add(virtualWorkItemDefinition);
                DebugLogger.LogEnd("BalCommonUtility", "IsValidationForTestApi");
                return persistenceServer.ServerElements.ValidationForTestApi(lstVirtualWorkItemDefinition);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("BalCommonUtility", "IsValidationForTestApi");
                return false;
            }
        }

        /// <summary>
        /// Copy Test bank Test case link with test suite items
        /// </summary>
        /// <param name="persistenceServer">IPersistenceServer object</param>
        /// <param name="workItemIds">Work Item Ids</param>
        /// <param name="workItemRevNumber">Work Item Rev Numbers</param>
        /// <param name="title">Test Suite Project Title</param>
        /// <param name="urlHyperLink">Link</param>
        /// <param name="module">module</param>
        /// <param name="comment">Comment</param>
        /// <returns>Operation Result</returns>
        public static OperationResult AddHyperlinkLinkInWorkItem(IPersistenceServer persistenceServer, List<int> workItemIds, List<int> workItemRevNumber, string title, string urlHyperLink, string module, string comment = "")
        {
            DebugLogger.LogDebug("BalCommonUtility.AddHyperlinkLinkInWorkItem() : START");
            try
            {
                List<Task> lstAggregatedTask = new List<Task>();
                // Ids are split into consecutive batches of 50 in input order. For example, 120
                // ids give batches of 50, 50 and 20, and an empty list gives no batches and
                // returns Success.
                int batchOfElementToGet = 50;
                int totalWorkItemIds = workItemIds.Count();

                List<int[]> workItemIdsBatches = new List<int[]>();
                for (int worKItemIdCounter = 0; worKItemIdCounter < totalWorkItemIds; worKItemIdCounter += batchOfElementToGet)
                {
                    IEnumerable<int> batchOfWorkItemIds = workItemIds.GetRange(worKItemIdCounter, Math.Min(batchOfElementToGet, workItemIds.Count() - worKItemIdCounter));
                    workItemIdsBatches.Add(batchOfWorkItemIds.ToArray());
                }

                foreach (int[] serverElementsToGet in workItemIdsBatches)
                {
                    // Each batch becomes one task that is created here without being started.
                    // CommonUtility.RunTaskPool receives them all with 20 as its second argument,
                    // and the call blocks on Wait until it completes.
                    Task t = new Task(() =>
                    {
                        IServerElementBase[] elements = persistenceServer.ServerElements.Get(serverElementsToGet, true, true, true, null, true, true);

                        // A batch for which the server returns no elements ends its task without
                        // adding links or saving.
                        if (elements == null || elements.Length < 1)
                        {
                            return;
                        }

                        List<IServerElement> newWorkItems = new List<IServerElement>();
                        StringBuilder commentStringBuilder = new StringBuilder();
                        for (int workItemCounter = 0; workItemCounter < elements.Length; workItemCounter++)
                        {
                            IServerElement workItem = (IServerElement)elements[workItemCounter];
                            ILinksCollection links = workItem.Links;

                            // A caller-supplied comment is used as it stands for every item in the
                            // batch.
                            if (!string.IsNullOrEmpty(comment))
                            {
                                commentStringBuilder.Append(comment);
                            }
                            else
                            {
                                // Without a fixed comment, the revision is found by the item's
                                // position in workItemIds and read at that same position in
                                // workItemRevNumber. A missing id, a short revision list, or a
                                // null module or title leaves the comment empty. Example: ids 7
                                // and 9 with revisions 3 and 5 give item 9 the text Version "5".
                                int revisionIndex = workItemIds.IndexOf(workItem.Id);
                                if (workItemRevNumber != null && module != null && title != null && revisionIndex >= 0 && revisionIndex < workItemRevNumber.Count)
                                {
                                    commentStringBuilder.Append("Version \"" + workItemRevNumber[revisionIndex].ToString() + "\" of this work item is a part of " + module + ": \"" + title + "\"");
                                }
                            }

                            links.AddHyperlinkLinkInWorkItem(workItem.Id, urlHyperLink, commentStringBuilder.ToString());

                            // The builder is reused for every item in the batch, so it is cleared
                            // after each link is added.
                            commentStringBuilder.Clear();
                            newWorkItems.Add(workItem);
                        }

                        // All items of the batch are saved in one call once every link has been
                        // added.
                        persistenceServer.ServerElements.BatchSave(newWorkItems, true);
                    });

                    lstAggregatedTask.Add(t);
                }

                CommonUtility.RunTaskPool(lstAggregatedTask, 20).Wait();
                DebugLogger.LogDebug("BalCommonUtility.AddHyperlinkLinkInWorkItem() : END");
                return new OperationResult(OperationStatusTypes.Success);
            }
            catch (Exception exc)
            {
                // Wait wraps task failures in an AggregateException, so the inner exception is
                // logged. Any failure makes the whole call return Failed, and batches that already
                // finished are not undone here.
                DebugLogger.LogDebug(exc.InnerException ?? exc);
                DebugLogger.LogDebug("BalCommonUtility.AddHyperlinkLinkInWorkItem() : END");
                return new OperationResult(OperationStatusTypes.Failed);
            }
        }

        /// <summary>
        /// This method is used to get the link colletions for the server elements.
        /// </summary>
        /// <param name="lstServerElements">List of server element</param>
        /// <param name="fileCreationTime">File creation time</param>
        /// <param name="includeAllLinks">include all links</param>
        /// <param name="mutlipleLinkTypeList">multiple link type list</param>
        /// <param name="checkAdminSettingLinkTypes">to check whether to check link type</param>
        /// <param name="linkedWIIds">List of Work item ids</param>
        /// <returns>Links collection</returns>
        public static async Task<Dictionary<int, List<LinkInfo>>> GetServerElementsLinksInfo(this List<IServerElement> lstServerElements, DateTime fileCreationTime, bool includeAllLinks = false, List<string> mutlipleLinkTypeList = null, bool checkAdminSettingLinkTypes = false, List<int> linkedWIIds = null)
        {
            DebugLogger.LogDebug("BalCommonUtility.GetServerElementsLinksInfo: Start");

            Dictionary<int, List<LinkInfo>> dictionaryLinkInfos = new Dictionary<int, List<LinkInfo>>();

            try
            {
                // The loop looks for the smallest i below 20 with count / i at most 20, then uses
                // count / (count / i) as the batch size, which comes out near i. Example: 100
                // elements give i = 5 and 100 / 5 = 20, so the batch size is 100 / 20 = 5, making
                // 20 batches of 5. With 10 elements, i = 1 and each element forms its own batch.
                int batchOfElementToGet = -1;

                for (int i = 1; i < 20; i++)
                {
                    batchOfElementToGet = lstServerElements.Count / i;
                    if (batchOfElementToGet <= 20)
                    {
                        break;
                    }

                    batchOfElementToGet = -1;
                }

                List<List<IServerElement>> listBatch = new List<List<IServerElement>>();
                // When no i qualifies, as with 1000 elements (1000 / 19 = 52), batches fall back
                // to 20 elements each, giving 50 batches. An empty list divides by zero here, and
                // the catch returns the empty dictionary.
                int totalNoOfElements = batchOfElementToGet == -1 ? 20 : lstServerElements.Count / batchOfElementToGet;
                for (int i = 0; i < lstServerElements.Count; i += totalNoOfElements)
                {
                    listBatch.Add(lstServerElements.GetRange(i, Math.Min(totalNoOfElements, lstServerElements.Count - i)));
                }

                List<Task<Dictionary<int, List<LinkInfo>>>> listOfAggregatedTask = new List<Task<Dictionary<int, List<LinkInfo>>>>();

                foreach (List<IServerElement> lstserverElement in listBatch)
                {
                    // Each batch task is started at once and fills its own dictionary, so no
                    // dictionary is shared between tasks. An id repeated within one batch makes
                    // Add throw and faults that task.
                    Task<Dictionary<int, List<LinkInfo>>> t = new Task<Dictionary<int, List<LinkInfo>>>(() =>
                    {
                        Dictionary<int, List<LinkInfo>> dictTemp = new Dictionary<int, List<LinkInfo>>();

                        foreach (IServerElement workItem in lstserverElement)
                        {
                            List<LinkInfo> linkInformationCollection = GetWorkItemLinkInfoCollection(workItem, fileCreationTime, includeAllLinks, mutlipleLinkTypeList, checkAdminSettingLinkTypes, linkedWIIds);
                            dictTemp.Add(workItem.Id, linkInformationCollection);
                        }

                        return dictTemp;
                    });
                    t.Start();
                    listOfAggregatedTask.Add(t);
                }

                foreach (Task<Dictionary<int, List<LinkInfo>>> aggregatedTask in listOfAggregatedTask)
                {
                    // Tasks are awaited in creation order and merged into a fresh dictionary each
                    // time. A faulted task, or an id repeated across batches in ToDictionary, ends
                    // the loop through the catch, leaving only the results merged so far.
                    var linkInfosByWorkItemId = await aggregatedTask;

                    dictionaryLinkInfos = dictionaryLinkInfos.Concat(linkInfosByWorkItemId).ToDictionary(x => x.Key, x => x.Value);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("BalCommonUtility.GetServerElementsLinksInfo: End");
            return dictionaryLinkInfos;
        }

        /// <summary>
        /// This method is used to get the link colletions for the server element.
        /// </summary>
        /// <param name="workItem">Server element</param>
        /// <param name="fileCreationTime">File creation time</param>
        /// <param name="includeAllLinks">include all links</param>
        /// <param name="mutlipleLinkTypeList">multiple link type list</param>
        /// <param name="checkAdminSettingLinkTypes">to check whether to check link type</param>
        /// <param name="linkedWIIDs">List of Work item ids</param>
        /// <returns>Links collection</returns>
        public static List<LinkInfo> GetWorkItemLinkInfoCollection(IServerElement workItem, DateTime fileCreationTime, bool includeAllLinks = false, List<string> mutlipleLinkTypeList = null, bool checkAdminSettingLinkTypes = false, List<int> linkedWIIDs = null)
        {
            IServerElementLinkCollection elementLinkCollection = null;

            try
            {
                // DateTime.MaxValue requests the item's current links. Any other time reads the
                // item's link history so that links can be judged as of that moment.
                if (fileCreationTime == DateTime.MaxValue)
                {
                    elementLinkCollection = workItem.WorkItemLinks;
                }
                else
                {
                    elementLinkCollection = workItem.WorkItemHisotry;
                }

                // Convert the IWorkItemLink to LinkInfo
                return ConvertWorkItemLinksToLinkInfoCollection(elementLinkCollection, fileCreationTime, includeAllLinks, mutlipleLinkTypeList, checkAdminSettingLinkTypes, linkedWIIDs);
            }
            catch (Exception ex)
            {
                // On failure the error is logged and an empty list is returned rather than null.
                DebugLogger.LogError(ex);
            }

            return new List<LinkInfo>();
        }

        /// <summary>
        /// This method is used to convert the link collection to LinkInfo collection.
        /// </summary>
        /// <param name="linkCollection">element link collection</param>
        /// <param name="fileCreationTime">File creation time</param>
        /// <param name="includeAllLinks">include all links</param>
        /// <param name="mutlipleLinkTypeList">multiple link type list</param>
        /// <param name="checkAdminSettingLinkTypes">to check whether to check link type</param>
        /// <param name="linkedWIIDs">List of Work item ids</param>
        /// <returns>List of Links collection</returns>
        public static List<LinkInfo> ConvertWorkItemLinksToLinkInfoCollection(IServerElementLinkCollection linkCollection, DateTime fileCreationTime, bool includeAllLinks = false, List<string> mutlipleLinkTypeList = null, bool checkAdminSettingLinkTypes = false, List<int> linkedWIIDs = null)
        {
            List<LinkInfo> lstLinkInfoCollection = new List<LinkInfo>();

            IServerElementLink element = null;

            try
            {
                for (int i = 0; i < linkCollection.Count; i++)
                {
                    element = linkCollection[i];

                    if (element != null)
                    {
                        // Only links named child, in any letter case, pass unless includeAllLinks
                        // is set.
                        if (includeAllLinks || element.Name.ToLower().Equals("child"))
                        {
                            #region Loop for the link check

                            int compareCreationDate = 0;
                            // In current-links mode the added-date comparison is computed, but
                            // whether a link is kept depends only on the RemovedBy check below.
                            if (fileCreationTime == DateTime.MaxValue)
                            {
                                compareCreationDate = DateTime.Compare(element.AddedDateUtc, fileCreationTime);
                            }
                            else
                            {
                                compareCreationDate = DateTime.Compare(element.AddedDateUtc, fileCreationTime.AddMinutes(3));
                            }

                            if (fileCreationTime == DateTime.MaxValue)
                            {
                                // In current-links mode a link is kept only when RemovedBy equals
                                // TFS Everyone exactly.
                                if (element.RemovedBy != "TFS Everyone")
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                // In history mode a link is kept when it was added no later than
                                // three minutes after fileCreationTime and removed after
                                // fileCreationTime. Example: file time 10:00 and a link added
                                // 10:02, removed 10:30, is kept; a link added 10:04 is skipped,
                                // and one removed 09:59 is skipped.
                                if (compareCreationDate > 0 || element.RemovedDateUTc <= fileCreationTime)
                                {
                                    continue;
                                }
                            }

                            #endregion

                            LinkInfo linkInfo = new LinkInfo();

                            // The three filters below are mutually exclusive. With
                            // checkAdminSettingLinkTypes, only names in mutlipleLinkTypeList are
                            // kept, and a null or empty list keeps none. Otherwise,
                            // includeAllLinks with a non-empty linkedWIIDs keeps only links to
                            // those ids. In every other case each surviving link is kept.
                            if (checkAdminSettingLinkTypes)
                            {
                                if (mutlipleLinkTypeList != null && mutlipleLinkTypeList.Count > 0)
                                {
                                    if (mutlipleLinkTypeList.Exists(x => x == element.Name))
                                    {
                                        linkInfo.LinkType = element.Name;
                                        linkInfo.RelatedWorkItemId = element.TargetId;
                                        lstLinkInfoCollection.Add(linkInfo);
                                    }
                                }
                            }
                            else if (includeAllLinks && linkedWIIDs != null && linkedWIIDs.Count > 0)
                            {
                                if (linkedWIIDs.Contains(element.TargetId))
                                {
                                    linkInfo.LinkType = element.Name;
                                    linkInfo.RelatedWorkItemId = element.TargetId;
                                    lstLinkInfoCollection.Add(linkInfo);
                                }
                            }
                            else
                            {
                                linkInfo.LinkType = element.Name;
                                linkInfo.RelatedWorkItemId = element.TargetId;
                                lstLinkInfoCollection.Add(linkInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception keeps the links collected up to that point.
                DebugLogger.LogError(ex);
            }

            return lstLinkInfoCollection;
        }

        /// <summary>
        /// Used to Check wether Reporting in aspose is enabled
        /// </summary>
        /// <returns>Reportinf in Aspose is enabled or not</returns>
        public static bool IsReportingWithAspose()
        {
            DebugLogger.LogDebug("BalCommonUtility.IsReportingWithAspose() : Start");
            bool isReportingWithAspose = false;
            try
            {
                // A missing or non-boolean setting leaves the result false. bool.TryParse accepts
                // true and false in any letter case.
                bool.TryParse(ConfigurationManager.AppSettings[CONST_REPORTING_WITH_ASPOSE], out isReportingWithAspose);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }

            DebugLogger.LogDebug("BalCommonUtility.IsReportingWithAspose() : End");
            return isReportingWithAspose;
        }

        /// <summary>
        /// It removes the last slash from the url
        /// </summary>
        /// <param name="inputString">url string</param>
        /// <returns>url string</returns>
        private static string RemoveLastSlash(string inputString)
        {
            DebugLogger.LogDebug("BalCommonUtility.RemoveLastSlash() : Start");
            string returnString = inputString;
            try
            {
                // A null or empty input is returned unchanged.
                if (string.IsNullOrEmpty(returnString) == false && returnString.EndsWith("/"))
                {
                    // Only one trailing slash is removed; for example, a/b// becomes a/b/.
                    returnString = returnString.Substring(0, returnString.Length - 1);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }

            DebugLogger.LogDebug("BalCommonUtility.RemoveLastSlash() : End");
            return returnString;
        }

        /// <summary>
        /// It returns the DMS Service path
        /// </summary>
        /// <returns>DMS Service path</returns>
        public static string GetDMSServicePath()
        {
            DebugLogger.LogDebug("BalCommonUtility.GetDMSServicePath() : Start");
            string returnString = null;
            try
            {
                // A missing setting passes null through RemoveLastSlash, so the method returns
                // null.
                returnString = RemoveLastSlash(ConfigurationManager.AppSettings[CONST_DMS_SERVICE_ADDRESS]);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }

            DebugLogger.LogDebug("BalCommonUtility.GetDMSServicePath() : End");
            return returnString;
        }

        /// <summary>
        /// Method is used to check the feature is enable or not.
        /// </summary>
        /// <param name="collectionName">Collection name.</param>
        /// <param name="collectionId">Collection id</param>
        /// <returns>Returns status is enable or not.</returns>
        public static bool IsEnableConfigureParameter(string collectionName, string collectionId)
        {
            DebugLogger.LogDebug("BalCommonUtility.IsEnableConfigureParameter() : Start");
            bool isEnable = false;
            try
            {
                // Reads the IsEnable entry of the ConfigParamsDefaultField settings for this
                // collection. Anything that does not parse as a boolean gives false.
                bool.TryParse(SettingsHelper.GetGeneralUserSettings("IsEnable", SettingsType.ConfigParamsDefaultField, collectionName, collectionId), out isEnable);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }

            DebugLogger.LogDebug("BalCommonUtility.IsEnableConfigureParameter() : End");
            return isEnable;
        }
    }
}
