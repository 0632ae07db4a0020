using Torrarix.TfsClients.Api;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System;
using System.Collections;
using System.Net;

namespace Integration.TFS.TFS2017.Implementation
{
    /// <summary>
    /// Wraps a client revision; each collection property builds a new wrapper on every read.
    /// </summary>
    class Revision : IRevision
    {
        Microsoft.TeamFoundation.WorkItemTracking.Client.Revision _revision;
        WIProject mWiProject;
        ICredentials mCredentials;

        internal Revision(Microsoft.TeamFoundation.WorkItemTracking.Client.Revision rev, WIProject wiProject, ICredentials credentials)
        {
            _revision = rev;
            mWiProject = wiProject;
            mCredentials = credentials;
        }

        internal Microsoft.TeamFoundation.WorkItemTracking.Client.Revision LocalRevision
        {
            get { return _revision; }
        }

        #region IRevision Members
        /// <summary>
        /// collection of all attachments for given revision.
        /// </summary>
        public IAttachmentCollection Attachments
        {
            get
            {
                IAttachmentCollection col = new AttachmentCollection(_revision.Attachments, mCredentials);
                return col;
            }
        }

        /// <summary>
        /// collection of all fields for given revision.
        /// </summary>
        public IFieldCollection Fields
        {
            get
            {
                IFieldCollection col = new FieldCollection(_revision.Fields);
                return col;
            }
        }

        /// <summary>
        /// index for a given revision.
        /// </summary>
        public Int32 Index
        {
            get { return _revision.Index; }
        }

        /// <summary>
        /// collection of all links for given revision.
        /// </summary>
        public ILinkCollection Links
        {
            // Shares the project and credentials so links read from this revision can resolve link
            // types and open work items.
            get { return new LinkCollection(_revision.Links, mWiProject, mCredentials); }
        }

        /// <summary>
        /// work item associated with this revision
        /// </summary>
        public IWorkItem WorkItem
        {
            get
            {
                // Looks up an update id from the work item id, changed date and revision, passing
                // a default DateTime as the last argument.
                IWorkItem wi = new WorkItem(_revision.WorkItem, mWiProject, mCredentials, mWiProject.GetWorkItemUpdateId(_revision.WorkItem.Id, _revision.WorkItem.ChangedDate, _revision.WorkItem.Revision, new DateTime()),true);
                return wi;
            }
        }

        /// <summary>
        /// generates the tag line for this revision.
        /// </summary>
        /// <returns></returns>
        public string GetTagLine()
        {
            return _revision.GetTagLine();
        }
        #endregion // IRevision Members

        #region IEditableRevision Members

        /// <summary>
        /// Gets the Version number of the given Revision.
        /// </summary>
        public int Version
        {
            get
            {
                // Reads the "Rev" field by name, while RevisionCollection reads the same number by
                // field id 8.
                Object ver = _revision.Fields["Rev"].Value;
                // Convert.ToInt32 returns 0 for a null value.
                return Convert.ToInt32(ver);
            }
        }
        #endregion //IRevision Members
    }

    /// <summary>
    /// TORNETO TFS API: Collection of Revision items.
    /// </summary>
    class RevisionCollection : IRevisionCollection
    {
        Microsoft.TeamFoundation.WorkItemTracking.Client.RevisionCollection revCollection;
        WIProject mWiProject;
        ICredentials mCredentials;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="revCol"></param>
        /// <param name="_wiProject"></param>
        /// <param name="credentials"></param>
        internal RevisionCollection(Microsoft.TeamFoundation.WorkItemTracking.Client.RevisionCollection revCol, WIProject _wiProject, ICredentials credentials)
        {
            revCollection = revCol;
            mWiProject = _wiProject;
            mCredentials = credentials;
        }

        internal Microsoft.TeamFoundation.WorkItemTracking.Client.RevisionCollection LocalRevisionCollection
        {
            get { return revCollection; }
        }
        #region IRevisionCollection Members
        /// <summary>
        /// Gets the count of Revisions in the Collection
        /// </summary>
        public int Count
        {
            get
            {
                return revCollection.Count;
            }
        }

        /// <summary>
        /// Gets the revision at the specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public IRevision this[int index]
        {
            get
            {
                IRevision res = new Revision(revCollection[index], mWiProject, mCredentials);

                return res;
            }
        }

        /// <summary>
        /// Determines whether element is in the collection.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Contains(IRevision value)
        {
            // Requires the concrete Revision wrapper; other IRevision implementations throw
            // InvalidCastException.
            Microsoft.TeamFoundation.WorkItemTracking.Client.Revision rev = ((Revision)value).LocalRevision;
            return revCollection.Contains(rev);
        }

        /// <summary>
        /// Determines the index of a specific item in the collection.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int IndexOf(IRevision value)
        {
            Microsoft.TeamFoundation.WorkItemTracking.Client.Revision rev = ((Revision)value).LocalRevision;
            return revCollection.IndexOf(rev);
        }

        /// <summary>
        /// This method find the revision as per TFS Revision version no
        /// </summary>
        /// <param name="revVersion"></param>
        /// <returns></returns>
        public IRevision FindByVersion(int revVersion)
        {
            Helper.IsNull(revVersion);
            // A linear scan; the first revision whose field 8 equals revVersion is returned, null
            // when none does.
            for (int i = 0; i < revCollection.Count; i++)
            {
                Object tmp = revCollection[i].Fields.GetById(8).Value;
                int ver = Convert.ToInt32(tmp);
                if (ver == revVersion)
                {
                    IRevision res = new Revision(revCollection[i], mWiProject, mCredentials);
                    return res;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds, for each given field, the most recent revision at or after the offset that changed it.
        /// </summary>
        /// <param name="offsetRevId"></param>
        /// <param name="FieldIds"></param>
        /// <returns></returns>
        public IRevision[] FindMostRecentUpdatedRevisionForField(int offsetRevId, int[] FieldIds)
        {
            // Maps field id to the first matching revision found, so each field keeps its most
            // recent change.
            Hashtable tmpMatch = new Hashtable();
            Helper.IsNull(offsetRevId);
            Helper.IsNull(FieldIds);
            // Walks newest to oldest and stops at the first revision below offsetRevId; the scan
            // assumes versions go up with the index.
            for (int i = revCollection.Count - 1; i >= 0; i--)
            {
                Object val = revCollection[i].Fields.GetById(8).Value;
                int rev = Convert.ToInt32(val);
                if (rev < offsetRevId)
                {
                    break;
                }
                Microsoft.TeamFoundation.WorkItemTracking.Client.Revision rev2 = revCollection[i];
                // One wrapper per revision is shared by every field it changed.
                IRevision edit = null;
                for (int j = 0; j < FieldIds.Length; j++)
                {
                    int id = FieldIds[j];
                    if (!tmpMatch.ContainsKey(id))
                    {
                        Microsoft.TeamFoundation.WorkItemTracking.Client.Field fld = rev2.Fields.GetById(id);
                        // Object.Equals treats two nulls as equal, so clearing an empty field does
                        // not count as a change.
                        if (!Object.Equals(fld.Value, fld.OriginalValue))
                        {
                            if (edit == null)
                            {
                                edit = new Revision(rev2, mWiProject, mCredentials);
                            }
                            tmpMatch.Add(id, edit);
                        }
                    }
                }
            }
            // Results line up with FieldIds; an id with no change in range gives null at its
            // position, and a repeated id gets the same revision in each place.
            IRevision[] retVal = new IRevision[FieldIds.Length];
            for (int i = 0; i < FieldIds.Length; i++)
            {
                int id = FieldIds[i];
                if (tmpMatch.ContainsKey(id))
                {
                    IRevision tmp = tmpMatch[id] as IRevision;
                    retVal[i] = tmp;
                }
                else
                {
                    retVal[i] = null;
                }
            }
            return retVal;
        }
        #endregion //IRevisionCollection Members
    }
}
