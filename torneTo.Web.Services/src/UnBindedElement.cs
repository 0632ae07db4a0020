/*
 * Holds the id, name and description of an element, serialized under those lowercase names.
 */
using System.Runtime.Serialization;

namespace torneTo.Web.Services
{
  [DataContract]
  public class UnBindedElement
  {
    [DataMember(Name = "id")]
    public int Id;

    [DataMember(Name = "name")]
    public string Name;

    [DataMember(Name = "description")]
    public string Description;
  }
}
