/*
 * Holds one discussion entry as a read-only object: who added it, the comment text and when it was
 * added. The constructor sets the three fields once, and the IDiscussion getters only return them.
 */
using Torrarix.TfsClients.Api;
using System;

namespace Integration.TFS.TFSVSO.Implementation {
    internal class Discussion : IDiscussion {

        private string mAddedBy;
        private string mComment;
        private DateTime mAddDate;

        /// <summary>
        /// Values are stored exactly as passed, with no null or range checks.
        /// </summary>
        internal Discussion(string addedBy, string comment, DateTime addDate) {
            mAddedBy = addedBy;
            mComment = comment;
            mAddDate = addDate;
        }

        #region IDiscussion Members

        public string AddedBy {
            get {
                return mAddedBy;
            }
        }

        public string Comment {
            get {
                return mComment;
            }
        }

        public DateTime AddDate {
            get {
                return mAddDate;
            }
        }

        #endregion
    }
}
