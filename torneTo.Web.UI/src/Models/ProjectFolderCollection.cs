/*
 * A list of ProjectFolder serialized as a collection contract named projectFolderCollection.
 */
using System.Collections.Generic;
using System.Web;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models
{
    [CollectionDataContract(Name = "projectFolderCollection", Namespace = "")]
    public class ProjectFolderCollection : List<ProjectFolder>
    {

    }
}
