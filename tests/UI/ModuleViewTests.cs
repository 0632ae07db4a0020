using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using Xunit;

namespace torneTo.Tests.UI
{
    /// <summary>
    /// Each module's screen opens behind the licence check: with the session that a licensed sign-in leaves (the module
    /// among the allowed features, a project connected), its main action answers its view, which the view engine finds
    /// and which compiles, with the model the action hands it.
    /// </summary>
    public class ModuleViewTests
    {
        static ModuleViewTests() { RazorViews.UseUiSettings(); }

        /// <summary>Every view of the UI, compiled together once.</summary>
        private static readonly Lazy<Dictionary<string, Type>> Compiled = new Lazy<Dictionary<string, Type>>(() => RazorViews.Compile(
            Directory.GetFiles(RazorViews.Root, "*.cshtml", SearchOption.AllDirectories)
                .Where(f => !f.Contains(Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar) && !f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar))
                .Select(f => "~/" + f.Substring(RazorViews.Root.Length + 1).Replace(Path.DirectorySeparatorChar, '/'))));

        /// <summary>The controller of a request for path, in the session that CheckProductIsActivated and the project connection leave.</summary>
        private static T SignedIn<T>(T controller, string path, string feature) where T : BaseController
        {
            RazorViews.Request(controller, path);
            controller.Request.Headers[BaseController.UI_GUID] = "tab1";
            controller.UserName = "alice";
            controller.UserDomain = "SAMPLE";
            controller.TokenKey = "token1";
            controller.TfsServerURL = "http://127.0.0.1/tfs";
            controller.ProjectCollectionName = "DefaultCollection";
            controller.ProjectName = "SampleProject";
            controller.ProjectUri = "vstfs:///Classification/TeamProject/1";
            var licence = new LicenseInfo { ProductDefined = true, ProductActivated = true, LicenseValidated = true, LicenseType = LicenseType.MonthlySubscription, AllowedFeatures = new List<string> { feature } };
            controller.LicenseInformation = licence;
            controller.AllowedFeatures = licence.AllowedFeatures;
            controller.CurrentLicenseType = licence.LicenseType.ToString();
            controller.IsUserLoggedIn = true;
            return controller;
        }

        /// <summary>The view that the action's answer names is found and compiled, and takes the model the action gives.</summary>
        private static string Opens(Controller controller, ActionResult result)
        {
            string path = RazorViews.Find(controller, result);
            Type page = Compiled.Value[path];
            object model = ((ViewResultBase)result).Model;
            Type modelType = page.BaseType.IsGenericType ? page.BaseType.GetGenericArguments()[0] : typeof(object);
            Assert.True(model == null || modelType.IsInstanceOfType(model), path + " takes " + modelType + ", not " + model?.GetType());
            return path;
        }

        [Fact]
        public void EveryViewCompiles()
        {
            Assert.Contains("~/Views/Shared/_Layout.cshtml", Compiled.Value.Keys);
        }

        [Fact]
        public void AliceBot()
        {
            var controller = SignedIn(new torneTo.Web.UI.Areas.AliceBot.Controllers.AliceBotController(), "/AliceBot/AliceBot/AliceBot", "torneTo.Web.AliceBot");
            Assert.Equal("~/Areas/AliceBot/Views/AliceBot/AliceBot.cshtml", Opens(controller, controller.AliceBot()));
        }
    }
}
