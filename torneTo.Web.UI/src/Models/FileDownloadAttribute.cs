/*
 * Runs after each action in its scope. When the result is a FileResult, it appends a cookie valued
 * true under CookieName and CookiePath. For any other result, it expires that cookie, but only if
 * the request sent it. The constructor defaults the name to fileDownload and the path to /.
 */
using System;
using System.Web.Mvc;

namespace torneTo.Web.UI.Models
{
   
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class FileDownloadAttribute : ActionFilterAttribute
    {
        public FileDownloadAttribute(string cookieName = "fileDownload", string cookiePath = "/")
        {
            CookieName = cookieName;
            CookiePath = cookiePath;
        }

        public string CookieName { get; set; }

        public string CookiePath { get; set; }

        private void CheckAndHandleFileResult(ActionExecutedContext filterContext)
        {
            var httpContext = filterContext.HttpContext;
            var response = httpContext.Response;


            if (filterContext.Result is FileResult)
            {
                //set a cookie
                response.AppendCookie(new System.Web.HttpCookie(CookieName, "true") { Path = CookiePath });
            }
            else
            {
                //check if a cookie is set previously and remove it
                if (httpContext.Request.Cookies[CookieName] != null)
                {
                    // Sending the cookie again with an expiry a year in the past makes the browser
                    // delete it. The path must match the one used when the cookie was set.
                    response.AppendCookie(new System.Web.HttpCookie(CookieName, "true") { Expires = DateTime.Now.AddYears(-1), Path = CookiePath });
                }
            }
        }


        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            CheckAndHandleFileResult(filterContext);
            base.OnActionExecuted(filterContext);
        }
    }
}
