using System.Runtime.Serialization;
namespace torneTo.Web.Services
{
  /// <summary>
  /// Represents a binded element to a diagram element.
  /// </summary>
  [DataContract()]
  public class BindedElement
  {
      /// <summary>
      /// This Id is the key used by the collection's lookups and indexer.
      /// </summary>
      [DataMember(Name="id")]
      public int Id;

      [DataMember(Name="name")]
      public string Name;

      [DataMember(Name = "description")]
      public string Description;
  }
}
