/*
 * Combines a work item type's per-type field instance, which supplies required state, allowed
 * values, help text, name and label, with the global field record, which supplies editability,
 * value type and reference name. The visibility flag is fixed by the caller at construction, and
 * several capability flags are constants.
 */
using Integration.TFS.TFSVSO.Classes;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using System;
using System.Collections.Generic;

namespace Integration.TFS.TFSVSO.Implementation
{
	/// <summary>
	/// Describes one field of a work item type by combining its per-type settings with its global
	/// definition.
	/// </summary>
	internal class VsoFieldDefinition : Torrarix.TfsClients.Api.IFieldDefinition
	{
		private WITrackingHttpClientParam mWiTrackingHttpClientParam;
		private WorkItemTypeFieldInstance mWorkItemFieldInstance;
		private WorkItemField mWorkItemField;
		/// <summary>
		/// Read by VsoFieldCollection, which adds a placeholder wrapper for each visible definition
		/// the item lacks.
		/// </summary>
		private bool mIsVisibleOnUi;
		internal VsoFieldDefinition(WITrackingHttpClientParam wiTrackingHttpClientParam, WorkItemTypeFieldInstance workItemTypeFieldInstance, WorkItemField workItemField, bool isVisibleOnUi)
		{
			mWiTrackingHttpClientParam = wiTrackingHttpClientParam;
			mWorkItemFieldInstance = workItemTypeFieldInstance;
			mWorkItemField = workItemField;
			mIsVisibleOnUi = isVisibleOnUi;
		}
		/// <summary>
		/// Taken from the per-type instance, so the same field can be required on one type and
		/// optional on another.
		/// </summary>
		internal bool IsRequired { get { return mWorkItemFieldInstance.AlwaysRequired; } }
		public ICollection<string> AllowedValues
		{
			get
			{
				return mWorkItemFieldInstance.AllowedValues;
			}
		}
		/// <summary>
		/// CanSortBy, IsIndexed, IsQueryable and IsReportable return true for every field, whatever
		/// the server says.
		/// </summary>
		public bool CanSortBy
		{
			get
			{
				return true;
			}
		}
		public string HelpText
		{
			get
			{
				return mWorkItemFieldInstance.HelpText;
			}
		}
		/// <summary>
		/// Always -1, so definitions cannot be told apart by Id; VsoFieldCollection matches them by
		/// ReferenceName instead.
		/// </summary>
		public int Id
		{
			get
			{
				return -1;
			}
		}
		public bool IsComputed
		{
			get
			{
				return false;
			}
		}
		public bool IsEditable
		{
			get
			{
				// Inverts the global ReadOnly flag, so read-only applies across all work item
				// types.
				return !mWorkItemField.ReadOnly;
			}
		}
		public bool IsIndexed
		{
			get { return true; }
		}
		public bool IsQueryable
		{
			get { return true; }
		}
		public bool IsReportable
		{
			get { return true; }
		}
		/// <summary>
		/// Returns the reference name, while Label returns the display name.
		/// </summary>
		public string Name
		{
			get
			{
				return mWorkItemFieldInstance.Field.ReferenceName;
			}
		}
		public string Label
		{
			get
			{
				return mWorkItemFieldInstance.Field.Name;
			}
		}
		public Type SystemType
		{
			get
			{
				// Returns the type of the field's values.
				switch (mWorkItemField.Type)
				{
					case Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.FieldType.Integer:
						return typeof(int);
					case Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.FieldType.Double:
						return typeof(double);
					case Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.FieldType.DateTime:
						return typeof(DateTime);
					case Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.FieldType.Boolean:
						return typeof(bool);
					case Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.FieldType.Guid:
						return typeof(Guid);
					// Server types not listed above, such as PlainText or Html, are reported as
					// string.
					default:
						return typeof(string);
				}
			}
		}
		public Torrarix.TfsClients.Api.WIFieldType FieldType
		{
			get
			{
				Torrarix.TfsClients.Api.WIFieldType fieldType = Torrarix.TfsClients.Api.WIFieldType.String;
				// Falls back to String when the server type name has no same-named member in
				// WIFieldType.
				Enum.TryParse<Torrarix.TfsClients.Api.WIFieldType>(mWorkItemField.Type.ToString(), out fieldType);
				return fieldType;
			}
		}
		public bool IsVisibleOnUI { get { return mIsVisibleOnUi; } }
		/// <summary>
		/// Comes from the global field, while Name reads the reference name from the per-type
		/// instance's field.
		/// </summary>
		public string ReferenceName { get { return mWorkItemField.ReferenceName; } }
	}
}
