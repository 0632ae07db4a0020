namespace torneTo.Web.Common.Entities.RevisionLink
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>A comment on a link between version packages, with when it was made.</summary>
    [Serializable]
    [DataContract(Namespace = "", Name = "linkCommentInfo")]
    public class LinkCommentInfo
    {
        [DataMember(Name = "comment")]
        public string Comment { get; set; }

        [DataMember(Name = "commentDate")]
        public System.DateTime CommentDate { get; set; }
    }
}
