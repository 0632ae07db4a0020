using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// The helpers the CommonController parts share: link type lists, HTML attribute reading and the
    /// project lists of a collection (this one or another server's) from the server service.
    /// </summary>
    public partial class CommonController
    {
        /// <summary>The project's link types ordered by name, for the link type pickers.</summary>
        private List<LinkTypeInfo> SortWorkItemLinkTypes(List<LinkTypeInfo> linkTypes)
        {
            return linkTypes.Where(x => x != null).OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>The value of the first attribute of that name in the HTML; empty when there is none.</summary>
        private static string GetAttributeValueFromHtmlString(string attributeName, string html)
        {
            Match match = Regex.Match(html ?? string.Empty, Regex.Escape(attributeName) + "\\s*=\\s*[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : string.Empty;
        }

        /// <summary>
        /// The projects of a collection on the given server (ServerService projectfolders/{id}/projects);
        /// with getCredentialsFromSettings the service signs in with the configured account, otherwise
        /// with the tab's (the user's) credentials. Null when the call fails.
        /// </summary>
        private async Task<ProjectNodeCollection> GetProjectsFromCollection(string targetTfsUrl, string collectionId, bool needCredentialsFromUser, bool getCredentialsFromSettings = false)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    if (!string.IsNullOrEmpty(targetTfsUrl))
                        client.DefaultRequestHeaders.Add("SetServerUri", targetTfsUrl);
                    HttpResponseMessage response = await client.GetAsync(GetServiceURL(Service.Server) + "/projectfolders/" + collectionId
                        + "/projects?onlyGit=false&getCredentialsFromSettings=" + getCredentialsFromSettings.ToString().ToLower());
                    if (!response.IsSuccessStatusCode)
                        return null;
                    return ToProjectNodes(await response.Content.ReadAsAsync<ProjectCollection>(), collectionId);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                return null;
            }
        }

        /// <summary>The projects of this server whose work item types match the current project's (ServerService GetCompatibleProjectsByWorkItemTypes).</summary>
        private async Task<ProjectNodeCollection> GetCompatibleProjectsByWorkItemTypesTask()
        {
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                HttpResponseMessage response = await client.GetAsync(GetServiceURL(Service.Server) + "/GetCompatibleProjectsByWorkItemTypes?projectName=" + Uri.EscapeDataString(ProjectName ?? string.Empty));
                response.EnsureSuccessStatusCode();
                return ToProjectNodes(await response.Content.ReadAsAsync<ProjectCollection>(), ProjectCollectionId);
            }
        }

        private static ProjectNodeCollection ToProjectNodes(ProjectCollection projects, string collectionId)
        {
            Guid collectionGuid;
            Guid.TryParse(collectionId, out collectionGuid);
            var nodes = new ProjectNodeCollection();
            foreach (Project project in projects ?? new ProjectCollection())
                nodes.Add(new ProjectNode { id = project.ProjectUri?.ToString(), Name = project.Name, ProjectUri = project.ProjectUri?.ToString(), CollectionGuid = collectionGuid, IsProject = true, ProcessTemplateName = project.ProcessTemplateName });
            return nodes;
        }

        private const string SIGNALR_CLIENT_KEY_PREFIX = "SignalrClientId:";

        /// <summary>The cache key under which a page's SignalR connection (named by its first client id) keeps its current id.</summary>
        private static string GetSignalrKeyByClientId(string signalrClientId)
        {
            return SIGNALR_CLIENT_KEY_PREFIX + signalrClientId;
        }

        /// <summary>The connection's current client id: the one cached under the key, else the first id itself.</summary>
        private static string GetSignalrCurrentClienIdByInitialId(string signalrKey)
        {
            string currentId = RedisHelper.KeyExist(signalrKey) ? RedisHelper.LoadFromCache(signalrKey) : null;
            return string.IsNullOrEmpty(currentId) ? signalrKey.Substring(SIGNALR_CLIENT_KEY_PREFIX.Length) : currentId;
        }

        private const string SESSION_SMART_REPORT_CONFIGURATION = "SmartReportConfigurationInfo";

        /// <summary>The smart report configuration (report and style files with their dependencies) last read on this page.</summary>
        private SmartReportConfiguration CachedSmartReportConfigurationInfo
        {
            get { return Session[SESSION_SMART_REPORT_CONFIGURATION + GetCurrentUiGuid(true)] as SmartReportConfiguration; }
            set { Session[SESSION_SMART_REPORT_CONFIGURATION + GetCurrentUiGuid(true)] = value; }
        }

        /// <summary>The module's smart report files of one kind (CommonService report/configuration); null when the call fails.</summary>
        private async Task<SmartReportConfiguration> GetReportConfigurationData(FileType fileType, ConfigurationItem configurationItem)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    HttpResponseMessage response = await client.PostAsJsonAsync(ServiceAddress + SERVICE_COMMON_PATH + "/report/configuration?configurationItem=" + configurationItem, fileType);
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsAsync<SmartReportConfiguration>();
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                return null;
            }
        }

        /// <summary>
        /// The report parts (the configuration's report files) as the parts tree lists them: one
        /// item per file, named by the file, its id the file path.
        /// </summary>
        private JsonResult GetAllJQXModelForXmlReportParts(SmartReportConfiguration templateDetails, FileType fileType)
        {
            string componentName = UIUtility.GetComponentNameByFileType(fileType);
            var itemList = new List<Models.ProjecBasedDataInfo.JQXItemInfoReuseBaseline>();
            foreach (string file in (templateDetails?.XmlFiles ?? new List<string>()).Concat(templateDetails?.OtherXmlFiles ?? new List<string>()))
            {
                itemList.Add(new Models.ProjecBasedDataInfo.JQXItemInfoReuseBaseline { id = file, text = System.IO.Path.GetFileNameWithoutExtension(file), value = file, componentName = componentName });
            }
            return Json(new { itemList }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>The Word import rule set files, the default ones and the users' (CommonService report/wordimport/rulesets).</summary>
        private async Task<WordImportRuleset> GetWordImportRuleSetsFromService(FileType fileType)
        {
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                HttpResponseMessage response = await client.PostAsJsonAsync(ServiceAddress + SERVICE_COMMON_PATH + "/report/wordimport/rulesets", fileType);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<WordImportRuleset>() ?? new WordImportRuleset();
            }
        }

        /// <summary>
        /// A rule set folder of the tree (id, name) with the files of the list that lie under its
        /// path; nothing when the folder holds none of them.
        /// </summary>
        private List<Models.ProjecBasedDataInfo.JQXItemInfoReuseBaseline> CreateJqxItemForWordImportRuleSetFolder(string folderId, string folderName, string folderPath, string componentName, List<string> files)
        {
            var items = new List<Models.ProjecBasedDataInfo.JQXItemInfoReuseBaseline>();
            if (string.IsNullOrEmpty(folderPath) || files == null)
                return items;
            // The folder path is relative to the workspace (torneTo4TFS\Ruleset\Smart Docs) and the files are the services' full paths, with either slash.
            string folder = "/" + folderPath.Replace('\\', '/').Trim('/') + "/";
            foreach (string file in files.Where(f => !string.IsNullOrEmpty(f) && f.Replace('\\', '/').IndexOf(folder, StringComparison.OrdinalIgnoreCase) >= 0))
                items.Add(new Models.ProjecBasedDataInfo.JQXItemInfoReuseBaseline { id = file, text = System.IO.Path.GetFileNameWithoutExtension(file), value = "IsFile", parentid = folderId, componentName = componentName });
            if (items.Count > 0)
                items.Insert(0, new Models.ProjecBasedDataInfo.JQXItemInfoReuseBaseline { id = folderId, text = folderName, value = "IsFolder", isFolder = true, componentName = componentName });
            return items;
        }
    }
}
