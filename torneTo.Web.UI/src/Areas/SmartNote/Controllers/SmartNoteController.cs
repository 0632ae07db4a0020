/*
 * Serves the SmartNote area of the web UI. Page and panel actions set view flags from stakeholder
 * licence features. Media-library endpoints save, list, stream and delete images under PublicPath.
 * Hook methods are called by the folder explorer, job, search and count frameworks around file and
 * folder operations. Image locations go to the browser as paths encrypted with
 * CommonUtility.EncryptString and come back to actions that decrypt them with the same literal
 * arguments. The SmartNote folder tree is kept in session through
 * SmartNoteFolderAndFileCollection; a background job can build it and park it in the cache, and
 * later callers move it from the cache into session.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.Utilities;
using Newtonsoft.Json;

namespace torneTo.Web.UI.Areas.SmartNote.Controllers
{
    /// <summary>
    /// Combines MVC actions with interface hooks on one controller. Session access, licence data,
    /// TokenKey, the cache helpers and the job-result helpers it calls all come from
    /// BaseController. Most hooks return a fresh Success result without touching anything. The
    /// hooks that do work read the session tree through SmartNoteFolderAndFileCollection, change
    /// it, and in the job paths assign it back.
    /// </summary>
    public class SmartNoteController : BaseController, IFileManagement, IJobManagement, ISmartReportGenerator, ISearchableComponent, ICountableComponent
    {
        #region private

        /// <summary>
        /// Pipe-separated tab descriptor. It is written to SelectedTab by SmartNote and
        /// SetSelectedTab, and passed through GetTabIdentificationString to look up stakeholder
        /// operations. Changing it moves both the tab selection and the permission lookup together.
        /// </summary>
        private const string CONST_SMARTNOTE_TAB_STRING = "SmartNote|SmartNote|SmartNote|SmartNote|ig-smartnote-container|torneTo.Web.SmartNote";
        /// <summary>
        /// Session key for the SmartNote folder tree. The property below uses it, and it is also
        /// passed to the AfterRename, AfterDelete, AfterMove and AfterCopy helpers so they work on
        /// the same session entry.
        /// </summary>
        private const string SESSION_SMARTNOTE_FOLDER_AND_FILE_SESSION = "SmartNoteFolderAndFileSession";
        /// <summary>
        /// Compared with the lower-cased type argument of SaveImageInMediaLibraryFromWeb. Any other
        /// type skips the download and falls through to the success response with an empty file
        /// name.
        /// </summary>
        private const string CONST_IMAGE = "image";
        /// <summary>
        /// Sent as the User-Agent header on the HttpWebRequest that downloads an image from a web
        /// address.
        /// </summary>
        private const string CONST_USER_AGENT = ".NET Framework Test Client";
        /// <summary>
        /// The five accepted image extensions are lower-case with a leading dot. Every comparison
        /// lower-cases the incoming extension first, so "photo.JPG" yields ".jpg" and matches.
        /// </summary>
        private const string CONST_JPEG = ".jpeg";
        private const string CONST_PNG = ".png";
        private const string CONST_BMP = ".bmp";
        private const string CONST_GIF = ".gif";
        private const string CONST_JPG = ".jpg";

        #endregion

        #region Properties


        /// <summary>
        /// Gets or sets the smart note folder and file collection.
        /// </summary>
        public ScItemCollection SmartNoteFolderAndFileCollection
        {
            get
            {
                // Reads the tree from session on every access; the controller keeps no copy of its
                // own. A null result means no tree has been loaded for this session yet, and
                // several hooks use that to decide whether to fetch, wait for a job, or skip.
                return GetFoldersAndFilesCollectionFromSession(SESSION_SMARTNOTE_FOLDER_AND_FILE_SESSION);
            }
            set
            {
                // Writes the whole collection back to session. The job hooks read the tree into a
                // local, let a helper change it, then assign it here so the next request sees the
                // change.
                SetFoldersAndFilesCollectionInSession(value, SESSION_SMARTNOTE_FOLDER_AND_FILE_SESSION);
            }
        }

        /// <summary>
        /// Accepts a name only when its lower-cased extension is one of the five image extensions
        /// and it contains no "..". For example "a.PNG" passes, "a.txt" fails the extension test,
        /// and "..\a.png" passes that test but fails the "..". A bare extension such as ".jpg" also
        /// passes, because Path.GetExtension(".jpg") is ".jpg". SaveImageInMediaLibraryFromWeb
        /// relies on that when it checks only the URL's extension. Null or empty input returns
        /// false without logging.
        /// </summary>
        private bool IsImageFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;

            // A name with no dot gives an empty extension, which is not in the list and is
            // rejected.
            var extension = System.IO.Path.GetExtension(fileName).ToLower();
            var validExtensions = new[] { CONST_JPEG, CONST_PNG, CONST_BMP, CONST_GIF, CONST_JPG };
            if (!validExtensions.Contains(extension))
            {
                DebugLogger.LogDebug("Invalid file type: " + extension);
                return false;
            }

            // Prevent path traversal
            if (fileName.Contains(".."))
            {
                DebugLogger.LogDebug("Path traversal attempt detected in filename: " + fileName);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the public path.
        /// </summary>
        public override string PublicPath
        {
            get
            {
                // An empty string is returned when TfsServerURL is not set. Every media-library
                // path built from it then starts with the backslash segment appended by the
                // callers.
                string fileServerPath = "";
                if (string.IsNullOrEmpty(TfsServerURL))
                    return fileServerPath;

                // For example, ApplicationContentPath "C:\Content" and a folder name "Srv"
                // returned by GetServerCompatibleFolderName give "C:\Content\Srv\SmartNote".
                // Callers add "\Media Library\Images" for the image store.
                var serverCompatibleFolderName = CommonUtility.GetServerCompatibleFolderName(TfsServerURL, ProjectCollectionName, ApplicationContentPath, true);
                fileServerPath = ApplicationContentPath + @"\" + serverCompatibleFolderName + @"\SmartNote";
                DebugLogger.LogDebug("PublicPath : " + fileServerPath);
                return fileServerPath;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sns the ote.
        /// </summary>
        /// <returns></returns>
        public ActionResult SmartNote()
        {
            DebugLogger.LogDebug("SmartNoteController.SmartNote() :: Start");

            // Marks this tab as the selected one before the view renders, the same way
            // SetSelectedTab does for non-action callers.
            SelectedTab = CONST_SMARTNOTE_TAB_STRING;

            DebugLogger.LogDebug("SmartNoteController.SmartNote() :: End");
            return View();
        }

        /// <summary>
        /// Smarts the note left panel.
        /// </summary>
        /// <returns></returns>
        public ActionResult SmartNoteLeftPanel()
        {
            DebugLogger.LogDebug("SmartNoteController.SmartNoteLeftPanel() :: Start");

            // The view reads the SmartNote file type from ViewData to scope the folder explorer to
            // SmartNote files.
            string fileTypes = Common.FileType.SmartNote.ToString();
            ViewData["filetypes"] = fileTypes;

            // Ordinary users get every left-panel action. The stakeholder branch below resets all
            // six to false and turns back on only those whose exact feature name is listed.
            ViewBag.New = true;
            ViewBag.Refresh = true;
            ViewBag.Rename = true;
            ViewBag.Delete = true;
            ViewBag.Copy = true;
            ViewBag.Paste = true;

            // When the stakeholder check passes but no operations or feature list comes back, all
            // six flags stay false.
            if (IsFeaturesAllowedForStakeholder())
            {
                ViewBag.New = false;
                ViewBag.Refresh = false;
                ViewBag.Rename = false;
                ViewBag.Delete = false;
                ViewBag.Copy = false;
                ViewBag.Paste = false;

                var operations = GetStakeHolderOperations(GetTabIdentificationString(CONST_SMARTNOTE_TAB_STRING));
                if (operations != null && operations.AllowedFeatures != null)
                {
                    // Matching uses string.Equals, which is ordinal and case-sensitive, so feature
                    // names must match exactly.
                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.LeftPanel.New")))
                    {
                        ViewBag.New = true;
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.LeftPanel.Refresh")))
                    {
                        ViewBag.Refresh = true;
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.ContextMenu.Rename")))
                    {
                        ViewBag.Rename = true;
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.ContextMenu.Delete")))
                    {
                        ViewBag.Delete = true;
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.ContextMenu.Copy")))
                    {
                        ViewBag.Copy = true;
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.ContextMenu.Paste")))
                    {
                        ViewBag.Paste = true;
                    }
                }

            }

            DebugLogger.LogDebug("SmartNoteController.SmartNoteLeftPanel() :: End");
            return View();
        }

        /// <summary>
        /// Smarts the note main panel.
        /// </summary>
        /// <returns></returns>
        public ActionResult SmartNoteMainPanel()
        {
            DebugLogger.LogDebug("SmartNoteController.SmartNoteMainPanel() :: Start");

            // The view gets the media folder path and a base URL ending in "?imageUri=". The
            // client appends an encrypted image path to that URL to reach
            // GetMediaLibraryImagesFromUrl.
            var mediaLibraryPath = PublicPath + @"\Media Library\Images";
            var imgPath = Url.Action("GetMediaLibraryImagesFromUrl", "SmartNote") + "?imageUri=";
            // Collects toolbar and hover tokens for stakeholders as a comma list; ordinary users
            // get a fixed list in the else branch.
            string tabIdentificationString = string.Empty;

            ViewBag.IsStakeHolderLicense = false;
            ViewBag.Save = true;
            ViewBag.FolderPath = mediaLibraryPath;
            ViewBag.ControllerPath = imgPath;

            // For stakeholders, Save starts false and is turned on only by the Save feature. Each
            // other allowed feature appends its client token followed by a comma.
            if (IsFeaturesAllowedForStakeholder())
            {
                ViewBag.IsStakeHolderLicense = true;
                ViewBag.Save = false;

                var operations = GetStakeHolderOperations(GetTabIdentificationString(CONST_SMARTNOTE_TAB_STRING));
                if (operations != null && operations.AllowedFeatures != null)
                {
                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Toolbar.Save")))
                    {
                        ViewBag.Save = true;
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Toolbar.Cut")))
                    {
                        tabIdentificationString += "sntTBCut,";
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Toolbar.Copy")))
                    {
                        tabIdentificationString += "sntTBCopy,";
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Toolbar.Paste")))
                    {
                        tabIdentificationString += "sntTBPaste,";
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Toolbar.Delete")))
                    {
                        tabIdentificationString += "sntTBDelete,";
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Toolbar.Undo")))
                    {
                        tabIdentificationString += "sntTBUndo,";
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Toolbar.Redo")))
                    {
                        tabIdentificationString += "sntTBRedo,";
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Toolbar.Zoom")))
                    {
                        tabIdentificationString += "sntTBZoom,";
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Toolbar.Tag")))
                    {
                        tabIdentificationString += "sntTBTag,";
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Toolbar.InsertTable")))
                    {
                        tabIdentificationString += "sntTBInsertTable,";
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Toolbar.AddHyperlink")))
                    {
                        tabIdentificationString += "sntTBAddHyperlink,";
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Toolbar.DelHyperlink")))
                    {
                        tabIdentificationString += "sntTBDelHyperlink,";
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Toolbar.SmartTag")))
                    {
                        tabIdentificationString += "sntTBSmartTag,";
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Toolbar.LinkFile")))
                    {
                        tabIdentificationString += "sntTBLinkFile,";
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Toolbar.Media")))
                    {
                        tabIdentificationString += "sntTBMedia,";
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Toolbar.Email")))
                    {
                        tabIdentificationString += "sntTBEmail,";
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Toolbar.InsertFile")))
                    {
                        tabIdentificationString += "sntTBInsertFile,";
                    }


                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Hover.Edit")))
                    {
                        tabIdentificationString += "sntHoverEdit,";
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Hover.ChangeLink")))
                    {
                        tabIdentificationString += "sntHoverChangeLink,";
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Hover.Breaklink")))
                    {
                        tabIdentificationString += "sntHoverBreakLink,";
                    }

                    if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartNote.Hover.Details")))
                    {
                        tabIdentificationString += "sntHoverDetails,";
                    }

                    // Drops the trailing comma left by the appends: "sntTBCut,sntTBCopy," becomes
                    // "sntTBCut,sntTBCopy". An empty string, when no feature matched, is left as
                    // it is.
                    if (tabIdentificationString.Length > 0)
                    {
                        tabIdentificationString = tabIdentificationString.Substring(0, tabIdentificationString.Length - 1);
                    }

                    // Set only inside the operations-found branch. A stakeholder whose operations
                    // are null gets no SntLicensedFeatures value at all, which is different from
                    // an empty list.
                    ViewBag.SntLicensedFeatures = tabIdentificationString;
                }
            }
            else
            {
                // Fixed list of 17 tokens for non-stakeholders. It does not include sntTBSmartTag,
                // sntTBLinkFile or sntTBEmail, which the stakeholder branch can add.
                tabIdentificationString = "sntTBCut,sntTBCopy,sntTBPaste,sntTBDelete,sntTBUndo,sntTBRedo,sntTBZoom,sntTBTag," +
                "sntTBInsertTable,sntTBAddHyperlink,sntTBDelHyperlink" +
                ",sntHoverEdit,sntHoverChangeLink,sntHoverBreakLink,sntHoverDetails,sntTBInsertFile,sntTBMedia";
                ViewBag.SntLicensedFeatures = tabIdentificationString;
            }

            // Admin approval is looked up only when the licence lists the specific licensed
            // feature checked below. Otherwise, and on any missing settings level, the view gets
            // false.
            bool collectCopilotDetails = false;
            bool isCopilotApprovedByAdmin = false;

            if (this.LicenseInformation?.AllowedFeatures != null)
            {
                collectCopilotDetails = this.LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Copilot4DevOpsLite"));

            }

            if (collectCopilotDetails)
            {
                CollectionSettings collectionSettings = this.GetCollectionSettingsFromService(this.ProjectCollectionName, this.ProjectCollectionId);

                if (collectionSettings != null && collectionSettings.UserSettings != null && collectionSettings.UserSettings.GeneralSettings != null)
                {
                    Common.GeneralSettings generalSettings = collectionSettings.UserSettings.GeneralSettings as Common.GeneralSettings;
                    if (generalSettings != null)
                    {
                        // Finds the config field named "ApplyCopilotPermissions" with a
                        // culture-sensitive, case-sensitive comparison. A missing
                        // PermissionsSettings or ConfigField list yields null through the ?.
                        // chain.
                        ConfigField permisionsSetting = generalSettings.PermissionsSettings?.ConfigField?.Find(cf => string.Compare(cf.Name, "ApplyCopilotPermissions", StringComparison.CurrentCulture) == 0);

                        bool copilotAppliedByAdmin;

                        // bool.TryParse accepts "true" or "false" in any letter case. Any other
                        // value, or a missing field, leaves approval false.
                        if (permisionsSetting != null && bool.TryParse(permisionsSetting.Value, out copilotAppliedByAdmin))
                        {
                            isCopilotApprovedByAdmin = copilotAppliedByAdmin;
                        }
                    }
                }
            }

            ViewBag.IsCopilotApprovedByAdmin = isCopilotApprovedByAdmin;

            DebugLogger.LogDebug("SmartNoteController.SmartNoteMainPanel() :: End");
            return View();
        }

        /// <summary>
        /// Save Image from Web
        /// </summary>
        /// <param name="webURL"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult SaveImageInMediaLibraryFromWeb(string webUrl, string type)
        {
            DebugLogger.LogDebug("SmartNoteController.SaveImageInMediaLibraryFromWeb() :: Start");

            string fileName = "";
            string localPath;

            try
            {
                if (string.IsNullOrEmpty(webUrl) || string.IsNullOrEmpty(type))
                {
                    DebugLogger.LogDebug("SmartNoteController.SaveImageInMediaLibraryFromWeb() :: End - webUrl or type is null or empty");
                    return Json(new { success = false, message = "webUrl and type are required" });
                }
                // Only type "image", in any letter case, triggers a download.
                if (string.Compare(type.ToLower(), CONST_IMAGE, StringComparison.CurrentCulture) == 0)
                {
                    // The address is checked before any request object is created, so a refused
                    // address causes no network traffic.
                    if (!IsWebAddressToFetch(webUrl))
                    {
                        return Json(new { success = false, message = "Only an image of the web or of the connected server can be added." });
                    }
                    // Creating the request does not send it. The GetResponse call further down
                    // sends it, after all name checks have passed.
                    var request = (HttpWebRequest)WebRequest.Create(webUrl);
                    request.UserAgent = CONST_USER_AGENT;
                    request.Accept = "text/html";

                    string saveLocation = PublicPath + @"\Media Library\Images\";

                    var uri = new Uri(webUrl);
                    // Takes the last path segment of the URL's local path as the file name. Every
                    // '%' is then removed, so "a%b.png" becomes "ab.png". A URL ending in "/"
                    // gives an empty name and is refused.
                    fileName = System.IO.Path.GetFileName(uri.LocalPath);
                    fileName = fileName.Replace("%", ""); // Remove % filter to get file name
                    if (string.IsNullOrEmpty(fileName))
                    {
                        DebugLogger.LogDebug($"SmartNoteController.SaveImageInMediaLibraryFromWeb() :: End - fileName is null or empty");
                        return Json(new { success = false, message = "Invalid file name" });
                    }
                    else
                    {
                        // Passes when either the segment name is an image name, or the extension
                        // taken from the whole URL string is an image extension. This lets URLs
                        // whose image name sits in the query through.
                        if (!IsImageFile(fileName) && !IsImageFile(System.IO.Path.GetExtension(uri.AbsoluteUri)))
                        {
                            DebugLogger.LogDebug($"Invalid image extension: {System.IO.Path.GetExtension(fileName).ToLower()}");
                            return Json(new { success = false, message = "Only image files (jpg, jpeg, png, gif, bmp) are allowed." });
                        }
                        // Sanitize the file name to prevent path traversal
                        if (fileName.Contains(".."))
                        {
                            DebugLogger.LogDebug($"Path traversal attempt detected in filename: {fileName}");
                            return Json(new { success = false, message = "Invalid file name" });
                        }
                        // When only the URL's extension qualified, the name becomes the text after
                        // the first '=' in the last segment of the absolute URL. If there is no
                        // '=', IndexOf returns -1 and the whole segment is kept.
                        if (!IsImageFile(fileName) && IsImageFile(System.IO.Path.GetExtension(uri.AbsoluteUri)))
                        {
                            // name wi like mediaName.JPG?repo=SCM96Indexed2&repoType=tfsversioncontrol&path=/WorkItem_99.jpg&lastProcessedChange=C187627&version=T
                            var imageName = System.IO.Path.GetFileName(uri.AbsoluteUri);
                            fileName = imageName.Substring(imageName.IndexOf("=", StringComparison.CurrentCulture) + 1);
                        }
                        // Creates the media folder on first use so the save below has a target.
                        if (!System.IO.Directory.Exists(saveLocation))
                            System.IO.Directory.CreateDirectory(saveLocation);

                        // Appends "_copy" until the name is free: with "a.png" taken, the name
                        // becomes "a_copy.png", then "a_copy_copy.png". The extension comes from
                        // the URL's local path, not the current name. A name with no dot makes
                        // Substring throw, which is caught below and reported as a failure.
                        while (System.IO.File.Exists(saveLocation + fileName))
                        {
                            fileName = fileName.Substring(0, fileName.LastIndexOf(".", StringComparison.CurrentCulture)) + "_copy" + System.IO.Path.GetExtension(uri.LocalPath);
                        }
                    }

                    // System.Drawing decodes the response stream. Content that is not a decodable
                    // image throws and leads to the failure JSON, so nothing is written in that
                    // case.
                    using (var response = request.GetResponse())
                    using (var image = System.Drawing.Image.FromStream(response.GetResponseStream()))
                    {
                        image.Save(saveLocation + fileName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Network, decode and file errors all end up here. The client only sees "Failed to
                // add image"; the details go to the log.
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug("SmartNoteController.SaveImageInMediaLibraryFromWeb() :: End");
                return Json(new { fileName = "", success = false, message = "Failed to add image" });
            }

            // Builds the same folder-plus-name path that was written, encrypts it, and URL-encodes
            // it so it can travel in a query string. GetMediaLibraryImagesFromUrl decrypts it with
            // the identical argument list; the two argument lists must stay in step.
            localPath = System.IO.Path.Combine(PublicPath, @"Media Library", @"Images", fileName);
            localPath = Common.CommonUtility.EncryptString(localPath, "PassphrasePlaceholder", "SaltPlaceholder", "MD5", 3, "IVPLACEHOLDER016", 256);
            DebugLogger.LogDebug("SmartNoteController.SaveImageInMediaLibraryFromWeb() :: End");
            return Json(new { fileName = HttpUtility.UrlEncode(localPath), success = true });


        }

        /// <summary>
        /// Action method to load media library images
        /// </summary>
        /// <returns>JSON result containing list of image paths</returns>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult LoadSmartNoteMediaLibraryImages()
        {
            DebugLogger.LogDebug("SmartNoteController.LoadMediaLibraryImagesUrl() :: Start");

            if (string.IsNullOrEmpty(this.UserName))
            {
                string erroDetail = "Session is not found. You are attempting to access the requested endpoint without authentication or an active session.";
                DebugLogger.LogError(erroDetail);
                throw new UnauthorizedAccessException(erroDetail);
            }

            var imagesList = new List<string>();
            var directoryPath = PublicPath + @"\Media Library\Images";
            var imgPath = Url.Action("GetMediaLibraryImagesFromUrl", "SmartNote") + "?imageUri=";

            if (System.IO.Directory.Exists(directoryPath))
            {
                // Only top-level files are read; subfolders are not searched. Files are returned
                // in the order the file system gives them.
                var imageFiles = System.IO.Directory.GetFiles(directoryPath);

                foreach (var imageFile in imageFiles)
                {
                    var fileExtension = System.IO.Path.GetExtension(imageFile);
                    fileExtension = fileExtension.ToLower();
                    if (string.Compare(fileExtension, CONST_JPEG, StringComparison.CurrentCulture) == 0 ||
                        string.Compare(fileExtension, CONST_PNG, StringComparison.CurrentCulture) == 0 ||
                        string.Compare(fileExtension, CONST_BMP, StringComparison.CurrentCulture) == 0 ||
                        string.Compare(fileExtension, CONST_GIF, StringComparison.CurrentCulture) == 0 ||
                        string.Compare(fileExtension, CONST_JPG, StringComparison.CurrentCulture) == 0)
                    {
                        // Each full file path is encrypted and passed as the imageUri route value,
                        // so Url.Action places it, encoded, in the query string of the
                        // GetMediaLibraryImagesFromUrl URL.
                        string encryptedImagePath = Common.CommonUtility.EncryptString(imageFile, "PassphrasePlaceholder", "SaltPlaceholder", "MD5", 3, "IVPLACEHOLDER016", 256);
                        imagesList.Add(Url.Action("GetMediaLibraryImagesFromUrl", "SmartNote", new { imageUri = encryptedImagePath }));
                    }
                }
            }

            // The folder path goes to the client in encrypted form, together with the "?imageUri="
            // base URL for building image links on the client side.
            string encryptedPath = Common.CommonUtility.EncryptString(directoryPath, "PassphrasePlaceholder", "SaltPlaceholder", "MD5", 3, "IVPLACEHOLDER016", 256);
            DebugLogger.LogDebug("SmartNoteController.LoadMediaLibraryImagesUrl() :: End");
            return Json(new { imageInfo = imagesList.ToArray(), localPath = encryptedPath, controllerPath = imgPath });
        }

        /// <summary>
        /// Checks if an image already exists in the media library.
        /// Prevents path traversal by sanitizing input and validating path.
        /// </summary>
        /// <param name="fileName">The name of the image file to check.</param>
        /// <returns>JSON result indicating existence and outcome.</returns>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult IsImageAlreadyExistInMediaLibrary(string fileName)
        {
            DebugLogger.LogDebug("SmartNoteController.IsImageAlreadyExistInMediaLibrary() :: Start");

            try
            {
                DebugLogger.LogDebug("Checking file: " + fileName);

                if (string.IsNullOrEmpty(fileName))
                {
                    DebugLogger.LogDebug("SmartNoteController.IsImageAlreadyExistInMediaLibrary() :: fileName is empty");
                    return Json(new { success = false, message = "File name is required" }, JsonRequestBehavior.AllowGet);
                }

                var extension = System.IO.Path.GetExtension(fileName).ToLower();
                var validExtensions = new[] { CONST_JPEG, CONST_PNG, CONST_BMP, CONST_GIF, CONST_JPG };
                if (!validExtensions.Contains(extension))
                {
                    DebugLogger.LogDebug("Invalid image extension: " + extension);
                    return Json(new { success = false, message = "Only image files (jpg, jpeg, png, gif, bmp) are allowed" });
                }

                // Path.GetFileName strips any directory part, so a name such as "sub\a.png"
                // differs from the result and is refused. Only bare file names are looked up.
                var sanitizedFileName = System.IO.Path.GetFileName(fileName);
                if (sanitizedFileName != fileName || sanitizedFileName.Contains("..") || fileName.Contains(".."))
                {
                    DebugLogger.LogDebug("Path traversal attempt detected in filename: " + fileName);
                    return Json(new { success = false, message = "Invalid file name" });
                }

                string directoryPath = PublicPath + @"\Media Library\Images";
                // GetFullPath normalises the combined path before the existence test.
                string filePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(directoryPath, sanitizedFileName));

                bool isExist = System.IO.File.Exists(filePath);
                DebugLogger.LogDebug($"File exists check for {filePath}: {isExist}");
                DebugLogger.LogDebug("SmartNoteController.IsImageAlreadyExistInMediaLibrary() :: End");

                return Json(new { isExist = isExist }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                return Json(new { success = false, message = "Error checking file existence" });
            }
        }

        /// <summary>
        /// Returns the image info from passes URI as json result
        /// </summary>
        /// <param name="imageUri"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public ActionResult GetMediaLibraryImagesFromUrl(string imageUri, string userName = null)
        {
            DebugLogger.LogDebug("SmartNoteController.GetMediaLibraryImagesFromUrl() :: Start");

            string userToCheck = this.UserName;

            if (string.IsNullOrEmpty(userToCheck))
            {
                string erroDetail = "Session is not found. You are attempting to access the requested endpoint without authentication or an active session.";
                DebugLogger.LogError(erroDetail);
                throw new UnauthorizedAccessException(erroDetail);
            }

            byte[] image = null;
            string fileName = null;

            try
            {
                // Drops everything from the last "?t=" onward before decryption, since that suffix
                // is not part of the encrypted text. For example, "ENC?t=123" becomes "ENC".
                int index = imageUri.LastIndexOf("?t=", StringComparison.Ordinal);
                if (index >= 0)
                {
                    imageUri = imageUri.Substring(0, index);
                }

                // The argument list must match the EncryptString calls that produced the value, or
                // decryption gives a different path or throws. A throw is caught below.
                imageUri = Common.CommonUtility.DecryptString(imageUri, "PassphrasePlaceholder", "SaltPlaceholder", "MD5", 3, "IVPLACEHOLDER016", 256);

                if (string.IsNullOrEmpty(imageUri))
                {
                    return Json(new { success = false, message = "Image Uri is required" }, JsonRequestBehavior.AllowGet);
                }

                // Prevent path traversal attack
                if (imageUri.Contains(".."))
                {
                    DebugLogger.LogDebug($"Path traversal attempt detected in imageUri: {imageUri}");
                    return Json(new { success = false, message = "Invalid image Uri" });
                }

                // Remove Query String from URI
                if (imageUri.Contains('?'))
                {
                    imageUri = imageUri.Split('?')[0];
                }

                // Validates the file name part only; the directory comes from the decrypted path
                // as it stands.
                fileName = System.IO.Path.GetFileName(imageUri);
                if (string.IsNullOrEmpty(fileName))
                {
                    return Json(new { success = false, message = "File name is required" }, JsonRequestBehavior.AllowGet);
                }

                if (!IsImageFile(fileName))
                {
                    DebugLogger.LogDebug("Invalid image extension for file: " + fileName);
                    return Json(new { success = false, message = "Only image files (jpg, jpeg, png, gif, bmp) are allowed." });
                }

                // Prevent path traversal
                if (fileName.Contains(".."))
                {
                    DebugLogger.LogDebug($"Path traversal attempt detected in filename: {fileName}");
                    return Json(new { success = false, message = "Invalid file name" });
                }
                // Read through the file API: under Mono the media library's Windows-style path resolves there, not in GDI+.
                using (var img = System.Drawing.Image.FromStream(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(imageUri))))
                {
                    using (var ms = new System.IO.MemoryStream())
                    {
                        // Saving with the image's own RawFormat re-encodes it in the format it was
                        // read in. Bytes that do not decode as an image throw before anything is
                        // returned.
                        img.Save(ms, img.RawFormat);
                        image = ms.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug("SmartNoteController.GetMediaLibraryImagesFromUrl() :: End");
                return Json(new { success = false, message = "Failed to process image" });
            }

            DebugLogger.LogDebug("SmartNoteController.GetMediaLibraryImagesFromUrl() :: End");
            return File(image, fileName);
        }

        /// <summary>
        /// Upload Images to Media Library
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult UploadImageToMediaLibrary()
        {
            DebugLogger.LogDebug("SmartNoteController.UploadImageToMediaLibrary() :: Start");

            string fileName = string.Empty;
            // Convert.ToBoolean gives false for a missing form field. Text other than "true" or
            // "false" throws FormatException; this line is outside the try, so that exception is
            // not turned into a JSON error.
            bool isclipboardImage = Convert.ToBoolean(Request.Form["isclipboardImage"]);
            string fileSaveFolder = PublicPath + @"\Media Library\Images\";
            string fileSaveLocation = fileSaveFolder;

            try
            {
                if (Request.Files != null)
                {
                    for (int i = 0; i < Request.Files.Count; i++)
                    {
                        var file = Request.Files[i];
                        if (file != null && file.ContentLength > 0)
                        {
                            // GetFileName drops any directory part the client sent with the file
                            // name.
                            fileName = System.IO.Path.GetFileName(file.FileName);
                            var fileExtension = System.IO.Path.GetExtension(fileName).ToLower();
                            if (string.IsNullOrEmpty(fileName))
                            {
                                return Json(new { success = false, message = "File name is required" }, JsonRequestBehavior.AllowGet);
                            }

                            // Validate file extension
                            if (fileExtension != CONST_JPEG &&
                                fileExtension != CONST_PNG &&
                                fileExtension != CONST_BMP &&
                                fileExtension != CONST_GIF &&
                                fileExtension != CONST_JPG)
                            {
                                DebugLogger.LogDebug($"Invalid image extension: {fileExtension}");
                                return Json(new { success = false, message = "Only image files (jpg, jpeg, png, gif, bmp) are allowed." });
                            }

                            // Prevent path traversal
                            if (fileName.Contains(".."))
                            {
                                DebugLogger.LogDebug($"Path traversal attempt detected in filename: {fileName}");
                                return Json(new { success = false, message = "Invalid file name" });
                            }

                            if (!System.IO.Directory.Exists(fileSaveFolder))
                            {
                                System.IO.Directory.CreateDirectory(fileSaveFolder);
                            }

                            // Only clipboard uploads are renamed on collision, for example
                            // "image.png" becomes "image_<guid>.png". Other uploads are saved
                            // under their own name and replace an existing file of that name.
                            if (isclipboardImage && System.IO.File.Exists((fileSaveFolder + fileName)))
                            {
                                Guid guid = Guid.NewGuid();
                                var nameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(fileName);
                                fileName = string.Format("{0}_{1}{2}", nameWithoutExtension, guid, fileExtension);
                            }

                            fileSaveLocation = fileSaveFolder + fileName;
                            file.SaveAs(fileSaveLocation);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug("SmartNoteController.UploadImageToMediaLibrary() :: End");
                return Json(new { success = false, message = "Failed to upload image" });
            }

            // Unlike the other image actions, this one answers with plain text, not JSON.
            var encryptedPath = Common.CommonUtility.EncryptString(fileSaveLocation, "PassphrasePlaceholder", "SaltPlaceholder", "MD5", 3, "IVPLACEHOLDER016", 256);
            DebugLogger.LogDebug("SmartNoteController.UploadImageToMediaLibrary() :: End");
            return Content(HttpUtility.UrlEncode(encryptedPath));
        }

        /// <summary>
        /// Delete Image from Media Library
        /// </summary>
        /// <param name="imageName"></param>
        /// <returns></returns>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult DeleteImageFromMediaLibrary(string imageName)
        {
            DebugLogger.LogDebug("SmartNoteController.DeleteImageFromMediaLibrary() :: Start");

            try
            {
                var imageUri = string.Empty;
                int index = imageName.IndexOf("?imageUri=", StringComparison.Ordinal);

                if (index >= 0)
                {
                    // Example: "/SmartNote/GetMediaLibraryImagesFromUrl?imageUri=ENC" becomes the
                    // same prefix followed by the decrypted full path, so the checks below see a
                    // readable path.
                    string decryptedPath = Common.CommonUtility.DecryptString(HttpUtility.UrlDecode(imageName.Substring(index + "?imageUri=".Length)), "PassphrasePlaceholder", "SaltPlaceholder", "MD5", 3, "IVPLACEHOLDER016", 256);
                    imageUri = imageName.Substring(0, (index + "?imageUri=".Length)) + decryptedPath;
                }

                imageName = imageUri;
                if (string.IsNullOrEmpty(imageName))
                {
                    return Json(new { success = false, message = "File name is required" }, JsonRequestBehavior.AllowGet);
                }

                // Prevent path traversal
                if (imageName.Contains(".."))
                {
                    DebugLogger.LogDebug($"Path traversal attempt detected in filename: {imageName}");
                    return Json(new { success = false, message = "Invalid file name" });
                }
                imageName = System.IO.Path.GetFileName(imageName);

                var fileExtension = System.IO.Path.GetExtension(imageName).ToLower();
                if (!IsImageFile(imageName))
                {
                    DebugLogger.LogDebug("Invalid file type: " + fileExtension);
                    return Json(new { success = false, message = "Only image files (jpg, jpeg, png, gif, bmp) are allowed." });
                }

                var fileSaveLocation = System.IO.Path.Combine(PublicPath, @"Media Library", @"Images", imageName);
                if (System.IO.File.Exists(fileSaveLocation))
                {
                    System.IO.File.Delete(fileSaveLocation);
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
                DebugLogger.LogDebug("SmartNoteController.DeleteImageFromMediaLibrary() :: End");
                return Json(new { success = false, message = "Failed to delete image" });
            }

            DebugLogger.LogDebug("SmartNoteController.DeleteImageFromMediaLibrary() :: End");
            return Json(new { success = true });
        }

        #region Job Implementation Methods

        /// <summary>
        /// Runs as a background job scheduled by GetItemsCount. It builds the SmartNote tree
        /// through a FileManagementController that shares this request's ControllerContext,
        /// blocking on the task's Result. It then caches the tree as JSON for 24 hours under
        /// tokenKey plus ALL_FOLDER_EXPLORER_HIERARCHY_SMARTNOTE_JOB. Errors are only logged, so a
        /// failed build leaves nothing in the cache.
        /// </summary>
        private void GetAllFolderExplorerHierarchyJob(string tokenKey)
        {
            DebugLogger.LogDebug("SmartNoteController.GetAllFolderExplorerHierarchyJob() : Start");
            var startTicks = DateTime.Now.Ticks;
            try
            {
                // TypeNameHandling.All writes type names into the JSON, so derived items such as
                // ScFileItem come back as the same types. Every reader of this key deserialises
                // with the same setting.
                JsonSerializerSettings jsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
                var fileManagementController = new FileManagementController();
                fileManagementController.ControllerContext = this.ControllerContext;
                ScItemCollection FolderFileCollection = null;
                // Passes true as the second flag where GetSmartNoteFilesAndFolder passes false;
                // the other arguments match.
                FolderFileCollection = fileManagementController.GetAllFolderExplorerHierarchyTask(Common.FileType.SmartNote.ToString(), tokenKey, false, true, false, false, "").Result;
                if (FolderFileCollection != null)
                {
                    DebugLogger.LogDebug("SmartNoteController FolderFileCollection.Count" + FolderFileCollection.Count.ToString());
                    RedisHelper.SaveInCache(tokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTNOTE_JOB, JsonConvert.SerializeObject(FolderFileCollection, jsonSettings), TimeSpan.FromHours(24));
                }
                DebugLogger.LogDebug(tokenKey + " : GetAllFolderExplorerHierarchySmartNoteJobsaved in Redis.");
                DebugLogger.LogDebug("SmartNoteController controller Job Completed.");
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            // Elapsed ticks become a TimeSpan. The log shows only its Minutes, Seconds and
            // Milliseconds parts, so a run of 1 h 2 min is logged as "2 mins".
            startTicks = (DateTime.Now.Ticks - startTicks);

            TimeSpan span = new TimeSpan(startTicks);

            DebugLogger.LogInfo("Time taken to SmartNoteController.GetAllFolderExplorerHierarchyJob is: " + span.Minutes + " mins " + span.Seconds + " secs " + span.Milliseconds + " millisec.");

            DebugLogger.LogDebug("SmartNoteController.GetAllFolderExplorerHierarchyJob() : End");
        }

        #endregion

        #region private

        /// <summary>
        /// Fills the session tree synchronously when it is empty, blocking on the task's Result.
        /// When it fetches, the tree reaches callers only through the session and the local it
        /// returns stays null. It returns the session tree only when one was already there.
        /// SearchByTitle ignores the return and reads the property again.
        /// </summary>
        private ScItemCollection GetSmartNoteFilesAndFolder()
        {
            DebugLogger.LogDebug("SmartNoteController.GetModelsInfo(): Start");

            ScItemCollection sntFolderAndFileCollection = null;
            if (this.SmartNoteFolderAndFileCollection == null)
            {
                var fileManagementController = new FileManagementController();
                fileManagementController.ControllerContext = this.ControllerContext;
                this.SmartNoteFolderAndFileCollection = fileManagementController.GetAllFolderExplorerHierarchyTask(Common.FileType.SmartNote.ToString(), this.TokenKey, false, false, false, false, "").Result;
            }
            else
            {
                sntFolderAndFileCollection = this.SmartNoteFolderAndFileCollection;
            }

            DebugLogger.LogDebug("SmartNoteController.GetModelsInfo(): End");
            return sntFolderAndFileCollection;
        }



        /// <summary>
        /// Maps a tree item to a search hit. The item's server path becomes the link, its parent
        /// folder path the parent link, and ImageUrl carries an inline CSS style that shows the
        /// SmartNote icon.
        /// </summary>
        private SearchItem GetSearchItem(ScItem sntScItem, string searchableComponemtName)
        {
            return
            new SearchItem
            {
                ItemUrl = sntScItem.RelServerPath,
                SubTitle = searchableComponemtName,
                Title = sntScItem.Name,
                Id = sntScItem.id,
                ImageUrl = "background-image: url('../../Content/Icons/SmartNote.ico');display: inline-block; width: 100%; height: 100%; overflow: hidden; vertical - align: middle; text - decoration: none;",
                ParentUrl = sntScItem.ParentFolderPath
            };
        }
        #endregion

        #region Interface Implementation Methods

        /// <summary>
        /// Sets the selected tab.
        /// </summary>
        public void SetSelectedTab()
        {
            // Same tab selection as the SmartNote action, for callers that need the tab set
            // without rendering a view.
            DebugLogger.LogDebug("SmartNoteController.SetSelectedTab() :: Start");

            SelectedTab = CONST_SMARTNOTE_TAB_STRING;

            DebugLogger.LogDebug("SmartNoteController.SetSelectedTab() :: End");
        }

        #region ISearchableComponent
        /// <summary>
        /// Searches the by title.
        /// </summary>
        /// <param name="searchItem">The search item.</param>
        /// <param name="searchableComponemtName">Name of the searchable componemt.</param>
        /// <returns></returns>
        public async Task<SearchItemCollection> SearchByTitle(string searchItem, string searchableComponemtName)
        {
            DebugLogger.LogDebug("SmartNoteController.SearchByTitle() :: Start");
            SearchItemCollection returnCollection = new SearchItemCollection();
            var exactMatchCollection = new List<SearchItem>();
            var containingMatchCollection = new List<SearchItem>();
            var startsWithCollection = new List<SearchItem>();

            try
            {
                if (SmartNoteFolderAndFileCollection == null)
                {
                    // No cached job id means no background build is pending, so the tree is
                    // fetched in this request.
                    if (!RedisHelper.KeyExist(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTNOTE_JOB_ID))
                    {
                        this.GetSmartNoteFilesAndFolder();
                    }
                    else
                    {
                        ScItemCollection initialFolderFileCollection = null;
                        // Takes the job result only when WaitWhileSucceeded reports Succeeded. The
                        // job-id key is then removed while the data key stays;
                        // BeforePopulateFolderExplorer removes the data key instead.
                        if (JobManager.WaitWhileSucceeded(RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTNOTE_JOB_ID)) == JobStates.Succeeded)
                        {
                            initialFolderFileCollection = JsonConvert.DeserializeObject<ScItemCollection>(RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTNOTE_JOB), new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });
                            RedisHelper.RemoveFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTNOTE_JOB_ID);
                        }

                        // An empty collection is created only in the local variable. The session
                        // stays empty, so a later call tries to load the tree again.
                        if (initialFolderFileCollection == null)
                        {
                            initialFolderFileCollection = new ScItemCollection();
                        }
                        else
                        {
                            SmartNoteFolderAndFileCollection = initialFolderFileCollection;
                        }
                    }
                }

                if (SmartNoteFolderAndFileCollection != null)
                {
                    foreach (var sntScItem in SmartNoteFolderAndFileCollection.GetFlatCollection())
                    {
                        // Example with search "plan": "Plan" is exact, "planning" starts with it,
                        // "my plan" contains it. Each item lands in only the first list it
                        // qualifies for.
                        if (string.Equals(sntScItem.Name, searchItem, StringComparison.CurrentCultureIgnoreCase))
                        {
                            exactMatchCollection.Add(GetSearchItem(sntScItem, searchableComponemtName));
                        }
                        else if (sntScItem.Name.ToLower().StartsWith(searchItem.ToLower()))
                        {
                            startsWithCollection.Add(GetSearchItem(sntScItem, searchableComponemtName));
                        }
                        else if (sntScItem.Name.ToLower().Contains(searchItem.ToLower()))
                        {
                            containingMatchCollection.Add(GetSearchItem(sntScItem, searchableComponemtName));
                        }

                        // The total count reaching 10 stops the scan, so at most ten hits are
                        // returned. Which ten depends on the order of GetFlatCollection.
                        if ((exactMatchCollection.Count + startsWithCollection.Count + containingMatchCollection.Count) > 9)
                        {
                            break;
                        }
                    }
                    // After the reversal the output of the example is Plan, my plan, planning:
                    // exact first, then contains, then starts-with.
                    startsWithCollection.Reverse();
                    containingMatchCollection.Reverse();
                    var searchItems = new SearchItemCollection();
                    searchItems.AddRange(exactMatchCollection);
                    searchItems.AddRange(containingMatchCollection);
                    searchItems.AddRange(startsWithCollection);

                    returnCollection.AddRange(searchItems);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }


            DebugLogger.LogDebug("SmartNoteController.SearchByTitle() :: End");
            return returnCollection;
        }
        #endregion ISearchableComponent
        #region IFileManagement

        /// <summary>
        /// Gets the files and folder collection.
        /// </summary>
        public ScItemCollection FilesAndFolderCollection { get; private set; }

        /// <summary>
        /// Call from FolderActionUtility before adding new folder
        /// When we need validation or any member setup before AddNewFolder Call than 
        /// use this method
        /// </summary>
        /// <returns></returns>
        public OperationResult BeforeAddNewFolder()
        {
            DebugLogger.LogDebug("SmartNoteController.BeforeAddNewFolder() :: Start");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartNoteController.BeforeAddNewFolder() :: End");
            return result;
        }

        /// <summary>
        /// Call from FolderActionUtility after adding new folder
        /// When we need validation or any member setup after AddNewFolder Call than 
        /// use this method
        /// </summary>
        /// <param name="folder">folder</param>
        /// <param name="folderServerPath">folderServerPath</param>
        /// <param name="type">type</param>
        /// <returns></returns>
        public OperationResult AfterAddNewFolder(ScItem folder, string folderServerPath, ScItemType type)
        {
            DebugLogger.LogDebug("SmartNoteController.AfterAddNewFolder() :: Start");

            OperationResult result = new OperationResult(OperationStatusTypes.Success);

            if (this.SmartNoteFolderAndFileCollection != null)
            {
                this.SmartNoteFolderAndFileCollection.AddScItemToParent(folder, folderServerPath);
            }
            DebugLogger.LogDebug("SmartNoteController.AfterAddNewFolder() :: End");
            return result;
        }


        /// <summary>
        /// Call from FolderExplorer extension before OpenFile, so that we can apply pre validation
        /// or get any previous value which we need to maintain.
        /// </summary>
        /// <param name="fileName">FileName</param>
        /// <param name="fileType">fileType</param>
        /// <param name="parentPath">parentPath: File will be created in parent path</param>
        /// <returns></returns>
        public OperationResult BeforeCreateFile(string fileName, string fileType, string parentPath)
        {
            DebugLogger.LogDebug("SmartNoteController.BeforeCreateFile() :: Start");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartNoteController.BeforeCreateFile() :: End");
            return result;
        }

        /// <summary>
        /// Call from FolderExplorer extension after OpenFile, so that we have SmartNote file
        /// available)
        /// </summary>
        /// <param name="scFileItem">scFileItem: Return new Create ScFileItem</param>
        /// <param name="fileType">fileType</param>
        /// <param name="parentPath">parentPath</param>
        /// <returns></returns>
        public OperationResult AfterCreateFile(ScItem scFileItem, string fileType, string parentPath)
        {
            DebugLogger.LogDebug("SmartNoteController.AfterCreateFile() :: Start");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);

            if (this.SmartNoteFolderAndFileCollection != null)
            {
                this.SmartNoteFolderAndFileCollection.AddScItemToParent(scFileItem, parentPath);
            }

            DebugLogger.LogDebug("SmartNoteController.AfterCreateFile() :: End");
            return result;
        }

        /// <summary>
        /// Call from FolderExplorer extension before edit operation (get file content), so that 
        /// we can apply pre validation or get any previous value which we need to maintain.
        /// </summary>
        /// <returns></returns>
        public OperationResult BeforeGetFile()
        {
            DebugLogger.LogDebug("SmartNoteController.BeforeGetFile() :: Start");

            OperationResult result = new OperationResult(OperationStatusTypes.Success);

            DebugLogger.LogDebug("SmartNoteController.BeforeGetFile() :: End");
            return result;
        }

        /// <summary>
        /// Call from FolderExplorer extension after fetch of file content , so that we can apply 
        /// some setting of value for file as per the need.
        /// </summary>
        /// <returns></returns>
        public OperationResult AfterGetFile()
        {
            DebugLogger.LogDebug("SmartNoteController.AfterGetFile() :: Start");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartNoteController.AfterGetFile() :: End");
            return result;
        }

        /// <summary>
        /// Call from FolderExplorer extension before edit operation (Check Out File), so that 
        /// we can apply pre validation or get any previous value which we need to maintain.
        /// </summary>
        /// <returns></returns>
        public OperationResult BeforeEditFile()
        {
            DebugLogger.LogDebug("SmartNoteController.BeforeEditFile() :: Start");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartNoteController.BeforeEditFile() :: End");
            return result;
        }

        /// <summary>
        /// Call from FolderExplorer extension completion of requested operation (Check Out File), so that we can apply 
        /// some setting of value for file as per the need.
        /// </summary>
        /// <param name="fileServerPath">fileServerPath</param>
        /// <param name="scItemStatus">scItemStatus</param>
        /// <returns></returns>
        public OperationResult AfterEditFile(string fileServerPath, ScItemStatus scItemStatus)
        {
            DebugLogger.LogDebug("SmartNoteController.AfterEditFile() :: Start");

            OperationResult result = new OperationResult(OperationStatusTypes.Success);

            if (this.SmartNoteFolderAndFileCollection != null && !string.IsNullOrEmpty(fileServerPath) && scItemStatus != null)
            {
                try
                {
                    var updateFileStatusScItem = this.FindScItemByWorkItemId(fileServerPath, this.SmartNoteFolderAndFileCollection);

                    if (updateFileStatusScItem != null && updateFileStatusScItem is ScFileItem)
                    {
                        ScFileItem fileScItem = updateFileStatusScItem as ScFileItem;
                        fileScItem.Status.CheckedoutBy = this.UserName;
                        fileScItem.Status.IsCheckedOut = scItemStatus.IsCheckedOut;
                        fileScItem.Status.IsCheckedByOther = scItemStatus.IsCheckedByOther;
                    }

                    DebugLogger.LogDebug("SmartNoteController.AfterEditFile() :: End");
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex, "SmartNoteController.AfterEditFile() :: End with Exception");
                }
            }

            DebugLogger.LogDebug("SmartNoteController.AfterEditFile() :: End");

            return result;
        }

        /// <summary>
        /// Call from FolderExplorer extension before save operation (save whatever user change on file), so that 
        /// we can apply pre validation or get any previous value which we need to maintain.
        /// </summary>
        /// <returns></returns>
        public OperationResult BeforeSaveFile()
        {
            DebugLogger.LogDebug("SmartNoteController.BeforeSaveFile() :: Start");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartNoteController.BeforeSaveFile() :: End");
            return result;
        }

        /// <summary>
        /// Call from FolderExplorer extension after save operation, so that 
        /// we can apply some setting of value for file as per the need.
        /// </summary>
        /// <returns></returns>
        public OperationResult AfterSaveFile()
        {
            DebugLogger.LogDebug("SmartNoteController.AfterSaveFile() :: Start");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartNoteController.AfterSaveFile() :: End");
            return result;
        }

        /// <summary>
        /// Call from FolderExplorer extension before save and Release operation, so that 
        /// we can apply pre validation or get any previous value which we need to maintain.
        /// </summary>
        /// <returns></returns>
        public OperationResult BeforeCheckInFile()
        {
            DebugLogger.LogDebug("SmartNoteController.BeforeCheckInFile() :: Start");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartNoteController.BeforeCheckInFile() :: End");
            return result;
        }

        /// <summary>
        /// Call from FolderExplorer extension after save and Release operation, so that 
        /// we can apply some setting of value for file as per the need.
        /// </summary>
        /// <param name="fileServerPath">fileServerPath</param>
        /// <param name="scItemStatus">scItemStatus</param>
        /// <returns></returns>
        public OperationResult AfterCheckInFile(string fileServerPath, ScItemStatus scItemStatus)
        {
            DebugLogger.LogDebug("SmartNoteController.AfterCheckInFile() :: Start");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);

            if (this.SmartNoteFolderAndFileCollection != null && !string.IsNullOrEmpty(fileServerPath) && scItemStatus != null)
            {
                try
                {
                    var updateFileStatusScItem = this.FindScItemByWorkItemId(fileServerPath, this.SmartNoteFolderAndFileCollection);

                    if (updateFileStatusScItem != null && updateFileStatusScItem is ScFileItem)
                    {
                        ScFileItem fileScItem = updateFileStatusScItem as ScFileItem;
                        fileScItem.Status.CheckedoutBy = scItemStatus.CheckedoutBy;
                        fileScItem.Status.IsCheckedOut = scItemStatus.IsCheckedOut;
                        fileScItem.Status.IsCheckedByOther = scItemStatus.IsCheckedByOther;
                    }

                    DebugLogger.LogDebug("SmartNoteController.AfterCheckInFile() :: End");
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex, "SmartNoteController.AfterCheckInFile() :: End with Exception");
                }
            }

            DebugLogger.LogDebug("SmartNoteController.AfterCheckInFile() :: End");
            return result;
        }


        /// <summary>
        /// No work after a silent file update; returns Success.
        /// </summary>
        public OperationResult AfterSilentFileUpdate()
        {
            DebugLogger.LogDebug("SmartNoteController.AfterSilentFileUpdate() :: Start");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartNoteController.AfterSilentFileUpdate() :: End");
            return result;
        }

        /// <summary>
        /// No work before a silent file update; returns Success.
        /// </summary>
        public OperationResult BeforeSilentFileUpdate()
        {
            DebugLogger.LogDebug("SmartNoteController.BeforeSilentFileUpdate() :: Start");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartNoteController.BeforeSilentFileUpdate() :: End");
            return result;
        }


        /// <summary>
        /// Call from FolderExplorer extension before Setup tree content for Explorer, so 
        /// that we can apply any pre action related to this task and also get any collection.
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult BeforePopulateFolderExplorer()
        {
            DebugLogger.LogDebug("SmartNoteController.BeforePopulateFolderExplorer() :: Start");
            OperationResult result = new OperationResult(OperationStatusTypes.Continue);

            if (this.SmartNoteFolderAndFileCollection == null)
            {
                if (RedisHelper.KeyExist(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTNOTE_JOB_ID))
                {
                    string modelJobId = RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTNOTE_JOB_ID);

                    JsonSerializerSettings jsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };

                    if (JobManager.WaitWhileSucceeded(modelJobId) == JobStates.Succeeded)
                    {
                        ScItemCollection folderAndFileCollection = JsonConvert.DeserializeObject<ScItemCollection>(RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTNOTE_JOB), jsonSettings);
                        this.SmartNoteFolderAndFileCollection = folderAndFileCollection;
                        RedisHelper.RemoveFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTNOTE_JOB);
                        result = new OperationResult(OperationStatusTypes.Success, folderAndFileCollection);
                    }

                    DebugLogger.LogDebug("SmartNoteController.BeforePopulateFolderExplorer() :: End");
                    return result;
                }
            }
            else
            {
                result = new OperationResult(OperationStatusTypes.Success, this.SmartNoteFolderAndFileCollection);
            }

            DebugLogger.LogDebug("SmartNoteController.BeforePopulateFolderExplorer() :: End");
            return result;
        }

        /// <summary>
        /// Call from FolderExplorer extension After Setup tree content for Explorer, so 
        /// that we can apply any pre action related to this moe and also update any collection.
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult AfterPopulateFolderExplorer(ScItemCollection scItemCollection)
        {
            DebugLogger.LogDebug("SmartNoteController.AfterPopulateFolderExplorer() :: End");
            OperationResult result = new OperationResult(OperationStatusTypes.Continue);

            if (scItemCollection != null)
            {
                this.SmartNoteFolderAndFileCollection = scItemCollection;
                result = new OperationResult(OperationStatusTypes.Success);
            }

            DebugLogger.LogDebug("SmartNoteController.AfterPopulateFolderExplorer() :: End");

            return result;
        }

        /// <summary>
        /// Call from FolderExplorer extension before Setup draft explorer so we have
        /// all date prepare before actual rendering of html.
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult BeforePopulateDraftExplorer()
        {
            DebugLogger.LogDebug("SmartNoteController.BeforePopulateDraftExplorer() :: Start");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartNoteController.BeforePopulateDraftExplorer() :: End");
            return result;
        }

        /// <summary>
        /// Call from FolderExplorer extension before Setup draft explorer so we have
        /// all date prepare before actual rendering of html and update operation.
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult AfterPopulateDraftExplorer()
        {
            DebugLogger.LogDebug("SmartNoteController.AfterPopulateDraftExplorer() :: Start");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartNoteController.AfterPopulateDraftExplorer() :: End");
            return result;
        }

        /// <summary>
        /// No checks before discarding a check-out; returns Success.
        /// </summary>
        public OperationResult BeforeDiscardCheckout()
        {
            DebugLogger.LogDebug("SmartNoteController.BeforeDiscardCheckout() :: Start");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartNoteController.BeforeDiscardCheckout() :: End");
            return result;
        }

        /// <summary>
        /// Copies the status after a discarded check-out, CheckedoutBy included, onto the matching
        /// file in the session tree. Its guards and error handling are the same as in
        /// AfterCheckInFile.
        /// </summary>
        public OperationResult AfterDiscardCheckout(string serverPath, ScItemStatus scItemStatus)
        {
            DebugLogger.LogDebug("SmartNoteController.AfterDiscardCheckout() :: Start");

            OperationResult result = new OperationResult(OperationStatusTypes.Success);

            if (this.SmartNoteFolderAndFileCollection != null && !string.IsNullOrEmpty(serverPath) && scItemStatus != null)
            {
                try
                {
                    var updateFileStatusScItem = this.FindScItemByWorkItemId(serverPath, this.SmartNoteFolderAndFileCollection);

                    if (updateFileStatusScItem != null && updateFileStatusScItem is ScFileItem)
                    {
                        ScFileItem fileScItem = updateFileStatusScItem as ScFileItem;
                        fileScItem.Status.CheckedoutBy = scItemStatus.CheckedoutBy;
                        fileScItem.Status.IsCheckedOut = scItemStatus.IsCheckedOut;
                        fileScItem.Status.IsCheckedByOther = scItemStatus.IsCheckedByOther;
                    }

                    DebugLogger.LogDebug("SmartNoteController.AfterDiscardCheckout() :: End");
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex, "SmartNoteController.AfterDiscardCheckout() :: End with Exception");
                }
            }

            DebugLogger.LogDebug("SmartNoteController.AfterDiscardCheckout() :: End");

            return result;
        }

        #endregion

        /// <summary>
        /// Call before saving a file as template
        /// When we need validation or any member setup before save as template Call than 
        /// use this method
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult BeforeSaveFileAsTemplate(string fileContent, bool overrideTemplate)
        {
            DebugLogger.LogDebug("SmartNoteController.BeforeSaveFileAsTemplate() :: Start");
            OperationResult result = new OperationResult(OperationStatusTypes.Success, fileContent);
            DebugLogger.LogDebug("SmartNoteController.BeforeSaveFileAsTemplate() :: End");
            return result;
        }

        /// <summary>
        /// Afters the save file as template.
        /// </summary>
        /// <returns></returns>
        public OperationResult AfterSaveFileAsTemplate()
        {
            DebugLogger.LogDebug("SmartNoteController.AfterSaveFileAsTemplate() :: Start");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartNoteController.AfterSaveFileAsTemplate() :: End");
            return result;
        }

        /// <summary>
        /// Called from folder explorer extension which removed any item from "CopiedScItemId" session.
        /// </summary>
        /// <param name="workItemId">workItemId</param>
        /// <returns></returns>
        public OperationResult DeleteScItemFromSession(string workItemId)
        {
            DebugLogger.LogDebug("SmartNoteController.DeleteScItemFromSession() :: Start");

            OperationResult result = new OperationResult(OperationStatusTypes.Success);

            DebugLogger.LogDebug("SmartNoteController.DeleteScItemFromSession() :: End");

            return result;
        }

        /// <summary>
        /// Afters the copy completed.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="result">The result.</param>
        /// <returns></returns>
        public OperationResult AfterCopyCompleted(string data, string result)
        {
            DebugLogger.LogDebug("SmartNoteController.AfterCopyCompleted() :: Start");

            OperationResult operationResult = new OperationResult(OperationStatusTypes.Continue);

            try
            {
                var smartNoteFolderAndFileCollection = this.SmartNoteFolderAndFileCollection;
                operationResult = this.AfterCopyOperationCommpleted(data, result, SESSION_SMARTNOTE_FOLDER_AND_FILE_SESSION, smartNoteFolderAndFileCollection);
                this.SmartNoteFolderAndFileCollection = smartNoteFolderAndFileCollection;
            }
            catch (Exception exception)
            {
                JsonResult json = this.Json(data);
                operationResult = new OperationResult(OperationStatusTypes.Continue, json) { Message = exception.Message };
            }

            DebugLogger.LogDebug("SmartNoteController.AfterCopyCompleted() :: End");

            return operationResult;
        }

        /// <summary>
        /// ReadFileContent.
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult GetBlankTemplateFileContent()
        {
            string fileContent = " ";
            return new OperationResult(OperationStatusTypes.Success, fileContent);
        }

        #region IJobManagement

        /// <summary>
        /// Begins the job.
        /// Data contains folder explorers element path also.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="operation">The operation.</param>
        /// <returns></returns>
        public OperationResult BeforeStartJob(string data, string operation)
        {
            DebugLogger.LogDebug("SmartNoteController.BeforeStartJob(): Start");

            // ServiceAddress from configuration is the base for the job URI; a missing setting
            // yields a URI starting with "/Services".
            string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

            OperationResult operationResult = new OperationResult(OperationStatusTypes.Continue);

            try
            {
                if (operation == "Rename")
                {
                    operationResult = this.Rename(data);
                }
                else if (operation == "Delete")
                {
                    operationResult = this.Delete(data);
                }
                else if (operation == "Move")
                {
                    operationResult = this.MoveItem(data);
                }
                else if (operation == "smartReport")
                {
                    // data must be a JSON object of string values with the keys workitemIds,
                    // UiGuid and, when any ID is valid, workItemUrl, reportPath, cssPath and
                    // dateTime. A missing key throws KeyNotFoundException, which is logged, and
                    // Continue is returned.
                    Dictionary<string, string> workItems = JsonConvert.DeserializeObject<Dictionary<string, string>>(data);
                    SmartReportParamCollection params2 = this.GetSmartReportParam(workItems);
                    // Adds the client's UiGuid to the current request's headers under UI_GUID, so
                    // code that reads that header later in this request finds it.
                    this.Request.Headers.Add(UI_GUID, workItems["UiGuid"]);
                    operationResult = new OperationResult(OperationStatusTypes.Success, new JobEventResult
                    {
                        JobUri = serviceAddress + "/Services/ProjectService.svc/workitem/smartreportbyworkitem",
                        JobData = CommonUtility.Serialize(params2),
                        EventResult = JsonConvert.SerializeObject("")
                    });



                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogDebug("SmartNoteController.BeforeStartJob(): End");

            return operationResult;
        }

        /// <summary>
        /// Afters the job.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="result">The result.</param>
        /// <param name="operation">Name of the operation.</param>
        /// <param name="serviceOperationJobGuid">The service operation job unique identifier.</param>
        /// <param name="clientData"></param>
        /// <returns></returns>
        public OperationResult AfterJob(string data, string result, string operation, string serviceOperationJobGuid, string clientData)
        {
            DebugLogger.LogDebug("SmartNoteController.AfterJob(): Start");

            OperationResult operationResult = new OperationResult(OperationStatusTypes.Continue);

            try
            {
                var smartNoteFolderAndFileCollection = this.SmartNoteFolderAndFileCollection;

                if (operation == "Rename")
                {
                    operationResult = this.AfterRenameOperation(data, result, SESSION_SMARTNOTE_FOLDER_AND_FILE_SESSION, smartNoteFolderAndFileCollection);
                }
                else if (operation == "Delete")
                {
                    operationResult = this.AfterDeleteOperation(data, result, SESSION_SMARTNOTE_FOLDER_AND_FILE_SESSION, smartNoteFolderAndFileCollection);
                }
                else if (operation == "Move")
                {
                    operationResult = this.AfterMoveOperation(data, result, SESSION_SMARTNOTE_FOLDER_AND_FILE_SESSION, smartNoteFolderAndFileCollection);
                }
                else if (operation == "smartReport")
                {
                    operationResult = this.AfterSmartReportJobOperation(result);
                }

                this.SmartNoteFolderAndFileCollection = smartNoteFolderAndFileCollection;
            }
            catch (Exception exception)
            {
                JsonResult json = this.Json(data);
                operationResult = new OperationResult(OperationStatusTypes.Continue, json) { Message = exception.Message };
            }

            DebugLogger.LogDebug("SmartNoteController.AfterJob(): End");

            return operationResult;
        }

        /// <summary>
        /// Called when job complete with exception or error.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="operation">The operation.</param>
        /// <returns></returns>
        public OperationResult JobError(string data, string operation)
        {
            DebugLogger.LogDebug("SmartNoteController.JobError(): Start");

            OperationResult operationResult = new OperationResult(OperationStatusTypes.Continue);
            try
            {
                if (operation == "Rename")
                {
                    var rename = JsonConvert.DeserializeObject<Common.Entities.JobManagement.RenameJobData>(data);
                    var sntFolderAndFileCollection = this.SmartNoteFolderAndFileCollection;

                    if (sntFolderAndFileCollection != null)
                    {
                        // Finds the renamed item by the path in the job data, restores the old
                        // name, and replaces the new name with the old one in its path. For
                        // example, with old "A" and new "B", "/Notes/B" becomes "/Notes/A".
                        // string.Replace changes every occurrence, so "/B/B" becomes "/A/A".
                        var scItem = GetScItemByRelServerPath(rename.RelServerPath, sntFolderAndFileCollection);
                        if (scItem != null)
                        {
                            scItem.Name = rename.OldValue;
                            scItem.RelServerPath = scItem.RelServerPath.Replace(rename.NewValue, rename.OldValue);
                            this.SmartNoteFolderAndFileCollection = sntFolderAndFileCollection;
                        }
                    }

                    var resultData = JsonConvert.SerializeObject(rename);
                    var json = this.Json(resultData);
                    operationResult = new OperationResult(OperationStatusTypes.Continue, json);
                }
                else if (operation == "Delete")
                {
                    var deleteItem = JsonConvert.DeserializeObject<Common.Entities.JobManagement.DeleteJobData>(data);
                    var json = this.Json(JsonConvert.SerializeObject(deleteItem));
                    operationResult = new OperationResult(OperationStatusTypes.Continue, json);
                }

                if (operation == "Move")
                {
                    var move = JsonConvert.DeserializeObject<Common.Entities.JobManagement.MoveJobResult>(data);
                    var sntFolderAndFileCollection = this.SmartNoteFolderAndFileCollection;
                    if (sntFolderAndFileCollection != null)
                    {
                        // The item is looked up by its old path, and every occurrence of the new
                        // path inside its path is replaced with the old path. The tree is written
                        // back only when the item was found.
                        var scItem = GetScItemByRelServerPath(move.OldRelServerPath, sntFolderAndFileCollection);
                        if (scItem != null)
                        {
                            scItem.RelServerPath = scItem.RelServerPath.Replace(move.RelServerPath, move.OldRelServerPath);
                            this.SmartNoteFolderAndFileCollection = sntFolderAndFileCollection;
                        }
                    }

                    var resultData = JsonConvert.SerializeObject(move);
                    var json = this.Json(resultData);
                    operationResult = new OperationResult(OperationStatusTypes.Continue, json);
                }

            }
            catch (Exception)
            {

            }

            // The empty catch above hides deserialisation and lookup errors. The caller gets
            // whatever result was last assigned.
            DebugLogger.LogDebug("SmartNoteController.JobError(): End");

            return operationResult;
        }

        /// <summary>
        /// Builds the smart report synchronously and wraps it in a result. data must be a JSON
        /// object of strings; it is deserialised outside the try, so malformed data throws to the
        /// caller. mLastExceptionDetails is set by GetSmartReportHtmlCore on a failed service
        /// response. When a report came back and that field is set, Continue is returned with the
        /// reported exception text. Otherwise Success is returned with the report, which may be
        /// null.
        /// </summary>
        public OperationResult GetSmartReportExportResult(string data, string component, string tokenKey, float timeZoneOffset, string parameter, bool isGetHtml = false, bool isAllowedTestApiWork = false, LicenseInfo licInfo = null)
        {
            DebugLogger.LogStart("SmartNoteController", "GetHtml");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Continue);
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Dictionary<string, string> dictionary = serializer.Deserialize<Dictionary<string, string>>(data);

            try
            {
                var workItemInfos = this.GetSmartReport(dictionary, tokenKey, isGetHtml, timeZoneOffset);
                if (workItemInfos != null && this.mLastExceptionDetails != null)
                {
                    var exceptionString = ExceptionHelper.ReportException(this.mLastExceptionDetails);
                    operationResult.Message = exceptionString;
                }
                else
                {
                    operationResult = new OperationResult(OperationStatusTypes.Success, workItemInfos);
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
                operationResult.Message = exception.Message;
            }

            DebugLogger.LogEnd("SmartNoteController", "GetHtml");

            return operationResult;
        }

        /// <summary>
        /// Gets the smart report count.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="component">The component.</param>
        /// <returns></returns>
        public OperationResult GetSmartReportCount(string data, string component)
        {
            DebugLogger.LogStart("SmartNoteController", "GetSmartReportCount");
            List<int> workItemIds = new List<int>();
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Dictionary<string, string> dictionary = serializer.Deserialize<Dictionary<string, string>>(data);
            if (!string.IsNullOrEmpty(dictionary["workitemIds"]))
            {
                foreach (string str in dictionary["workitemIds"].Split(new char[] { ',' }))
                {
                    workItemIds.Add(Convert.ToInt32(str.Trim()));
                }
            }
            int workItemCount = this.GetQueryCountForWIDirectLink(this.TokenKey, workItemIds).Result;
            OperationResult result = new OperationResult(OperationStatusTypes.Success, workItemCount);
            DebugLogger.LogEnd("SmartNoteController", "GetSmartReportCount");
            return result;
        }


        /// <summary>
        /// Returns the smart report parameters.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        private SmartReportParamCollection GetSmartReportParam(Dictionary<string, string> settings)
        {
            DebugLogger.LogDebug("SmartNoteController.GetSmartReportParam(): Start");

            char[] chArray = new char[] { '-' };
            char[] separator = new char[] { ',' };
            ReportLinkParametersCollection reportLinkParameters = new ReportLinkParametersCollection();

            string testRunTitle = string.Empty;
            string queryString = string.Empty;

            string[] workItemList = settings["workitemIds"].Split(separator);
            SmartReportParamCollection smartReportParamCollection = null;
            List<SmartReportParam> workItemIDsRevisions = new List<SmartReportParam>();
            List<int> allWorkItemIDs = new List<int>();

            foreach (string workItem in workItemList)
            {
                SmartReportParam smartReportParam = new SmartReportParam();

                if (!string.IsNullOrEmpty(workItem))
                {
                    var workItemIdParts = workItem.Split(chArray);
                    if (workItemIdParts.Length == 1)
                    {
                        var workItemId = int.Parse(workItemIdParts[0]);
                        smartReportParam.WorkItemId = workItemId;
                        allWorkItemIDs.Add(workItemId);
                        workItemIDsRevisions.Add(smartReportParam);
                    }
                }
            }

            // Each work item carries only its ID; AllWorkItemRevisions is set to null.
            if (workItemIDsRevisions != null && workItemIDsRevisions.Count > 0)
            {
                smartReportParamCollection = new SmartReportParamCollection();
                smartReportParamCollection.WorkItemList = workItemIDsRevisions;
                smartReportParamCollection.DefaultWorkItemURL = settings["workItemUrl"];
                smartReportParamCollection.ReportFilePath = settings["reportPath"];
                smartReportParamCollection.CssFilePath = settings["cssPath"];
                smartReportParamCollection.AllWorkItemIDs = allWorkItemIDs;
                smartReportParamCollection.AllWorkItemRevisions = null;
                smartReportParamCollection.FileCreationDateTime = settings["dateTime"];
            }

            DebugLogger.LogDebug("SmartNoteController.GetSmartReportParam(): End");

            return smartReportParamCollection;
        }

        /// <summary>
        /// Returns the smart report as byte array.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="tokenKey"></param>

        /// <returns></returns>
        private ExportFileResult GetSmartReport(Dictionary<string, string> settings, string tokenKey, bool getHtml, float timeZoneOffset)
        {
            DebugLogger.LogDebug("SmartNoteController.GetSmartReport(): Start");

            char[] chArray = new char[] { '-' };
            char[] separator = new char[] { ',' };
            ReportLinkParametersCollection reportLinkParameters = new ReportLinkParametersCollection();

            string testRunTitle = string.Empty;
            string queryString = string.Empty;

            string[] workItemList = settings["workitemIds"].Split(separator);
            SmartReportParamCollection smartReportParamCollection = null;
            List<SmartReportParam> workItemIDsRevisions = new List<SmartReportParam>();
            List<int> allWorkItemIDs = new List<int>();

            foreach (string workItem in workItemList)
            {
                SmartReportParam smartReportParam = new SmartReportParam();

                if (!string.IsNullOrEmpty(workItem))
                {
                    var workItemIdParts = workItem.Split(chArray);
                    if (workItemIdParts.Length == 1)
                    {
                        var workItemId = int.Parse(workItemIdParts[0]);
                        smartReportParam.WorkItemId = workItemId;
                        allWorkItemIDs.Add(workItemId);
                        workItemIDsRevisions.Add(smartReportParam);
                    }
                }
            }

            if (workItemIDsRevisions != null && workItemIDsRevisions.Count > 0)
            {
                smartReportParamCollection = new SmartReportParamCollection();
                smartReportParamCollection.WorkItemList = workItemIDsRevisions;
                smartReportParamCollection.DefaultWorkItemURL = settings["workItemUrl"];
                smartReportParamCollection.ReportFilePath = settings["reportPath"];
                smartReportParamCollection.CssFilePath = settings["cssPath"];
                smartReportParamCollection.AllWorkItemIDs = allWorkItemIDs;
                smartReportParamCollection.AllWorkItemRevisions = null;
                smartReportParamCollection.FileCreationDateTime = settings["dateTime"];
                smartReportParamCollection.GetHtml = getHtml;
            }

            DebugLogger.LogDebug("SmartNoteController.GetSmartReport(): End");

            // Blocking on Result here makes GetSmartReportExportResult synchronous for its
            // interface caller.
            var result = this.GetSmartReportHtmlCore(smartReportParamCollection, tokenKey, timeZoneOffset).Result;

            return result;
        }

        /// <summary>
        /// Posts the report parameters as JSON to the project service and reads back an
        /// ExportFileResult. The token key defaults to TokenKey and is sent in a "tokenkey" header.
        /// A failed response stores the service's ExceptionDetails in mLastExceptionDetails for
        /// GetSmartReportExportResult. If that body is null, EnsureSuccessStatusCode throws
        /// HttpRequestException.
        /// </summary>
        private async Task<ExportFileResult> GetSmartReportHtmlCore(SmartReportParamCollection workItemInfos, string tokenKey = null, float timeZoneOffset = 0.0f)
        {
            if (tokenKey == null)
            {
                tokenKey = this.TokenKey;
            }
            DebugLogger.LogDebug("SmartNoteController.GetSmartReportHtmlCore(): Start");
            string tempDirectoryRelativePath = string.Empty; ;
            string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

            ExportFileResult exportFileResult = new ExportFileResult();
            if (workItemInfos != null)
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(serviceAddress);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    // Allows up to two hours for report generation before HttpClient cancels the
                    // request.
                    httpClient.Timeout = new TimeSpan(2, 0, 0);
                    // The request URI is absolute, so BaseAddress has no effect on it. The offset
                    // is formatted with the current culture, so 5.5 is written as "5.5" or "5,5"
                    // depending on it.
                    var response = httpClient.PostAsJsonAsync(serviceAddress + "/Services/ProjectService.svc/workitem/smartreportbyworkitem?tzoffset=" + timeZoneOffset.ToString(), workItemInfos).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        exportFileResult = await response.Content.ReadAsAsync<ExportFileResult>();
                    }
                    else
                    {
                        this.mLastExceptionDetails = await response.Content.ReadAsAsync<Common.ExceptionDetails>();
                        if (this.mLastExceptionDetails != null)
                        {
                            DebugLogger.LogError(this.mLastExceptionDetails.Details);
                        }
                        else
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }


            DebugLogger.LogDebug("SmartNoteController.GetSmartReportHtmlCore(): End");
            return exportFileResult;
        }

        /// <summary>
        /// Gets the items count.
        /// </summary>
        /// <params name="fileType">type of the file.</params>
        /// <returns></returns>
        public async Task<CountableComponentResult> GetItemsCount(string fileType)
        {
            DebugLogger.LogDebug("SmartNoteController.GetItemsCount(): Start");
            ScItemCollection items = new ScItemCollection();
            var tokenKey = this.TokenKey;

            if (this.SmartNoteFolderAndFileCollection == null)
            {
                if (!RedisHelper.KeyExist(tokenKey + " : GetAllFolderExplorerHierarchySmartNoteJobId"))
                {
                    // The job lambda captures the local tokenKey value, and the job id is cached
                    // for 24 hours so later polls find the same job.
                    var modelJobId = JobManager.Add(() => this.GetAllFolderExplorerHierarchyJob(tokenKey));
                    RedisHelper.SaveInCache(tokenKey + " : GetAllFolderExplorerHierarchySmartNoteJobId", modelJobId, TimeSpan.FromHours(24));
                    DebugLogger.LogDebug("SmartNoteController.GetItemsCount(): End");
                    return new CountableComponentResult { IsPending = true };
                }
                else
                {
                    try
                    {
                        // GetJobState returns the current state without waiting, unlike the
                        // WaitWhileSucceeded calls in the explorer and search paths, so a running
                        // job gives Pending.
                        if (JobManager.GetJobState(RedisHelper.LoadFromCache(tokenKey + " : GetAllFolderExplorerHierarchySmartNoteJobId")) == JobStates.Succeeded)
                        {
                            JsonSerializerSettings jsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
                            ScItemCollection folderAndFileCollection = JsonConvert.DeserializeObject<ScItemCollection>(RedisHelper.LoadFromCache(tokenKey + " : GetAllFolderExplorerHierarchySmartNoteJob"), jsonSettings);
                            this.SmartNoteFolderAndFileCollection = folderAndFileCollection;
                            RedisHelper.RemoveFromCache(tokenKey + " : GetAllFolderExplorerHierarchySmartNoteJob");
                            RedisHelper.RemoveFromCache(tokenKey + " : GetAllFolderExplorerHierarchySmartNoteJob");

                            // After this branch the job-id key is still cached. The next call
                            // finds the session tree and removes it in the else branch.
                            items = this.GetFileCollection(folderAndFileCollection, fileType);

                            if (items == null)
                            {
                                items = new ScItemCollection();
                            }

                            DebugLogger.LogDebug("SmartNoteController.GetItemsCount(): End");
                            return new CountableComponentResult { Count = items.Count, IsPending = false };
                        }
                        else
                        {
                            DebugLogger.LogDebug("SmartNoteController.GetItemsCount(): End");
                            return new CountableComponentResult { IsPending = true };
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any error reading the job result ends polling with IsPending false and
                        // the default Count.
                        DebugLogger.LogDebug(ex);
                        DebugLogger.LogDebug("SmartNoteController.GetItemsCount(): End");
                        return new CountableComponentResult { IsPending = false };
                    }
                }
            }
            else
            {
                if (RedisHelper.KeyExist(tokenKey + " : GetAllFolderExplorerHierarchySmartNoteJobId"))
                {
                    RedisHelper.RemoveFromCache(tokenKey + " : GetAllFolderExplorerHierarchySmartNoteJobId");
                    RedisHelper.RemoveFromCache(tokenKey + " : GetAllFolderExplorerHierarchySmartNoteJob");
                }

                // GetFileCollection filters the session tree by fileType before counting.
                items = this.SmartNoteFolderAndFileCollection;
                items = this.GetFileCollection(items, fileType);
                DebugLogger.LogDebug("SmartNoteController.GetItemsCount(): End");
                return new CountableComponentResult { Count = items.Count, IsPending = false };
            }
        }


        #endregion

        #endregion

        #endregion

    }
}
