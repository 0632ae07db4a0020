/*
 * Builds the report entry for one work item from the values placed in WorkItemComparerParams:
 * header data, the fields its type definition marks visible, its attachments and its links, all
 * taken from the first work item only. A caller creates one instance per item and fills the
 * parameters, at least FirstWorkItem and FirstWorkItemDef, which drives visibility and field
 * types. It then calls ExecuteWorkItemComparisonForReport, which runs the basics, fields,
 * attachments and links builders in that order and wraps their output in an OperationResult. The
 * persistence server is shared by the builders for linked-item lookups and collection settings.
 * Any exception that escapes a builder turns the whole item into a Failed result with no Tag.
 */
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Globalization;

namespace torneTo.BAL
{
    /// <summary>
    /// Handles the comparison logic of work items.
    /// </summary>
    public class WorkItemReportLogic
    {
        /// <summary>
        /// The link builder uses this server for the batch lookup of linked items, and the field
        /// builder uses it to read collection settings. The constructor sets it, and being internal
        /// it can also be read or replaced by other types in the assembly.
        /// </summary>
        internal IPersistenceServer mPersistenceServer = null;

        /// <summary>
        /// Instance of WorkItemComparerParam.
        /// </summary>
        internal WorkItemComparerParam WorkItemComparerParams { get; set; }

        #region Constructor

        /// <summary>
        /// Creates a new instance of WorkItemReportLogic.
        /// </summary>
        /// <param name="persistenceServer">Persistence server</param>
        public WorkItemReportLogic(IPersistenceServer persistenceServer)
        {
            // Link info collections start null, so they must be set before GetLinksForReport runs
            // or it throws.
            mPersistenceServer = persistenceServer;
            // Every report method reads its inputs from this object rather than from arguments, so
            // the caller must fill it between construction and the call to
            // ExecuteWorkItemComparisonForReport.
            WorkItemComparerParams = new WorkItemComparerParam();
            WorkItemComparerParams.IsSummarize = false;
            WorkItemComparerParams.FirstWorkItemLinkInfoCollection = null;
            WorkItemComparerParams.SecondWorkItemLinkInfoCollection = null;
        }

        #endregion

        #region Links comparison results

        /// <summary>
        /// Executes the comparison of links.
        /// </summary>
        /// <returns></returns>
        public LinkComparisonResultCollection GetLinksForReport()
        {
            // Produces one row per non-null link of the first item whose target the server
            // returned. A null link collection throws when the ids are gathered.
            LinkComparisonResultCollection linksCompareResult = new LinkComparisonResultCollection();
            List<LinkInfo> firstWILinks = WorkItemComparerParams.FirstWorkItemLinkInfoCollection;
            // The ids are made distinct first, so each related item is requested once even when
            // several links point at it.
            List<int> ids = GetIdsFromLinks(firstWILinks);
            // Fetches all related items in one batch call instead of one call per link. The flag
            // arguments are passed exactly as they stand.
            IServerElementBase[] linkedWorkItems = mPersistenceServer.ServerElements.Get(ids.ToArray(), true, true, true, null, true, true);

            // Builds an id lookup so each link resolves in constant time instead of scanning the
            // returned array once per link.
            Dictionary<int, WorkItemInfo> linkedWorkItemsHashTable = GetDictionaryWithWorkItemInfosAndIds(linkedWorkItems);

            // The loop walks the original links, not the distinct ids, so repeated links each
            // produce a row. Example: links to 5, 7 and 5 request [5, 7] but yield three rows when
            // both items come back.
            for (int i = 0; i < firstWILinks.Count; i++)
            {
                LinkInfo linkInfo = firstWILinks[i];
                if (linkInfo != null)
                {
                    // Links whose related item the server did not return are skipped.
                    WorkItemInfo workItemInfo;
                    if (!linkedWorkItemsHashTable.TryGetValue(linkInfo.RelatedWorkItemId, out workItemInfo))
                    {
                        continue;
                    }
                    LinkComparisonResult linkCompareResult = new LinkComparisonResult();
                    linkCompareResult.LinkTypeName = linkInfo.LinkType;
                    linkCompareResult.TargetLinkWorkItemId = linkInfo.RelatedWorkItemId;
                    linkCompareResult.TargetLinkWorkItemInfo = workItemInfo;
                    // Only the first item's links are listed here, so no added or removed status
                    // is worked out.
                    linkCompareResult.LinkComparisonStatus = LinkComparisonResultEnum.None;
                    linksCompareResult.Add(linkCompareResult);
                }
            }

            return linksCompareResult;
        }

        /// <summary>
        /// Maps id to a summary of each returned element; entries that are not IServerElement are
        /// dropped and duplicate ids keep the first.
        /// </summary>
        private Dictionary<int, WorkItemInfo> GetDictionaryWithWorkItemInfosAndIds(IServerElementBase[] linkedWorkItems)
        {
            Dictionary<int, WorkItemInfo> workItemsMap = new Dictionary<int, WorkItemInfo>();
            for (int i = 0; i < linkedWorkItems.Length; i++)
            {
                // The "as" cast gives null for elements that are not IServerElement, and the null
                // check then drops them.
                IServerElement workItem = linkedWorkItems[i] as IServerElement;
                if ((workItem != null) && (!workItemsMap.ContainsKey(workItem.Id)))
                {
                    WorkItemInfo workItemInfo = new WorkItemInfo();
                    workItemInfo.WorkItemId = workItem.Id;
                    workItemInfo.WorkItemTitle = workItem.Title;
                    workItemInfo.WorkItemType = workItem.Type;
                    workItemInfo.RevisionNumber = workItem.Revision;
                    workItemInfo.State = workItem.State;
                    workItemsMap.Add(workItem.Id, workItemInfo);
                }
            }

            return workItemsMap;
        }

        /// <summary>
        /// Returns an empty info, not null, when no element has the id, so callers cannot tell
        /// not-found from a found item by the reference alone.
        /// </summary>
        private WorkItemInfo GetWorkItemInfo(int wiID, IList<IServerElement> linkedWorkItems)
        {
            WorkItemInfo targetLinkWorkItemInfo = new WorkItemInfo();
            // Linear scan in which the first element with a matching id wins because of the break,
            // and null entries are skipped.
            for (int j = 0; j < linkedWorkItems.Count; j++)
            {
                IServerElement linkedWorkItem = linkedWorkItems[j];
                if ((linkedWorkItem != null) && (linkedWorkItem.Id == wiID))
                {
                    targetLinkWorkItemInfo.WorkItemId = linkedWorkItem.Id;
                    targetLinkWorkItemInfo.WorkItemTitle = linkedWorkItem.Title;
                    targetLinkWorkItemInfo.WorkItemType = linkedWorkItem.Type;
                    targetLinkWorkItemInfo.RevisionNumber = linkedWorkItem.Revision;
                    targetLinkWorkItemInfo.State = linkedWorkItem.State;
                    break;
                }
            }
            return targetLinkWorkItemInfo;

        }


        /// <summary>
        /// Distinct related ids in first-seen order; Contains makes this quadratic in the link
        /// count. Example: links to 5, 7, 5 give [5, 7].
        /// </summary>
        private List<int> GetIdsFromLinks(List<LinkInfo> firstWILinks)
        {
            List<int> ids = new List<int>();
            for (int i = 0; i < firstWILinks.Count; i++)
            {
                LinkInfo linkInfo = firstWILinks[i];
                if ((linkInfo != null) && (!ids.Contains(linkInfo.RelatedWorkItemId)))
                {
                    ids.Add(linkInfo.RelatedWorkItemId);
                }
            }

            return ids;
        }

        #endregion

        #region Attachments comparison results

        /// <summary>
        /// Executes the comparison of attachments.
        /// </summary>
        /// <returns></returns>
        public AttachmentComparisonResultCollection GetAttachmentsForReport()
        {
            // Lists the first item's attachments only. A null FirstWorkItem or attachment list
            // throws here, and the exception is caught by ExecuteWorkItemComparisonForReport as a
            // Failed result.
            AttachmentComparisonResultCollection attachmentsCompareResultList = new AttachmentComparisonResultCollection();

            IServerElementAttachmentCollection firstWIAttachmentList = (WorkItemComparerParams.FirstWorkItem.Attachments);
            for (int i = 0; i < firstWIAttachmentList.Count; i++)
            {
                IServerElementAttachment s1Attachment = firstWIAttachmentList[i];
                if (s1Attachment != null)
                {
                    AttachmentComparisonResult attachmentCompareResult = new AttachmentComparisonResult();
                    attachmentCompareResult.AttachmentName = s1Attachment.Name;
                    // A null Uri on an attachment throws here and fails the whole item.
                    attachmentCompareResult.AttachmentUri = s1Attachment.Uri.ToString();
                    // The invariant culture keeps the date text the same regardless of the server
                    // locale.
                    attachmentCompareResult.AttachmentDate = s1Attachment.AttachedTimeUtc.ToString(CultureInfo.InvariantCulture);
                    attachmentCompareResult.AttachmentComparisonStatus = AttachmentComparisonResultEnum.None;

                    attachmentsCompareResultList.Add(attachmentCompareResult);
                }
            }

            return attachmentsCompareResultList;
        }


        /// <summary>
        /// Executes the comparison of attachments.
        /// </summary>
        /// <returns></returns>
        public AttachmentComparisonResultCollection CompareAttachmentsForReportWhenNoChange()
        {
            // Builds the same rows as GetAttachmentsForReport: one per non-null attachment of the
            // first item, each with status None.
            AttachmentComparisonResultCollection attachmentsCompareResultList = new AttachmentComparisonResultCollection();
            IServerElementAttachmentCollection firstWIAttachmentList = (WorkItemComparerParams.FirstWorkItem.Attachments);
            for (int i = 0; i < firstWIAttachmentList.Count; i++)
            {
                IServerElementAttachment s1Attachment = firstWIAttachmentList[i];
                if (s1Attachment != null)
                {
                    AttachmentComparisonResult attachmentCompareResult = new AttachmentComparisonResult();
                    attachmentCompareResult.AttachmentName = s1Attachment.Name;
                    attachmentCompareResult.AttachmentUri = s1Attachment.Uri.ToString();
                    attachmentCompareResult.AttachmentDate = s1Attachment.AttachedTimeUtc.ToString(CultureInfo.InvariantCulture);
                    attachmentCompareResult.AttachmentComparisonStatus = AttachmentComparisonResultEnum.None;

                    attachmentsCompareResultList.Add(attachmentCompareResult);
                }
            }

            return attachmentsCompareResultList;
        }

        /// <summary>
        /// Matches by Uri with ==, so it compares references unless the Uri type overloads the
        /// operator; returns -1 when absent.
        /// </summary>
        int FindAttachmentIndex(IServerElementAttachmentCollection attachmentList, IServerElementAttachment attachment)
        {
            int foundIndex = -1;
            for (int i = 0; i < attachmentList.Count; i++)
            {
                if (attachmentList[i].Uri == attachment.Uri)
                {
                    foundIndex = i;
                    break;
                }
            }

            return foundIndex;
        }

        #endregion

        #region Fields comparison results

        /// <summary>
        /// Executes the comparison of fields for reporting.
        /// </summary>
        /// <returns></returns>
        public FieldComparisonResultCollection GetFieldsForReport()
        {
            // Produces one row for each non-null property of the first item that passes two
            // filters: the per-collection show/hide setting and the definition's UI visibility.
            FieldComparisonResultCollection fieldsCompareResult = new FieldComparisonResultCollection();
            IServerElementPropertyCollection fWIFields = WorkItemComparerParams.FirstWorkItem.Properties;
            for (int i = 0; i < fWIFields.Count; i++)
            {
                IServerElementProperty fField = fWIFields[i];
                if (fField != null)
                {
                    // Only named fields go through the show/hide setting check; a field with an
                    // empty name goes straight to the visibility check.
                    if (!string.IsNullOrEmpty(fField.Name))
                    {
                        // The settings lookups run once per field although they do not depend on
                        // the field.
                        var collectionName= mPersistenceServer.ServerSettings.Settings["collectionName"];
                        // "as string" gives null when the setting is missing or is not text, and
                        // that null is passed on to ShowHideField unchanged.
                        var collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                        string showHideString = Utility.ShowHideField(fField.Name, collectionId);
                        // Only the exact lowercase text "false" hides a field; empty or other
                        // values keep it.
                        if (!string.IsNullOrEmpty(showHideString) && showHideString  == "false")
                            continue;
                    }
                    // With no FirstWorkItemDef this returns true, so every field that passes the
                    // show/hide check is listed.
                    bool fieldIsVisibleOnUI = GetFieldIsVisibleOnUI(WorkItemComparerParams.FirstWorkItemDef, fField.ReferenceName);
                    if (fieldIsVisibleOnUI)
                    {
                        FieldComparisonResult fieldCompareResult = new FieldComparisonResult();
                        fieldCompareResult.FieldName = fField.Name;
                        fieldCompareResult.FieldReferenceName = fField.ReferenceName;
                        // Stores the raw Value object without converting it to text.
                        fieldCompareResult.FieldFirstValue = fField.Value;
                        // An empty string results when the definition lacks the field. An
                        // exception from the definition lookup is not caught here and fails the
                        // whole item.
                        fieldCompareResult.FieldType = GetFieldType(WorkItemComparerParams.FirstWorkItemDef, fField.ReferenceName);
                        fieldsCompareResult.Add(fieldCompareResult);
                    }
                }
            }

            return fieldsCompareResult;
        }

        /// <summary>
        /// Reads IsVisibleOnUI from the item type's definition by field reference name. Both the
        /// generic field list and the Description and Steps blocks use it.
        /// </summary>
        bool GetFieldIsVisibleOnUI(IServerElementDefinition workItemDefinition, string fieldReferenceName)
        {
            // Defaults to visible, so a missing definition, unknown field or lookup error shows
            // the field.
            bool isVisibleOnUi = true;

            try
            {
                if (workItemDefinition != null)
                {
                    // The indexer can return null or throw for an unknown reference name; the null
                    // check and the surrounding catch both keep the default of visible.
                    IServerElementPropertyDefinition fieldDefinition = workItemDefinition.FieldDefinitions[fieldReferenceName];
                    if (fieldDefinition != null)
                    {
                        isVisibleOnUi = fieldDefinition.IsVisibleOnUI;
                    }
                }

                if (!isVisibleOnUi)
                {
                    // Only hidden fields are logged, at Debug level, so shown fields add nothing
                    // to the log.
                    Utility.Log(LogLevel.Debug, "BaselinePersistence." + "Field - " + fieldReferenceName + " not visible");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so one bad definition does not stop the report.
                Utility.Log(LogLevel.Error, ex);
            }

            return isVisibleOnUi;
        }

        /// <summary>
        /// Unlike GetFieldIsVisibleOnUI, this has no try block, so a throwing definition lookup
        /// reaches the caller. In GetBasicsForReport that caller's try nulls the field, while in
        /// GetFieldsForReport it fails the item.
        /// </summary>
        string GetFieldType(IServerElementDefinition workItemDefinition, string fieldReferenceName)
        {
            // Empty when the definition or the field is unknown.
            string fieldType = string.Empty;

            if (workItemDefinition != null)
            {
                IServerElementPropertyDefinition fieldDefinition = workItemDefinition.FieldDefinitions[fieldReferenceName];
                if (fieldDefinition != null)
                {
                    // Returns the definition's field type rendered as text.
                    fieldType = fieldDefinition.FieldType.ToString();
                }
            }

            return fieldType;
        }

        /// <summary>
        /// Linear scan that skips null entries; the first match wins because of the break.
        /// </summary>
        int FindFieldIndex(IServerElementPropertyCollection fieldList, IServerElementProperty field)
        {
            int foundIndex = -1;
            for (int i = 0; i < fieldList.Count; i++)
            {
                if (fieldList[i] != null)
                {
                    IServerElementProperty tempField = fieldList[i];
                    // Matches the candidate's name or reference name against the given field's
                    // display name only; returns -1 when nothing matches.
                    if (tempField.Name == field.Name || tempField.ReferenceName == field.Name)
                    {
                        foundIndex = i;
                        break;
                    }
                }
            }

            return foundIndex;
        }

        /// <summary>
        /// Compares values as strings with null treated as empty, so null and "" count as equal.
        /// </summary>
        ComparisonResultEnum DetectingFieldComparisonResult(IServerElementProperty fField, IServerElementProperty sField)
        {
            ComparisonResultEnum compareStatus = ComparisonResultEnum.NotApplicable;
            // Fields are comparable when either their names or their reference names match;
            // otherwise the result is NotApplicable.
            if (fField.Name == sField.Name || fField.ReferenceName == sField.ReferenceName)
            {
                string fFieldValue = string.Empty;
                string sFieldValue = string.Empty;

                if (fField.Value != null)
                {
                    // Both values go through ToString, so a number and its text form compare equal
                    // when they print alike.
                    fFieldValue = fField.Value.ToString();
                }

                if (sField.Value != null)
                {
                    sFieldValue = sField.Value.ToString();
                }

                if (fFieldValue == sFieldValue)
                {
                    compareStatus = ComparisonResultEnum.None;
                    return compareStatus;
                }
                else
                {
                    // Added, Deleted and Updated apply only when both sides are the same item;
                    // different items with differing values give Changed. Example: "" against "x"
                    // on the same id gives Added.
                    if (WorkItemComparerParams.FirstWorkItem.Id == WorkItemComparerParams.SecondWorkItem.Id)
                    {
                        if (!string.IsNullOrEmpty(fFieldValue) && string.IsNullOrEmpty(sFieldValue))
                        {
                            compareStatus = ComparisonResultEnum.Deleted;
                            return compareStatus;
                        }
                        else if ((string.IsNullOrEmpty(fFieldValue)) && (!string.IsNullOrEmpty(sFieldValue)))
                        {
                            compareStatus = ComparisonResultEnum.Added;
                            return compareStatus;
                        }
                        else if ((fFieldValue != sFieldValue))
                        {
                            compareStatus = ComparisonResultEnum.Updated;
                            return compareStatus;
                        }
                    }
                    else
                    {
                        // Unlike the same-id branches, this path does not return early but falls
                        // through to the final return with Changed.
                        compareStatus = ComparisonResultEnum.Changed;
                    }
                }
            }
            else
            {
                compareStatus = ComparisonResultEnum.NotApplicable;
            }

            return compareStatus;
        }

        /// <summary>
        /// Reads OriginalValue of the first field with the reference name, empty when absent; a
        /// null OriginalValue or null entry throws.
        /// </summary>
        string GetFieldValue(IServerElement workItem, string fieldRefName)
        {
            string fieldValue = string.Empty;
            IServerElementPropertyCollection wiFields = (workItem.Properties);

            for (int i = 0; i < wiFields.Count; i++)
            {
                IServerElementProperty tempField = wiFields[i];
                // Uses an exact, case-sensitive string match, and the first property with that
                // reference name wins.
                if (tempField.ReferenceName == fieldRefName)
                {
                    fieldValue = tempField.OriginalValue.ToString();
                    break;
                }
            }

            return fieldValue;
        }

        #endregion

        #region Basics comparison results

        /// <summary>
        /// Method to compare two workitem basic properties with boolean Summarize
        /// </summary>
        /// <returns>WorkItemBasicsComparisonResult Tag</returns>
        internal WorkItemBasicsComparisonResult GetBasicsForReport()
        {
            IServerElement firstWorkItem = WorkItemComparerParams.FirstWorkItem;

            int firstRevisionNumber = firstWorkItem.Revision;
            string fWorkItemTitle = firstWorkItem.Title;

            WorkItemBasicsComparisonResult basicsCompareResult = new WorkItemBasicsComparisonResult();

            // The title row carries only a name and the first value; it has no reference name,
            // type or status.
            FieldComparisonResult FWITitle = new FieldComparisonResult();
            FWITitle.FieldName = "Title";
            FWITitle.FieldFirstValue = fWorkItemTitle;
            
            basicsCompareResult.TitleFieldComparisonResult = FWITitle;

            basicsCompareResult.FirstWorkItemId = firstWorkItem.Id;
            basicsCompareResult.FirstWorkItemRevisionNumber = firstWorkItem.Revision;
            basicsCompareResult.FirstWorkItemCreatedBy = firstWorkItem.CreatedBy;
            // Dates use the invariant culture so the text is the same on every server locale.
            basicsCompareResult.FirstWorkItemCreatedDate = firstWorkItem.CreatedDate.ToString(CultureInfo.InvariantCulture);
            // Read from the property's OriginalValue through GetFieldValue, so the text is empty
            // when the item lacks System.ChangedBy.
            basicsCompareResult.FirstWorkItemChangedBy = GetFieldValue(firstWorkItem, "System.ChangedBy");
            basicsCompareResult.FirstWorkItemChangedDate = firstWorkItem.ChangedDate.ToString(CultureInfo.InvariantCulture);       
            basicsCompareResult.FirstWorkItemType = firstWorkItem.Type;
            // Holds the first item's own revision, the same value as FirstWorkItemRevisionNumber.
            basicsCompareResult.LatestRevisonNumber = firstRevisionNumber;

            // When the comparer item was not found, only the header values above are filled and
            // the description and steps results are left unset.
            if (!WorkItemComparerParams.IsComparerWorkItemNotFound)
            {
                // When summarizing, only changed items get description and steps.
                if (!WorkItemComparerParams.IsSummarize || (WorkItemComparerParams.IsSummarize && WorkItemComparerParams.IsChanged))
                {
                    // Combined with the outer test, this block runs when IsChanged is true, or
                    // when not summarizing and ShowAllWorkItems is true. Example: IsSummarize
                    // false, ShowAllWorkItems false and IsChanged false skip it; IsSummarize true
                    // and IsChanged true run it.
                    if ((WorkItemComparerParams.IsSummarize) || (WorkItemComparerParams.ShowAllWorkItems) || (WorkItemComparerParams.IsChanged))
                    {
                        // Each optional field has its own try so a failure on one leaves the other
                        // intact and just nulls that field.
                        try
                        {
                            // A hidden description is reported as null rather than as an empty
                            // value.
                            bool descriptionIsVisibleOnUI = GetFieldIsVisibleOnUI(WorkItemComparerParams.FirstWorkItemDef, "System.Description");

                            if (descriptionIsVisibleOnUI)
                            {
                                string value = firstWorkItem.Description;
                                FieldComparisonResult fieldCompareResult = new FieldComparisonResult();
                                fieldCompareResult.FieldName = "Description";
                                fieldCompareResult.FieldReferenceName = "System.Description";
                                fieldCompareResult.FieldFirstValue = value;
                                fieldCompareResult.FieldType = GetFieldType(WorkItemComparerParams.FirstWorkItemDef, "System.Description");
                                // Only the first item's description is shown, so the status is
                                // None.
                                fieldCompareResult.FieldComparisonStatus = ComparisonResultEnum.None ;

                                basicsCompareResult.DescriptionFieldComparisonResult = fieldCompareResult;
                            }
                            else
                            {
                                basicsCompareResult.DescriptionFieldComparisonResult = null;
                            }
                            
                        }
                        catch (Exception)
                        {
                            basicsCompareResult.DescriptionFieldComparisonResult = null;
                        }
                        try
                        {
                            // Steps come from the property list because they have no dedicated
                            // accessor; when hidden or absent the result stays null.
                            bool stepsIsVisibleOnUI = GetFieldIsVisibleOnUI(WorkItemComparerParams.FirstWorkItemDef, "Microsoft.VSTS.TCM.Steps");
                            if (stepsIsVisibleOnUI)
                            {
                                IServerElementProperty foundProperty = null;
                                IServerElementPropertyCollection firstWIFields = (firstWorkItem.Properties);
                                // Scans the properties in order and keeps the first one with the
                                // steps reference name. A null entry in the list throws, which the
                                // catch below turns into a null steps result.
                                for (int i = 0; i < firstWIFields.Count; i++)
                                {
                                    IServerElementProperty tempField = firstWIFields[i];
                                    if (tempField.ReferenceName == "Microsoft.VSTS.TCM.Steps")
                                    {
                                        foundProperty = tempField;
                                        break;
                                    }
                                }

                                if (foundProperty != null)
                                {
                                    FieldComparisonResult fieldCompareResult = new FieldComparisonResult();
                                    fieldCompareResult.FieldName = foundProperty.Name;
                                    fieldCompareResult.FieldReferenceName = foundProperty.ReferenceName;
                                    fieldCompareResult.FieldFirstValue = foundProperty.Value;
                                    fieldCompareResult.FieldType = GetFieldType(WorkItemComparerParams.FirstWorkItemDef, foundProperty.ReferenceName);
                                    basicsCompareResult.TestCaseStepsFieldComparisonResult = fieldCompareResult;
                                }
                            }
                            else
                            {
                                basicsCompareResult.TestCaseStepsFieldComparisonResult = null;
                            }
                        }
                        catch (Exception)
                        {
                            basicsCompareResult.TestCaseStepsFieldComparisonResult = null;
                        }
                    }
                }
            }

            return basicsCompareResult;
        }


        #endregion

        #region Legacy Code

        #region Work item comparison results

        /// <summary>
        /// Executes the comparison of work items.
        /// </summary>
        /// <returns></returns>
        internal OperationResult ExecuteWorkItemComparisonForReport()
        {
            OperationResult tmpResult;
            try
            {
                // A null FirstWorkItem throws on the next use, inside the try, so the item comes
                // back as Failed instead of raising.
                IServerElement firstWorkItem = WorkItemComparerParams.FirstWorkItem;

                BaselineWorkItemComparisonResult workItemCompareResult =
                    new BaselineWorkItemComparisonResult();

                // The header fields are copied directly so the result names the item even though
                // the detailed sections are built separately.
                workItemCompareResult.FirstWorkItemId = firstWorkItem.Id;
                workItemCompareResult.FirstRevisionNumber = firstWorkItem.Revision;
                workItemCompareResult.FirstWorkItemTitle = firstWorkItem.Title;
                workItemCompareResult.FirstWorkItemType = firstWorkItem.Type;

                int firstRevisionNumber = firstWorkItem.Revision;

                // The four builders run in sequence and share the same parameters. If any of them
                // throws, the partly built result is discarded rather than returned.
                workItemCompareResult.BasicComparisonResult = GetBasicsForReport();
                workItemCompareResult.FieldComparisonResultList = GetFieldsForReport();
                workItemCompareResult.AttachmentComparisonResultList = GetAttachmentsForReport();
                // The link builder runs last and needs FirstWorkItemLinkInfoCollection, which the
                // constructor leaves null.
                workItemCompareResult.LinkComparisonResultList = GetLinksForReport();
                // The comparison result travels as the Tag, which BaselineReportLogic casts back
                // and adds to its list.
                tmpResult = new OperationResult(OperationStatusTypes.Success, workItemCompareResult);
            }
            catch (Exception ex)
            {
                // On failure the Tag is null and the exception and its message are kept, so
                // BaselineReportLogic skips this item.
                tmpResult = new OperationResult(OperationStatusTypes.Failed, null, ex)
                {
                    Message = ex.Message
                };
            }
            return tmpResult;
        }

        #endregion

        #endregion
    }

}
