/*
 * Holds BindedElements for serialization as a plain list and looks them up by their Id instead of
 * by list position.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace torneTo.Web.Services
{
  /// <summary>
  /// Represents a collection of BindedElements.
  /// </summary>
  [CollectionDataContract(Name = "bindedElementCollection", Namespace = "")]
  public class BindedElementCollection:List<BindedElement>
  {
    public bool Contains(int bewid)
    {
      var ret = false;
      foreach(var be in this )
      {
        if (be.Id == bewid)
        {
          ret = true;
          break;
        }

      }
      return ret;
    }

    /// <summary>
    /// The index here means Id, not position: the getter returns the first match or null, and the
    /// setter replaces that match in place, silently ignoring unknown Ids.
    /// </summary>
    public new BindedElement this[int index] 
    {
      get
      {
        foreach (var bindedElement in this)
        {
          if(bindedElement.Id == index)
          {
            return bindedElement;
          }
        }
        return null;
      }
      set
      {
        var temp = this[index];
        if(temp!=null)
        {
          base[IndexOf(temp)] = value;
        }
      }
		}
  }
}
