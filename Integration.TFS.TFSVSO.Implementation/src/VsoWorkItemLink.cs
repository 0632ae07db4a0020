/*
 * Plain data record for one work item link change, with internal setters so only code in this
 * assembly fills it in.
 */
using System;

namespace Integration.TFS.TFSVSO.Implementation
{
    class VsoWorkItemLink : Torrarix.TfsClients.Api.IWorkItemLink
    {
        #region IWorkItemLink Members
        public DateTime AddedDate { get; internal set; }

        public DateTime AddedDateUtc { get; internal set; }

        /// <summary>
        /// The link collection in this document counts a link as still added when this equals
        /// DateTime.MaxValue, and as deleted otherwise.
        /// </summary>
        public DateTime RemovedDate { get; internal set; }

        public DateTime RemovedDateUTc { get; internal set; }

        public int SourceId { get; internal set; }

        public int TargetId { get; internal set; }

        public bool IsNew { get; internal set; }

        #endregion

        #region IWorkItemLink Members


        public string Name { get; internal set; }

        public string AddedBy { get; internal set; }

        public string RemovedBy { get; internal set; }

        public string Comment { get; internal set; }
        #endregion
    }
}
