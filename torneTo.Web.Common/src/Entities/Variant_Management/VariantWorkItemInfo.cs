using torneTo.Web.Common.Entities.RevisionLink;

using MongoDB.Bson.Serialization.Attributes;

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.Variant_Management
{
    /// <summary>
    /// Defines the <see cref="VariantWorkItemInfo" />.
    /// </summary>
    [Serializable]
    [DataContract(Name = "VariantWorkItemInfo", Namespace = "")]
    [BsonIgnoreExtraElements]
    public class VariantWorkItemInfo
    {
        /// <summary>
        /// Gets or sets the WorkItemUpdateId.
        /// </summary>
        [DataMember(Name = "workItemUpdateId")]
        public int WorkItemUpdateId { get; set; } = -1;

        /// <summary>
        /// Gets or sets the WorkItemId.
        /// </summary>
        [DataMember(Name = "workItemId")]
        public int WorkItemId { get; set; }

        /// <summary>
        /// Gets or sets the WorkItemRev.
        /// </summary>
        [DataMember(Name = "workItemRev")]
        public int WorkItemRev { get; set; }

        /// <summary>
        /// Gets or sets the WorkItemAsOfDate.
        /// </summary>
        [DataMember(Name = "workItemAsOfDate")]
        public System.DateTime? WorkItemAsOfDate { get; set; }

        /// <summary>
        /// Gets or sets the ProjectGuid.
        /// </summary>
        [DataMember(Name = "projectGuid")]
        public string ProjectGuid { get; set; }

        /// <summary>
        /// Gets or sets the AssignedTo.
        /// </summary>
        [DataMember(Name = "AssignedTo")]
        [BsonIgnore]
        public string AssignedTo { get; set; }

        /// <summary>
        /// Gets or sets the WorkItemTitle.
        /// </summary>
        [DataMember(Name = "workItemTitle")]
        [BsonIgnore]
        public string WorkItemTitle { get; set; }
    }

    /// <summary>
    /// Defines the <see cref="Variant" />.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Variant", Namespace = "")]
    [BsonIgnoreExtraElements]
    public class Variant
    {
        #region "+ Public Static Properties +"

        /// <summary>
        /// This names the document database collection that holds Variant records. It is a mutable
        /// public static, so any assignment redirects every later read and write made through it.
        /// The BsonIgnoreExtraElements attribute on this class lets stored documents keep fields
        /// that were removed from the class. VariantGroup falls back to an empty string when the
        /// stored document lacks it. Properties marked BsonIgnore appear only in JSON and are never
        /// persisted.
        /// </summary>
        public static string COLLECTION_NAME = "Variants";

        #endregion "+ Public Static Properties +"
        #region "+ Public Properties +"

        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        [BsonId]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the SourceWorkItem.
        /// </summary>
        [DataMember(Name = "sourceWorkItem")]
        public VariantWorkItemInfo SourceWorkItem { get; set; }

        /// <summary>
        /// Gets or sets the TargetWorkItem.
        /// </summary>
        [DataMember(Name = "targetWorkItem")]
        public VariantWorkItemInfo TargetWorkItem { get; set; }

        /// <summary>
        /// Gets or sets the CollectionId.
        /// </summary>
        [DataMember(Name = "collectionId")]
        public string CollectionId { get; set; }

        /// <summary>
        /// Gets or sets the CreatedDate.
        /// </summary>
        [DataMember(Name = "createdDate")]
        public System.DateTime CreatedDate { get; set; }

        /// <summary>
        /// Gets or sets the DisplayDate.
        /// </summary>
        [DataMember(Name = "displayDate")]
        public string DisplayDate { get; set; }

        /// <summary>
        /// Gets or sets the LinkComment.
        /// </summary>
        [DataMember(Name = "linkComment")]
        public string LinkComment { get; set; }

        /// <summary>
        /// Gets or sets the VariantGroup.
        /// </summary>
        [BsonDefaultValue("")]
        [DataMember(Name = "variantGroup")]
        public string VariantGroup { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is IsDeleted.
        /// </summary>
        [DataMember(Name = "isDeleted")]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Gets or sets the WorkItemLayout.
        /// </summary>
        [DataMember(Name = "workItemLayout")]
        [BsonIgnore]
        public WorkItemLayoutInfo WorkItemLayout { get; set; }

        /// <summary>
        /// Gets or sets the CreatedDateAsString.
        /// </summary>
        [DataMember(Name = "createdDateAsString")]
        [BsonIgnore]
        public string CreatedDateAsString { get; set; }

        #endregion "+ Public Properties +"
    }

    /// <summary>
    /// Defines the <see cref="VariantCollection" />.
    /// </summary>
    [Serializable]
    [DataContract(Name = "VariantCollection", Namespace = "")]
    public class VariantCollection
    {
        #region "+ Public Properties +"

        /// <summary>
        /// Gets or sets the SourceVariantCollection.
        /// </summary>
        [DataMember(Name = "sourceVariantCollection")]
        public List<Variant> SourceVariantCollection { get; set; }

        /// <summary>
        /// Gets or sets the TargetVariantCollection.
        /// </summary>
        [DataMember(Name = "targetVariantCollection")]
        public List<Variant> TargetVariantCollection { get; set; }

        #endregion "+ Public Properties +"
    }

    /// <summary>
    /// Defines the <see cref="CreateVersionPackageInfo" />
    /// </summary>
    [DataContract(Name = "createVersionPackageInfo", Namespace = "")]
    public class CreateVersionPackageInfo
    {
        #region "+ Public Properties +"

        /// <summary>
        /// Gets or sets the RootElements
        /// </summary>
        [DataMember(Name = "rootElements")]
        public List<RevWorkItemInfo> RootElements { get; set; }

        #endregion "+ Public Properties +"
    }

    /// <summary>
    /// This class has no Serializable or Bson attributes, so it takes part only in the DataContract
    /// JSON exchange. Unlike most contracts here it sets no empty Namespace, so the default
    /// contract namespace applies.
    /// </summary>
    [DataContract(Name = "HierarchyFieldsInfo")]
    public class HierarchyFieldsInfo
    {
        #region "+ Public Properties +"

        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the RefName.
        /// </summary>
        [DataMember(Name = "refName")]
        public string RefName { get; set; }

        /// <summary>
        /// Gets or sets the Label.
        /// </summary>
        [DataMember(Name = "label")]
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the Type.
        /// </summary>
        [DataMember(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the HierarchyType.
        /// </summary>
        [DataMember(Name = "hierarchyType")]
        public HierarchyType HierarchyType { get; set; }

        /// <summary>
        /// Gets or sets the HierarchicalValues.
        /// </summary>
        [DataMember(Name = "hierarchicalValues")]
        public List<ItemHierarchy> HierarchicalValues { get; set; }

        #endregion "+ Public Properties +"
    }
}
