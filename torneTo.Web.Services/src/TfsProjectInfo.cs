namespace torneTo.Web.Services
{
    using torneTo.Web.Common;
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// TFS project details
    /// </summary>
    public class TfsProjectInfo
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public TfsProjectInfo()
        {
            // Only this dictionary is created up front, so callers can add to it at once; every
            // other reference property starts null.
            this.WorkItemCollection = new Dictionary<string, object>();
        }

        /// <summary>
        /// Gets or Sets the ProjectProp.
        /// </summary>
        public Project ProjectProp
        {
            get;
            set;
        }

        /// <summary>
        ///  Gets or Sets the ServerUri.
        /// </summary>
        public string ServerUri
        {
            get;
            set;
        }

        /// <summary>
        ///  Gets or Sets the PortalUri.
        /// </summary>
        public Uri PortalUri
        {
            get;
            set;
        }

        /// <summary>
        ///  Gets or Sets the LoggedInUserInfo.
        /// </summary>
        public TfsUserInfo LoggedInUserInfo
        {
            // Null until a caller assigns the signed-in user.
            get;
            set;
        }

        /// <summary>
        ///  Gets or Sets the CollectionUri.
        /// </summary>
        public string CollectionUri
        {
            get;
            set;
        }

        /// <summary>
        ///  Gets or Sets the ProjectName.
        /// </summary>
        public string ProjectName
        {
            get;
            set;
        }

        /// <summary>
        ///  Gets or Sets the ProjectUri.
        /// </summary>
        public string ProjectUri
        {
            get;
            set;
        }

        /// <summary>
        ///  Gets or Sets the WorkItemCollection.
        /// </summary>
        public Dictionary<string, object> WorkItemCollection
        {
            // The setter allows replacement, including with null, which undoes the constructor's
            // guarantee of a non-null dictionary.
            get;
            set;
        }

        /// <summary>
        ///  Gets or Sets the ProjectSourceFolder.
        /// </summary>
        public string ProjectSourceFolder
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets CollectionGuid.
        /// </summary>
        public string CollectionGuid
        {
            get;
            set;
        }

        /// <summary>
        ///  Gets or Sets the ProcessTemplate.
        /// </summary>
        public string ProcessTemplate
        {
            get;
            set;
        }

        /// <summary>
        ///  Gets or Sets the WorkItemTypes.
        /// </summary>
        public ICollection<string> WorkItemTypes
        {
            // Null until assigned; callers must check before enumerating.
            get;
            set;
        }

        /// <summary>
        ///  Gets or Sets HiddenWorkItemTypes.
        /// </summary>
        public ICollection<string> HiddenWorkItemTypes
        {
            // Also starts null and is kept apart from WorkItemTypes; nothing here checks that the
            // two do not overlap.
            get;
            set;
        }

        /// <summary>
        ///  Gets or Sets LinkTypes.
        /// </summary>
        public List<LinkTypeInfo> LinkTypes
        {
            // Starts null rather than empty, so a project with no link types loaded cannot be told
            // apart from one with none.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the SecondaryProjectGuid.
        /// </summary>
        public string SecondaryProjectGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether feedback gathering is enabled.
        /// </summary>
        public bool FeedbackAvailable
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets whether the connected team is the default team ("<Project Name> Team") or a configured override.
        /// </summary>
        public bool ConnectedTeamIsDefault
        {
            // Defaults to false when unset, which reads as a configured override team.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the TokenKey.
        /// </summary>
        public string TokenKey
        {
            // A separate key from the user token on TfsCompositeInfo; nothing here links the two.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HtmlFieldsWithTypes.
        /// </summary>
        public Dictionary<string, List<string>> HtmlFieldsWithTypes { get; set; }
    }
}
