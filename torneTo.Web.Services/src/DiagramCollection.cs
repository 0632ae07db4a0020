using System.Collections.Generic;
using System.Runtime.Serialization;
namespace torneTo.Web.Services
{
  /// <summary>
  /// Represents a collection of diagrams
  /// </summary>
  [CollectionDataContract(Name = "diagramCollection", Namespace = "")]
  public class DiagramCollection:List<Diagram>
  {
  }
}
