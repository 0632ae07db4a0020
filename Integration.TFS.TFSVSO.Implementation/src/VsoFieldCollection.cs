/*
 * Builds and serves the field list of one work item, pairing each field with its server field
 * metadata and its VsoFieldDefinition. PopulateFields runs on construction and each time
 * InternalWorkitem is set. It refreshes fields already in the list and binds them to the new work
 * item. It adds fields found on the work item when the server knows them and a definition exists.
 * It adds placeholders for definitions marked visible on the UI that are still missing. The name
 * indexer can also add a field on demand. Entries are never removed.
 */
using Integration.TFS.TFSVSO.Classes;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Integration.TFS.TFSVSO.Implementation
{
	internal class VsoFieldCollection : Torrarix.TfsClients.Api.IFieldCollection
	{
		private List<VsoField> mInnerList = new List<VsoField>();
		private WorkItem mWorkItem;
		private WITrackingHttpClientParam mWiTrackingHttpClientParam;
		private List<WorkItemField> mwWorkItemFields;
		private VsoFieldDefinitionCollection mVsoFieldDefinitionCollection;
		/// <summary>
		/// Values applied when a field is first created through the name indexer.
		/// </summary>
		private Dictionary<string, string> mFixedFieldValues;

		public VsoFieldCollection(List<WorkItemField> workItemFields, WorkItem workItem, Torrarix.TfsClients.Api.ILoggedInUserInfo userInfo, 
			WITrackingHttpClientParam wiTrackingHttpClientParam, VsoFieldDefinitionCollection vsoFieldDefinitionCollection)
		{
			mWorkItem = workItem;
			mwWorkItemFields = workItemFields;
			mWiTrackingHttpClientParam = wiTrackingHttpClientParam;
			mVsoFieldDefinitionCollection = vsoFieldDefinitionCollection;
			mFixedFieldValues = new Dictionary<string, string>() { { "System.AssignedTo", userInfo.AccountName } };
			PopulateFields();
		}
		internal WorkItem InternalWorkitem
		{
			get { return mWorkItem; }
			set
			{
				mWorkItem = value;
				PopulateFields();
			}
		}
		internal void PopulateFields()
		{
			try
			{
				VsoField vsoField = null;
				// With no work item, only the visible definitions in the second loop are
				// considered.
				if (mWorkItem != null)
				{
					foreach (string fieldName in mWorkItem.Fields.Keys)
					{
						vsoField = mInnerList.Find(delegate(VsoField field) { return field.ReferenceName == fieldName; });
						if (vsoField != null)
						{
							// Setting Value copies the server value and queues a patch; the reset
							// that follows drops that patch and ends placeholder mode, so a reload
							// leaves no pending edits.
							vsoField.Value = mWorkItem.Fields[vsoField.ReferenceName];
							vsoField.ResetPendingOperation(true, mWorkItem);
							continue;
						}
						//If the defined field is not available in the TFS, it can't be visible.
						WorkItemField workItemField = mwWorkItemFields.Find(delegate(WorkItemField field) { return field.ReferenceName == fieldName || field.Name == fieldName; });
						if (workItemField == null)
							continue;
						// A field with no definition of the same reference name is left out; only
						// the first matching definition is used.
						for (int i = 0; i < mVsoFieldDefinitionCollection.Count; i++)
						{
							if (workItemField.ReferenceName == mVsoFieldDefinitionCollection[i].ReferenceName)
							{
								VsoField newVsoField = new VsoField(mWorkItem, fieldName, workItemField, (VsoFieldDefinition)mVsoFieldDefinitionCollection[i]);
								mInnerList.Add(newVsoField);
								break;
							}
						}

					}
				}
				// Adds placeholders for visible definitions that are not yet in the list.
				for (int i = 0; i < mVsoFieldDefinitionCollection.Count; i++)
				{
					VsoFieldDefinition vsoFieldDefinition = (VsoFieldDefinition)mVsoFieldDefinitionCollection[i];
					bool isVisibleOnUI = vsoFieldDefinition.IsVisibleOnUI;
					if (isVisibleOnUI == true)
					{
						VsoField vsoField_1 = mInnerList.Find(delegate(VsoField f) { return f.ReferenceName == vsoFieldDefinition.ReferenceName; });
						if (vsoField_1 == null)
						{
							// If no server field matches, the definition is skipped.
							WorkItemField workItemField = mwWorkItemFields.Find(delegate(WorkItemField field) { return field.ReferenceName == vsoFieldDefinition.ReferenceName || field.Name == vsoFieldDefinition.Name; });
							if (workItemField == null)
								continue;
							VsoField newVsoField = new VsoField(mWorkItem, workItemField, vsoFieldDefinition);
							mInnerList.Add(newVsoField);
						}
					}
				}
			}
			catch(Exception ex)
			{
				// A failure part-way through keeps the entries added so far.
				Helper.Log(torneTo.Web.Common.LogLevel.Error, ex);
			}
		}
		public int Count { get { return mInnerList.Count; } }
		public Torrarix.TfsClients.Api.IField this[int index]
		{
			get
			{
				// Throws for an out-of-range index, as List does.
				return mInnerList[index];
			}
		}
		public Torrarix.TfsClients.Api.IField this[string name]
		{
			get
			{
				// Matches reference name or display name and returns the first hit.
				IList<VsoField> foundField = mInnerList.Where(c => c.ReferenceName == name || c.Name == name).ToList();;
				if (foundField.Count > 0)
					return foundField[0];

				// If the field is not listed yet, a server field with a matching definition is
				// added as a placeholder and returned, so the next lookup by the same name finds
				// it in the list.
				WorkItemField workItemField = mwWorkItemFields.Find(delegate(WorkItemField field) { return field.ReferenceName == name || field.Name == name; });
				if (workItemField != null)
				{
					for (int i = 0; i < mVsoFieldDefinitionCollection.Count; i++)
					{
						if (workItemField.ReferenceName == mVsoFieldDefinitionCollection[i].ReferenceName)
						{
							VsoField vsoField = new VsoField(mWorkItem, workItemField, (VsoFieldDefinition)mVsoFieldDefinitionCollection[i]);
							mInnerList.Add(vsoField);
							if (mFixedFieldValues.ContainsKey(workItemField.ReferenceName))
								vsoField.Value = mFixedFieldValues[workItemField.ReferenceName];
							return vsoField;
						}
					}
				}
				return null;
			}
		}
		public bool Contains(Torrarix.TfsClients.Api.IField value)
		{
			return mInnerList.Contains(value);
		}
		public bool Contains(int id)
		{
			throw new NotImplementedException();
		}
		public bool Contains(string fieldName)
		{
			// The list is searched by display name only and the server fields by either name, so
			// true does not mean the name indexer returns a field, which also needs a definition.
			bool fieldExists = mInnerList.Find(delegate(VsoField field) { return field.Name == fieldName; }) != null;
			if (fieldExists == false)
				fieldExists = mwWorkItemFields.Find(delegate(WorkItemField field) { return field.Name == fieldName || field.ReferenceName == fieldName; }) != null;
			return fieldExists;
		}
		public Torrarix.TfsClients.Api.IField GetById(int id)
		{
			throw new NotImplementedException();
		}
		public int IndexOf(Torrarix.TfsClients.Api.IField value)
		{
			// The cast throws for any IField that is not a VsoField.
			return mInnerList.IndexOf((VsoField)value);
		}
		public Torrarix.TfsClients.Api.IField TryGetById(int id)
		{
			throw new NotImplementedException();
		}
	}
}
