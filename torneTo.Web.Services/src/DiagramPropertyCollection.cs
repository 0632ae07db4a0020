using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Services
{
  /// <summary>
  /// Represents a collection of diagram properties.
  /// </summary>
  [CollectionDataContract(Name = "diagrampropertycollection", Namespace = "")]
  public class DiagramPropertyCollection : List<DiagramProperty>
  {

  }

}
