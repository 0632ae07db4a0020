/*
 * Data contracts for a work-item link hierarchy and for review attachments. WorkItemHierarchyInfo
 * nests child nodes through Links, so one root can carry a whole tree of linked items with their
 * revision and update ids. ReviewAttachment pairs a report type with an id, a location and a
 * template path. Nothing here validates or fills in values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [DataContract(Name = "WorkItemHierarchyInfo", Namespace = "")]
    public class WorkItemHierarchyInfo
    {
        [DataMember(Name = "Id")]
        public int Id { get; set; }

        [DataMember(Name = "workItemUpdateId")]
        public int WorkItemUpdateId { get; set; }

        [DataMember(Name = "RevisionId")]
        public int RevisionId { get; set; }

        /// <summary>
        /// This member is recursive, so each child can hold its own Links. A node whose Links was
        /// never set, or was absent on input, is left null rather than empty.
        /// </summary>
        [DataMember(Name = "Links")]
        public WorkItemHierarchyInfoCollection Links { get; set; }
        [DataMember(Name = "LinkType")]
        public string LinkType { get; set; }
        [DataMember(Name = "allLinkTypes")]
        public bool AllLinkTypes { get; set; }
        [DataMember(Name = "workItemId")]
        public int WorkItemId { get; set; }
        [DataMember(Name = "linkTypeRevisedDate")]
        public DateTime LinkTypeRevisedDate { get; set; }
        [DataMember(Name = "linkTypeRevisedByDisplayName")]
        public string LinkTypeRevisedByDisplayName { get; set; }
        [DataMember(Name = "linkTypeRevisedById")]
        public string LinkTypeRevisedById { get; set; }
        [DataMember(Name = "comment")]
        public string Comment { get; set; }
    }
    
    [DataContract(Name = "ReviewAttachment", Namespace = "")]
    public class ReviewAttachment
    {
        [DataMember(Name = "AttachmentType")]
        public ReviewReportType AttachmentType { get; set; }

        [DataMember(Name = "AttachmentId")]
        public int AttachmentId { get; set; }

        [DataMember(Name = "AttachmentUri")]
        public Uri AttachmentUri { get; set; }

        [DataMember(Name = "AttachmentTemplatePath")]
        public string AttachmentTemplatePath { get; set; }
    }

    /// <summary>
    /// This named collection wrapper makes the recursive Links member serialize under a fixed name
    /// instead of a generated list name.
    /// </summary>
    [CollectionDataContract(Name = "WorkItemHierarchyInfoCollection", Namespace = "")]
    public class WorkItemHierarchyInfoCollection : List<WorkItemHierarchyInfo>
    {
    }
}
