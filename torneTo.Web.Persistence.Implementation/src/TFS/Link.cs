/*
 * Exposes one server link through the ILink interface. Reads, and writes to Comment and IsLocked,
 * go straight to the wrapped link, and no state is held here.
 */
using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence.Implementation.TFS
{
	public class Link : ILink
	{
		Torrarix.TfsClients.Api.ILink mLink;

		public Link(Torrarix.TfsClients.Api.ILink link)
		{
			mLink = link;
		}

		public string Name
		{
			get { return mLink.Name; }
		}

		public string Comment
		{
			get { return mLink.Comment; }
			set { mLink.Comment = value; }
		}

		public bool IsLocked
		{
			get { return mLink.IsLocked; }
			set { mLink.IsLocked = value; }
		}

		public bool IsNew
		{
			get { return mLink.IsNew; }
		}
	}
}
