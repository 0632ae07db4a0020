using System;

namespace torneTo.Web.Services
{
    /// <summary>
    /// Obtains infomation about the tfs work items stored in a baseline.
    /// </summary>
    public class TfsCompositeInfo
    {
        /// <summary>
        /// Gets or sets the user information key.
        /// </summary>
        public string UserTokenKey
        {
            // No data contract attributes here, so this class is filled in code rather than bound
            // from a request body.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets tfs project uri
        /// </summary>
        public string TfsProjectUri 
        {
            // Kept as a string, so no URI format is checked when it is set.
            get;
            set;
        }

        /// <summary>
        /// Identifies the first work item(by Id)
        /// </summary>
        public int FirstWorkItemId { get; set; }

        /// <summary>
        /// Identifies the revision(by revision) of the first work item
        /// </summary>
        public int FirstRevisionId { get; set; }

        /// <summary>
        /// Identifies the second work item(by Id)
        /// </summary>
        public int SecondWorkItemId { get; set; }

        /// <summary>
        /// Identifies the revision(by revision) of the second work item
        /// </summary>
        public int SecondRevisionId { get; set; }

        /// <summary>
        /// Identifies the datetime of first work item(By selected baseline)
        /// </summary>
        public DateTime FirstBaselineCreatedTime { get; set; }

        /// <summary>
        /// Identifies the datetime of second work item(By selected baseline)
        /// </summary>
        public DateTime SecondBaselineCreatedTime { get; set; }

        /// <summary>
        /// get and set true when comparing latest last modified field of a 
        /// workitem in the linkset, second field is CurrentVersion
        /// </summary>
        public bool IsCurrentOfSecondWorkItem { get; set; }
    }
}
