/*
 * Declares an empty public class whose only member is a parameterless constructor.
 */
using torneTo.Web.Common;
using System.Web;

namespace torneTo.Web.UI.Models
{
   public class ExternalCommandTypeUtility
    {
        public ExternalCommandTypeUtility()
        {
        }
    }
}
