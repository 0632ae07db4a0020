/*
 * A read-only list of baselines that can also be indexed by label string.
 */
using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    public interface IBaselineCollection: IReadOnlyList<IBaseline>
    {
        IBaseline this[string label] { get; }
    }
}
