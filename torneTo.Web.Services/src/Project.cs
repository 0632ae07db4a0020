/*
 * Describes one project for serialization, carrying a numeric id and a separate Guid projectId
 * alongside its name, URI, process template name and a flag serialized as isGit.
 */
using System.Runtime.Serialization;

namespace torneTo.Web.Services
{

  /// <summary>
  /// Represents a project
  /// </summary>

  [DataContract(Name = "project", Namespace = "")]
  public class Project
  {
    [DataMember(Name="id")]
    public int Id;

    [DataMember(Name = "name")]
    public string Name;

    [DataMember(Name = "projecturi")]
    public System.Uri ProjectUri;

    [DataMember(Name = "processtemplatename")]
    public string ProcessTemplateName;

    [DataMember(Name="isGit")]
    public bool isGit;

    [DataMember(Name = "projectId")]
    public System.Guid ProjectId;
  }
}
