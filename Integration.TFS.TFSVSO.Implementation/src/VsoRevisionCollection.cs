/*
 * Loads all revisions of one work item from the work item tracking service once, at construction,
 * and keeps them as VsoRevision objects. Each of these wraps its own VsoWorkItem, built from the
 * shared project, field definitions, relation types and user info. Lookups then run on that
 * in-memory list: by position, by service revision number, or by field. The field lookup finds,
 * for each requested field id, the last revision in list order, at or above a given revision
 * number, in which that field's value differs from its original value.
 */
using Torrarix.TfsClients.Api;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Integration.TFS.TFSVSO.Implementation
{
    class VsoRevisionCollection : Torrarix.TfsClients.Api.IRevisionCollection
    {
        private Classes.WITrackingHttpClientParam mWiTrackingHttpClientParam;
        private List<VsoRevision> mVsoRevisions = new List<VsoRevision>();
        private int mWorkItemId = -1;
        private IDictionary<string, WorkItemRelationType> mRelationTypes;
        private List<WorkItemField> mWorkItemFields;
        private ILoggedInUserInfo mUserInfo;
        private VsoWIProject mVsoWiProject;

        #region cTor
        public VsoRevisionCollection(Classes.WITrackingHttpClientParam wiTrackingHttpClientParam, VsoWIProject wiProject, List<WorkItemField> workItemFields, int workItemId, IDictionary<string, WorkItemRelationType> relationTypes, ILoggedInUserInfo userInfo)
        {
            mWiTrackingHttpClientParam = wiTrackingHttpClientParam;
            mWorkItemId = workItemId;
            mRelationTypes = relationTypes;
            mWorkItemFields = workItemFields;
            mUserInfo = userInfo;
            mVsoWiProject = wiProject;
            // Must stay after the field assignments, because PopulateItems reads the client
            // parameters, project, fields, relation types and user info.
            PopulateItems();
        }

        #endregion

        private void PopulateItems()
        {
            WorkItemTrackingHttpClient workItemTrackingHttpClient =
                new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri,
                    TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));

            // Blocks on the asynchronous call; each returned WorkItem is one revision, and its
            // list position becomes that revision's Index.
            List<WorkItem> workItems = workItemTrackingHttpClient.GetRevisionsAsync(mWorkItemId).Result;
            for (int i = 0; i < workItems.Count; i++)
            {
                mVsoRevisions.Add(new VsoRevision(new VsoWorkItem(mWiTrackingHttpClientParam, mVsoWiProject, mWorkItemFields, workItems[i],
                    mRelationTypes, mUserInfo), i));
            }
        }

        public int Count
        {
            get { return mVsoRevisions.Count; }
        }

        public IRevision this[int index]
        {
            get { return mVsoRevisions[index]; }
        }

        public bool Contains(IRevision value)
        {
            return mVsoRevisions.Contains<IRevision>(value);
        }

        public int IndexOf(IRevision value)
        {
            // Because of the cast, an IRevision implemented by another class throws
            // InvalidCastException instead of returning -1.
            return mVsoRevisions.IndexOf((VsoRevision) value);
        }

        public IRevision FindByVersion(int revVersion)
        {
            VsoRevision retValue = null;
            var result = mVsoRevisions.Where(c => c.Version == revVersion);
            retValue = result.FirstOrDefault();
            return retValue;
        }

        public IRevision[] FindMostRecentUpdatedRevisionForField(int offsetRevId, int[] FieldIds)
        {
            Hashtable locHashTable = new Hashtable();

            Helper.IsNull(offsetRevId);
            Helper.IsNull(FieldIds);

            // Walks from the last revision backwards and stops at the first one whose version is
            // below offsetRevId.
            for (int i = mVsoRevisions.Count - 1; i >= 0; i--)
            {
                var revObj = mVsoRevisions[i].Version;
                int id = Convert.ToInt32(revObj);
                if (id < offsetRevId)
                    break;
                var rev = mVsoRevisions[i];
                IRevision mostRecentUpdatedRev = null;

                for (int j = 0; j < FieldIds.Length; j++)
                {
                    int fieldId = FieldIds[j];
                    // A field already recorded was changed in a later revision, which wins;
                    // skipping here also stops a repeated id in FieldIds from being added to the
                    // table twice.
                    if (locHashTable.ContainsKey(fieldId))
                        continue;
                    //get field from rev
                    IField fieldInWi = rev.Fields.GetById(fieldId);
                    if (Equals(fieldInWi.Value, fieldInWi.OriginalValue))
                        continue;

                    if (mostRecentUpdatedRev == null)
                        mostRecentUpdatedRev = rev;
                    locHashTable.Add(fieldId, mostRecentUpdatedRev);
                }
            }
            //return result of the recent updated revs
            var retRev = new IRevision[FieldIds.Length];
            // Example: versions 1 to 5, offsetRevId 3 and fields A and B, where revision 5 changes
            // B and revision 4 changes A and B. The result is [revision 4, revision 5] in FieldIds
            // order, and a field unchanged in versions 3 to 5 gives null.
            for (int i = 0; i < FieldIds.Length; i++)
            {
                var fieldId = FieldIds[i];
                if (locHashTable.ContainsKey(fieldId))
                {
                    IRevision value = locHashTable[fieldId] as IRevision;
                    retRev[i] = value;
                }
                else
                {
                    retRev[i] = null;
                }
            }
            return retRev;
            
        }
    }
}
