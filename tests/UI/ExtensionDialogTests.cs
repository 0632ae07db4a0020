/*
 * Follows the extension's baseline dialog from its rendered form to a stored baseline, and uploads
 * a stylesheet to the Simulation designer. Both tests call Screen through an object from
 * Common.SettingsDomain.Create. Screen derives from MarshalByRefObject, so those calls go through
 * a proxy, and its methods return JSON strings rather than objects. The baseline test renders the
 * dialog, collects its fields, posts them against a hosted BaselineService and reads the baseline
 * back. The stylesheet test deletes the saved file afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using torneTo.Tests.Services;
using torneTo.Web.Services;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Simulation.Controllers;
using Xunit;

namespace torneTo.Tests.UI
{
    /// <summary>The extension's dialogs followed as they stand, and the Simulation designer's stylesheet upload.</summary>
    public class ExtensionDialogTests
    {
        public class Screen : MarshalByRefObject
        {
            public Screen()
            {
                // Runs once per Screen, before any of its actions is called.
                UiTestContext.KeepSettingsPastTheFirstCookie();
            }

            /// <summary>Common/CreateBaseline posted with the fields (name, value, ...) of the dialog's form.</summary>
            public string CreateBaseline(string token, string[] form)
            {
                var common = UiOverServices.Tab(new CommonController(), "/Common/CreateBaseline", token);
                // The form array alternates name and value: even indexes are field names, odd
                // indexes their values.
                for (int i = 0; i < form.Length; i += 2) common.Request.Form[form[i]] = form[i + 1];
                // Data is serialized so the answer goes back across the proxy as a string.
                return JsonConvert.SerializeObject(((JsonResult)common.CreateBaseline()).Data);
            }

            /// <summary>Simulation/FormJS/SaveCss of one stylesheet, in a request of the UI's web root as the site maps its paths.</summary>
            public string SaveCss(string name, byte[] css)
            {
                // These domain values give System.Web an application path and a virtual root of
                // "/", matching the folder that FakeServer maps "~/" to, before the HttpContext
                // below is created.
                AppDomain.CurrentDomain.SetData(".appPath", new FakeServer().MapPath("~/"));
                AppDomain.CurrentDomain.SetData(".appVPath", "/");
                HttpContext.Current = new HttpContext(new SimpleWorkerRequest("Simulation/FormJS/SaveCss", "", new StringWriter()));
                // The request's posted files are replaced with the one stylesheet, under its name
                // and bytes.
                var formJS = UiTestContext.WithRequest(new FormJSController(), "/Simulation/FormJS/SaveCss");
                ((FakeRequest)formJS.Request).PostedFiles = new ShippedUiSettingsTests.PostedImages(new ShippedUiSettingsTests.PostedImage(name, css));
                return JsonConvert.SerializeObject(formJS.SaveCss().Data);
            }
        }

        /// <summary>The baseline dialog's form, posted as it stands with a label and two work items, creates the baseline of both items.</summary>
        [Fact]
        public void TheBaselineDialogsFormCreatesTheBaselineOfItsWorkItems()
        {
            var dialog = RazorViews.Request(new VSOTorneTo4TFSController(), "/VSOTorneTo4TFS/CreateBaselineDialog");
            var page = new HtmlDocument();
            page.LoadHtml(RazorViews.Open(dialog, dialog.CreateBaselineDialog("baseline-dialog")).Item2);
            string label = "Dialog " + Guid.NewGuid().ToString("N");
            // The XPath takes every input and select inside the dialog's form in document order;
            // SelectMany flattens each field into a name followed by its value.
            string[] form = page.DocumentNode.SelectNodes("//form[@id='baseline-dialog']//input | //form[@id='baseline-dialog']//select").SelectMany(field =>
            {
                // A select contributes the text of its first option, and an input its HTML-decoded
                // value attribute.
                string name = field.GetAttributeValue("name", ""), value = field.Name == "select" ? field.SelectSingleNode("option").InnerText : HttpUtility.HtmlDecode(field.GetAttributeValue("value", ""));
                // The dialog's param JSON comes with an empty selection; this exact-text replace
                // selects work items 1 and 2.
                if (name == "param") value = value.Replace("\"selectedWorkItems\":[]", "\"selectedWorkItems\":[1,2]");
                // The label field gets a label unique to this run, which is later used to find the
                // baseline.
                return new[] { name, name == "label" ? label : value };
            }).ToArray();
            string token = BaselineProjectServiceTests.Connected();
            HttpContext.Current = null;
            using (var services = ScreensOverTheServicesHostTests.Host<BaselineService>(UiTestContext.FreePort()))
            {
                // GetLeftPart(UriPartial.Authority) keeps only the scheme, host and port of the
                // host's first base address, which becomes the ServiceAddress setting of the
                // Screen's domain.
                JObject answer = JObject.Parse(Common.SettingsDomain.Create<Screen>("ServiceAddress", services.BaseAddresses[0].GetLeftPart(UriPartial.Authority)).CreateBaseline(token, form));
                // On failure the whole answer is printed as the assertion's message.
                Assert.True((bool)answer["baselineCreated"], answer.ToString());
            }
            ServicesStartTests.Request("tokenkey", token);
            // The baseline is read back at the path "/" plus the label plus ".baseline", at
            // revision 0.
            var baseline = new BaselineService().GetBaseline("/" + label + ".baseline", 0);
            Assert.Equal(new[] { 1, 2 }, baseline.WorkItemInfos.Select(item => item.WorkItemId).OrderBy(id => id));
        }

        /// <summary>A stylesheet uploaded to the Simulation designer is kept in its export folder and answers its name and its content on one line.</summary>
        [Fact]
        public void AnUploadedStylesheetAnswersItsNameAndContent()
        {
            string name = "page-" + Guid.NewGuid().ToString("N") + ".css";
            try
            {
                JObject answer = JObject.Parse(Common.SettingsDomain.Create<Screen>().SaveCss(name, Encoding.UTF8.GetBytes("body { color: red; }\r\n.title { font-weight: bold; }\n")));

                Assert.Equal(name, (string)answer["fileName"]);
                // Both the CRLF and the LF line breaks are removed, with nothing put in their
                // place.
                Assert.Equal("body { color: red; }.title { font-weight: bold; }", (string)answer["content"]);
            }
            finally
            {
                // The saved stylesheet is deleted even if the assertions fail.
                File.Delete(new FakeServer().MapPath("~/Areas/Simulation/Content/Export/css/" + name));
            }
        }
    }
}
