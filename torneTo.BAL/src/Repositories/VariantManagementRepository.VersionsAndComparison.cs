/*
 * Lists, opens, creates, soft-deletes and compares saved versions of a variant-management package.
 * Each public method starts by loading the package's version record with
 * GetVersionPackageContentFromRepository and mResourceRepository. The write paths change that
 * record and save it back through VariantManagementPersistence.UpdatePackage. A comparison runs
 * from VersionsComparision to PackageVersionComparision, which loads the old side and the new or
 * latest side (the latest side is cached in Redis), and then to PackageVersionsComparisionProcess,
 * which walks both section lists by index and styles each section as added, deleted or
 * field-compared. Most failures are logged and then raised as WebFaultException carrying
 * ExceptionDetails status codes with HTTP 500.
 */
using HtmlAgilityPack;
using torneTo.BAL;
using torneTo.BAL.Repositories;
using torneTo.Web.Common;
using torneTo.Web.Common.Utility;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using Integration.Mongo.RevisionLink;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.ServiceModel.Web;
using System.Web;
using torneTo.BAL.Models.VariantManagement;
using torneTo.Web.Persistence;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// Implementation for all file and folder related operations
    /// </summary>
    public partial class VariantManagementRepository : IContentModel, ISaveAsTemplateComponent, IVersionManagement, IRollback, IIndexableMongoMeta, ISyncToSourceControl
    {
        /// <summary>
        /// Get the version collection for a specific file
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public FileVersionCollection GetVersionCollection(string filePath)
        {
            DebugLogger.LogStart("VariantManagementRepository", "GetVersionCollection");
            // Starts empty, so a package that exists but holds no versions returns an empty
            // collection and raises no fault.
            FileVersionCollection versionCollection = new FileVersionCollection();
            ExceptionDetails exceptionDetails = null;
            try
            {
                // The package record may come back null; that case is reported below as a fetch
                // failure with the ReloadBaseline status.
                RevVersionPackage versionPackageContent = GetVersionPackageContentFromRepository(filePath, mResourceRepository);

                // Filtering runs only when the record has at least one version entry. A record
                // with a null or empty version list matches neither branch and falls through to
                // the empty result.
                if (versionPackageContent != null && versionPackageContent.FileVersions != null && versionPackageContent.FileVersions.Versions != null && versionPackageContent.FileVersions.Versions.Count > 0)
                {
                    // Drops null entries and entries flagged IsDeleted. DeleteVersionByVersionId
                    // only sets that flag, so soft-deleted versions stay in the stored list but
                    // never appear here. Example: stored [v1, v2 (IsDeleted), null] gives [v1].
                    List<VersionMeta> versions = versionPackageContent.FileVersions.Versions.ToList().FindAll((VersionMeta ver) =>
                    {
                        if (ver != null && !ver.IsDeleted)
                        {
                            return true;
                        }
                        return false;
                    });
                    // FindAll returns a list rather than null, so this branch runs even when every
                    // entry was filtered out, and then gives an empty collection.
                    if (versions != null)
                    {
                        // The filtered List is copied into a new FileVersionCollection, because
                        // the return type is that collection type and not the List.
                        FileVersionCollection tempVersionCollection = new FileVersionCollection();
                        tempVersionCollection.AddRange(versions);
                        versionCollection = tempVersionCollection;
                    }
                }
                else if (versionPackageContent == null)
                {
                    // A missing package record is turned into a ReloadBaseline fault. The fault is
                    // raised after the try block, so the catch does not swallow it.
                    exceptionDetails = new ExceptionDetails
                    {
                        Status = (int)WAStatusCode.ReloadBaseline,
                        Details = CONST_VERSIONS_FETCH_FAILED
                    };
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // Keeps any details already set; otherwise any exception during the fetch is
                // reported with the same ReloadBaseline status and message.
                if (exceptionDetails == null)
                {
                    exceptionDetails = new ExceptionDetails
                    {
                        Status = (int)WAStatusCode.ReloadBaseline,
                        Details = CONST_VERSIONS_FETCH_FAILED
                    };
                }
            }

            if (exceptionDetails != null)
            {
                // Raised outside the try, so on this path LogEnd is never written and the caller
                // gets the fault instead of a collection.
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementRepository", "GetVersionCollection");
            return versionCollection;
        }

        /// <summary>
        /// Open a version for packages
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="versionId"></param>
        /// <param name="asOfDate"></param>
        /// <param name="tzOffset"></param>
        /// <param name="isDateFormatApply"></param>
        /// <returns></returns>
        public VersionManagementResult OpenVersionByVersionId(string filePath, string versionId, string asOfDate, float tzOffset = 0, bool isDateFormatApply = false)
        {
            DebugLogger.LogStart("VariantManagementRepository", "OpenVersionByVersionId");
            VersionManagementResult versionResult = new VersionManagementResult();
            try
            {
                // Passed by ref so GetPackageVersionContent can supply the template. If it stays
                // null, the template is loaded from the resolved version's own Template and Id.
                SmartDocsTemplate docTemplate = null;
                // The whole package record is loaded first. It is used to resolve versionId, and
                // its FileVersions and LinkModules are copied into the returned file.
                RevVersionPackage versionPackageContent = GetVersionPackageContentFromRepository(filePath, mResourceRepository);
                // Resolves versionId against the package record. A null result leaves the returned
                // object with its default values.
                RevVersionPackage packageVersionContent = GetPackageVersionContent(versionId, versionPackageContent, ref docTemplate);
                if (packageVersionContent != null)
                {
                    if (docTemplate == null)
                    {
                        docTemplate = VariantManagementUtility.GetSmartDocsTemplate(mPersistenceServer, packageVersionContent.Template, packageVersionContent.Id);
                    }
                    // tzOffset is passed through to section building unchanged; callers that omit
                    // it get 0.
                    SmartDocsSectionCollection docSections = GetSmartDocsSectionCollection(packageVersionContent, docTemplate, tzOffset);
                    // Every section of the opened version is flagged read-only, so the returned
                    // snapshot is not editable.
                    docSections.ForEach((SmartDocsSection smdSection) =>
                    {
                        smdSection.IsReadOnly = true;
                    });
                    // The file carries the resolved version's template, but the version list and
                    // link modules of the current package record.
                    SmartDocsFile smdFile = new SmartDocsFile
                    {
                        Template = docTemplate,
                        FileVersions = versionPackageContent.FileVersions,
                        LinkModules = versionPackageContent.LinkModules
                    };
                    SmartDocsResult documents = new SmartDocsResult
                    {
                        SmartDocsSectionCollection = docSections,
                        SmartDocsFile = smdFile
                    };

                    GetReviewStatus(versionPackageContent, versionId);
                    // VersionContent holds the serialized sections plus the file. OperationStatus
                    // is set true only when serialization yields a non-empty string; otherwise the
                    // defaults are returned.
                    string jsonResponse = documents.Serialize();
                    if (!string.IsNullOrEmpty(jsonResponse))
                    {
                        versionResult.VersionContent = jsonResponse;
                        versionResult.OperationStatus = true;
                    }
                }
                else
                {
                    ExceptionDetails exceptionDetails = new ExceptionDetails();
                    exceptionDetails.Status = (int)WAStatusCode.VersionOpeningFailed;
                    exceptionDetails.Details = CONST_VERSION_OPENING_FAILED;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the caller gets a result whose
                // OperationStatus is still at its default instead of a fault.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VariantManagementRepository", "OpenVersionByVersionId");
            return versionResult;
        }

        /// <summary>
        /// Create a version for packages
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="versionName"></param>
        /// <param name="versionComment"></param>
        /// <param name="linkComponentData"></param>
        /// <param name="accessTokenKey"></param>
        /// <param name="copyFileParams"></param>
        /// <param name="smartDocSection"></param>
        /// <returns></returns>
        public VersionManagementResult CreateVersion(string filePath, string versionName, string versionComment, string linkComponentData, string accessTokenKey, CopyFileParams copyFileParams = null, SmartDocsSection smartDocSection = null, Dictionary<int, int> liveWorkItemUpdateIds = null)
        {
            DebugLogger.LogStart("VariantManagementRepository", "CreateVersion");
            VersionManagementResult versionManagementResult = new VersionManagementResult();
            ExceptionDetails exceptionDetails = null;
            try
            {
                // True whenever copy parameters are given and either the project differs or a
                // different team is selected. Example: IsSameProject true and
                // IsDifferentTeamSelected false gives false; IsSameProject false gives true; no
                // copyFileParams gives false.
                bool isSameProjectDifferentTeam;
                if (copyFileParams == null || (copyFileParams.IsSameProject && !copyFileParams.IsDifferentTeamSelected))
                {
                    isSameProjectDifferentTeam = false;
                }
                else
                {
                    isSameProjectDifferentTeam = true;
                }

                // Guid.Parse throws if the collectionId setting is not a GUID. That exception
                // lands in the catch and becomes a VMCreateVersionFailed fault.
                RevModelController controller = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()), "", "");
                // If the package record is null, nothing is written and no fault is raised. The
                // caller then gets a result with OperationStatus at its default.
                RevVersionPackage versionPackageContent = GetVersionPackageContentFromRepository(filePath, mResourceRepository);
                if (versionPackageContent != null)
                {
                    // A fresh VariantManagement repository is opened on the primary server. The
                    // secondary repository is built on mSecondaryPersistenceServer only when the
                    // flag is set, and is otherwise left null for CreateVersionCore.
                    ResourceRepository resourceRepository = new ResourceRepository(mPersistenceServer, FileType.VariantManagement.ToString());
                    ResourceRepository secondaryResourceRepository = null;
                    if (isSameProjectDifferentTeam)
                    {
                        secondaryResourceRepository = new ResourceRepository(mSecondaryPersistenceServer, FileType.VariantManagement.ToString());
                    }

                    // CreateVersionCore writes the version file and returns its path. An empty
                    // path is the only signal of failure here and leads to the
                    // VMCreateVersionFailed fault below.
                    string versionFilePath = CreateVersionCore(versionPackageContent, resourceRepository, accessTokenKey, secondaryResourceRepository, isSameProjectDifferentTeam, liveWorkItemUpdateIds);

                    DebugLogger.LogDebug("Version File Path " + versionFilePath);

                    if (!string.IsNullOrEmpty(versionFilePath))
                    {
                        string colId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                        string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                        ConfigureParameterField configureParameterField = new ConfigureParameterField();

                        // The project configure-parameter field is filled only on the
                        // primary-server path. Otherwise the version keeps the empty instance
                        // created above.
                        if (!isSameProjectDifferentTeam)
                        {
                            configureParameterField = BalCommonUtility.GetConfigureParamProjectField(GetProjectIdFromAccessToken(accessTokenKey), colId, collectionName);
                        }
                        // Version numbering starts at 1 when no earlier entry exists.
                        int versionNumber = 1;
                        string changesetId = string.Empty;
                        // The changeset id is read from the repository that actually received the
                        // file, the secondary one when the flag is set. It becomes the VersionId
                        // that OpenVersionByVersionId and DeleteVersionByVersionId look up.
                        if (isSameProjectDifferentTeam)
                        {
                            changesetId = secondaryResourceRepository.GetLatestChangesetIdBySourceControl(versionFilePath);
                        }
                        else
                        {
                            changesetId = resourceRepository.GetLatestChangesetIdBySourceControl(versionFilePath);
                        }
                        DebugLogger.LogDebug("ChangesetId " + changesetId);
                        // Both date fields hold the same UTC time in invariant-culture text.
                        // CreatedBy is the display name of the server the version file was written
                        // through.
                        VersionMeta newVersion = new VersionMeta
                        {
                            Name = versionName,
                            Comments = versionComment,
                            CreatedDate = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture),
                            CreatedDateTime = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture),
                            VersionId = changesetId,
                            CreatedBy = isSameProjectDifferentTeam ? mSecondaryPersistenceServer.DisplayName : mPersistenceServer.DisplayName,
                            LinkComponentData = linkComponentData,
                            ConfigureParameterField = configureParameterField,
                            Template = VariantManagementUtility.GetSmartDocsTemplate(mPersistenceServer, versionPackageContent.Template, versionPackageContent.Id)

                        };
                        // The record is read again after CreateVersionCore, so the new entry is
                        // appended to the most recently stored record and not to the copy read at
                        // the start. This read is not null-checked; a null record throws and is
                        // reported as VMCreateVersionFailed.
                        versionPackageContent = GetVersionPackageContentFromRepository(filePath, mResourceRepository);

                        if (versionPackageContent.FileVersions == null)
                        {
                            versionPackageContent.FileVersions = new FileVersion();
                        }

                        OperationResult operationResult = null;
                        // Always true at this point, since a missing FileVersions was created just
                        // above.
                        if (versionPackageContent.FileVersions != null)
                        {
                            if (versionPackageContent.FileVersions.Versions == null)
                            {
                                versionPackageContent.FileVersions.Versions = new FileVersionCollection();
                            }
                            // The next number is the last entry's VersionNumber plus one, and
                            // soft-deleted entries count because they stay in the list. Example:
                            // if the last stored entry has number 4, even when deleted, the new
                            // version gets 5; an empty list gives 1.
                            VersionMeta version = versionPackageContent.FileVersions.Versions.LastOrDefault();
                            if (version != null)
                            {
                                versionNumber = version.VersionNumber + 1;
                            }
                            newVersion.VersionNumber = versionNumber;
                            // FileName is overwritten with the path of the newly written version
                            // file.
                            versionPackageContent.FileVersions.FileName = versionFilePath;
                            versionPackageContent.FileVersions.Versions.Add(newVersion);
                            // The whole record, including the appended entry, is saved in one
                            // update. The returned VersionCollection holds only the new version,
                            // and it is set whether or not the update succeeded.
                            operationResult = mPersistenceServer.VariantManagementPersistence.UpdatePackage(versionPackageContent);
                            versionManagementResult.VersionCollection = new FileVersionCollection { newVersion };
                        }

                        // A null or unsuccessful update is reported through OperationStatus false
                        // and VMCreateVersionFailed without a fault. Only an empty version path or
                        // an exception raises a fault.
                        if (operationResult != null && operationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            versionManagementResult.OperationStatus = true;
                            versionManagementResult.WaStatusCode = WAStatusCode.VMCreateVersionSuccess;
                        }
                        else
                        {
                            versionManagementResult.OperationStatus = false;
                            versionManagementResult.WaStatusCode = WAStatusCode.VMCreateVersionFailed;
                        }
                    }
                    else
                    {
                        exceptionDetails = new ExceptionDetails
                        {
                            Status = (int)WAStatusCode.VMCreateVersionFailed,
                            Details = "Version creation failed."
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                if (exceptionDetails == null)
                {
                    exceptionDetails = new ExceptionDetails
                    {
                        Status = (int)WAStatusCode.VMCreateVersionFailed,
                        Details = "Version creation failed."
                    };
                }
            }

            if (exceptionDetails != null)
            {
                // Raised outside the try so the catch above does not handle it; LogEnd is skipped
                // on this path.
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementRepository", "CreateVersion");
            return versionManagementResult;
        }

        /// <summary>
        /// Delete a version by version id
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="versionId"></param>
        /// <returns></returns>
        public VersionManagementResult DeleteVersionByVersionId(string filePath, string versionId)
        {
            DebugLogger.LogStart("VariantManagementRepository", "DeleteVersionByVersionId");
            VersionManagementResult versionResult = new VersionManagementResult();
            ExceptionDetails exceptionDetails = null;
            try
            {
                // Guid.Parse throws if the collectionId setting is not a GUID; that exception is
                // reported as VMDeleteVersionFailed.
                RevModelController controller = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()), "", "");
                RevVersionPackage versionPackageContent = GetVersionPackageContentFromRepository(filePath, mResourceRepository);
                // The record is not null-checked, so a missing package throws and becomes a
                // VMDeleteVersionFailed fault. A record with no versions matches no branch and
                // returns the default result without a fault.
                if (versionPackageContent.FileVersions != null && versionPackageContent.FileVersions.Versions != null && versionPackageContent.FileVersions.Versions.Count > 0)
                {
                    // Only the first entry with a matching VersionId is changed. An entry that is
                    // already deleted still matches and is flagged and saved again.
                    VersionMeta versionToBeDeleted = versionPackageContent.FileVersions.Versions.Find(x => x.VersionId == versionId);
                    if (versionToBeDeleted != null)
                    {
                        // Soft delete: the entry stays in the stored list. That is why
                        // GetVersionCollection filters on IsDeleted and CreateVersion still counts
                        // the entry when numbering.
                        versionToBeDeleted.IsDeleted = true;
                        // The whole record is saved. A failed save is reported through
                        // VMDeleteVersionFailed in the result, not as a fault.
                        OperationResult result = mPersistenceServer.VariantManagementPersistence.UpdatePackage(versionPackageContent);
                        if (result != null && result.OperationStatus == OperationStatusTypes.Success)
                        {
                            versionResult.OperationStatus = true;
                            versionResult.WaStatusCode = WAStatusCode.VMDeleteVersionSuccess;
                        }
                        else
                        {
                            versionResult.OperationStatus = false;
                            versionResult.WaStatusCode = WAStatusCode.VMDeleteVersionFailed;
                        }
                    }
                    else
                    {
                        // An unknown versionId raises a VMDeleteVersionFailed fault once the try
                        // block ends.
                        exceptionDetails = new ExceptionDetails
                        {
                            Status = (int)WAStatusCode.VMDeleteVersionFailed,
                            Details = "Version creation failed."
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                if (exceptionDetails == null)
                {
                    exceptionDetails = new ExceptionDetails
                    {
                        Status = (int)WAStatusCode.VMDeleteVersionFailed,
                        Details = "Version creation failed."
                    };
                }
            }

            if (exceptionDetails != null)
            {
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementRepository", "DeleteVersionByVersionId");
            return versionResult;
        }

        /// <summary>
        /// Make version comparision for packages
        /// </summary>
        /// <param name="versionComparision"></param>
        /// <returns></returns>
        public VersionManagementResult VersionsComparision(VersionComparision versionComparision, float tzoffset = 0f)
        {
            DebugLogger.LogStart("VariantManagementRepository", "VersionsComparision");
            VersionManagementResult versionResult = new VersionManagementResult();
            ExceptionDetails exceptionDetails = null;
            try
            {
                // A null collection means no comparison could be produced, for example a null
                // request, a missing package, or a null side. It becomes a VersionCompareFailed
                // fault.
                SmartDocsSectionCollection compareVersion = PackageVersionComparision(versionComparision, tzoffset);
                if (compareVersion != null)
                {
                    // The compared sections are returned as serialized text in VersionContent, and
                    // OperationStatus is set only here.
                    versionResult.VersionContent = compareVersion.Serialize();
                    versionResult.OperationStatus = true;
                }
                else
                {
                    exceptionDetails = new ExceptionDetails
                    {
                        Status = (int)WAStatusCode.VersionCompareFailed,
                        Details = CONST_VERSION_COMPARE_FAILED
                    };
                }
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                // Faults raised further down, such as VMCheckoutInProgress, pass through unchanged
                // instead of being replaced by the generic VersionCompareFailed fault in the next
                // catch.
                throw;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                if (exceptionDetails == null)
                {
                    exceptionDetails = new ExceptionDetails
                    {
                        Status = (int)WAStatusCode.VersionCompareFailed,
                        Details = CONST_VERSION_COMPARE_FAILED
                    };
                }
            }

            if (exceptionDetails != null)
            {
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementRepository", "VersionsComparision");
            return versionResult;
        }

        /// <summary>
        /// Get version comparision
        /// </summary>
        /// <param name="versionComparision"></param>
        /// <param name="tzoffset"></param>
        /// <returns></returns>
        private SmartDocsSectionCollection PackageVersionComparision(VersionComparision versionComparision, float tzoffset = 0f)
        {
            DebugLogger.LogStart("VariantManagementRepository", "PackageVersionComparision");
            SmartDocsSectionCollection documentSections = null;
            try
            {
                // A null request leaves documentSections null, which the caller turns into a
                // VersionCompareFailed fault.
                if (versionComparision != null)
                {
                    RevVersionPackage versionPackageContent = GetVersionPackageContentFromRepository(versionComparision.VersionFilePath, mResourceRepository);
                    if (versionPackageContent != null)
                    {
                        SmartDocsSectionCollection latestDocument = null;
                        // When both ids are present and equal, no diff is run. The sections of
                        // that one version are returned without any comparison styling or
                        // read-only flag.
                        if (!string.IsNullOrEmpty(versionComparision.OldVersionId) && !string.IsNullOrEmpty(versionComparision.NewVersionId) && versionComparision.OldVersionId == versionComparision.NewVersionId)
                        {
                            SmartDocsTemplate newDocTemplate = null;
                            // GetPackageVersionContent resolves the id within the package record
                            // and may also supply the template through the ref argument.
                            var newDocContent = GetPackageVersionContent(versionComparision.NewVersionId, versionPackageContent, ref newDocTemplate);
                            if (newDocTemplate == null)
                            {
                                newDocTemplate = VariantManagementUtility.GetSmartDocsTemplate(mPersistenceServer, newDocContent.Template, newDocContent.Id);
                            }
                            return GetSmartDocsSectionCollection(newDocContent, newDocTemplate, tzoffset);
                        }
                        else
                        {
                            // Latest Record
                            if (versionComparision.CompareWithLatest)
                            {
                                // The latest content is cached in Redis under the key constant
                                // followed by LatestVersionContentId. The cache is read only when
                                // an id is given and the key exists.
                                if (!string.IsNullOrEmpty(versionComparision.LatestVersionContentId) && RedisHelper.KeyExist(CONST_CURRENT_VERSION_CONTENT_KEY + versionComparision.LatestVersionContentId))
                                {
                                    latestDocument = RedisHelper.Get<SmartDocsSectionCollection>(CONST_CURRENT_VERSION_CONTENT_KEY + versionComparision.LatestVersionContentId);
                                }

                                if (latestDocument == null)
                                {
                                    // On a cache miss, the current unpaged sections are built from
                                    // the package file with the given time-zone offset.
                                    OperationResult operationResult = GetSmartDocsOnVersionPackageUnPaged(versionComparision.VersionFilePath, null, null, null, tzoffset);
                                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                                    {
                                        // A successful result is expected to carry a
                                        // SmartDocsResult in Tag; its section collection becomes
                                        // the latest side.
                                        latestDocument = (operationResult.Tag as SmartDocsResult).SmartDocsSectionCollection;
                                        if (!string.IsNullOrEmpty(versionComparision.LatestVersionContentId))
                                        {
                                            // Stored for three hours and only when an id is given.
                                            // Later comparisons with the same id within that
                                            // window reuse the cached sections without rebuilding
                                            // them.
                                            RedisHelper.Set(CONST_CURRENT_VERSION_CONTENT_KEY + versionComparision.LatestVersionContentId, latestDocument, TimeSpan.FromHours(3));
                                        }
                                    }
                                    else
                                    {
                                        // A failure whose exception message contains "TF30063"
                                        // becomes a VMCheckoutInProgress fault. The outer catch
                                        // and VersionsComparision both rethrow it unchanged.
                                        if (operationResult.ExceptionObject != null && operationResult.ExceptionObject.Message.Contains("TF30063"))
                                        {
                                            throw new WebFaultException<ExceptionDetails>(new ExceptionDetails()
                                            {
                                                Status = (int)WAStatusCode.VMCheckoutInProgress,
                                                Details = operationResult.ExceptionObject?.Message
                                            }, HttpStatusCode.InternalServerError);
                                        }
                                        else
                                        {
                                            // Any other failure compares against an empty latest
                                            // side, so every old section comes out styled as
                                            // deleted.
                                            latestDocument = new SmartDocsSectionCollection();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // When the comparison is not against the latest content, the new
                                // side is the stored version named by NewVersionId.
                                SmartDocsTemplate newDocTemplate = null;
                                var newDocContent = GetPackageVersionContent(versionComparision.NewVersionId, versionPackageContent, ref newDocTemplate);
                                if (newDocTemplate == null)
                                {
                                    newDocTemplate = VariantManagementUtility.GetSmartDocsTemplate(mPersistenceServer, newDocContent.Template, newDocContent.Id);
                                }
                                latestDocument = GetSmartDocsSectionCollection(newDocContent, newDocTemplate, tzoffset);
                            }

                            SmartDocsSectionCollection oldDocumentSections = null;
                            // Take old record
                            if (!string.IsNullOrEmpty(versionComparision.OldVersionId))
                            {
                                SmartDocsTemplate oldDocTemplate = null;
                                var tempDocumentVersion = GetPackageVersionContent(versionComparision.OldVersionId, versionPackageContent, ref oldDocTemplate);
                                if (oldDocTemplate == null)
                                {
                                    oldDocTemplate = VariantManagementUtility.GetSmartDocsTemplate(mPersistenceServer, tempDocumentVersion.Template, tempDocumentVersion.Id);
                                }
                                // The old version's sections are built with the same offset as the
                                // new side, so date-derived values are compared on equal terms.
                                SmartDocsSectionCollection oldDocSections = GetSmartDocsSectionCollection(tempDocumentVersion, oldDocTemplate, tzoffset);

                                SmartDocsFile smdFile = new SmartDocsFile
                                {
                                    Template = oldDocTemplate
                                };
                                SmartDocsResult documents = new SmartDocsResult
                                {
                                    SmartDocsSectionCollection = oldDocSections,
                                    SmartDocsFile = smdFile
                                };
                                oldDocumentSections = documents.SmartDocsSectionCollection;
                            }
                            else
                            {
                                return latestDocument;
                            }

                            // If either side is null, documentSections stays null and the caller
                            // reports VersionCompareFailed.
                            if (oldDocumentSections != null && latestDocument != null)
                            {
                                documentSections = PackageVersionsComparisionProcess(oldDocumentSections, latestDocument);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // Logged and rethrown so a WebFaultException keeps its status code on the way to
                // VersionsComparision.
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "PackageVersionComparision");
            return documentSections;
        }

        /// <summary>
        /// Compare the document version
        /// </summary>
        /// <param name="oldDocumentSections"></param>
        /// <param name="latestDocumentSections"></param>
        /// <returns></returns>
        private SmartDocsSectionCollection PackageVersionsComparisionProcess(SmartDocsSectionCollection oldDocumentSections, SmartDocsSectionCollection latestDocumentSections)
        {
            // Walks both lists together by index up to the longer length. At each index it emits
            // either a field diff of matching sections or sections styled as added or deleted, so
            // the output order follows index order, not the order of either input list.
            DebugLogger.LogStart("VariantManagementRepository", "PackageVersionsComparisionProcess");
            SmartDocsSectionCollection docSectionCollection = new SmartDocsSectionCollection();
            try
            {
                // The loop bound is the longer count. Example: 3 old and 5 latest sections give 5
                // passes, and at indices 3 and 4 only the latest side has a section.
                int? maxCount = oldDocumentSections.Count > latestDocumentSections.Count ? oldDocumentSections.Count : latestDocumentSections.Count;
                for (int i = 0; i < maxCount; i++)
                {
                    // Each index has its own catch, so an exception at one index is logged, that
                    // index contributes nothing, and later indices are still processed.
                    try
                    {
                        // ElementAtOrDefault returns null past the end of the shorter list, which
                        // sends that index to the one-sided branch below.
                        SmartDocsSection oldSection = oldDocumentSections.ElementAtOrDefault(i);
                        SmartDocsSection latestSection = latestDocumentSections.ElementAtOrDefault(i);
                        if (oldSection != null && latestSection != null)
                        {
                            // A match needs the same Id and the same ParentPath at the same index.
                            // Such a pair becomes a read-only field diff built from clones.
                            if (oldSection.Id == latestSection.Id && oldSection.ParentPath == latestSection.ParentPath)
                            {
                                SmartDocsSection common = CheckDifferenceInSection(oldSection, latestSection);
                                common.IsReadOnly = true;
                                docSectionCollection.Add(common);
                            }
                            else
                            {
                                // Check section exist 
                                var matchedSection = oldDocumentSections.Find((SmartDocsSection newItem) =>
                                {
                                    if (newItem != null && newItem.Id == latestSection.Id)
                                    {
                                        return true;
                                    }
                                    return false;
                                });

                                if (matchedSection != null)
                                {
                                    SmartDocsSection common = CheckDifferenceInSection(matchedSection, latestSection);
                                    common.IsReadOnly = true;
                                    docSectionCollection.Add(common);
                                }
                                else
                                {
                                    // Add latest in new
                                    SetCompareStyle(latestSection, CONST_ADD_LEVEL_CSS_CLASS);
                                    if (!string.IsNullOrEmpty(latestSection.Description))
                                    {
                                        string newDescription = latestSection.Description;
                                        latestSection.Description = GetDifference(string.Empty, newDescription);
                                    }

                                    // Property names and values are likewise diffed with an empty
                                    // old side.
                                    SetPorpertiesStyles(latestSection);
                                    docSectionCollection.Add(latestSection);
                                }

                                // Add old in new if not exist
                                if (!latestDocumentSections.Exists((SmartDocsSection oldItem) =>
                                {
                                    if (oldItem != null && oldItem.Id == oldSection.Id)
                                    {
                                        return true;
                                    }
                                    return false;
                                }))
                                {
                                    SetCompareStyle(oldSection, CONST_DELETE_LEVEL_CSS_CLASS);
                                    if (!string.IsNullOrEmpty(oldSection.Description))
                                    {
                                        string oldDescription = oldSection.Description;
                                        oldSection.Description = GetDifference(oldDescription, string.Empty);
                                    }

                                    // Passing true diffs the properties against an empty new side,
                                    // matching the deleted styling of the heading.
                                    SetPorpertiesStyles(oldSection, true);
                                    docSectionCollection.Add(oldSection);
                                }
                            }
                        }
                        else
                        {
                            // Record not found in multiple entries
                            if (oldSection != null)
                            {
                                // Old section exist in latest at other level

                                // Section exist check
                                if (latestDocumentSections.Exists((SmartDocsSection oldItem) =>
                                {
                                    if (oldItem != null && oldItem.Id == oldSection.Id)
                                    {
                                        return true;
                                    }
                                    return false;
                                }))
                                {
                                    if (!docSectionCollection.Exists((SmartDocsSection items)
                                      =>
                                    {
                                        if (items != null && items.Id == oldSection.Id)
                                        {
                                            return true;
                                        }
                                        return false;
                                    }))
                                    {
                                        oldSection.IsReadOnly = true;
                                        docSectionCollection.Add(oldSection);
                                    }
                                }
                                else
                                {
                                    // Old Section already not exist
                                    SetCompareStyle(oldSection, CONST_DELETE_LEVEL_CSS_CLASS);
                                    if (!string.IsNullOrEmpty(oldSection.Description))
                                    {
                                        string newDescription = oldSection.Description;
                                        oldSection.Description = GetDifference(newDescription, String.Empty);
                                    }

                                    SetPorpertiesStyles(oldSection, true);
                                    docSectionCollection.Add(oldSection);
                                }
                            }

                            if (latestSection != null)
                            {
                                // Latest section exist in old at other level

                                var matchedSection = oldDocumentSections.Find((SmartDocsSection newItem) =>
                                {
                                    if (newItem != null && newItem.Id == latestSection.Id)
                                    {
                                        return true;
                                    }
                                    return false;
                                });

                                if (matchedSection != null)
                                {
                                    SmartDocsSection common = CheckDifferenceInSection(matchedSection, latestSection);
                                    common.IsReadOnly = true;
                                    docSectionCollection.Add(common);
                                }
                                else
                                {
                                    // A latest section flagged IsDeleted gets no add styling and
                                    // is still emitted read-only. Other unmatched sections are
                                    // styled as added.
                                    if (!latestSection.IsDeleted)
                                    {
                                        SetCompareStyle(latestSection, CONST_ADD_LEVEL_CSS_CLASS);
                                        if (!string.IsNullOrEmpty(latestSection.Description))
                                        {
                                            string newDescription = latestSection.Description;
                                            latestSection.Description = GetDifference(string.Empty, newDescription);
                                        }
                                        SetPorpertiesStyles(latestSection);
                                    }
                                    latestSection.IsReadOnly = true;
                                    docSectionCollection.Add(latestSection);
                                }
                            }
                        }
                    }
                    catch (Exception reqEx)
                    {
                        // Errors here are logged without the index, and the loop continues with
                        // the next index.
                        DebugLogger.LogError("Exception occured while document comparision process");
                        DebugLogger.LogError(reqEx);
                    }
                }
            }
            catch (Exception ex)
            {
                // If the setup before the loop fails, the sections collected so far, possibly
                // none, are returned instead of a fault.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VariantManagementRepository", "PackageVersionsComparisionProcess");
            return docSectionCollection;
        }

        /// <summary>
        /// Set Properties Styles
        /// </summary>
        /// <param name="section"></param>
        /// <param name="isDeleted"></param>
        private void SetPorpertiesStyles(SmartDocsSection section, bool isDeleted = false)
        {
            // Does nothing for a null section or one with no properties. Otherwise each property's
            // name and value are replaced in place with GetDifference output.
            if (section != null && section.Properties != null && section.Properties.Count > 0)
            {
                if (isDeleted)
                {
                    foreach (var property in section.Properties)
                    {
                        // Old text against an empty new text, used for sections reported as
                        // deleted.
                        property.PropertyName = GetDifference(property.PropertyName, string.Empty);
                        property.PropertyValue = GetDifference(property.PropertyValue, string.Empty);
                    }
                }
                else
                {
                    foreach (var property in section.Properties)
                    {
                        // Empty old text against the current text, used for sections reported as
                        // added.
                        property.PropertyName = GetDifference(string.Empty, property.PropertyName);
                        property.PropertyValue = GetDifference(string.Empty, property.PropertyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Appends the compare class after a single space, so any existing heading class is kept.
        /// Example: "h2" becomes "h2 " followed by the constant, and an empty class becomes just
        /// the constant. The section is also marked read-only.
        /// </summary>
        private void SetCompareStyle(SmartDocsSection section, string headingConstant)
        {
            string headingLevelClass = section.HeadingLevelClass;
            if (!string.IsNullOrEmpty(headingLevelClass))
            {
                headingLevelClass = headingLevelClass + " " + headingConstant;
                section.HeadingLevelClass = headingLevelClass;
            }
            else
            {
                headingLevelClass = headingConstant;
                section.HeadingLevelClass = headingLevelClass;
            }
            section.IsReadOnly = true;
        }

        /// <summary>
        /// Check Difference in oldsection and latest section
        /// </summary>
        /// <param name="oldSection"></param>
        /// <param name="latestSection"></param>
        /// <returns></returns>
        private SmartDocsSection CheckDifferenceInSection(SmartDocsSection oldSection, SmartDocsSection latestSection)
        {
            // Both sections are deep-cloned before GetDifferenceInFields runs, so the sections in
            // the input lists are left as they are. The result is null when either side is null or
            // when cloning or diffing throws; the exception is logged and not rethrown.
            DebugLogger.LogStart("VariantManagementRepository", "CheckDifferenceInSection");
            SmartDocsSection result = null;
            try
            {
                if (oldSection != null && latestSection != null)
                {
                    SmartDocsSection cloneFirstDocumentSection = CommonUtility.DeepClone(oldSection);
                    SmartDocsSection cloneSecondDocumentSection = CommonUtility.DeepClone(latestSection);
                    result = GetDifferenceInFields(cloneFirstDocumentSection, cloneSecondDocumentSection);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VariantManagementRepository", "CheckDifferenceInSection");
            return result;
        }
    }
}
