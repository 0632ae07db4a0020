/*
 * Presents one field definition through IServerElementPropertyDefinition, forwarding each property
 * to the wrapped definition on every read. FieldType is the one property whose value is
 * transformed; AllowedValues hands back the wrapped collection as it is.
 */
using System;
using System.Collections.Generic;
using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence.Implementation.TFS
{
	public class ServerElementPropertyDefinition : IServerElementPropertyDefinition
	{
		private IFieldDefinition mFieldDefinition;

		public ServerElementPropertyDefinition(IFieldDefinition fieldDefinition)
		{
			mFieldDefinition = fieldDefinition;
		}

		public ICollection<string> AllowedValues
		{
			get { return mFieldDefinition.AllowedValues; }
		}

		public bool CanSortBy
		{
			get { return mFieldDefinition.CanSortBy; }
		}

		public string HelpText
		{
			get { return mFieldDefinition.HelpText; }
		}

		public int Id
		{
			get { return mFieldDefinition.Id; }
		}

		public bool IsComputed
		{
			get { return mFieldDefinition.IsComputed; }
		}

		public bool IsEditable
		{
			get { return mFieldDefinition.IsEditable; }
		}

		public bool IsIndexed
		{
			get { return mFieldDefinition.IsIndexed; }
		}

		public bool IsQueryable
		{
			get { return mFieldDefinition.IsQueryable; }
		}

		public bool IsReportable
		{
			get { return mFieldDefinition.IsReportable; }
		}

		public string Name
		{
			get { return mFieldDefinition.Name; }
		}

		public string Label
		{
			get { return mFieldDefinition.Label; }
		}

		public Type SystemType
		{
			get { return mFieldDefinition.SystemType; }
		}

		public ServerElementPropertyType FieldType
		{
			// Maps between the two enums by name, not by number: ToString turns the source value
			// into its name, and Enum.Parse reads that name into ServerElementPropertyType. So a
			// source member named, say, Integer maps to the target member of that same name. The
			// parse is case-sensitive and throws ArgumentException when no member has that name.
			get { return (ServerElementPropertyType)Enum.Parse(typeof(ServerElementPropertyType), mFieldDefinition.FieldType.ToString()); }
		}

		public bool IsVisibleOnUI
		{
			get { return mFieldDefinition.IsVisibleOnUI; }
		}

		public string ReferenceName
		{
			get { return mFieldDefinition.ReferenceName; }
		}
	}
}
