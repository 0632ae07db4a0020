using System;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// Immutable project data fixed at construction.
    /// </summary>
    internal class Project : IProject
    {
        //Member variable to store the project info object
        private int mId;
        private string mName = String.Empty;        
        private Uri mProjectUri;
        private string mProcessTemplate = String.Empty;
        private bool mIsGit;
        private Guid mProjectId;

        /// <summary>
        /// ProjectId stays Guid.Empty with this overload, so Name alone must identify the project.
        /// </summary>
        internal Project(int id, string name, Uri projectUri, string processTemplate, bool isGit)
        {
            mId = id;
            mName = name;            
            mProjectUri = projectUri;
            mProcessTemplate = processTemplate;
            mIsGit = isGit;
        }

        /// <summary>
        /// The ProjectId set here tells projects that share a name apart.
        /// </summary>
        internal Project(int id, string name, Uri projectUri, string processTemplate, bool isGit, Guid projectId)
        {
            mId = id;
            mName = name;
            mProjectUri = projectUri;
            mProcessTemplate = processTemplate;
            mIsGit = isGit;
            mProjectId = projectId;
        }


        /// <summary>
        /// To get the id of the project
        /// </summary>
        public Int32 ID
        {
            get
            {
                return mId;
            }
        }

        /// <summary>
        /// To get the name of the project
        /// </summary>
        public string Name
        {
            get
            {
                return mName;
            }
        }

        /// <summary>
        /// To get the project Uri
        /// </summary>
        public Uri ProjectUri
        {
            get
            {
                return mProjectUri;
            }
        }

        /// <summary>
        /// To get the process template info for the project
        /// </summary>
        public string ProecessTemplate
        {
            get
            {
                return mProcessTemplate;
            }
        }

        /// <summary>
        /// Only reports the value given at construction.
        /// </summary>
        public Boolean isGit
        {
            get
            {
                return mIsGit;
            }
        }

        /// <summary>
        /// This property defines the Guid of a specific project.
        /// This guid is used to identify the project at a unique level as there can be
        /// different TFS Team Projects on the server with same name
        /// </summary>
        public Guid ProjectId
        {
            get
            {
                return mProjectId;
            }
        }
    }
}
