/*
 * Builds a read-only list of discussion entries for one server work item from its revision
 * history, and writes new comments back through the History field. The constructor loads the list
 * once, AddComment saves and then reloads it, and Refresh reloads it on request. Each load clears
 * the list and rebuilds it from every revision. The newest comment is read straight from the last
 * revision rather than from the cached list. Enumeration, the indexer and Count all read the
 * cached list, so they reflect the last load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

using torneTo.Web.Common;
using Torrarix.TfsClients.Api;

namespace Integration.TFS.TFS2017.Implementation
{
    /// <summary>
    /// Represents a discussion collection associated with a WorkItem
    /// </summary>
    internal class DiscussionCollection : IDiscussionCollection
    {
        /// <summary>
        /// Set once by the constructor; every load and every write goes through this work item.
        /// </summary>
        private Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem mServerWorkItem = null;
        /// <summary>
        /// Rebuilt by each load; holds only revisions with a non-empty History value, in revision
        /// order.
        /// </summary>
        private List<Discussion> mDiscussions = new List<Discussion>();

        internal DiscussionCollection(Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem serverWorkItem)
        {
            mServerWorkItem = serverWorkItem;

            // A failure while loading is logged and swallowed, so construction still succeeds and
            // the list keeps whatever entries were added before the failure, possibly none.
            try
            {
                GetAllDiscussions();
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
        }

        private void GetAllDiscussions()
        {
            Microsoft.TeamFoundation.WorkItemTracking.Client.Field revisionHistoryField, revisionChangedByField;
            Discussion discussion = null;

            // Refresh discussion list
            mDiscussions.Clear();

            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Revision revision in mServerWorkItem.Revisions)
            {
                revisionHistoryField = revision.Fields[CoreField.History];
                // A revision with no History field is skipped with a warning; one whose History
                // value is null or empty is skipped silently, since it carries no comment.
                if (revisionHistoryField == null)
                {
                    Helper.Log(LogLevel.Warn, string.Format("History field not found in Revision: ({0}) WorkItem with ID: ({1})."
                        , revision.WorkItem.Rev, mServerWorkItem.Id));
                    continue;
                }

                if (revisionHistoryField != null && revisionHistoryField.Value != null && !String.IsNullOrEmpty(revisionHistoryField.Value.ToString()))
                {
                    revisionChangedByField = revision.Fields[CoreField.ChangedBy];
                    string commentAuthor;
                    // The author comes from ChangedBy when that field has a value; otherwise it
                    // falls back to the revision's tag line with the edit wording stripped.
                    if (revisionChangedByField?.Value == null)
                    {
                        commentAuthor = revision.GetTagLine();
                        commentAuthor = FilterAddedByValue(commentAuthor);
                        Helper.Log(LogLevel.Warn, string.Format("ChangedBy field not found in Revision: ({0}) WorkItem with ID: ({1})."
                            , revision.WorkItem.Rev, mServerWorkItem.Id));
                    }
                    else
                    {
                        commentAuthor = revisionChangedByField.Value.ToString();
                    }

                    // ChangedDate is turned into a string and parsed back into a DateTime.
                    discussion = new Discussion(commentAuthor, revisionHistoryField.Value.ToString(),
                            DateTime.Parse(revision.Fields[CoreField.ChangedDate].Value.ToString()));
                    mDiscussions.Add(discussion);
                }
            }
        }

        /// <summary>
        /// Reduces a tag line to a name. For "Edited by A on behalf of B", removing "Edited by "
        /// gives "A on behalf of B"; the lower-cased search finds "on behalf of" at index 2, and
        /// the trimmed prefix is "A". Null or empty input comes back unchanged.
        /// </summary>
        private string FilterAddedByValue(string tagLine)
        {
            if (!string.IsNullOrEmpty(tagLine))
            {
                tagLine = tagLine.Replace("Edited by ", string.Empty);
                var index = tagLine.ToLower().IndexOf("on behalf of", StringComparison.CurrentCulture);
                if (index >= 0) tagLine = tagLine.Substring(0, index).Trim();
            }
            return tagLine;
        }

        /// <summary>
        /// Reloads the cache from the work item as it stands now, replacing all earlier entries.
        /// </summary>
        internal void Refresh()
        {
            GetAllDiscussions();
        }

        #region IDiscussionCollection Members

        /// <summary>
        /// Adds a comment to a WorkItem, overriding any comment fields that might be marked as required
        /// </summary>
        /// <param name="comment">The comment to be addded</param>
        /// <returns></returns>
        public IDiscussion AddComment(string comment)
        {
            Microsoft.TeamFoundation.WorkItemTracking.Client.Field historyField = mServerWorkItem.Fields[CoreField.History];
            // With no History field nothing is saved, and the newest existing comment is returned
            // instead of the new one.
            if (historyField == null)
            {
                Helper.Log(LogLevel.Warn, string.Format("History field not found in WorkItem with ID: ({0})."
                    , mServerWorkItem.Id));
                return GetLastAddedDisucssion();
            }

            // Setting History and saving creates a new revision, which becomes the last revision
            // read by GetLastAddedDisucssion.
            historyField.Value = comment;

            mServerWorkItem.Save();

            // We need to retrieve the revision history again in case
            // multiple comments were added to the same workitem.
            // We can not rely solely on the wi.Revisions property to
            // tell us if this is the case.
            GetAllDiscussions();
            return GetLastAddedDisucssion();
        }

        /// <summary>
        /// Only assigns the History value and does not save, so the comment reaches the server only
        /// when the work item is saved elsewhere; both branches return null.
        /// </summary>
        public IDiscussion SetComment(string comment)
        {
            Microsoft.TeamFoundation.WorkItemTracking.Client.Field historyField = mServerWorkItem.Fields[CoreField.History];
            if (historyField == null)
            {
                Helper.Log(LogLevel.Warn, string.Format("History field not found in WorkItem with ID: ({0})."
                    , mServerWorkItem.Id));
                return null;
            }

            historyField.Value = comment;
            return null;
        }

        /// <summary>
        /// Builds a new Discussion from the last revision without adding it to the cache. The
        /// author always comes from the filtered tag line, never from ChangedBy, and a missing
        /// History field gives an empty comment.
        /// </summary>
        private IDiscussion GetLastAddedDisucssion()
        {
            Microsoft.TeamFoundation.WorkItemTracking.Client.Field revisionHistoryField;
            Microsoft.TeamFoundation.WorkItemTracking.Client.Revision revision = mServerWorkItem.Revisions[mServerWorkItem.Revisions.Count - 1];
            revisionHistoryField = revision.Fields[CoreField.History];

            if (revisionHistoryField == null)
            {
                Helper.Log(LogLevel.Warn, string.Format("History field not found in Revision: ({0}) WorkItem with ID: ({1})."
                    , revision.WorkItem.Rev, mServerWorkItem.Id));
            }

            string commentAuthor = revision.GetTagLine();
            commentAuthor = FilterAddedByValue(commentAuthor);
            Discussion discussion = new Discussion(commentAuthor, revisionHistoryField?.Value.ToString() ?? string.Empty
                , DateTime.Parse(revision.Fields[CoreField.ChangedDate].Value.ToString()));
            return discussion;
        }

        #endregion

        #region IEnumerable<IDiscussion> Members

        /// <summary>
        /// Both enumerators walk the cached list, so a reload during enumeration makes them throw
        /// on the next step.
        /// </summary>
        public IEnumerator<IDiscussion> GetEnumerator()
        {
            return mDiscussions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return mDiscussions.GetEnumerator();
        }

        #endregion

        #region Indexed Property

        /// <summary>
        /// Indexer to get a specific discussion from the collection
        /// </summary>
        public IDiscussion this[int index]
        {
            get { return mDiscussions[index]; }
        }

        /// <summary>
        /// Returns number of items in colleciton.
        /// </summary>
        public int Count
        {
            get { return mDiscussions.Count; }
        }

        #endregion
    }
}
