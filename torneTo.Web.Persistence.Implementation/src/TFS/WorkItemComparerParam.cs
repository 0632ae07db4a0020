using System;
using System.Collections.Generic;
using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    // It is used as parameter in comparer method of TfsWorkItemRevisionComparer object
    internal class WorkItemComparerParam
    {
        /// <summary>
        /// Cached link lists. When they are set, the getters return them without going back to the
        /// work items.
        /// </summary>
        private ILinkInfoCollection firstWorkItemLinkInfoCollection;
        private ILinkInfoCollection secondWorkItemLinkInfoCollection;

        /// <summary>
        /// Gets or sets the first work item id.
        /// </summary>
        /// <value>The first work item id.</value>
        public Int32 FirstWorkItemId { get; set; }

        /// <summary>
        /// Gets or sets the first rev id.
        /// </summary>
        /// <value>The first rev id.</value>
        public Int32 FirstRevisionId { get; set; }

        /// <summary>
        /// Gets or sets the second work item id.
        /// </summary>
        /// <value>The second work item id.</value>
        public Int32 SecondWorkItemId { get; set; }
        /// <summary>
        /// Gets or sets the second rev id.
        /// </summary>
        /// <value>The second rev id.</value>
        public Int32 SecondRevisionId { get; set; }

        /// <summary>
        /// Gets or sets the first work item.
        /// </summary>
        /// <value>The first work item.</value>
        public IWorkItem FirstWorkItem { get; set; }
       
        /// <summary>
        /// Gets or sets the second work item.
        /// </summary>
        /// <value>The second work item.</value>
        public IWorkItem SecondWorkItem { get; set; }
        public IWorkItem FirstWorkItemOfNextRev { get; set; }
        public IWorkItem SecondWorkItemOfNextRev { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is summarize.
        /// </summary>
        /// <value><c>true</c> if this instance is summarize; otherwise, <c>false</c>.</value>
        public bool IsSummarize { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is changed.
        /// </summary>
        /// <value><c>true</c> if this instance is changed; otherwise, <c>false</c>.</value>
        public bool IsChanged { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is comparer work item not found.
        /// </summary>
        /// <value><c>true</c> if this instance is comparer work item not found; otherwise, <c>false</c>.</value>
        public bool IsComparerWorkItemNotFound { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show all work items].
        /// </summary>
        /// <value><c>true</c> if [show all work items]; otherwise, <c>false</c>.</value>
        public bool ShowAllWorkItems { get; set; }

        /// <summary>
        /// Gets or sets the first work item def.
        /// </summary>
        /// <value>The first work item def.</value>
        public IWorkItemDefinition FirstWorkItemDef { get; set; }

        /// <summary>
        /// Gets or sets the second work item def.
        /// </summary>
        /// <value>The second work item def.</value>
        public IWorkItemDefinition SecondWorkItemDef { get; set; }

        /// <summary>
        /// Gets or sets the first work item info.
        /// </summary>
        /// <value>The first work item info.</value>
        public IWorkItemInfo FirstWorkItemInfo { get; set; }

        /// <summary>
        /// Gets or sets the second work item info.
        /// </summary>
        /// <value>The second work item info.</value>
        public IWorkItemInfo SecondWorkItemInfo { get; set; }

        /// <summary>
        /// Gets or sets the first baseline creation time. This property is used only for baseline-comparison. For others it should be set to "DateTime.MaxValue".
        /// </summary>
        /// <value>The first baseline creation time.</value>
        public DateTime FirstBaselineCreationTime { get; set; }

        /// <summary>
        /// Gets or sets the second baseline creation time. This property is used only for baseline-comparison. For others it should be set to "DateTime.MaxValue".
        /// </summary>
        /// <value>The second baseline creation time.</value>
        public DateTime SecondBaselineCreationTime { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether [Comparing with current version].
        /// </summary>
        /// <value><c>true</c> if [comparing with current version]; otherwise, <c>false</c>.</value>
        public bool ComparingWithCurrentVersion { get; set; }


        /// <summary>
        /// Uses the value that was set if there is one. Otherwise it builds a fresh list on every
        /// read and never caches it. DateTime.MaxValue means "not a baseline compare" and reads the
        /// item's current links. Any other time reads the history of the next revision, so
        /// FirstWorkItemOfNextRev must be set then.
        /// </summary>
        public ILinkInfoCollection FirstWorkItemLinkInfoCollection
        {
            get
            {
                if (firstWorkItemLinkInfoCollection != null) return firstWorkItemLinkInfoCollection;

                IWorkItemLinkCollectiion workItemLinkColl = null;
                // Check if user wants to compare baselines
                if (FirstBaselineCreationTime == DateTime.MaxValue)
                {
                    workItemLinkColl = FirstWorkItem.WorkItemLinks;
                }
                else
                {
                    workItemLinkColl = FirstWorkItemOfNextRev.WorkItemHisotry;
                }
                // true selects FirstBaselineCreationTime in the filter.
                return ConvertWorkItemLinksToLinkInfoCollection(workItemLinkColl, true);
            }
            set
            {
                firstWorkItemLinkInfoCollection = value;
            }
        }

        /// <summary>
        /// Same rules as the first side, using the Second* properties; SecondWorkItemOfNextRev is
        /// needed for a baseline compare.
        /// </summary>
        public ILinkInfoCollection SecondWorkItemLinkInfoCollection
        {
            get
            {
                if (secondWorkItemLinkInfoCollection != null) return secondWorkItemLinkInfoCollection;

                IWorkItemLinkCollectiion workItemLinkColl = null;
                if (SecondBaselineCreationTime == DateTime.MaxValue)
                {
                    workItemLinkColl = SecondWorkItem.WorkItemLinks;
                }
                else
                {
                    workItemLinkColl = SecondWorkItemOfNextRev.WorkItemHisotry;
                }
                // false selects SecondBaselineCreationTime.
                return ConvertWorkItemLinksToLinkInfoCollection(workItemLinkColl, false);
            }
            set
            {
                secondWorkItemLinkInfoCollection = value;
            }
        }

        /// <summary>
        /// Turns server links into LinkInfo, keeping only those that existed at the chosen baseline
        /// time. Null entries are skipped. The result has only LinkType and RelatedWorkItemId set.
        /// </summary>
        private ILinkInfoCollection ConvertWorkItemLinksToLinkInfoCollection(IWorkItemLinkCollectiion linkCollection, bool firstBaseline)
        {
            List<ILinkInfo> linkInfoList = new List<ILinkInfo>();
            IWorkItemLink tempLink = null;
            DateTime tempBaselineCreationTime = firstBaseline ? FirstBaselineCreationTime : SecondBaselineCreationTime;
            for (int i = 0; i < linkCollection.Count; ++i)
            {
                tempLink = linkCollection[i];
                if (tempLink == null)
                {
                    continue;
                }
                // Not a baseline compare: when comparing with the current version, only links
                // whose RemovedBy is that exact account name are kept.
                if (tempBaselineCreationTime == DateTime.MaxValue)
                {
                    if (tempLink.RemovedBy != "TFS Everyone" && ComparingWithCurrentVersion)
                    {
                        continue;
                    }
                }
                else if (tempLink.AddedDateUtc > tempBaselineCreationTime ||
                    tempLink.RemovedDateUTc <= tempBaselineCreationTime)
                {
                    // For a baseline, a link must be added at or before the baseline and removed
                    // strictly after it. For example, with a baseline at 10:00, a link added at
                    // 09:00 and removed at 10:00 is dropped, while one removed at 10:01 is kept.
                    continue;
                }

                LinkInfo linkInfo = new LinkInfo();
                linkInfo.LinkType = tempLink.Name;
                linkInfo.RelatedWorkItemId = tempLink.TargetId;
                linkInfoList.Add(linkInfo);
            }
            return new LinkInfoCollection(linkInfoList);
        }
    }
}
