/*
 * Adapts a field definition collection to IServerElementPropertyDefinitionCollection, with lookup
 * by position, name or id. When the underlying lookup yields null, the indexers return null
 * instead of wrapping it. Contains and IndexOf for a definition find the first stored entry with
 * the same Id before asking the underlying collection.
 */
using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence.Implementation.TFS
{
	public class ServerElementPropertyDefinitionCollection : IServerElementPropertyDefinitionCollection
	{
		IFieldDefinitionCollection mFieldDefinitionCollection;

		public ServerElementPropertyDefinitionCollection(IFieldDefinitionCollection fieldDefinitionCollection)
		{
			mFieldDefinitionCollection = fieldDefinitionCollection;
		}

		public int Count
		{
			get { return mFieldDefinitionCollection.Count; }
		}

		public IServerElementPropertyDefinition this[int index]
		{
			get
			{
				IFieldDefinition fieldDef = mFieldDefinitionCollection[index];

				ServerElementPropertyDefinition serverFieldDef = null;

				// Because of this check, callers get null rather than a wrapper around null
				// whenever the underlying indexer yields null.
				if (fieldDef != null)
				{
					serverFieldDef = new ServerElementPropertyDefinition(fieldDef);
				}

				return serverFieldDef;
			}
		}

		public IServerElementPropertyDefinition this[string name]
		{
			get
			{
				IFieldDefinition fieldDef = mFieldDefinitionCollection[name];

				ServerElementPropertyDefinition serverFieldDef = null;

				if (fieldDef != null)
				{
					serverFieldDef = new ServerElementPropertyDefinition(fieldDef);
				}

				return serverFieldDef;
			}
		}

		public bool Contains(IServerElementPropertyDefinition fieldDefinition)
		{
			IFieldDefinition fieldDef = null;

			// Matching is by Id, so a separate wrapper object over the same field still counts as
			// contained. With no match, null is passed to the underlying Contains.
			for(int i = 0; i < mFieldDefinitionCollection.Count; i++)
			{
				IFieldDefinition currentFieldDef = mFieldDefinitionCollection[i];

				if (currentFieldDef.Id == fieldDefinition.Id)
				{
					fieldDef = currentFieldDef;
					break;
				}
			}

			return mFieldDefinitionCollection.Contains(fieldDef);
		}

		public bool Contains(int id)
		{
			// The id and name overloads delegate directly, with no search in this class.
			return mFieldDefinitionCollection.Contains(id);
		}

		public bool Contains(string name)
		{
			return mFieldDefinitionCollection.Contains(name);
		}

		public IServerElementPropertyDefinition GetById(int id)
		{
			return new ServerElementPropertyDefinition(mFieldDefinitionCollection.GetById(id));
		}

		public int IndexOf(IServerElementPropertyDefinition fieldDefinition)
		{
			IFieldDefinition fieldDef = null;

			for (int i = 0; i < mFieldDefinitionCollection.Count; i++)
			{
				IFieldDefinition currentFieldDef = mFieldDefinitionCollection[i];

				if (currentFieldDef.Id == fieldDefinition.Id)
				{
					fieldDef = currentFieldDef;
					break;
				}
			}

			return mFieldDefinitionCollection.IndexOf(fieldDef);
		}
    }
}
