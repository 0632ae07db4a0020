namespace Integration.Mongo.RevisionLink
{
    using System;
    using System.Collections.Generic;
    using MongoDB.Bson.Serialization.Attributes;
    using torneTo.Web.Common.Entities.RevisionLink;

    /// <summary>
    /// A link from one version package to another as kept in MongoDB (RevModelController of
    /// Integration.Mongo returns them). It lives here, in the bottom part, because the version
    /// package source-control file of torneTo.Web.Common carries a list of them.
    /// </summary>
    [Serializable]
    [BsonIgnoreExtraElements]
    public class RevPackageToPackageLink
    {
        [BsonId]
        public string Id { get; set; }
        public string CollectionId { get; set; }
        public string FromPackageId { get; set; }
        public string ToPackageId { get; set; }
        public string LinkType { get; set; }
        public RevPropagationType PropagationType { get; set; }
        public string AddedBy { get; set; }
        public DateTime AddedDateUtc { get; set; }
        public string LastUpdatedBy { get; set; }
        public DateTime LastUpdateDateUtc { get; set; }
        public List<LinkCommentInfo> Comments { get; set; }
    }
}
