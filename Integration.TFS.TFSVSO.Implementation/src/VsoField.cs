/*
 * Represents one work item field and holds an edit as a JSON Patch operation until a later save. A
 * field built with the three-argument constructor starts as a placeholder: it is not bound to the
 * work item's fields, so Value reads and writes a local value instead. ResetPendingOperation
 * clears the held operation and, when told the field is present, binds the field to the given work
 * item and ends placeholder mode. Editability, requirement and allowed values come from the
 * attached VsoFieldDefinition.
 */
using torneTo.Web.Common;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.WebApi.Patch;
using Microsoft.VisualStudio.Services.WebApi.Patch.Json;
using System;
using System.Collections.Generic;

namespace Integration.TFS.TFSVSO.Implementation
{
	internal class VsoField : Torrarix.TfsClients.Api.IField
	{
		private WorkItemField mWorkItemField;
		private WorkItem mWorkItem;
		private string mFieldName = string.Empty;
		private JsonPatchOperation mPendingOperation;
		private bool mDummyField;
		private object mDummyValue;
		private VsoFieldDefinition mVsoFieldDefinition;
		private readonly string[] mIgnoredVSTSFields = new string[] { "Microsoft.VSTS.Common.StateChangeDate", "System.TeamProject" };
		public VsoField(WorkItem workItem, WorkItemField workItemField, VsoFieldDefinition vsoFieldDefinition)
		{
			mDummyField = true;
			mWorkItem = workItem;
			mFieldName = workItemField.ReferenceName;
			mWorkItemField = workItemField;
			mVsoFieldDefinition = vsoFieldDefinition;
		}
		public VsoField(WorkItem workItem, string fieldName, WorkItemField workItemField, VsoFieldDefinition vsoFieldDefinition)
		{
			mWorkItem = workItem;
			mFieldName = fieldName;
			mWorkItemField = workItemField;
			mVsoFieldDefinition = vsoFieldDefinition;
		}
		internal JsonPatchOperation GetPendingOperation(bool test)
		{
			if (mPendingOperation == null)
				return null;

			// This is the stored object itself, so setting it to Test also changes what later
			// calls return.
			var operation = mPendingOperation;
			if (test)
				operation.Operation = Operation.Test;
			return operation;
		}
		internal void ResetPendingOperation(bool fieldAvailable, WorkItem workItem)
		{
			mPendingOperation = null;
			if (fieldAvailable)
			{
				mWorkItem = workItem;
				mDummyField = false;
			}
		}
		internal void SetPendingOperation(JsonPatchOperation operation)
		{
			if (this.IsEditable == false)
				return;

			// Accepted only for an editable field whose path matches this field, for example
			// "/fields/System.Title" for System.Title; anything else is ignored.
			if (operation.Path == string.Format("/fields/{0}", mFieldName))
			{
				mPendingOperation = operation;
			}
		}
		public ICollection<string> AllowedValues
		{
			get { return mVsoFieldDefinition.AllowedValues; }
		}
		public bool HasAllowedValuesList
		{
			get { return mVsoFieldDefinition.AllowedValues != null && mVsoFieldDefinition.AllowedValues.Count != 0; }
		}
		public bool HasPatternMatch
		{
			get { return false; }
		}
		public int Id
		{
			get { return -1; }
		}
		public bool IsComputed
		{
			get { return false; }
		}
		public bool IsDirty
		{
			get { throw new NotImplementedException(); }
		}
		public bool IsEditable
		{
			get { return mVsoFieldDefinition.IsEditable; }
		}
		public bool IsLimitedToAllowedValues
		{
			get { throw new NotImplementedException(); }
		}
		public bool IsRequired
		{
			get { return mVsoFieldDefinition.IsRequired; }
		}
		public bool IsValid
		{
			get { throw new NotImplementedException(); }
		}
		public string Name
		{
			get { return mWorkItemField.Name; }
		}
		public object OriginalValue
		{
			// Reads the work item's current entry, which the Value setter also writes, so after an
			// edit it returns the edited value; throws if the work item has no such key.
			get{return mWorkItem.Fields[mFieldName];}
		}
		public string ReferenceName
		{
			get { return mFieldName; }
		}
		public string Status
		{
			get { return string.Empty; }
		}
		public object Value
		{
			get 
			{
				// Placeholder fields never read the work item; an unset placeholder returns an
				// empty string.
				if (mDummyField)
				{
					if (mDummyValue != null)
						return mDummyValue;
					else
						return string.Empty;
				}
				return mWorkItem.Fields[mFieldName];
			}
			set
			{
				if (this.IsEditable == false)
					return;
				// Null is stored as an empty string, both here and in the patch.
				if (mDummyField == false)
					mWorkItem.Fields[mFieldName] = value ?? string.Empty;

				var operation = new JsonPatchOperation();
				// Add is used whether or not the field already exists, since a JSON Patch add on
				// an existing member replaces it; each assignment overwrites the held operation,
				// so only the latest one is kept.
				operation.Operation = Operation.Add;
				operation.Path = string.Format("/fields/{0}", mFieldName);
				operation.Value = value ?? string.Empty;
				mPendingOperation = operation;
				if (mDummyField == true)
					mDummyValue = (value == null) ? string.Empty : value;
			}
		}
		public bool IsHtml
		{
			get { return mWorkItemField.Type == FieldType.Html; }
		}
		public string FieldDataType
		{
			get { return mVsoFieldDefinition.FieldType.ToString();}
		}
	}
}
