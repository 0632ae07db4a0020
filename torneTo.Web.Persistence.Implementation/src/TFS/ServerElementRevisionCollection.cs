/*
 * Adapts a work item's revision collection, wrapping each returned revision in a
 * ServerElementRevision that carries the same project, team field map, user info and collection
 * id. Contains and IndexOf identify a revision by index, version and work item id together, and
 * hand the first stored match to the underlying collection. The find methods wrap whatever the
 * underlying lookups return.
 */
using System.Collections.Generic;
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;

namespace torneTo.Web.Persistence.Implementation.TFS
{
	public class ServerElementRevisionCollection : IServerElementRevisionCollection
	{
		IRevisionCollection mRevisionCollection;
		IWIProject mWiProject;
		Dictionary<string, List<string>> mTeamField;
		TfsUserInfo mTfsLoggedInUserInfo;
		string mCollectionId;

		public ServerElementRevisionCollection(IRevisionCollection revisionCollection, IWIProject wiProject, Dictionary<string, List<string>> teamField, TfsUserInfo tfsLoggedInUserInfo, string collectionId)
		{
			mRevisionCollection = revisionCollection;
			mWiProject = wiProject;
			mTeamField = teamField;
			mTfsLoggedInUserInfo = tfsLoggedInUserInfo;
			mCollectionId = collectionId;
		}

		public int Count
		{
			get { return mRevisionCollection.Count; }
		}

		public IServerElementRevision this[int index]
		{
			get { return new ServerElementRevision(mRevisionCollection[index], mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId); }
		}

		public bool Contains(IServerElementRevision value)
		{
			IRevision revision = null;

			for (int i = 0; i < mRevisionCollection.Count; i++)
			{
				IRevision currentRevision = mRevisionCollection[i];
				// All three keys must be equal. The && conditions short-circuit, so the work item
				// ids are read only once index and version already match. For example, a value
				// with index 3 and version 4 has its work item id compared only against stored
				// revisions with index 3 and version 4.
				if ((currentRevision.Index == value.Index) && (currentRevision.Version == value.Version) && (currentRevision.WorkItem.Id == value.WorkItem.Id))
				{
					revision = currentRevision;
					break;
				}
			}

			return mRevisionCollection.Contains(revision);
		}

		public int IndexOf(IServerElementRevision value)
		{
			IRevision revision = null;

			for (int i = 0; i < mRevisionCollection.Count; i++)
			{
				IRevision currentRevision = mRevisionCollection[i];
				if ((currentRevision.Index == value.Index) && (currentRevision.Version == value.Version) && (currentRevision.WorkItem.Id == value.WorkItem.Id))
				{
					revision = currentRevision;
					break;
				}
			}

			return mRevisionCollection.IndexOf(revision);
		}

		public IServerElementRevision FindByVersion(int revVersion)
		{
			return new ServerElementRevision(mRevisionCollection.FindByVersion(revVersion), mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId);
		}

		public IServerElementRevision[] FindMostRecentUpdatedRevisionForField(int offsetRevId, int[] FieldIds)
		{
			IRevision[] revisions = mRevisionCollection.FindMostRecentUpdatedRevisionForField(offsetRevId, FieldIds);
			// The result array has the same length and order as the underlying one, so an empty
			// server result gives an empty array.
			IServerElementRevision[] updatedRevisions = new IServerElementRevision[revisions.Length];

			for (int i = 0; i < revisions.Length; i++)
			{
				IRevision revision = revisions[i];

				updatedRevisions[i] = new ServerElementRevision(revision, mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId);
			}

			return updatedRevisions;
		}
    }
}
