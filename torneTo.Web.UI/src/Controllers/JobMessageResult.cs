/*
 * Plain data holder with five settable string properties, each null until assigned, and no
 * validation or logic.
 */
using System.Web;

namespace torneTo.Web.UI.Controllers {
    public class JobMessageResult {
        public string OperationStatus { get; set; }
        public string Result { get; set; }
        public string Data { get; set; }
        public string Operation { get; set; }
        public string Component { get; set; }
    }
}
