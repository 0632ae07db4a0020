using torneTo.Web.Common;
using System.Web;
using torneTo.Web.UI.Resources;

namespace torneTo.Web.UI.Models
{
   /// <summary>
   /// Holds only a default constructor.
   /// </summary>
   public class ExternalCommandTypeUtility
    {
        public ExternalCommandTypeUtility()
        {
        }
    }
}
