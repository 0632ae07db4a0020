using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web;
using System.Web.Http;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.IgPlugin;
using torneTo.Web.Common.Entities.JQX_FoldersAndFilesTreeDropDown;
using torneTo.Web.Persistence;

namespace torneTo.Web.Services
{
    /// <summary>
    /// Sessions are forbidden, so each call must carry everything it needs. The binding must also
    /// be one that works without sessions, which webHttp does. Operations that take several inputs
    /// pull the extras from the query string via UriTemplate, leaving one body parameter.
    /// Operations that set no RequestFormat or ResponseFormat use the endpoint behaviour's defaults
    /// rather than JSON.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.NotAllowed)]
    public interface ICommonService
    {
        /// <summary>
        /// Send email
        /// </summary>
        /// <param name="emailParam"></param>
        /// <returns></returns>
        [OperationContract(Name = "SendEmail")]
        [WebInvoke(UriTemplate = "/common/SendEmail"
        , Method = "POST")]
        WAStatusCode SendEmail(EmailInfo emailParam);

        /// <summary>
        /// Test Operation Contract
        /// </summary>
        /// <param name="reportGenerationParameters"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/common/savesmartreport"
        , Method = "POST")]
        DifferenceReportOutput GenerateBaselineSmartReport(ReportGenerationParameters reportGenerationParameters);


        /// <summary>
        /// Uploads a file to document management. 
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
                  ResponseFormat = WebMessageFormat.Json,
                  RequestFormat = WebMessageFormat.Json,
                  UriTemplate = "/common/uploadfiletodocumentmanagement"
        )]
        DocumentManagementResponse UploadFileToDocumentManagement(Web.Common.Entities.UploadFile uploadFile);

        /// <summary>
        /// Gets configuration file stored in DMS. 
        /// </summary>
        /// <param name="module">File.</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
        ResponseFormat = WebMessageFormat.Json,
        RequestFormat = WebMessageFormat.Json,
        UriTemplate = "/report/configuration?configurationItem={configurationItem}"
        )]
        SmartReportConfiguration GetSmartReportConfigurationData(FileType module, string configurationItem);

        /// <summary>
        /// Gets Word Import ruleset from config file. 
        /// </summary>
        /// <param name="module">File.</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
        ResponseFormat = WebMessageFormat.Json,
        RequestFormat = WebMessageFormat.Json,
        UriTemplate = "/report/wordimport/rulesets"
        )]
        WordImportRuleset GetWordImportConfigurationData(FileType module);

        /// <summary>
        /// Creates Smart Report Configuration file.  
        /// </summary>
        /// <param name="fileName">File.</param>
        /// <param name="module">File.</param>
        /// <param name="fileContent">File.</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
        UriTemplate = "/report/createSmartReportConfigurationFile?fileName={fileName}&module={module}"
        )]
        string CreateSmartReportConfigurationFile([FromUri]string fileName, [FromUri]string module, string fileContent);

        /// <summary>
        /// Updates Smart Report Configuration file.  
        /// </summary>
        /// <param name="fileContent">File.</param>
        /// <param name="fullFileName">File.</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
        UriTemplate = "/report/UpdateSmartReportConfigurationFile?fullFileName={fullFileName}"
        )]
        string UpdateSmartReportConfigurationFile(string fileContent, [FromUri]string fullFileName);

        /// <summary>
        /// Reads Smart Report Configuration file.  
        /// </summary>
        /// <param name="fileName">File.</param>
        /// <param name="module">File.</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET",
        UriTemplate = "/report/readSmartReportConfigurationFile?fileName={fileName}&module={module}"
        )]
        string ReadSmartReportConfigurationFile(string fileName, string module);

        /// <summary>
        /// Gets configuration file stored in DMS. 
        /// </summary>
        /// <param name="configurationItem">Configuration item name.</param>
        /// <param name="module">Module type.</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
        ResponseFormat = WebMessageFormat.Json,
        RequestFormat = WebMessageFormat.Json,
        UriTemplate = "/report/allOtherConfiguration?configurationItem={configurationItem}"
        )]
        List<string> GetSmartReportAllOtherConfigurationData(FileType module, string configurationItem);

        /// <summary>
        /// Get WorkItem comparision state
        /// Inbuild method for viewing the property values of the items on the the item (e.g. Requirement,MUT,Test Service and Test Result)
        /// </summary>
        /// <param name="workItemComparisionModelCollection"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "workitem/comparision/state")]
        string GetWorkItemComparisionState(string workItemComparisionModelCollection);

        /// <summary>
        /// Gets folders and files by configuration. 
        /// </summary>
        /// <param name="fileTypes">File types.</param>
        /// <param name="selectFilePluginConfig">select file config.</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/report/template/folders?selectFilePluginConfig={selectFilePluginConfig}"
        )]
        FoldersCollection GetFoldersAndFilesByConfiguration(string[] fileTypes, SelectFilePluginConfig selectFilePluginConfig);

        /// <summary>
        /// Gets DMS folders. 
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET",
        UriTemplate = "/dms/getfolders"
        )]
        DMSFoldersCollection GetDMSFolders();


        /// <summary>
        /// Uploads selected file on selected DMS folder. 
        /// </summary>
        /// <param name="fileData">File data.</param>
        /// <param name="selectFilePluginConfig">select file config.</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/report/myTemplate/uploadFile?selectFilePluginConfig={selectFilePluginConfig}"
        )]
        bool UploadTemplateFileByConfiguration(FileItem fileData, SelectFilePluginConfig selectFilePluginConfig);

        /// <summary>
        /// Gets all the test configurations
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetTestConfigurations"
        , Method = "GET")]
        List<TestConfigurationInfo> GetTestConfigurations();

        /// <summary>
        /// Register a MR User
        /// </summary>
        /// <param name="mrRegisterationUserInfo"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/RegisterMrUser"
        , Method = "POST"
        , ResponseFormat = WebMessageFormat.Json
        , RequestFormat = WebMessageFormat.Json)]
        WAStatusCode RegisterMrUser(MrRegisterationUserInfo mrRegisterationUserInfo);

        /// <summary>
        /// Get MR registered User
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetMrRegisteredUser"
        , Method = "POST")]
        MrUser GetMrRegisteredUser(string userId);

        /// <summary>
        /// To block the user after invalid attempts by storing the failed attempts count value
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
        ResponseFormat = WebMessageFormat.Json,
        RequestFormat = WebMessageFormat.Json,
        UriTemplate = "/BlockUserForInvalidAttempts?emailInfo={emailInfo}"
        )]
        WAStatusCode BlockUserForInvalidAttempts([FromBody]MrUser mrUser, [FromUri]string emailInfo);

        /// <summary>
        /// Gets User defined properties of a document
        /// </summary>
        /// <returns></returns>
        [OperationContract(Name = "GetUserDefinedProperties")]
        [WebInvoke(UriTemplate = "/GetUserDefinedProperties"
        , Method = "POST" 
        , ResponseFormat = WebMessageFormat.Json
        , RequestFormat = WebMessageFormat.Json)]
        DocumentPropertyModelCollection GetUserDefinedProperties(DocumentDefinedPropertiesRequestModel documentDefinedPropertiesRequestModel);

        /// <summary>
        /// Updates user defined properties.
        /// </summary>
        /// <param name="documentGuid">document guid.</param>
        /// <param name="udpCollection">user defined properties.</param>
        /// <returns></returns>
        [OperationContract(Name = "UpdateUserDefinedProperties")]
        [WebInvoke(UriTemplate = "/UpdateUserDefinedProperties?documentGuid={documentGuid}"
        , Method = "POST"
        , ResponseFormat = WebMessageFormat.Json
        , RequestFormat = WebMessageFormat.Json)]
        bool UpdateUserDefinedProperties([FromUri]string documentGuid, [FromBody]DocumentPropertyModelCollection udpCollection);

        /// <summary>
        /// Gets work item types by category
        /// </summary>
        /// <param name="category">Category</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetCategorySpecificWorkItemTypes?category={category}"
        , Method = "GET")]
        List<string> GetCategorySpecificWorkItemTypes(string category);

        /// <summary>
        /// Gets all the test configurations
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetTestConfigurationModels"
        , Method = "GET")]
        List<TestConfigModel> GetTestConfigurationModels();
    }
}
