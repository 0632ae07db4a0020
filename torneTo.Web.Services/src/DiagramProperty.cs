using System.Runtime.Serialization;

namespace torneTo.Web.Services
{

  /// <summary>
  /// Represents a diagram Property Element.
  /// </summary>

  [DataContract(Name="diagramProperty",Namespace="")]
  public class DiagramProperty
  {

    /// <summary>
    /// The wire name stays "Name" even though the field is DisplayName, so renaming the field
    /// leaves clients unaffected.
    /// </summary>
    [DataMember(Name="Name")]
    public string DisplayName;

    [DataMember(Name="Value")]
    public string Value;
  }
}
