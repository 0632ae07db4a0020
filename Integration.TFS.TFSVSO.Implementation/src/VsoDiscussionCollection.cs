/*
 * Presents a work item's discussion as a list built from its revision history, and adds comments
 * by patching the System.History field on the server. The constructor and Refresh both call
 * GetAllDiscussions, which fetches every revision through a new WorkItemTrackingHttpClient and
 * keeps one Discussion per revision that has history text. AddComment sends one patch operation
 * through the VsoExt.Save extension, replaces the held work item with the server's response and
 * rebuilds the list, then returns the last entry. Errors in the constructor, AddComment and Save
 * are logged rather than thrown.
 */
using torneTo.Web.Common;
using Integration.TFS.TFSVSO.Classes;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.WebApi;
using Microsoft.VisualStudio.Services.WebApi.Patch;
using Microsoft.VisualStudio.Services.WebApi.Patch.Json;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Integration.TFS.TFSVSO.Implementation
{
	internal class VsoDiscussionCollection : Torrarix.TfsClients.Api.IDiscussionCollection
	{
		private WITrackingHttpClientParam mWiTrackingHttpClientParam;
		/// <summary>
		/// Kept in the order the revisions are returned; AddComment relies on the newest comment
		/// being the last entry.
		/// </summary>
		private List<Discussion> mDiscussions = new List<Discussion>();
		private WorkItem mWorkItem; 
		internal VsoDiscussionCollection(WorkItem workItem, WITrackingHttpClientParam wiTrackingHttpClientParam)
		{
			mWiTrackingHttpClientParam = wiTrackingHttpClientParam;
			mWorkItem = workItem;
			try
			{
				// On failure the error is only logged, and the list keeps whatever was added
				// before it, possibly nothing.
				GetAllDiscussions();
			}
			catch (Exception ex)
			{
				Helper.Log(LogLevel.Error, ex);
			}
		}
		private void GetAllDiscussions()
		{
			Discussion discussion = null;
			// Clearing first lets Refresh and AddComment rebuild the list instead of appending
			// duplicates.
			mDiscussions.Clear();
			var client = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
			// Blocks until all revisions arrive; a faulted request is rethrown here as an
			// AggregateException and handled by the caller's catch.
			var revisionList = client.GetRevisionsAsync(mWorkItem.Id.Value).Result;
			WorkItem work_item = null;
			for (int i = 0; i < revisionList.Count; i++)
			{
				work_item = revisionList[i];
				// Revisions whose history is absent, null or empty carry no comment text and are
				// skipped.
				if (work_item.Fields.ContainsKey("System.History") &&
					work_item.Fields["System.History"] != null &&
					work_item.Fields["System.History"].ToString() != string.Empty)
				{
					string authorName = string.Empty;
					// ChangedBy can arrive as an IdentityRef, which yields its display name, or as
					// any other value, which is turned into text with ToString.
					if(work_item.Fields["System.ChangedBy"] is IdentityRef)
					{
						authorName = ((IdentityRef)work_item.Fields["System.ChangedBy"]).DisplayName;
					}
					else
					{
						authorName = work_item.Fields["System.ChangedBy"].ToString();
					}
					// ChangedDate is turned into text and parsed back with DateTime.Parse, which
					// uses the current culture.
					discussion = new Discussion(authorName, work_item.Fields["System.History"].ToString(), DateTime.Parse(work_item.Fields["System.ChangedDate"].ToString()));
					mDiscussions.Add(discussion);
				}
			}
		}
		internal void Refresh()
		{
			GetAllDiscussions();
		}
		/// <summary>
		/// Uses Replace when the local work item already has a history field and Add when it does
		/// not. Either way, the comment is saved to the server, the server's copy becomes mWorkItem
		/// and the list is rebuilt. Returns null when Save fails or any step throws.
		/// </summary>
		public Torrarix.TfsClients.Api.IDiscussion AddComment(string comment)
		{
			Torrarix.TfsClients.Api.IDiscussion result = null;
			var hasHistoryField = mWorkItem.Fields.ContainsKey("System.History");

			JsonPatchOperation operation = null;
			try
			{
				if (hasHistoryField)
				{
					// The local copy is edited before saving, so if Save fails mWorkItem keeps
					// this edited history value.
					mWorkItem.Fields["System.History"] = comment;
					var replaceOperation = new JsonPatchOperation();
					replaceOperation.Operation = Operation.Replace;
					replaceOperation.Path = "/fields/System.History";
					replaceOperation.Value = comment;
					operation = replaceOperation;

					var client = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
					// Save returns null on failure; the current mWorkItem is then kept and null is
					// returned.
					var savedWorkItem = mWorkItem.Save(client, new JsonPatchOperation[] { operation });
					if (savedWorkItem == null)
						return null;
					mWorkItem = savedWorkItem;
					GetAllDiscussions();
				}
				else
				{
					var addOperation = new JsonPatchOperation();
					addOperation.Operation = Operation.Add;
					addOperation.Path = "/fields/System.History";
					addOperation.Value = comment;
					operation = addOperation;

					var client = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
					var savedWorkItem = mWorkItem.Save(client, new JsonPatchOperation[] { operation });
					if (savedWorkItem == null)
						return null;
					mWorkItem = savedWorkItem;
					GetAllDiscussions();
				}
				// Takes the newest history entry as the added comment; if the rebuilt list is
				// empty, the index throws, the error is logged and null is returned.
				result = mDiscussions[mDiscussions.Count -1];
			}
			catch (Exception ex)
			{
				Helper.Log(LogLevel.Error, ex);
			}
			return result;
		}
		public Torrarix.TfsClients.Api.IDiscussion this[int index]
		{ 
			get 
			{ 
				// An out-of-range index returns null instead of throwing.
				if (mDiscussions.Count == 0 || index < 0 || index > (mDiscussions.Count -1))
					return null;
				return mDiscussions[index];
			} 
		}
		public int Count { get { return mDiscussions.Count; } }
		public IEnumerator<Torrarix.TfsClients.Api.IDiscussion> GetEnumerator() { return mDiscussions.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return mDiscussions.GetEnumerator(); }
		public void SetComment(string comment) { throw new NotImplementedException(); }
		Torrarix.TfsClients.Api.IDiscussion Torrarix.TfsClients.Api.IDiscussionCollection.SetComment(string comment) { throw new NotImplementedException(); }
	}
	public static class VsoExt
	{
		/// <summary>
		/// Sends all operations as one JSON Patch document addressed by the work item's Id and
		/// returns the server's updated work item. Any failure, including a work item without an
		/// Id, is logged and gives null.
		/// </summary>
		public static WorkItem Save(this WorkItem workItem, WorkItemTrackingHttpClient workItemTrackingHttpClient, JsonPatchOperation[] operations)
		{
			JsonPatchDocument doc = new JsonPatchDocument();
			doc.AddRange(operations);
			WorkItem reloadedWorkItem = null;
			try
			{
				reloadedWorkItem = workItemTrackingHttpClient.UpdateWorkItemAsync(doc, workItem.Id.Value).Result; 
			}
			catch (Exception ex)
			{
				Helper.Log(LogLevel.Error, ex);
			}
			return reloadedWorkItem;
		}
	}
}
