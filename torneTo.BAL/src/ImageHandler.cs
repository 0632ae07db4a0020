using System;
using System.IO;
using HtmlAgilityPack;
using torneTo.Web.Common;
using torneTo.Web.Persistence;

namespace torneTo.BAL
{
    /// <summary>
    /// Prepares the images of report HTML for the Word export: images on the server (work item
    /// attachments) are downloaded into a temporary folder named by the caller's id and the img
    /// tags point at the local copies; RemoveTempImages deletes that folder afterwards.
    /// </summary>
    public class ImageHandler
    {
        private readonly IPersistenceServer mPersistenceServer;

        public ImageHandler(IPersistenceServer persistenceServer)
        {
            mPersistenceServer = persistenceServer;
        }

        /// <summary>
        /// isPreview keeps the server addresses (nothing is downloaded); downloadImages fetches
        /// http(s) images into the folder tempFolderId. Base64 and local images stay as they are.
        /// </summary>
        public string EditWorkItemImageHtml(string html, bool isPreview, bool downloadImages, string tempFolderId, bool isBase64 = false, string accessTokenKey = "")
        {
            DebugLogger.LogStart("ImageHandler", "EditWorkItemImageHtml");
            if (string.IsNullOrEmpty(html) || isPreview || !downloadImages)
            {
                return html;
            }
            HtmlDocument htmlDocument = new HtmlDocument();
            htmlDocument.LoadHtml(html);
            var imgNodes = htmlDocument.DocumentNode.SelectNodes("//img");
            if (imgNodes != null)
            {
                string folder = GetTempFolder(tempFolderId);
                foreach (HtmlNode imgNode in imgNodes)
                {
                    try
                    {
                        Uri uri;
                        if (!TryGetServerImageUri(imgNode, out uri))
                        {
                            continue;
                        }
                        Directory.CreateDirectory(folder);
                        string localPath = Path.Combine(folder, Guid.NewGuid().ToString("N") + Path.GetExtension(uri.AbsolutePath));
                        OperationResult result = mPersistenceServer.DownloadFileFromTfsServer(uri, localPath);
                        if (result != null && result.OperationStatus == OperationStatusTypes.Success && File.Exists(localPath))
                        {
                            imgNode.SetAttributeValue("src", new Uri(localPath).AbsoluteUri);
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }
                }
            }
            DebugLogger.LogEnd("ImageHandler", "EditWorkItemImageHtml");
            return htmlDocument.DocumentNode.OuterHtml;
        }

        /// <summary>Deletes the images downloaded under tempFolderId.</summary>
        public void RemoveTempImages(string tempFolderId)
        {
            try
            {
                string folder = GetTempFolder(tempFolderId);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }

        /// <summary>The address of an img node whose (HTML-decoded) src is an absolute http(s) address.</summary>
        internal static bool TryGetServerImageUri(HtmlNode imgNode, out Uri uri)
        {
            string src = System.Net.WebUtility.HtmlDecode(imgNode.GetAttributeValue("src", string.Empty));
            return Uri.TryCreate(src, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        private static string GetTempFolder(string tempFolderId)
        {
            return Path.Combine(CommonUtility.GetTempDownloadFolder(), "Images", tempFolderId ?? string.Empty);
        }
    }
}
