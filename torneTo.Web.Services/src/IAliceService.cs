/*
 * Declares the WCF web contract for a chat assistant and the settings around it. Seven POST
 * operations under /aliceService/ each take one UserMessage from the JSON body and return an
 * AliceResult: a plain and a streaming-named route for each of three backends, plus an extra Azure
 * ChatGPT route. The other operations save, list and delete dynamic prompts, run a prompt query,
 * and store or read custom instructions, standalone admin settings and standalone licenses. Each
 * attribute's UriTemplate and HTTP method pick the route, so an implementing service must keep
 * these signatures for clients to reach it.
 */
using System;
using System.Collections.Generic;
using torneTo.BAL;
using System.Web.Http;
using System.ServiceModel;
using System.ServiceModel.Web;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.Alice;

namespace torneTo.Web.Services
{
    [ServiceContract]
    public interface IAliceService
    {
        /// <summary>
        /// Name fixes the WCF operation name, while the URL comes from UriTemplate plus POST, so
        /// renaming the C# method alone leaves the route unchanged.
        /// </summary>
        [OperationContract(Name = "AskUsingOpenAI")]
        [WebInvoke(UriTemplate = "/aliceService/askUsingOpenAI", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        AliceResult AskUsingOpenAI([FromBody] UserMessage chat);

        [OperationContract(Name = "AskUsingAmazonAI")]
        [WebInvoke(UriTemplate = "/aliceService/askUsingAmazonAI", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        AliceResult AskUsingAmazonAI([FromBody] UserMessage chat);

        /// <summary>
        /// The return type is an AliceResult serialized as one JSON object, the same shape the
        /// non-stream route returns, and the input is again the single UserMessage body.
        /// </summary>
        [OperationContract(Name = "AskUsingOpenAIStream")]
        [WebInvoke(UriTemplate = "/aliceService/askUsingOpenAIStream", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        AliceResult AskUsingOpenAIStream(UserMessage chat);

        [OperationContract(Name = "AskUsingAmazonAIStream")]
        [WebInvoke(UriTemplate = "/aliceService/askUsingAmazonAIStream", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        AliceResult AskUsingAmazonAIStream(UserMessage chat);

        [OperationContract(Name = "AskUsingAzureAIStream")]
        [WebInvoke(UriTemplate = "/aliceService/askUsingAzureAIStream", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        AliceResult AskUsingAzureAIStream(UserMessage chat);

        [OperationContract(Name = "AskUsingAzureAI")]
        [WebInvoke(UriTemplate = "/aliceService/askUsingAzureAI", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        AliceResult AskUsingAzureAI([FromBody] UserMessage chat);

        [OperationContract(Name = "AskUsingAzureAIChatGPT")]
        [WebInvoke(UriTemplate = "/aliceService/askUsingAzureAIChatGPT", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        AliceResult AskUsingAzureAIChatGPT(UserMessage chat);

        /// <summary>
        /// isoverwrite binds from the query string, and saveDPInfo, the only parameter missing from
        /// the template, is read from the JSON body; the default bare body style allows only one
        /// such body parameter.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/SaveDynamicPrompt?isoverwrite={isoverwrite}", Method = "POST",
             RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        torneTo.Web.Common.WAStatusCode SaveDynamicPrompt(SaveDPInfo saveDPInfo, bool isoverwrite);

        /// <summary>
        /// collectionId binds from the query, and projectId is not in the template, so it is read
        /// as the request body. For example, POST /GetSavedDynamicPromptInfo?collectionId=c1 with
        /// the JSON string "p1" as body.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetSavedDynamicPromptInfo?collectionId={collectionId}",
            Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        List<SaveDPInfo> GetSavedDynamicPromptInfo(string collectionId, string projectId);

        /// <summary>
        /// As in the route above, promptName travels in the query while ProjectId is the JSON body.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/DeleteDynamicPrompt?promptName={promptName}",
            Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        WAStatusCode DeleteDynamicPrompt(string promptName, string ProjectId);

        /// <summary>
        /// No request or response format is set, so the endpoint's web behavior settings decide how
        /// QueryDPInfo and the result are serialized, unlike the JSON routes around it.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/queriesDP", Method = "POST")]
        WorkitemInfowithQueryType ExecuteQueryDP(QueryDPInfo queryDPInfo);

        [OperationContract]
        [WebInvoke(UriTemplate = "/SaveCustomInstructions",
            Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        WAStatusCode SaveCustomInstructions(CopilotCustomInstructions instructions);

        /// <summary>
        /// A GET, so all four values come from the query string; component is an enum, which the
        /// query-string converter parses from its name.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetCopilotCustomInstructions?collectionId={collectionId}&projectId={projectId}&userId={userId}&component={component}",
            Method = "GET",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        CopilotCustomInstructions GetCopilotCustomInstructions(string collectionId, string projectId, string userId, CopilotComponent component);

        [OperationContract]
        [WebInvoke(UriTemplate = "/SaveAdminSettingsForStandalone",
            Method =  "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        WAStatusCode SaveAdminSettingsForStandalone(CopilotAdminSettingsStandalone instructions);

        /// <summary>
        /// Reads back what SaveAdminSettingsForStandalone posts, keyed by collectionId and
        /// projectId taken from the query of this GET.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetAdminSettingsForStandalone?collectionId={collectionId}&projectId={projectId}",
            Method = "GET",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        CopilotAdminSettingsStandalone GetCopilotAdminSettingsForStandalone(string collectionId, string projectId);

        [OperationContract]
        [WebInvoke(UriTemplate = "/AddStandaloneLicense",
            Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        StandaloneLicense AddStandaloneLicense(StandaloneLicense userLicense);

        /// <summary>
        /// emailAddress sits in the query string, so callers must URL-encode it, since a raw + in a
        /// query value is read as a space.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetStandaloneLicense?emailAddress={emailAddress}",
            Method = "GET",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        StandaloneLicense GetStandaloneLicense(string emailAddress);
    }
}
