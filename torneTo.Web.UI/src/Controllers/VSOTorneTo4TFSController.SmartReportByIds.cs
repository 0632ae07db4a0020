/*
 * Builds a smart report for a list of work item ids by forwarding the request to a remote project
 * service and returning that service's export result. The licence decides whether the service may
 * use the test management API. The settings supply the query string values, and the ids travel as
 * a JSON body. Failures are logged rather than thrown, so the caller gets an empty
 * ExportFileResult whenever the call does not succeed.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace torneTo.Web.UI.Controllers
{
  public partial class VSOTorneTo4TFSController : 
    BaseController,
    ISmartReportGenerator,
    ICopyWorkItem,
    IWIManagment,
    IJobManagement,
    ICopyTestPlan
  {
    public async Task<ExportFileResult> GetSmartReportDataByWorkItemIds(
      LicenseInfo licInfo,
      string tokenKey,
      Dictionary<string, string> settings,
      bool isGetHtml,
      float timeZoneOffset)
    {
      DebugLogger.LogStart("VSOTorneTo4TFSController", "GetSmartReportDataByWorkItemIds");
      bool isAllowedTestApiWork = false;
      // With no licence passed in, the controller's own LicenseInformation is checked instead;
      // either way the flag is true only if the allowed features contain that exact feature
      // string.
      if (licInfo == null)
      {
        LicenseInfo licenseInformation = this.LicenseInformation;
        if (licenseInformation != null && (licenseInformation.AllowedFeatures?.Any<string>((Func<string, bool>) (x => x.Equals("torneTo.Web.TestManagementAPI"))) ?? false))
          isAllowedTestApiWork = true;
      }
      else if (licInfo.AllowedFeatures != null && licInfo.AllowedFeatures.Any<string>((Func<string, bool>) (x => x.Equals("torneTo.Web.TestManagementAPI"))))
        isAllowedTestApiWork = true;
      if (tokenKey == null)
        tokenKey = this.TokenKey;
      ExportFileResult result = new ExportFileResult();
      try
      {
        // The workitemIds setting must hold a JSON array of integers, such as [12,40]; a missing
        // key or malformed value throws and is logged by the catch blocks below.
        IList<int> workItemIds = new JavaScriptSerializer().Deserialize<IList<int>>(settings["workitemIds"]).ToList<int>();
        // These three values are encoded in place, changing the caller's dictionary, while the
        // other settings are encoded inline as the query string is built.
        settings["selectedRowsIds"] = WebUtility.UrlEncode(settings["selectedRowsIds"]);
        settings["workItemUrl"] = WebUtility.UrlEncode(settings["workItemUrl"]);
        settings["reportPath"] = WebUtility.UrlEncode(settings["reportPath"]);
        string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
        using (HttpClient client = new HttpClient())
        {
          client.BaseAddress = new Uri(serviceAddress);
          client.DefaultRequestHeaders.Accept.Clear();
          client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
          client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
          // The timeout is two hours, far above the HttpClient default of 100 seconds.
          client.Timeout = new TimeSpan(2, 0, 0);
          // Result blocks until the post completes; a failure there surfaces as an
          // AggregateException, which is logged below through its inner exception.
          HttpResponseMessage response = client.PostAsJsonAsync<IList<int>>(serviceAddress + "/Services/ProjectService.svc/workitem/smartreportbyworkitemId?reportPath=" + settings["reportPath"] + "&cssPath=" + WebUtility.UrlEncode(settings["cssPath"]) + "&workItemUrl=" + settings["workItemUrl"] + "&wiql=" + WebUtility.UrlEncode(settings["wiql"]) + "&getHtml=" + isGetHtml.ToString() + "&isAllowedTestApiWork=" + isAllowedTestApiWork.ToString() + "&isSkipTestCase=" + WebUtility.UrlEncode(settings["isSkipTestCase"]) + "&selectedRowsIds=" + settings["selectedRowsIds"] + "&component=" + WebUtility.UrlEncode(settings["component"]) + "&tzoffset=" + WebUtility.UrlEncode(timeZoneOffset.ToString()), workItemIds).Result;
          if (response.IsSuccessStatusCode)
          {
            result = await response.Content.ReadAsAsync<ExportFileResult>();
          }
          else
          {
            this.mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
            // When the error body yields no details, EnsureSuccessStatusCode throws and the catch
            // below logs it, so result stays empty.
            if (this.mLastExceptionOccured == null)
              response.EnsureSuccessStatusCode();
            else
              DebugLogger.LogError(this.mLastExceptionOccured.Details);
          }
        }
      }
      catch (AggregateException ex)
      {
        DebugLogger.LogError(ex.InnerException ?? ex);
      }
      catch (Exception ex)
      {
        DebugLogger.LogError(ex);
      }
      DebugLogger.LogEnd("VSOTorneTo4TFSController", "GetSmartReportDataByWorkItemIds");
      return result;
    }
  }
}
