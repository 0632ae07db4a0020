/*
 * Holds a project's connection status, repository type and repository name as a data contract with
 * camel-case member names.
 */
using System;
using System.Runtime.Serialization;


namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "ProjectConnectionInfo")]
    public class ProjectConnectionInfo
    {

        [DataMember(Name = "projectConnectionStatus")]
        public ProjectConnectionStatus ProjectConnectionStatus { get; set; }

        /// <summary>
        /// The wire key is spelled "projectRepsitoryType", so clients must send and read exactly
        /// that key.
        /// </summary>
        [DataMember(Name = "projectRepsitoryType")]
        public ProjectRepsitoryType ProjectRepsitoryType { get; set; }

        [DataMember(Name = "repositoryName")]
        public String RepositoryName { get; set; }
    }
}
