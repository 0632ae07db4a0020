/*
 * Wraps a discussion collection so comments can be added, set, indexed and enumerated as
 * IServerElementDiscussion values. AddComment, SetComment and the indexer wrap the single
 * discussion the underlying collection returns. Both enumerators first copy every entry into a new
 * list of wrappers.
 */
using System.Collections.Generic;
using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence.Implementation.TFS
{
	public class ServerElementDiscussionCollection : IServerElementDiscussionCollection, IEnumerable<IServerElementDiscussion>
	{
		IDiscussionCollection mDiscussionCollection;

		public ServerElementDiscussionCollection(IDiscussionCollection discussionCollection)
		{
			mDiscussionCollection = discussionCollection;
		}

		public IServerElementDiscussion AddComment(string comment)
		{
			return new ServerElementDiscussion(mDiscussionCollection.AddComment(comment));
		}

		public IServerElementDiscussion SetComment(string comment)
		{
			return new ServerElementDiscussion(mDiscussionCollection.SetComment(comment));
		}


		public IServerElementDiscussion this[int index]
		{
			get { return new ServerElementDiscussion(mDiscussionCollection[index]); }
		}

		public int Count
		{
			get { return mDiscussionCollection.Count; }
		}

		public IEnumerator<IServerElementDiscussion> GetEnumerator()
		{
			// Enumeration walks a list built in full before the first item is returned, so an
			// entry added during a foreach over this collection does not appear in that loop.
			List<IServerElementDiscussion> newDiscussionCollection = new List<IServerElementDiscussion>();

			foreach (IDiscussion currentDiscussion in mDiscussionCollection)
			{
				newDiscussionCollection.Add(new ServerElementDiscussion(currentDiscussion));
			}

			return newDiscussionCollection.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			List<IServerElementDiscussion> newDiscussionCollection = new List<IServerElementDiscussion>();

			foreach (IDiscussion currentDiscussion in mDiscussionCollection)
			{
				newDiscussionCollection.Add(new ServerElementDiscussion(currentDiscussion));
			}

			return newDiscussionCollection.GetEnumerator();
		}
	}
}
