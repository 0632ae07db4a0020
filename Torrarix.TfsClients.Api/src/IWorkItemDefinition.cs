/*
 * Read-only work item type definition: name, description and field definitions.
 */
namespace Torrarix.TfsClients.Api
{
    public interface IWorkItemDefinition
    {
        string Description { get; }

        IFieldDefinitionCollection FieldDefinitions { get; }

        string Name { get; }
    }

}
