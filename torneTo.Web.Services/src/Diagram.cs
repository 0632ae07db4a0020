/*
 * Carries one diagram's id, name, type, description and property list as a data contract whose
 * members serialize under the lowercase names given.
 */
using System.Runtime.Serialization;

namespace torneTo.Web.Services
{
  /// <summary>
  /// Represents a diagram.
  /// </summary>

  [DataContract(Name = "diagram", Namespace = "")]
  public class Diagram
  {
    [DataMember(Name="id")]
    public int Id;

    [DataMember(Name="name")]
    public string Name;

    [DataMember(Name="type")]
    public string Type;

    [DataMember(Name = "description")]
    public string Description;

    [DataMember(Name="properties")]
    public DiagramPropertyCollection Properties;
  }
}
