using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Editable list of baseline meta infos.
    /// </summary>
    public interface IBaselineMetaInfoCollection : IList<IBaselineMetaInfo>
    {
    }
}
