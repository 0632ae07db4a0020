using MongoDB.Bson.Serialization.Attributes;

using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.RevisionLink
{
    /// <summary>
    /// Defines the <see cref="RevLink" />.
    /// </summary>
    [Serializable] 
    [DataContract(Name = "revLink", Namespace = "")]
    public class RevLink
    {
        #region "+ Public Static Properties +"

        /// <summary>
        /// This names the document database collection for RevLink records. It is a mutable public
        /// static, so reassigning it moves all later access through it. The class has no
        /// BsonIgnoreExtraElements attribute, so a stored document with a field this class lacks
        /// fails to deserialize. Id is the BSON key and also goes out as "id" in JSON.
        /// </summary>
        public static string COLLECTION_NAME = "RevLink";

        #endregion "+ Public Static Properties +"

        #region "+ Public Properties +"

        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        [DataMember(Name = "id")]
        [BsonId]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the CollectionId.
        /// </summary>
        [DataMember(Name = "collectionId")]
        public string CollectionId { get; set; }

        /// <summary>
        /// Gets or sets the LastUpdatedBy.
        /// </summary>
        [DataMember(Name = "lastUpdatedBy")]
        public string LastUpdatedBy { get; set; }

        /// <summary>
        /// Gets or sets the LastUpdatedUtc.
        /// </summary>
        [DataMember(Name = "lastUpdatedUtc")]
        public System.DateTime LastUpdatedUtc { get; set; }

        /// <summary>
        /// Gets or sets the AddedDateUtc.
        /// </summary>
        [DataMember(Name = "addedDateUtc")]
        public System.DateTime AddedDateUtc { get; set; }

        /// <summary>
        /// Gets or sets the AddedBy.
        /// </summary>
        [DataMember(Name = "addedBy")]
        public string AddedBy { get; set; }

        /// <summary>
        /// Gets or sets the FromWorkItem.
        /// </summary>
        [DataMember(Name = "fromWorkItem")]
        public RevWorkItemInfo FromWorkItem { get; set; }

        /// <summary>
        /// Gets or sets the ToWorkItem.
        /// </summary>
        [DataMember(Name = "toWorkItem")]
        public RevWorkItemInfo ToWorkItem { get; set; }

        /// <summary>
        /// Gets or sets the LinkType.
        /// </summary>
        [DataMember(Name = "linkType")]
        public string LinkType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether ToBeDeleted.
        /// </summary>
        [DataMember(Name = "toBeDeleted")]
        public bool ToBeDeleted { get; set; }

        [DataMember(Name = "iterationPath")]
        public string IterationPath { get; set; }

        [DataMember(Name = "parameterValues")]
        public System.Collections.Generic.List<RevParameterValue> ParameterValues { get; set; }
    }
    #endregion "+ Public Properties +"
}
