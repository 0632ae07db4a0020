namespace torneTo.Web.Common.Entities.RevisionLink
{
    using System;
    using System.Collections.Generic;
    using MongoDB.Bson.Serialization.Attributes;

    /// <summary>
    /// A change made in one version package (Type, e.g. an insert) that is to be propagated to the
    /// targets (TargetIds, at the Level, e.g. version packages), with the exceptions it raised.
    /// </summary>
    [Serializable]
    [BsonIgnoreExtraElements]
    public class PropagationInfo
    {
        public const string COLLECTION_NAME = "PropagationInfo";

        public const string LEVEL_VERSION_PACKAGE = "VersionPackage";

        public const string TYPE_INSERT = "Insert";

        [BsonId]
        public string Id { get; set; }

        public string CollectionId { get; set; }

        public string Level { get; set; }

        public string Type { get; set; }

        public List<string> TargetIds { get; set; }

        public int WorkitemId { get; set; }

        public int UserId { get; set; }

        public List<PropagationExceptionInfo> ExceptionDetails { get; set; }

        public string AddedBy { get; set; }

        public System.DateTime AddedDateUtc { get; set; }
    }
}
