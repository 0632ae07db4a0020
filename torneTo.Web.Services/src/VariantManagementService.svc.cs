/*
 * Exposes variant and version-package operations as service endpoints. Most are thin wrappers: get
 * a persistence server from BALCommon, build a VariantManagementRepository over it, call one
 * repository method and unwrap the OperationResult it returns. On success the result's Tag is cast
 * to the reply type. On failure the package endpoints throw a WebFaultException carrying
 * ExceptionDetails with HTTP 500, while the later variant endpoints return a default value
 * instead. The class keeps no fields; the "tokenkey" header, read through HttpContext.Current,
 * supplies sessions, credentials and tokens, and CreateReplaceVariant and CreateNewVariant can
 * build a second persistence server for another project.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.ServiceModel.Web;
using System.Web;
using System.Xml.XPath;
using torneTo.BAL;
using torneTo.BAL.Repositories;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Entities.Variant_Management;
using torneTo.Web.Persistence;
using torneTo.Web.Services.OAuth;

namespace torneTo.Web.Services
{
    /// <summary>
    /// With no instance fields, every call rebuilds its own persistence server and repository, and
    /// nothing is carried between requests inside this class. DebugLogger.LogStart and LogEnd
    /// bracket most endpoints, but on paths that throw a WebFaultException straight from a failure
    /// branch, LogEnd is never written.
    /// </summary>
    public class VariantManagementService : IVariantManagementService
    {
        /// <summary>
        /// Creates a version package from query values plus a request body whose RootElements list
        /// goes to the repository along with the name, folder, template, description and split
        /// tags. The body must not be null: reading RootElements from a null body throws before the
        /// repository is called, and that exception is not turned into a WebFault. On success the
        /// reply is the repository's Tag read as a RevVersionPackage.
        /// </summary>
        public RevVersionPackage CreateRevVersionPackage(string packageName, string folder, string template, string description, string tags, [System.Web.Http.FromBody]CreateVersionPackageInfo createVersionPackageInfo)
        {
            DebugLogger.LogStart("VariantManagementService", "CreateRevVersionPackage");
            // The server comes from BALCommon with no arguments, so which project it points at is
            // left to BALCommon; every later call in this method goes through it.
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            // The SmartDocs entry of the work item mapping, looked up by the enum's name, is given
            // with RevWIFieldsDetailMode.Complete to the repository constructor; most package
            // endpoints below repeat these three lines, while the variant endpoints build the
            // repository from the server alone.
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            // Tags arrive as one '|'-separated string, e.g. "a|b|c" becomes ["a","b","c"]; null
            // tags pass null, and an empty string gives a list holding one empty string.
            OperationResult operationResult = repository.CreateVersionPackage(packageName, folder, template, createVersionPackageInfo.RootElements, description, tags != null ? tags.Split('|').ToList() : null);
            RevVersionPackage createdRevVersionPackage = null;
            // Only OperationStatusTypes.Success counts as success; every other status takes the
            // fault branch.
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                // The as-cast yields null for a Tag of any other type, so a successful call can
                // still reply with null and no fault.
                createdRevVersionPackage = operationResult.Tag as RevVersionPackage;
            }
            else
            {
                // Any failure becomes HTTP 500 with FailedToCreatePackage and the inner
                // exception's message, which may be null.
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToCreatePackage, Details = operationResult.ExceptionObject?.Message };
                // The throw ends the method here, so the LogEnd below runs only on the success
                // path.
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementService", "CreateRevVersionPackage");
            return createdRevVersionPackage;
        }

        /// <summary>
        /// Builds a repository from the server alone and resolves the caller's credentials through
        /// the token manager's session lookup; unlike CreateReplaceVariant and CreateNewVariant, it
        /// URL-decodes the token header before that lookup.
        /// </summary>
        public List<HierarchyFieldsInfo> GetHierarchicalFields(List<string> workItemTypes, string projectGuid)
        {
            DebugLogger.LogStart("VariantManagementService", "GetHierarchicalFields");
            List<HierarchyFieldsInfo> lstResult = new List<HierarchyFieldsInfo>();

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer);

            // The token header is URL-decoded before the session lookup; a missing session makes
            // session.User throw.
            var OAuthtokenHeaderValue = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["tokenkey"]);
            OAuthConsumerTokenManager tokenManager = Global.TokenManager;
            WorkSpaceSession session = tokenManager.GetSession(OAuthtokenHeaderValue);
            // BALCommon.GetCredentials returns a name-to-value map for the session's user; the
            // cross-project endpoints feed the same kind of map into CreatePersistanceServer.
            Dictionary<string, object> credentials = BALCommon.GetCredentials(session.User);
            DebugLogger.LogEnd("VariantManagementService", "GetHierarchicalFields");
            // The list is always returned empty; the session and credentials read above are not
            // used for it.
            return lstResult;
        }

        /// <summary>
        /// Returns a template's text by name; areaPath and templateGuid reach the repository
        /// unchanged, as null when the caller omits them.
        /// </summary>
        public string GetTemplateFileContent(string templateName, string areaPath = null, string templateGuid = null)
        {
            DebugLogger.LogStart("VariantManagementService", "GetTemplateFileContent");
            string templateFileContent = null;
            // Any error here is logged and swallowed, so a failure and a missing template both
            // return null.
            try
            {
                Stream templateFileStream = null;
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                VariantManagementRepository repository = new VariantManagementRepository(persistenceServer);
                // The repository hands back a Stream, or null when it has nothing to give; only a
                // non-null stream is read.
                templateFileStream = repository.GetTemplateFileContent(templateName, areaPath, templateGuid);
                if (templateFileStream != null)
                {
                    // The reader reads the whole stream as text with its default encoding
                    // detection.
                    StreamReader reader = new StreamReader(templateFileStream);
                    // ReadToEnd reads from the stream's current position to its end, so the text
                    // starts wherever the repository left that position.
                    templateFileContent = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("VariantManagementService", "GetTemplateFileContent");
            return templateFileContent;
        }

        /// <summary>
        /// Loads the SmartDocs content of the version package at filePath, with an optional
        /// serialized column set, optional paging and a timezone offset passed through unchanged.
        /// Every failed result throws a 500 WebFault whose status code depends on the failure
        /// message.
        /// </summary>
        public torneTo.Web.Common.SmartDocsResult GetSmartDocsOnRevVersionPackage(string filePath, string columns, string pagingUniqueId = null, int pagingStartIndex = -1, int pagingNumberOfItems = -1, float tzOffset = 0.0f)
        {
            DebugLogger.LogStart("VariantManagementService", "GetSmartDocsOnRevVersionPackage");
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            SmartDocsResult smartDocsResult = null;

            RevPagingInfo pagingInfo = null;
            // Paging is sent only when at least one paging argument differs from its default
            // (null, -1, -1); with all defaults the repository receives null and pages as it sees
            // fit.
            if (pagingUniqueId != null || pagingStartIndex != -1 || pagingNumberOfItems != -1)
            {
                // Unset paging values keep their defaults inside the object: with only
                // pagingStartIndex = 20 given, the repository receives UniqueId = null, StartIndex
                // = 20 and NumberOfItems = -1.
                pagingInfo = new RevPagingInfo() { UniqueId = pagingUniqueId, StartIndex = pagingStartIndex, NumberOfItems = pagingNumberOfItems };
            }
            // A null or empty columns string sends null display properties; any other value is
            // first deserialized into a SmartDocDisplayPropsCollection, and a string that cannot
            // be deserialized throws from that call without becoming a WebFault. The three nulls
            // fill repository parameters this endpoint never sets.
            OperationResult operationResult = repository.GetSmartDocsOnVersionPackage(filePath, string.IsNullOrEmpty(columns) ? null : CommonUtility.Deserialize<SmartDocDisplayPropsCollection>(columns), null, null, null, pagingInfo, tzOffset);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                // A Tag that is not a SmartDocsResult gives a null reply rather than a fault.
                smartDocsResult = operationResult.Tag as SmartDocsResult;
            }
            else
            {
                ExceptionDetails exceptionDetails;
                // A message containing "TF30063" maps to the no-permission code; any other failure
                // maps to FailedToFetchPackage. Both reply with HTTP 500.
                if (operationResult.ExceptionObject != null && operationResult.ExceptionObject.Message.Contains("TF30063"))
                {
                    // This code comes from CommonExceptionCodes rather than
                    // SmartDocsExceptionCodes, so clients must read it against the common code
                    // list.
                    exceptionDetails = new ExceptionDetails() { Status = (int)CommonExceptionCodes.TfsNoPermissionAccess, Details = operationResult.ExceptionObject?.Message };
                    throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                }

                // Also reached when ExceptionObject is null, in which case Details is null.
                exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToFetchPackage, Details = operationResult.ExceptionObject?.Message };
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }

            DebugLogger.LogEnd("VariantManagementService", "GetSmartDocsOnRevVersionPackage");
            return smartDocsResult;
        }
        /// <summary>
        /// Creates a variant of the package sourcePackageId through either the connected server or
        /// one opened for projectGuid. propagationType defaults to 1 and linkSubPackageType to 0
        /// before their enum casts. Log entries for this method carry the name
        /// SaveAsRevVersionPackage, not CreatePackageVariant, so search the log under that name.
        /// </summary>
        public ScFileItem CreatePackageVariant(string sourcePackageId, string packageName, string folder, string template, string description = "", string tags = "", string comments = "", int propagationType = 1, int linkSubPackageType = 0, string prefix = "", string postfix = "", string projectGuid = "")
        {
            DebugLogger.LogStart("VariantManagementService", "SaveAsRevVersionPackage");
            // The "targtoken" header is read only to open a server for another project when
            // projectGuid is given; otherwise the connected server is used.
            string targetToken = HttpContext.Current.Request.Headers["targtoken"];
            // The mapping is read before the server is known, so it is fetched even on calls that
            // end with no server.
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());

            VariantManagementRepository repository = null;
            IPersistenceServer persistenceServer = null;
            ScFileItem packageVariant = null;

            if (string.IsNullOrEmpty(projectGuid))
            {
                persistenceServer = BALCommon.GetPersistenceServer();
            }
            else
            {
                // The overload receives the project guid, the raw "targtoken" value, which is null
                // when the header is absent, and null for its third argument.
                persistenceServer = BALCommon.GetPersistenceServer(projectGuid, targetToken, null);
            }

            // With no persistence server nothing is created and null is returned, without a fault.
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
                // propagationType and linkSubPackageType are cast straight to their enums; values
                // outside the defined members are not rejected here.
                OperationResult operationResult = repository.CreatePackageVariant(sourcePackageId, packageName, folder, template, description, tags, comments, (RevPropagationType)propagationType, (LinkSubPackageType)linkSubPackageType, prefix, postfix);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // Again an as-cast: a successful result whose Tag is not an ScFileItem replies
                    // with null.
                    packageVariant = operationResult.Tag as ScFileItem;
                }
                else
                {
                    // Failure of the variant call reports FailedToSaveAsPackage, matching the name
                    // the log entries use for this method.
                    ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToSaveAsPackage, Details = operationResult.ExceptionObject?.Message };
                    throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                }
            }

            DebugLogger.LogEnd("VariantManagementService", "SaveAsRevVersionPackage");
            return packageVariant;
        }

        /// <summary>
        /// Returns the variant links of fromPackageId as one RevVersionPackageLinkInfoDual value
        /// taken from the repository's Tag.
        /// </summary>
        public RevVersionPackageLinkInfoDual GetVariantPackages(string fromPackageId)
        {
            DebugLogger.LogStart("VariantManagementService", "GetVariantPackages");
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            RevVersionPackageLinkInfoDual variantPackages = null;
            OperationResult operationResult = repository.GetVariantPackages(fromPackageId);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                // This is a direct cast, so a Tag of another type raises an InvalidCastException
                // that leaves the method unwrapped, instead of the null reply the as-casts
                // elsewhere give.
                variantPackages = (RevVersionPackageLinkInfoDual)operationResult.Tag;
            }
            else
            {
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToGetVariantPackages, Details = operationResult.ExceptionObject?.Message };
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementService", "GetVariantPackages");
            return variantPackages;
        }
        
         /// <summary>
         /// Adds a new work item of workItemType: the body supplies the context section, columns
         /// and paging id, while the type, optional title and timezone offset come from the query.
         /// A null body throws before the repository call, outside the WebFault path.
         /// </summary>
         public SmartDocsResult AddNewWorkItem([System.Web.Http.FromBody]VersionPackageSmartDocsDTO addNewWorkItemDto, string workItemType, string workItemTitle = null, float tzOffset = 0.0f)
        {
            DebugLogger.LogStart("VariantManagementService", "AddNewWorkItem");

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            SmartDocsResult smartDocsResult = null;
            OperationResult operationResult = repository.AddNewWorkItem(addNewWorkItemDto.ContextSmartDocsSection, addNewWorkItemDto.Columns, workItemType, addNewWorkItemDto.PagingUniqueId, workItemTitle, tzOffset);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                smartDocsResult = operationResult.Tag as SmartDocsResult;
            }
            else
            {
                ExceptionDetails exceptionDetails;
                // A message containing "VS403074" gets FailedToAddWorkItem; all other failures get
                // FailedToAddNewWorkItem.
                if (operationResult.ExceptionObject != null && operationResult.ExceptionObject.Message.Contains("VS403074"))
                {
                    exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToAddWorkItem, Details = operationResult.ExceptionObject?.Message };
                    throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                }
                else
                {
                    exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToAddNewWorkItem, Details = operationResult.ExceptionObject?.Message };
                    throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                }
            }
            DebugLogger.LogEnd("VariantManagementService", "AddNewWorkItem");
            return smartDocsResult;

        }
        /// <summary>
        /// Passes the whole AddExistingWorkItemDTO to the repository without reading any of its
        /// fields here; the only status code this endpoint reports is FailedToAddExistingWorkItem.
        /// </summary>
        public SmartDocsResult AddExistingWorkItem([System.Web.Http.FromBody]AddExistingWorkItemDTO addExistingWorkItemDto, float tzOffset = 0.0f)
        {
            DebugLogger.LogStart("VariantManagementService", "AddExistingWorkItem");

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            SmartDocsResult smartDocsResult = null;
            OperationResult operationResult = repository.AddExistingWorkItem(addExistingWorkItemDto, tzOffset);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                smartDocsResult = operationResult.Tag as SmartDocsResult;
            }
            else
            {
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToAddExistingWorkItem, Details = operationResult.ExceptionObject?.Message };
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementService", "AddExistingWorkItem");
            return smartDocsResult;
        }

        /// <summary>
        /// Removes the work items described by the body's DTO array in a single repository call and
        /// replies with flags built from the repository's bool[] Tag.
        /// </summary>
        public List<bool> RemoveWorkItem([System.Web.Http.FromBody]VersionPackageSmartDocsDTO[] vpSmDto)
        {
             DebugLogger.LogStart("VariantManagementService", "RemoveWorkItem");

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            // Starts as an empty array so a success whose Tag is not a bool[] still returns an
            // empty list instead of null.
            bool[] result = Array.Empty<bool>();
            OperationResult operationResult = repository.RemoveWorkItem(vpSmDto);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                // One bool per entry is expected from the repository; a Tag of another type yields
                // an empty list.
                result = operationResult.Tag is bool[] ? (bool[])operationResult.Tag : Array.Empty<bool>();
            }
            else
            {
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToRemoveWorkItem, Details = operationResult.ExceptionObject?.Message };
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementService", "RemoveWorkItem");
            // ToList turns the array into the List<bool> the contract returns; an empty array
            // gives an empty list, not null.
            return result.ToList();
        }
        /// <summary>
        /// Breaks work item links for the body's DTO array in one repository call; the flow matches
        /// RemoveWorkItem step for step, including the empty-list fallback.
        /// </summary>
        public List<bool> BreakWorkItemLink([System.Web.Http.FromBody]VersionPackageSmartDocsDTO[] vpSmDto)
        {
            DebugLogger.LogStart("VariantManagementService", "BreakWorkItemLink");

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            bool[] result = Array.Empty<bool>();
            OperationResult operationResult = repository.BreakWorkItemLink(vpSmDto);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                // Same Tag rule as RemoveWorkItem: only a bool[] is copied through, anything else
                // gives an empty list.
                result = operationResult.Tag is bool[] ? (bool[])operationResult.Tag : Array.Empty<bool>();
            }
            else
            {
                // This uses the same status code as RemoveWorkItem, so clients cannot tell the two
                // operations apart by code.
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToRemoveWorkItem, Details = operationResult.ExceptionObject?.Message };
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementService", "BreakWorkItemLink");
            return result.ToList();

        }
        /// <summary>
        /// Locks the version package named by versionPackageId and replies with the repository's
        /// bool flag; a failed result throws with FailedToLockPackage.
        /// </summary>
        public bool LockVersionPackage(string versionPackageId)
        {
            DebugLogger.LogStart("VariantManagementService", "LockVersionPackage");

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            bool result = false;
            OperationResult operationResult = repository.LockVersionPackage(versionPackageId);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                // A Tag that is not a bool counts as not locked.
                result = operationResult.Tag is bool ? (bool)operationResult.Tag : false;
            }
            else
            {
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToLockPackage, Details = operationResult.ExceptionObject?.Message };
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementService", "LockVersionPackage");
            return result;
        }

        /// <summary>
        /// Mirrors LockVersionPackage with the unlock call and its own FailedToUnLockPackage code;
        /// a successful call whose Tag is not a bool replies false.
        /// </summary>
        public bool UnLockVersionPackage(string versionPackageId)
        {
            DebugLogger.LogStart("VariantManagementService", "UnLockVersionPackage");

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            bool result = false;
            OperationResult operationResult = repository.UnLockVersionPackage(versionPackageId);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                result = operationResult.Tag is bool ? (bool)operationResult.Tag : false;
            }
            else
            {
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToUnLockPackage, Details = operationResult.ExceptionObject?.Message };
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementService", "UnLockVersionPackage");
            return result;
        }


        /// <summary>
        /// Changes the work item type for each DTO in the body, one repository call per entry,
        /// replying with one SmartDocsResult per entry in the same order. revId, asOfDate, isLive
        /// and tzOffset are shared by every entry; when omitted, asOfDate is DateTime.MinValue and
        /// revId is -1. A null body list throws at the foreach without a WebFault.
        /// </summary>
        public List<SmartDocsResult> UpdateChangeWorkItemType([System.Web.Http.FromBody]List<VersionPackageSmartDocsDTO> vpSmDto, int revId = -1, DateTime asOfDate = new DateTime(), bool isLive = false, float tzOffset = 0.0f)
        {
            DebugLogger.LogStart("VariantManagementService", "UpdateChangeWorkItemType");

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            // Starts empty, so an empty body list makes no repository calls and replies with an
            // empty list.
            List<SmartDocsResult> smartDocsResult = new List<SmartDocsResult>();
            // Entries are processed in order; the first failure throws, and entries already
            // changed are not rolled back.
            foreach (VersionPackageSmartDocsDTO SmDto in vpSmDto)
            {
                // Each entry supplies its own parent and context sections, columns and paging id.
                // For example, with three entries and a failure on the second, the reply is a
                // fault and the third entry is never sent to the repository.
                OperationResult operationResult = repository.UpdateChangeWorkItemType(SmDto.ParentSmartDocsSection, SmDto.ContextSmartDocsSection, SmDto.Columns, SmDto.PagingUniqueId, revId, asOfDate, isLive, tzOffset);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // A Tag that is not a SmartDocsResult adds a null entry, so on full success
                    // the list length still equals the number of entries sent.
                    SmartDocsResult sdResult = operationResult.Tag as SmartDocsResult;
                    smartDocsResult.Add(sdResult);
                }
                else
                {
                    ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToChangeWorkItemType, Details = operationResult.ExceptionObject?.Message };
                    throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                }
            }
            DebugLogger.LogEnd("VariantManagementService", "UpdateChangeWorkItemType");
            return smartDocsResult;
        }

        /// <summary>
        /// Sets a work item version within the body's parent and context sections; updateId and
        /// revId default to -1 and reach the repository unchanged, as do isLive and tzOffset.
        /// </summary>
        public SmartDocsResult SetWorkItemVersion([System.Web.Http.FromBody]VersionPackageSmartDocsDTO vpSmDto, int updateId = -1, int revId = -1, bool isLive = false, float tzOffset = 0.0f)
        {
            DebugLogger.LogStart("VariantManagementService", "SetWorkItemVersion");
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            SmartDocsResult smartDocsResult = null;
            OperationResult operationResult = repository.SetWorkItemVersion(vpSmDto.ParentSmartDocsSection, vpSmDto.ContextSmartDocsSection, vpSmDto.Columns, vpSmDto.PagingUniqueId, updateId, revId, isLive, tzOffset);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                smartDocsResult = operationResult.Tag as SmartDocsResult;
            }
            else
            {
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToSetWorkItemVersion, Details = operationResult.ExceptionObject?.Message };
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }

            DebugLogger.LogEnd("VariantManagementService", "SetWorkItemVersion");
            return smartDocsResult;
        }

        /// <summary>
        /// Locks a hierarchy under the body's parent and context sections; unlike
        /// SetWorkItemVersion it sends no Columns, only the paging id and timezone offset.
        /// </summary>
        public SmartDocsResult LockHierarchy([System.Web.Http.FromBody]VersionPackageSmartDocsDTO vpSmDto, float tzOffset = 0.0f)
        {
            DebugLogger.LogStart("VariantManagementService", "LockHierarchy");

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            SmartDocsResult smartDocsResult = null;
            OperationResult operationResult = repository.LockHierarchy(vpSmDto.ParentSmartDocsSection, vpSmDto.ContextSmartDocsSection, vpSmDto.PagingUniqueId, tzOffset);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                smartDocsResult = operationResult.Tag as SmartDocsResult;
            }
            else
            {
                // Lock failures report the SetWorkItemVersion status code.
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToSetWorkItemVersion, Details = operationResult.ExceptionObject?.Message };
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementService", "LockHierarchy");
            return smartDocsResult;
        }
        
        /// <summary>
        /// Creates a linked-package link from fromPackageId to toPackageId; upLink defaults to
        /// true, and propagationType, default 1, is cast to RevPropagationType without a range
        /// check, so the repository sees whatever integer the caller sent.
        /// </summary>
        public bool CreateLinkedPackageLink(string fromPackageId, string toPackageId, string comments = "", bool upLink = true, int propagationType = 1)
        {
            DebugLogger.LogStart("VariantManagementService", "CreateLinkedPackageLink");
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            bool isCreated = false;
            OperationResult operationResult = repository.CreateLinkedPackageLink(fromPackageId, toPackageId, comments, upLink, (RevPropagationType)propagationType);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                // This cast throws if the Tag is null or not a bool, and that exception leaves
                // without a WebFault wrapper.
                isCreated = (bool)operationResult.Tag;
            }
            else
            {
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToCreateLinkedPackage, Details = operationResult.ExceptionObject?.Message };
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementService", "CreateLinkedPackageLink");
            return isCreated;
        }

        /// <summary>
        /// Updates a linked-package link between the two ids; linkType is passed on as the raw
        /// string the caller sent, and propagationType is cast to its enum as in
        /// CreateLinkedPackageLink.
        /// </summary>
        public bool UpdateLinkedPackageLink(string fromPackageId, string toPackageId, string linkType, string comments = "", int propagationType = 1)
        {
            DebugLogger.LogStart("VariantManagementService", "UpdateLinkedPackageLink");
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            bool isUpdated = false;
            OperationResult operationResult = repository.UpdateLinkedPackageLink(fromPackageId, toPackageId, linkType, comments, (RevPropagationType)propagationType);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                isUpdated = (bool)operationResult.Tag;
            }
            else
            {
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToUpdateLinkedPackage, Details = operationResult.ExceptionObject?.Message };
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementService", "UpdateLinkedPackageLink");
            return isUpdated;
        }

        /// <summary>
        /// Returns the linked packages of fromPackageId; versionId defaults to an empty string and
        /// reaches the repository as that string, not as null.
        /// </summary>
        public RevVersionPackageLinkInfoDual GetLinkedPackages(string fromPackageId, string versionId = "")
        {
            DebugLogger.LogStart("VariantManagementService", "GetLinkedPackages");
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            RevVersionPackageLinkInfoDual linkInfoPair = null;
            OperationResult operationResult = repository.GetLinkedPackages(fromPackageId, versionId);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                // A direct cast, as in GetVariantPackages: a Tag of another type throws outside
                // the WebFault path.
                linkInfoPair = (RevVersionPackageLinkInfoDual)operationResult.Tag;
            }
            else
            {
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToGetLinkPackages, Details = operationResult.ExceptionObject?.Message };
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementService", "GetLinkedPackages");
            return linkInfoPair;
        }

        /// <summary>
        /// Removes a linked-package link; upLink defaults to true and is passed with both ids, and
        /// the reply is the repository's bool Tag unboxed directly.
        /// </summary>
        public bool RemoveLinkedPackageLink(string fromPackageId, string toPackageId, bool upLink = true)
        {
            DebugLogger.LogStart("VariantManagementService", "RemoveLinkedPackageLink");
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            bool isDeleted = false;
            OperationResult operationResult = repository.RemoveLinkedPackageLink(fromPackageId,toPackageId, upLink);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                isDeleted = (bool)operationResult.Tag;
            }
            else
            {
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToRemoveLinkedPackage, Details = operationResult.ExceptionObject?.Message };
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementService", "RemoveLinkedPackageLink");
            return isDeleted;
        }

        /// <summary>
        /// Creates a sub-package link with comments and a propagation type cast from its integer
        /// default of 1; unlike the linked-package calls there is no upLink flag.
        /// </summary>
        public bool CreateSubPackageLink(string fromPackageId, string toPackageId, string comments = "", int propagationType = 1)
        {
            DebugLogger.LogStart("VariantManagementService", "CreateSubPackageLink");
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            bool isCreated = false;
            OperationResult operationResult = repository.CreateSubPackageLink(fromPackageId, toPackageId, comments, (RevPropagationType)propagationType);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                isCreated = (bool)operationResult.Tag;
            }
            else
            {
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToCreateSubPackage, Details = operationResult.ExceptionObject?.Message };
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementService", "CreateSubPackageLink");
            return isCreated;
        }

        /// <summary>
        /// Lists the sub-packages of fromPackageId; isIncludedAs defaults to false and versionId to
        /// an empty string. The direct cast to List&lt;RevVersionPackageLinkInfo&gt; passes a null
        /// Tag through as a null list and throws for any other type.
        /// </summary>
        public List<RevVersionPackageLinkInfo> GetSubPackages(string fromPackageId, bool isIncludedAs = false, string versionId = "") 
        {
            DebugLogger.LogStart("VariantManagementService", "GetSubPackages");
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            List<RevVersionPackageLinkInfo> subpackages = null;
            OperationResult operationResult = repository.GetSubPackages(fromPackageId, isIncludedAs, versionId);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                subpackages = (List<RevVersionPackageLinkInfo>)operationResult.Tag;
            }
            else
            {
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToGetSubPackages, Details = operationResult.ExceptionObject?.Message };
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementService", "GetSubPackages");
            return subpackages;
        }

        /// <summary>
        /// Removes the sub-package link between the two ids; the reply is the repository's bool
        /// Tag, unboxed directly, so a null or non-bool Tag throws.
        /// </summary>
        public bool RemoveSubPackageLink(string fromPackageId, string toPackageId)
        {
            DebugLogger.LogStart("VariantManagementService", "RemoveSubPackageLink");

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            bool isDeleted = false;
            OperationResult operationResult = repository.RemoveSubPackageLink(fromPackageId, toPackageId);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                isDeleted = (bool)operationResult.Tag;
            }
            else
            {
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToRemoveSubPackage, Details = operationResult.ExceptionObject?.Message };
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementService", "RemoveSubPackageLink");
            return isDeleted;
        }

        /// <summary>
        /// Hands sourcePackageId and versionId to the repository's
        /// AddVersionIDInLinkedAndSubPackages in a single call.
        /// </summary>
        public bool AddVersionIDInLinkedAndSubPackages(string sourcePackageId, string versionId)
        {
            DebugLogger.LogStart("VariantManagementService", "AddVersionIDInLinkedAndSubPackages");

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            bool isDeleted = false;
            OperationResult operationResult = repository.AddVersionIDInLinkedAndSubPackages(sourcePackageId, versionId);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                // The returned flag is read but true is returned on every success; failures throw
                // and use the CreateSubPackage code.
                isDeleted = (bool)operationResult.Tag;
            }
            else
            {
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToCreateSubPackage, Details = operationResult.ExceptionObject?.Message };
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementService", "AddVersionIDInLinkedAndSubPackages");
            // Always true once the call above succeeds.
            return true;
        }

        /// <summary>
        /// Removes the variant link between two packages and reports FailedToRemovePackageVariant
        /// on failure; the reply is the repository's bool Tag, unboxed directly.
        /// </summary>
        public bool RemovePackageVariantLink(string fromPackageId, string toPackageId)
        {
            DebugLogger.LogStart("VariantManagementService", "RemovePackageVariantLink");
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            bool isDeleted = false;
            OperationResult operationResult = repository.RemovePackageVariantLink(fromPackageId, toPackageId);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                isDeleted = (bool)operationResult.Tag;
            }
            else
            {
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToRemovePackageVariant, Details = operationResult.ExceptionObject?.Message };
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementService", "RemovePackageVariantLink");
            return isDeleted;
        }

        /// <summary>
        /// Switches to the variant targetWorkItemId for the sections in the body's DTO array. Both
        /// catch blocks log the error and write LogEnd before rethrowing, so an exception of either
        /// kind still reaches the caller with a complete log entry.
        /// </summary>
        public SmartDocsResult SwitchVariant([System.Web.Http.FromBody]VersionPackageSmartDocsDTO[] vpSmDto, int targetWorkItemId)
        {
            DebugLogger.LogStart("VariantManagementService", "SwitchVariant");
            SmartDocsResult smartDocsResult = null;
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
                VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
                // A failed result does not throw; null is returned.
                OperationResult operationResult = repository.SwitchVariant(vpSmDto, targetWorkItemId);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    smartDocsResult = operationResult.Tag as SmartDocsResult;
                }
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementService", "SwitchVariant");
                // "throw ex" resets the stack trace to this frame, so the trace logged on the line
                // above is the one that still shows where the error began.
                throw ex;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementService", "SwitchVariant");
                throw ex;
            }
            DebugLogger.LogEnd("VariantManagementService", "SwitchVariant");
            return smartDocsResult;
        }

        /// <summary>
        /// Passes the body's collection to the repository's CreateReplaceVariant in three stages:
        /// compare the connected and target project ids, build a target persistence server when
        /// they differ and the token has a live session, then call the repository with that server
        /// or null. Exceptions are logged and rethrown.
        /// </summary>
        public List<SmartDocsResult> CreateReplaceVariant([System.Web.Http.FromBody]CreateReplaceVariantInfoCollection createReplaceVariantInfoCollection)
        {
            DebugLogger.LogStart("VariantManagementService", "CreateReplaceVariant");
            List<SmartDocsResult> smartDocsResult = null;
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
                // Starts as Failure so that if nothing below sets it, the result is treated as not
                // successful.
                OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
                //Checking if we are importing from different project 
                IPersistenceServer targetPersistanceServer = null;
                
                string connectedguid = CommonUtility.GetMongoCompatibleId(persistenceServer.ConnectedProjectId(string.Empty));
                // The target guid is normalised with GetMongoCompatibleId before the comparison,
                // because the connected project id is compared in that form; the raw
                // TargetProjectGuid is still what goes into the project URI.
                string targetguid = CommonUtility.GetMongoCompatibleId(createReplaceVariantInfoCollection.TargetProjectGuid.ToString()); 

                
                // The header is used as received, without the URL-decoding GetHierarchicalFields
                // applies, for the session check, the credentials lookup and the new server.
                var tokenheader = HttpContext.Current.Request.Headers["tokenkey"];
                Dictionary<string, object> credentials = new Dictionary<string, object>();
                OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                
                // This repository is built over the connected server only, without the work item
                // mapping or detail mode the package endpoints pass.
                VariantManagementRepository repository = new VariantManagementRepository(persistenceServer);
                
                // A second persistence server is built only when the target project differs from
                // the connected one and the token has a live session; otherwise
                // targetPersistanceServer stays null and the repository works on the connected
                // project alone.
                if (!connectedguid.Equals(targetguid) && tokenManager.IsSessionExists(tokenheader))
                {
                    string serverUrl = string.Empty;
                    
                    //Get Session
                    WorkSpaceSession session = tokenManager.GetSession(tokenheader);

                    //Get Credendtials
                    credentials = BALCommon.GetCredentials(session.User);

                    //Update Server Settings with the new project details
                    IDictionary<string, object> serversettings = new Dictionary<string, object>();
                    // The settings dictionary is the connected server's own Settings object cast,
                    // not a new copy, so the assignments below write into that object; the empty
                    // Dictionary created just above is discarded.
                    serversettings = (IDictionary<string, object>)persistenceServer.ServerSettings.Settings;
                    //Update server settings with required values: {serverUrl}/{projectguid}, teamfoldername, $/{projectname}
                    var lastIndexPosition = serversettings["SetProjectUri"].ToString().LastIndexOf('/');
                    // With SetProjectUri "a/b/old" the last '/' is at index 3, serverUrl becomes
                    // "a/b" and the next line writes "a/b/" plus the target guid. A value without
                    // any '/' makes LastIndexOf return -1 and Substring throw, which the outer
                    // catch logs and rethrows.
                    serverUrl = serversettings["SetProjectUri"].ToString().Substring(0, lastIndexPosition);
                    serversettings["SetProjectUri"] = serverUrl + "/" + createReplaceVariantInfoCollection.TargetProjectGuid.ToString();
                    // The root folder becomes "$/" plus the project name, e.g. "$/Alpha" for a
                    // target named Alpha, while SetProjectName takes the name as given.
                    serversettings["ScRootFolder"] = "$/" + createReplaceVariantInfoCollection.TargetProjectName;
                    serversettings["SetProjectName"] = createReplaceVariantInfoCollection.TargetProjectName;
                    // The team folder and team guid are cleared, so the settings handed on carry
                    // no team of the connected project.
                    serversettings["connectedteamfolder"] = "";
                    serversettings["connectedteamguid"] = Guid.Empty;

                    //Get Persistence Server
                    var createdPersistanceServerOperationResult = BALCommon.CreatePersistanceServer(serversettings, credentials, tokenheader);
                    // If creating the target server fails, no error is raised here; null is
                    // returned without calling the repository.
                    if (createdPersistanceServerOperationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // An as-cast: a Tag that is not an IPersistenceServer leaves the target
                        // null, so the repository then runs as it does in the same-project case.
                        targetPersistanceServer = createdPersistanceServerOperationResult.Tag as IPersistenceServer;
                    }
                    else
                    {
                        DebugLogger.LogInfo("Target Persistance Server could not be created.");
                        DebugLogger.LogEnd("VariantManagementService", "CreateReplaceVariant");
                        // This early return sits inside the try block, so LogEnd is written here
                        // and the one after the try is not reached on this path.
                        return smartDocsResult;
                    }
                }

                // targetPersistanceServer is null unless a target server was built above.
                operationResult = repository.CreateReplaceVariant(createReplaceVariantInfoCollection, targetPersistanceServer);

                // A failed repository result does not throw; the method returns null to the
                // caller.
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // The Tag is read as a List<SmartDocsResult>; any other type gives a null
                    // reply.
                    smartDocsResult = operationResult.Tag as List<SmartDocsResult>;
                }
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementService", "CreateReplaceVariant");
                throw ex;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementService", "CreateReplaceVariant");
                throw ex;
            }
            DebugLogger.LogEnd("VariantManagementService", "CreateReplaceVariant");
            return smartDocsResult;
        }

        public RevLinksDTO GetLinkedWorkItemsInPackage([System.Web.Http.FromBody] SmartDocsSection contextSmartDocsSection)
        {
            DebugLogger.LogStart("VariantManagementService", "GetLinkedWorkItemsInPackage");

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            RevLinksDTO linksDTO;
            OperationResult operationResult = repository.GetLinkedWorkItemsInPackage(contextSmartDocsSection);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                linksDTO = operationResult.Tag as RevLinksDTO;
            }
            else
            {
                // Failures here report the AddNewWorkItem code.
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToAddNewWorkItem, Details = operationResult.ExceptionObject?.Message };
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementService", "GetLinkedWorkItemsInPackage");
            return linksDTO;
        }
        
         public SmartDocsSectionCollection RefreshPackageModel([System.Web.Http.FromBody]RefreshPackageModelDTO refreshPackageModelDTO)
        {
            DebugLogger.LogStart("VariantManagementService", "RefreshPackageModel");

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
            VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
            SmartDocsSectionCollection result;
            OperationResult operationResult = repository.RefreshPackageModel(refreshPackageModelDTO.ContextSmartDocsSections, refreshPackageModelDTO.Columns);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                result = (SmartDocsSectionCollection)operationResult.Tag;
            }
            else
            {
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)SmartDocsExceptionCodes.FailedToRefreshModel, Details = operationResult.ExceptionObject?.Message };
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("VariantManagementService", "RefreshPackageModel");
            return result;
        }

        /// <summary>
        /// Builds variants through the repository's CreateVariant, first setting up a target
        /// persistence server when the body's project differs from the connected one, in the same
        /// way as CreateReplaceVariant. Unlike that method, it null-checks operationResult before
        /// reading its status, and it replies with a VariantCollection that starts empty.
        /// </summary>
        public torneTo.Web.Common.Entities.Variant_Management.VariantCollection CreateNewVariant([System.Web.Http.FromBody]CreateVariantInfoCollection createVariantInfo,
                                                                                                        bool onErrorRollBack = true)
        {
            DebugLogger.LogStart("VariantManagementService", "CreateNewVariant");
            VariantCollection variantCollection = new VariantCollection();
            try
            {
                OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();

                //Checking if we are importing from different project 
                IPersistenceServer targetPersistanceServer = null;
                
                string connectedguid = CommonUtility.GetMongoCompatibleId(persistenceServer.ConnectedProjectId(string.Empty));
                string targetguid = CommonUtility.GetMongoCompatibleId(createVariantInfo.TargetProjectGuid.ToString()); 

                
                var tokenheader = HttpContext.Current.Request.Headers["tokenkey"];
                Dictionary<string, object> credentials = new Dictionary<string, object>();
                OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                
                VariantManagementRepository repository = new VariantManagementRepository(persistenceServer);
                
                // The target server is built only for a different project with a live session;
                // otherwise null is passed and the variant is created in the connected project.
                if (!connectedguid.Equals(targetguid) && tokenManager.IsSessionExists(tokenheader))
                {
                    string serverUrl = string.Empty;
                    
                    //Get Session
                    WorkSpaceSession session = tokenManager.GetSession(tokenheader);

                    //Get Credendtials
                    credentials = BALCommon.GetCredentials(session.User);

                    //Update Server Settings with the new project details
                    IDictionary<string, object> serversettings = new Dictionary<string, object>();
                    // The settings dictionary is the connected server's own Settings object cast,
                    // not a copy, so these writes change that object.
                    serversettings = (IDictionary<string, object>)persistenceServer.ServerSettings.Settings;
                    //Update server settings with required values: {serverUrl}/{projectguid}, teamfoldername, $/{projectname}
                    var lastIndexPosition = serversettings["SetProjectUri"].ToString().LastIndexOf('/');
                    // Same rewrite as in CreateReplaceVariant: everything before the last '/' of
                    // SetProjectUri is kept and the target guid replaces the final segment.
                    serverUrl = serversettings["SetProjectUri"].ToString().Substring(0, lastIndexPosition);
                    serversettings["SetProjectUri"] = serverUrl + "/" + createVariantInfo.TargetProjectGuid.ToString();
                    serversettings["ScRootFolder"] = "$/" + createVariantInfo.TargetProjectName;
                    serversettings["SetProjectName"] = createVariantInfo.TargetProjectName;
                    serversettings["connectedteamfolder"] = "";
                    serversettings["connectedteamguid"] = Guid.Empty;

                    //Get Persistence Server
                    var createdPersistanceServerOperationResult = BALCommon.CreatePersistanceServer(serversettings, credentials, tokenheader);
                    // A failure to create the target server is silent; CreateVariant still runs
                    // with a null target server.
                    if (createdPersistanceServerOperationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        targetPersistanceServer = createdPersistanceServerOperationResult.Tag as IPersistenceServer;
                    }
                }
              
                // onErrorRollBack is passed through unchanged; its default is true.
                operationResult = repository.CreateVariant(createVariantInfo, onErrorRollBack, targetPersistanceServer);
              
                // A null or failed result leaves the empty collection created at the start as the
                // reply, so callers cannot tell failure from an empty result.
                if (operationResult != null && operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // The as-cast replaces the empty default, so a success whose Tag is not a
                    // VariantCollection replies with null rather than an empty collection.
                    variantCollection = operationResult.Tag as VariantCollection;
                    // This wraps the result but the value is never read before the method returns.
                    operationResult = new OperationResult(OperationStatusTypes.Success, operationResult);
                }
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementService", "CreateNewVariant");
                throw ex;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementService", "CreateNewVariant");
                throw ex;
            }
            DebugLogger.LogEnd("VariantManagementService", "CreateNewVariant");
            return variantCollection;
        }

        /// <summary>
        /// Fetches the variants of sourceWorkItemId. The persistence server is obtained before the
        /// try block, so an exception there escapes without the LogError and LogEnd the catch
        /// blocks write. A failed result leaves the empty collection; a success whose Tag is not a
        /// VariantCollection gives null.
        /// </summary>
        public torneTo.Web.Common.Entities.Variant_Management.VariantCollection GetVariant(int sourceWorkItemId) 
        {
            DebugLogger.LogStart("VariantManagementService", "GetVariant");
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            VariantCollection variantCollection = new VariantCollection();
            try
            {
                VariantManagementRepository repository = new VariantManagementRepository(persistenceServer);
                OperationResult operationResult = repository.GetVariant(sourceWorkItemId);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    variantCollection = operationResult.Tag as VariantCollection;
                }
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementService", "GetVariant");
                throw ex;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementService", "GetVariant");
                throw ex;
            }
            DebugLogger.LogEnd("VariantManagementService", "GetVariant");
            return variantCollection;
        }

        /// <summary>
        /// Deletes the variant variantWorkItemId at the given fetch level and replies true only
        /// when the repository reports Success; its Tag is not read, and a failed result gives
        /// false rather than a fault.
        /// </summary>
        public bool DeleteVariant(int variantWorkItemId, VariantFetchLevel variantFetchLevel)
        {
            DebugLogger.LogStart("VariantManagementService", "DeleteVariant");
            bool returnType = false;
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                VariantManagementRepository repository = new VariantManagementRepository(persistenceServer);
                OperationResult operationResult = repository.DeleteVariant(variantWorkItemId,variantFetchLevel);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    returnType = true;
                }
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementService", "DeleteVariant");
                throw ex;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementService", "DeleteVariant");
                throw ex;
            }
            DebugLogger.LogEnd("VariantManagementService", "DeleteVariant");
            return returnType;
        }

        /// <summary>
        /// Passes the body unchanged to the repository's CreateExistingVariant; the reply follows
        /// the same rules as GetVariant, with an empty collection for a failed result and null for
        /// a Tag of another type.
        /// </summary>
        public torneTo.Web.Common.Entities.Variant_Management.VariantCollection CreateExistingVariant([System.Web.Http.FromBody]CreateExistingVariantInfo createExistingVariantInfo)
        {
            DebugLogger.LogStart("VariantManagementService", "CreateExistingVariant");
            VariantCollection variantCollection = new VariantCollection();
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                VariantManagementRepository repository = new VariantManagementRepository(persistenceServer);
                OperationResult operationResult = repository.CreateExistingVariant(createExistingVariantInfo);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    variantCollection = operationResult.Tag as VariantCollection;
                }
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementService", "CreateExistingVariant");
                throw ex;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementService", "CreateExistingVariant");
                throw ex;
            }
            DebugLogger.LogEnd("VariantManagementService", "CreateExistingVariant");
            return variantCollection;
        }

        /// <summary>
        /// Replies true when the repository's IsVariantExists call reports Success for the given
        /// ids and fetch level; the Tag is not read, so the flag reflects only the call's status.
        /// </summary>
        public bool IsVariantExists(List<int> workItemIds, VariantFetchLevel variantFetchLevel)
        {
            DebugLogger.LogStart("VariantManagementService", "IsVariantExists");
            bool returnType = false;
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                VariantManagementRepository repository = new VariantManagementRepository(persistenceServer);
                // An empty list returns false without calling the repository; a null list throws,
                // is caught below and also returns false.
                if (workItemIds.Count > 0)
                {
                    OperationResult operationResult = repository.IsVariantExists(workItemIds, variantFetchLevel);
                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        returnType = true;
                    }
                }
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementService", "IsVariantExists");
                throw ex;
            }
            catch (Exception ex)
            {
                // Unlike the WebFault branch, other errors are logged and swallowed, so the caller
                // sees false.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VariantManagementService", "IsVariantExists");
            return returnType;
        }
        /// <summary>
        /// Passes workItemId, commentText and isLive (default false) to the repository's
        /// UpdateLinkComment; true means Success, and a failed result gives false without a fault.
        /// </summary>
        public bool UpdateVariantLinkComment(int workItemId, string commentText, bool isLive = false)
        {
            DebugLogger.LogStart("VariantManagementService", "UpdateVariantLinkComment");
            bool returnType = false;
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                VariantManagementRepository repository = new VariantManagementRepository(persistenceServer);
                
                OperationResult operationResult = repository.UpdateLinkComment(workItemId, commentText, isLive);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    returnType = true;
                }

            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementService", "UpdateVariantLinkComment");
                throw ex;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementService", "UpdateVariantLinkComment");
                throw ex;
            }
            DebugLogger.LogEnd("VariantManagementService", "UpdateVariantLinkComment");
            return returnType;
        }

        /// <summary>
        /// Calls the repository's CreateReuseVariant and keeps any VariantCollection it yields in a
        /// local; a WebFault from the call is logged and rethrown, while any other exception is
        /// logged and swallowed.
        /// </summary>
        public RevVersionPackage CreateReuseVariant([System.Web.Http.FromBody]CreateReplaceVariantInfoCollection createReplaceVariantInfoCollection)
        {
            DebugLogger.LogStart("VariantManagementService", "CreateReuseVariant");
            VariantCollection variantCollection = new VariantCollection();
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                SmartDocsSectionCollection sectionCollection = null;
                CreateVariantInfoCollection createVariantInfoCollection = null;
                VariantManagementRepository repository = new VariantManagementRepository(persistenceServer);
                // Both inputs are null here and the request body is not passed on.
                OperationResult operationResult = repository.CreateReuseVariant(sectionCollection, createVariantInfoCollection);

                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    variantCollection = operationResult.Tag as VariantCollection;
                }
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementService", "CreateReuseVariant");
                throw ex;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VariantManagementService", "CreateReuseVariant");
            // Always returns null, whatever the repository produced.
            return null;
        }

        /// <summary>
        /// Reads the repository's Dictionary&lt;int, string&gt; for the body's work item ids. A
        /// null list throws at Count, which the general catch swallows, so it also replies null; a
        /// Tag of another type fails the direct cast and ends the same way.
        /// </summary>
        public Dictionary<int, string> GetWorkItemVariantGroups([System.Web.Http.FromBody]List<int> workItemIds)
        {
            DebugLogger.LogStart("VariantManagementService", "GetWorkItemVariantGroups");
            Dictionary<int, string> returnValue = null;
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                VariantManagementRepository repository = new VariantManagementRepository(persistenceServer);
                // An empty list returns null without a repository call.
                if (workItemIds.Count > 0)
                {
                    OperationResult operationResult = repository.GetWorkItemVariantGroups(workItemIds);

                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        returnValue = (Dictionary<int, string>)operationResult.Tag;
                    }
                }
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementService", "GetWorkItemVariantGroups");
                throw ex;
            }
            catch (Exception ex)
            {
                // Errors other than WebFault are swallowed and null is returned.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VariantManagementService", "GetWorkItemVariantGroups");
            return returnValue;
        }

        /// <summary>
        /// Returns the repository's List&lt;Variant&gt; for workItemId. A failed result gives null,
        /// a null Tag passes through the cast as null, and a Tag of another type throws an
        /// InvalidCastException that the general catch turns into a null reply.
        /// </summary>
        public List<Variant> GetWorkItemVariantsOfSameGroup(int workItemId)
        {
            DebugLogger.LogStart("VariantManagementService", "GetWorkItemVariantsOfSameGroup");
            List<Variant> returnValue = null;
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                VariantManagementRepository repository = new VariantManagementRepository(persistenceServer);
                
                OperationResult operationResult = repository.GetWorkItemVariantsOfSameGroup(workItemId);

                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    returnValue = (List<Variant>)operationResult.Tag;
                }
                
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementService", "GetWorkItemVariantsOfSameGroup");
                throw ex;
            }
            catch (Exception ex)
            {
                // Errors other than WebFault are swallowed and null is returned.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VariantManagementService", "GetWorkItemVariantsOfSameGroup");
            return returnValue;
        }

        /// <summary>
        /// Generates a document through the repository and, when IsSaveInDMS is set, uploads the
        /// generated file. A value is returned whatever fails: if generation throws, the initial
        /// result with Success false; if the upload throws, the generated result with its own
        /// fields unchanged.
        /// </summary>
        public ExportFileResult GenerateDocument(SmartDocExportFileInfo smartDocExportFileInfo, string displayPropertiesKey, float tzOffset = 0.0f)
        {
             DebugLogger.LogStart("VariantManagementService", "GenerateDocument");

             ExportFileResult returnValue = new ExportFileResult(){Success = false};

             string strUploadResponse = string.Empty;

            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();

                VariantManagementRepository repository = new VariantManagementRepository(persistenceServer);
                // The second argument is null; the result replaces the initial Success-false
                // object, so from here on a failure returns the generated result.
                returnValue = repository.GenerateDocument(smartDocExportFileInfo,null,tzOffset);

                // Upload runs only when the caller asked to save in the document store; the token
                // stays an empty string unless a session with a user is found.
                if (smartDocExportFileInfo.IsSaveInDMS)
                {
                    var tokenheader = HttpContext.Current.Request.Headers["tokenkey"];
                    CommonRepository commonRepo = new CommonRepository(persistenceServer);

                    // Three checks must pass before a token is sent: OAuthClient.IsAuthorize on
                    // the raw header, a live session for it, and a non-null session user.
                    if (OAuthClient.IsAuthorize(tokenheader))
                    {
     
                      OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                      if (tokenManager.IsSessionExists(tokenheader))
                      {
                          WorkSpaceSession session = tokenManager.GetSession(tokenheader);
                          if (session.User != null)
                          {
                              DebugLogger.LogInfo(
                                  String.Format("Session.User.Name:{0}", session.User.Login));
                              // The user's OAuth access token is what the upload receives as its
                              // first argument.
                              strUploadResponse = session.User.OAuthAccessToken;
                          }
                          else
                          {
                              DebugLogger.LogDebug("session is null");
                          }
                      }
                   }
                    // The file name is DocName plus "." plus the DocType enum name, e.g. "Spec"
                    // and Docx give "Spec.Docx".
                    DocumentManagementResponse response = commonRepo.UploadDMSFile(strUploadResponse,returnValue.FilesPath.LocalPath,smartDocExportFileInfo.RepoFolderPath,
                        smartDocExportFileInfo.DocName + "." + smartDocExportFileInfo.DocType.ToString(), smartDocExportFileInfo.IsOverWrite);

                   // The upload response's message and code overwrite the generation result's
                   // values. FilesPath is dereferenced for the upload, so a null FilesPath throws
                   // there and the catch returns the generated result without these fields.
                   returnValue.Message = response.message;
                   // Success is the inverse of the response's error flag.
                   returnValue.Success = !response.isError;
                   returnValue.Code = response.code;
                }
               


                DebugLogger.LogEnd("VariantManagementService", "GenerateDocument");
                return returnValue;
            }
             catch(Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementService", "GenerateDocument");
                return returnValue;
             }

            
        }

        /// <summary>
        /// Resolves work item types for type through BALCommon, passing the raw token header; it
        /// writes no log entries and is also what the repository event handler below calls.
        /// </summary>
        public string GetWorkItemTypes(string type)
        {
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            var tokenheader = HttpContext.Current.Request.Headers["tokenkey"];
            return BALCommon.GetWorkItemForType(type, persistenceServer, tokenheader);
                   
        }

        /// <summary>
        /// Matches the repository's OnGetWorkItemType event and forwards to GetWorkItemTypes; since
        /// that reads HttpContext.Current, the event must be raised while a request context is
        /// current.
        /// </summary>
        private string Repository_OnGetWorkItemType(string type)
        {
            return GetWorkItemTypes(type);
        }

        /// <summary>
        /// Builds a SmartDocsRepository for fileType and wires its work-item-type event to this
        /// service before handing it out.
        /// </summary>
        private SmartDocsRepository SmartDocsRepositoryFactory(IPersistenceServer persistenceServer, string fileType)
        {
            SmartDocsRepository SmartDocRepository = new SmartDocsRepository(persistenceServer, fileType);
            // The handler is attached so the repository can resolve work item types through this
            // service with the request's token.
            SmartDocRepository.OnGetWorkItemType += Repository_OnGetWorkItemType;
            return SmartDocRepository;
        }

        /// <summary>
        /// Produces the SmartDocs report for a file, optionally for an opened version. Any
        /// exception is logged and the empty SmartDocsReport is returned, while a null from the
        /// repository passes on as null. Log entries use the name getSmartDocsReport.
        /// </summary>
        public SmartDocsReport GetSmartReport(string smartDocsfile, bool isVersionOpened, string openedversionId)
        {
            DebugLogger.LogStart("VariantManagementService", "getSmartDocsReport");
            SmartDocsReport returnValue = new SmartDocsReport();
            try
            {
                // A null file name returns an empty report without touching the server.
                if (smartDocsfile != null)
                {
                    IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                    // This repository is created, which attaches the type handler, but the report
                    // itself comes from the variant repository.
                    SmartDocsRepository repository = SmartDocsRepositoryFactory(persistenceServer, FileType.SmartDocs.ToString());
                    IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
                    VariantManagementRepository RevVerRepository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);
                    
                    // The report comes straight from the repository, replacing the empty default.
                    returnValue = RevVerRepository.GetSmartDocsReport(smartDocsfile, isVersionOpened, openedversionId);

                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VariantManagementService", "getSmartDocsReport");
            return returnValue;
        }

         /// <summary>
         /// Builds a report data source through the repository's GenerateHMSmartReportDatasource
         /// after two guards: no server, or missing or empty id and item lists, each log a line and
         /// reply with the empty ExportFileResult created at the start.
         /// </summary>
         public ExportFileResult GetHMSmartReportDatasource(SmartReportParamCollection workItemInfos , float tzoffset)
        {
            DebugLogger.LogStart("VariantManagementService", "GetHMSmartReportDatasource");
            string strUploadResponse = string.Empty;
            ExportFileResult returnValue = new ExportFileResult();
            try
            {
                // BALCommon.LogRequestInfo runs first, before any server lookup, so every request
                // to this endpoint is logged even if it fails later.
                BALCommon.LogRequestInfo();

                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                IList<string> workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
                VariantManagementRepository repository = new VariantManagementRepository(persistenceServer, workItemMapping, RevWIFieldsDetailMode.Complete);

                // The repository is built before this null check, so its constructor receives the
                // null server first.
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else if (workItemInfos == null || workItemInfos.AllWorkItemIDs == null || workItemInfos.AllWorkItemIDs.Count == 0 || workItemInfos.WorkItemList == null || workItemInfos.WorkItemList.Count == 0)
                {
                    // For example, AllWorkItemIDs holding three ids with an empty WorkItemList
                    // lands here, and the reply is the empty result.
                    DebugLogger.LogDebug("No workitem info.");
                }
                else
                {
                    DebugLogger.LogDebug("work item info count: " + workItemInfos.AllWorkItemIDs.Count);
                    // The repository runs only when both lists are non-empty, and it receives the
                    // same server it was built with.
                    returnValue = repository.GenerateHMSmartReportDatasource(persistenceServer, workItemInfos, tzoffset);
                }
            }
            catch (System.ServiceModel.Web.WebFaultException<torneTo.Web.Common.ExceptionDetails> ex)
            {
                // Faults pass through unlogged; other errors are logged and an empty result is
                // returned.
                throw ex;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VariantManagementService", "GetHMSmartReportDatasource");
            return returnValue;
        }
        
    }
}
