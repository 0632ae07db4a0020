/*
 * Compares two snapshots of a work item, first and second, and builds results for their header
 * data, fields, attachments and links. Every public method reads its inputs from the shared
 * WorkItemComparerParams, so the caller must fill in items, definitions, link collections and
 * flags first. ExecuteWorkItemComparisonForReport derives the change status from revision numbers,
 * writes IsChanged and IsComparerWorkItemNotFound back into the params, and only then calls
 * CompareBasicsForReport, which reads those flags. It then picks the full or the no-change
 * variants of the field, attachment and link comparisons. Link comparisons fetch the linked items'
 * details through the project in one batch, and field results are filtered by the definitions'
 * visibility flags.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// Holds one project handle, used to look up linked items, and one mutable parameter object.
    /// The public methods take no arguments and read everything from WorkItemComparerParams, so one
    /// instance can be reused for another pair of items by replacing or refilling the params
    /// between calls.
    /// </summary>
    internal class WorkItemComparer
    {
        /// <summary>
        /// Used only by the link comparisons, which ask it for the details of every work item that
        /// a link points to.
        /// </summary>
        private IWIProject wiProject;

        /// <summary>
        /// Shared input and output state: the two items, their definitions, their link collections
        /// and the display flags go in, while IsChanged and IsComparerWorkItemNotFound are written
        /// by ExecuteWorkItemComparisonForReport and read by CompareBasicsForReport. Assigning a
        /// new object through this setter drops all of that state, including the two flags.
        /// </summary>
        public WorkItemComparerParam WorkItemComparerParams { get; set; }

        public WorkItemComparer(IWIProject wiProject)
        {
            this.wiProject = wiProject;
            // Defaults are summarize off and both link collections null. The link comparisons read
            // Count on these collections with no null check, so both must be assigned before
            // CompareLinks or CompareLinksForReport, and the first before
            // CompareLinksForReportWhenNoChange, or a NullReferenceException is thrown.
            this.WorkItemComparerParams = new WorkItemComparerParam();
            this.WorkItemComparerParams.IsSummarize = false;
            this.WorkItemComparerParams.FirstWorkItemLinkInfoCollection = null;
            this.WorkItemComparerParams.SecondWorkItemLinkInfoCollection = null;
        }

        /// <summary>
        /// Pairs links across the two snapshots by related item id and link type together, ignoring
        /// their position in the lists. A link only in the first list is Deleted, a pair is None,
        /// and a link only in the second list is Added. For example, first [(Parent, 10), (Related,
        /// 11)] and second [(Related, 11), (Child, 12)] give Deleted for 10, None for 11 and Added
        /// for 12. Results list the first-side entries in first-list order, then the leftover
        /// second-side entries.
        /// </summary>
        public ILinkComparisonResultCollection CompareLinks()
        {
            List<ILinkComparisonResult> lcrs = new List<ILinkComparisonResult>();
            // Indices in the second list that were already paired, so the second loop does not
            // report them again as Added. If the first list holds the same link twice,
            // FindLinkIndex returns the same index both times: both copies report None and the
            // index is stored twice, which Contains still handles.
            List<int> iadded = new List<int>();
            ILinkInfoCollection firstWILinks = this.WorkItemComparerParams.FirstWorkItemLinkInfoCollection;            
            ILinkInfoCollection secondWILinks = this.WorkItemComparerParams.SecondWorkItemLinkInfoCollection;

            // All related ids from both sides are fetched in one call, so every dictionary lookup
            // below is expected to hit.
            var relatedIds = GetIdsFromLinks(firstWILinks, secondWILinks);
            // The lookups below use the Dictionary indexer, so an id that GetItems does not return
            // throws KeyNotFoundException and aborts the whole comparison instead of producing a
            // result with missing info.
            var res = wiProject.GetItems(relatedIds.ToArray());

            // Turns the fetched items into an id-keyed map so that each link costs one lookup
            // instead of a scan of the fetched list.
            var workItemInfoAndIdsDictionary = GetDictionaryWithWorkItemInfosAndIds(res);
            for (int i = 0; i < firstWILinks.Count; i++)
            {
                var fLink = firstWILinks[i];
                if (fLink != null)
                {
                    // Looked up before the pairing step because both Deleted branches below need
                    // the first-side target's info.
                    var res1 = workItemInfoAndIdsDictionary[fLink.RelatedWorkItemId]; ;

                    LinkComparisonResult lcr = new LinkComparisonResult();
                    // Returns the index of the first non-null second-side link with the same
                    // related id and link type, or -1 when there is none.
                    int index = this.FindLinkIndex(secondWILinks, fLink);

                    if (index < 0)
                    {
                        lcr.LinkTypeName = fLink.LinkType;
                        lcr.TargetLinkWorkItemId = fLink.RelatedWorkItemId;
                        lcr.TargetLinkWorkItemInfo = res1;
                        lcr.LinkComparisonStatus = LinkComparisonResultEnum.Deleted;
                        lcrs.Add(lcr);
                    }
                    else
                    {
                        var sLink = secondWILinks[index];
                        if (sLink == null)
                        {
                            lcr.LinkTypeName = fLink.LinkType;
                            lcr.TargetLinkWorkItemId = fLink.RelatedWorkItemId;
                            lcr.TargetLinkWorkItemInfo = res1;
                            lcr.LinkComparisonStatus = LinkComparisonResultEnum.Deleted;
                            lcrs.Add(lcr);
                        }
                        else
                        {
                            // A pair requires equal related ids, so this lookup hits the same
                            // dictionary entry as res1. The result is filled from the second link,
                            // which carries the same id and type as the first.
                            var res2 = workItemInfoAndIdsDictionary[sLink.RelatedWorkItemId];
                            lcr.LinkTypeName = sLink.LinkType;
                            lcr.TargetLinkWorkItemId = sLink.RelatedWorkItemId;
                            lcr.TargetLinkWorkItemInfo = res2;
                            lcr.LinkComparisonStatus = LinkComparisonResultEnum.None;

                            iadded.Add(index);
                            // The status was set to None just above, so with summarize on every
                            // paired link is left out and only Deleted and Added links remain in
                            // the result.
                            if (this.WorkItemComparerParams.IsSummarize && lcr.LinkComparisonStatus == LinkComparisonResultEnum.None)
                            {
                                continue;
                            }
                            else
                            {
                                lcrs.Add(lcr);
                            }
                        }
                    }
                }
            }

            // Any non-null second-side link whose index was never paired is reported as Added,
            // with the target info taken from the shared dictionary.
            for (int i = 0; i < secondWILinks.Count; i++)
            {
                if (!iadded.Contains(i))
                {
                    var sLink = secondWILinks[i];
                    if (sLink != null)
                    {
                        var res2 = workItemInfoAndIdsDictionary[sLink.RelatedWorkItemId];

                        LinkComparisonResult lcr = new LinkComparisonResult();
                        lcr.LinkTypeName = sLink.LinkType;
                        lcr.TargetLinkWorkItemId = sLink.RelatedWorkItemId;
                        lcr.TargetLinkWorkItemInfo = res2;
                        lcr.LinkComparisonStatus = LinkComparisonResultEnum.Added;
                        lcrs.Add(lcr);
                    }
                }
            }

            // Wraps the list in the collection type the callers expect. The list may be empty when
            // both sides have no links, or when summarize is on and every link was paired.
            ILinkComparisonResultCollection lcrsc = new LinkComparisonResultCollection(lcrs);

            return lcrsc;
        }


        /// <summary>
        /// Runs the same pairing as CompareLinks, step for step, with the same statuses, ordering
        /// and summarize rule. ExecuteWorkItemComparisonForReport calls it on both the changed and
        /// the unchanged path, so any change to the rules should be made here and in CompareLinks
        /// alike.
        /// </summary>
        public ILinkComparisonResultCollection CompareLinksForReport()
        {
            List<ILinkComparisonResult> lcrs = new List<ILinkComparisonResult>();
            List<int> iadded = new List<int>();
            ILinkInfoCollection firstWILinks = this.WorkItemComparerParams.FirstWorkItemLinkInfoCollection;
            ILinkInfoCollection secondWILinks = this.WorkItemComparerParams.SecondWorkItemLinkInfoCollection;

            // One batch fetch covers the related ids of both snapshots. An id that appears on both
            // sides is requested once because GetIdsFromLinks removes duplicates.
            var relatedIds = GetIdsFromLinks(firstWILinks, secondWILinks);
            var res = wiProject.GetItems(relatedIds.ToArray());

            var workItemInfoAndIdsDictionary = GetDictionaryWithWorkItemInfosAndIds(res);
            for (int i = 0; i < firstWILinks.Count; i++)
            {
                var fLink = firstWILinks[i];
                if (fLink != null)
                {
                    var res1 = workItemInfoAndIdsDictionary[fLink.RelatedWorkItemId]; ;

                    LinkComparisonResult lcr = new LinkComparisonResult();
                    // Position is not compared, so a link that only moved within the list between
                    // snapshots is still paired and reported as None.
                    int index = this.FindLinkIndex(secondWILinks, fLink);

                    if (index < 0)
                    {
                        lcr.LinkTypeName = fLink.LinkType;
                        lcr.TargetLinkWorkItemId = fLink.RelatedWorkItemId;
                        lcr.TargetLinkWorkItemInfo = res1;
                        lcr.LinkComparisonStatus = LinkComparisonResultEnum.Deleted;
                        lcrs.Add(lcr);
                    }
                    else
                    {
                        var sLink = secondWILinks[index];
                        if (sLink == null)
                        {
                            lcr.LinkTypeName = fLink.LinkType;
                            lcr.TargetLinkWorkItemId = fLink.RelatedWorkItemId;
                            lcr.TargetLinkWorkItemInfo = res1;
                            lcr.LinkComparisonStatus = LinkComparisonResultEnum.Deleted;
                            lcrs.Add(lcr);
                        }
                        else
                        {
                            var res2 = workItemInfoAndIdsDictionary[sLink.RelatedWorkItemId];
                            lcr.LinkTypeName = sLink.LinkType;
                            lcr.TargetLinkWorkItemId = sLink.RelatedWorkItemId;
                            lcr.TargetLinkWorkItemInfo = res2;
                            lcr.LinkComparisonStatus = LinkComparisonResultEnum.None;

                            iadded.Add(index);
                            // ExecuteWorkItemComparisonForReport returns before this method when
                            // summarize is on and the item is unchanged, so under summarize this
                            // runs only for changed items and reports just their Deleted and Added
                            // links.
                            if (this.WorkItemComparerParams.IsSummarize && lcr.LinkComparisonStatus == LinkComparisonResultEnum.None)
                            {
                                continue;
                            }
                            else
                            {
                                lcrs.Add(lcr);
                            }
                        }
                    }
                }
            }

            // Reports the links that exist only in the second snapshot. Their index never entered
            // iadded because no first-side link paired with them.
            for (int i = 0; i < secondWILinks.Count; i++)
            {
                if (!iadded.Contains(i))
                {
                    var sLink = secondWILinks[i];
                    if (sLink != null)
                    {
                        var res2 = workItemInfoAndIdsDictionary[sLink.RelatedWorkItemId];

                        LinkComparisonResult lcr = new LinkComparisonResult();
                        lcr.LinkTypeName = sLink.LinkType;
                        lcr.TargetLinkWorkItemId = sLink.RelatedWorkItemId;
                        lcr.TargetLinkWorkItemInfo = res2;
                        lcr.LinkComparisonStatus = LinkComparisonResultEnum.Added;
                        lcrs.Add(lcr);
                    }
                }
            }

            ILinkComparisonResultCollection lcrsc = new LinkComparisonResultCollection(lcrs);

            return lcrsc;
        }

        /// <summary>
        /// Lists every non-null link of the first snapshot with status None and never reads the
        /// second link collection, so only FirstWorkItemLinkInfoCollection has to be set. The
        /// summarize flag is not consulted here.
        /// </summary>
        public ILinkComparisonResultCollection CompareLinksForReportWhenNoChange()
        {
            List<ILinkComparisonResult> lcrs = new List<ILinkComparisonResult>();
            ILinkInfoCollection firstWILinks = this.WorkItemComparerParams.FirstWorkItemLinkInfoCollection;

            // An empty second collection makes GetIdsFromLinks return only the first side's
            // related ids, so the batch fetch asks for nothing beyond what the first snapshot
            // needs.
            var relatedIds = GetIdsFromLinks(firstWILinks, new LinkInfoCollection(new List<ILinkInfo>()));
            var res = wiProject.GetItems(relatedIds.ToArray());

            var workItemInfoAndIdsDictionary = GetDictionaryWithWorkItemInfosAndIds(res);
            for (int i = 0; i < firstWILinks.Count; i++)
            {
                var fLink = firstWILinks[i];
                if (fLink != null)
                {
                    var res1 = workItemInfoAndIdsDictionary[fLink.RelatedWorkItemId];

                    LinkComparisonResult lcr = new LinkComparisonResult();
                    lcr.LinkTypeName = fLink.LinkType;
                    lcr.TargetLinkWorkItemId = fLink.RelatedWorkItemId;
                    lcr.TargetLinkWorkItemInfo = res1;
                    lcr.LinkComparisonStatus = LinkComparisonResultEnum.None;

                    lcrs.Add(lcr);
                }
            }

            ILinkComparisonResultCollection lcrsc = new LinkComparisonResultCollection(lcrs);

            return lcrsc;
        }


        /// <summary>
        /// Builds an id-to-info map, copying id, title, type, revision and state from each fetched
        /// item. Null entries are skipped, and for a repeated id the first occurrence wins. For
        /// example [A(id 5), null, B(id 5)] gives {5: A}. An empty input gives an empty map.
        /// </summary>
        private Dictionary<int, WorkItemInfo> GetDictionaryWithWorkItemInfosAndIds(IList<IWorkItem> linkedWorkItems)
        {
            Dictionary<int, WorkItemInfo> result = new Dictionary<int, WorkItemInfo>();

            for (int i = 0; i < linkedWorkItems.Count; i++)
            {
                var wi = linkedWorkItems[i];
                if(wi != null)
                {
                    if(!result.ContainsKey(wi.Id))
                    {
                        WorkItemInfo info = new WorkItemInfo();
                        info.WorkItemId = wi.Id;
                        info.WorkItemTitle = wi.Title;
                        info.WorkItemType = wi.Type;
                        info.RevisionNumber = wi.Revision;
                        info.State = wi.State;
                        result.Add(wi.Id, info);
                    }
                }
            }

            return result;
        }

        private IWorkItemInfo GetWorkItemInfo(int wiID, IList<IWorkItem> linkedWorkItems)
        {
            WorkItemInfo result = new WorkItemInfo();

            for (int i = 0; i < linkedWorkItems.Count; i++)
            {
                var wi = linkedWorkItems[i];
                if(wi != null)
                {
                    if(wi.Id == wiID)
                    {
                        result.WorkItemId = wi.Id;
                        result.WorkItemTitle = wi.Title;
                        result.WorkItemType = wi.Type;
                        result.RevisionNumber = wi.Revision;
                        result.State = wi.State;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Collects the distinct related item ids of both collections: first-side ids in list
        /// order, then any new second-side ids. Null links are skipped. For example, first [10, 11]
        /// and second [11, 12] give [10, 11, 12]. The List.Contains check is a linear scan, so the
        /// cost grows with the square of the link count.
        /// </summary>
        private List<int> GetIdsFromLinks(ILinkInfoCollection firstWILinks, ILinkInfoCollection secondWILinks)
        {
            List<int> lcrs = new List<int>();

            for (int i = 0; i < firstWILinks.Count; i++)
            {
                var fLink = firstWILinks[i];
                if (fLink != null)
                {
                    if (!lcrs.Contains(fLink.RelatedWorkItemId))
                    {
                        lcrs.Add(fLink.RelatedWorkItemId);
                    }
                }
            }

            for (int i = 0; i < secondWILinks.Count; i++)
            {
                var secondLink = secondWILinks[i];
                if (secondLink != null)
                {
                    if (!lcrs.Contains(secondLink.RelatedWorkItemId))
                    {
                        lcrs.Add(secondLink.RelatedWorkItemId);
                    }
                }
            }

            return lcrs;
        }

        /// <summary>
        /// A linear search that returns the index of the first match or -1. The link argument is
        /// dereferenced without a check, and every caller passes a link it has already checked for
        /// null.
        /// </summary>
        private int FindLinkIndex(ILinkInfoCollection linkList, ILinkInfo link)
        {
            int i = -1;

            for (int j = 0; j < linkList.Count; j++)
            {
                var temp = linkList[j];
                if (temp != null)
                {
                    if (temp.RelatedWorkItemId == link.RelatedWorkItemId && temp.LinkType == link.LinkType)
                    {
                        i = j;
                        break;
                    }
                }
            }

            return i;
        }

        public IAttachmentComparisonResultCollection CompareAttachments()
        {
            List<IAttachmentComparisonResult> acrs = new List<IAttachmentComparisonResult>();
            IAttachmentComparisonResultCollection acrsc = new AttachmentComparisonResultCollection(acrs);

            return acrsc;
        }

        public IAttachmentComparisonResultCollection CompareAttachmentsForReport()
        {
            List<IAttachmentComparisonResult> acrs = new List<IAttachmentComparisonResult>();
            IAttachmentComparisonResultCollection acrsc = new AttachmentComparisonResultCollection(acrs);

            return acrsc;
        }

        /// <summary>
        /// Lists each non-null attachment of the first work item with its name, URI and attach
        /// time, all with status None. The second item is never read, so this fits the path where
        /// both revisions are equal.
        /// </summary>
        public IAttachmentComparisonResultCollection CompareAttachmentsForReportWhenNoChange()
        {
            List<IAttachmentComparisonResult> acrs = new List<IAttachmentComparisonResult>();

            IAttachmentCollection firstWIAttachments = this.WorkItemComparerParams.FirstWorkItem.Attachments;

            for (int i = 0; i < firstWIAttachments.Count; i++)
            {
                var fAttch = firstWIAttachments[i];
                if (fAttch != null)
                {
                    AttachmentComparisonResult acr = new AttachmentComparisonResult();
                    acr.AttachmentName = fAttch.Name;
                    acr.AttachmentUri = fAttch.Uri;
                    acr.AttachmentDate = fAttch.AttachedTimeUtc;
                    acr.AttachmentComparisonStatus = AttachmentComparisonResultEnum.None;
                    acrs.Add(acr);
                }
            }

            IAttachmentComparisonResultCollection acrsc = new AttachmentComparisonResultCollection(acrs);

            return acrsc;
        }

        private int FindAttachmentIndex(IServerElementAttachmentCollection attachmentList, IServerElementAttachment attachment)
        {
            int i = -1;

            for (int j = 0; j < attachmentList.Count; j++)
            {
                if (attachmentList[j].Uri == attachment.Uri)
                {
                    i = j;
                    break;
                }
            }

            return i;
        }

        /// <summary>
        /// Walks the first item's fields that are visible on the UI and pairs each one with a
        /// second-side field through FindFieldIndex, taking the status from
        /// DetectingFieldComparisonResult. An unpaired first-side field is reported as Added, as is
        /// any visible second-side field that was never paired. With summarize on, Added and None
        /// entries are dropped, so only Changed, Removed and Deleted are kept.
        /// </summary>
        public IFieldComparisonResultCollection CompareFields()
        {
            List<IFieldComparisonResult> fcrs = new List<IFieldComparisonResult>();
           
            // Holds the second-list indices that paired with a first-side field, so the second
            // loop skips them.
            List<int> iadded = new List<int>();
            IFieldCollection firstWIFields = this.WorkItemComparerParams.FirstWorkItem.Fields;
            IFieldCollection secondWIFields = this.WorkItemComparerParams.SecondWorkItem.Fields;

            for (int i = 0; i < firstWIFields.Count; i++)
            {
                var fField = firstWIFields[i];
                if (fField != null)
                {
                    // Visibility is taken from the first item's definition. A missing definition
                    // or a field that is not defined there counts as visible, so such fields are
                    // still compared.
                    if (GetFieldIsVisibleOnUI(this.WorkItemComparerParams.FirstWorkItemDef, fField.ReferenceName))
                    {
                        FieldComparisonResult fcr = new FieldComparisonResult();
                        fcr.FieldName = fField.Name;
                        fcr.FieldReferenceName = fField.ReferenceName;
                        fcr.FieldFirstValue = fField.Value;
                        // Empty string when the first definition or its entry for this field is
                        // missing.
                        fcr.FieldType = this.GetFieldType(this.WorkItemComparerParams.FirstWorkItemDef, fField.ReferenceName);

                        // Pairing is by display name, or by a second-side reference name equal to
                        // this field's display name. The first hit is used.
                        int index = this.FindFieldIndex(secondWIFields, fField);

                        if (index < 0)
                        {
                            fcr.FieldComparisonStatus = ComparisonResultEnum.Added;
                            // The status was just set to Added, so under summarize this field is
                            // always dropped.
                            if (this.WorkItemComparerParams.IsSummarize && (fcr.FieldComparisonStatus == ComparisonResultEnum.Added
                                || fcr.FieldComparisonStatus == ComparisonResultEnum.None))
                            {
                                continue;
                            }
                            else
                            {
                                fcrs.Add(fcr);
                            }
                        }
                        else
                        {
                            var sField = secondWIFields[index];
                            if (sField == null)
                            {
                                fcr.FieldComparisonStatus = ComparisonResultEnum.Added;
                                if (this.WorkItemComparerParams.IsSummarize && (fcr.FieldComparisonStatus == ComparisonResultEnum.Added
                                    || fcr.FieldComparisonStatus == ComparisonResultEnum.None))
                                {
                                    continue;
                                }
                                else
                                {
                                    fcrs.Add(fcr);
                                }
                            }
                            else
                            {
                                fcr.FieldSecondValue = sField.Value;
                                // Both values are recorded before the status is worked out, so a
                                // report can show old and new values side by side.
                                fcr.FieldComparisonStatus = this.DetectingFieldComparisonResult(fField, sField);

                                // Marked as paired even when summarize drops the result below, so
                                // the field cannot come back as Added in the second loop.
                                iadded.Add(index);

                                if (this.WorkItemComparerParams.IsSummarize && (fcr.FieldComparisonStatus == ComparisonResultEnum.Added
                                    || fcr.FieldComparisonStatus == ComparisonResultEnum.None))
                                {
                                    continue;
                                }
                                else
                                {
                                    fcrs.Add(fcr);
                                }
                            }
                        }
                    }
                }
            }

            // Reports the visible second-side fields that no first-side field paired with. Their
            // visibility is judged by the second item's definition, and FieldFirstValue is left
            // unset.
            for (int i = 0; i < secondWIFields.Count; i++)
            {
                if (!iadded.Contains(i))
                {
                    var sField = secondWIFields[i];
                    if (sField != null)
                    {
                        if (GetFieldIsVisibleOnUI(this.WorkItemComparerParams.SecondWorkItemDef, sField.ReferenceName))
                        {
                            FieldComparisonResult fcr = new FieldComparisonResult();
                            fcr.FieldName = sField.Name;
                            fcr.FieldReferenceName = sField.ReferenceName;
                            fcr.FieldType = this.GetFieldType(this.WorkItemComparerParams.SecondWorkItemDef, sField.ReferenceName);
                            fcr.FieldSecondValue = sField.Value;
                            fcr.FieldComparisonStatus = ComparisonResultEnum.Added;
                            if (this.WorkItemComparerParams.IsSummarize && (fcr.FieldComparisonStatus == ComparisonResultEnum.Added
                                    || fcr.FieldComparisonStatus == ComparisonResultEnum.None))
                            {
                                continue;
                            }
                            else
                            {
                                fcrs.Add(fcr);
                            }
                        }
                    }
                }
            }
            IFieldComparisonResultCollection fcrsc = new FieldComparisonResultCollection(fcrs);

            return fcrsc;
        }

        /// <summary>
        /// Same pairing, statuses and summarize filtering as CompareFields.
        /// ExecuteWorkItemComparisonForReport calls it when the revisions differ, so changes to the
        /// field rules belong in both methods.
        /// </summary>
        public IFieldComparisonResultCollection CompareFieldsForReport()
        {
            List<IFieldComparisonResult> fcrs = new List<IFieldComparisonResult>();

            List<int> iadded = new List<int>();
            // Both items are dereferenced here, so SecondWorkItem must be non-null.
            // ExecuteWorkItemComparisonForReport ensures this by replacing a missing second item
            // with the first one.
            IFieldCollection firstWIFields = this.WorkItemComparerParams.FirstWorkItem.Fields;
            IFieldCollection secondWIFields = this.WorkItemComparerParams.SecondWorkItem.Fields;

            for (int i = 0; i < firstWIFields.Count; i++)
            {
                var fField = firstWIFields[i];
                if (fField != null)
                {
                    // Hidden fields are skipped before any result is built, so they appear neither
                    // as paired nor as Added.
                    if (GetFieldIsVisibleOnUI(this.WorkItemComparerParams.FirstWorkItemDef, fField.ReferenceName))
                    {
                        FieldComparisonResult fcr = new FieldComparisonResult();
                        fcr.FieldName = fField.Name;
                        fcr.FieldReferenceName = fField.ReferenceName;
                        fcr.FieldFirstValue = fField.Value;
                        fcr.FieldType = this.GetFieldType(this.WorkItemComparerParams.FirstWorkItemDef, fField.ReferenceName);

                        int index = this.FindFieldIndex(secondWIFields, fField);

                        if (index < 0)
                        {
                            fcr.FieldComparisonStatus = ComparisonResultEnum.Added;
                            if (this.WorkItemComparerParams.IsSummarize && (fcr.FieldComparisonStatus == ComparisonResultEnum.Added
                                || fcr.FieldComparisonStatus == ComparisonResultEnum.None))
                            {
                                continue;
                            }
                            else
                            {
                                fcrs.Add(fcr);
                            }
                        }
                        else
                        {
                            var sField = secondWIFields[index];
                            if (sField == null)
                            {
                                fcr.FieldComparisonStatus = ComparisonResultEnum.Added;
                                if (this.WorkItemComparerParams.IsSummarize && (fcr.FieldComparisonStatus == ComparisonResultEnum.Added
                                    || fcr.FieldComparisonStatus == ComparisonResultEnum.None))
                                {
                                    continue;
                                }
                                else
                                {
                                    fcrs.Add(fcr);
                                }
                            }
                            else
                            {
                                fcr.FieldSecondValue = sField.Value;
                                fcr.FieldComparisonStatus = this.DetectingFieldComparisonResult(fField, sField);

                                iadded.Add(index);

                                if (this.WorkItemComparerParams.IsSummarize && (fcr.FieldComparisonStatus == ComparisonResultEnum.Added
                                    || fcr.FieldComparisonStatus == ComparisonResultEnum.None))
                                {
                                    continue;
                                }
                                else
                                {
                                    fcrs.Add(fcr);
                                }
                            }
                        }
                    }
                }
            }

            // Any visible second-side field left unpaired counts as Added, which under summarize
            // is always dropped.
            for (int i = 0; i < secondWIFields.Count; i++)
            {
                if (!iadded.Contains(i))
                {
                    var sField = secondWIFields[i];
                    if (sField != null)
                    {
                        if (GetFieldIsVisibleOnUI(this.WorkItemComparerParams.SecondWorkItemDef, sField.ReferenceName))
                        {
                            FieldComparisonResult fcr = new FieldComparisonResult();
                            fcr.FieldName = sField.Name;
                            fcr.FieldReferenceName = sField.ReferenceName;
                            fcr.FieldType = this.GetFieldType(this.WorkItemComparerParams.SecondWorkItemDef, sField.ReferenceName);
                            fcr.FieldSecondValue = sField.Value;
                            fcr.FieldComparisonStatus = ComparisonResultEnum.Added;
                            if (this.WorkItemComparerParams.IsSummarize && (fcr.FieldComparisonStatus == ComparisonResultEnum.Added
                                    || fcr.FieldComparisonStatus == ComparisonResultEnum.None))
                            {
                                continue;
                            }
                            else
                            {
                                fcrs.Add(fcr);
                            }
                        }
                    }
                }
            }
            IFieldComparisonResultCollection fcrsc = new FieldComparisonResultCollection(fcrs);

            return fcrsc;
        }

        /// <summary>
        /// Lists the first item's visible fields with the same value on both sides and status None,
        /// and never reads the second item. This fits the equal-revision path, where both snapshots
        /// are taken to hold the same values.
        /// </summary>
        public IFieldComparisonResultCollection CompareFieldsForReportWhenNoChange()
        {
            List<IFieldComparisonResult> fcrs = new List<IFieldComparisonResult>();

            IFieldCollection firstWIFields = this.WorkItemComparerParams.FirstWorkItem.Fields;

            for (int i = 0; i < firstWIFields.Count; i++)
            {
                var fField = firstWIFields[i];
                if (fField != null)
                {
                    if (GetFieldIsVisibleOnUI(this.WorkItemComparerParams.FirstWorkItemDef, fField.ReferenceName))
                    {
                        FieldComparisonResult fcr = new FieldComparisonResult();
                        fcr.FieldName = fField.Name;
                        fcr.FieldReferenceName = fField.ReferenceName;
                        fcr.FieldFirstValue = fField.Value;
                        fcr.FieldType = this.GetFieldType(this.WorkItemComparerParams.FirstWorkItemDef, fField.ReferenceName);

                        fcr.FieldComparisonStatus = ComparisonResultEnum.None;
                        fcr.FieldSecondValue = fField.Value;
                        fcrs.Add(fcr);
                    }
                }
            }
            IFieldComparisonResultCollection fcrsc = new FieldComparisonResultCollection(fcrs);

            return fcrsc;
        }

        /// <summary>
        /// Returns true by default and false only when the definition has an entry for the
        /// reference name whose IsVisibleOnUI is false. A hidden field is logged at debug level. An
        /// exception raised while reading the definition is logged at error level and leaves the
        /// default true, so a failed lookup keeps the field in the comparison.
        /// </summary>
        private bool GetFieldIsVisibleOnUI(IWorkItemDefinition workItemDefinition, String fieldReferenceName)
        {
            bool isVisible = true;

            try
            {
                if (workItemDefinition != null)
                {
                    var fieldDef = workItemDefinition.FieldDefinitions[fieldReferenceName];
                    if (fieldDef != null)
                    {
                        isVisible = fieldDef.IsVisibleOnUI;
                    }
                }

                if (!isVisible)
                {
                    PersistenceUtility.Log(LogLevel.Debug, "BaselinePersistence.Field - " + fieldReferenceName + " not visible");
                }
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }

            return isVisible;
        }

        /// <summary>
        /// Returns the field definition's type as text, or an empty string when the definition or
        /// the field entry is missing. There is no try/catch here, so an exception from the lookup
        /// propagates to the caller.
        /// </summary>
        string GetFieldType(IWorkItemDefinition workItemDefinition, String fieldReferenceName)
        {
            string type = string.Empty;

            if (workItemDefinition != null)
            {
                var fieldDef = workItemDefinition.FieldDefinitions[fieldReferenceName];
                if(fieldDef != null)
                {
                    type = fieldDef.FieldType.ToString();
                }
            }

            return type;
        }

        /// <summary>
        /// Returns the index of the first non-null entry whose Name equals the given field's Name,
        /// or whose ReferenceName equals the given field's Name, and -1 when none matches.
        /// </summary>
        private int FindFieldIndex(IFieldCollection fieldList, IField field)
        {
            int i = -1;

            for (int j = 0; j < fieldList.Count; j++)
            {
                if (fieldList[j] != null)
                {
                    IField fField = fieldList[j];
                    if (fField.Name == field.Name || fField.ReferenceName == field.Name)
                    {
                        i = j;
                        break;
                    }
                }
            }

            return i;
        }

        /// <summary>
        /// Compares two field values as strings, with null treated as an empty string. For example,
        /// null against an empty string gives None, and the number 5 against the text "5" also
        /// gives None because both become "5". When neither the names nor the reference names
        /// match, the result is Added.
        /// </summary>
        private ComparisonResultEnum DetectingFieldComparisonResult(IField fField, IField sField)
        {
            // Added is both the starting value and the result when the two fields do not
            // correspond by name or reference name.
            ComparisonResultEnum ce = ComparisonResultEnum.Added;
            if (fField.Name == sField.Name || fField.ReferenceName == sField.ReferenceName)
            {
                //Convert it to string as title name can be of int
                string fVal = string.Empty;
                if (fField.Value != null)
                {
                    fVal = fField.Value.ToString();
                }
                //Convert it to string as title name can be of int
                string sVal = string.Empty;
                if (sField.Value != null)
                {
                    sVal = sField.Value.ToString();
                }

                if (fVal == sVal)
                {
                    ce = ComparisonResultEnum.None;
                }
                else
                {
                    // Empty and non-empty values are only told apart when both snapshots hold the
                    // same item id; comparing values of two different items reports
                    // Deleted for any difference.
                    if (this.WorkItemComparerParams.FirstWorkItem.Id == this.WorkItemComparerParams.SecondWorkItem.Id)
                    {
                        // A value that becomes empty is Removed, one that appears from
                        // empty is Added, and any other difference is Changed. For
                        // example, "5" to "" gives Removed and "" to "5" gives
                        // Added.
                        if (!string.IsNullOrEmpty(fVal) && string.IsNullOrEmpty(sVal))
                        {
                            ce = ComparisonResultEnum.Removed;
                        }
                        else if (string.IsNullOrEmpty(fVal) && !string.IsNullOrEmpty(sVal))
                        {
                            ce = ComparisonResultEnum.Added;
                        }
                        else if (fVal != sVal)
                        {
                            ce = ComparisonResultEnum.Changed;
                        }
                    }
                    else
                    {
                        ce = ComparisonResultEnum.Deleted;
                    }
                }
            }
            else
            {
                ce = ComparisonResultEnum.Added;
            }
            return ce;
        }

    /// <summary>
    /// Builds the header comparison for a pair of items: title status, ids, revisions, creators,
    /// invariant-formatted dates, ChangedBy values and types. It then compares the description when
    /// it is visible, and the test-case steps field when that field is visible in the first item
    /// and present in both. Unlike CompareBasicsForReport it has no early exits and ignores the
    /// summarize and change flags.
    /// </summary>
    internal IWorkItemBasicsComparisonResult CompareBasics()
        {
            var firstWI=this.WorkItemComparerParams.FirstWorkItem;
            var secondWI = this.WorkItemComparerParams.SecondWorkItem;
            var firstWITitle = firstWI.Title;
            var secondWITitle = secondWI.Title;

            WorkItemBasicsComparisonResult wiBasicsComparisonResult = new WorkItemBasicsComparisonResult();

            FieldComparisonResult titleFieldComparisonResult = new FieldComparisonResult();
            titleFieldComparisonResult.FieldName = "Title";
            titleFieldComparisonResult.FieldFirstValue = firstWITitle;
            titleFieldComparisonResult.FieldSecondValue = secondWITitle;
            // Only None or Changed are possible for the title. A title that goes from empty to
            // non-empty is reported as Changed, not Added.
            if (firstWITitle == secondWITitle)
            {
                titleFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.None;
            }
            else
            {
                titleFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.Changed;
            }
            wiBasicsComparisonResult.TitleFieldComparisonResult = titleFieldComparisonResult;
            wiBasicsComparisonResult.FirstWorkItemId = firstWI.Id;
            wiBasicsComparisonResult.FirstWorkItemRevisionNumber = firstWI.Revision;
            wiBasicsComparisonResult.FirstWorkItemCreatedBy = firstWI.CreatedBy;
            // Formatted with the invariant culture, so the text does not depend on the server's
            // regional settings.
            wiBasicsComparisonResult.FirstWorkItemCreatedDate = firstWI.CreatedDate.ToString(CultureInfo.InvariantCulture);
            // ChangedBy is read from the field's OriginalValue through GetFieldValue, and is an
            // empty string when the item has no such field.
            wiBasicsComparisonResult.FirstWorkItemChangedBy = this.GetFieldValue(firstWI, "System.ChangedBy");
            wiBasicsComparisonResult.FirstWorkItemChangedDate = firstWI.ChangedDate.ToString(CultureInfo.InvariantCulture);

            wiBasicsComparisonResult.SecondWorkItemId = secondWI.Id;
            wiBasicsComparisonResult.SecondWorkItemRevisionNumber = secondWI.Revision;
            wiBasicsComparisonResult.SecondWorkItemCreatedBy = secondWI.CreatedBy;
            wiBasicsComparisonResult.SecondWorkItemCreatedDate = secondWI.CreatedDate.ToString(CultureInfo.InvariantCulture);
            wiBasicsComparisonResult.SecondWorkItemChangedBy = this.GetFieldValue(secondWI, "System.ChangedBy");
            wiBasicsComparisonResult.SecondWorkItemChangedDate = secondWI.ChangedDate.ToString(CultureInfo.InvariantCulture);

            wiBasicsComparisonResult.FirstWorkItemType = firstWI.Type;
            wiBasicsComparisonResult.SecondWorkItemType = secondWI.Type;

            var firstWIDescription = firstWI.Description;
            var secondWIDescription = secondWI.Description;
            // Any exception from the visibility check, the type lookup or the comparison leaves
            // the description result null instead of failing the whole basics comparison.
            try
            {
                if (GetFieldIsVisibleOnUI(this.WorkItemComparerParams.FirstWorkItemDef, "System.Description"))
                {
                    FieldComparisonResult descriptionFieldComparisonResult = new FieldComparisonResult();
                    descriptionFieldComparisonResult.FieldName = "Description";
                    descriptionFieldComparisonResult.FieldReferenceName = "System.Description";
                    descriptionFieldComparisonResult.FieldFirstValue = firstWIDescription;
                    descriptionFieldComparisonResult.FieldSecondValue = secondWIDescription;
                    descriptionFieldComparisonResult.FieldType = GetFieldType(this.WorkItemComparerParams.FirstWorkItemDef, "System.Description");
                    // Only None or Changed here as well, so a description that appears or
                    // disappears is reported as Changed.
                    if (firstWIDescription == secondWIDescription)
                    {
                        descriptionFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.None;
                    }
                    else
                    {
                        descriptionFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.Changed;
                    }
                    wiBasicsComparisonResult.DescriptionFieldComparisonResult = descriptionFieldComparisonResult;
                }
                else
                {
                    wiBasicsComparisonResult.DescriptionFieldComparisonResult = null;
                }
            }
            catch (Exception)
            {
                wiBasicsComparisonResult.DescriptionFieldComparisonResult = null;
            }
            

            #region Step comparison of TCM
            // Searches the first item for the steps field. If it is found but hidden by the first
            // definition, the loop stops with firstWIStepField still null, which skips the steps
            // comparison entirely.
            IField firstWIStepField = null, secondWIStepField = null;
            IFieldCollection fCOllection = firstWI.Fields;
            for (int i = 0; i < fCOllection.Count; i++)
            {
                IField tcmStepField = fCOllection[i];
                if (tcmStepField.ReferenceName == "Microsoft.VSTS.TCM.Steps")
                {
                    if (GetFieldIsVisibleOnUI(this.WorkItemComparerParams.FirstWorkItemDef, tcmStepField.ReferenceName))
                    {
                        firstWIStepField = tcmStepField;
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            IFieldCollection sFCOllection = secondWI.Fields;

            // The second item is searched only when the first one has a visible steps field,
            // because a one-sided field yields no result.
            if (firstWIStepField != null)
            {
                for (int i = 0; i < sFCOllection.Count; i++)
                {
                    IField tcmStepField = sFCOllection[i];
                    if (tcmStepField.ReferenceName == "Microsoft.VSTS.TCM.Steps")
                    {
                        secondWIStepField = tcmStepField;
                        break;
                    }
                }
            }

            if (firstWIStepField != null && secondWIStepField != null)
            {
                // Goes through the general value rules, so steps from two different item ids that
                // differ in any way come out as Deleted, not Changed.
                ComparisonResultEnum fs = this.DetectingFieldComparisonResult(firstWIStepField, secondWIStepField);

                FieldComparisonResult stepFieldComparisonResult = new FieldComparisonResult();
                stepFieldComparisonResult.FieldName = firstWIStepField.Name;
                stepFieldComparisonResult.FieldReferenceName = firstWIStepField.ReferenceName;
                stepFieldComparisonResult.FieldFirstValue = firstWIStepField.Value;
                stepFieldComparisonResult.FieldType = GetFieldType(this.WorkItemComparerParams.FirstWorkItemDef, firstWIStepField.ReferenceName);
                stepFieldComparisonResult.FieldSecondValue = secondWIStepField.Value;
                stepFieldComparisonResult.FieldComparisonStatus = fs;

                wiBasicsComparisonResult.TestCaseStepsFieldComparisonResult = stepFieldComparisonResult;
            }
            else
            {
                // Null when either snapshot lacks the steps field or when it is hidden in the
                // first definition.
                wiBasicsComparisonResult.TestCaseStepsFieldComparisonResult = null;
            }
            #endregion

            return wiBasicsComparisonResult;
        }

        /// <summary>
        /// Returns the text of OriginalValue for the first field with the given reference name, or
        /// an empty string when there is no such field. The loop stops at the first match.
        /// </summary>
        private string GetFieldValue(IWorkItem workItem, string fieldRefName)
        {
            string fieldValue = string.Empty;
            IFieldCollection fCOllection = workItem.Fields;
            for (int i = 0; i < fCOllection.Count; i++)
            {
                IField field = fCOllection[i];
                if (field.ReferenceName == fieldRefName)
                {
                    fieldValue = field.OriginalValue.ToString();
                    break;
                }
            }

            return fieldValue;
        }

        /// <summary>
        /// Fills the same header data as CompareBasics and adds LatestRevisonNumber, taken from the
        /// first item's revision. It relies on IsComparerWorkItemNotFound and IsChanged, which
        /// ExecuteWorkItemComparisonForReport sets before calling it. In three cases it returns the
        /// header only, with no description or steps results: the item was not found; summarize is
        /// on and the item is unchanged; or summarize is off, ShowAllWorkItems is off and the item
        /// is unchanged.
        /// </summary>
        internal IWorkItemBasicsComparisonResult CompareBasicsForReport()
        {
            WorkItemBasicsComparisonResult wiBasicsComparisonResult = new WorkItemBasicsComparisonResult();

            var firstWI = this.WorkItemComparerParams.FirstWorkItem;
            var secondWI = this.WorkItemComparerParams.SecondWorkItem;
            // Read here, before the early exits, so even the header-only result carries it.
            var latestRevNumber = firstWI.Revision;
            var firstWITitle = firstWI.Title;
            var secondWITitle = secondWI.Title;

            FieldComparisonResult titleFieldComparisonResult = new FieldComparisonResult();
            titleFieldComparisonResult.FieldName = "Title";
            titleFieldComparisonResult.FieldFirstValue = firstWITitle;
            titleFieldComparisonResult.FieldSecondValue = secondWITitle;
            if (firstWITitle == secondWITitle)
            {
                titleFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.None;
            }
            else
            {
                titleFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.Changed;
            }
            wiBasicsComparisonResult.TitleFieldComparisonResult = titleFieldComparisonResult;
            wiBasicsComparisonResult.FirstWorkItemId = firstWI.Id;
            wiBasicsComparisonResult.FirstWorkItemRevisionNumber = firstWI.Revision;
            wiBasicsComparisonResult.FirstWorkItemCreatedBy = firstWI.CreatedBy;
            wiBasicsComparisonResult.FirstWorkItemCreatedDate = firstWI.CreatedDate.ToString(CultureInfo.InvariantCulture);
            wiBasicsComparisonResult.FirstWorkItemChangedBy = this.GetFieldValue(firstWI, "System.ChangedBy");
            wiBasicsComparisonResult.FirstWorkItemChangedDate = firstWI.ChangedDate.ToString(CultureInfo.InvariantCulture);

            wiBasicsComparisonResult.SecondWorkItemId = secondWI.Id;
            wiBasicsComparisonResult.SecondWorkItemRevisionNumber = secondWI.Revision;
            wiBasicsComparisonResult.SecondWorkItemCreatedBy = secondWI.CreatedBy;
            wiBasicsComparisonResult.SecondWorkItemCreatedDate = secondWI.CreatedDate.ToString(CultureInfo.InvariantCulture);
            wiBasicsComparisonResult.SecondWorkItemChangedBy = this.GetFieldValue(secondWI, "System.ChangedBy");
            wiBasicsComparisonResult.SecondWorkItemChangedDate = secondWI.ChangedDate.ToString(CultureInfo.InvariantCulture);

            wiBasicsComparisonResult.FirstWorkItemType = firstWI.Type;
            wiBasicsComparisonResult.SecondWorkItemType = secondWI.Type;
            wiBasicsComparisonResult.LatestRevisonNumber = latestRevNumber;

            //If the work item no longer exists, do not perform comparison
            if (this.WorkItemComparerParams.IsComparerWorkItemNotFound)
            {
                return wiBasicsComparisonResult;
            }
            //if summarize and the work item is unchanged, do not perform comparison
            if (this.WorkItemComparerParams.IsSummarize && !this.WorkItemComparerParams.IsChanged)
            {
                return wiBasicsComparisonResult;
            }

            //if not summarize and show all work items is not checked, do not perform comparison
            if (!this.WorkItemComparerParams.IsSummarize && !this.WorkItemComparerParams.ShowAllWorkItems && !this.WorkItemComparerParams.IsChanged)
            {
                return wiBasicsComparisonResult;
            }

            // Reached only for an existing item that either changed or is being shown in full. For
            // example, summarize off, ShowAllWorkItems on and IsChanged false gets here, while the
            // same with ShowAllWorkItems off returns the header only.
            try
            {
                // The descriptions are read only after the visibility check, so a hidden
                // description is never read from either item.
                if(GetFieldIsVisibleOnUI(this.WorkItemComparerParams.FirstWorkItemDef, "System.Description"))
                {
                    var firstWIDescription = firstWI.Description;
                    var secondWIDescription = secondWI.Description;

                    FieldComparisonResult descriptionFieldComparisonResult = new FieldComparisonResult();
                    descriptionFieldComparisonResult.FieldName = "Description";
                    descriptionFieldComparisonResult.FieldReferenceName = "System.Description";
                    descriptionFieldComparisonResult.FieldFirstValue = firstWIDescription;
                    descriptionFieldComparisonResult.FieldSecondValue = secondWIDescription;
                    descriptionFieldComparisonResult.FieldType = GetFieldType(this.WorkItemComparerParams.FirstWorkItemDef, "System.Description");
                    if (firstWIDescription == secondWIDescription)
                    {
                        descriptionFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.None;
                    }
                    else
                    {
                        descriptionFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.Changed;
                    }
                    wiBasicsComparisonResult.DescriptionFieldComparisonResult = descriptionFieldComparisonResult;


                }
                else
                {
                    wiBasicsComparisonResult.DescriptionFieldComparisonResult = null;
                }
            }
            catch(Exception)
            {
                wiBasicsComparisonResult.DescriptionFieldComparisonResult = null;
            }

            try
            {
                // Unlike CompareBasics, visibility is checked before the search. If the field is
                // visible but missing from either item, this branch leaves
                // TestCaseStepsFieldComparisonResult as it was when the result object was created.
                if (GetFieldIsVisibleOnUI(this.WorkItemComparerParams.FirstWorkItemDef, "Microsoft.VSTS.TCM.Steps"))
                {
                    #region Step comparison of TCM
                    IField firstWIStepField = null, secondWIStepField = null;
                    IFieldCollection fCOllection = firstWI.Fields;
                    for (int i = 0; i < fCOllection.Count; i++)
                    {
                        IField tcmStepField = fCOllection[i];
                        if (tcmStepField.ReferenceName == "Microsoft.VSTS.TCM.Steps")
                        {
                            firstWIStepField = tcmStepField;
                            break;
                        }
                    }

                    IFieldCollection sFCOllection = secondWI.Fields;

                    if (firstWIStepField != null)
                    {
                        for (int i = 0; i < sFCOllection.Count; i++)
                        {
                            IField tcmStepField = sFCOllection[i];
                            if (tcmStepField.ReferenceName == "Microsoft.VSTS.TCM.Steps")
                            {
                                secondWIStepField = tcmStepField;
                                break;
                            }
                        }
                    }

                    if (firstWIStepField != null && secondWIStepField != null)
                    {
                        // Same value rules as for ordinary fields, including Removed and Added
                        // when one side's steps are empty and both snapshots have the same id.
                        ComparisonResultEnum fs = this.DetectingFieldComparisonResult(firstWIStepField, secondWIStepField);

                        FieldComparisonResult stepFieldComparisonResult = new FieldComparisonResult();
                        stepFieldComparisonResult.FieldName = firstWIStepField.Name;
                        stepFieldComparisonResult.FieldReferenceName = firstWIStepField.ReferenceName;
                        stepFieldComparisonResult.FieldFirstValue = firstWIStepField.Value;
                        stepFieldComparisonResult.FieldType = GetFieldType(this.WorkItemComparerParams.FirstWorkItemDef, firstWIStepField.ReferenceName);
                        stepFieldComparisonResult.FieldSecondValue = secondWIStepField.Value;
                        stepFieldComparisonResult.FieldComparisonStatus = fs;

                        wiBasicsComparisonResult.TestCaseStepsFieldComparisonResult = stepFieldComparisonResult;
                    }
                    #endregion
                }
                else
                {
                    wiBasicsComparisonResult.TestCaseStepsFieldComparisonResult = null;
                }
            }
            catch (Exception)
            {
                // Any exception during the steps comparison clears only that result; the title and
                // description results already set are kept.
                wiBasicsComparisonResult.TestCaseStepsFieldComparisonResult = null;
            }
            

            return wiBasicsComparisonResult;
        }

        /// <summary>
        /// Main entry for a report row. It classifies the pair by revision numbers, then fills the
        /// basics, fields, attachments and links of a BaselineWorkItemComparisonResult. Any
        /// exception, including a null FirstWorkItem, is caught and returned as a Failed result
        /// with a null payload and the exception message.
        /// </summary>
        internal OperationResult ExecuteWorkItemComparisonForReport()
        {
            OperationResult opResult;
            try
            {
                var firstWI = this.WorkItemComparerParams.FirstWorkItem;
                var secondWI = this.WorkItemComparerParams.SecondWorkItem;
                // A null second item means the item was not found in the second snapshot. This
                // flag decides most of the branching below.
                var isComparerWorkItemNotFound = secondWI == null;
                // Stored in the params because CompareBasicsForReport reads it from there rather
                // than taking an argument.
                this.WorkItemComparerParams.IsComparerWorkItemNotFound = isComparerWorkItemNotFound;
                BaselineWorkItemComparisonResult baselineWorkItemComparisonResult = new BaselineWorkItemComparisonResult();
                baselineWorkItemComparisonResult.FirstWorkItemId = firstWI.Id;
                baselineWorkItemComparisonResult.FirstRevisionNumber = firstWI.Revision;
                baselineWorkItemComparisonResult.FirstWorkItemTitle = firstWI.Title;
                baselineWorkItemComparisonResult.FirstWorkItemType = firstWI.Type;

                if (isComparerWorkItemNotFound)
                {
                    baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.NotFounded;
                    //If work item has been deleted just add the first work item as second next time for comparison.
                    //So that, like new item added everything should be detected as new.
                    //This would work fine if the item has been newly restored.
                    secondWI =firstWI;
                    // The deleted item is compared against itself so that later stages always see
                    // a non-null second item; the status was set to NotFounded above and only
                    // the revision checks below could overwrite it, and they cannot because both
                    // revisions are now equal.
                    this.WorkItemComparerParams.SecondWorkItem = secondWI;
                    this.WorkItemComparerParams.SecondWorkItemOfNextRev = this.WorkItemComparerParams.FirstWorkItemOfNextRev;
                    this.WorkItemComparerParams.SecondBaselineCreationTime = this.WorkItemComparerParams.FirstBaselineCreationTime;
                }
                else
                {
                    baselineWorkItemComparisonResult.SecondWorkItemTitle = secondWI.Title;
                    // Second-side title and revision are recorded only when the second item
                    // exists; for a missing item they stay at their defaults.
                    baselineWorkItemComparisonResult.SecondRevisionNumber = secondWI.Revision;
                }

                int firstRevNumber = firstWI.Revision;
                int secondRevNumber = secondWI.Revision;

                // Any revision difference counts as Change, whichever side is higher. For example,
                // 7 against 9 and 9 against 7 both give Change with IsChanged true.
                if (firstRevNumber < secondRevNumber)
                {
                    baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Change;
                    this.WorkItemComparerParams.IsChanged = true;
                }

                if (firstRevNumber > secondRevNumber)
                {
                    baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Change;
                    this.WorkItemComparerParams.IsChanged = true;
                }

                // Equal revisions give NoChange only for an existing item. A missing item also has
                // equal revisions, because it was replaced by the first item, but it keeps
                // NotFounded.
                if (firstRevNumber == secondRevNumber && !isComparerWorkItemNotFound)
                {
                    baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.NoChange;
                    this.WorkItemComparerParams.IsChanged = false;
                }

                // A missing item is never treated as changed, so later checks take the unchanged
                // paths.
                if (isComparerWorkItemNotFound)
                {
                    this.WorkItemComparerParams.IsChanged = false;
                }

                // Must run after IsChanged and IsComparerWorkItemNotFound are set, because the
                // basics comparison reads both to decide how much to compare.
                baselineWorkItemComparisonResult.BasicComparisonResult = this.CompareBasicsForReport();

                // For a missing item only the header is reported; no field, attachment or link
                // lists are built.
                if (this.WorkItemComparerParams.IsComparerWorkItemNotFound)
                {
                    return new OperationResult(OperationStatusTypes.Success, baselineWorkItemComparisonResult);
                }
                // if summarize, do not perform the comparison else perform the comparison
                if (this.WorkItemComparerParams.IsSummarize && !this.WorkItemComparerParams.IsChanged)
                {
                    return new OperationResult(OperationStatusTypes.Success, baselineWorkItemComparisonResult);
                }

                // Reached for an unchanged item only when summarize is off. Fields and attachments
                // are then listed from the first item with status None, while links still go
                // through the full two-sided comparison.
                if (!this.WorkItemComparerParams.IsChanged)
                {
                    baselineWorkItemComparisonResult.FieldComparisonResultList = this.CompareFieldsForReportWhenNoChange();
                    baselineWorkItemComparisonResult.AttachmentComparisonResultList = this.CompareAttachmentsForReportWhenNoChange();
                    baselineWorkItemComparisonResult.LinkComparisonResultList = this.CompareLinksForReport();
                }
                else
                {
                    // Different revisions take the full two-sided comparison of fields and links,
                    // with the summarize filtering applied inside each method.
                    baselineWorkItemComparisonResult.FieldComparisonResultList = this.CompareFieldsForReport();
                    baselineWorkItemComparisonResult.AttachmentComparisonResultList = this.CompareAttachmentsForReport();
                    baselineWorkItemComparisonResult.LinkComparisonResultList = this.CompareLinksForReport();
                }
               opResult = new OperationResult(OperationStatusTypes.Success, baselineWorkItemComparisonResult);
            }
            catch (Exception exp)
            {
                // The payload is null on failure, so callers must check the status before reading
                // it; the exception itself is passed along as well.
                opResult = new OperationResult(OperationStatusTypes.Failed, null, exp)
                {
                    Message = exp.Message
                };
            }

            return opResult;
        }
    }
}
