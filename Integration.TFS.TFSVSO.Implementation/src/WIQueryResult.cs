/*
 * Carries the outcome of a work item query: the matching items and a tree flag that may be unset;
 * only this assembly sets them.
 */
using System;

namespace Integration.TFS.TFSVSO.Implementation
{
    class WIQueryResult : Torrarix.TfsClients.Api.IWIQueryResult
    {
        #region IWIQueryResult Members

        public Boolean? IsTree
        {
            get;
            internal set;
        }

        public torneTo.Web.Common.WrapperCollection<Torrarix.TfsClients.Api.IWorkItem> WorkItems
        {
            get;
            internal set;
        }

        #endregion
    }
}
