/*
 * Holds a query's outcome as two properties that only code in this assembly can set.
 */
namespace Integration.TFS.TFS2017.Implementation
{
    using Torrarix.TfsClients.Api;

    internal class WIQueryResult : IWIQueryResult
    {
        #region IWIQueryResult Members

        public bool? IsTree { get; internal set; }

        public torneTo.Web.Common.WrapperCollection<IWorkItem> WorkItems { get; internal set; }

        #endregion
    }
}
