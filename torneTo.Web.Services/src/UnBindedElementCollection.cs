/*
 * Serializes a plain list of UnBindedElement entries under the name unBindedElementCollection.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Services
{
  [CollectionDataContract(Name = "unBindedElementCollection", Namespace = "")]
  public class UnBindedElementCollection : List<UnBindedElement> { }

}
