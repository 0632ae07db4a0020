/*
 * Read-only view of one discussion entry that forwards its author, comment text and add date from
 * the wrapped discussion on each read.
 */
using System;
using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence.Implementation.TFS
{
	public class ServerElementDiscussion : IServerElementDiscussion
	{
		IDiscussion mDiscussion;

		public ServerElementDiscussion(IDiscussion discussion)
		{
			mDiscussion = discussion;
		}

		public string AddedBy
		{
			get { return mDiscussion.AddedBy; }
		}

		public string Comment
		{
			get { return mDiscussion.Comment; }
		}

		public DateTime AddDate
		{
			get { return mDiscussion.AddDate; }
		}
	}
}
