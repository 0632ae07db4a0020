using torneTo.BAL;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web.UI;
using System.Web;
using System.Web.Http;

namespace torneTo.Web.Services
{
    /// <summary>
    /// Every operation maps one URI template and HTTP method to one method, so renaming a template
    /// path or query key breaks existing clients even when the C# signature stays the same. Query
    /// variables bind to parameters by name, ignoring case. A parameter that is not in the template
    /// is read from the request body. The [FromBody] and [FromUri] attributes belong to ASP.NET Web
    /// API, and the WCF web binding does not read them.
    /// </summary>
    [ServiceContract]
    public interface IProjectService
    {
        #region WorkItemBasedDataInfo


        /// <summary>
        /// This is a GET with no parameters, so it has no body and the JSON request format has
        /// nothing to apply to. Only the response format takes effect.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/ProjectBased/GetWIQueryDataInfo", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProjectBasedDataInfo GetWIQueryBasedDataInfo();

        #endregion

        #region ProjectInfo
        /// <summary>
        /// projectGuid arrives as a raw string and is not parsed as a Guid at this layer. Any text,
        /// including an empty value, reaches the implementation unchanged.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetSecondaryProjectDataInfo?projectGuid={projectGuid}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProjectInfo GetSecondaryProjectDataInfo(string projectGuid);
        #endregion

        #region discussionmodel

        /// <summary>
        /// The template key is "id" while the parameter is workitemid, so clients must send ?id=.
        /// Boolean and enum query values must be text that WCF can convert: true/false, and the
        /// FileType member name or number. Otherwise the call fails before the method runs.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetDiscussions?id={workitemid}&getDiscussionFromWorkItem={getDiscussionFromWorkItem}&fileType={fileType}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DiscussionModelCollection GetDiscussions(string workitemid, bool getDiscussionFromWorkItem, FileType fileType);


        /// <summary>
        /// workItemComment is the only value not named in the template, so it is the request body.
        /// The other four values are query variables. addDiscussionInWorkItem and
        /// addDiscussionInWiAndMongo are independent flags, and each defaults to false when it is
        /// left out.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/AddDiscussions?workItemId={workItemId}&fileType={fileType}&addDiscussionInWorkItem={addDiscussionInWorkItem}&addDiscussionInWiAndMongo={addDiscussionInWiAndMongo}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DiscussionModel AddDiscussions(string workItemId, FileType fileType, bool addDiscussionInWorkItem, bool addDiscussionInWiAndMongo, string workItemComment);


        #endregion

        #region WorkItem Fields
        /// <summary>
        /// The trailing slash is part of the template path, and this operation takes no input.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitemfields/", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<WorkItemFieldsInfo> GetWorkItemFields();

        /// <summary>
        /// A request without getMultiValueControlBindingInfo gets false. The result is returned as
        /// a JSON string rather than as a typed object.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitemfieldswithworkitemtypes?getMultiValueControlBindingInfo={getMultiValueControlBindingInfo}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string GetWorkItemFieldsWithWorkItemTypes(bool getMultiValueControlBindingInfo = false);

        /// <summary>
        /// Both flags are required query variables in the template. A request that omits them gets
        /// false for each.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitemfields/state?getAllProjectWiTypeAndStates={getAllProjectWiTypeAndStates}&forceToRefresh={forceToRefresh}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ServerElementStatesCollection GetServerElementStates(bool getAllProjectWiTypeAndStates, bool forceToRefresh);




        #endregion

        #region WorkItem

        /// <summary>
        /// wiid and revision are both bound as strings. Any numeric parsing, and the handling of a
        /// missing or non-numeric revision, happens in the implementation.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/revision?wiid={wiid}&revision={revision}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        WorkItemInfo GetWorkItemByRevision(string wiid, string revision);

        /// <summary>
        /// If the query string leaves out a variable, WCF passes the default value of the
        /// parameter's type: zero for top and false for the flags. The C# optional defaults, such
        /// as true for shouldGetUpdateId and useCacheUpdates, therefore apply only to callers that
        /// invoke this interface directly. queryString is not in the template, so it comes from the
        /// JSON body.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/query?top={top}&doNotGetAssignedToDetails={doNotGetAssignedToDetails}&shouldGetUpdateId={shouldGetUpdateId}&useCacheUpdates={useCacheUpdates}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        WorkItemInfoCollection GetWorkItemByQuery([FromBody]string queryString, int top = 0, bool doNotGetAssignedToDetails = false, bool shouldGetUpdateId = true, bool useCacheUpdates = true);

        /// <summary>
        /// Only the query text is sent, as the JSON body. The result classifies it as a
        /// WiQueryType.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/getwiquerytype", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        WiQueryType GetWorkItemQueryType([FromBody]string queryString);



        /// <summary>
        /// As with GetDiscussions, the query key is "id" and the parameter is workitemid.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetImpactAnalyzeData?id={workitemid}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        AllLinkedWorkItems GetImpactAnalyzeData(string workitemid);

        /// <summary>
        /// No request or response format is set here, so the endpoint's default web message format
        /// applies instead of the JSON used by most operations. The workItemInfos collection is the
        /// body. creationTime and module are passed through as plain strings from the query.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/links?creationTime={creationTime}&module={module}", Method = "POST")]
        GetWorkItemParametersContainer GetLinksHierarchy([FromBody]WorkItemInfoCollection workItemInfos, string creationTime, string module);


        /// <summary>
        /// type comes from the query, but workItemId is not in the template and so is read from the
        /// JSON body. Only workItemId may be sent in the body, because the template consumes type.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/IsWorkItemDescriptionFieldReadOnly?type={type}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool IsWorkItemDescriptionFieldReadOnly(string workItemId, string type);


        /// <summary>
        /// The single UserStoryData argument is the whole JSON body.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/userstory/publishuserstory", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        WorkItemInfo PublishUserStory(UserStoryData userStoryData);


        /// <summary>
        /// This operation takes the same UserStoryData contract as PublishUserStory, here named
        /// useCaseData. A change to that type affects both endpoints.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/usecase/publishusecase", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        WorkItemInfo PublishUseCase(UserStoryData useCaseData);

        /// <summary>
        /// The int result is returned as a bare JSON number.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/testcase/createtestcase", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        int CreateTestCase(TestCasesPublish testCasesPublish);


        /// <summary>
        /// Gets the Smart Report of User Stories,Bugs or Test case as per queryString from the TFS.
        /// </summary>
        /// <param name="queryText">QueryString For Work items Tfs.</param>


        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/smartreportbyquerystring?reportPath={reportPath}&cssPath={cssPath}&workItemUrl={workItemUrl}&getHtml={getHtml}&selectedRowsIds={selectedRowsIds}&isAllowedTestApiWork={isAllowedTestApiWork}&tzoffset={tzoffset}", Method = "POST")]
        ExportFileResult GetSmartReportHtmlByQueryString(string queryText, string reportPath, string cssPath, string workItemUrl, bool getHtml, string selectedRowsIds, bool isAllowedTestApiWork, [FromUri]float tzoffset);

        /// <summary>
        /// Gets the Smart Report of workIteMS By  workItemId
        /// </summary>
        /// <param name="workItemIds">workItemIds .</param>
        /// <param name="reportPath">reportPath</param>
        /// <param name="cssPath">cssPath</param>
        /// <param name="workItemUrl">workItemUrl</param>
        /// <param name="wiql">wiql</param>     
        /// <param name="getHtml">getHtml</param>       
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/smartreportbyworkitemId?reportPath={reportPath}&cssPath={cssPath}&workItemUrl={workItemUrl}&wiql={wiql}&getHtml={getHtml}&isAllowedTestApiWork={isAllowedTestApiWork}&isSkipTestCase={isSkipTestCase}&selectedRowsIds={selectedRowsIds}&component={component}&tzoffset={tzoffset}", Method = "POST")]
        ExportFileResult GetSmartReportByWorkItemIds(IList<int> workItemIds, string reportPath, string cssPath, string workItemUrl, string wiql, bool getHtml, bool isAllowedTestApiWork, bool isSkipTestCase, string selectedRowsIds, string component, [FromUri]float tzoffset);


        /// <summary>
        /// tzoffset is a float query value, so a fractional offset such as 5.5 binds as written.
        /// The collection of report parameters is the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/smartreportbyworkitem?tzoffset={tzoffset}", Method = "POST")]
        ExportFileResult GetSmartReportHtmlByWorkItemId(SmartReportParamCollection workItemInfos, [FromUri]float tzoffset);


        /// <summary>
        /// The new work item and its links travel together in one body object.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/CreateWorkItemWithMultipleLinks", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        WorkItemInfo CreateWorkItemWithMultipleLinks(WorkItemInfoWithLinks workItemInfoWithLinks);

        /// <summary>
        /// The body is a JSON array of work item ids.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetParentWiInfo", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        WorkItemInfoCollection GetParentWiInfo(List<int> workItemIds);



        /// <summary>
        /// This Method is used to rollback the works items.
        /// </summary>
        /// <param name="rollbackWorkItem"></param>
        /// <returns>status code is 200 if rollback is successfull</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/rollbackworkitem", Method = "POST")]
        WAStatusCode RollbackWorkitem([FromBody] RollbackWorkItem rollbackWorkItem);

        /// <summary>
        /// This Method is used to create a new new Workitem.
        /// </summary>
        /// <param name="workItemInfo"></param>
        /// <returns>a valid Workitem info object</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/CreateWorkItem", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        WorkItemInfo CreateWorkItem(WorkItemInfo workItemInfo);


        /// <summary>
        /// This Method is used to create a new new Workitem from the data configured in Work Item mapping table.
        /// </summary>
        /// <param name="workItemInfo">contains the workitem type and Some valid field</param>
        /// <returns>a valid Workitem info object</returns>
        [OperationContract]

        [WebInvoke(UriTemplate = "/CreateWorkItemFromWorkItemMapping", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        WorkItemInfo CreateWorkItemFromWorkItemMapping(WorkItemInfo workItemInfo);


        /// <summary>
        /// This Method is used to create a Link to new new Workitem.
        /// </summary>
        /// <param name="linkInfo"></param>
        /// <param name="dwid">source wid</param>
        /// <param name="fileType">This is an enum to give with which type of file is linking</param>
        /// <returns>a valid Link info collection object</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/CreateLinkToNewWorkItem?dwid={dwid}&fileType={fileType}&addLinkWithWorkItem={addLinkWithWorkItem}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        LinkInfoCollection CreateLinkToNewWorkItem(LinkInfo linkInfo, string dwid, FileType fileType, bool addLinkWithWorkItem);

        /// <summary>
        /// This method is used to create multiple links.
        /// </summary>
        /// <param name="targetLinkInfoCollection">the new collection of target WI links</param>
        /// <param name="sourceWiId">this is the source WI id,if required</param>
        /// <returns>UpdateWorkItemCollection</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/CreateMultipleLinksToNewWorkItem?sourceWiId={sourceWiId}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        UpdateWorkItemCollection CreateMultipleLinksToNewWorkItem(LinkInfoCollection targetLinkInfoCollection, string sourceWiId);

        /// <summary>
        /// This Method is used to create a Link to already a existing workitem.
        /// </summary>
        /// <param name="linkInfoParam"></param>
        /// <param name="dwid">source wid</param>
        /// <param name="fileType">This is an enum to give with which type of file is linking</param>
        /// <returns>a valid Link info collection object</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/CreateLinksToExistingWorkItem?dwid={dwid}&fileType={fileType}&addLinkWithWorkItem={addLinkWithWorkItem}&checkLinkTypeBidirectionally={checkLinkTypeBidirectionally}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        WorkItemInfoCollection CreateLinksToExistingWorkItem(LinkInfoParam linkInfoParam, string dwid, FileType fileType, bool addLinkWithWorkItem,bool checkLinkTypeBidirectionally);

        /// <summary>
        /// This Method is used to delete a link from a workitem.
        /// </summary>
        /// <param name="linkInfoParam"></param>
        /// <param name="dwid">source wid</param>
        /// <param name="fileType">This is an enum to give with which type of file is Delinking</param>
        /// <returns> a boolean</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/DeleteLink?dwid={dwid}&fileType={fileType}&deleteLinkFromWorkItem={deleteLinkFromWorkItem}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool DeleteLink(string dwid, LinkInfoParam linkInfoParam, FileType fileType, bool deleteLinkFromWorkItem);

        /// <summary>
        /// This Method is used to get all the latest fields of the work item 
        /// Parents And Childs
        /// All the messaging
        /// Updates
        /// Attachments.
        /// </summary>
        /// <param name="workItemInfocollection"></param>
        /// <param name="isCheckForModules">Whether we need to check all the modules or not.</param>
        /// <param name="supportedfiletypes"> All the supported files which we need to fetch from the WI.</param>
        /// <param name="withPagesInfo">this would be used to load the autosave.</param>
        /// <param name="shouldGetUpdateId">this would be used to store the update id.</param>
        /// <param name="unsortedWorkItem">this would be used to get the workitems on the ids provided and sort it accordingly.</param>
        /// <returns>WorkItemInfoCollection</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetWorkItemInfoCollection?isCheckForModules={isCheckForModules}&supportedfiletypes={supportedfiletypes}&withPagesInfo={withPagesInfo}&shouldGetUpdateId={shouldGetUpdateId}&useCacheUpdates={useCacheUpdates}&unsortedWorkItem={unsortedWorkItem}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        WorkItemInfoCollection GetWorkItemsInfoCollection([FromBody]WorkItemInfoCollection workItemInfocollection, [FromUri]bool isCheckForModules, [FromUri]string supportedfiletypes, [FromUri]bool withPagesInfo, [FromUri]bool shouldGetUpdateId, [FromUri]bool useCacheUpdates, [FromUri]bool unsortedWorkItem);

        /// <summary>
        /// Get the valid Ids from the list by querying Tfs.
        /// </summary>
        /// <param name="wids">list of wi ids.</param>
        /// <returns>valid WorkItemTypeFields Id</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/getvalidworkitemsids", Method = "POST")]
        List<int> GetValidWorkItemsIds([FromBody]List<int> wids);




        /// <summary>
        /// This Method is used to get query passing on the query ID.
        /// Parents And Childs
        /// All the messaging
        /// Updates
        /// Attachments.
        /// </summary>
        /// <param name="queryGuid"></param>
        /// <param name="isCheckForModules">Whether we need to check all the modules or not.</param>
        /// <param name="supportedfiletypes"> All the supported files which we need to fetch from the WI.</param>
        /// <returns>WorkItemInfoCollection</returns>

        [OperationContract]
        [WebInvoke(UriTemplate = "/queries?queryGuid={queryGuid}&isCheckForModules={isCheckForModules}&supportedfiletypes={supportedfiletypes}&transformToList={transformToList}&getAssignedToDisplayNames={getAssignedToDisplayNames}&shouldGetUpdateId={shouldGetUpdateId}&useCacheUpdates={useCacheUpdates}", Method = "GET")]
        WorkItemInfoCollection ExecuteQuery(string queryGuid, [FromUri]bool isCheckForModules, [FromUri]string supportedfiletypes, bool transformToList, bool getAssignedToDisplayNames, bool shouldGetUpdateId, bool useCacheUpdates);


        /// <summary>
        /// This Method is used to fetch the details of the given workitems.
        /// </summary>
        /// <param name="workItemIds">work item ids</param>
        /// <param name="refName">field reference name</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/workitemsdetails?refName={refName}", Method = "POST")]
        UpdateWorkItemCollection GetWorkItemDetails(List<int> workItemIds, string refName);


        /// <summary>
        /// This Method is used to fetch the workitems by created date
        /// </summary>
        /// <param name="year">created year date</param>
        /// <param name="month">created month date</param>
        /// <param name="day">create day date</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitemsbycreatDate?year={year}&month={month}&day={day}&isCheckForModules={isCheckForModules}&supportedfiletypes={supportedfiletypes}", Method = "GET")]
        WorkItemInfoCollection GetWorkItemsByCreatDate(int year, int month, int day, [FromUri] bool isCheckForModules, [FromUri] string supportedfiletypes);

        /// <summary>
        /// This Method is used to fetch the workitems by AsOfDateTime
        /// </summary>
        /// <param name="workItemIds">selecteded work item Ids</param>
        /// <param name="asOfDateTime">dateTime</param>
        /// <returns>WorkItemInfoCollection </returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitems/asof?asOfDateTime={asOfDateTime}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        WorkItemInfoCollection GetWorkItemsByAsofDateTime([FromBody]int[] workItemIds, [FromUri]string asOfDateTime);

        /// <summary>
        /// This Method is used to fetch the workitems by title name
        /// </summary>
        /// <param name="title">title name </param>
        /// <returns>WorkItemInfoCollection </returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitemsbytitle?title={title}&isCheckForModules={isCheckForModules}&supportedfiletypes={supportedfiletypes}&useCacheUpdates={useCacheUpdates}", Method = "GET")]
        WorkItemInfoCollection GetWorkItemsByTitle([FromUri]string title, [FromUri]bool isCheckForModules, [FromUri]string supportedfiletypes, bool useCacheUpdates);



        /// <summary>
        /// This Method is used to get workitem collection with the latest revision
        /// Get All Parent Ids and Childs Ids
        /// All the messaging
        /// </summary>
        /// <param name="collection">work item</param>
        /// <param name="fetchLevel">This is used to tell we are querying Parent files"Parents"or "All"Childs or only "workItem"only
        /// the Work Item collection for this case is required to pass only the workitem Ids.
        /// </param>
        /// <param name="withPagesInfo">this would be used to load the autosave.</param>
        /// <returns>updated WorkItemCollection</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetWorkItemsInfoCollectionByRevisions?fetchLevel={fetchLevel}&doNotGetAssignedToDetails={doNotGetAssignedToDetails}&withPagesInfo={withPagesInfo}&setWorkItemUpdateIdProp={setWorkItemUpdateIdProp}&setUpdateIdRevisedDate={setUpdateIdRevisedDate}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        WorkItemInfoCollection GetWorkItemsInfoCollectionByRevisions(WorkItemInfoCollection collection, ServerElementFetchLevel fetchLevel = ServerElementFetchLevel.BasicProps,
            bool doNotGetAssignedToDetails = false, bool withPagesInfo = false, bool setWorkItemUpdateIdProp = true, bool setUpdateIdRevisedDate = false);

        /// <summary>
        /// This method is used to create a batch of work items.
        /// </summary>
        /// <param name="workItemInfoCollection">work items collection that need to be saved. </param>
        /// <returns>WorkItemInfoCollection</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/createbatchworkitem", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        WorkItemInfoCollection CreateBatchWorkItem(WorkItemInfoCollection workItemInfoCollection);


        /// <summary>
        /// This method is used to create a batch of work items.
        /// </summary>
        /// <param name="workItemInfoCollection">work items collection that need to be saved. </param>
        /// <returns>WorkItemInfoCollection</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/createbatchworkitems", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        WorkItemInfoCollection CreateBatchWorkItems(WorkItemInfoCollection workItemInfoCollection);

        /// <summary>
        /// This method is used to update a batch of work Items.
        /// </summary>
        /// <param name="updateWorkItemCollection">work items collection that need to be update. </param>
        /// <returns>WorkItemInfoCollection</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/updatebatchworkitem?checkRevision={checkRevision}&getConfigParamValues={getConfigParamValues}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        UpdateWorkItemCollection UpdateBatchWorkItem(UpdateWorkItemCollection updateWorkItemCollection, bool checkRevision, bool getConfigParamValues);

        /// <summary>
        /// This method is used to update a batch of work Items.
        /// </summary>
        /// <param name="editWorkItemInfo">work items collection that need to be update. </param>
        /// <returns>EditWorkItemInfo</returns>

        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/editworkItems?checkRevision={checkRevision}&getConfigParamValues={getConfigParamValues}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        EditWorkItemInfo EditWorkItems(EditWorkItemInfo editWorkItemInfo, bool checkRevision, bool getConfigParamValues);


        /// <summary>
        /// This method will return the work items along with their Revision, Title and Latest ModifiedTime.
        /// </summary>
        /// <param name="requestData">work items</param>
        /// <returns>UpdateWorkItemCollection</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/getworkitemwithhtmlfields?getConfigureParam={getConfigureParam}&tzoffset={tzoffset}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        UpdateWorkItemCollection GetWorkItemWithHtmlFields(UpdateWorkItemCollection requestData, bool getConfigureParam, [FromUri] float tzoffset);


        /// <summary>
        /// This method will return the work item along with their fields as per work item id  in string.
        /// </summary>
        /// <returns>UpdateWorkItemCollection</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/getworkitemfieldsbywiid?getConfigureParam={getConfigureParam}&tzoffset={tzoffset}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        UpdateWorkItemCollection GetWorkItemFieldsByWorkItemId(UpdateWorkItemCollection requestData, bool getConfigureParam, [FromUri] float tzoffset);

        #endregion

        #region Attachment   

        /// <summary>
        /// This Method is used to add attachment file in the predefined target folder based on the file name type.
        /// </summary>
        /// <param name="attachmentInfo">attachment file name and content</param>
        /// <returns>attachment info object that contains the target file path</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/addattachmenttotheserver", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        AttachmentInfo AddAttachmentToTheServer(AttachmentInfo attachmentInfo);


        /// <summary>
        /// This method is used to delete the attachments from work items.
        /// </summary>
        /// <param name="attachmentInfos">attachmentinfos</param>
        /// <returns>it will return the status code</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/deleteAttachmentsInworkitem", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        int DeleteAttachmentInWorkitem(List<AttachmentInfo> attachmentInfos);

        /// <summary>
        /// This method will return the attachment infos
        /// </summary>
        /// <param name="wiId">wid</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/GetAttachments", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<AttachmentInfo> GetAttachments(string wiId);

        /// <summary>
        /// The parameter is named attachmentInfos but it holds one AttachmentInfo, sent as the
        /// whole JSON body. The result is a single AttachmentInfo.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/getAttachmentContent", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        AttachmentInfo GetAttachmentContent(AttachmentInfo attachmentInfos);


        #endregion
        #region MongoDb

        /// <summary>
        /// this method is used to set the existing revision info in the cache.
        /// </summary>
        /// <param name="wiInfoCollection"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/setWiExistingRevInfoInCache", Method = "POST")]
        WAStatusCode SetWorkItemExistingRevInfoInCache(WorkItemInfoCollection wiInfoCollection);
        #endregion

        #region TraceabilityMatrix – WorkItem
        /// <summary>
        /// This Method is used to get query.
        /// </summary>
        ///<param name="tmCustomFields">object of tmcustomfields</param>       
        /// <returns>count</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/query/workitemcount", Method = "POST")]
        string GetQueryCount(TraceabilityMatrixQueryTypeField tmCustomFields);

        /// <summary>
        /// This Method is used to get work item.
        /// </summary>
        ///<param name="tmCustomFields">object of tmcustomfields</param>      
        /// <returns>count</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/query/witype/workitemcount", Method = "POST")]
        string GetQueryCountForWIType(TraceabilityMatrixCustomeFields tmCustomFields);

        #endregion

        #region Rulebook

        /// <summary>
        /// This method is used to add attachment to the workitem.After successfull updation ,it returns boolean.
        /// </summary>
        /// <param name="addHyperLinkToWorkItemParam">This parameter consists of wi id,hyperlink  and attachment hyperlink.</param>
        /// <returns>boolean value</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/AddHyperlinkToWorkItem", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool AddHyperlinkToWorkItem(AddHyperLinkToWorkItemParam addHyperLinkToWorkItemParam);

        /// <summary>
        /// This method is used to Get Work Items Count of a workitem based on work items count of direct links.
        /// </summary>
        /// <param name="workItemIdCollection">This parameter consists of all work items id which are direct link of certan work item.</param>
        /// <returns>Work Items Count Of Direct Link</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetQueryCountForWIDirectLink", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        int GetQueryCountForWIDirectLink(List<int> workItemIdCollection);

        /// <summary>
        /// This method is used to Get Work Items Count of a workitem based on work items count of direct links.
        /// </summary>
        /// <param name="workItemIdCollection">This parameter consists of all work items id which are direct link of certan work item.</param>
        /// <returns>Work Items Count Of Direct Link</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetQueryCountForWIDirectLinkbyQuery", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        int GetQueryCountForWIDirectLinkByQuery(string workItemIdCollection);

        #endregion

        #region SaveConfigureParams

        /// <summary>
        /// This method stores all config params to DB
        /// </summary>
        /// <param name="projectConfigureField">projectConfigureFieldObject</param>
        /// <returns>boolean value to check config params created successfully or not</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/saveConfigParamsToDb", Method = "POST")]
        bool SaveConfigParamsToDb(ProjectConfigureField projectConfigureField);


        /// <summary>
        /// This method returns the strings to bind the edit work item form textbox control
        /// </summary>
        /// <param name="workItemFieldPropertyPair">WorkItemType and fieldname property pair</param>
        /// <param name="projectGuid">ProjectGuid</param>
        /// <returns>ConfigurateParameterFieldValues objects which has the list of strings to bind the textbox control</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/getWorkItemFieldValueParams?projectGuid={projectGuid}", Method = "POST")]
        ConfigureParameterFieldValues GetWorkItemFieldValueParams(PropertyPair workItemFieldPropertyPair, string projectGuid);
        #endregion

        #region WorkItemLayout

        /// <summary>
        /// This method is used to get all the work items layouts
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/getWorkItemsLayoutInfos?withPagesInfo={withPagesInfo}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Dictionary<string, WorkItemLayoutInfo> GetWorkItemsLayoutInfos(List<string> workItemTypes, bool withPagesInfo = false);
        #endregion

        #region GetWorkItemsHistory
        
        /// <summary>
        /// This method is used to get the history of the work items
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/updates?workItemId={workItemId}&fetchedLatest={fetchedLatest}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        UpdateInfoCollection GetUpdates(int workItemId, bool fetchedLatest = false);

        #endregion

        /// <summary>
        /// No message format is set, so the endpoint default applies. The copy parameters come as
        /// the body, and only a boolean result is returned.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/CopyTestPlan", Method = "POST")]
        bool CopyTestPlan(CopyTestPlanParam copyTestPlanParam);
    }
}
