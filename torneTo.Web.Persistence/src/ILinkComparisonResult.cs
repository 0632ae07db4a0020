using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// To get basic comparison result between two baselines
    /// </summary>
    public interface ILinkComparisonResult
    {
        string LinkTypeName { get; }
        int TargetLinkWorkItemId { get; }
        IWorkItemInfo TargetLinkWorkItemInfo { get; }
        /// <summary>
        /// The LinkComparisonResultEnum used here comes from the Torrarix.TfsClients.Api namespace.
        /// </summary>
        LinkComparisonResultEnum LinkComparisonStatus { get; }
    }
}
