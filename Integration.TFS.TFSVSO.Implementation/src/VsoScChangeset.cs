/*
 * Presents a version control changeset through ISCChangeset, reading the id, comment, date, URL
 * and the unique names of author and committer straight from the wrapped TfvcChangeset. The
 * associated work items are not cached. Each read of WorkItems collects their ids from the
 * changeset and fetches the full items from the work item tracking service. It then loads the
 * relation types and wraps each item in a VsoWorkItem, using the field definitions its project
 * holds for that item's type.
 */
using Torrarix.TfsClients.Api;
using Integration.TFS.TFSVSO.Classes;
using torneTo.Web.Common;
using Microsoft.TeamFoundation.SourceControl.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Integration.TFS.TFSVSO.Implementation
{
    class VsoScChangeset : Torrarix.TfsClients.Api.ISCChangeset
    {

        private TfvcChangeset mTfvcChangeset;
        private WITrackingHttpClientParam mWiTrackingHttpClientParam;
        private ILoggedInUserInfo mUserInfo;
        private VsoWIProject mVsoWiProject;
        #region internal
        internal VsoScChangeset(WITrackingHttpClientParam wiTrackingHttpClientParam, VsoWIProject vsoWiProject, TfvcChangeset tfvcChangeset, ILoggedInUserInfo userInfo)
        {
            mWiTrackingHttpClientParam = wiTrackingHttpClientParam;
            mTfvcChangeset = tfvcChangeset;
            mUserInfo = userInfo;
            mVsoWiProject = vsoWiProject;
        }
        #endregion internal

        private WorkItem[] GetWorkItems()
        {
            AssociatedWorkItem[] associatedWorkItems = mTfvcChangeset.WorkItems.ToArray();
            List<int> ids = new List<int>();
            foreach (var associatedWorkItem in associatedWorkItems)
            {
                ids.Add(associatedWorkItem.Id);
            }
            var wiTrackingHttpClient =
                new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
            // Each call creates a new client with credentials from the stored parameters and
            // requests the items with all expansions.
            return wiTrackingHttpClient.GetWorkItemsAsyncCustom(
                ids, WorkItemExpand.All).ToArray();
        }


        public Uri ArtifactUri
        {
            get
            {
                // The Uri constructor throws if the changeset URL is null or not a valid absolute
                // URI.
                return new Uri(mTfvcChangeset.Url);
            }
        }

        public int ChangesetId
        {
            get { return mTfvcChangeset.ChangesetId; }
        }

        public string Comment
        {
            get { return mTfvcChangeset.Comment; }
        }

        public string Committer
        {
            get { return mTfvcChangeset.CheckedInBy.UniqueName; }
        }

        public DateTime CreationDate
        {
            get { return mTfvcChangeset.CreatedDate; }
        }

        public string Owner
        {
            get { return mTfvcChangeset.Author.UniqueName; }
        }

        public IWorkItem[] WorkItems
        {
            get
            {
                List<VsoWorkItem> retWorkItems = new List<VsoWorkItem>();
                var workItems = GetWorkItems();
                // Relation types are fetched once per read and shared by all wrapped items, while
                // field definitions are looked up per item type.
                var relationTypes = TFSUtility.GetRelationTypes(mWiTrackingHttpClientParam);
                for (int i = 0; i < workItems.Length; i++)
                {
                    retWorkItems.Add(new VsoWorkItem(mWiTrackingHttpClientParam, mVsoWiProject, mVsoWiProject.GetWorkItemFields(workItems[i].GetWorkItemType()), workItems[i]
                        ,   relationTypes, mUserInfo));
                }
                // Each read builds new VsoWorkItem objects, so two reads never return the same
                // instances.
                return retWorkItems.ToArray();
            }
        }
    }
}
