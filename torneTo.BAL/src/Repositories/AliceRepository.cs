/*
 * Serves the assistant's requests. Chat calls pick OpenAI or Azure OpenAI and either wait for the
 * full answer or start a background task that writes the answer into the notification store and
 * return at once. A new client is built from the app settings on every call. The prompt,
 * instruction, settings and query members go through the persistence server given to the
 * constructor. The licence members call the token service over HTTP.
 */
using System;
using System.ClientModel;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Azure.AI.OpenAI;
using Newtonsoft.Json;
using OpenAI;
using OpenAI.Chat;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.Alice;
using torneTo.Web.Persistence;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// The AI assistant: chat over OpenAI or Azure OpenAI (endpoint, key and, for OpenAI, nothing else
    /// from the settings; the Azure deployment is the message's model), the dynamic prompts, custom
    /// instructions and standalone admin settings kept through the persistence server, the work items
    /// of a prompt's query, and the standalone licences of the licence token service.
    /// A streamed answer is written to Redis under the message's stream id as it grows, ending in
    /// "$eos$" ("$length$" when cut at the length limit), with the tokens used under ":tokenConsumed".
    /// </summary>
    public class AliceRepository
    {
        /// <summary>
        /// These are app setting keys. GetChatClient needs both the endpoint and the key of the
        /// chosen service.
        /// </summary>
        private const string CONST_OPENAI_ENDPOINT = "Copilot4DevOps.OpenAI.Endpoint";
        private const string CONST_OPENAI_KEY = "Copilot4DevOps.OpenAI.ApiKey";
        private const string CONST_AZURE_OPENAI_ENDPOINT = "Copilot4DevOps.AzureOpenAI.Endpoint";
        private const string CONST_AZURE_OPENAI_KEY = "Copilot4DevOps.AzureOpenAI.ApiKey";
        /// <summary>
        /// Base address of the licence token service; the /tokens/... paths are appended to it as
        /// plain text.
        /// </summary>
        private const string CONST_LICENSE_TOKEN_SERVICE = "CopilotLicenseTokenServiceAddress";
        /// <summary>
        /// Fixed text returned as Message by the two methods that make no AI call.
        /// </summary>
        private const string CONST_AMAZON_STAND_IN = "Amazon AI is a stand-in here: no Amazon client library is available, so no answer was asked for.";
        /// <summary>
        /// Passed with every write of a streamed answer and of its token count.
        /// </summary>
        private static readonly TimeSpan StreamLifetime = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Null when the parameterless constructor is used. Only the chat and licence members work
        /// without it.
        /// </summary>
        private IPersistenceServer mPersistenceServer;

        public AliceRepository() { }

        public AliceRepository(IPersistenceServer persistenceServer)
        {
            mPersistenceServer = persistenceServer;
        }

        #region AI chat
        /// <summary>
        /// Each of the five public ask methods here comes down to Ask or AskStream and only chooses
        /// the service. AskUsingAzureAIChatGPT does exactly what AskUsingAzureAI does.
        /// </summary>
        public AliceResult AskUsingOpenAI(UserMessage chat) => Ask(chat, false);

        public AliceResult AskUsingAzureAI(UserMessage chat) => Ask(chat, true);

        public AliceResult AskUsingAzureAIChatGPT(UserMessage chat) => Ask(chat, true);

        public AliceResult AskUsingOpenAIStream(UserMessage chat) => AskStream(chat, false);

        public AliceResult AskUsingAzureAIStream(UserMessage chat) => AskStream(chat, true);

        /// <summary>
        /// Makes no call and writes nothing under the stream id. It answers Success false with the
        /// fixed text, and the conversation id is empty when chat or its id is null.
        /// </summary>
        public AliceResult AskUsingAmazonAI(UserMessage chat) => new AliceResult { Success = false, Message = CONST_AMAZON_STAND_IN, ConversationId = chat?.ConversationId ?? string.Empty };

        public AliceResult AskUsingAmazonAIStream(UserMessage chat) => AskUsingAmazonAI(chat);

        /// <summary>The whole answer at once; a missing endpoint or key, or a failed call, gives Success false and the reason.</summary>
        private AliceResult Ask(UserMessage chat, bool azure)
        {
            // When the message has no conversation id, a new GUID is used, so this result always
            // carries one. RedisStreamId is echoed back, or empty when absent.
            AliceResult result = new AliceResult { ConversationId = chat.ConversationId ?? Guid.NewGuid().ToString(), RedisStreamId = chat.RedisStreamId ?? string.Empty };
            try
            {
                // Sends a single user message with the query text (empty when null) and only the
                // temperature option; no earlier turns of the conversation are sent.
                ChatCompletion completion = GetChatClient(chat, azure).CompleteChat(new ChatMessage[] { new UserChatMessage(chat.Query ?? string.Empty) }, Options(chat));
                // The answer joins the text of all content parts, so parts "Hel" and "lo" give
                // "Hello". TokenCount is 0 when the service reports no usage.
                result.Message = string.Concat(completion.Content.Select(c => c.Text));
                result.TokenCount = completion.Usage?.TotalTokenCount ?? 0;
            }
            catch (Exception ex)
            {
                // Every failure ends here, including a missing setting or a malformed endpoint
                // address from GetChatClient, and the exception's message becomes the answer.
                DebugLogger.LogError(ex);
                result.Success = false;
                result.Message = ex.Message;
            }
            return result;
        }

        /// <summary>Starts the answer in the background into Redis under the message's stream id and answers at once.</summary>
        private AliceResult AskStream(UserMessage chat, bool azure)
        {
            AliceResult result = new AliceResult { ConversationId = chat.ConversationId ?? Guid.NewGuid().ToString(), RedisStreamId = chat.RedisStreamId ?? string.Empty };
            ChatClient client;
            try
            {
                // The client is built before the background task starts, so a configuration error
                // reaches the caller instead of being lost inside the task.
                client = GetChatClient(chat, azure);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                result.Success = false;
                result.Message = ex.Message;
                return result;
            }
            // The task is not awaited, and the result goes back without a Message. The text
            // reaches the caller only through the store under chat.RedisStreamId.
            Task.Run(() => StreamAnswer(client, chat));
            return result;
        }

        private static void StreamAnswer(ChatClient client, UserMessage chat)
        {
            // The whole text so far is rewritten on every update. For example, updates "Hel" and
            // "lo" store "Hel", then "Hello", and after the loop "Hello$eos$".
            StringBuilder answer = new StringBuilder();
            // The end marker is appended only after the loop. Once any update reports the length
            // limit it becomes "$length$" and is never set back.
            string end = "$eos$";
            try
            {
                foreach (StreamingChatCompletionUpdate update in client.CompleteChatStreaming(new ChatMessage[] { new UserChatMessage(chat.Query ?? string.Empty) }, Options(chat)))
                {
                    foreach (ChatMessageContentPart part in update.ContentUpdate)
                    {
                        answer.Append(part.Text);
                    }
                    if (update.FinishReason == ChatFinishReason.Length)
                    {
                        end = "$length$";
                    }
                    // Only updates that carry usage write the total token count, under the stream
                    // id plus ":tokenConsumed".
                    if (update.Usage != null)
                    {
                        NotifyHelper.Helper.Set<string>(chat.RedisStreamId + ":tokenConsumed", update.Usage.TotalTokenCount.ToString(), StreamLifetime);
                    }
                    NotifyHelper.Helper.Set<string>(chat.RedisStreamId, answer.ToString(), StreamLifetime);
                    // A non-empty value under the stream id plus ":stop_stream" ends the loop
                    // after the current text has been written. The final write still appends the
                    // marker, so a stopped answer ends in "$eos$" unless the length limit was
                    // reached.
                    if (!string.IsNullOrEmpty(NotifyHelper.Helper.Get<string>(chat.RedisStreamId + ":stop_stream")))
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // On failure, the error text follows the partial answer after a space, and the
                // final write below still adds the end marker.
                answer.Append(" ").Append(ex.Message);
            }
            NotifyHelper.Helper.Set<string>(chat.RedisStreamId, answer + end, StreamLifetime);
        }

        /// <summary>
        /// Only the temperature is set, converted to float; every other option keeps the library's
        /// default.
        /// </summary>
        private static ChatCompletionOptions Options(UserMessage chat) => new ChatCompletionOptions { Temperature = (float)chat.Temperature };

        /// <summary>The chat client for the message's model (OpenAI) or deployment (Azure), at the endpoint and key the settings name.</summary>
        private static ChatClient GetChatClient(UserMessage chat, bool azure)
        {
            // Both the endpoint and the key are required. If either is empty, this throws with the
            // name of the endpoint setting, and both callers catch that as a failed answer.
            string endpoint = ConfigurationManager.AppSettings[azure ? CONST_AZURE_OPENAI_ENDPOINT : CONST_OPENAI_ENDPOINT];
            string key = ConfigurationManager.AppSettings[azure ? CONST_AZURE_OPENAI_KEY : CONST_OPENAI_KEY];
            if (string.IsNullOrEmpty(endpoint) || string.IsNullOrEmpty(key))
            {
                throw new InvalidOperationException("The AI service is not configured: set " + (azure ? CONST_AZURE_OPENAI_ENDPOINT : CONST_OPENAI_ENDPOINT) + " and its key.");
            }
            // For Azure, chat.Model is the deployment name on an AzureOpenAIClient; for OpenAI, it
            // is the model name at the configured endpoint. If the endpoint is malformed, new Uri
            // throws here.
            return azure
                ? new AzureOpenAIClient(new Uri(endpoint), new ApiKeyCredential(key)).GetChatClient(chat.Model)
                : new ChatClient(chat.Model, new ApiKeyCredential(key), new OpenAIClientOptions { Endpoint = new Uri(endpoint) });
        }
        #endregion

        #region Dynamic prompts, custom instructions, admin settings
        /// <summary>
        /// These members pass straight through to the persistence server with no checks of their
        /// own; isoverwrite is handed on unchanged.
        /// </summary>
        public WAStatusCode SaveDynamicPromptInfo(SaveDPInfo saveDPInfo, bool isoverwrite) => mPersistenceServer.Copilot4Devops.SaveDynamicPromptInfo(saveDPInfo, isoverwrite);

        public List<SaveDPInfo> GetSavedDynamicPromptInfo(string collectionId, string projectId) => mPersistenceServer.Copilot4Devops.GetSavedDynamicPromptInfo(collectionId, projectId);

        public WAStatusCode DeleteDynamicPromptInfo(string promptName, string projectId) => mPersistenceServer.Copilot4Devops.DeleteDynamicPromptInfo(promptName, projectId);

        public WAStatusCode SaveCustomInstructions(CopilotCustomInstructions instructions) => mPersistenceServer.Copilot4Devops.SaveCustomInstructions(instructions);

        public CopilotCustomInstructions GetCopilotCustomInstructions(string collectionId, string projectId, string userId, CopilotComponent component)
            => mPersistenceServer.Copilot4Devops.GetCopilotCustomInstructions(collectionId, projectId, userId, component);

        public WAStatusCode SaveAdminSettingsForStandalone(CopilotAdminSettingsStandalone settings) => mPersistenceServer.Copilot4Devops.SaveCopilotAdminSettingsForStandalone(settings);

        public CopilotAdminSettingsStandalone GetCopilotAdminSettingsForStandalone(string collectionId, string projectId)
            => mPersistenceServer.Copilot4Devops.GetCopilotAdminSettingsForStandalone(collectionId, projectId);
        #endregion

        #region Query of a dynamic prompt
        /// <summary>
        /// Runs the stored query on the connected team and answers each item's id, type and the fields
        /// named in fieldRefNames (a JSON list of field properties, by reference name), with the kind of
        /// the query text (flat or link). No items gives an empty list.
        /// </summary>
        public WorkitemInfowithQueryType GetWorkItemswithFieldsDP(Guid queryId, string queryText, string fieldRefNames, bool transformToList, bool getAssignedToDisplayNames)
        {
            DebugLogger.LogStart(nameof(AliceRepository), nameof(GetWorkItemswithFieldsDP));
            ProjectRepository projectRepository = new ProjectRepository(mPersistenceServer);
            WorkitemInfowithQueryType result = new WorkitemInfowithQueryType { WorkItems = new UpdateWorkItemCollection(), QueryType = projectRepository.GetWorkItemQueryType(queryText) };
            // A null fieldRefNames becomes an empty string, which deserializes to null and so to
            // an empty list. Null entries and entries without a reference name are dropped, so
            // three properties where the second has an empty reference name give two names.
            List<string> referenceNames = (JsonConvert.DeserializeObject<WorkItemPropertiesCollection>(fieldRefNames ?? string.Empty) ?? new WorkItemPropertiesCollection())
                .Where(f => f != null && !string.IsNullOrEmpty(f.ReferenceName)).Select(f => f.ReferenceName).ToList();
            // When the setting is missing, teamGuid stays null and null is passed as the team.
            mPersistenceServer.ServerSettings.Settings.TryGetValue("connectedteamguid", out object teamGuid);
            IServerElementBase[] serverElements = mPersistenceServer.ServerElements.Get(queryId, transformToList, false, teamGuid?.ToString());
            // With no elements, the empty collection made above is returned, and a null result
            // from GetWorkItemWithHtmlFieldsAndValue also leaves that collection in place.
            if (serverElements != null && serverElements.Length > 0)
            {
                result.WorkItems = projectRepository.GetWorkItemWithHtmlFieldsAndValue(serverElements, serverElements.Select(e => e.Id).ToList(), referenceNames) ?? result.WorkItems;
            }
            DebugLogger.LogEnd(nameof(AliceRepository), nameof(GetWorkItemswithFieldsDP));
            return result;
        }
        #endregion

        #region Standalone licence
        /// <summary>Registers the user with the licence token service; null when it refuses or can't be reached.</summary>
        public StandaloneLicense AddStandaloneLicense(string firstName, string lastName, string emailAddress, string organizationName, LicenseDomain licenseDomain, string serverUrl, bool isStandalone)
        {
            StandaloneLicense license = new StandaloneLicense
            {
                FirstName = firstName, LastName = lastName, EmailAddress = emailAddress, OrganizationName = organizationName,
                LicenseDomain = licenseDomain, ServerUrl = serverUrl, IsStandalone = isStandalone
            };
            // The body is the license object serialized as JSON. If the setting is missing, the
            // address is only a relative path, which an HttpClient without a base address rejects;
            // CallLicenseTokenService catches that and returns null.
            return CallLicenseTokenService(client => client.PostAsJsonAsync(ConfigurationManager.AppSettings[CONST_LICENSE_TOKEN_SERVICE] + "/tokens/addStandaloneLicense", license).Result);
        }

        /// <summary>The user's licence from the licence token service; null when it has none or can't be reached.</summary>
        public StandaloneLicense GetStandaloneLicense(string emailAddress)
        {
            // The email is escaped for the query string. A null email makes EscapeDataString throw
            // inside the call, and that also ends in null.
            return CallLicenseTokenService(client => client.GetAsync(ConfigurationManager.AppSettings[CONST_LICENSE_TOKEN_SERVICE] + "/tokens/getStandaloneLicense?emailAddress=" + Uri.EscapeDataString(emailAddress)).Result);
        }

        /// <summary>
        /// Runs one request on a new HttpClient that asks for JSON, and blocks on Result. A success
        /// status is read as a StandaloneLicense. Any other status is logged and gives null, and so
        /// does any exception, such as an AggregateException from a failed send.
        /// </summary>
        private static StandaloneLicense CallLicenseTokenService(Func<HttpClient, HttpResponseMessage> call)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    HttpResponseMessage response = call(client);
                    if (response.IsSuccessStatusCode)
                    {
                        return response.Content.ReadAsAsync<StandaloneLicense>().Result;
                    }
                    DebugLogger.LogInfo("Licence token service answered " + response.StatusCode);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return null;
        }
        #endregion
    }
}
