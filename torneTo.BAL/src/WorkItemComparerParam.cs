/*
 * Holds the inputs and working state for comparing two work items: each side has an id, revision
 * and update id, an optional baseline creation time, and the server elements and definitions
 * loaded for it. The two link-list properties build themselves on first read. Each one picks a
 * link source (the current links or the next revision's history) and a reference change time, then
 * filters and de-duplicates through ConvertWorkItemLinksToLinkInfoCollection and caches the
 * result. The flags that filter reads must be set before the first read, because later changes do
 * not touch a cached list. WorkItemInfo is the per-work-item record, and each of its three
 * serializers uses its own rule for what to include.
 */
namespace torneTo.BAL
{
    using torneTo.Web.Common;
    using torneTo.Web.Persistence;
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// With no access modifier, the class is internal to its assembly.
    /// </summary>
    class WorkItemComparerParam
    {
        /// <summary>
        /// Id, revision and update id of the first work item; the Second set below mirrors it.
        /// </summary>
        public Int32 FirstWorkItemId { get; set; }
        public Int32 FirstRevisionId { get; set; }
        public Int32 FirstUpdateId { get; set; }

        public Int32 SecondWorkItemId { get; set; }
        public Int32 SecondRevisionId { get; set; }
        public Int32 SecondUpdateId { get; set; }

        public MatchLinkTimeToFileCreationTime MatchLinkTimeToFileCreationTime { get; set; }
        public Boolean CompareFirstWiLinksWithCreationTime { get; set; }
        
        public Boolean CompareSecondWiLinksWithCreationTime { get; set; }
        public IServerElement FirstWorkItem { get; set; }
        public IServerElement SecondWorkItem { get; set; }
        public IServerElement FirstWorkItemOfNextRev { get; set; }
        public IServerElement SecondWorkItemOfNextRev { get; set; }
        public Boolean IsSummarize { get; set; }
        public Boolean IsChanged { get; set; }
        public Boolean IsComparerWorkItemNotFound { get; set; }
        public Boolean ShowAllWorkItems { get; set; }
        public Boolean IsRemoved { get; set; }
        public IServerElementDefinition FirstWorkItemDef { get; set; }
        public IServerElementDefinition SecondWorkItemDef { get; set; }
        public WorkItemInfo FirstWorkItemInfo { get; set; }
        public WorkItemInfo SecondWorkItemInfo { get; set; }
        /// <summary>
        /// In the getters, DateTime.MaxValue selects the work item's current links. In the
        /// converter it replaces the time-window tests with the RemovedBy check.
        /// </summary>
        public DateTime FirstBaselineCreationTime { get; set; }
        public DateTime SecondBaselineCreationTime { get; set; }

        /// <summary>
        /// Read only by the converter when a side's baseline time is DateTime.MaxValue; it then
        /// keeps only links whose RemovedBy equals the fixed value in that check.
        /// </summary>
        public Boolean ComparingWithCurrentVersion { get; set; }
        

        /// <summary>
        /// Backing field for the lazy list; null means the list is not built yet.
        /// </summary>
        private List<LinkInfo> firstWorkItemLinkInfoCollection;
        /// <summary>
        /// Built on first read and cached. Assigning null makes the next read rebuild the list, and
        /// assigning a list replaces the computed one.
        /// </summary>
        public List<LinkInfo> FirstWorkItemLinkInfoCollection
        {
            get
            {
                // This starting value is replaced in every branch below, so it always ends as the
                // UTC ChangedDate of the element that supplies the links.
                var firstTimeExtract = FirstBaselineCreationTime;
                if (this.firstWorkItemLinkInfoCollection != null)
                {
                    return this.firstWorkItemLinkInfoCollection;
                }
                IServerElementLinkCollection linkCollection = null;

                // With no baseline time, use FirstWorkItem's current links. Otherwise, when
                // creation-time comparison is on, use the next revision's history with that
                // revision's change time as the cut-off; if not, fall back to the current links.
                // The element the chosen branch reads must be set.
                if (FirstBaselineCreationTime == DateTime.MaxValue)
                {
                    linkCollection = FirstWorkItem.WorkItemLinks;
                    firstTimeExtract = FirstWorkItem.ChangedDate.ToUniversalTime();
                }
                else if (CompareFirstWiLinksWithCreationTime)
                {
                    linkCollection = FirstWorkItemOfNextRev.WorkItemHisotry;
                    firstTimeExtract = FirstWorkItemOfNextRev.ChangedDate.ToUniversalTime();
                }
                else
                {
                    linkCollection = FirstWorkItem.WorkItemLinks;
                    firstTimeExtract = FirstWorkItem.ChangedDate.ToUniversalTime(); 
                }
                // Passes true, so the converter measures against FirstBaselineCreationTime. The
                // comparison flag goes in as comparewithTime, so with the flag off only the
                // change-time filter applies.
                this.firstWorkItemLinkInfoCollection = this.ConvertWorkItemLinksToLinkInfoCollection(linkCollection, true, firstTimeExtract, CompareFirstWiLinksWithCreationTime);
                return this.firstWorkItemLinkInfoCollection;
            }

            set
            {
                this.firstWorkItemLinkInfoCollection = value;
            }
        }

        private List<LinkInfo> secondWorkItemLinkInfoCollection;
        /// <summary>
        /// Same selection as the first list, using the Second members; it passes false so the
        /// converter reads SecondBaselineCreationTime.
        /// </summary>
        public List<LinkInfo> SecondWorkItemLinkInfoCollection
        {
            get
            {
                var firstTimeExtract = FirstBaselineCreationTime;
                if (this.secondWorkItemLinkInfoCollection != null)
                {
                    return this.secondWorkItemLinkInfoCollection;
                }
                IServerElementLinkCollection linkCollection = null;
                if (SecondBaselineCreationTime == DateTime.MaxValue)
                {
                    linkCollection = SecondWorkItem.WorkItemLinks;
                    firstTimeExtract = SecondWorkItem.ChangedDate.ToUniversalTime();
                }
                else if (CompareSecondWiLinksWithCreationTime)
                {
                    linkCollection = SecondWorkItemOfNextRev.WorkItemHisotry;
                    firstTimeExtract = SecondWorkItemOfNextRev.ChangedDate.ToUniversalTime();
                }
                else
                {
                    linkCollection = SecondWorkItem.WorkItemLinks;
                    firstTimeExtract = SecondWorkItem.ChangedDate.ToUniversalTime();
                }
                this.secondWorkItemLinkInfoCollection = this.ConvertWorkItemLinksToLinkInfoCollection(linkCollection, false,firstTimeExtract, CompareSecondWiLinksWithCreationTime);
                return this.secondWorkItemLinkInfoCollection;
            }
            set
            {
                this.secondWorkItemLinkInfoCollection = value;
            }
        }

        /// <summary>
        /// Turns raw links into LinkInfo records, drops links that did not exist at the time being
        /// compared, and keeps one record per target id and link type. revChangeDate is the change
        /// time of the element that supplied the links, and firstBaseline picks which baseline time
        /// applies. linkCollection must be non-null.
        /// </summary>
        private List<LinkInfo> ConvertWorkItemLinksToLinkInfoCollection(IServerElementLinkCollection linkCollection, Boolean firstBaseline, DateTime revChangeDate, Boolean comparewithTime =true)
        {
            var linkInfoCollection = new List<LinkInfo>();
            IServerElementLink link = null;
            DateTime baselineCreationDate = firstBaseline ? FirstBaselineCreationTime : SecondBaselineCreationTime;

            for (int index = 0; index < linkCollection.Count; index ++)
            {
                link = linkCollection[index];
                // A null entry is skipped and does not produce a record.
                if (link == null)
                {
                    continue;
                }
                if (comparewithTime)
                {
                    if (baselineCreationDate == DateTime.MaxValue)
                    {
                        if ((link.RemovedBy != "TFS Everyone") && ComparingWithCurrentVersion)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // Without IsSkipThreeSholdTimeComparison, a link is kept only when it was
                        // added no later than three minutes after the baseline time and removed
                        // after it; the flag turns both tests off. Example: with a baseline at
                        // 10:00, a link added 10:02 and removed 11:00 is kept, while one added
                        // 10:04, or one removed 09:59, is dropped.
                        if ((DateTime.Compare(link.AddedDateUtc, baselineCreationDate.AddMinutes(3)) <= 0 || IsSkipThreeSholdTimeComparison) && !((link.RemovedDateUTc <= baselineCreationDate) && !(IsSkipThreeSholdTimeComparison)))
                        { 
                        }
                        else
                        {
                            continue;
                        }
                        // Also drops a link added after the baseline time and removed before
                        // revChangeDate, unless its removal date falls in DateTime.MaxValue's
                        // year. Example: baseline 10:00, added 10:01, removed 10:30, revChangeDate
                        // 11:00, so the link is dropped.
                        if (link.RemovedDateUTc < revChangeDate && link.AddedDateUtc > baselineCreationDate)
                        {
                            if(link.RemovedDateUTc.Year != DateTime.MaxValue.Year) {
                                continue;
                            }                            
                        }
                    }
                }
                

                // Applies whether or not comparewithTime is set: a link both added and removed
                // after revChangeDate is dropped. A link whose removal year equals
                // DateTime.MaxValue's is kept even when it was added later.
                if(link.AddedDateUtc > revChangeDate && link.RemovedDateUTc > revChangeDate)
                {
                    if (link.RemovedDateUTc.Year != DateTime.MaxValue.Year)
                    {
                        continue;
                    }
                }


                var linkInfo = new LinkInfo();
                linkInfo.LinkType = link.Name;
                linkInfo.RelatedWorkItemId = link.TargetId;
                // The "o" round-trip format keeps the full date and its kind, so TryParseExact
                // below can read the removal date back.
                linkInfo.AddedDateUtc = link.AddedDateUtc.ToString("o");
                linkInfo.RemoveDateUtc = link.RemovedDateUTc.ToString("o");
                // A duplicate is an earlier record with the same target id and a link type that
                // matches ignoring case; both names are lowercased and then compared with the
                // current culture.
                var duplicateLink = linkInfoCollection.Find((info) => info.RelatedWorkItemId == link.TargetId && String.Compare(info.LinkType.ToLower(), link.Name.ToLower(), StringComparison.CurrentCulture) == 0);
                
                // On a duplicate, the record with the later removal date wins and moves to the end
                // of the list. Example: a stored removal at 09:00 and a new one at 12:00 means the
                // new record replaces the old. If the stored date fails to parse, the earlier
                // record stays.
                if (duplicateLink == null)
                {
                    linkInfoCollection.Add(linkInfo);
                } else
                {
                    DateTime extractTime;
                    // AssumeUniversal together with AdjustToUniversal yields a UTC value to
                    // compare with the link's RemovedDateUTc.
                    var removeDateResult = DateTime.TryParseExact(duplicateLink.RemoveDateUtc, "o", CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal| DateTimeStyles.AdjustToUniversal, out extractTime);
                    if (removeDateResult && DateTime.Compare(extractTime, link.RemovedDateUTc) < 0)
                    {
                        linkInfoCollection.Remove(duplicateLink);
                        linkInfoCollection.Add(linkInfo);
                    }
                    
                }

               
            }

            return linkInfoCollection;
        }

        public Boolean IsDirectLinksExists { get; set; }
        public List<LinkInfo> FirstWorkItemDirectLinkInfoCollection { get; set; }
        public List<LinkInfo> SecondWorkItemDirectLinkInfoCollection { get; set; }
        public Int32 FirstBaselineWorkItemRevisionNumber { get; set; }
        /// <summary>
        /// Turns off both baseline time-window tests in the converter; set it before either link
        /// list is first read.
        /// </summary>
        public Boolean IsSkipThreeSholdTimeComparison { get; set; }

        public Boolean IsShowRevisionInfoOnly { get; set; }
        public Boolean UseFirstWiAsofLinks { get; set; }
        public Boolean UseSecondWiAsofLinks { get; set; }
        public Boolean CompareVersions { get; set; }
    }
    /// <summary>
    /// Per-work-item record with three serializers. The data contract writes members by their
    /// DataMember names. MessagePackObject(true) keys MessagePack output by member name. MongoDB
    /// skips every member marked BsonIgnore, so a stored document keeps mainly the ids, revision,
    /// type, update id, and the link, attachment, property, layout, context and comment members.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract(Name = "WorkItemInfo", Namespace = "")]
    [MessagePack.MessagePackObject(true)]
    public class WorkItemInfo
    {
        /// <summary>
        /// A public field, separate from the Attachments list of AttachmentInfo below; it is left
        /// out of MongoDB storage.
        /// </summary>
        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        [System.Runtime.Serialization.DataMember(Name = "Attachements")]
        public List<String> Attachements;

        /// <summary>
        /// Parameterless constructor that MessagePack uses to create instances when reading.
        /// </summary>
        [MessagePack.SerializationConstructor]
        public WorkItemInfo()
        {
        }

        [System.Runtime.Serialization.DataMember(Name = "WorkItemId")]
        public Int32 WorkItemId { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "RevisionNumber")]
        public Int32 RevisionNumber { get; set; }

        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        [System.Runtime.Serialization.DataMember(Name = "WorkItemTitle")]
        public String WorkItemTitle { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "WorkItemType")]
        public String WorkItemType { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "WorkItemUpdateId")]
        public Int32 WorkItemUpdateId { get; set; }

        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        [System.Runtime.Serialization.DataMember(Name = "State")]
        public String State { get; set; }

        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        [System.Runtime.Serialization.DataMember(Name = "RevisedDate")]
        public String RevisedDate { get; set; }

        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        [System.Runtime.Serialization.DataMember(Name = "RevisedBy")]
        public String RevisedBy { get; set; }

        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        [System.Runtime.Serialization.DataMember(Name = "Reason")]
        public String Reason { get; set; }

        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        [System.Runtime.Serialization.DataMember(Name = "StatusCode")]
        public WAStatusCode StatusCode { get; set; }

        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        [System.Runtime.Serialization.DataMember(Name = "AreaPath")]
        public String AreaPath { get; set; }

        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        [System.Runtime.Serialization.DataMember(Name = "Iteration")]
        public String Iteration { get; set; }

        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        [System.Runtime.Serialization.DataMember(Name = "AssignedTo")]
        public String AssignedTo { get; set; }

        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        [System.Runtime.Serialization.DataMember(Name = "tags")]
        public String Tags { get; set; }

        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        [System.Runtime.Serialization.DataMember(Name = "estimation")]
        public String Estimation { get; set; }

        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        [System.Runtime.Serialization.DataMember(Name = "children")]
        public WorkItemInfoCollection Children { get; set; }

        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        [System.Runtime.Serialization.DataMember(Name = "ComparedRevisionNumber")]
        public Int32 ComparedRevisionNumber { get; set; }

        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        [System.Runtime.Serialization.DataMember(Name = "RefName")]
        public string RefName { get; set; }

        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        [System.Runtime.Serialization.DataMember(Name = "AccountEmailAddress")]
        public string AccountEmailAddress { get; set; }

        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        [System.Runtime.Serialization.DataMember(Name = "AccountName")]
        public string AccountName { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "WorkItemsDirectLinkInfo")]
        public WorkItemDirectLinksInfo WorkItemsDirectLinkInfo { get; set; }
        [System.Runtime.Serialization.DataMember(Name = "Attachments")]
        public List<torneTo.Web.Common.Entities.AttachmentInfo> Attachments { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "WorkItemPropertiesCollection")]
        public WorkItemPropertiesCollection WorkItemPropertiesCollection { get; set; }
        
        [System.Runtime.Serialization.DataMember(Name = "WorkItemLayoutInfo")]
        public WorkItemLayoutInfo WorkItemLayoutInfo { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "ContextSection")]
        public SmartDocsSection ContextSection { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "Comment")]
        public string Comment { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "IsWorkItemUpdateIdExists")]
        public bool IsWorkItemUpdateIdExists { get; set; }
    }
}
