/*
 * Declares the WCF web contract behind the traceability grid, the horizontal matrix, its
 * smart-report export, test-result attachments and the test plan and suite lookups. WebInvoke maps
 * each operation to a route and verb: every POST here reads one parameter from the request body,
 * and any tzoffset comes from the query string as a float, while the GET operations take only
 * query values.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web.Http;

namespace torneTo.Web.Services
{
    [ServiceContract]
    public interface ITraceabilityService
    {
        [OperationContract]
        [WebInvoke(UriTemplate = "/Traceability/GetGridDataSource", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        TraceabilityGridDataSource GetTraceabilityGridDataSource(TraceabilityMatrixQueryTypeField tmCustomField);

        [OperationContract]
        [WebInvoke(UriTemplate = "/Traceability/GetWIQueryDataSource", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        TraceabilityGridDataSource GetWIQueryDataSource(TraceabilityMatrixCustomeFields tmCustomeFields);

        /// <summary>
        /// Unlike the grid operations, this one and the next set no request or response format, so
        /// the endpoint's default applies and callers must match it rather than assume JSON.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/Horizontal/GetHorizontalMatrixQueryTypeDataSource?tzoffset={tzoffset}", Method = "POST")]
        HorizontalMatrixDataSource GetHorizontalMatrixQueryTypeDataSource(HorizontalMatrixQueryTypeField hmQueryTypeField, [FromUriAttribute]float tzoffset = 0);

        [OperationContract]
        [WebInvoke(UriTemplate = "/Horizontal/GetHorizontalMatrixQueryBasedTypeDataSource?tzoffset={tzoffset}", Method = "POST")]
        HorizontalMatrixDataSource GetHorizontalMatrixQueryBasedTypeDataSource(List<HorizontalMatrixQueryBasedTypeField> hmQueryTypeFields, [FromUriAttribute]float tzoffset = 0);

        [OperationContract]
        [WebInvoke(UriTemplate = "/Horizontal/GetHorizontalMatrixTypedDataSource?tzoffset={tzoffset}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        HorizontalMatrixDataSource GetHorizontalMatrixTypedDataSource(List<HorizontalMatrixCustomField> hmCustomFields, [FromUriAttribute]float tzoffset = 0);

        /// <summary>
        /// The route says TestReportDatasource while the method says TestReportingDatasource, so
        /// clients must use the route; the body type is the same as for
        /// GetHorizontalMatrixTypedDataSource.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/Horizontal/GetHorizontalMatrixTestReportDatasource?tzoffset={tzoffset}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        HorizontalMatrixDataSource GetHorizontalMatrixTestReportingDatasource(List<HorizontalMatrixCustomField> hmCustomFields, [FromUriAttribute]float tzoffset = 0);

        /// <summary>
        /// The same signature is declared on IVariantManagementService under another route; here
        /// tzoffset has no C# default, and a left-out query value binds as 0.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/Horizontal/SmartReport?tzoffset={tzoffset}", Method = "POST")]
        ExportFileResult GetHMSmartReportDatasource(SmartReportParamCollection workItemInfos, [FromUriAttribute]float tzoffset);

        [OperationContract]
        [WebInvoke(UriTemplate = "/GetTestResultAttachmentContent", Method = "POST")]
        Web.Common.Entities.AttachmentInfo GetTestResultAttachmentContent(Web.Common.Entities.AttachmentInfo attachmentInfos);

        [OperationContract]
        [WebInvoke(UriTemplate = "/Horizontal/GetTestPlansOfProject", Method = "GET")]
        List<ItemHierarchy> GetTestPlansOfProject();

        /// <summary>
        /// planId is matched from the query string by the UriTemplate; a GET carries no body, so
        /// all input must come through the URL.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/Horizontal/GetTestSuitesByPlanId?planId={planId}", Method = "GET")]
        List<ItemHierarchy> GetTestSuitesByPlanId([FromUriAttribute]int planId);

        [OperationContract]
        [WebInvoke(UriTemplate = "/GetTestApiConfigurationofOrganization", Method = "GET")]
        TestRunInputParameter GetTestApiConfigurationofOrganization();
    }
}
