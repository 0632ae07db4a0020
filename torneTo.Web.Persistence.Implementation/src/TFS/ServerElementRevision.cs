/*
 * Wraps one work item revision, forwarding its index, version and tag line, and builds fresh
 * wrappers for its attachments, fields, links and work item on each read. The project, team field
 * map, user info and collection id given at construction are passed unchanged to each
 * LinksCollection and ServerElement it creates, so those objects share one context.
 */
using System.Collections.Generic;
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;

namespace torneTo.Web.Persistence.Implementation.TFS
{
	public class ServerElementRevision : IServerElementRevision
	{
		IRevision mRevision;
		IWIProject mWiProject;
		Dictionary<string, List<string>> mTeamField;
		TfsUserInfo mTfsLoggedInUserInfo;
		string mCollectionId;

		public ServerElementRevision(IRevision revision, IWIProject wiProject, Dictionary<string, List<string>> teamField, TfsUserInfo tfsLoggedInUserInfo, string collectionId)
		{
			mRevision = revision;
			mWiProject = wiProject;
			mTeamField = teamField;
			mTfsLoggedInUserInfo = tfsLoggedInUserInfo;
			mCollectionId = collectionId;
		}

		public IServerElementAttachmentCollection Attachments
		{
			// Each read builds a new attachment collection, whose cached Count is taken at that
			// moment.
			get { return new ServerElementAttachmentCollection(mRevision.Attachments); }
		}

		public IServerElementPropertyCollection Fields
		{
			get { return new ServerElementPropertyCollection(mRevision.Fields); }
		}

		public int Index
		{
			get { return mRevision.Index; }
		}

		public ILinksCollection Links
		{
			get { return new LinksCollection(mRevision.Links, mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId); }
		}

		public IServerElement WorkItem
		{
			get { return new ServerElement(mRevision.WorkItem, mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId); }
		}

		public string GetTagLine()
		{
			return mRevision.GetTagLine();
		}

		public int Version
		{
			get { return mRevision.Version; }
		}
	}
}
