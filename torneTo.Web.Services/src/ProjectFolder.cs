/*
 * Describes one project folder for serialization by its name and description, plus a Guid
 * serialized under the name collectionguid.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Services
{
  /// <summary>
  /// Represents a project folder.
  /// </summary>
  [DataContract(Name="projectfolder",Namespace="")]
  public class ProjectFolder
  {
    [DataMember(Name="name")]
    public string Name;

    [DataMember(Name = "description")]
    public string Description;

    [DataMember(Name = "collectionguid")]
    public Guid CollectionGuid;
  }
}
