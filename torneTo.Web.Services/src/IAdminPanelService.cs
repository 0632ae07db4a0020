using torneTo.Web.Common;
using torneTo.Web.Common.Entities.Audit;
using torneTo.Web.Common.Entities.DateTime;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web.Http;

namespace torneTo.Web.Services
{
    /// <summary>
    /// WCF contract for tenant settings, data copy, migration, report export and audit trail
    /// operations, exposed as JSON web endpoints.
    /// </summary>
    [ServiceContract]
    public interface IAdminPanelService
    {        
        #region Tenant - Settings APIs                

        /// <summary>
        /// Gets the date time patterns
        /// </summary>
        /// <returns></returns>
        [OperationContract(Name = "GetDateTimePatterns")]
        [WebInvoke(UriTemplate = "/GetDateTimePatterns", Method = "POST", RequestFormat = WebMessageFormat.Json,
         ResponseFormat = WebMessageFormat.Json)]
        DateTimePattern GetDateTimePatterns();

        /// <summary>
        /// Get mr users account
        /// </summary>
        /// <returns></returns>
        [OperationContract(Name = "GetMrUsersAccount")]
        [WebInvoke(UriTemplate = "/GetMrUsersAccount", Method = "POST", RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        string GetMrUsersAccount();

        /// <summary>
        /// Method to Get Individual Settings inside a collection
        /// </summary>
        [OperationContract(Name = "GetCollectionSettingsByName")]
        [WebInvoke(Method = "GET", UriTemplate = "/CollectionSettings")]
        string GetCollectionSettingsByName();

        /// <summary>
        /// Method to Get Individual General Settings by key
        /// </summary>
        [OperationContract(Name = "GetGeneralSettingsByName")]
        [WebInvoke(Method = "GET", UriTemplate = "/GetGeneralSettingsByName?key={key}&settingsType={settingsType}")]
        string GetGeneralSettingsByName(string key, SettingsType settingsType);


        /// <summary>
        /// Method to Update the collection settings module and persist in DB
        /// </summary>
        [OperationContract(Name = "UpdateCollectionSettings")]
        [WebInvoke(UriTemplate = "/UpdateCollectionSettings", Method = "POST",
         RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool UpdateCollectionSettings(string moduleJson);

        /// <summary>
        /// Method to Get All the Work Item Types of the System
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetAllWorkItemTypes", Method = "GET", RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        List<string> GetAllWorkItemTypes();

        /// <summary>
        /// Method to Get All the Fields for the specified WorkItem Type.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetWorkItemFieldsByWorkItemType", Method = "GET", RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        List<WorkItemFieldsInfo> GetWorkItemFieldsByWorkItemType();

        /// <summary>
        /// Method to Get All the Link Types used across the System.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetAllLinkTypes", Method = "GET", RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        List<string> GetAllLinkTypes();

        #endregion

        #region Copy Data
        /// <summary>
        /// Copies the data from the primary persistence.
        /// </summary>
        /// <returns></returns>
        [OperationContract(Name = "CopyDataFromPrimaryPersistence")]
        [WebInvoke(UriTemplate = "/CopyDataFromPrimaryPersistence", Method = "POST",
            RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool CopyDataFromPrimaryPersistence();

        /// <summary>
        /// Copies the data from the secondary persistence.
        /// </summary>
        /// <returns></returns>
        [OperationContract(Name = "CopyDataFromSecondaryPersistence")]
        [WebInvoke(UriTemplate = "/CopyDataFromSecondaryPersistence", Method = "POST",
            RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool CopyDataFromSecondaryPersistence();

        #endregion

        #region Migrate Scripts
        /// <summary>
        /// Converts the TFS mr data into mongo. Selected projects in tfs and the tenant must be same.
        /// </summary>
        /// <param name="projectInfo"></param>
        /// <returns></returns>
        [OperationContract(Name = "MigrateLegacyReviewsToMongo")]
        [WebInvoke(UriTemplate = "/MigrateLegacyReviewsToMongo", Method = "POST",
            RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        WAStatusCode MigrateLegacyReviewsToMongo(ProjectInfo projectInfo);


        #endregion

        #region Zip Download

        /// <summary>
        /// Builds review reports for the date range; tzOffset is read from the query string and
        /// defaults to 0.
        /// </summary>
        [OperationContract(Name = "GenerateReviewReportsZip")]
        [WebInvoke(UriTemplate = "/GenerateReviewReportsZip?fromDate={fromDate}&toDate={toDate}&tzOffset={tzOffset}", Method = "POST",
            RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        WAStatusCode GenerateReviewReportsZip(ProjectInfo projectInfo, DateTime fromDate, DateTime toDate, [FromUri]float tzOffset = 0.0f);


        #endregion


        #region AuditTrail

        /// <summary>
        /// timeZoneOffset is passed in from the query string on a GET request.
        /// </summary>
        [OperationContract(Name = "FetchAuditTrail")]
        [WebInvoke(UriTemplate = "/FetchAuditTrail?timeZoneOffset={timeZoneOffset}", Method = "GET",
            RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        AuditTrail FetchAuditTrail(float timeZoneOffset);

        /// <summary>
        /// collectionId comes from the query string and the audit entries come from the JSON body.
        /// </summary>
        [OperationContract(Name = "UpdateAuditTrail")]
        [WebInvoke(UriTemplate = "/UpdateAuditTrail?collectionId={collectionId}", Method = "POST",
            RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool UpdateAuditTrail([FromUri]string collectionId, [FromBody]List<AuditTrailInfo> auditTrailInfos);

        #endregion
    }
}
