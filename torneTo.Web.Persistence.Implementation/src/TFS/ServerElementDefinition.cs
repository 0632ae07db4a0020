/*
 * Exposes a work item type definition's name, description and field definitions. FieldDefinitions
 * builds a new ServerElementPropertyDefinitionCollection over the wrapped field list on every
 * read, so nothing is cached here.
 */
using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence.Implementation.TFS
{
	public class ServerElementDefinition : IServerElementDefinition
	{
		private IWorkItemDefinition mWorkItemDefinition;

		public ServerElementDefinition(IWorkItemDefinition workItemDefinition)
		{
			mWorkItemDefinition = workItemDefinition;
		}


		public string Description
		{
			get { return mWorkItemDefinition.Description; }
		}

		public IServerElementPropertyDefinitionCollection FieldDefinitions
		{
			get { return new ServerElementPropertyDefinitionCollection(mWorkItemDefinition.FieldDefinitions); }
		}

		public string Name
		{
			get { return mWorkItemDefinition.Name; }
		}
	}
}
