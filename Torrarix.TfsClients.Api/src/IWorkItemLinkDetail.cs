/*
 * Read-only description of one link from a source work item to a target.
 */
namespace Torrarix.TfsClients.Api
{
	public interface IWorkItemLinkDetail
	{
		int SourceId { get; }
		int TargetId { get; }
		int LinkTypeId { get; }
		string LinkTypeReferenceName { get; }
		string LinkTitle { get; }
		bool IsLinkForward { get; }
		string LinkTopology { get; }
	}
}
