using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Mvc;
using torneTo.Web.Common;

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// The licence pages: the licence status after a failed activation check, and the sync of the user's
    /// licence information through the services' LicenseService.
    /// </summary>
    public class LicenseController : BaseController
    {
        /// <summary>Shows why the product is not activated (the LicenseInfo the sign-in left in TempData).</summary>
        [AllowAnonymous]
        public ActionResult Status()
        {
            ViewBag.LicenseInfo = TempData["LicenseInfo"] as LicenseInfo;
            return View();
        }

        /// <summary>The user goes on with a stakeholder licence (kept in the session and the stakeHolder cookie).</summary>
        public void ContinueAsStakeHolderLicense(bool isStakeHolder)
        {
            IsStakeHolder = isStakeHolder;
            SaveCookieValue(Models.Constants.COOKIES_VALUE_STAKEHOLDER, isStakeHolder.ToString());
        }

        /// <summary>
        /// Asks the services to refresh the user's licence information (forcedSync: even when it is recent);
        /// returns what the services answered.
        /// </summary>
        public string UpdateLicenseInfo(string userName, bool forcedSync)
        {
            DebugLogger.LogStart("LicenseController", "UpdateLicenseInfo");
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                HttpResponseMessage response = client.GetAsync(ServiceAddress + "/Services/LicenseService.svc/updatelicenseinfo?userName=" +
                    HttpUtility.UrlEncode(userName) + "&forcedSync=" + forcedSync.ToString().ToLowerInvariant()).Result;
                string result = response.Content.ReadAsStringAsync().Result;
                DebugLogger.LogEnd("LicenseController", "UpdateLicenseInfo");
                return response.IsSuccessStatusCode ? result : "License info update failed: " + response.StatusCode;
            }
        }
    }
}
