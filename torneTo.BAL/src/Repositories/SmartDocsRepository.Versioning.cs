/*
 * Manages versions of smart documents: it creates a version by saving the section tree as indented
 * JSON, marks versions deleted, compares versions, and turns a stored version's sections into
 * per-work-item field maps. Create and delete both load the file model with GetSmartDocFileModel,
 * change its FileVersions list and write it back through CheckInSmartDocsFile. The version id is
 * the changeset id that source control reports for the written content file, and that id also keys
 * the user-defined document properties in a separate store. The public methods log failures and
 * throw them as WebFaultException with HTTP 500. ConvertVersionContentToServerElement builds each
 * work item's field map with SetVersionServerElementProperties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using System.ServiceModel.Web;
using System.Net;
using System.Text;
using torneTo.Web.Persistence;
using System.IO;
using System.Globalization;
using Aspose.Words.Drawing.Charts;
using SFUtility;
using System.Web;

namespace torneTo.BAL.Repositories
{
    public partial class SmartDocsRepository
    {

        #region Interface IVersionManagement

        /// <summary>
        /// Saves a version in order: it snapshots the section tree, stamps each work item's latest
        /// update id, writes the JSON content file, reads its changeset id, and appends a
        /// VersionMeta to the file's version list. If the file model is null, it returns the
        /// untouched result without an error.
        /// </summary>
        public VersionManagementResult CreateVersion(string filePath, string versionName, string versionComment,
            string linkComponentData, string accessTokenKey, CopyFileParams copyFileParams = null, SmartDocsSection smartDocSection = null, Dictionary<int, int> liveWorkItemUpdateIds = null)
        {
            DebugLogger.LogStart("IVersionManagement:SmartDocsRepository", "VersionManagementOperation");

            VersionManagementResult operationResult = new VersionManagementResult();
            ExceptionDetails exceptionDetails = null;
            try
            {
                // Stays false when no copy parameters are given. It becomes true only for a copy
                // into another project or another team, and then every read and write below goes
                // to the secondary persistence server.
                bool isSourceOrTargetSettingIsDifferent = false;
                if (copyFileParams != null)
                {
                    if (copyFileParams.IsSameProject && !copyFileParams.IsDifferentTeamSelected)
                    {
                        isSourceOrTargetSettingIsDifferent = false;
                    }
                    else
                    {
                        isSourceOrTargetSettingIsDifferent = true;
                    }
                }
                SmartDocsFile objSmartDocsFileModel = GetSmartDocFileModel(filePath, isSourceOrTargetSettingIsDifferent);
                if (objSmartDocsFileModel != null)
                {
                    // Creating Resource Repository
                    ResourceRepository resourceRepository = new ResourceRepository(mPersistenceServer, FileType.SmartDocs.ToString());
                    // This stays null unless the settings differ, so the write helper gets a null
                    // secondary repository in the same-settings case.
                    ResourceRepository resourceSecondaryRepository = null;
                    if (isSourceOrTargetSettingIsDifferent)
                    {
                        resourceSecondaryRepository = new ResourceRepository(mSecondaryPersistenceServer, FileType.SmartDocs.ToString());
                    }
                    // A section tree passed in by the caller is used as is. Otherwise the tree is
                    // rebuilt from the file's meta info, with an empty list as the second
                    // argument.
                    SmartDocsSection smartDocsSectionModel = smartDocSection;
                    if (smartDocsSectionModel == null)
                    {
                        // Get model
                        smartDocsSectionModel = GenerateVersionContentModelFromMetaInfo(objSmartDocsFileModel, new List<string>(), accessTokenKey, isSourceOrTargetSettingIsDifferent);
                    }

                    // The tree is flattened so that update ids can be fetched in one call.
                    // Distinct is applied because one work item can sit in several sections; for
                    // example, section ids 5, 7, 5 give [5, 7].
                    List<SmartDocsSection> smartDocsSectionList = new List<SmartDocsSection>();
                    SmartDocRepoUtility.GetSmartDocsSectionsInfoCollectionRecursively(smartDocsSectionModel, ref smartDocsSectionList);
                    List<int> selectedIds = smartDocsSectionList.Select(sec => sec.Id).Distinct().ToList();

                    // A null map counts as a failure. The exception thrown here is caught below
                    // and reported as VersionCreationFailed.
                    Dictionary<int, int> workItemUpdateIdsOnVersionCreation = GetUpdateIds(selectedIds, isSourceOrTargetSettingIsDifferent);

                    if (workItemUpdateIdsOnVersionCreation == null)
                    {
                        DebugLogger.LogInfo("Failed to GetUpdateIds of work items.");
                        throw new Exception("Failed to GetUpdateIds of work items.");
                    }

                    // Setting the latest Update Id of all the WorkItems
                    SmartDocRepoUtility.SetUpdateIdInSmartDocsSectionCollectionRecursively(smartDocsSectionModel, workItemUpdateIdsOnVersionCreation);

                    // Convert to utf8 bytes
                    string jsonString = JsonConvert.SerializeObject(smartDocsSectionModel, Formatting.Indented);

                    // The update ids were stamped onto the tree before serialization, so the
                    // stored snapshot records each work item's state at version time.
                    var bytes = Encoding.UTF8.GetBytes(jsonString);

                    // Creating file in collection
                    var resultFilePath = GenerateAndAddVersionFileContent(bytes, objSmartDocsFileModel, resourceRepository, resourceSecondaryRepository, isSourceOrTargetSettingIsDifferent);

                    // An empty path means the content was not written. No exception is thrown in
                    // that case; the failure details set in the else branch are thrown after the
                    // try block.
                    DebugLogger.LogDebug("Version File Path " + resultFilePath);
                    if (!String.IsNullOrEmpty(resultFilePath))
                    {
                        // The collection settings always come from the primary server, even when
                        // the version is written to the secondary one.
                        string collectionIdGuid = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                        string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                        ConfigureParameterField projectLevelCommittedValue = new ConfigureParameterField();
                        // The project-level configure parameter is fetched only in the
                        // same-settings case. In a cross-project or cross-team copy it stays an
                        // empty ConfigureParameterField.
                        if (!isSourceOrTargetSettingIsDifferent)
                        {
                            projectLevelCommittedValue = BalCommonUtility.GetConfigureParamProjectField(GetProjectIdFromAccessToken(accessTokenKey), collectionIdGuid, collectionName);
                        }
                        int versionNumber = 1;
                        string versionId = string.Empty;
                        // The changeset id is read from the repository that wrote the content
                        // file, and it becomes the VersionId.
                        if (isSourceOrTargetSettingIsDifferent)
                        {
                            versionId = resourceSecondaryRepository.GetLatestChangesetIdBySourceControl(resultFilePath);
                        }
                        else
                        {
                            versionId = resourceRepository.GetLatestChangesetIdBySourceControl(resultFilePath);
                        }
                        DebugLogger.LogDebug("ChangesetId " + versionId);
                        // CreatedDate is the UTC time formatted with the invariant culture.
                        // CreatedBy is the display name of whichever server received the version.
                        VersionMeta versionInfoModel = new VersionMeta()
                        {
                            Name = versionName,
                            Comments = versionComment,
                            CreatedDate = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture),
                            VersionId = versionId,
                            CreatedBy = isSourceOrTargetSettingIsDifferent ? mSecondaryPersistenceServer.DisplayName : mPersistenceServer.DisplayName,
                            LinkComponentData = linkComponentData,
                            ConfigureParameterField = projectLevelCommittedValue

                        };


                        // These checks create missing containers so that an older file model with
                        // no version history can still take its first version.
                        if (objSmartDocsFileModel.FileVersions == null)
                        {
                            objSmartDocsFileModel.FileVersions = new FileVersion();
                        }
                        if (objSmartDocsFileModel.FileVersions != null)
                        {
                            if (objSmartDocsFileModel.FileVersions.Versions == null)
                            {
                                objSmartDocsFileModel.FileVersions.Versions = new FileVersionCollection();
                            }
                            // The next number is the last entry's number plus one, not the highest
                            // number in the list. For example, a last entry of 3 gives 4, and an
                            // empty list keeps the default of 1. Deleted versions stay in the
                            // list, so their numbers are not handed out again.
                            VersionMeta latestVersion = objSmartDocsFileModel.FileVersions.Versions.LastOrDefault();
                            if (latestVersion != null)
                            {
                                versionNumber = latestVersion.VersionNumber + 1;
                            }

                            versionInfoModel.VersionNumber = versionNumber;

                            // FileName always points to the newest content file.
                            objSmartDocsFileModel.FileVersions.FileName = resultFilePath;
                            objSmartDocsFileModel.FileVersions.Versions.Add(versionInfoModel);

                            // The updated version list is persisted here. If this call throws, the
                            // catch below reports VersionCreationFailed even though the content
                            // file was already written.
                            CheckInSmartDocsFile(objSmartDocsFileModel, filePath, isSourceOrTargetSettingIsDifferent);

                            // The result holds only the newly created version, not the whole
                            // history.
                            FileVersionCollection versionCollection = new FileVersionCollection();
                            versionCollection.Add(versionInfoModel);
                            operationResult.VersionCollection = versionCollection;

                            // Document properties are stored in mongo if present
                            CommonRepository commonRepository = new CommonRepository();
                            // Properties are looked up by the document GUID and copied under the
                            // new version id. A failed copy is only logged and does not fail the
                            // version.
                            DocumentPropertyModelCollection objdocumentPropertyModel = commonRepository.GetUserDefinedPropertiesFromMongo(objSmartDocsFileModel.DocumentGuid);
                            if (objdocumentPropertyModel != null && objdocumentPropertyModel.DocumentProperties != null && objdocumentPropertyModel.DocumentProperties.Count > 0)
                            {
                                if (commonRepository.UpdateUserDefinedProperties(versionId, objdocumentPropertyModel))
                                {
                                    DebugLogger.LogInfo("Document Properties Store Successfully In MongoDB");
                                }
                                else
                                {
                                    DebugLogger.LogInfo("Unable to Stroe Document Properties In MongoDB");
                                }
                            }
                        }
                        // Success is set only on the path where a content file path was returned.
                        operationResult.OperationStatus = true;
                        operationResult.WaStatusCode = WAStatusCode.VersionCreated;
                    }
                    else
                    {
                        exceptionDetails = new ExceptionDetails()
                        {
                            Status = (int)WAStatusCode.VersionCreationFailed,
                            Details = "Version creation failed."
                        };
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                // Failure details that were already set are kept. Any other exception is mapped to
                // VersionCreationFailed.
                if (exceptionDetails == null)
                {
                    exceptionDetails = new ExceptionDetails()
                    {
                        Status = (int)WAStatusCode.VersionCreationFailed,
                        Details = "Version creation failed."
                    };
                }
            }

            // Every failure reaches the caller as a WebFaultException with status 500.
            if (exceptionDetails != null)
            {
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("IVersionManagement:SmartDocsRepository", "GetVersionCollection");
            return operationResult;
        }
        /// <summary>
        /// Soft-deletes a version by setting its IsDeleted flag and checking the file back in on
        /// the primary server. If the file or its version list is missing or empty, it returns the
        /// default result without an error. An unknown version id is reported with the
        /// VersionCreationFailed status.
        /// </summary>
        public VersionManagementResult DeleteVersionByVersionId(string filePath, string versionId)
        {
            DebugLogger.LogStart("IVersionManagement:SmartDocsRepository", "DeleteVersionByVersionId");

            VersionManagementResult operationResult = new VersionManagementResult();
            ExceptionDetails exceptionDetails = null;
            try
            {
                SmartDocsFile objSmartDocsFileModel = GetSmartDocFileModel(filePath, false);
                if (objSmartDocsFileModel != null && objSmartDocsFileModel.FileVersions != null && objSmartDocsFileModel.FileVersions.Versions != null &&
                    objSmartDocsFileModel.FileVersions.Versions.Count > 0)
                {
                    // Find returns the first entry whose VersionId matches the given id.
                    VersionMeta versionItem = objSmartDocsFileModel.FileVersions.Versions.Find(x => x.VersionId == versionId);
                    if (versionItem != null)
                    {
                        // The entry stays in the list, so version numbering and history keep
                        // counting it.
                        versionItem.IsDeleted = true;
                        CheckInSmartDocsFile(objSmartDocsFileModel, filePath, false);
                        operationResult.OperationStatus = true;
                        operationResult.WaStatusCode = WAStatusCode.VersionDeleted;
                        CommonRepository objcommonRepository = new CommonRepository();
                        // The properties stored under this version id are removed. The outcome is
                        // only logged, because the version is already marked deleted and checked
                        // in.
                        if (objcommonRepository.DeleteUserDefinedProperties(versionId))
                        {
                            DebugLogger.LogInfo("Document Properties Deleted Successfully.");
                        }
                        else
                        {
                            DebugLogger.LogInfo("Unable to Delete Document Properties.");
                        }

                    }
                    else
                    {
                        exceptionDetails = new ExceptionDetails()
                        {
                            Status = (int)WAStatusCode.VersionCreationFailed,
                            Details = "Version creation failed."
                        };
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                if (exceptionDetails == null)
                {
                    exceptionDetails = new ExceptionDetails()
                    {
                        Status = (int)WAStatusCode.VersionCreationFailed,
                        Details = "Version creation failed."
                    };
                }
            }

            if (exceptionDetails != null)
            {
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("IVersionManagement:SmartDocsRepository", "DeleteVersionByVersionId");
            return operationResult;
        }
        /// <summary>
        /// Delegates to DocumentComparision and passes the time zone offset. On success it returns
        /// the serialized section collection in VersionContent; a null comparison is reported as
        /// VersionCompareFailed.
        /// </summary>
        public VersionManagementResult VersionsComparision(VersionComparision versionComparision, float tzoffset = 0)
        {
            DebugLogger.LogStart("IVersionManagement:SmartDocsRepository", "VersionsComparision");

            VersionManagementResult operationResult = new VersionManagementResult();
            ExceptionDetails exceptionDetails = null;
            try
            {
                SmartDocsSectionCollection versionsComparision = DocumentComparision(versionComparision, tzoffset);
                if (versionsComparision != null)
                {
                    operationResult.VersionContent = CommonUtility.Serialize<SmartDocsSectionCollection>(versionsComparision);
                    operationResult.OperationStatus = true;
                }
                else
                {
                    exceptionDetails = new ExceptionDetails()
                    {
                        Status = (int)WAStatusCode.VersionCompareFailed,
                        Details = CONST_VERSION_COMPARE_FAILED
                    };
                }
            }
            catch (WebFaultException<ExceptionDetails> fex)
            {
                // Faults raised inside the comparison are rethrown as they are, so their status
                // and details are not replaced by the generic compare-failed fault below.
                throw fex;
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                if (exceptionDetails == null)
                {
                    exceptionDetails = new ExceptionDetails()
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

            DebugLogger.LogEnd("IVersionManagement:SmartDocsRepository", "VersionsComparision");
            return operationResult;
        }

        /// <summary>
        /// Works on the repository passed in rather than on this instance. The ref parameters are
        /// set only when the opened version is found in the file's version list; otherwise the
        /// caller's values stay unchanged. It returns a map from work item id to that item's field
        /// values, limited to ids in AllWorkItemIDs.
        /// </summary>
        public Dictionary<int, Dictionary<string, string>> ConvertVersionContentToServerElement(SmartDocsRepository smartDocsRepository, SmartReportParamCollection workItemInfos,
            ref FileType fileType, ref ConfigureParameterField configField)
        {
            DebugLogger.LogStart("SmartDocsRepository", "ConvertVersionContentToServerElement");
            List<int> workItemIdCollection = new List<int>();
            Dictionary<int, Dictionary<string, string>> result = new Dictionary<int, Dictionary<string, string>>();
            // With no file path or opened version id, it returns an empty map and leaves both ref
            // parameters as they were.
            if (workItemInfos != null && !String.IsNullOrEmpty(workItemInfos.FilePath) && !String.IsNullOrEmpty(workItemInfos.OpenedVersionId))
            {
                // Get versions collection
                SmartDocsFile objSmartDocsFileModel = smartDocsRepository.GetSmartDocFileModel(workItemInfos.FilePath, false);
                if (objSmartDocsFileModel != null && objSmartDocsFileModel.FileVersions != null && objSmartDocsFileModel.FileVersions.Versions != null &&
                objSmartDocsFileModel.FileVersions.Versions.Count > 0)
                {
                    VersionMeta versionItem = objSmartDocsFileModel.FileVersions.Versions.Find(x => x.VersionId == workItemInfos.OpenedVersionId);
                    if (versionItem != null)
                    {
                        configField = versionItem.ConfigureParameterField;
                        // A version saved with no link component data is treated as a flat
                        // document. Any non-empty value marks it as an advanced document.
                        if (string.IsNullOrEmpty(versionItem.LinkComponentData))
                        {
                            fileType = FileType.FlatDocument;
                        }
                        else
                        {
                            fileType = FileType.AdvanceDocument;
                        }
                    }
                }
                // The version content is loaded even when the meta lookup above found nothing. In
                // that case the field maps are still built while fileType and configField keep
                // their incoming values.
                SmartDocsSection rootSection = smartDocsRepository.GetDocumentVersionContent(workItemInfos.FilePath, workItemInfos.OpenedVersionId);
                if (rootSection != null)
                {
                    SmartDocsSectionCollection smartDocsSectionFlatCollection = smartDocsRepository.GetSmartDocsSectionFlatCollectionFromHierarchy(rootSection);
                    if (smartDocsSectionFlatCollection != null)
                    {
                        foreach (SmartDocsSection section in smartDocsSectionFlatCollection)
                        {
                            // Only the first section for each work item is used. For example, id
                            // 12 appearing twice in the flat collection adds one entry, so the
                            // later Add cannot hit a duplicate key.
                            if (workItemInfos.AllWorkItemIDs.Contains(section.Id) && !workItemIdCollection.Contains(section.Id))
                            {
                                workItemIdCollection.Add(section.Id);
                                Dictionary<string, string> diSubmitInfo = SetVersionServerElementProperties(section);
                                result.Add(section.Id, diSubmitInfo);
                            }
                        }
                    }
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "ConvertVersionContentToServerElement");
            return result;
        }
        /// <summary>
        /// Maps a section's properties by reference name, then fills in the id, work item type,
        /// description and title wherever the properties lacked them. On an exception, such as a
        /// repeated ReferenceName making Add throw, the error is logged and the entries added so
        /// far are returned.
        /// </summary>
        private Dictionary<string, string> SetVersionServerElementProperties(SmartDocsSection section)
        {
            DebugLogger.LogStart("SmartDocsRepository", "SetVersionServerElementProperties");
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                if (section != null)
                {
                    if (section.Properties != null && section.Properties.Count > 0)
                    {
                        foreach (WorkItemProperties objProp in section.Properties)
                        {
                            result.Add(objProp.ReferenceName, objProp.PropertyValue);
                        }
                    }

                    // These fallbacks apply only when the stored properties did not already supply
                    // the key, so stored values take precedence over the section's own fields.
                    if (!result.ContainsKey(CONST_WI_FIELD_SYSTEM_ID))
                    {
                        result.Add(CONST_WI_FIELD_SYSTEM_ID, section.Id.ToString());
                    }

                    if (!result.ContainsKey(CONST_WI_FIELD_SYSTEM_WORKITEMTYPE))
                    {
                        result.Add(CONST_WI_FIELD_SYSTEM_WORKITEMTYPE, section.Type);
                    }

                    if (!result.ContainsKey(CONST_WORK_ITEMS_DESCRIPTION_REF_NAME))
                    {
                        // The description is a single space when the section has no properties and
                        // no description, and the section's description when one exists. It is
                        // left out when properties exist but neither they nor the section supply a
                        // description.
                        if ((section.Properties == null || section.Properties.Count == 0) && String.IsNullOrEmpty(section.Description))
                        {
                            result.Add(CONST_WORK_ITEMS_DESCRIPTION_REF_NAME, " ");
                        }
                        else if (!String.IsNullOrEmpty(section.Description))
                        {
                            result.Add(CONST_WORK_ITEMS_DESCRIPTION_REF_NAME, section.Description);
                        }
                    }

                    if (!result.ContainsKey(CONST__WI_FIELD_SYSTEM_TITLE))
                    {
                        // The section's title is added as is, even if it is null or empty.
                        result.Add(CONST__WI_FIELD_SYSTEM_TITLE, section.Title);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.Message);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "SetVersionServerElementProperties");
            return result;
        }

        #endregion
    }
}
