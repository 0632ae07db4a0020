using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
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
        /// <summary>The project's link types by name, without repeats, for the link type pickers.</summary>
        private List<LinkTypeInfo> SortWorkItemLinkTypes(List<string> linkTypes)
        {
            return linkTypes.Where(x => !string.IsNullOrEmpty(x)).Distinct().OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                .Select((name, index) => new LinkTypeInfo { Id = index + 1, Name = name, LinkType = name }).ToList();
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
    }
}
