/*
 * Copies every live version package of one project from MongoDB into source control, as one file
 * per package. Export runs ExportCore, which lists the project's package files, loads each package
 * and its linked packages through RevModelController, and builds a
 * VariantManagementSourceControlFile from them. That file is written as JSON or encrypted text and
 * added via an IRapidSourceControl instance. The target path is derived from the package's stored
 * ServerPath by GetPackageServerPath, GetTfsVcCompatibleServerPath and, for TFVC only,
 * GetSourceControlServerPath. Uploads go through a one-task scheduler and each is awaited, so
 * packages are written one at a time.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Entities.Variant_Management;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;
using Integration.Mongo;
using Integration.Mongo.RevisionLink;
using Integration.TFS.Common;
using Newtonsoft.Json;

namespace torneTo.Web.Persistence.Implementation.Mongo.VariantManagement
{
    internal class MongoToRapidScExportForVariantManagement
    {
        /// <summary>
        /// Shared upload descriptor; when it is null, nothing is uploaded. Its ServerPath and
        /// Content are overwritten for every package before AddFile.
        /// </summary>
        RapidScData mRapidScData;
        Boolean mOverrideExistingData;
        String mAppFolderName = string.Empty;
        TfsUserInfo mTfsLoggedInUserInfo;
        TfsUserInfo mLoggedInUserInfo;
        Torrarix.TfsClients.Api.IRapidSourceControl mRapidSc;
        /// <summary>
        /// Prefix for TFVC target paths. For Git the constructor replaces it with "/" plus the app
        /// folder name.
        /// </summary>
        String mScRootPath = string.Empty;
        Guid mProjectIdentifier;
        String mcollectionId = string.Empty;

        /// <summary>
        /// Created only when mRapidScData is non-null. Upload tasks are started only in that same
        /// case, so they never run on a null scheduler.
        /// </summary>
        LimitedConcurrencyLevelTaskScheduler mSourceControlTasksScheduler;

        private const string CONST_VARIANT_MANAGEMENT_WORKING_FOLDER_NAME = "RevVersionPackage";
        private const string CONST_VARIANT_META_INFO_ENCRYPTION_ENABLED_CONFIGURATION = "VariantManagement.AutoSync.Encryption.Enabled";
        private const string CONST_VARIANT_MANAGEMENT_AUTO_SYNC_ENABLED = "VariantManagement.MongoDBToTFS.AutoSync.Enabled";

        private bool? _isEncryptionEnabled;
        /// <summary>
        /// Read lazily from app settings and cached per instance. A missing or unparsable value
        /// counts as false; bool.TryParse accepts "true" or "false" in any case.
        /// </summary>
        private bool? IsEncryptionEnabled
        {
            get
            {
                if (!_isEncryptionEnabled.HasValue)
                {
                    bool isEncryptionEnabled;
                    if (bool.TryParse(ConfigurationManager.AppSettings[CONST_VARIANT_META_INFO_ENCRYPTION_ENABLED_CONFIGURATION], out isEncryptionEnabled))
                    {
                        _isEncryptionEnabled = isEncryptionEnabled;
                    }
                    else
                    {
                        _isEncryptionEnabled = false;
                    }
                }

                return _isEncryptionEnabled;
            }
        }

        private bool? _isAutoSyncEnabled;
        /// <summary>
        /// Same lazy, cached parsing as IsEncryptionEnabled. When false, ExportCore still loads
        /// each package but uploads nothing.
        /// </summary>
        private bool? IsAutoSyncEnabled
        {
            get
            {
                if (!_isAutoSyncEnabled.HasValue)
                {
                    bool isAutoSyncEnabled;
                    if (bool.TryParse(ConfigurationManager.AppSettings[CONST_VARIANT_MANAGEMENT_AUTO_SYNC_ENABLED], out isAutoSyncEnabled))
                    {
                        _isAutoSyncEnabled = isAutoSyncEnabled;
                    }
                    else
                    {
                        _isAutoSyncEnabled = false;
                    }
                }

                return _isAutoSyncEnabled;
            }
        }

        /// <summary>
        /// Initilized the Mongo to file path sync
        /// </summary>
        /// <param name="projectIdentifier">project GUID</param>
        public MongoToRapidScExportForVariantManagement(TfsUserInfo TfsLoggedInUserInfo, Guid projectIdentifier, String collectionId, RapidScData rapidScData, String sourceControlRootPath, String appFolderName, Boolean overrideExistingData = true)
        {
            mProjectIdentifier = projectIdentifier;
            mRapidScData = rapidScData;
            mAppFolderName = appFolderName;
            // A null root becomes empty, so TFVC paths then start with "/".
            mScRootPath = sourceControlRootPath ?? "";
            mOverrideExistingData = overrideExistingData;
            mcollectionId = collectionId;
            mTfsLoggedInUserInfo = TfsLoggedInUserInfo;
            // A non-empty GITRepoName selects Git; any other case, including null data, selects
            // TFVC.
            Boolean bIsGit = mRapidScData != null && !String.IsNullOrEmpty(mRapidScData.GITRepoName);
            mRapidSc = RapidSourceControlFactory.GetInstance(bIsGit ? RapidSourceControlTypes.Git : RapidSourceControlTypes.Tfvc);
            if (bIsGit)
            {
                //Git doesn't need any context and by pass
                mScRootPath = string.Format("/{0}", mAppFolderName);
            }

            if (mRapidScData != null)
            {
                // Concurrency level 1, so queued source control work runs one task at a time.
                mSourceControlTasksScheduler = new LimitedConcurrencyLevelTaskScheduler(1);
            }
        }

        /// <summary>
        /// Initiates the export
        /// </summary>
        /// <returns></returns>
        public OperationResult Export()
        {
            // Wraps ExportCore with start and end log entries; exceptions are already caught
            // inside ExportCore.
            DebugLogger.LogStart("MongoToRapidScExportForVariantManagement", "Export");
            OperationResult oResult = ExportCore();
            DebugLogger.LogEnd("MongoToRapidScExportForVariantManagement", "Export");
            return oResult;
        }

        /// <summary>
        /// Does process for the object in MongoDB
        /// </summary>
        /// <returns>OperationResult</returns>
        private OperationResult ExportCore()
        {
            DebugLogger.LogStart("MongoToRapidScExportForVariantManagement", "ExportCore");
            // Reassigned at every step, so the caller gets only the outcome of the last step for
            // the last package. It stays null when no packages are found.
            OperationResult oResult = null;
            try
            {
                List<RevVersionPackageFile> allPackages = GetAllPackagesFromMongo();
                foreach (RevVersionPackageFile package in allPackages)
                {
                    // A new controller is built per package, with the collection id parsed as a
                    // Guid. A malformed id throws here, and the outer catch turns that into a
                    // Failed result.
                    RevModelController revModelController = new RevModelController(mTfsLoggedInUserInfo, Guid.Parse(mcollectionId), "", "", "", "");
                    // The package is loaded by its file content id; on success Tag holds the
                    // RevVersionPackage.
                    oResult = revModelController.GetVersionPackage(null, null, package.FileContentId.ToString());
                    if (oResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        List<RevPackageToPackageLink> versionPackageLinks = null;
                        if (mRapidScData != null)
                        {
                            RevVersionPackage versionPackage = oResult.Tag as RevVersionPackage;
                            if (versionPackage != null)
                            {
                                if (IsAutoSyncEnabled.GetValueOrDefault())
                                {
                                    // The lambda assigns the captured oResult. Because Wait blocks
                                    // until the task ends, that value is in place before the next
                                    // package starts.
                                    Task.Factory.StartNew(() =>
                                    {
                                        try
                                        {
                                            // Throws if the package Id is not a Guid string; the
                                            // inner catch turns that into a Failed result for this
                                            // package.
                                            Guid packageGuid = new Guid(versionPackage.Id);
                                            string rapidScRelativePath = GetPackageServerPath(packageGuid);
                                            // If loading links fails, versionPackageLinks stays
                                            // null and the file is still written with no link
                                            // collection.
                                            oResult = revModelController.GetAllLinkedPackages(versionPackage.Id);
                                            if (oResult.OperationStatus == OperationStatusTypes.Success)
                                            {
                                                versionPackageLinks = oResult.Tag as List<RevPackageToPackageLink>;
                                            }

                                            // A date with Unspecified kind is replaced by tick 0
                                            // in UTC; the original value is not kept.
                                            if (versionPackage.AddedDateUtc.Kind == DateTimeKind.Unspecified)
                                            {
                                                versionPackage.AddedDateUtc = new DateTime(0, DateTimeKind.Utc);
                                            }

                                            if (versionPackage.LastUpdateDateUtc.Kind == DateTimeKind.Unspecified)
                                            {
                                                versionPackage.LastUpdateDateUtc = new DateTime(0, DateTimeKind.Utc);
                                            }

                                            VariantManagementSourceControlFile variantManagementVpmSourceControlFile = new VariantManagementSourceControlFile()
                                            {
                                                RevVersionPackageInfo = versionPackage,
                                                RevVersionPackageLinkInfoCollection = versionPackageLinks
                                            };

                                            // Git or TFVC is decided again from the shared data,
                                            // and a fresh source control instance is made for each
                                            // package.
                                            bool Git = !String.IsNullOrEmpty(mRapidScData.GITRepoName);
                                            Torrarix.TfsClients.Api.IRapidSourceControl variantMgmtBackupRapidSC = RapidSourceControlFactory.GetInstance(Git ? RapidSourceControlTypes.Git : RapidSourceControlTypes.Tfvc);
                                            string fileContents = string.Empty;
                                            if(IsEncryptionEnabled.GetValueOrDefault())
                                                 fileContents = GetEncryptedSourceControlFile(variantManagementVpmSourceControlFile);
                                            else
                                                fileContents = CommonUtility.Serialize<VariantManagementSourceControlFile>(variantManagementVpmSourceControlFile);

                                            // Example: a stored path "/Proj/pkg.json" with app
                                            // folder "App" becomes "App/pkg.json"; for TFVC with
                                            // root "Root", the next step gives
                                            // "Root/App/pkg.json".
                                            string sourceControlServerPath = GetTfsVcCompatibleServerPath(rapidScRelativePath);
                                            if (!Git)
                                            {
                                                sourceControlServerPath = GetSourceControlServerPath(sourceControlServerPath);
                                            }

                                            using (MemoryStream stream = new MemoryStream())
                                            {
                                                // Flush pushes the written text into the stream, and
                                                // resetting Position lets AddFile read the file from
                                                // its first byte.
                                                StreamWriter writer = new StreamWriter(stream);
                                                writer.Write(fileContents);
                                                writer.Flush();
                                                stream.Position = 0;
                                                mRapidScData.ServerPath = sourceControlServerPath;
                                                mRapidScData.Content = stream;
                                                // The stream is disposed when the using block ends,
                                                // so AddFile must finish reading Content before it
                                                // returns.
                                                oResult = variantMgmtBackupRapidSC.AddFile(mRapidScData);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Catching inside the task keeps the exception out of
                                            // Wait, so one failing package does not stop the loop.
                                            DebugLogger.LogError(ex);
                                            oResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
                                        }
                                    }, CancellationToken.None, TaskCreationOptions.None, mSourceControlTasksScheduler).Wait();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the upload tasks, such as the Mongo query or controller
                // creation. These end the whole loop.
                DebugLogger.LogError(ex);
                oResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogEnd("MongoToRapidScExportForVariantManagement", "ExportCore");
            return oResult;
        }

        /// <summary>
        /// Prepends the source control root path in case of TFVC type source control
        /// </summary>
        /// <param name="serverPath"></param>
        /// <returns></returns>
        private string GetSourceControlServerPath(string serverPath)
        {
            if (String.IsNullOrEmpty(mRapidScData.GITRepoName))
            {
                // Joins the root and relative path with a single slash. For example, "Root" and
                // "App/pkg.json" give "Root/App/pkg.json".
                return mScRootPath + "/" + serverPath;
            }
            else
            {
                // For Git the path is the fixed working folder under the app folder, regardless of
                // serverPath.
                return mAppFolderName + "/" + CONST_VARIANT_MANAGEMENT_WORKING_FOLDER_NAME;
            }
        }

        /// <summary>
        /// Gets all version package files of the project from MongoDB
        /// </summary>
        /// <returns></returns>
        private List<RevVersionPackageFile> GetAllPackagesFromMongo()
        {
            DebugLogger.LogStart("MongoToRapidScExportForVariantManagement", "GetAllPackagesFromMongo");
            // Passed to the search helper as an empty list.
            List<string> entityNames = new List<string>();

            List<ISearchPart> sP;
            // Matches entries of this project that are not deleted and are files; the parts are
            // joined by AND in list order.
            sP = new List<ISearchPart>
            {
                new SearchParam() {Name = "ProjectId", Value = mProjectIdentifier, Operator = OperatorInParam.EqualTo, TypeofValue = typeof(Guid)},
                new SearchOperator() {OperatorBtwClauses = OperatorBtwClause.AND},
                new SearchParam() {Name = "isDeleted", Value = false, Operator = OperatorInParam.EqualTo, TypeofValue = typeof(Boolean)},
                new SearchOperator() {OperatorBtwClauses = OperatorBtwClause.AND},
                new SearchParam() {Name = "isFile", Value = true, Operator = OperatorInParam.EqualTo, TypeofValue = typeof(Boolean)}
            };
            List<RevVersionPackageFile> packages = MongoSearchHelper.FindMetaFiles<RevVersionPackageFile>("RevVersionPackageFF", sP, entityNames);
            DebugLogger.LogEnd("MongoToRapidScExportForVariantManagement", "GetAllPackagesFromMongo");
            return packages;
        }

        private string GetTfsVcCompatibleServerPath(string serverPath)
        {
            string TfsVcCompatibleRapidScPath = string.Empty;

            // Expects a slash at index 2 or later. It finds the end of the first path segment, and
            // the app folder is inserted there.
            var len = serverPath.IndexOf("/", 2, StringComparison.CurrentCulture);
            TfsVcCompatibleRapidScPath = serverPath.Insert(len, string.Format("/{0}", mAppFolderName));
            // Searching again from index 2 finds the same slash, now before the inserted folder.
            // Cutting after it drops the first segment, leaving the app folder and the rest of the
            // path.
            len = TfsVcCompatibleRapidScPath.IndexOf("/", 2, StringComparison.CurrentCulture);
            if (len != -1)
            {
                TfsVcCompatibleRapidScPath = TfsVcCompatibleRapidScPath.Substring(len + 1);
            }

            return TfsVcCompatibleRapidScPath;
        }

        /// <summary>
        /// Serializes the file with Json.NET, puts a space after each comma that comes before a
        /// quote, then encrypts with fixed key parameters.
        /// </summary>
        private string GetEncryptedSourceControlFile(VariantManagementSourceControlFile vpmSourceControlFile)
        {
            DebugLogger.LogStart("MongoToRapidScExportForVariantManagement", "GetEncryptedSourceControlFile");
            string jsonString = "";
            try
            {
                jsonString = JsonConvert.SerializeObject(vpmSourceControlFile);
                jsonString = jsonString.Replace(",\"", ", \"");
                jsonString = CommonUtility.EncryptString(jsonString, "<PASSPHRASE>", "<SALT>", "MD5", 3, "<INIT_VECTOR_16>", 256);
            }
            catch (Exception ex)
            {
                // Failures are only logged; the method returns whatever jsonString held when the
                // exception occurred.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("MongoToRapidScExportForVariantManagement", "GetEncryptedSourceControlFile");
            return jsonString;
        }

        /// <summary>
        /// Gets source control server path for a version package file
        /// </summary>
        /// <param name="fileGuid"></param>
        /// <returns></returns>
        private string GetPackageServerPath(Guid fileGuid)
        {
            DebugLogger.LogStart("MongoToRapidScExportForVariantManagement", "GetPackageServerPath");
            string relPath = string.Empty;
            List<ISearchPart> sP = new List<ISearchPart>();

            try
            {
                // The content id is matched as an object-typed value, unlike the Guid-typed
                // ProjectId filter.
                sP.Add(new SearchParam() { Name = "fileContentId", Value = fileGuid, Operator = OperatorInParam.EqualTo, TypeofValue = typeof(Object) });
                sP.Add(new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.AND });
                sP.Add(new SearchParam() { Name = "isDeleted", Value = false, Operator = OperatorInParam.EqualTo, TypeofValue = typeof(Boolean) });
                sP.Add(new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.AND });
                sP.Add(new SearchParam() { Name = "isFile", Value = true, Operator = OperatorInParam.EqualTo, TypeofValue = typeof(Boolean) });

                List<RevVersionPackageFile> childFiles = MongoSearchHelper.FindMetaFiles<RevVersionPackageFile>("RevVersionPackageFF", sP, null);
                // Only the first match is used; further matches with the same content id are
                // ignored.
                RevVersionPackageFile file = childFiles[0];
                if (file != null)
                {
                    relPath = file.ServerPath;
                }
            }
            catch (Exception ex)
            {
                // On any failure the path stays empty, and the empty string goes on to
                // GetTfsVcCompatibleServerPath.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("MongoToRapidScExportForVariantManagement", "GetPackageServerPath");
            return relPath;
        }
    }
}
