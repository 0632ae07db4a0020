/*
 * Adapts a server link collection to ILinksCollection. On read, each entry is wrapped as a related
 * link, a hyperlink or a general link. Contains, IndexOf and Remove find entries by key, not by
 * reference: related links match on related work item id together with reverse name, and
 * hyperlinks match on location. The first match is what goes to the underlying collection. The
 * project, team field map, user info and collection id are kept only to build the ServerElement
 * returned by WorkItem. Count, Clear, RemoveAt and the two add-by-value methods pass straight
 * through.
 */
using System.Collections.Generic;
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;

namespace torneTo.Web.Persistence.Implementation.TFS
{
	public class LinksCollection : ILinksCollection
	{
		ILinkCollection mLinkCollection;
		IWIProject mWiProject;
		/// <summary>
		/// The constructor stores this map by reference without copying it, and the same reference
		/// goes to every ServerElement built by WorkItem.
		/// </summary>
		Dictionary<string, List<string>> mTeamField;
		TfsUserInfo mTfsLoggedInUserInfo;
		string mCollectionId;

		public LinksCollection(ILinkCollection linkCollection, IWIProject wiProject, Dictionary<string, List<string>> teamField, TfsUserInfo tfsLoggedInUserInfo, string collectionId)
		{
			mLinkCollection = linkCollection;
			mWiProject = wiProject;
			mTeamField = teamField;
			mTfsLoggedInUserInfo = tfsLoggedInUserInfo;
			mCollectionId = collectionId;
		}

		public int Count
		{
			get { return mLinkCollection.Count; }
		}

		public IServerElement WorkItem
		{
			// A new ServerElement is built on each read, so two reads give two distinct wrapper
			// objects over the same server work item.
			get { return new ServerElement(mLinkCollection.WorkItem, mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId); }
		}

		/// <summary>
		/// A link that is neither a related link nor a hyperlink, such as an external (changeset)
		/// link, gets the general Link wrapper.
		/// </summary>
		public ILink this[int index]
		{
			get
			{
				ILink link = null;
				Torrarix.TfsClients.Api.ILink tfsLink = mLinkCollection[index];

				// Related links are tested first, so an entry that is both a related link and a
				// hyperlink is wrapped as a related link. A null entry fails every branch, and the
				// indexer then returns null.
				if (tfsLink is IRelatedLink)
				{
					link = new ServerElementRelatedLink((IRelatedLink)tfsLink);
				}
				else if (tfsLink is IHyperLink)
				{
					link = new ServerElementHyperLink((IHyperLink)tfsLink);
				}
				else if (tfsLink != null)
				{
					link = new Link(tfsLink);
				}

				return link;
			}
		}

		public int Add(IServerElementHyperLink link)
		{
			IHyperLink hyperLink = null;

			for (int i = 0; i < mLinkCollection.Count; i++)
			{
				IHyperLink currentHyperLink = mLinkCollection[i] as IHyperLink;

				if (currentHyperLink != null)
				{
					if (currentHyperLink.Location == link.Location)
					{
						hyperLink = currentHyperLink;
						break;
					}
				}
			}

			return mLinkCollection.Add(hyperLink);
		}

		public OperationResult AddHyperlinkLinkInWorkItem(int workItemId, string location, string comments)
		{
			DebugLogger.LogDebug("LinksCollection.AddHyperlinkLinkInWorkItem::Start/End");

			return mLinkCollection.AddHyperlinkLinkInWorkItem(workItemId, location, comments);
		}

		public OperationResult AddLinkedWorkItem(int linkedWorkItemId, string linkType, string comments)
		{
			DebugLogger.LogDebug("LinksCollection.AddLinkedWorkItem::Start");
			DebugLogger.LogDebug("LinksCollection.AddLinkedWorkItem::End");

			return mLinkCollection.AddLinkedWorkItem(linkedWorkItemId, linkType, comments);
		}

		public void Clear()
		{
			mLinkCollection.Clear();
		}

		public bool Contains(ILink link)
		{
			bool contains = false;

			// A null argument fails both tests and yields false without touching the server
			// collection. So does a link of any other kind, such as the general Link wrapper.
			if (link is IServerElementRelatedLink)
			{
				// The as cast gives the argument the static type of the specific overload, and
				// that is what routes the call there; passing link unchanged would call this
				// method again without end.
				contains = Contains(link as IServerElementRelatedLink);
			}
			else if (link is IServerElementHyperLink)
			{
				contains = Contains(link as IServerElementHyperLink);
			}

			return contains;
		}

		public bool Contains(IServerElementRelatedLink link)
		{
			IRelatedLink relatedLink = null;

			for (int i = 0; i < mLinkCollection.Count; i++)
			{
				IRelatedLink currentRelatedLink = mLinkCollection[i] as IRelatedLink;

				if (currentRelatedLink != null)
				{
					// A stored entry matches only when both its related work item id and its
					// reverse name are equal to the argument's, compared with ==; the loop stops
					// at the first such entry.
					if ((currentRelatedLink.RelatedWorkItemId == link.RelatedWorkItemId) && (currentRelatedLink.ReverseName == link.ReverseName))
					{
						relatedLink = currentRelatedLink;
						break;
					}
				}
			}

			// When no entry matched, relatedLink is still null, and null is what the underlying
			// collection is asked about.
			return mLinkCollection.Contains(relatedLink);
		}

		public bool Contains(IServerElementHyperLink link)
		{
			IHyperLink hyperLink = null;

			for (int i = 0; i < mLinkCollection.Count; i++)
			{
				IHyperLink currentHyperLink = mLinkCollection[i] as IHyperLink;

				if (currentHyperLink != null)
				{
					if (currentHyperLink.Location == link.Location)
					{
						hyperLink = currentHyperLink;
						break;
					}
				}
			}

			return mLinkCollection.Contains(hyperLink);
		}

		public int IndexOf(ILink link)
		{
			// Uses the same keys as Contains to find the stored entry, then asks the underlying
			// collection for that entry's position, so the result is the server-side index of the
			// first match.
			Torrarix.TfsClients.Api.ILink newLink = null;

			if (link is IServerElementRelatedLink)
			{
				IServerElementRelatedLink serverElementRelatedLink = link as IServerElementRelatedLink;

				for (int i = 0; i < mLinkCollection.Count; i++)
				{
					IRelatedLink relatedLink = mLinkCollection[i] as IRelatedLink;

					if (relatedLink != null)
					{
						if ((relatedLink.RelatedWorkItemId == serverElementRelatedLink.RelatedWorkItemId) && (relatedLink.ReverseName == serverElementRelatedLink.ReverseName))
						{
							newLink = mLinkCollection[i];
							break;
						}
					}
				}
			}
			else if (link is IServerElementHyperLink)
			{
				for (int i = 0; i < mLinkCollection.Count; i++)
				{
					IHyperLink hyperLink = mLinkCollection[i] as IHyperLink;

					if (hyperLink != null)
					{
						if (hyperLink.Location == (link as IServerElementHyperLink).Location)
						{
							newLink = mLinkCollection[i];
							break;
						}
					}
				}
			}

			return mLinkCollection.IndexOf(newLink);
		}

		public void Remove(ILink link)
		{
			// The argument is a wrapper and not itself an entry of the underlying collection, so
			// the matching server entry is resolved by key first, as in IndexOf.
			Torrarix.TfsClients.Api.ILink newLink = null;

			if (link is IServerElementRelatedLink)
			{
				IServerElementRelatedLink serverElementRelatedLink = link as IServerElementRelatedLink;

				for (int i = 0; i < mLinkCollection.Count; i++)
				{
					IRelatedLink relatedLink = mLinkCollection[i] as IRelatedLink;

					if (relatedLink != null)
					{
						if ((relatedLink.RelatedWorkItemId == serverElementRelatedLink.RelatedWorkItemId) && (relatedLink.ReverseName == serverElementRelatedLink.ReverseName))
						{
							newLink = mLinkCollection[i];
							break;
						}
					}
				}
			}
			else if (link is IServerElementHyperLink)
			{
				for (int i = 0; i < mLinkCollection.Count; i++)
				{
					IHyperLink hyperLink = mLinkCollection[i] as IHyperLink;

					if (hyperLink != null)
					{
						if (hyperLink.Location == (link as IServerElementHyperLink).Location)
						{
							newLink = mLinkCollection[i];
							break;
						}
					}
				}
			}

			// If nothing matched, newLink is still null here and null is passed to Remove. This
			// includes a link that is neither a related link nor a hyperlink.
			mLinkCollection.Remove(newLink);
		}

		public void RemoveAt(int index)
		{
			mLinkCollection.RemoveAt(index);
		}

		public List<IServerElementHyperLink> GetHyperLinkCollection()
		{
			DebugLogger.LogStart("LinksCollection", "GetHyperLinkCollection");

			// A new list is filled from the live collection on each call, so it reflects the
			// contents at that moment.
			var result = new List<IServerElementHyperLink>();
			for (var i = 0; i < mLinkCollection.Count; i++)
			{
				// An entry qualifies only when its Name equals the literal under an
				// invariant-culture comparison and the entry also implements IHyperLink. Null or
				// empty names are skipped before the compare.
				if (!string.IsNullOrEmpty(mLinkCollection[i].Name) && string.Compare(mLinkCollection[i].Name, "Workitem Hyperlink", System.StringComparison.InvariantCulture) == 0)
				{
					var currentHyperLink = mLinkCollection[i] as IHyperLink;
					if (currentHyperLink != null)
					{
						// If wrapping one hyperlink fails, the error is logged and that entry is
						// left out, so the remaining hyperlinks are still returned.
						try
						{
							var link = new ServerElementHyperLink(currentHyperLink);
							if (link != null)
							{
								result.Add(link);
							}
						}
						catch (System.Exception ex)
						{
							DebugLogger.LogError(ex.Message);
						}
					}
				}
			}

			DebugLogger.LogEnd("LinksCollection", "GetHyperLinkCollection");
			return result;
		}
	}
}
