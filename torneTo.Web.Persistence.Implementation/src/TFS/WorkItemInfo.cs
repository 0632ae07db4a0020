using System;
using System.Collections.Generic;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// Class implementing the IWorkItemInfo interface
    /// Holds the information regarding the Work Item
    /// </summary>
    internal class WorkItemInfo : IWorkItemInfo
    {
        /// <summary>
        /// Gets or sets the work item id.
        /// </summary>
        /// <value>The work item id.</value>
        public Int32 WorkItemId
        {
            // Setters are internal, so only this assembly fills these values; Tags and Estimation
            // below are public to set.
            get;
            internal set;
        }

        /// <summary>
        /// Gets or sets the work item rev number.
        /// </summary>
        /// <value>The work item rev number.</value>
        public Int32 RevisionNumber
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets or sets the work item title.
        /// </summary>
        /// <value>The work item title.</value>
        public String WorkItemTitle
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets or sets the type of the work item.
        /// </summary>
        /// <value>The type of the work item.</value>
        public String WorkItemType
        {
            get;
            internal set;
        }
        
        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        public String State
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets or sets the revised date.
        /// </summary>
        /// <value>The revised date.</value>
        public String RevisedDate
        {
            // Text, not DateTime, so ordering by this value is a string ordering.
            get;
            internal set;
        }

        /// <summary>
        /// Gets or sets the area path.
        /// </summary>
        /// <value>The area path.</value>
        public String AreaPath
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets or sets the iteration.
        /// </summary>
        /// <value>The iteration.</value>
        public String Iteration
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets or sets the attachments.
        /// </summary>
        /// <value>The attachments.</value>
        public List<String> Attachments
        {
            // May be null when not filled; callers should check before enumerating.
            get;
            internal set;
        }

        /// <summary>
        /// Gets or sets the tags.
        /// </summary>
        /// <value>The tags.</value>
        public string Tags { get; set; }
        

        /// <summary>
        /// Gets or sets the estimation.
        /// </summary>
        /// <value>The estimation.</value>
        public string Estimation { get; set; }
        
    }
}
