using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;

namespace torneTo.Web.UI.Areas.Traceability.Controllers
{
    public partial class TraceabilityController : BaseController, IFileManagement, IWIManagment, ICountableComponent, IJobManagement, ISmartReportGenerator
    {
        #region IWIManagment
        /// <summary>
        /// Post process after delete operation for work item.
        /// </summary>
        /// <param name="wId">Source Id</param>
        /// <param name="linkedWid">Linked Id</param>
        /// <param name="linkType">Link type</param>
        public OperationResult AfterDeleteLinkBetweenWorkItems(string wId, List<int> linkedWid, string linkType)
        {
            // Only the first linked id is forwarded to DeleteLinkFromCurrentDataSource; any
            // further ids in linkedWid are ignored here.
            DebugLogger.LogDebug("TraceabilityController.AfterDeleteLinkBetweenWorkItems: Start");
            // Denied is returned whatever the delete did, so this hook never replaces the caller's
            // own result.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Denied);

            String linkedWorkItemId = String.Empty;
            // An empty list still reaches the delete call, with String.Empty as the linked id.
            if (linkedWid.Count > 0)
                linkedWorkItemId = linkedWid[0].ToString();

            DeleteLinkFromCurrentDataSource(wId, linkedWorkItemId, linkType);

            DebugLogger.LogDebug("TraceabilityController.AfterDeleteLinkBetweenWorkItems: End");
            return operationResult;

        }

        /// <summary>
        /// Pre processing to get all linked work items with pagination
        /// </summary>
        /// <param name="wId">Source Id on which operation is to perform</param>
        public OperationResult BeforeGetAllLinkedWorkItemsWithPage(string wId)
        {
            // Like the other IWIManagment hooks below, this only returns Denied and adds no
            // processing of its own.
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Post processing to get all linked work items with pagination
        /// </summary>
        /// <param name="allLinkInfoParam">Source Id on which operation is to perform</param>
        public OperationResult AfterGetAllLinkedWorkItemsWithPage(AllLinkInfoParam allLinkInfoParam)
        {
            return new OperationResult(OperationStatusTypes.Denied);
            
        }

        /// <summary>
        /// Pre process for get work item by ids method.
        /// </summary>
        /// <param name="workItemIds">work item ids</param>
        /// <param name="customData">Custom data filled from client side.</param>
        public OperationResult BeforeGetWorkItemByIds(List<int> workItemIds, string customData)
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }
        /// <summary>
        /// Post process for get work item by ids method.
        /// </summary>
        /// <param name="workItem">work item</param>
        /// <param name="customData">Custom data filled from client side.</param>
        public OperationResult AfterGetWorkItemByIds(WorkItemInfoCollection workItemCollection, string customdata)
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Pre process for get work item by ids and revisions method.
        /// </summary>
        /// <param name="workItemIds">work item ids</param>
        /// <param name="customData">Custom data filled from client side.</param>
        public OperationResult BeforeGetWorkItemByRevisions(List<int> workItemIds, List<int> revisions, string customData)
        {

            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Post process for get work item by ids and revisions method.
        /// </summary>
        /// <param name="workItem">work item</param>
        /// <param name="customData">Custom data filled from client side.</param>
        public OperationResult AfterGetWorkItemByRevisions(WorkItemInfoCollection workItemCollection, string customdata)
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }
        /// <summary>
        /// Pre process for get work item by title method.
        /// </summary>
        /// <param name="title">Title of the work item.</param>
        public OperationResult BeforeGetWorkItemByTitle(string title)
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Post process for get work item by title method.
        /// </summary>
        /// <param name="workItem">work item</param>
        public OperationResult AfterGetWorkItemByTitle(WorkItemInfoCollection workItemInfoCollection)
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Called before processing the GetWorkItemsByQuery method.
        /// </summary>
        /// <param name="queryGuid">QguID whose query should be retrieved.</param>        
        public OperationResult BeforeGetWorkItemsByQuery(string queryGuid)
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Called after getting work items by query..
        /// </summary>
        /// <param name="queryResult">query Result.</param>        
        public OperationResult AfterGetWorkItemsByQuery(WorkItemInfoCollection workItemInfoCollection)
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Called before processing the GetWorkItemsByQueryString method.
        /// </summary>
        /// <param name="queryString">Query string.</param>        
        public OperationResult BeforeGetWorkItemsByQueryString(string queryString)
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Called after getting work items by query.
        /// </summary>
        /// <param name="queryResult">query Result.</param>        
        public OperationResult AfterGetWorkItemsByQueryString(WorkItemInfoCollection workItemInfoCollection)
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Pre process for get work item by create date method.
        /// </summary>
        public OperationResult BeforeGetWorkItemByCreateDate()
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Post process for get work item by create date method.
        /// </summary>
        /// <param name="workItem">work item</param>
        public OperationResult AfterGetWorkItemByCreateDate(WorkItemInfoCollection workItemInfoCollection)
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Pre process for get work item by revision method.
        /// </summary>
        public OperationResult BeforeGetWorkItemByRevision()
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Post process for get work item by revision method.
        /// </summary>
        /// <param name="workItem">work item</param>
        public OperationResult AfterGetWorkItemByRevision(WorkItemInfo workItemInfo)
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Pre process for publish user story.
        /// </summary>        
        public OperationResult BeforePublishUserStory()
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Post process for publish user story.
        /// </summary>
        public OperationResult AfterPublishUserStory()
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }



        /// <summary>
        /// Pre process for publish use case
        /// </summary>        
        public OperationResult BeforePublishUseCase()
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Post process for publish use case
        /// </summary>
        /// <param name="workItemInfo">workItem</param>
        public OperationResult AfterPublishUseCase(WorkItemInfo workItemInfo)
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }


        /// <summary>
        /// Pre process for create test case.
        /// </summary>        
        public OperationResult BeforeCreateTestCase()
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Post process for create test case.
        /// </summary>
        public OperationResult AfterCreateTestCase()
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Pre process for get test case.
        /// </summary>
        public OperationResult BeforeGetWorkitemQueryType()
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Post process for get workitem.
        /// </summary>
        public OperationResult AfterGetWorkitemQueryType()
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Pre process for add hyperlink to workItem.
        /// </summary>
        public OperationResult BeforeAddHyperlinkToWorkItem()
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Post process for add hyperlink to workItem.
        /// </summary>
        public OperationResult AfterAddHyperlinkToWorkItem()
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Pre process for get query Workitems Count.
        /// </summary>
        public OperationResult BeforeGetQueryWorkItemsCount()
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

        /// <summary>
        /// Post process for get query Workitems Count.
        /// </summary>
        public OperationResult AfterGetQueryWorkItemsCount()
        {
            return new OperationResult(OperationStatusTypes.Denied);
        }

       
        #endregion


        #region ISmartReportGenerator Members

        /// <summary>
        /// Get html from data method method.
        /// </summary>
        /// <returns>OperationResult/OperationResult returned from service</returns>
        public OperationResult GetSmartReportExportResult(string data, string component, string tokenKey, float timeZoneOffset, string parameter, bool isGetHtml = false, bool isAllowedTestApiWork = false, LicenseInfo licInfo = null)
        {
            DebugLogger.LogDebug("TraceabilityController.GetHtml: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Allowed);
            //settings: DefaultWorkItemURL ,workItemUrl
            //settings: ReportTemplatePath, reportPath
            //settings :css file path cssPath
            //workitemIds - array of object;
            JavaScriptSerializer js = new JavaScriptSerializer();
            // The data is a flat JSON object of string values. GetSmartReport reads the keys
            // workitemIds, workItemUrl, reportPath and cssPath from it.
            Dictionary<string, string> settings = js.Deserialize<Dictionary<String, String>>(data);
            

            try
            {
                ExportFileResult exportResult = GetSmartReport(settings, tokenKey, isGetHtml, timeZoneOffset);
                // The message from mLastExceptionDetails is used only when a result came back and
                // exception details are also set. Every other case, including a null exportResult,
                // becomes Denied with exportResult as the payload.
                if ((null != exportResult) && (null != mLastExceptionDetails))
                {
                    String errorMessage = ExceptionHelper.ReportException(mLastExceptionDetails);
                    operationResult.Message = errorMessage;
                }
                else
                {
                    operationResult = new OperationResult(OperationStatusTypes.Denied, exportResult);
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                operationResult.Message = ex.Message;
            }

            DebugLogger.LogDebug("TraceabilityController.GetHtml: End");
            return operationResult;
        }

        /// <summary>
        /// Get count method
        /// </summary>
        /// <returns>OperationResult/OperationResult returned from service</returns>
        public OperationResult GetSmartReportCount(string data, string component)
        {
            DebugLogger.LogDebug("TraceabilityController.GetSmartReportCount() :: Start");
            // This always returns Denied with no count, whatever data and component hold.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Denied);

            DebugLogger.LogDebug("TraceabilityController.GetSmartReportCount() :: End");
            return operationResult;
        }

        /// <summary>
        /// Generates data source for HTML Test Specification
        /// </summary>
        /// <param name="settings">Settings for test specification</param>
        /// <returns>data source</returns>
        public SmartReportParamCollection GetSmartReportParam(Dictionary<string, string> settings)
        {
            DebugLogger.LogDebug("TraceabilityController.GetSmartReportParam: Start");

            SmartReportParamCollection finalCollection = null;
            List<int> allWorkItemIDs = null;
            List<SmartReportParam> workItems = null;

            try
            {
                string workitemIds = "workitemIds";
                JavaScriptSerializer js = new JavaScriptSerializer();
                // A missing workitemIds key or bad JSON is caught and logged below. workItems then
                // stays null and the method returns null.
                workItems = js.Deserialize<List<SmartReportParam>>(settings[workitemIds]);
                allWorkItemIDs = GetAllWorkItemIDs(workItems);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, "Deserializing object");
            }

            // The result is null unless at least one work item was parsed, so callers must handle
            // a null collection.
            if ((null != workItems) && (workItems.Count > 0))
            {
                finalCollection = new SmartReportParamCollection();
                finalCollection.WorkItemList = workItems;
                // These keys are read outside the try block. A missing key throws
                // KeyNotFoundException to the caller instead of being logged.
                finalCollection.DefaultWorkItemURL = settings["workItemUrl"];
                finalCollection.ReportFilePath = settings["reportPath"];
                finalCollection.CssFilePath = settings["cssPath"];
                finalCollection.AllWorkItemIDs = allWorkItemIDs;
            }

            DebugLogger.LogDebug("TraceabilityController.GetSmartReportParam: End");
            return finalCollection;
        }

        /// <summary>
        /// Generates data source for Traceability reports
        /// Here the boolean flag isRevisionedBasedReport will be true when
        /// we are to create both Latest and Revisioned tables in the report.
        /// Typically after gettingn data from horizontal matrix with AreWorkItemRevisionsRequired flag is true
        /// </summary>
        /// <param name="settings">Settings for test specification</param>
        /// <returns>data source</returns>
        private ExportFileResult GetSmartReport(Dictionary<string, string> settings, string tokenKey, bool getHtml, float timeZoneOffset)
        {
            DebugLogger.LogDebug("TraceabilityController.GetSmartReport: Start");

            SmartReportParamCollection finalCollection = null;
            List<int> allWorkItemIDs = null, allWorkItemRevisions = null;
            List<SmartReportParam> workItems = null;

            bool isRevisionedBasedReport = false;

            try
            {
                string workitemIds = "workitemIds";
                JavaScriptSerializer js = new JavaScriptSerializer();
                workItems = js.Deserialize<List<SmartReportParam>>(settings[workitemIds]);


                if ((null != workItems) && (workItems.Count > 0))
                {
                    // The dictionary is recreated before every report so that revisions from an
                    // earlier report never mix into this one. UpdateSmartReportParamWithRevisionID
                    // fills it as a side effect, using the cached horizontal matrix data source.
                    mSmartReportWIBasedDic = new Dictionary<int, int>();
                    workItems = UpdateSmartReportParamWithRevisionID(CurrentHorizontalTraceabilityDataSource, workItems);

                    //Further processing to get unique work items IDs and Revision
                    if ((null != mSmartReportWIBasedDic) && (mSmartReportWIBasedDic.Count > 0))
                    {
                        // Keys and values come from the same unchanged dictionary, so index i of
                        // both lists belongs to the same work item. For example, {12:3, 40:7}
                        // gives ids [12,40] and revisions [3,7]. Keep both lists built together.
                        allWorkItemIDs = mSmartReportWIBasedDic.Keys.ToList();
                        allWorkItemRevisions = mSmartReportWIBasedDic.Values.ToList();
                        // A report is revision based only when at least one id-to-revision pair
                        // was collected.
                        isRevisionedBasedReport = true;
                    }
                }

                // With no revision data, the report uses the distinct, sorted ids of the whole
                // work item tree, and allWorkItemRevisions stays null.
                if ((null == allWorkItemIDs) || (allWorkItemIDs.Count == 0))
                {
                    allWorkItemIDs = GetAllWorkItemIDs(workItems);
                }


            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, "Deserializing object");
            }

            // When no work items were parsed, finalCollection is still null and is passed to the
            // service as null.
            if ((null != workItems) && (workItems.Count > 0))
            {
                finalCollection = new SmartReportParamCollection();
                finalCollection.WorkItemList = workItems;
                finalCollection.DefaultWorkItemURL = settings["workItemUrl"];
                finalCollection.ReportFilePath = settings["reportPath"];
                finalCollection.CssFilePath = settings["cssPath"];
                finalCollection.AllWorkItemIDs = allWorkItemIDs;
                finalCollection.AllWorkItemRevisions = allWorkItemRevisions;
                finalCollection.isRevisionedBasedReport = isRevisionedBasedReport;
                finalCollection.GetHtml = getHtml;
            }
            DebugLogger.LogDebug("TraceabilityController.GetSmartReport: End");
            // .Result blocks this request thread until the service task completes. Any exception
            // from that task surfaces to GetSmartReportExportResult.
            return GetSmartReportDataFromService(finalCollection, tokenKey, timeZoneOffset).Result;
        }

        /// <summary>
        /// Flattens every root and its nested links into one list of unique ids in ascending order.
        /// It returns null, not an empty list, for null or empty input.
        /// </summary>
        private List<int> GetAllWorkItemIDs(List<SmartReportParam> param)
        {
            DebugLogger.LogDebug("TraceabilityController.GetAllWorkItemIDs: Start");

            if ((null == param) || (param.Count == 0))
            {
                DebugLogger.LogDebug("TraceabilityController.GetAllWorkItemIDs: End");
                return null;
            }
            List<int> workItemIDs = new List<int>();
            List<int> allWorkItemIDs = null;
            for (int i = 0; i < param.Count; i++)
            {
                allWorkItemIDs = GetAllWorkItemIDs(param[i]);
                if ((null != allWorkItemIDs) && (allWorkItemIDs.Count > 0))
                {
                    workItemIDs.AddRange(allWorkItemIDs);
                }
            }
            // Duplicates across roots are removed before sorting. For example, roots giving [5,3]
            // and [9,5] yield [3,5,9].
            workItemIDs = workItemIDs.Distinct().ToList();
            workItemIDs.Sort();

            DebugLogger.LogDebug("TraceabilityController.GetAllWorkItemIDs: End");
            return workItemIDs;
        }

        private List<int> GetAllWorkItemIDs(SmartReportParam param)
        {
            // A node with an id of 0 or less is dropped together with its whole Links subtree,
            // because its children are never visited.
            if ((null == param) || (param.WorkItemId <= 0))
            {
                return null;
            }

            List<int> workItemIDs = new List<int>();
            workItemIDs.Add(param.WorkItemId);
            if (param.Links != null)
            {
                List<int> allWorkItemIDs = null;
                for (int i = 0; i < param.Links.Count; i++)
                {
                    allWorkItemIDs = GetAllWorkItemIDs(param.Links[i]);
                    if ((null != allWorkItemIDs) && (allWorkItemIDs.Count > 0))
                    {
                        workItemIDs.AddRange(allWorkItemIDs);
                    }
                }
            }
            // Per-node lists are made distinct but left unsorted. Sorting happens once, in the
            // list overload.
            workItemIDs = workItemIDs.Distinct().ToList();
            return workItemIDs;
        }
        #endregion
        #region IJobManagement

        /// <summary>
        /// Process request and send response.
        /// </summary>
        /// <param name="data">Data sent from UI to get the folder explorer hierarchy</param>
        /// <param name="result">Result set from previous operation, in this case service operation</param>
        /// <param name="operation">Operation type</param>
        /// <param name="serviceOperationJobGuid">Service operation id, to fetch the result from service</param>
        /// <param name="clientData">Any data needs to be posted from before request to after request</param>
        /// <returns></returns>
        public OperationResult AfterJob(string data, string result, string operation, string serviceOperationJobGuid, string clientData)
        {
            DebugLogger.LogDebug("TraceabilityController.AfterJob(): Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Allowed);
            try
            {
                // Rename, Delete and Move each read the session collection, let the helper change
                // it, and then assign it back so the change persists in the session.
                if (operation == "Rename")
                {
                    ScItemCollection scItemCollection = TraceabilityInfoCollection;
                    operationResult = AfterRenameOperation(data, result, SESSION_ALL_TRACEABILITY_FILES, scItemCollection);
                    TraceabilityInfoCollection = scItemCollection;
                }
                else if (operation == "Delete")
                {
                    ScItemCollection scItemCollection = TraceabilityInfoCollection;
                    operationResult = AfterDeleteOperation(data, result, SESSION_ALL_TRACEABILITY_FILES, scItemCollection);
                    TraceabilityInfoCollection = scItemCollection;
                }
                else if (operation == "Move")
                {
                    ScItemCollection scItemCollection = TraceabilityInfoCollection;
                    operationResult = AfterMoveOperation(data, result, SESSION_ALL_TRACEABILITY_FILES, scItemCollection);
                    TraceabilityInfoCollection = scItemCollection;
                }
                else if (operation == CONST_GENERATE_ITM_QUERY_TYPE || operation == CONST_GENERATE_ITM_WI_TYPE)
                {
                    // Generating the Data Source using the Query Guid or the set of Workitems Passed from UI.
                    JobResultData jobResult = CommonUtility.Deserialize<JobResultData>(result);
                    TraceabilityGridDataSource traceabilityGridDataSource = null;
                    bool hasError = false;
                    string errorMessage = string.Empty;
                    // A result that cannot be deserialized is reported with HasError true and an
                    // empty ErrorMessage.
                    if (jobResult == null)
                    {
                        hasError = true;
                    }
                    else if (jobResult.Status == JobStatusTypes.Success)
                    {
                        traceabilityGridDataSource = new TraceabilityGridDataSource();
                        // On success with an empty result the grid gets an empty data source
                        // instead of null, so the page still receives an object.
                        if (!string.IsNullOrEmpty(jobResult.Result))
                        {
                            traceabilityGridDataSource = CommonUtility.Deserialize<TraceabilityGridDataSource>(jobResult.Result);
                        }
                    }
                    else
                    {
                        errorMessage = CONST_GRIDLOADING_SOME_ERROR;

                        hasError = true;
                        // A failed job with no result text keeps the generic grid loading message.
                        if (jobResult.Result != null)
                        {
                            ExceptionDetails exceptionDetails = CommonUtility.Deserialize<ExceptionDetails>(jobResult.Result);
                            if (exceptionDetails != null)
                            {
                                //Check if service did not return any application specific error messsage, then show a generic error message
                                if (exceptionDetails.Status == (Int32)WAStatusCode.WAUnhandledException)
                                    errorMessage = CONST_GRIDLOADING_SOME_ERROR;
                                else
                                    errorMessage = ExceptionHelper.ReportException(exceptionDetails);
                            }
                        }
                    }

                    // The cached grid source is overwritten on every outcome, so after an error it
                    // becomes null.
                    CurrentTraceabilityDataSource = traceabilityGridDataSource;

                    // Return the Json Result with UI Specific Details
                    JsonResult result1 = Json(new
                    {
                        ServiceOperationJobGuid = serviceOperationJobGuid,
                        JobOperationType = operation,
                        TraceabilityGridDataSource = traceabilityGridDataSource,
                        HasError = hasError,
                        ErrorMessage = errorMessage
                    }, JsonRequestBehavior.AllowGet);

                    //Return back the Result to Client
                    operationResult = new OperationResult(OperationStatusTypes.Denied, result1);
                    // The Denied status carries the JsonResult back as the response; Message is
                    // set to Success even when HasError is true.
                    operationResult.Message = "Success";
                }
                else if (operation == CONST_GENERATE_HM_QUERY_TYPE || operation == CONST_GENERATE_HM_WI_TYPE)
                {
                    // Generating the Data Source using the Query Guid or the set of Workitems Passed from UI.
                    JobResultData jobResult = CommonUtility.Deserialize<JobResultData>(result);
                    bool hasError = false;
                    string errorMessage = string.Empty;
                    // "[{}]" is what the page receives when there is no matrix data or serializing
                    // the custom fields fails.
                    string customFieldsCollection = "[{}]";
                    HorizontalMatrixDataSource currentHorizontalTraceabilityDataSource = null;
                    if (jobResult == null)
                    {
                        hasError = true;
                    }
                    else if (jobResult.Status == JobStatusTypes.Success)
                    {
                        if (!string.IsNullOrEmpty(jobResult.Result))
                        {
                            currentHorizontalTraceabilityDataSource = CommonUtility.Deserialize<HorizontalMatrixDataSource>(jobResult.Result);

                            JArray customFieldsListCollection = GetCustomFieldsAsJson(currentHorizontalTraceabilityDataSource);
                            try
                            {
                                customFieldsCollection = JsonConvert.SerializeObject(customFieldsListCollection);
                            }
                            catch (System.Exception ex)
                            {
                                DebugLogger.LogDebug("error while serializing datasource");
                                DebugLogger.LogError(ex);
                            }
                        }
                    }
                    else
                    {
                        errorMessage = CONST_GRIDLOADING_SOME_ERROR;

                        hasError = true;
                        if (jobResult.Result != null)
                        {
                            ExceptionDetails exceptionDetails = CommonUtility.Deserialize<ExceptionDetails>(jobResult.Result);
                            if (exceptionDetails != null)
                            {
                                //Check if service did not return any application specific error messsage, then show a generic error message
                                if (exceptionDetails.Status == (Int32)WAStatusCode.WAUnhandledException)
                                    errorMessage = CONST_GRIDLOADING_SOME_ERROR;
                                else
                                    errorMessage = ExceptionHelper.ReportException(exceptionDetails);
                            }
                        }
                    }

                    // The custom fields and the matrix source are stored together so they describe
                    // the same job. After an error both are reset, to the default fields and null.
                    // GetSmartReport later reads this matrix source for revisions.
                    CurrentHorizontalTraceabilityCustomFields = customFieldsCollection;
                    CurrentHorizontalTraceabilityDataSource = currentHorizontalTraceabilityDataSource;

                    // Return the Json Result with UI Specific Details
                    JsonResult result1 = Json(new
                    {
                        ServiceOperationJobGuid = serviceOperationJobGuid,
                        JobOperationType = operation,
                        CustomFieldsCollection = customFieldsCollection,
                        HasError = hasError,
                        ErrorMessage = errorMessage
                    }, JsonRequestBehavior.AllowGet);

                    //Return back the Result to Client
                    operationResult = new OperationResult(OperationStatusTypes.Denied, result1);
                    operationResult.Message = "Success";
                }
                else if (operation=="smartReport")
                {
                    // Operations not matched by any branch leave the initial Allowed result
                    // untouched.
                    operationResult = AfterSmartReportJobOperation(result);
                }

              
            }
            catch (Exception ex)
            {
                // On any exception the incoming data is echoed back with status Allowed and the
                // exception text as the message.
                JsonResult result1 = Json(data);
                operationResult = new OperationResult(OperationStatusTypes.Allowed, result1);
                operationResult.Message = ex.Message;
            }

            DebugLogger.LogDebug("TraceabilityController.AfterJob(): End");
            return operationResult;
        }

        /// <summary>
        /// Process request and send response.
        /// </summary>
        /// <param name="data">Data sent from UI to get the folder explorer hierarchy</param>
        /// <param name="operation">Operation type</param>
        /// <returns>
        /// Operation conducted on Folder
        /// </returns>
        public OperationResult BeforeStartJob(string data, string operation)
        {
            DebugLogger.LogDebug("TraceabilityController.BeforeJobOperation(): Start");

            // ServiceAddress is joined directly to SERVICE_TRACEABILITY with no separator, so the
            // configured values must supply the slashes themselves.
            String appPath = System.Configuration.ConfigurationManager.AppSettings["ServiceAddress"];

            OperationResult operationResult = new OperationResult(OperationStatusTypes.Allowed);
            try
            {
                if (operation == "Rename")
                {
                    operationResult = Rename(data);
                }
                else if (operation == "Delete")
                {
                    operationResult = Delete(data);
                }
                else if (operation == "Move")
                {
                    operationResult = MoveItem(data);
                }
                else if (operation == "smartReport")
                {
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    Dictionary<string, string> settings = js.Deserialize<Dictionary<String, String>>(data);
                    // A null finalCollection here is serialized as the job data as it is.
                    SmartReportParamCollection finalCollection = GetSmartReportParam(settings);
                    // The UiGuid key is required. When it is missing, the exception is logged and
                    // the Allowed result is returned, so no job is started.
                    Request.Headers.Add(UI_GUID, settings["UiGuid"]);

                    // Denied with a JobEventResult hands the job URI and its serialized payload
                    // back to the caller to run.
                    operationResult = new OperationResult(OperationStatusTypes.Denied, new JobEventResult()
                    {
                        JobUri = string.Format("{0}{1}/Horizontal/SmartReport", appPath, SERVICE_TRACEABILITY),
                        JobData = CommonUtility.Serialize(finalCollection),
                        EventResult = JsonConvert.SerializeObject("")
                    });

                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }


            DebugLogger.LogDebug("TraceabilityController.BeforeJobOperation(): End");
            return operationResult;
        }


        #endregion

        public Task<CountableComponentResult> GetItemsCount(string customData)
        {
            DebugLogger.LogDebug("TraceabilityController.GetItemsCount: Passthrough");
            // Traceability reports all seven counts as zero and never does asynchronous work.
            return Task.FromResult<CountableComponentResult>(new CountableComponentResult());
        }

        #region Private Methods

        ///Find the folder object in current session corresponding to the given id
        public ScItemCollection FindFolderWithId(ScItemCollection scItemsCollection, string id)
        {
            DebugLogger.LogDebug("TraceabilityController.FindFolderWithId() :: Start");
            ScItemCollection currentCollection = null;
            if (null != scItemsCollection)
            {
                for (int loopCount = 0; loopCount < scItemsCollection.Count; loopCount++)
                {
                    // Items that are not ScFolderItem are skipped, and so are their subtrees.
                    ScFolderItem currentItem = scItemsCollection[loopCount] as ScFolderItem;
                    if (null != currentItem)
                    {
                        if (currentItem.id == id)
                        {
                            // A matching folder with no Children gets an empty collection
                            // attached, so the search can change the tree it is given. Callers can
                            // then add into the returned collection directly.
                            if (null == currentItem.Children)
                            {
                                currentItem.Children = new ScItemCollection();
                            }
                            currentCollection = currentItem.Children;
                            break;
                        }
                        else
                        {
                            currentCollection = FindFolderWithId(currentItem.Children, id);
                            if (null != currentCollection)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            DebugLogger.LogDebug("TraceabilityController.FindFolderWithId() :: End");
            return currentCollection;
        }

        /// Add a new item to current set of item in session
        public void AddScitemInSession(ScItem scItem, String parentPath)
        {
            DebugLogger.LogDebug("TraceabilityController.AddScitemInSession() :: Start");
            if (null != scItem)
            {
                ScItemCollection scitemCollection = TraceabilityInfoCollection;
                // "/" stands for the root, so the item is added at the top level. Any other value
                // is treated as a folder id.
                if (parentPath == "/")
                {
                    scitemCollection.Add(scItem);
                    TraceabilityInfoCollection = scitemCollection;
                }
                else
                {
                    ScItemCollection foundScitemCollection = FindFolderWithId(scitemCollection, parentPath);
                    // When no folder has that id, the item is dropped without notice and the
                    // session collection stays unchanged.
                    if (null != foundScitemCollection)
                    {
                        foundScitemCollection.Add(scItem);
                        // The whole root collection is assigned back, so the nested change is
                        // saved to the session.
                        TraceabilityInfoCollection = scitemCollection;
                    }
                }
            }
            DebugLogger.LogDebug("TraceabilityController.AddScitemInSession() :: End");
        }



        /// <summary>
        /// To get all folder explorer hierarchy i.e. all hyperlinks and svn files.
        /// </summary>
        /// <param name="fileType"> This parameter will be used to decide the if you need file to be returned or not. </param>
        public void GetAllFolderExplorerHierarchyJob(String fileType, String tokenKey)
        {
            DebugLogger.LogDebug("TraceabilityController.GetAllFolderExplorerHierarchyJob() : Start");

            // time taken to execute the operation
            long l_ticks = DateTime.Now.Ticks;

            try
            {
                ScItemCollection result = new ScItemCollection();

                FileManagementController fileManagementController = new FileManagementController();
                fileManagementController.ControllerContext = this.ControllerContext;
                // .Result blocks until the file management task finishes. The five trailing
                // arguments are passed as fixed values.
                result = fileManagementController.GetAllFolderExplorerHierarchyTask(fileType, tokenKey, false, false, false, false, "").Result;

                JsonSerializerSettings serializer = new JsonSerializerSettings();
                // TypeNameHandling.All writes type names into the JSON, so readers can restore the
                // derived ScItem types such as ScFolderItem from the cache.
                serializer.TypeNameHandling = TypeNameHandling.All;
                // The cache key is per token, and the entry expires after 24 hours.
                RedisHelper.SaveInCache(tokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_TRACEABILITY_JOB, JsonConvert.SerializeObject(result, serializer)
                    , TimeSpan.FromHours(24));
                   

            }
            catch (Exception ex) { DebugLogger.LogError(ex); }



            // end time
            l_ticks = DateTime.Now.Ticks - l_ticks;
            // The elapsed ticks are wrapped in a DateTime only to read the minute, second and
            // millisecond parts for the log.
            DateTime dt = new DateTime(l_ticks);
            DebugLogger.LogInfo("Time taken to TraceabilityController.GetAllFolderExplorerHierarchyJob is: " +
                dt.Minute.ToString() + " mins " +
                dt.Second.ToString() + " secs " +
                dt.Millisecond.ToString() + " millisec.");

            DebugLogger.LogDebug("TraceabilityController.GetAllFolderExplorerHierarchyJob() : End");

        }
        #endregion
    }
}
