/*
 * Describes one document section as exchanged with clients. It covers the section's identity,
 * place in the tree, title and description, work item properties and columns, template hierarchy,
 * revision ids and display flags. Sections nest through Childrens, itself a
 * SmartDocsSectionCollection, and repeat many positional fields of SmartDocsMetaInfo.
 * SmartDocsSectionNonGhostParentChildrenIds separately groups a parent id with child ids, a link
 * type map and a flat meta info list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using torneTo.Web.Common.Entities.RevisionLink;
using MongoDB.Bson.Serialization.Attributes;

namespace torneTo.Web.Common
{
    [DataContract(Name = "SmartDocsSection ", Namespace = "")]
    [System.Serializable]
    public class SmartDocsSection
    {
        [DataMember(Name = "uniqueId")]
        public string UniqueId { get; set; }

        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "parentid")]
        public int ParentId { get; set; }

        [DataMember(Name = "index")]
        public int Index { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "isnew")]
        public bool IsNew { get; set; }

        [DataMember(Name = "iswitypechange")]
        public bool IsWiTypeChange { get; set; }

        [DataMember(Name = "iswitypechangeexistintemplate")]
        public bool IsWiTypeChangeExistInTemplate { get; set; }

        [DataMember(Name = "filepath")]
        public string FilePath { get; set; }

        [DataMember(Name = "parentpath")]
        public string ParentPath { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "parentindex")]
        public int ParentIndex { get; set; }

        [DataMember(Name = "indentstring")]
        public string IndentString { get; set; }

        [DataMember(Name = "level")]
        public int Level { get; set; }

        /// <summary>
        /// This is a string while Id is an int, so comparing the two needs a conversion.
        /// </summary>
        [DataMember(Name = "lastchildid")]
        public string LastChildId { get; set; }

        /// <summary>
        /// The wire name is childrens, so a payload member named children would not bind to this
        /// property.
        /// </summary>
        [DataMember(Name = "childrens")]
        public SmartDocsSectionCollection Childrens { get; set; }

        [DataMember(Name = "properties")]
        public WorkItemPropertiesCollection Properties { get; set; }

        /// <summary>
        /// Stored apart from Columns, not derived from it, so assigning Columns does not change
        /// this flag.
        /// </summary>
        [DataMember(Name = "iscolumnsdataset")]
        public bool IsColumnsDataSet { get; set; }

        [DataMember(Name = "columns")]
        public WorkItemPropertiesCollection Columns { get; set; }

        [DataMember(Name = "parenttypepath")]
        public string ParentTypePath { get; set; }

        /// <summary>
        /// Declared as SmartDocsTemplateItem. The KnownType entries on that class let a
        /// SmartDocsTemplateDataItem placed here round-trip through DataContractSerializer.
        /// </summary>
        [DataMember(Name = "sectionhierarchy")]
        public SmartDocsTemplateItem SectionHierarchy { get; set; }

        [DataMember(Name = "linktype")]
        public string LinkType { get; set; }

        [DataMember(Name = "headingLevelClass")]
        public string HeadingLevelClass { get; set; }

        [DataMember(Name = "isReadOnly")]
        public bool IsReadOnly { get; set; }

        [DataMember(Name = "isDeleted")]
        public bool IsDeleted { get; set; }

        [DataMember(Name = "typeGuid")]
        public string TypeGuid { get; set; }

        [DataMember(Name = "refName")]
        public string RefName { get; set; }

        [DataMember(Name = "revisionId")]
        public int RevisionId { get; set; }

        [DataMember(Name = "updateId")]
        public int UpdateId { get; set; }
        /// <summary>
        /// A string kept apart from the int UpdateId above, and the two are set independently.
        /// </summary>
        [DataMember(Name = "updateIdTemplate")]
        public string UpdateIdTemplate { get; set; }

        [DataMember(Name = "isGhostLink")]
        public bool IsGhostLink { get; set; }

        /// <summary>
        /// Visibility and expansion are ints, not bools, and both start at 1 when a section is
        /// built in code. DataContractSerializer skips these initializers, so a payload that omits
        /// them yields 0.
        /// </summary>
        [DataMember(Name = "isVisible")]
        public int IsVisible { get; set; } = 1;

        [DataMember(Name = "isExpanded")]
        public int IsExpanded { get; set; } = 1;

        [DataMember(Name = "TagSection")]
        public RevSmartSectionTag TagSection { get; set; }

        [DataMember(Name = "wiConfigureValuePair")]
        public PropertyPair WiConfigureValuePair { get; set; }

        /// <summary>
        /// Values follow declaration order: hideDesc is 0, showDesc is 1, notSet is 2.
        /// </summary>
        public enum UpdateDescription { hideDesc, showDesc, notSet};
        /// <summary>
        /// Without this initializer a new section would start at 0, which is hideDesc. As with the
        /// other initializers, deserialization through DataContractSerializer does not apply it.
        /// </summary>
        [DataMember(Name = "UpdateDesc")]
        public UpdateDescription UpdateDesc { get; set; } = UpdateDescription.notSet;

        /// <summary>
        /// This member and the next are left out of MongoDB storage but still serialized for
        /// clients.
        /// </summary>
        [BsonIgnore]
        [DataMember(Name = "changedWorkItemTypeId")]
        public int ChangedWorkItemTypeId { get; set; }


        [BsonIgnore]
        [DataMember(Name = "isWorkItemTypedExistintemplateCaseInsensitive")]
        public bool IsWorkItemTypedExistintemplateCaseInsensitive { get; set; }

    }

    /// <summary>
    /// List form of sections, used both for Childrens and for results such as SmartDocsResult.
    /// </summary>
    [CollectionDataContract(Name = "smartDocsSectionCollection", Namespace = "")]
    [System.Serializable]
    public class SmartDocsSectionCollection : List<SmartDocsSection>
    {

    }

    /// <summary>
    /// Has no serialization attributes. It groups a parent id with a list of child ids, a
    /// dictionary keyed by int with string values, and the children as a flat SmartDocsMetaInfo
    /// list.
    /// </summary>
    public class SmartDocsSectionNonGhostParentChildrenIds
    {
        public int NonGhostParentId { get; set; }
        public List<int> NonGhostChildrenIds { get; set; }

        public Dictionary<int, string> NonGhostChildrenIdsNLinkType { get; set; }

        public List<SmartDocsMetaInfo> NonGhostChildrensFlatList { get; set; }
    }
}
