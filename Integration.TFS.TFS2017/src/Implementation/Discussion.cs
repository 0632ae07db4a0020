using System;
using torneTo.Web.Common;
using Torrarix.TfsClients.Api;

namespace Integration.TFS.TFS2017.Implementation
{
    /// <summary>
    /// Represents a single discussion on a WorkItem
    /// </summary>
    internal class Discussion : IDiscussion
    {
        #region Fields

        private string mAddedBy;
        private string mComment;
        private DateTime mAddDate;

        #endregion

        /// <summary>
        /// Values are stored as given and never changed; null author or comment is not checked and
        /// is passed through unchanged.
        /// </summary>
        internal Discussion(string addedBy, string comment, DateTime addDate)
        {
            mAddedBy = addedBy;
            mComment = comment;
            mAddDate = addDate;
        }

        #region Properties

        /// <summary>
        /// The UserName of the author of the discussion
        /// </summary>
        public string AddedBy
        {
            get { return mAddedBy; }
        }

        /// <summary>
        /// The comment of the discussion
        /// </summary>
        public string Comment
        {
            get { return mComment; }
        }

        /// <summary>
        /// Date of the revision that carried the comment, parsed from its ChangedDate field by the
        /// collection that builds it.
        /// </summary>
        public DateTime AddDate
        {
            get { return mAddDate; }
        }

        #endregion

    }
}
