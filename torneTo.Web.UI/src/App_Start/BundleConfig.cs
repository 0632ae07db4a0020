using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Hosting;

namespace torneTo.Web.UI
{
    /// <summary>
    /// The script and style bundles that pages include by name (MRScriptBundle). System.Web.Optimization is not
    /// available here, so a bundle name maps to a folder under the site and a page includes the folder's files.
    /// </summary>
    public static class BundleConfig
    {
        public static Dictionary<string, string> Bundles { get; } = new Dictionary<string, string>();

        public static void RegisterBundles(Dictionary<string, string> bundles)
        {
            bundles["~/bundles/kendo"] = "~/Scripts/kendo";
            bundles["~/bundles/jqx"] = "~/Scripts/jqwidgets";
            bundles["~/bundles/igplugins"] = "~/Scripts/IgPlugins";
            bundles["~/bundles/other"] = "~/Scripts/Other";
            bundles["~/Content/otherstyles"] = "~/Content/Other";
            bundles["~/bundles/sf"] = "~/Scripts/Syncfusion";
            bundles["~/bundles/sfcommon"] = "~/Scripts/Syncfusion/Common";
            bundles["~/bundles/sfdependent"] = "~/Scripts/Syncfusion/Dependent";
            bundles["~/bundles/freelancer"] = "~/Scripts/FreeLancer";
            bundles["~/Content/freelancer"] = "~/Content/FreeLancer";
        }

        /// <summary>The site paths of a bundle's files, in name order; none when the bundle or its folder is absent.</summary>
        public static IEnumerable<string> Files(string bundle)
        {
            string folder;
            if (bundle == null || !Bundles.TryGetValue(bundle, out folder)) return Enumerable.Empty<string>();
            string path = HostingEnvironment.MapPath(folder);
            if (path == null || !Directory.Exists(path)) return Enumerable.Empty<string>();
            return Directory.GetFiles(path).Where(f => f.EndsWith(".js") || f.EndsWith(".css")).OrderBy(f => f)
                .Select(f => folder.Substring(1) + "/" + Path.GetFileName(f));
        }
    }
}
