/*
 * Lets callers list, search, add and remove a work item's attachments, wrapping entries on read.
 * Searches by attachment Id take the first stored entry with that Id and pass it to the underlying
 * collection. Every mutating method refreshes the cached count afterwards, so Count keeps up with
 * changes made through this wrapper.
 */
using System;
using System.Collections.Generic;
using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence.Implementation.TFS
{
	/// <summary>
	/// Adapts the server attachment collection; Count is a cached value, refreshed after this
	/// collection's own changes and by RefreshCount.
	/// </summary>
	public class ServerElementAttachmentCollection : IServerElementAttachmentCollection
	{
		private Torrarix.TfsClients.Api.IAttachmentCollection mAttachmentCollection;

		/// <summary>
		/// Set at construction and by RefreshCount, which Add, Remove, RemoveAt and Clear call
		/// after changing the collection.
		/// </summary>
		private int mCount;

		public ServerElementAttachmentCollection(Torrarix.TfsClients.Api.IAttachmentCollection attachmentCollection)
		{
			mAttachmentCollection = attachmentCollection;
			mCount = mAttachmentCollection.Count;
		}

		public int Count
		{
			get { return mCount; }
		}

		public void RefreshCount()
		{
			mCount = mAttachmentCollection.Count;
		}

		public IServerElementAttachment this[int index]
		{
			// Indexes the live collection rather than the cached count, so the valid range is
			// whatever the server collection holds now. Each read builds a fresh wrapper.
			get { return new ServerElementAttachment(mAttachmentCollection[index]); }
		}

		public void Clear()
		{
			mAttachmentCollection.Clear();
			RefreshCount();
		}

		public bool Contains(IServerElementAttachment serverElementAttachment)
		{
			IAttachment attachment = null;

			// The loop bound reads the live Count rather than mCount, so the search sees the
			// current contents even when the cached value is stale.
			for(int i = 0; i < mAttachmentCollection.Count; i++)
			{
				IAttachment currentAttachment = mAttachmentCollection[i];

				if (currentAttachment.Id == serverElementAttachment.Id)
				{
					attachment = currentAttachment;
					break;
				}
			}

			return mAttachmentCollection.Contains(attachment);
		}

		public bool Contains(string localFilePath)
		{
			return mAttachmentCollection.Contains(localFilePath);
		}

		public int IndexOf(IServerElementAttachment serverElementAttachment)
		{
			IAttachment attachment = null;

			for (int i = 0; i < mAttachmentCollection.Count; i++)
			{
				IAttachment currentAttachment = mAttachmentCollection[i];

				if (currentAttachment.Id == serverElementAttachment.Id)
				{
					attachment = currentAttachment;
					break;
				}
			}

			return mAttachmentCollection.IndexOf(attachment);
		}

		public void Remove(IServerElementAttachment serverElementAttachment)
		{
			IAttachment attachment = null;

			for (int i = 0; i < mAttachmentCollection.Count; i++)
			{
				IAttachment currentAttachment = mAttachmentCollection[i];

				if (currentAttachment.Id == serverElementAttachment.Id)
				{
					attachment = currentAttachment;
					break;
				}
			}

			// RefreshCount runs even when no Id matched and null was handed to Remove.
			mAttachmentCollection.Remove(attachment);
			RefreshCount();
		}

		public void RemoveAt(int index)
		{
			mAttachmentCollection.RemoveAt(index);
			RefreshCount();
		}

		public Dictionary<string, string> AttachmentDownloadedFiles
		{
			// Returns whatever dictionary the underlying collection returns, without copying it.
			get { return mAttachmentCollection.AttachmentDownloadedFiles; }
		}

		public int Add(string localFilePath)
		{
			// The index is captured before RefreshCount and returned unchanged. For example, if
			// the server appends to a collection of 2, the call returns 2 and Count then reads 3.
			int index = mAttachmentCollection.Add(localFilePath);
			RefreshCount();
			return index;
		}
	}
}
