/*
 * Data contract for a project folder. Each new instance starts with one placeholder project whose
 * id is -1 and whose name is Loading...
 */
using System;
using System.Web;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models
{
    [DataContract(Name = "projectfolder", Namespace = "")]
    public class ProjectFolder
    {
        [DataMember(Name = "name")]
        public String Name;

        [DataMember(Name = "description")]
        public String Description;

        [DataMember(Name = "collectionguid")]
        public Guid CollectionGuid;

        [DataMember(Name = "projecturi")]
        public Uri ProjectUri;

        [DataMember(Name = "processtemplatename")]
        public string ProcessTemplateName;

        /// <summary>
        /// This field has no DataMember attribute, so data contract serialization leaves Projects
        /// out.
        /// </summary>
        public ProjectCollection Projects;

        public ProjectFolder()
        {            
            this.Projects = new ProjectCollection();

            //fake value, in order to make ui show expander icon
            Project project = new Project();
            // Callers that add real projects keep this placeholder unless they clear the list
            // first.
            project.Id = -1;
            project.Name = "Loading...";

            this.Projects.Add(project);
        }
    }
}
