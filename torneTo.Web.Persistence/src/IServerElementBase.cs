/*
 * The minimal element shape: an id, a settable name, properties, nested items and Refresh.
 */
using System.Diagnostics.Contracts;

namespace torneTo.Web.Persistence
{
    [ContractClass(typeof(IServerElementBase))]
    public interface IServerElementBase
    {
        int Id { get; }
        string Name { get; set; }
        IServerElementPropertyCollection Properties { get; }
        IServerElementCollection Items { get; }
        void Refresh();
    }
}
