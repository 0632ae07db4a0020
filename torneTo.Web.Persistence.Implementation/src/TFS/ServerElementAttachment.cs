/*
 * Presents one server attachment as IServerElementAttachment. Each read, the Comment write and
 * Download go to the wrapped attachment. The local and UTC time stamps are passed through as the
 * wrapped object reports them, with no conversion here.
 */
using System;
using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence.Implementation.TFS
{
	public class ServerElementAttachment : IServerElementAttachment
	{
		IAttachment mAttachment;

		public ServerElementAttachment(IAttachment attachment)
		{
			mAttachment = attachment;
		}

		public DateTime AttachedTime
		{
			get { return mAttachment.AttachedTime; }
		}

		public DateTime AttachedTimeUtc
		{
			get { return mAttachment.AttachedTimeUtc; }
		}

		public string Comment
		{
			get { return mAttachment.Comment; }
			set { mAttachment.Comment = value; }
		}

		public DateTime CreationTime
		{
			get { return mAttachment.CreationTime; }
		}

		public DateTime CreationTimeUtc
		{
			get { return mAttachment.CreationTimeUtc; }
		}

		public string Extension
		{
			get { return mAttachment.Extension; }
		}

		public bool IsSaved
		{
			get { return mAttachment.IsSaved; }
		}

		public DateTime LastWriteTime
		{
			get { return mAttachment.LastWriteTime; }
		}

		public DateTime LastWriteTimeUtc
		{
			get { return mAttachment.LastWriteTimeUtc; }
		}

		public long Length
		{
			get { return mAttachment.Length; }
		}

		public string Name
		{
			get { return mAttachment.Name; }
		}

		public Uri Uri
		{
			get { return mAttachment.Uri; }
		}

		/// <summary>
		/// Nothing is cached, so each call returns whatever byte array the wrapped attachment
		/// produces at that time.
		/// </summary>
		public byte[] Download()
		{
			return mAttachment.Download();
		}

		public int Id
		{
			get { return mAttachment.Id; }
		}

		public string FileGuid
		{
			get { return mAttachment.FileGuid; }
		}
	}
}
