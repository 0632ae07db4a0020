using System;
using System.Collections.Generic;
using System.Security;

namespace Integration.TFS.TFS2017.Implementation
{
    using Torrarix.TfsClients.Api;
    using System.Net;

    /// <summary>
    /// ScChangeset wraps the baseline tfs Api (Microsoft.TeamFoundation.VersionControl.Client.Changeset),
    /// and provides implementation details of ISCChangeset.
    /// </summary>
    internal sealed class ScChangeset : ISCChangeset
    {
        private Microsoft.TeamFoundation.VersionControl.Client.Changeset mChangeset;
        private WIProject mWiProject;
        private ICredentials mCredentials;

        /// <summary>
        /// Creates a ScChangeset given a VersionControl changeset, and a WIProject.
        /// </summary>
        public ScChangeset(Microsoft.TeamFoundation.VersionControl.Client.Changeset changeSet, WIProject wiProject, ICredentials credentials)
        {
            mWiProject = wiProject;
            mChangeset = changeSet;
            mCredentials = credentials;
        }

        /// <summary>
        /// The VersionControl ChangeSet object that this is wrapping.
        /// </summary>
        internal Microsoft.TeamFoundation.VersionControl.Client.Changeset ChangesetInternal
        {
            get
            {
                return this.mChangeset;
            }
        }

        /// <summary>
        /// The unique ID of the referenced artifact.
        /// The url will look something like this:
        /// vstfs:///VersionControl/Changeset/35633
        /// </summary>
        public Uri ArtifactUri
        {
            get 
            {
                return this.mChangeset.ArtifactUri;
            }
        }

        /// <summary>
        ///  The unique Changeset number of the Changeset.
        ///  This Id is assigned by TFS when the Changeset is created.
        /// </summary>
        public int ChangesetId
        {
            get
            {
                return this.mChangeset.ChangesetId;
            }
        }

        /// <summary>
        /// The changeset comment.
        /// </summary>
        public string Comment
        {
            get
            {
                return this.mChangeset.Comment;
            }
        }

        /// <summary>
        ///  The account name of the changeset committer.
        /// </summary>
        public string Committer
        {
            get
            {
                return this.mChangeset.Committer;
            }
        }

        /// <summary>
        /// The time the Changeset was created on the server.
        /// </summary>
        public DateTime CreationDate
        {
            get
            {
                return this.mChangeset.CreationDate;
            }
        }

        /// <summary>
        /// The account name of the changeset owner.
        /// </summary>
        public string Owner
        {
            get
            {
                return this.mChangeset.Owner;
            }
        }

        /// <summary>
        /// The work items that were associated with this Changeset,
        /// will be an array of length zero if no work items are associated 
        /// with this changeset.
        /// </summary>
        public IWorkItem[] WorkItems
        {
            get
            {
                // May be null, in which case an empty array is returned instead of null.
                var workItems = mChangeset.WorkItems;
                if (workItems == null)
                {
                    return new IWorkItem[] { };
                }
                List<Tuple<int, DateTime, int?, DateTime?>> items = new List<Tuple<int, DateTime, int?, DateTime?>>();

                foreach (var workItem in workItems)
                {
                    // The ChangedDate of each item is passed so that update ids can be looked up
                    // in a single call for all of them.
                    items.Add(new Tuple<int, DateTime, int?, DateTime?>(workItem.Id, workItem.ChangedDate, null, null));
                }

                // The indexer below requires this result to hold every work item id, or a
                // KeyNotFoundException is thrown.
                Dictionary<int, int> workItemUpdateIdDictionary = mWiProject.GetWorkItemsUpdateIds(items);
                
                IWorkItem[] wi = new IWorkItem[workItems.Length];
                
                for (int i = 0; i < workItems.Length; i++)
                {
                    wi[i] = new WorkItem(workItems[i], mWiProject, mCredentials, workItemUpdateIdDictionary[workItems[i].Id]);
                }
                return wi;
            }
        }
    }
}
