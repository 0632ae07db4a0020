namespace Integration.TFS.TFSVSO.Implementation
{
    using Microsoft.TeamFoundation.SourceControl.WebApi;

    /// <summary>
    /// The tfvc change ex.
    /// </summary>
    internal class TfvcChangeEx : TfvcChange
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TfvcChangeEx"/> class.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        /// <param name="changeType">
        /// The change type.
        /// </param>
        internal TfvcChangeEx(TfvcItem item, VersionControlChangeType changeType) : base(item, changeType)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the local path.
        /// </summary>
        public string LocalPath { get; set; }

        #endregion
    }
}
