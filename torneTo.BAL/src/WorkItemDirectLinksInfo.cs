/*
 * Data contracts that describe the direct links of work items for serialization, all with an empty
 * namespace. WorkItemDirectLinksInfo pairs a work item's Id with its links, and its collection
 * type is a plain list. A wrapper adds a flag for whether the source item has direct links.
 * WorkItemsDirectLinksInfo holds both sides of a two-item comparison, with each side's links,
 * revision number and update id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.BAL
{
    [Serializable, DataContract(Name = "WorkItemDirectLinksInfo", Namespace = "")]
    public class WorkItemDirectLinksInfo
    {
        [DataMember(Name = "WorkItemId")]
        public int WorkItemId { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null until assigned.
        /// </summary>
        [DataMember(Name = "LinkInfos")]
        public List<LinkInfo> LinkInfos { get; set; }
    }

    /// <summary>
    /// Serialized as a list under this name, with one element per entry.
    /// </summary>
    [CollectionDataContract(Name = "WorkItemDirectLinksInfoCollection", Namespace = "")]
    public class WorkItemDirectLinksInfoCollection: List<WorkItemDirectLinksInfo>
    {
    }

    [DataContract(Name = "WorkItemDirectLinksInfoWithSourceItemProperties", Namespace = "")]
    public class WorkItemDirectLinksInfoWithSourceItemProperties
    {
        [DataMember(Name = "WorkItemDirectLinksInfoCollection")]
        public WorkItemDirectLinksInfoCollection WorkItemDirectLinksInfoCollection { get; set; }

        [DataMember(Name = "IsSourceItemDirectLinksExists")]
        public bool IsSourceItemDirectLinksExists { get; set; }
    }

    /// <summary>
    /// The wire names here are camelCase and differ from the property names. Renaming a property is
    /// harmless, but changing a Name breaks existing readers of the data.
    /// </summary>
    [DataContract(Name = "workItemsDirectLinksInfo", Namespace = "")]
    public class WorkItemsDirectLinksInfo
    {
        [DataMember(Name = "isFirstItemDirectLinksExist")]
        public bool IsFirstItemDirectLinksExist { get; set; }

        [DataMember(Name = "isSecondItemDirectLinksExist")]
        public bool IsSecondItemDirectLinksExist { get; set; }

        [DataMember(Name = "firstWorkItemsDirectLinkInfos")]
        public List<LinkInfo> FirstWorkItemsDirectLinkInfos { get; set; }

        [DataMember(Name = "secondWorkItemsDirectLinkInfos")]
        public List<LinkInfo> SecondWorkItemsDirectLinkInfos { get; set; }

        [DataMember(Name = "firstWorkItemRevisionNumber")]
        public int FirstWorkItemRevisionNumber { get; set; }

        [DataMember(Name = "firstWorkItemUpdateId")]
        public int FirstWorkItemUpdateId { get; set; }

        [DataMember(Name = "secondWorkItemRevisionNumber")]
        public int SecondWorkItemRevisionNumber { get; set; }

        [DataMember(Name = "secondWorkItemUpdateId")]
        public int SecondWorkItemUpdateId { get; set; }

        [DataMember(Name = "isCompareWithCurrentVersion")]
        public bool IsCompareWithCurrentVersion { get; set; }
    }
}
