/*
 * Wraps a TFVC item from the web API as an extended source-control item. Path, id, date and
 * version are read straight from the stored TfvcItem. Lock state comes from the shared locking
 * manager, looked up by server path. Author and comment are read from the item's changeset, which
 * is requested from the server on every read. IsLatest is always true.
 */
using Integration.TFS.Utility;
using Microsoft.TeamFoundation.SourceControl.WebApi;
using System;

namespace Integration.TFS.TFSVSO.Implementation
{
	internal class VsoExtendedItem : Torrarix.TfsClients.Api.ISCExtendedItem
	{
		private TfsFileCommonLockingManager mFileLockingManager;
		private TfvcHttpClient mTfvcHttpClient;
		private TfvcItem mTfvcItem;
		internal VsoExtendedItem(TfvcHttpClient tfvcHttpClient, TfvcItem tfvcItem, TfsFileCommonLockingManager fileLockingManager)
		{
			mTfvcHttpClient = tfvcHttpClient;
			mTfvcItem = tfvcItem;
			mFileLockingManager = fileLockingManager;
		}
		private string GetLockOwner() { return mFileLockingManager.GetLockOwner(mTfvcItem.Path); }
		private TfvcChangeset GetLastChangeset()
		{
			// Blocks on the request, so each read of LastChangedBy or Comments is a separate
			// server round trip.
			var chageset = mTfvcHttpClient.GetChangesetAsync(mTfvcItem.ChangesetVersion).Result;
			return chageset;
		}
		public DateTime CheckinDate { get { return mTfvcItem.ChangeDate; } }
		public bool IsLatest { get { return true; } }
		public int ItemId { get { return mTfvcItem.Id; } }
		public string LockOwner { get { return GetLockOwner(); } }
		public bool IsLocallyLocked(bool shouldGetLatest) { return mFileLockingManager.IsFileLocked(mTfvcItem.Path, true); }
		public string SourceServerItem { get { return mTfvcItem.Path; } }
		public int VersionLatest { get { return mTfvcItem.ChangesetVersion; } }
		public int VersionLocal { get { throw new NotImplementedException(); } }
		public string LastChangedBy
		{
			get
			{
				var changeset = GetLastChangeset();
				if (changeset == null)
					return string.Empty;
				// Returns the account's unique name, not its display name.
				return changeset.CheckedInBy.UniqueName;
			}
		}
		public string Comments 
		{
			get
			{
				var changeset = GetLastChangeset();
				if (changeset == null)
					return string.Empty;
				return changeset.Comment;
			}
		}
		public int LatestChangeSetID { get { return mTfvcItem.ChangesetVersion; } }
		/// <summary>
		/// The changeset number as text, for example changeset 1234 gives "1234".
		/// </summary>
		public string LatestChangeSetGuid { get { return mTfvcItem.ChangesetVersion.ToString(); } }
		public Torrarix.TfsClients.Api.SCExtendedItemType ExtendedItemType
		{
			get
			{
				// Anything not flagged as a folder is reported as a file.
				if (mTfvcItem.IsFolder == false)
					return Torrarix.TfsClients.Api.SCExtendedItemType.File;
				else
					return Torrarix.TfsClients.Api.SCExtendedItemType.Folder;
			}
		}
	}
}
