/*
 * Pairs a work item ID with a revision number.
 */
namespace Torrarix.TfsClients.Api
{
    public class WorkItemGetParam
    {
        public int WorkItemId { get; set; }
        public int Revision { get; set; }
    }



}
