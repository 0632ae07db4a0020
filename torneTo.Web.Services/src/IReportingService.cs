/*
 * Declares a WCF REST contract with four POST operations that build smart report sections for
 * queries, baselines, reviews and traceabilities. Each takes a SmartSectionCollection from the
 * JSON body and returns a SmartReportResultCollection. Three of them also read a tzOffset float
 * from the query string.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.Report;
using System.Web.Http;

namespace torneTo.Web.Services
{
    [ServiceContract]
    public interface IReportingService
    {
        /// <summary>
        /// The OperationContract Name fixes the operation name separately from the method name.
        /// tzOffset is bound from the query variable of the same name.
        /// </summary>
        [OperationContract(Name = "GenerateSmartSectionOfQueries")]
        [WebInvoke(UriTemplate = "/report/queries/smartsection?tzOffset={tzOffset}", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        SmartReportResultCollection GenerateSmartSectionOfQueries(SmartSectionCollection smartSectionCollection, [FromUri] float tzOffset = 0);

        [OperationContract(Name = "GenerateSmartSectionOfBaselines")]
        [WebInvoke(UriTemplate = "/report/baselines/smartsection?tzOffset={tzOffset}", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        SmartReportResultCollection GenerateSmartSectionOfBaselines(SmartSectionCollection smartSectionCollection, [FromUri] float tzOffset = 0);

        [OperationContract(Name = "GenerateSmartSectionOfReviews")]
        [WebInvoke(UriTemplate = "/report/reviews/smartsection?tzOffset={tzOffset}", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        SmartReportResultCollection GenerateSmartSectionOfReviews(SmartSectionCollection smartSectionCollection, [FromUri] float tzOffset = 0);

        /// <summary>
        /// Unlike the other three, this route has no tzOffset variable, so the body collection is
        /// its only input.
        /// </summary>
        [OperationContract(Name = "GenerateSmartSectionOfTraceabilities")]
        [WebInvoke(UriTemplate = "/report/traceabilities/smartsection", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        SmartReportResultCollection GenerateSmartSectionOfTraceabilities(SmartSectionCollection smartSectionCollection);



    }
}
