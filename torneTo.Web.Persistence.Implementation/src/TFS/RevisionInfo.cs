using System;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// To hold the ravisino information object for the work item history 
    /// which is present on the source control system
    /// </summary>
    internal class RevisionInfo : IRevisionInfo
    {
        /// <summary>
        /// Revision Number of the revision
        /// </summary>
        /// <value>The revision number.</value>
        public Int32 Id
        {
            // Setters are internal, so only this assembly fills revision data.
            get;
            internal set;
        }

        public Int32 RevisionNumber
        {
            get;
            internal set;
        }

        /// <summary>
        /// Changed by User
        /// </summary>
        /// <value>The changed by.</value>
        public String LastChangedBy
        {
            get;
            internal set;
        }

        /// <summary>
        /// Date that revision was Modifié
        /// </summary>
        /// <value>The changed date.</value>
        public String LastChangedDate
        {
            // Kept as text, so callers must parse it themselves to compare or sort dates.
            get;
            internal set;
        }
    }
}
