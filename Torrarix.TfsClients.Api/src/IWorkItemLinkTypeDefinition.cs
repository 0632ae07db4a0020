/*
 * Read-only description of a link type: its reference name, both end names, its topology, and
 * flags for its shape and editing.
 */
namespace Torrarix.TfsClients.Api
{
	public interface IWorkItemLinkTypeDefinition
	{
		bool CanDelete { get; }
		bool CanEdit { get; }
		string ForwardEndName { get; }
		bool IsActive { get; }
		bool IsDirectional { get; }
		bool IsNonCircular { get; }
		bool IsOneToMany { get; }
		string LinkTopology { get; }
		string ReferenceName { get; }
		string ReverseEndName { get; }
	}
}
