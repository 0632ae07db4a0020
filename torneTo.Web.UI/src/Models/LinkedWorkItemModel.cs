/*
 * Data contracts for links between work items, each with a fixed name and an empty namespace.
 * LinkedWorkItemModel is a flat row for one linked item. LinkInfo describes one link with its
 * times, comments and the linked item's details. LinkInfoParam names a link type and the ids to
 * link. The collection classes subclass List so that each list has its own named collection
 * contract.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace torneTo.Web.UI.Models
{
    [Serializable]
    [DataContract(Name = "LinkedWorkItemModel", Namespace = "")]
    public class LinkedWorkItemModel
    {
        /// <summary>
        /// This is a public field rather than a property, but DataMember applies to fields too, so
        /// it is serialized under this name like the properties are.
        /// </summary>
        [DataMember(Name = "WorkItemColorCode")]
        public string WorkItemColorCode = null;

        [DataMember(Name = "RelatedWorkItemId")]
        public int RelatedWorkItemId { get; set; }

        [DataMember(Name = "LinkType")]
        public string LinkType { get; set; }

        [DataMember(Name = "Selected")]
        public bool Selected { get; set; }

        [DataMember(Name = "WorkItemId")]
        public int WorkItemId { get; set; }

        [DataMember(Name = "RevisionNumber")]
        public int RevisionNumber { get; set; }

        [DataMember(Name = "WorkItemTitle")]
        public string WorkItemTitle { get; set; }

        [DataMember(Name = "WorkItemType")]
        public string WorkItemType { get; set; }

        [DataMember(Name = "State")]
        public string State { get; set; }

        [DataMember(Name = "RevisedDate")]
        public string RevisedDate { get; set; }

        [DataMember(Name = "AreaPath")]
        public string AreaPath { get; set; }

        [DataMember(Name = "Iteration")]
        public string Iteration { get; set; }
    }

    [DataContract(Name = "LinkInfo", Namespace ="")]
    public class LinkInfo
    {
        [DataMember(Name = "RelatedWorkItemId")]
        public int RelatedWorkItemId { get; set; }

        /// <summary>
        /// Both link timestamps are strings, so this type does not parse them or check their
        /// format.
        /// </summary>
        [DataMember(Name = "RemoveDateUtc")]
        public string RemoveDateUtc { get; set; }

        [DataMember(Name = "AddedDateUtc")]
        public string AddedDateUtc { get; set; }

        [DataMember(Name = "LinkType")]
        public string LinkType { get; set; }

        [DataMember(Name = "LinkComments")]
        public string LinkComments { get; set; }

        [DataMember(Name = "LinkedWorkItemInfo")]
        public WorkItemInfo LinkedWorkItemInfo { get; set; }

        [DataMember(Name = "StatusCode")]
        public Web.Common.WAStatusCode StatusCode { get; set; }

        /// <summary>
        /// This has no DataMember, so under the class's DataContract the serializers leave it out
        /// and it holds a value only in memory.
        /// </summary>
        public string LinkComparisonStatusString { get; set; }
    }

    [DataContract(Name = "LinkInfoParam", Namespace = "")]
    public class LinkInfoParam
    {
        [DataMember(Name = "LinkType")]
        public string LinkType { get; set; }

        [DataMember(Name = "LinkIds")]
        public List<int> LinkIds { get; set; }

        [DataMember(Name = "Comments")]
        public string Comments { get; set; }

        /// <summary>
        /// Unlike the property and the other members, this wire name starts in lower case, so
        /// callers must send exactly duplicateWiInfo.
        /// </summary>
        [DataMember(Name = "duplicateWiInfo")]
        public Boolean DuplicateWiInfo { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "LinkedWorkItemCollectionModel", Namespace = "")]
    public class LinkedWorkItemCollectionModel : List<LinkedWorkItemModel>
    {
        /// <summary>
        /// A collection contract is rebuilt by creating the list through a parameterless
        /// constructor and then adding each item.
        /// </summary>
        public LinkedWorkItemCollectionModel()
        {
        }
    }

    [CollectionDataContract(Name = "LinkInfoCollection", Namespace = "")]
    public class LinkInfoCollection : List<LinkInfo>
    {
        public LinkInfoCollection()
        {
        }
    }

    [Serializable]
    [CollectionDataContract(Name = "WorkItemInfoCollection", Namespace = "")]
    public class WorkItemInfoCollection : List<WorkItemInfo>
    {
        public WorkItemInfoCollection()
        {
        }
    }
}
