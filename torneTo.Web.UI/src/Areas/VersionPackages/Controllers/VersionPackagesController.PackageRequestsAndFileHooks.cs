/*
 * Connects the version-package screens to a remote version-management service and keeps a
 * session-held folder and file tree in step with file operations. The request helpers break
 * section links, lock and unlock a package, fetch linked work items and create a package variant.
 * Each builds an absolute URI from mServiceAddress, SERVICE_VARIANT_MANAGEMENT and an endpoint
 * path, then posts JSON with a "tokenkey" header and a ten-minute timeout. A failed call puts the
 * service's ExceptionDetails into the shared mLastExceptionOccured field and logs it, and a
 * default result is returned. The IFileManagement hooks mostly log and return Success; the create,
 * new-folder and explorer hooks write into the session collection, and the template hook rewrites
 * the document's template GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using System.Xml;
using Newtonsoft.Json;
using System.Net.Http;
using torneTo.Web.UI.Controllers;
using System.Web.Http;
using System.Net.Http.Headers;
using System.Web.SessionState;
using System.Threading.Tasks;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.RevisionLink;
using Kendo.Mvc;
using Kendo.Mvc.UI;
using Syncfusion.HtmlConverter;

namespace torneTo.Web.UI.Areas.VersionPackages.Controllers
{
    public partial class VersionPackagesController : BaseController, IFileManagement, IJobManagement, IWIManagment, IVersionable, IRollbackable, ISmartReportGenerator
    {
        #region Private Methods

        /// <summary>
        /// Posts the smart-doc DTOs to the break-link endpoint and returns the booleans the service
        /// sends back. On any failure it logs and returns the empty array it starts with, so
        /// callers can't tell a failed call from an empty reply by length alone.
        /// </summary>
        private async Task<bool[]> BreakSectionLinkFromDocumentToService(VersionPackageSmartDocsDTO[] versionPackageSmartDocsDTO)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), nameof(BreakSectionLinkFromDocumentToService));
            // Stays empty unless a success response is parsed, which is the value returned after
            // any error.
            bool[] result = { };

            //Get the UTC time zone offset
            GetTimeZoneOffsetByUtcSetting();

            string path = string.Format(@"/versionManagement/breakWorkItemLink");
            // serviceUri is absolute, so it overrides the BaseAddress set below. For example, if
            // mServiceAddress is "S/" and SERVICE_VARIANT_MANAGEMENT is "V", the post goes to
            // "S/V/versionManagement/breakWorkItemLink".
            string serviceUri = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_VARIANT_MANAGEMENT, path);
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // TimeSpan(0, 10, 0) is ten minutes, so a slow service call can hold the
                    // request that long before it fails.
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // .Result waits synchronously, so a transport failure comes out wrapped in an
                    // AggregateException and lands in the first catch block.
                    var response = client.PostAsJsonAsync(serviceUri, versionPackageSmartDocsDTO).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        List<bool> values = new List<bool>();
                        // The body is read as a list and copied into an array, keeping the
                        // service's order.
                        values = await response.Content.ReadAsAsync<List<bool>>();
                        result = values.ToArray();
                    }
                    else
                    {
                        // The parsed error is stored on the controller, not just logged, so other
                        // members of the class can read the last service error after this returns.
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured != null)
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                        else
                        {
                            // Reached only on a failing status with no readable error body; it
                            // throws HttpRequestException, which the general catch logs.
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                // Logs the inner exception where there is one, because the wrapper from .Result
                // tells nothing about the real cause.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(VersionPackagesController), nameof(BreakSectionLinkFromDocumentToService));

            return result;
        }

        /// <summary>
        /// Asks the service to lock one version package and returns JSON with an "error" string and
        /// a "lockstatus" flag. The flag is true only when a success response carries true; every
        /// failure path yields false together with a message.
        /// </summary>
        private JsonResult LockPackageRequest(string packageId)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), nameof(LockPackageRequest));
            JsonResult result = new JsonResult();
            bool lockStatus = false;
            string errorMessage = string.Empty;

            // packageId goes into the query string without URL encoding and is also sent as the
            // JSON body below, so the service receives it twice.
            string path = string.Format(@"/versionManagement/lockVersionPackage?versionPackageId={0}", packageId);

            string serviceUri = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_VARIANT_MANAGEMENT, path);
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    var response = client.PostAsJsonAsync(serviceUri, packageId).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // Reads the service's own boolean, so a success status can still report
                        // lockstatus false when the service declines the lock.
                        lockStatus = response.Content.ReadAsAsync<bool>().Result;
                        result = Json(new { error = errorMessage, lockstatus = lockStatus }, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {

                        // A failing status is read as ExceptionDetails; a null result means the
                        // body gave no details, and EnsureSuccessStatusCode then throws into the
                        // catch blocks.
                        mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;

                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            // ExceptionHelper turns the service error into the text the client
                            // shows, while the raw details go to the log.
                            errorMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                        // Both failure sub-paths reply in the same shape, so the client always
                        // checks the same two keys.
                        result = Json(new { error = errorMessage, lockstatus = lockStatus }, JsonRequestBehavior.AllowGet);
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                // Sends the exception text to the client with lockstatus false, keeping the reply
                // shape the same as on success.
                result = Json(new { error = ex.Message, lockstatus = false }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                result = Json(new { error = ex.Message, lockstatus = false }, JsonRequestBehavior.AllowGet);
            }

            DebugLogger.LogEnd(nameof(VersionPackagesController), nameof(LockPackageRequest));

            return result;
        }

        /// <summary>
        /// Same flow as LockPackageRequest against the unlock endpoint; the flag key is
        /// "unlockstatus", so clients must read a different property than for locking.
        /// </summary>
        private JsonResult UnLockPackageRequest(string packageId)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), nameof(UnLockPackageRequest));
            JsonResult result = new JsonResult();
            bool unLockStatus = false;
            string errorMessage = string.Empty;

            // As with locking, the id is not URL encoded in the query and is repeated as the post
            // body.
            string path = string.Format(@"/versionManagement/unLockVersionPackage?versionPackageId={0}", packageId);

            string serviceUri = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_VARIANT_MANAGEMENT, path);
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    var response = client.PostAsJsonAsync(serviceUri, packageId).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // A success status with a false body means the service refused to unlock,
                        // and that false is passed through as-is.
                        unLockStatus = response.Content.ReadAsAsync<bool>().Result;
                        result = Json(new { error = errorMessage, unlockstatus = unLockStatus }, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {

                        mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;

                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            // Only when the service gave readable error details does the client
                            // get a message; otherwise the thrown exception's text is sent from
                            // the catch blocks.
                            errorMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                        result = Json(new { error = errorMessage, unlockstatus = unLockStatus }, JsonRequestBehavior.AllowGet);
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                result = Json(new { error = ex.Message, unlockstatus = false }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                result = Json(new { error = ex.Message, unlockstatus = false }, JsonRequestBehavior.AllowGet);
            }

            DebugLogger.LogEnd(nameof(VersionPackagesController), nameof(UnLockPackageRequest));

            return result;
        }


        /// <summary>
        /// Posts a smart-docs section and returns the revision links the service reports for the
        /// package. On any failure the result is a new, empty RevLinksDTO, never null, so callers
        /// can read it without a null check.
        /// </summary>
        private async Task<RevLinksDTO> GetLinkedWorkItemsInPackageCore(SmartDocsSection contextSection)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), nameof(UpdateSectionOfVersionPackageToService));
            RevLinksDTO result = new RevLinksDTO();
            string path = @"/versionManagement/getLinkedWorkItemsInPackage";
            string serviceUri = String.Format("{0}{1}{2}", mServiceAddress, SERVICE_VARIANT_MANAGEMENT, path);
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The whole SmartDocsSection is sent as the body; the endpoint takes no query
                    // parameters.
                    var response = client.PostAsJsonAsync(serviceUri, contextSection).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        var responseString = response.Content.ReadAsStringAsync().Result;
                        if (responseString == null)
                        {
                            DebugLogger.LogInfo($"({nameof(VersionPackagesController)}) Add section Service response str is null");
                        }
                        else
                        {
                            // The raw string is parsed with CommonUtility.Deserialize rather than
                            // ReadAsAsync, so parsing follows that helper's settings.
                            result = CommonUtility.Deserialize<RevLinksDTO>(responseString);
                        }
                    }
                    else
                    {
                        // Stores the service error in the shared field before logging it, as the
                        // other helpers do.
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured != null)
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                        else
                        {
                            response.EnsureSuccessStatusCode();
                        }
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

            DebugLogger.LogEnd(nameof(VersionPackagesController), nameof(UpdateSectionOfVersionPackageToService));

            // A failed call leaves the initial empty RevLinksDTO in place.
            return result;
        }

        /// <summary>
        /// Creates a variant of sourcePackageId through the service, adds the returned item to the
        /// session tree through AfterCreatePackageVariant, and returns JSON with fileItem, success
        /// and errorMsg. success becomes true only after the item has been read and the session
        /// hook has run.
        /// </summary>
        public async Task<JsonResult> CreatePackageVariantCore(string sourcePackageId, string packageName, string folder, string template,
            string description = null, string tags = null, string comments = null, int propagationType = 1, int linkSubPackageType = 0,
            string prefix = "", string postfix = "", string projectGuid = "")
        {

            DebugLogger.LogStart(nameof(VersionPackagesController), nameof(CreatePackageVariant));
            bool success = false;
            String errorMessage = string.Empty;

            // Values go into the query URL encoded. String.Format turns null optional
            // arguments into empty strings, so description=null is sent as "description=".
            string path = String.Format(@"/versionManagement/createPackageVariant?packageName={0}&folder={1}&template={2}&description={3}&tags={4}&comments={5}&propagationType={6}&linkSubPackageType={7}&prefix={8}&postfix={9}&projectGuid={10}",
                HttpUtility.UrlEncode(packageName), HttpUtility.UrlEncode(folder), HttpUtility.UrlEncode(template), HttpUtility.UrlEncode(description),
                HttpUtility.UrlEncode(tags), HttpUtility.UrlEncode(comments), propagationType, linkSubPackageType,
                HttpUtility.UrlEncode(prefix), HttpUtility.UrlEncode(postfix), HttpUtility.UrlEncode(projectGuid));

            // Stays null unless the service returns an item, so the client gets fileItem null on
            // every failure.
            ScFileItem fileItem = null;
            string serviceUri = String.Format("{0}{1}{2}", mServiceAddress, SERVICE_VARIANT_MANAGEMENT, path);
            try
            {
                using (var client = new HttpClient())
                {
                    // TokenKey is read once into a local and sent in the header the same way as in
                    // the other requests.
                    string tokenKey = TokenKey;

                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The source id travels in the body, while all other settings ride in the
                    // query string built above. For example, packageName "A B" goes out as
                    // "packageName=A+B", because HttpUtility.UrlEncode writes spaces as plus
                    // signs; the two integer settings are written without encoding.
                    var response = client.PostAsJsonAsync(serviceUri, sourcePackageId).Result;
                    // Throws on any non-success status, so a failing response goes to the catch
                    // blocks and its message becomes errorMsg.
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        fileItem = await response.Content.ReadAsAsync<ScFileItem>();
                        // The new item is placed under its own ParentFolderPath in the session
                        // tree. If the body parses to null, reading FileType throws, and the
                        // general catch reports that message with success false.
                        this.AfterCreatePackageVariant(fileItem, fileItem.FileType, fileItem.ParentFolderPath);
                        success = true;
                    }
                    else
                    {
                        var message = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (message != null)
                        {
                            DebugLogger.LogError(message.Details);
                            errorMessage = message.Details;
                        }
                        else
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                // Uses the inner exception's message; with no inner exception errorMsg is null
                // rather than empty.
                errorMessage = ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }

            DebugLogger.LogEnd(nameof(VersionPackagesController), nameof(CreatePackageVariant));
            // Unlike the lock results, this one passes no JsonRequestBehavior.AllowGet, so MVC's
            // default of refusing JSON to GET requests applies.
            return this.Json(new
            {
                fileItem = fileItem,
                success = success,
                errorMsg = errorMessage
            });
        }
        #endregion

        #region Properties

        /// <summary>
        /// Reads and writes the folder and file tree through the session helpers under one fixed
        /// key. Each get goes back to the session, so code that reads it twice makes two lookups.
        /// </summary>
        public ScItemCollection VersionPackagesFolderAndFileCollection
        {
            get
            {
                return GetFoldersAndFilesCollectionFromSession(SESSION_VERSIONPACKAGES_FOLDER_AND_FILE_SESSION);
            }
            set
            {
                SetFoldersAndFilesCollectionInSession(value, SESSION_VERSIONPACKAGES_FOLDER_AND_FILE_SESSION);
            }
        }

        /// <summary>
        /// True when the session holds a two-level dictionary with an entry for the current server
        /// and project. The outer key is the server URL, "/" and the collection name; the inner key
        /// is the project URI with the team name added directly after it.
        /// </summary>
        private bool IsVPMSessionKeyExist
        {
            get
            {
                // Any other object type under the key counts as not found, instead of failing a
                // cast.
                object session = Session[SESSION_VERSIONPACKAGES_FOLDER_AND_FILE_SESSION];
                bool isFound = false;
                if (session != null && session is Dictionary<string, Dictionary<string, ScItemCollection>>)
                {
                    var dict = session as Dictionary<string, Dictionary<string, ScItemCollection>>;
                    // For example, server "S" and collection "C" give the outer key "S/C".
                    string tfsUrl = TfsServerURL + "/" + ProjectCollectionName;
                    // Project URI "P" with team "T" gives "PT" with no separator; with no team the
                    // key is just "P".
                    string projectUrl = ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName);

                    if (dict.ContainsKey(tfsUrl))
                    {
                        if (dict[tfsUrl].ContainsKey(projectUrl))
                        {
                            isFound = true;
                        }
                    }
                }
                return isFound;
            }
        }
        #endregion

        #region IFileManagement

        /// <summary>
        /// Returns the session tree as JSON under "fileCollection", allowing GET so the client can
        /// fetch it with a plain request.
        /// </summary>
        public JsonResult GetFoldersAndFilesCollection()
        {
            return Json(new
            {
                fileCollection = this.VersionPackagesFolderAndFileCollection,
            }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Runs after the service creates a variant: it stamps who changed the item and when, adds
        /// it to the session tree under parentPath, and sets a profile image URL for that user. The
        /// fileType argument is not read, and the result is Success in every case.
        /// </summary>
        public OperationResult AfterCreatePackageVariant(ScItem scFileItem, string fileType, string parentPath)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "AfterCreatePackageVariant");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            // The current user's display name becomes the modifier, whatever the service returned
            // for the item.
            scFileItem.ModifiedByName = this.LoginUserInfo.DisplayName;
            // DateTime.Now uses the server's local time, and ToString uses the current culture's
            // format, so the stored text varies with server settings.
            scFileItem.ModifiedDate = DateTime.Now.ToString();
            // With no tree in session the item is not cached; only the object handed back to the
            // caller carries it.
            if (this.VersionPackagesFolderAndFileCollection != null)
            {
                this.VersionPackagesFolderAndFileCollection.AddScItemToParent(scFileItem, parentPath);
            }

            // The image link is built only when a display name exists, since the account name is
            // derived from it.
            if (!string.IsNullOrEmpty(scFileItem.ModifiedByName))
            {
                // The URL points at the Base controller's GetTfsUserProfileImage action, with an
                // empty server name and the GUID from GetCurrentUiGuid(true).
                scFileItem.ModifiedUserImageUrl = Url.Action("GetTfsUserProfileImage", "Base", new
                {
                    tfsServer = String.Empty,
                    accountId = UIUtility.GetValidUserAccountName(scFileItem.ModifiedByName),
                    teamProjectCollectionId = GetCurrentUiGuid(true)
                });
            }

            DebugLogger.LogEnd(nameof(VersionPackagesController), "AfterCreatePackageVariant");
            return result;
        }

        /// <summary>
        /// Returns Success without checking its arguments, so this hook never stops file creation.
        /// </summary>
        public OperationResult BeforeCreateFile(string fileName, string fileType, string parentPath)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "BeforeCreateFile");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogEnd(nameof(VersionPackagesController), "BeforeCreateFile");
            return result;
        }

        /// <summary>
        /// Same stamping and session insert as AfterCreatePackageVariant, but it sets no profile
        /// image URL, so items created here have none.
        /// </summary>
        public OperationResult AfterCreateFile(ScItem scFileItem, string fileType, string parentPath)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "AfterCreateFile");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            scFileItem.ModifiedByName = this.LoginUserInfo.DisplayName;
            scFileItem.ModifiedDate = DateTime.Now.ToString();
            if (this.VersionPackagesFolderAndFileCollection != null)
            {
                this.VersionPackagesFolderAndFileCollection.AddScItemToParent(scFileItem, parentPath);
            }
            DebugLogger.LogEnd(nameof(VersionPackagesController), "AfterCreateFile");
            return result;
        }

        /// <summary>
        /// This and the following get, edit, save, check-in and silent-update hooks only log entry
        /// and exit and return Success; their arguments are ignored, and nothing in the session
        /// tree changes.
        /// </summary>
        public OperationResult BeforeGetFile()
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "BeforeGetFile");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogEnd(nameof(VersionPackagesController), "BeforeGetFile");
            return result;
        }

        public OperationResult AfterGetFile()
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "AfterGetFile");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogEnd(nameof(VersionPackagesController), "AfterGetFile");
            return result;
        }

        public OperationResult BeforeEditFile()
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "BeforeEditFile");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogEnd(nameof(VersionPackagesController), "BeforeEditFile");
            return result;
        }

        /// <summary>
        /// fileServerPath and scItemStatus are not used, so an edited file's entry in the session
        /// tree stays as it was.
        /// </summary>
        public OperationResult AfterEditFile(string fileServerPath, ScItemStatus scItemStatus)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "AfterEditFile");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogEnd(nameof(VersionPackagesController), "AfterEditFile");
            return result;
        }

        public OperationResult BeforeSaveFile()
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "BeforeSaveFile");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogEnd(nameof(VersionPackagesController), "BeforeSaveFile");
            return result;
        }

        public OperationResult AfterSaveFile()
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "AfterSaveFile");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogEnd(nameof(VersionPackagesController), "AfterSaveFile");
            return result;
        }

        public OperationResult BeforeCheckInFile()
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "BeforeCheckInFile");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogEnd(nameof(VersionPackagesController), "BeforeCheckInFile");
            return result;
        }

        /// <summary>
        /// The check-in status is ignored, so the session tree keeps the item's earlier status
        /// after check-in.
        /// </summary>
        public OperationResult AfterCheckInFile(string fileServerPath, ScItemStatus scItemStatus)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "AfterCheckInFile");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogEnd(nameof(VersionPackagesController), "AfterCheckInFile");
            return result;
        }

        /// <summary>
        /// Like the other silent-update hook, it always returns Success and changes nothing.
        /// </summary>
        public OperationResult AfterSilentFileUpdate()
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "AfterSilentFileUpdate");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogEnd(nameof(VersionPackagesController), "AfterSilentFileUpdate");
            return result;
        }
        public OperationResult BeforeSilentFileUpdate()
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "BeforeSilentFileUpdate");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogEnd(nameof(VersionPackagesController), "BeforeSilentFileUpdate");
            return result;
        }

        #endregion

        #region IFileManagement explorers
        /// <summary>
        /// Passes null as the result data alongside Success, so callers get no payload from this
        /// step.
        /// </summary>
        public OperationResult BeforePopulateFolderExplorer()
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "BeforePopulateFolderExplorer");
            OperationResult result = new OperationResult(OperationStatusTypes.Success, null);
            DebugLogger.LogEnd(nameof(VersionPackagesController), "BeforePopulateFolderExplorer");
            return result;
        }

        /// <summary>
        /// Stores a freshly loaded explorer tree in session; a null tree returns Failed and leaves
        /// the cached tree as it was.
        /// </summary>
        public OperationResult AfterPopulateFolderExplorer(ScItemCollection scItemCollection)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "AfterPopulateFolderExplorer");
            // Starts as Failed so that only a non-null collection reaches Success.
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            if (scItemCollection != null)
            {
                this.VersionPackagesFolderAndFileCollection = scItemCollection;
                result = new OperationResult(OperationStatusTypes.Success);
            }

            DebugLogger.LogEnd(nameof(VersionPackagesController), "AfterPopulateFolderExplorer");
            return result;
        }
        /// <summary>
        /// The draft explorer hooks are no-ops that return Success; the session tree is written
        /// only by the folder explorer hook.
        /// </summary>
        public OperationResult BeforePopulateDraftExplorer()
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "BeforePopulateDraftExplorer");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogEnd(nameof(VersionPackagesController), "BeforePopulateDraftExplorer");
            return result;
        }
        public OperationResult AfterPopulateDraftExplorer()
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "AfterPopulateDraftExplorer");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogEnd(nameof(VersionPackagesController), "AfterPopulateDraftExplorer");
            return result;
        }
        #endregion

        #region IFileManagement checkout
        /// <summary>
        /// Discarding a checkout needs no checks here, so the hook always allows it.
        /// </summary>
        public OperationResult BeforeDiscardCheckout()
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "BeforeDiscardCheckout");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogEnd(nameof(VersionPackagesController), "BeforeDiscardCheckout");
            return result;
        }

        /// <summary>
        /// The discarded item's path and status are ignored, so the session tree is not updated on
        /// discard.
        /// </summary>
        public OperationResult AfterDiscardCheckout(string serverPath, ScItemStatus scItemStatus)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "AfterDiscardCheckout");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogEnd(nameof(VersionPackagesController), "AfterDiscardCheckout");
            return result;
        }


        /// <summary>
        /// The private setter means only this controller can assign it; it is separate from the
        /// session-backed collection above.
        /// </summary>
        public ScItemCollection FilesAndFolderCollection { get; private set; }
        #endregion

        #region IFileManagement folders
        /// <summary>
        /// Always returns Success, so folder creation is never blocked at this step.
        /// </summary>
        public OperationResult BeforeAddNewFolder()
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "BeforeAddNewFolder");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogEnd(nameof(VersionPackagesController), "BeforeAddNewFolder");
            return result;
        }

        /// <summary>
        /// Adds the new folder under folderServerPath in the session tree when one is cached; the
        /// type argument is not read.
        /// </summary>
        public OperationResult AfterAddNewFolder(ScItem folder, string folderServerPath, ScItemType type)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), "AfterAddNewFolder");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            if (this.VersionPackagesFolderAndFileCollection != null)
            {
                // folderServerPath is used as the parent path, the same way parentPath is used for
                // files.
                this.VersionPackagesFolderAndFileCollection.AddScItemToParent(folder, folderServerPath);
            }
            DebugLogger.LogEnd(nameof(VersionPackagesController), "AfterAddNewFolder");
            return result;
        }
        #endregion

        #region IFileManagement templates
        /// <summary>
        /// Turns a smart-doc's JSON into template JSON: it drops the meta info and sets the
        /// template GUID, then returns the indented JSON as the result data. Empty input passes
        /// through unchanged with Success, and any parse or access error gives Failed with the
        /// exception text.
        /// </summary>
        public OperationResult BeforeSaveFileAsTemplate(string fileContent, bool overrideTemplate)
        {
            // Starts as Failed; every branch below replaces it, so this value is never returned as
            // it stands.
            OperationResult oResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogStart(nameof(VersionPackagesController), "BeforeSaveFileAsTemplate");
            if (!string.IsNullOrEmpty(fileContent))
            {
                try
                {
                    // A missing Template object makes the GUID access below throw a
                    // NullReferenceException, which the catch turns into Failed.
                    SmartDocsFile smartFile = JsonConvert.DeserializeObject<SmartDocsFile>(fileContent);
                    // Clearing the meta info keeps document-specific data out of the saved
                    // template.
                    smartFile.SmartDocsMetaInfo = null;
                    // Overriding keeps the existing GUID so the stored template is replaced; a
                    // GUID is made only when none is set.
                    if (overrideTemplate)
                    {
                        if (string.IsNullOrEmpty(smartFile.Template.TemplateGuid))
                        {
                            smartFile.Template.TemplateGuid = Guid.NewGuid().ToString();
                        }
                    }
                    else
                    {
                        // Saving as a new template always gets a fresh GUID, so it never collides
                        // with the template the document came from.
                        smartFile.Template.TemplateGuid = Guid.NewGuid().ToString();
                    }

                    // The indented string is the payload the caller receives in the result data.
                    string templateString = JsonConvert.SerializeObject(smartFile, Newtonsoft.Json.Formatting.Indented);
                    oResult = new OperationResult(OperationStatusTypes.Success, templateString);
                    // Records a usage event in Application Insights only after a successful
                    // conversion.
                    MvcApplication.AppInsights.TrackEvent("Version pkg Designer", new Dictionary<string, string> { { "Module", "Save Version Pkg Designer Template" } });
                }
                catch (Exception ex)
                {
                    // The exception message is returned as the result data, so the caller can show
                    // why conversion failed.
                    oResult = new OperationResult(OperationStatusTypes.Failed, ex.Message);
                    DebugLogger.LogError(ex);
                }
            }
            else
            {
                // Null or empty content is returned as Success with the same value, and no
                // template GUID is assigned.
                oResult = new OperationResult(OperationStatusTypes.Success, fileContent);
            }
            DebugLogger.LogEnd(nameof(VersionPackagesController), "BeforeSaveFileAsTemplate");
            return oResult;
        }

        /// <summary>
        /// Nothing needs to happen after a template save, so this always reports Success.
        /// </summary>
        public OperationResult AfterSaveFileAsTemplate()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        #endregion

        #region IFileManagement session

        /// <summary>
        /// Returns Success without removing anything, so the session tree still holds the item for
        /// workItemId.
        /// </summary>
        public OperationResult DeleteScItemFromSession(string workItemId)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        #endregion
    }
}
