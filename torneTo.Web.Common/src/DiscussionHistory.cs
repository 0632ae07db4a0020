/*
 * Data contracts for a discussion history: DiscussionModelCollection is a list of DiscussionModel
 * entries, each holding text, author details and flags under fixed wire names. No logic runs here,
 * and members left unset stay null or false.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Subclassing List adds no behavior; the attribute only gives the collection its wire name,
    /// with no XML namespace.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "discussionmodelcollection", Namespace = "")]
    public class DiscussionModelCollection : List<DiscussionModel>
    {
    }

    [Serializable]
    [DataContract(Name = "discussionModel", Namespace = "")]
    public class DiscussionModel
    {
        [DataMember(Name = "timestamp")]
        public string TimeStamp { get; set; }

        [DataMember(Name = "content")]
        public string Content { get; set; }

        [DataMember(Name = "actualContent")]
        public string ActualContent { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "userDetails")]
        public TfsUserInfo UserDetails { get; set; }

        [DataMember(Name = "exists")]
        public bool Exists { get; set; }

        [DataMember(Name = "imageurl")]
        public string ImageUrl { get; set; }

        [DataMember(Name = "accountName")]
        public string AccountName { get; set; }
    }
}
