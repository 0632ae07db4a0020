/*
 * Data types a work item field can have; Internal, being first, is the default zero value.
 */
using System;

namespace Torrarix.TfsClients.Api
{
	public enum WIFieldType
	{
		Internal,
		String,
		Integer,
		DateTime,
		PlainText,
		Html,
		TreePath,
		History,
		Double,
		Guid,
		Boolean,
		PicklistInteger,
		PicklistString
	}
}
