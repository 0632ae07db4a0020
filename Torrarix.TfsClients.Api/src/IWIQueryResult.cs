/*
 * Query results pair work items with IsTree, a nullable bool.
 */
using torneTo.Web.Common;

namespace Torrarix.TfsClients.Api
{
    public interface IWIQueryResult
    {
        bool? IsTree { get; }
        
        WrapperCollection<IWorkItem> WorkItems { get; }
    }

}
