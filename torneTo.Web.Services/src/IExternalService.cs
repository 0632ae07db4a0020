using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web.Http;
using torneTo.BAL;
using torneTo.BAL.Models.ExternalService;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.IgPlugin;
using torneTo.Web.Persistence;

namespace torneTo.Web.Services
{
    /// <summary>
    /// This interface contains all external services
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.NotAllowed)]
    public interface IExternalService
    {
        /// <summary>
        /// Create baseline
        /// </summary>
        /// <param name="newBaselineParam"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
             RequestFormat = WebMessageFormat.Json,
             ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "api/baseline/create")]
        ExternalServiceResponse CreateBaseline([FromBody]BaselineExternalParam newBaselineParam);

        /// <summary>
        /// Create baseline by version
        /// </summary>
        /// <param name="newBaselineParam"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
             RequestFormat = WebMessageFormat.Json,
             ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "api/v2/baseline/create")]
        ExternalServiceResponse CreateBaselineByVersion([FromBody]BaselineExternalParam newBaselineParam);

        /// <summary>
        /// Get a baseline
        /// </summary>
        /// <param name="newBaselineParam"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "api/baseline/info")]
        ExternalServiceBaselineInfos GetBaselineInfo([FromBody]BaselineExternalParam newBaselineParam);

        /// <summary>
        /// Delete baseline by its baselineid(display version)
        /// </summary>
        /// <param name="newBaselineParam"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
                 RequestFormat = WebMessageFormat.Json,
                 ResponseFormat = WebMessageFormat.Json,
                 UriTemplate = "api/baseline/delete")]
        ExternalServiceResponse DeleteBaseline([FromBody]BaselineExternalParam newBaselineParam);

        /// <summary>
        /// Get all baselines
        /// </summary>
        /// <param name="newBaselineParam"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "api/baseline/get")]
        ExternalServiceGetAllBaselines GetAllBaselines([FromBody]AllBaselinesExternalParam newBaselineParam);

        /// <summary>
        /// Generate report for baselines
        /// </summary>
        /// <param name="baselineSmartReportParam">Generate baseline smart report based on input parameter</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "api/baseline/smartreport")]
        ExternalServiceResponse GenerateBaselineSmartReport([FromBody]BaselineSmartReportExternalParam baselineSmartReportParam);

        /// <summary>
        /// Create SmartDocs
        /// </summary>
        /// <param name="smartDocs"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
             RequestFormat = WebMessageFormat.Json,
             ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "api/smartdocs/create")]
        ExternalServiceResponse CreateSmartDocs([FromBody]SmartDocsExternalParam smartDocs);

        /// <summary>
        /// Update SmartDocs
        /// </summary>
        /// <param name="smartDocs"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
                   RequestFormat = WebMessageFormat.Json,
                   ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "api/smartdocs/update")]
        ExternalServiceResponse UpdateSmartDocs([FromBody]SmartDocsExternalParam smartDocs);

        /// <summary>
        /// Generate smart report
        /// </summary>
        /// <param name="smartReport"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
                 RequestFormat = WebMessageFormat.Json,
                 ResponseFormat = WebMessageFormat.Json,
                 UriTemplate = "api/smartreport/generate")]
        ExternalServiceResponse GenerateSmartReport([FromBody]SmartReportExternalParam smartReport);

        /// <summary>
        /// Gets a stream
        /// </summary>
        /// <param name="guid">ID of the Artifact version.</param>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "api/artifact/download?guid={guid}")]
        Stream DownloadArtifact(string guid);

        /// <summary>
        /// Batch fetch review ids for given list of references
        /// </summary>
        /// <param name="reviewMngtParam"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
                 RequestFormat = WebMessageFormat.Json,
                 ResponseFormat = WebMessageFormat.Json,
                 UriTemplate = "api/reviewmanagement/getreviewids/batch")]
        ExternalServiceReviewIds GetReviewIdsInBatch([FromBody]ReviewManagementExternalParam reviewMngtParam);

        /// <summary>
        /// Get review details for given review id
        /// </summary>
        /// <param name="reviewMngtParam"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
                RequestFormat = WebMessageFormat.Json,
                ResponseFormat = WebMessageFormat.Json,
                UriTemplate = "api/reviewmanagement/getreviewDetails")]
        ExternalServiceReviewDetails GetReviewDetails([FromBody]ReviewManagementExternalParam reviewMngtParam);

        /// <summary>
        /// Batch fetch review details for given review id list
        /// </summary>
        /// <param name="reviewMngtParam"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
                     RequestFormat = WebMessageFormat.Json,
                     ResponseFormat = WebMessageFormat.Json,
                     UriTemplate = "api/reviewmanagement/info/batch")]
        ExternalServiceReviewDetails GetReviewDetailsInBatch([FromBody]ReviewManagementExternalParam reviewMngtParam);

        /// <summary>
        /// Get API version
        /// </summary>
        /// <returns>API version</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "api/version/get")]
        ExternalServiceResponse GetApiVersion();
    }
}
