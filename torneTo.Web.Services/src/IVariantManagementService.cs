/*
 * Declares the WCF web contract for version packages and work-item variants. Operations under
 * versionManagement create, lock and link packages through linked, sub and variant links, and add,
 * remove, re-type or version work items inside a package, many of them returning a
 * SmartDocsResult; operations under VariantManagement create, query and delete variants of single
 * work items. Each operation reads its named query values through the UriTemplate, and the
 * parameter left out of the template is read from the request body, so each POST carries at most
 * one body value unless its body style is wrapped.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Entities.Variant_Management;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web.Http;

namespace torneTo.Web.Services
{
    [ServiceContract]
    public interface IVariantManagementService
    {
        /// <summary>
        /// This is the only operation here with BodyStyle Wrapped, so the JSON body must be an
        /// object with a createVersionPackageInfo member holding the package info, not the info
        /// itself; the five strings come from the query string, and one left out binds as null.
        /// </summary>
        [OperationContract(Name = "createRevVersionPackage")]
        [WebInvoke(UriTemplate = "versionManagement/createRevVersionPackage?packageName={packageName}&folder={folder}&template={template}&description={description}&tags={tags}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
        RevVersionPackage CreateRevVersionPackage(string packageName, string folder, string template, string description, string tags, [FromBodyAttribute]CreateVersionPackageInfo createVersionPackageInfo);

        /// <summary>
        /// columns is not in the UriTemplate, so it is read from the request body as a JSON string.
        /// The -1 paging defaults hold only for C# callers; over HTTP a left-out pagingStartIndex
        /// or pagingNumberOfItems binds as 0.
        /// </summary>
        [OperationContract(Name = "getSmartDocsOnRevVersionPackage")]
        [WebInvoke(UriTemplate = "versionManagement/getSmartDocsOnRevVersionPackage?filePath={filePath}&pagingUniqueId={pagingUniqueId}&pagingStartIndex={pagingStartIndex}&pagingNumberOfItems={pagingNumberOfItems}&tzOffset={tzOffset}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SmartDocsResult GetSmartDocsOnRevVersionPackage(string filePath, string columns, string pagingUniqueId = null, int pagingStartIndex = -1, int pagingNumberOfItems = -1, float tzOffset = 0);

        /// <summary>
        /// sourcePackageId is the one parameter missing from the UriTemplate and so comes from the
        /// body as a JSON string. As with link creation, a left-out propagationType binds as 0, not
        /// 1, and left-out strings bind as null rather than empty, so callers send the values they
        /// rely on.
        /// </summary>
        [OperationContract(Name = "createPackageVariant")]
        [WebInvoke(UriTemplate = "versionManagement/createPackageVariant?packageName={packageName}&folder={folder}&description={description}&template={template}&tags={tags}&comments={comments}&propagationType={propagationType}&linkSubPackageType={linkSubPackageType}&prefix={prefix}&postfix={postfix}&projectGuid={projectGuid}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ScFileItem CreatePackageVariant(string sourcePackageId, string packageName, string folder, string template, string description = "", string tags = "", string comments = null, int propagationType = 1, int linkSubPackageType = 0, string prefix = "", string postfix = "", string projectGuid = "");

        /// <summary>
        /// A GET, so fromPackageId can only come from the query string; RequestFormat has nothing
        /// to act on without a body.
        /// </summary>
        [OperationContract(Name = "getVariantPackages")]
        [WebInvoke(UriTemplate = "versionManagement/getVariantPackages?fromPackageId={fromPackageId}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        RevVersionPackageLinkInfoDual GetVariantPackages(string fromPackageId);

        /// <summary>
        /// The DTO is the body; workItemType and workItemTitle come from the query, so a title with
        /// reserved characters has to be URL-encoded by the caller.
        /// </summary>
        [OperationContract(Name = "addNewWorkItem")]    
        [WebInvoke(UriTemplate = "versionManagement/addNewWorkItem?workItemType={workItemType}&workItemTitle={workItemTitle}&tzOffset={tzOffset}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SmartDocsResult AddNewWorkItem([FromBodyAttribute]VersionPackageSmartDocsDTO addNewWorkItemDto, string workItemType, string workItemTitle = null, float tzOffset = 0);

        /// <summary>
        /// Only tzOffset rides in the query, with no C# default; all other input is inside the body
        /// DTO.
        /// </summary>
        [OperationContract(Name = "addExistingWorkItem")]
        [WebInvoke(UriTemplate = "versionManagement/addExistingWorkItem?tzOffset={tzOffset}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SmartDocsResult AddExistingWorkItem([FromBodyAttribute]AddExistingWorkItemDTO addExistingWorkItemDto, float tzOffset);

        /// <summary>
        /// Takes an array of DTOs in one call and answers with a list of booleans rather than a
        /// document; BreakWorkItemLink below has the same shape.
        /// </summary>
        [OperationContract(Name = "removeWorkItem")]
        [WebInvoke(UriTemplate = "versionManagement/removeWorkItem", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<bool> RemoveWorkItem([FromBodyAttribute]VersionPackageSmartDocsDTO[] vpSmDto);

        [OperationContract(Name = "breakWorkItemLink")]
        [WebInvoke(UriTemplate = "versionManagement/breakWorkItemLink", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<bool> BreakWorkItemLink([FromBodyAttribute]VersionPackageSmartDocsDTO[] vpSmDto);

        /// <summary>
        /// Lock and unlock take only the package id from the query and return a bool; the POST
        /// carries no body.
        /// </summary>
        [OperationContract(Name = "lockVersionPackage")]
        [WebInvoke(UriTemplate = "versionManagement/lockVersionPackage?versionPackageId={versionPackageId}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool LockVersionPackage(string versionPackageId);

        [OperationContract(Name = "unLockVersionPackage")]
        [WebInvoke(UriTemplate = "versionManagement/unLockVersionPackage?versionPackageId={versionPackageId}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool UnLockVersionPackage(string versionPackageId);

        /// <summary>
        /// Sets no request or response format, so the endpoint default applies. asOfDate is parsed
        /// from its query value as a DateTime; a left-out revId binds as 0 rather than -1, while a
        /// left-out asOfDate gives default(DateTime), the same as declared.
        /// </summary>
        [OperationContract(Name = "updateChangeWorkItemType")]
        [WebInvoke(UriTemplate = "versionManagement/updateChangeWorkItemType?revId={revId}&asOfDate={asOfDate}&isLive={isLive}&tzOffset={tzOffset}", Method = "POST")]
        List<SmartDocsResult> UpdateChangeWorkItemType([FromBodyAttribute]List<VersionPackageSmartDocsDTO> vpSmDto, int revId = -1, DateTime asOfDate = default(DateTime), bool isLive = false, float tzOffset = 0);

        /// <summary>
        /// updateId and revId both declare -1, but a left-out query value binds as 0, so callers
        /// relying on -1 send it.
        /// </summary>
        [OperationContract(Name = "setWorkItemVersion")]
        [WebInvoke(UriTemplate = "versionManagement/setWorkItemVersion?updateId={updateId}&revId={revId}&isLive={isLive}&tzOffset={tzOffset}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SmartDocsResult SetWorkItemVersion([FromBodyAttribute]VersionPackageSmartDocsDTO vpSmDto, int updateId = -1, int revId = -1, bool isLive = false, float tzOffset = 0);

        [OperationContract(Name = "lockHierarchy")]
        [WebInvoke(UriTemplate = "versionManagement/lockHierarchy?tzOffset={tzOffset}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SmartDocsResult LockHierarchy([FromBodyAttribute]VersionPackageSmartDocsDTO vpSmDto, float tzOffset = 0);

        /// <summary>
        /// upLink is meant as true and propagationType as 1 by default, but a query value left out
        /// binds as false and 0, so callers send both.
        /// </summary>
        [OperationContract(Name = "createLinkedPackageLink")]
        [WebInvoke(UriTemplate = "versionManagement/createLinkedPackageLink?fromPackageId={fromPackageId}&toPackageId={toPackageId}&comments={comments}&upLink={upLink}&propagationType={propagationType}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool CreateLinkedPackageLink(string fromPackageId, string toPackageId, string comments = "", bool upLink = true, int propagationType = 1);

        /// <summary>
        /// linkType arrives as a raw string from the query with no enum conversion at this layer;
        /// the C# defaults for comments and propagationType again apply only to direct callers.
        /// </summary>
        [OperationContract(Name = "updateLinkedPackageLink")]
        [WebInvoke(UriTemplate = "versionManagement/updateLinkedPackageLink?fromPackageId={fromPackageId}&toPackageId={toPackageId}&linkType={linkType}&comments={comments}&propagationType={propagationType}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool UpdateLinkedPackageLink(string fromPackageId, string toPackageId, string linkType, string comments = "", int propagationType = 1);

        /// <summary>
        /// A left-out versionId binds as null, not the empty string declared here.
        /// </summary>
        [OperationContract(Name = "getLinkedPackages")]
        [WebInvoke(UriTemplate = "versionManagement/getLinkedPackages?fromPackageId={fromPackageId}&versionId={versionId}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        RevVersionPackageLinkInfoDual GetLinkedPackages(string fromPackageId, string versionId = "");

        /// <summary>
        /// Uses DELETE, so clients must send that verb; upLink is meant as true by default, as on
        /// creation, but one left out binds as false, so callers send it.
        /// </summary>
        [OperationContract(Name = "removeLinkedPackageLink")]
        [WebInvoke(UriTemplate = "versionManagement/removeLinkedPackageLink?fromPackageId={fromPackageId}&toPackageId={toPackageId}&upLink={upLink}", Method = "DELETE", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool RemoveLinkedPackageLink(string fromPackageId, string toPackageId, bool upLink = true);

        [OperationContract(Name = "createSubPackageLink")]
        [WebInvoke(UriTemplate = "versionManagement/createSubPackageLink?fromPackageId={fromPackageId}&toPackageId={toPackageId}&comments={comments}&propagationType={propagationType}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool CreateSubPackageLink(string fromPackageId, string toPackageId, string comments = "", int propagationType = 1);

        /// <summary>
        /// isIncludedAs is parsed from the query as a bool; a left-out value binds as false, which
        /// matches its C# default.
        /// </summary>
        [OperationContract(Name = "getSubPackages")]
        [WebInvoke(UriTemplate = "versionManagement/getSubPackages?fromPackageId={fromPackageId}&isIncludedAs={isIncludedAs}&versionId={versionId}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<RevVersionPackageLinkInfo> GetSubPackages(string fromPackageId, bool isIncludedAs = false, string versionId = "");

        /// <summary>
        /// Uses DELETE, as does RemovePackageVariantLink, so clients must send that verb; both ids
        /// come from the query.
        /// </summary>
        [OperationContract(Name = "removeSubPackageLink")]
        [WebInvoke(UriTemplate = "versionManagement/removeSubPackageLink?fromPackageId={fromPackageId}&toPackageId={toPackageId}", Method = "DELETE", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool RemoveSubPackageLink(string fromPackageId, string toPackageId);

        [OperationContract(Name = "addVersionIDInLinkedAndSubPackages")]
        [WebInvoke(UriTemplate = "versionManagement/addVersionIDInLinkedAndSubPackages?sourcePackageId={sourcePackageId}&versionId={versionId}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool AddVersionIDInLinkedAndSubPackages(string sourcePackageId, string versionId);

        [OperationContract(Name = "removePackageVariantLink")]
        [WebInvoke(UriTemplate = "versionManagement/removePackageVariantLink?fromPackageId={fromPackageId}&toPackageId={toPackageId}", Method = "DELETE", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool RemovePackageVariantLink(string fromPackageId, string toPackageId);

        /// <summary>
        /// The query key is projGuid, bound to the projectGuid parameter through the {projectGuid}
        /// variable, so clients send projGuid rather than projectGuid; the list of work-item types
        /// is the JSON body. ResponseFormat is not set, so the endpoint default applies to the
        /// result.
        /// </summary>
        [OperationContract(Name = "getHierarchicalFields")]
        [WebInvoke(UriTemplate = "versionManagement/getHierarchicalFields?projGuid={projectGuid}", Method = "POST", RequestFormat = WebMessageFormat.Json)]
        List<HierarchyFieldsInfo> GetHierarchicalFields(List<string> workItemTypes, string projectGuid);

        /// <summary>
        /// The body is an array of DTOs and targetWorkItemId is an int from the query; unlike
        /// RemoveWorkItem the answer is one SmartDocsResult, not a list of bools.
        /// </summary>
        [OperationContract(Name = "switchVariant")]
        [WebInvoke(UriTemplate = "versionManagement/switchVariant?targetWorkItemId={targetWorkItemId}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SmartDocsResult SwitchVariant([FromBodyAttribute]VersionPackageSmartDocsDTO[] vpSmDto, int targetWorkItemId);

        /// <summary>
        /// Takes the same body type as CreateReuseVariant under VariantManagement, but returns a
        /// list of SmartDocsResult instead of a RevVersionPackage.
        /// </summary>
        [OperationContract(Name = "createReplaceVariant")]
        [WebInvoke(UriTemplate = "versionManagement/createReplaceVariant", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<SmartDocsResult> CreateReplaceVariant([FromBodyAttribute]CreateReplaceVariantInfoCollection createReplaceVariantInfoCollection);

        [OperationContract(Name = "getLinkedWorkItemsInPackage")]
        [WebInvoke(UriTemplate = "versionManagement/getLinkedWorkItemsInPackage", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        RevLinksDTO GetLinkedWorkItemsInPackage([FromBodyAttribute]SmartDocsSection contextSmartDocsSection);

        [OperationContract(Name = "refreshPackageModel")]
        [WebInvoke(UriTemplate = "versionManagement/refreshPackageModel", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SmartDocsSectionCollection RefreshPackageModel([FromBodyAttribute]RefreshPackageModelDTO refreshPackageModelDTO);

        /// <summary>
        /// From here to GetWorkItemVariantsOfSameGroup the routes start with VariantManagement and
        /// the operations keep their method names, since OperationContract sets no Name.
        /// onErrorRollBack is read from the query; left out, it binds as false.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "VariantManagement/CreateNewVariant?onErrorRollBack={onErrorRollBack}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        VariantCollection CreateNewVariant([FromBodyAttribute]CreateVariantInfoCollection createVariantInfo, bool onErrorRollBack);

        [OperationContract]
        [WebInvoke(UriTemplate = "VariantManagement/GetVariant?sourceWorkItemId={sourceWorkItemId}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        VariantCollection GetVariant(int sourceWorkItemId);

        /// <summary>
        /// The body is a bare JSON number holding the work-item id, and variantFetchLevel is
        /// converted from its query value to the VariantFetchLevel enum.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "VariantManagement/DeleteVariant?variantFetchLevel={variantFetchLevel}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool DeleteVariant([FromBodyAttribute]int variantWorkItemId, VariantFetchLevel variantFetchLevel);

        /// <summary>
        /// The route says CreateVariantWithExisting while the method says CreateExistingVariant, so
        /// clients must use the route.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "VariantManagement/CreateVariantWithExisting", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        VariantCollection CreateExistingVariant([FromBodyAttribute]CreateExistingVariantInfo createVariantWithExistingInfo);

        [OperationContract]
        [WebInvoke(UriTemplate = "VariantManagement/IsVariantExists?variantFetchLevel={variantFetchLevel}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool IsVariantExists([FromBodyAttribute]List<int> workItemIds, VariantFetchLevel variantFetchLevel);

        /// <summary>
        /// commentText is absent from the UriTemplate, so it is read from the body as a JSON
        /// string; workItemId and isLive are query values.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "VariantManagement/UpdateVariantLinkComment?workItemId={workItemId}&isLive={isLive}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool UpdateVariantLinkComment(int workItemId, string commentText, bool isLive);

        [OperationContract]
        [WebInvoke(UriTemplate = "VariantManagement/CreateReuseVariant", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        RevVersionPackage CreateReuseVariant([FromBodyAttribute]CreateReplaceVariantInfoCollection createReplaceVariantInfoCollection);

        /// <summary>
        /// Takes a JSON array of ids in the body and returns a map from each id to a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "VariantManagement/GetWorkItemVariantGroups", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Dictionary<int, string> GetWorkItemVariantGroups([FromBodyAttribute]List<int> workItemIds);

        /// <summary>
        /// A POST with no body: workItemId is the only input and comes from the query.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "VariantManagement/GetWorkItemVariantsOfSameGroup?workItemId={workItemId}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<Variant> GetWorkItemVariantsOfSameGroup(int workItemId);

        /// <summary>
        /// WebInvoke sets no Method, so the operation answers POST; templateName comes from the
        /// body, areaPath and templateGuid from the query, and no format is set.
        /// </summary>
        [OperationContract(Name = "getTemplateFileContent")]
        [WebInvoke(UriTemplate = "versionManagement/getTemplateFileContent?areaPath={areaPath}&templateGuid={templateGuid}")]
        string GetTemplateFileContent(string templateName, string areaPath = null, string templateGuid = null);

        /// <summary>
        /// filePath is read from the body; the query keys are isversionopened and openedversionId,
        /// and a left-out isversionopened binds as false.
        /// </summary>
        [OperationContract(Name = "getSmartReport")]
        [WebInvoke(UriTemplate = "versionManagement/getSmartReport?isversionopened={isVersionOpened}&openedversionId={openedversionId}", Method = "POST")]
        SmartDocsReport GetSmartReport(string filePath, bool isVersionOpened, string openedversionId);

        /// <summary>
        /// Same signature as ITraceabilityService's smart-report operation, here under a
        /// versionManagement route; tzoffset has no C# default.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/versionManagement/GetHMSmartReportDatasource?tzoffset={tzoffset}", Method = "POST")]
        ExportFileResult GetHMSmartReportDatasource(SmartReportParamCollection workItemInfos, [FromUriAttribute]float tzoffset);

        /// <summary>
        /// smartDocExportFileInfo is the body; displayPropertiesKey and tzOffset come from the
        /// query, and no request or response format is set.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/versionManagement/GenerateDocument?displayPropertiesKey={displayPropertiesKey}&tzOffset={tzOffset}", Method = "POST")]
        ExportFileResult GenerateDocument(SmartDocExportFileInfo smartDocExportFileInfo, string displayPropertiesKey, float tzOffset = 0);
    }
}
