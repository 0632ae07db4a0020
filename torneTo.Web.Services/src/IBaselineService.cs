/*
 * Declares the WCF web contract for work item baselines: creating, listing, fetching, renaming,
 * copying, reusing, restoring and merging them, comparing two baselines or one baseline with
 * current state, and building reports from comparisons. Baselines are named by label, passed as a
 * query value in most routes and as a path segment only in the rename route. Comparisons come in
 * two shapes: a page number and page size on GET, or a first and last index on POST with a
 * comparison collection carried in the body. Time-based routes take a tzoffset query value, typed
 * double on some and float on others.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using torneTo.Web.Common;
using torneTo.BAL;
using System.Collections.Generic;
using System.Web.Http;
using System.IO;
using System;
using System.Threading.Tasks;
using torneTo.Web.Common.Entities;

namespace torneTo.Web.Services
{
    [ServiceContract]
    public interface IBaselineService
    {
        #region TFS Baseline Methods
        /// <summary>
        /// Shares the /tfsbaselines?tzoffset= template with GetAllBaselines, and only POST versus
        /// GET tells the two apart, so both methods must keep their verbs for the routes to stay
        /// distinct.
        /// </summary>
        [OperationContract(Name = "CreateFromWorkItems")]
        [WebInvoke(UriTemplate = "/tfsbaselines?tzoffset={tzoffset}", Method = "POST")]
        Baseline CreateBaseline([FromBody] Baseline newBaseline, [FromUri] double tzoffset);

        /// <summary>
        /// The baseline arrives as a string body, strBaseline, instead of the typed Baseline of the
        /// route above, and the call returns a JobIdentity instead of the baseline.
        /// </summary>
        [OperationContract(Name = "CreateFromWorkItemsJobBased")]
        [WebInvoke(UriTemplate = "/tfsbaselinesjobbased?tzoffset={tzoffset}", Method = "POST")]
        JobIdentity CreateBaselineJobBased(string strBaseline, [FromUri] double tzoffset);

        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines?tzoffset={tzoffset}", Method = "GET")]
        ScItemCollection GetAllBaselines([FromUri] double tzoffset);

        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/baseline?label={label}&tzoffset={tzoffset}", Method = "GET")]
        Baseline GetBaseline([FromUri] string label, [FromUri] double tzoffset);

        /// <summary>
        /// Over HTTP an omitted useCacheUpdates key binds as false, not the C# default of true; the
        /// id list is the request body.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitemsbyids?shouldGetUpdateID={shouldGetUpdateID}&useCacheUpdates={useCacheUpdates}", Method = "POST")]
        WorkItemInfoCollection GetWorkItemsByIds([FromBody] List<int> workItemIds, bool shouldGetUpdateID = false, bool useCacheUpdates = true);
        #endregion

        #region Comparison

        /// <summary>
        /// The query keys fbl and sbl bind to fbaseline and sbaseline because the template
        /// variables, not the key names, carry the parameter names. For example,
        /// ?fbl=A&amp;sbl=B&amp;pageNumber=2&amp;pageSize=50 asks for page 2, at 50 per page, of A
        /// compared with B.
        /// </summary>
        [OperationContract(Name = "GetBaselineComparisonResult")]
        [WebInvoke(UriTemplate = "/tfsbaselines/compare?fbl={fbaseline}&sbl={sbaseline}&pageNumber={pageNumber}&pageSize={pageSize}&isContextualComparison={isContextualComparison}", Method = "GET")]
        BaselineWorkItemComparisonResultCollection GetBaselineComparisonResult(string fbaseline, string sbaseline, int pageNumber, int pageSize, bool isContextualComparison);

        /// <summary>
        /// Uses the same fbl and sbl keys as the paged comparisons but takes no paging values and
        /// returns a plain int.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/baselinecomparecount?fbl={fbaseline}&sbl={sbaseline}", Method = "GET")]
        int GetBaselineComparisonCount(string fbaseline, string sbaseline);

        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/baselinecomparequerytypecount?fbl={fbaseline}&sbl={sbaseline}", Method = "GET")]
        int GetBaselineComparisonQueryTypeCount(string fbaseline, string sbaseline);

        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/comparebaselinequery?fbl={fbaseline}&sbl={sbaseline}&pageNumber={pageNumber}&pageSize={pageSize}&isContextualComparison={isContextualComparison}", Method = "GET")]
        BaselineWorkItemComparisonResultCollection GetBaselineQueryComparisonResult(string fbaseline, string sbaseline, int pageNumber, int pageSize, bool isContextualComparison);

        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/comparewithcurr?bl={baseline}&pageNumber={pageNumber}&pageSize={pageSize}&isContextualComparison={isContextualComparison}&comparedBaselineType={comparedBaselineType}", Method = "GET")]
        BaselineWorkItemComparisonResultCollection GetBaselineComparisonResultWithCurrentState(string baseline, int pageNumber, int pageSize, bool isContextualComparison, string comparedBaselineType);

        /// <summary>
        /// The index range binds from the query, and gridData, the only parameter missing from the
        /// template, is read as the request body.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/comparewithcurrbypagesize?bl={baseline}&firstIndex={firstIndex}&lastIndex={lastIndex}", Method = "POST")]
        BaselineWorkItemComparisonResultCollection GetBaselineComparisonResultWithCurrentStateByPageSize(string baseline, int firstIndex, int lastIndex, BaselineWorkItemComparisonResultCollection gridData);

        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/comparewithbaselinebypagesize?fbl={fbaseline}&sbl={sbaseline}&firstIndex={firstIndex}&lastIndex={lastIndex}", Method = "POST")]
        BaselineWorkItemComparisonResultCollection GetBaselineComparisonResultWithBaseLineByPageSize(string fbaseline, string sbaseline, int firstIndex, int lastIndex, BaselineWorkItemComparisonResultCollection gridData);

        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/comparewithquerybaselinebypagesize?fbl={fbaseline}&sbl={sbaseline}&firstIndex={firstIndex}&lastIndex={lastIndex}", Method = "POST")]
        BaselineWorkItemComparisonResultCollection GetQueryBaselineComparisonResultWithBaseLineByPageSize(string fbaseline, string sbaseline, int firstIndex, int lastIndex, BaselineWorkItemComparisonResultCollection gridData);

        /// <summary>
        /// When onlyFlat is omitted from the query it binds as false, which here matches the C#
        /// default.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/queries?onlyFlat={onlyFlat}", Method = "GET")]
        WIQueryFolderCollection GetQueries(bool onlyFlat = false);

        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/workitems/compareparts", Method = "POST")]
        WorkItemComparisonResult GetWorkItemComparisonResultByParts([FromBody] WorkItemsToCompare workItemsToCompare);

        /// <summary>
        /// tzoffset is a float here but a double in the create, list and report routes; the
        /// query-string converter parses either from the same text, such as 5.5.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/workitems/revisions?wiid={wiid}&tzoffset={tzoffset}", Method = "GET")]
        RevisionInfoCollection GetAllRevisionInfo(int wiid, [FromUri] float tzoffset);

        /// <summary>
        /// Both flags bind as false when their keys are omitted, which matches their C# defaults.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/workitems/updates?wiid={wiid}&tzoffset={tzoffset}&fetchedLatest={fetchedLatest}&isSmartView={isSmartView}", Method = "GET")]
        UpdateIdInfoCollection GetAllUpdateInfo(int wiid, [FromUri] float tzoffset, bool fetchedLatest = false, bool isSmartView = false);
        #endregion

        #region Report
        /// <summary>
        /// The template variables fb and sb bind to the parameters of those names, while the query
        /// keys stay fbl and sbl as in the other comparison routes.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/compareforreport?fbl={fb}&sbl={sb}&issumarize={issumarize}&showallworkitems={showallworkitems}&tzoffset={tzoffset}", Method = "GET")]
        BaselineComparisonResult GetBaselinesWorkItemComparisonForReport(string fb, string sb, bool issumarize, bool showallworkitems, [FromUri] double tzoffset);
        #endregion

        #region "Restore Baseline"

        /// <summary>
        /// A GET with no arguments that returns a Baseline; this contract does not pass in which
        /// baseline is meant.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/RestoreBaseline", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Baseline RestoreBaseline();

        #endregion

        #region "Copy Baseline"

        /// <summary>
        /// A task-returning operation: WCF sends the response once the task completes, with the
        /// CopyBaselineResult as JSON. Clients must post to the exact literal
        /// /tfsbaselines/CopyeBaseline.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/CopyeBaseline", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Task<CopyBaselineResult> CopyBaseline([FromBody] CopyParam copyParam);

        #endregion

        /// <summary>
        /// Returning Stream makes WCF write the bytes straight into the response body instead of
        /// serializing an object.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/downloadfiles", Method = "GET")]
        Stream DownloadFileFromTfsServer();

        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/exists?label={label}", Method = "GET")]
        bool IsBaselineNameExists(string label);

        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/workitems/comparelinkspart", Method = "POST")]
        WorkItemComparisonResult GetWorkItemLinksComparisonPart([FromBody] WorkItemsToCompare workItemsToCompare);

        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/differencereport", Method = "POST")]
        DifferenceReportOutput GenerateDifferenceReport([FromBody] ReportGenerationParameters reportGenerationParameters);

        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/differencereportmodelpopulation", Method = "POST")]
        ReportGenerationParameters PerformDifferenceReportOperation([FromBody] ReportGenerationParameters reportGenerationParameters);

        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/detailedreport", Method = "POST")]
        DifferenceReportOutput GenerateBaselineDetailedReport([FromBody] ReportGenerationParameters reportGenerationParameters);

        /// <summary>
        /// The current label is the path segment after /tfsbaselines, and the new one travels
        /// inside the Baseline body. Literal routes at the same depth, such as
        /// /tfsbaselines/ReuseBaseline, match before this variable segment.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/{label}", Method = "POST")]
        WAStatusCode RenameBaseline([FromUri] string label, Baseline baselineWithNewlabel);

        #region Reuse Baseline
        /// <summary>
        /// Takes the same CopyParam and returns the same task result type as CopyBaseline, on its
        /// own route.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/ReuseBaseline", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Task<CopyBaselineResult> ReuseBaseline([FromBody] CopyParam copyParam);
        #endregion

        /// <summary>
        /// CopyParam also drives this lookup, so that type's fields are shared by copy, reuse and
        /// this work item fetch.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitems/asofdate", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        WorkItemInfoCollection GetAllWorkItemsByAsofDate([FromBody] CopyParam copyParam);

        /// <summary>
        /// The template variable is tzoffset while the parameter is tzOffset; WCF matches template
        /// variables to parameters without regard to case, and an omitted key binds as 0.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/workitem/links?tzoffset={tzoffset}", Method = "POST")]
        ExportFileResult GetLinksHierarchy(SmartReportParamCollection workItemInfos, [FromUri] float tzOffset = 0f);

        /// <summary>
        /// No Method is set, so WebInvoke's default of POST applies; isParamInt is a query value
        /// and the list of paths is the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/UpdateBaselineInfoInReview?isParamInt={isParamInt}")]
        BindingInfoCollection UpdateBaselineInfoInReview([FromUri] bool isParamInt, List<string> lstRelServerPath);

        /// <summary>
        /// Six query values, typed as two ints, a double and three bools, drive this GET; no
        /// baseline label is among the arguments.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/merge?direction={direction}&fieldTypes={fieldTypes}&tzoffset={tzoffset}&isAllLinks={isAllLinks}&isAllAttachments={isAllAttachments}&isSource={isSource}", Method = "GET")]
        string MergeBaseline([FromUri] int direction, [FromUri] int fieldTypes, [FromUri] double tzoffset, [FromUri] bool isAllLinks, [FromUri] bool isAllAttachments, [FromUri] bool isSource);

        [OperationContract]
        [WebInvoke(UriTemplate = "/GetLinkComparisonConfiguration", Method = "GET")]
        LinkComparisonConfiguration GetLinkComparisonConfiguration();

        /// <summary>
        /// A parameterless GET that returns a bool and, like the configuration route above it,
        /// takes no baseline label.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/tfsbaselines/comparebaselinesetting", Method = "GET")]
        bool CompareBaselineSetting();
    }
}
