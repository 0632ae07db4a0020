using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// What the module controllers (reports, QWizard, SmartNote, AliceBot, version packages, smart
    /// docs) share: each module's folder tree in the session, the session check of their data
    /// actions, and the team server images of work-item HTML shown through DownloadResource.
    /// </summary>
    public partial class BaseController
    {
        /// <summary>Licence key of the tree grid widget the pages use; none here, so the grid runs unlicensed.</summary>
        protected const string CONST_TREEGRID_SERIAL_CODE = "";

        /// <summary>Path of the Copilot module page under the Copilot application's address (setting Copilot.ApplicationUrl).</summary>
        protected const string COPILOT_MODULE_BASE_URL = "module";

        /// <summary>Redis keys (after the token key) of the modules' folder tree jobs.</summary>
        protected const string ALL_FOLDER_EXPLORER_HIERARCHY_QWIZARD_JOB = " : GetAllFolderExplorerHierarchyQwizardJob";
        protected const string ALL_FOLDER_EXPLORER_HIERARCHY_QWIZARD_JOB_ID = " : GetAllFolderExplorerHierarchyQwizardJobId";
        protected const string ALL_FOLDER_EXPLORER_HIERARCHY_REPORTING_JOB = "_AllFolderExplorerHierarchyReportingJob";
        protected const string ALL_FOLDER_EXPLORER_HIERARCHY_REPORTING_JOB_ID = "_AllFolderExplorerHierarchyReportingJobId";
        protected const string ALL_FOLDER_EXPLORER_HIERARCHY_SMARTNOTE_JOB = "_AllFolderExplorerHierarchySmartNoteJob";
        protected const string ALL_FOLDER_EXPLORER_HIERARCHY_SMARTNOTE_JOB_ID = "_AllFolderExplorerHierarchySmartNoteJobId";
        protected const string ALL_FOLDER_EXPLORER_HIERARCHY_ALICEBOT_JOB = "_AllFolderExplorerHierarchyAliceBotJob";
        protected const string ALL_FOLDER_EXPLORER_HIERARCHY_ALICEBOT_JOB_ID = "_AllFolderExplorerHierarchyAliceBotJobId";

        /// <summary>The module's folder tree for the tab's project and team; null when none is kept yet.</summary>
        protected ScItemCollection GetFoldersAndFilesCollectionFromSession(string sessionKey)
        {
            var trees = Session[sessionKey] as Dictionary<string, ScItemCollection>;
            ScItemCollection tree;
            return trees != null && trees.TryGetValue(FolderTreeKey, out tree) ? tree : null;
        }

        /// <summary>Keeps the module's folder tree for the tab's project and team; null is not kept.</summary>
        protected void SetFoldersAndFilesCollectionInSession(ScItemCollection scItemCollection, string sessionKey)
        {
            if (scItemCollection == null)
                return;
            var trees = Session[sessionKey] as Dictionary<string, ScItemCollection> ?? new Dictionary<string, ScItemCollection>();
            trees[FolderTreeKey] = scItemCollection;
            Session[sessionKey] = trees;
        }

        private string FolderTreeKey => ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName);

        /// <summary>True when the request carries a live session: the tab has a services token.</summary>
        protected bool sessionValidate()
        {
            return Session != null && !string.IsNullOrEmpty(TokenKey);
        }

        /// <summary>
        /// Background job: fetches a team server file and keeps it in the cache under token + " : " + url,
        /// where DownloadResource looks for it.
        /// </summary>
        public void DownloadFilesFromServerJob(string fileUrl, string tokenKey)
        {
            DownloadedFile file = DownloadFilesFromServer(fileUrl, tokenKey).Result;
            RedisHelper.SaveInCache(tokenKey + " : " + fileUrl, JsonConvert.SerializeObject(file), TimeSpan.FromHours(24));
        }

        /// <summary>
        /// Points the team server images of an HTML value at DownloadResource (the page posts the
        /// path there) and answers their original addresses, for the caller to fetch ahead. With
        /// isBookmarkConversion the images keep their sources and are only collected.
        /// </summary>
        protected List<string> ExtractAndReplaceImagePathFromHtmlString(ref string htmlString, bool isBookmarkConversion = false)
        {
            var imagePaths = new List<string>();
            if (string.IsNullOrEmpty(htmlString))
                return imagePaths;
            htmlString = Regex.Replace(htmlString, "(<img[^>]+src=[\"'])([^\"']+)([\"'])", match =>
            {
                string source = HttpUtility.HtmlDecode(match.Groups[2].Value);
                if (!source.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    return match.Value;
                imagePaths.Add(source);
                return isBookmarkConversion ? match.Value
                    : match.Groups[1].Value + "DownloadResource?filePath=" + HttpUtility.UrlEncode(source) + match.Groups[3].Value;
            }, RegexOptions.IgnoreCase);
            return imagePaths;
        }

        /// <summary>
        /// The project's link types, one entry per type with its forward and reverse names (from the
        /// forward ends the project lists); empty when the project is not connected.
        /// </summary>
        protected List<LinkMappingDetails> GetLinkDetailsCore()
        {
            var linkTypes = TfsProjectInfo?.LinkTypes ?? new List<LinkTypeInfo>();
            return linkTypes.Where(x => x != null && x.IsForwardLink)
                .Select(x => new LinkMappingDetails { ReferenceName = x.ReferenceName, ForwardName = x.Name, ReverseName = string.IsNullOrEmpty(x.OppositeLinkName) ? x.Name : x.OppositeLinkName })
                .OrderBy(x => x.ForwardName).ToList();
        }
    }
}
