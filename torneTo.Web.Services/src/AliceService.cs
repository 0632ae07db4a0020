/*
 * Exposes a web service whose methods check request preconditions and then hand the work to a new
 * AliceRepository created for each call. The seven Ask methods require a non-empty "tokenkey"
 * request header and build the repository without a persistence object. Each of them turns any
 * repository exception into a WebFaultException carrying ExceptionDetails and HTTP 500. The
 * dynamic prompt, query, custom instruction, admin setting and license methods first get a
 * persistence object from BALCommon.GetPersistenceServer and pass it to the repository
 * constructor. When no persistence object is available they return Failed or null. The class has
 * no fields, so no state is shared between calls.
 */
using torneTo.BAL.Repositories;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.Alice;
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel.Web;
using System.Web;

namespace torneTo.Web.Services
{
    /// <summary>
    /// To provide different way for user to communicate with workitems
    /// </summary>
    public class AliceService : IAliceService
    {
        /// <summary>
        /// Chat that works on the basis of openAPI
        /// </summary>
        /// <param name="chat">user message to fetch document information</param>
        /// <returns>openai query result</returns>
        public AliceResult AskUsingOpenAI(UserMessage chat)
        {
            // Every method logs a start and an end entry under the "AliceService" category, with
            // its own method name as the second argument, so each call can be matched in the debug
            // log.
            DebugLogger.LogStart("AliceService", "AskUsingOpenAI");

            // The header is read through HttpContext.Current, which is set only while an ASP.NET
            // request is being handled. Only the presence of the header is tested; its value is
            // not passed on to the repository.
            string tokenId = HttpContext.Current.Request.Headers["tokenkey"];
            if (string.IsNullOrEmpty(tokenId))
            {
                // A missing or empty header ends the call before any repository is created. The
                // fault carries Status InternalError and a Details text and is sent as HTTP 500,
                // so a client cannot tell it from a server failure by the HTTP status alone.
                ExceptionDetails ex = new ExceptionDetails();
                ex.Status = (int)WAStatusCode.InternalError;
                ex.Details = "Session Id is null or empty.";
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                throw faultException;
            }

            try
            {
                // The chat repositories are built with the parameterless constructor. The prompt,
                // settings and license methods further down instead pass the object returned by
                // BALCommon.GetPersistenceServer.
                AliceRepository aliceRepository = new AliceRepository();
                // LogEnd runs before the repository call, so the end entry is written even when
                // that call then throws and the catch below logs an error.
                DebugLogger.LogEnd("AliceService", "AskUsingOpenAI");
                return aliceRepository.AskUsingOpenAI(chat);
            }
            catch (Exception ex)
            {
                // Any exception from building the repository or from the call is logged, then
                // replaced by a fault whose ExceptionDetails has only Status set. Details stays
                // unset, so the original message reaches the log and not the client.
                DebugLogger.LogError(ex);
                ExceptionDetails excp = new ExceptionDetails();
                excp.Status = (int)WAStatusCode.InternalError;
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(excp, HttpStatusCode.InternalServerError);
                throw faultException;
            }
        }

        /// <summary>
        /// Follows the same sequence as AskUsingOpenAI: header check, new repository, delegation,
        /// and conversion of any failure into an HTTP 500 fault. Only the repository method that is
        /// called differs.
        /// </summary>
        public AliceResult AskUsingAmazonAI(UserMessage chat)
        {
            DebugLogger.LogStart("AliceService", "AskUsingAmazonAI");

            string tokenId = HttpContext.Current.Request.Headers["tokenkey"];
            if (string.IsNullOrEmpty(tokenId))
            {
                ExceptionDetails ex = new ExceptionDetails();
                ex.Status = (int)WAStatusCode.InternalError;
                ex.Details = "Session Id is null or empty.";
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                throw faultException;
            }

            try
            {
                AliceRepository aliceRepository = new AliceRepository();
                DebugLogger.LogEnd("AliceService", "AskUsingAmazonAI");
                // The AliceResult from the repository is returned unchanged; this layer does not
                // inspect or alter it.
                return aliceRepository.AskUsingAmazonAI(chat);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                ExceptionDetails excp = new ExceptionDetails();
                excp.Status = (int)WAStatusCode.InternalError;
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(excp, HttpStatusCode.InternalServerError);
                throw faultException;
            }
        }

        /// <summary>
        /// Uses the same header check and fault mapping as the other Ask methods. The repository
        /// call returns one complete AliceResult, so from this method's side the exchange is a
        /// single request and a single reply.
        /// </summary>
        public AliceResult AskUsingOpenAIStream(UserMessage chat)
        {
            DebugLogger.LogStart("AliceService", "AskUsingOpenAIStream");

            string tokenId = HttpContext.Current.Request.Headers["tokenkey"];
            if (string.IsNullOrEmpty(tokenId))
            {
                ExceptionDetails ex = new ExceptionDetails();
                ex.Status = (int)WAStatusCode.InternalError;
                ex.Details = "Session Id is null or empty.";
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                throw faultException;
            }

            try
            {
                AliceRepository aliceRepository = new AliceRepository();
                DebugLogger.LogEnd("AliceService", "AskUsingOpenAIStream");
                // An exception raised inside AskUsingOpenAIStream is caught below and reaches the
                // client only as a Status value, without a message.
                return aliceRepository.AskUsingOpenAIStream(chat);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                ExceptionDetails excp = new ExceptionDetails();
                excp.Status = (int)WAStatusCode.InternalError;
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(excp, HttpStatusCode.InternalServerError);
                throw faultException;
            }
        }
        /// <summary>
        /// Same guard and delegation pattern as the other Ask methods; it forwards to
        /// AskUsingAmazonAIStream.
        /// </summary>
        public AliceResult AskUsingAmazonAIStream(UserMessage chat)
        {
            DebugLogger.LogStart("AliceService", "AskUsingAmazonAIStream");

            // Without a non-empty tokenkey header this throws before the start entry gets a
            // matching end entry in the log.
            string tokenId = HttpContext.Current.Request.Headers["tokenkey"];
            if (string.IsNullOrEmpty(tokenId))
            {
                ExceptionDetails ex = new ExceptionDetails();
                ex.Status = (int)WAStatusCode.InternalError;
                ex.Details = "Session Id is null or empty.";
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                throw faultException;
            }

            try
            {
                AliceRepository aliceRepository = new AliceRepository();
                DebugLogger.LogEnd("AliceService", "AskUsingAmazonAIStream");
                return aliceRepository.AskUsingAmazonAIStream(chat);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                ExceptionDetails excp = new ExceptionDetails();
                excp.Status = (int)WAStatusCode.InternalError;
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(excp, HttpStatusCode.InternalServerError);
                throw faultException;
            }
        }
        /// <summary>
        /// Same guard and delegation pattern; it forwards to the repository's AskUsingAzureAIStream
        /// with the message as given.
        /// </summary>
        public AliceResult AskUsingAzureAIStream(UserMessage chat)
        {
            DebugLogger.LogStart("AliceService", "AskUsingAzureAIStream");

            string tokenId = HttpContext.Current.Request.Headers["tokenkey"];
            if (string.IsNullOrEmpty(tokenId))
            {
                ExceptionDetails ex = new ExceptionDetails();
                ex.Status = (int)WAStatusCode.InternalError;
                ex.Details = "Session Id is null or empty.";
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                throw faultException;
            }

            try
            {
                AliceRepository aliceRepository = new AliceRepository();
                DebugLogger.LogEnd("AliceService", "AskUsingAzureAIStream");
                // chat is not null-checked here, so a null message is passed to the repository.
                // Any exception that results is turned into the HTTP 500 fault below.
                return aliceRepository.AskUsingAzureAIStream(chat);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                ExceptionDetails excp = new ExceptionDetails();
                excp.Status = (int)WAStatusCode.InternalError;
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(excp, HttpStatusCode.InternalServerError);
                throw faultException;
            }
        }
        /// <summary>
        /// Same guard and delegation pattern; it forwards to AskUsingAzureAI.
        /// </summary>
        public AliceResult AskUsingAzureAI(UserMessage chat)
        {
            DebugLogger.LogStart("AliceService", "AskUsingAzureAI");

            string tokenId = HttpContext.Current.Request.Headers["tokenkey"];
            if (string.IsNullOrEmpty(tokenId))
            {
                ExceptionDetails ex = new ExceptionDetails();
                ex.Status = (int)WAStatusCode.InternalError;
                ex.Details = "Session Id is null or empty.";
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                throw faultException;
            }

            try
            {
                AliceRepository aliceRepository = new AliceRepository();
                DebugLogger.LogEnd("AliceService", "AskUsingAzureAI");
                return aliceRepository.AskUsingAzureAI(chat);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                ExceptionDetails excp = new ExceptionDetails();
                excp.Status = (int)WAStatusCode.InternalError;
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(excp, HttpStatusCode.InternalServerError);
                throw faultException;
            }
        }
        /// <summary>
        /// Same guard and delegation pattern; it forwards to AskUsingAzureAIChatGPT. Like the other
        /// six Ask methods, it creates a new repository on each call.
        /// </summary>
        public AliceResult AskUsingAzureAIChatGPT(UserMessage chat)
        {
            DebugLogger.LogStart("AliceService", "AskUsingAzureAIChatGPT");

            string tokenId = HttpContext.Current.Request.Headers["tokenkey"];
            if (string.IsNullOrEmpty(tokenId))
            {
                ExceptionDetails ex = new ExceptionDetails();
                ex.Status = (int)WAStatusCode.InternalError;
                ex.Details = "Session Id is null or empty.";
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                throw faultException;
            }

            try
            {
                AliceRepository aliceRepository = new AliceRepository();
                DebugLogger.LogEnd("AliceService", "AskUsingAzureAIChatGPT");
                return aliceRepository.AskUsingAzureAIChatGPT(chat);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                ExceptionDetails excp = new ExceptionDetails();
                excp.Status = (int)WAStatusCode.InternalError;
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(excp, HttpStatusCode.InternalServerError);
                throw faultException;
            }
        }
        ///<inheritdoc/>
        public WAStatusCode SaveDynamicPrompt(SaveDPInfo saveDPInfo, bool isoverwrite)
        {
            // Unlike the Ask methods, this one has no tokenkey header check and no try/catch. Any
            // exception from the repository propagates to the caller as is, not as an
            // ExceptionDetails fault.
            DebugLogger.LogStart("AliceService", "SaveDynamicPrompt");
            var _persistence = BALCommon.GetPersistenceServer();
            // status starts as Failed, so the path without a persistence server returns Failed
            // without calling any repository.
            WAStatusCode status = WAStatusCode.Failed;
            if (_persistence == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
                DebugLogger.LogEnd("AliceService", "SaveDynamicPrompt");
                return status;
            }

            AliceRepository aliceRepository = new AliceRepository(_persistence);

            // isoverwrite is passed straight through. SaveDynamicPromptInfo decides what happens
            // when a prompt with the same identity already exists.
            status = aliceRepository.SaveDynamicPromptInfo(saveDPInfo, isoverwrite);

            DebugLogger.LogEnd("AliceService", "SaveDynamicPrompt");
            return status;
        }

        ///<inheritdoc/>
        public List<SaveDPInfo> GetSavedDynamicPromptInfo(string CollectionId, string ProjectId)
        {
            // Returns null, not an empty list, when no persistence server is available. Callers
            // must therefore test for null as well as for an empty list. Like SaveDynamicPrompt,
            // it has no header check and no exception handling.
            DebugLogger.LogStart("AliceService", "GetSavedDynamicPromptInfo");
            List<SaveDPInfo> saveDPInfo = null;
            var _persistence = BALCommon.GetPersistenceServer();
            if (_persistence == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
                DebugLogger.LogEnd("AliceService", "GetSavedDynamicPromptInfo");
                return saveDPInfo;
            }

            AliceRepository aliceRepository = new AliceRepository(_persistence);
            // CollectionId and ProjectId are passed without validation, so null or empty values
            // reach the repository.
            saveDPInfo = aliceRepository.GetSavedDynamicPromptInfo(CollectionId, ProjectId);

            DebugLogger.LogEnd("AliceService", "GetSavedDynamicPromptInfo");
            return saveDPInfo;
        }

        ///<inheritdoc/>
        public WAStatusCode DeleteDynamicPrompt(string PromptName, string ProjectId)
        {
            // Same shape as SaveDynamicPrompt: no header check, Failed when persistence is
            // missing, and repository exceptions propagate uncaught.
            DebugLogger.LogStart("AliceService", "DeleteDynamicPrompt");
            var _persistence = BALCommon.GetPersistenceServer();
            WAStatusCode status = WAStatusCode.Failed;
            if (_persistence == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
                DebugLogger.LogEnd("AliceService", "DeleteDynamicPrompt");
                return status;
            }

            AliceRepository aliceRepository = new AliceRepository(_persistence);
            // The prompt to delete is identified only by PromptName and ProjectId; no collection
            // id is passed.
            status = aliceRepository.DeleteDynamicPromptInfo(PromptName, ProjectId);

            DebugLogger.LogEnd("AliceService", "DeleteDynamicPrompt");
            return status;
        }

        ///<inheritdoc/>
        public WorkitemInfowithQueryType ExecuteQueryDP(QueryDPInfo queryDPInfo)
        {
            DebugLogger.LogStart("AliceService", "ExecuteQueryDP");
            // queryDPInfo is dereferenced here, before the try block. A null argument therefore
            // throws NullReferenceException out of this method instead of being logged and turned
            // into a null result.
            var queryGuid = queryDPInfo.QueryGuid;
            var queryText = queryDPInfo.QueryText;
            var fieldRefNames = queryDPInfo.FieldRefNames;
            var IsCheckForModules = queryDPInfo.IsCheckForModules;
            var supportedFileTypes = queryDPInfo.SupportedFileTypes;
            var transformToList = queryDPInfo.TransformToList;
            var getAssignedToDisplayNames = queryDPInfo.GetAssignedToDisplayNames;

            // result stays null on every path that does not reach the repository: missing
            // persistence, a query guid that cannot be parsed, or an exception.
            WorkitemInfowithQueryType result = null;
            try
            {
                // LogUrl
                BALCommon.LogRequestInfo();
                // This check needs both the persistence object and its BaselinePersistance member.
                // The other methods here test only the persistence object.
                var _persistence = BALCommon.GetPersistenceServer();
                if (_persistence == null || _persistence.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                    DebugLogger.LogEnd("AliceService", "ExecuteQueryDP");
                    return result;
                }
                Guid queryItem;
                // QueryGuid must be a string that Guid.TryParse accepts. For example, "not-a-guid"
                // makes parsed false, the repository is skipped, and null is returned with no log
                // entry for the bad input.
                bool parsed = Guid.TryParse(queryGuid, out queryItem);
                if (parsed)
                {
                    AliceRepository aliceRepository = new AliceRepository(_persistence);
                    // The parsed guid, queryText, fieldRefNames, transformToList and
                    // getAssignedToDisplayNames are forwarded unchanged to
                    // GetWorkItemswithFieldsDP.
                    result = aliceRepository.GetWorkItemswithFieldsDP(queryItem, queryText, fieldRefNames, transformToList, getAssignedToDisplayNames);
                }

            }
            catch (Exception ex)
            {
                // The exception is logged and then swallowed. Control falls through to the end
                // entry and null is returned, so callers get null rather than a fault.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("AliceService", "ExecuteQueryDP");
            return result;
        }

        /// <inheritdoc/>
        /// SaveCustomInstructions
        public WAStatusCode SaveCustomInstructions(CopilotCustomInstructions instructions)
        {
            // The tokenkey header is checked first, then the payload. Both checks throw HTTP 500
            // faults before the try block, so the catch below never handles them.
            DebugLogger.LogStart("AliceService", "SaveCustomInstructions");
            string tokenId = HttpContext.Current.Request.Headers["tokenkey"];
            if (string.IsNullOrEmpty(tokenId))
            {
                ExceptionDetails ex = new ExceptionDetails();
                ex.Status = (int)WAStatusCode.InternalError;
                ex.Details = "Session Id is null or empty.";
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                throw faultException;
            }

            // instructions itself is not null-checked, so a null argument throws
            // NullReferenceException here. The same Details text is sent whichever of
            // CollectionId, ProjectId or User is missing.
            if (string.IsNullOrEmpty(instructions.CollectionId) || string.IsNullOrEmpty(instructions.ProjectId) || instructions.User == null)
            {
                ExceptionDetails ex = new ExceptionDetails();
                ex.Status = (int)WAStatusCode.InternalError;
                ex.Details = "User Id is null or empty.";
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                throw faultException;
            }
            // Failed is what the method returns when persistence is missing or the repository
            // throws. Only a completed SaveCustomInstructions call replaces it.
            var status = WAStatusCode.Failed;
            try
            {
                var _persistence = BALCommon.GetPersistenceServer();

                if (_persistence == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                    DebugLogger.LogEnd("AliceService", "SaveCustomInstructions");
                    return status;
                }

                AliceRepository aliceRepository = new AliceRepository(_persistence);
                status = aliceRepository.SaveCustomInstructions(instructions);
                DebugLogger.LogEnd("AliceService", "SaveCustomInstructions");
                return status;
            }
            catch (Exception ex)
            {
                // Repository exceptions are logged and reported as Failed, not as faults. This
                // differs from the validation errors above, which reach the client as HTTP 500.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("AliceService", "SaveCustomInstructions");
                return status;
            }

        }

        /// <inheritdoc/>
        /// GetCopilotCustomInstructions
        public CopilotCustomInstructions GetCopilotCustomInstructions(string collectionId, string projectId, string userId, CopilotComponent component)
        {
            // Same guard order as SaveCustomInstructions: the tokenkey header first, then the
            // identifiers, with each failure thrown as an HTTP 500 fault.
            DebugLogger.LogStart("AliceService", "GetCopilotCustomInstructions");
            string tokenId = HttpContext.Current.Request.Headers["tokenkey"];
            if (string.IsNullOrEmpty(tokenId))
            {
                ExceptionDetails ex = new ExceptionDetails();
                ex.Status = (int)WAStatusCode.InternalError;
                ex.Details = "Session Id is null or empty.";
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                throw faultException;
            }

            // collectionId, projectId and userId must all be non-empty. component is not validated
            // and is passed through as given.
            if (string.IsNullOrEmpty(collectionId) || string.IsNullOrEmpty(projectId) || string.IsNullOrEmpty(userId))
            {
                ExceptionDetails ex = new ExceptionDetails();
                ex.Status = (int)WAStatusCode.InternalError;
                ex.Details = "User Id is null or empty.";
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                throw faultException;
            }
            // null is returned for missing persistence and for any repository exception. A null
            // result therefore does not by itself show which of these happened.
            CopilotCustomInstructions customInstructions = null;
            try
            {
                var _persistence = BALCommon.GetPersistenceServer();

                if (_persistence == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                    DebugLogger.LogEnd("AliceService", "GetCopilotCustomInstructions");
                    return customInstructions;
                }

                AliceRepository aliceRepository = new AliceRepository(_persistence);
                customInstructions = aliceRepository.GetCopilotCustomInstructions(collectionId, projectId, userId, component);
                DebugLogger.LogEnd("AliceService", "GetCopilotCustomInstructions");
                return customInstructions;
            }
            catch (Exception ex)
            {
                // The exception is logged and the method returns null instead of a fault, so
                // clients see no error status for repository failures.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("AliceService", "GetCopilotCustomInstructions");
                return customInstructions;
            }
        }

        /// <inheritdoc/>
        /// SaveAdminSettingsForStandalone
        public WAStatusCode SaveAdminSettingsForStandalone(CopilotAdminSettingsStandalone settings)
        {
            // Checks the tokenkey header, then the CollectionId and ProjectId of the settings.
            // Persistence or repository failures are reported as Failed.
            DebugLogger.LogStart("AliceService", "SaveAdminSettingsForStandalone");
            string tokenId = HttpContext.Current.Request.Headers["tokenkey"];
            if (string.IsNullOrEmpty(tokenId))
            {
                ExceptionDetails ex = new ExceptionDetails();
                ex.Status = (int)WAStatusCode.InternalError;
                ex.Details = "Session Id is null or empty.";
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                throw faultException;
            }

            // settings is not null-checked, so a null argument throws NullReferenceException here.
            // Only CollectionId and ProjectId are required.
            if(string.IsNullOrEmpty(settings.CollectionId) || string.IsNullOrEmpty(settings.ProjectId))
            {
                ExceptionDetails ex = new ExceptionDetails();
                ex.Status = (int)WAStatusCode.InternalError;
                ex.Details = "CollectionId/ProjectId/UserId is empty.";
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                throw faultException;
            }

            // Failed is the default result when persistence is missing and when
            // SaveAdminSettingsForStandalone throws.
            var status = WAStatusCode.Failed;
            try
            {
                var _persistence = BALCommon.GetPersistenceServer();
                if (_persistence == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                    DebugLogger.LogEnd("AliceService", "SaveAdminSettingsForStandalone");
                    return status;
                }

                AliceRepository aliceRepository = new AliceRepository(_persistence);
                status = aliceRepository.SaveAdminSettingsForStandalone(settings);
                DebugLogger.LogEnd("AliceService", "SaveAdminSettingsForStandalone");
                return status;
            }
            catch (Exception ex)
            {
                // The exception is logged and turned into Failed. The caller cannot tell a thrown
                // error from a save that the repository itself reported as Failed.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("AliceService", "SaveAdminSettingsForStandalone");
                return status;
            }
        }

        /// <inheritdoc/>
        /// GetCopilotAdminSettingsForStandalone
        public CopilotAdminSettingsStandalone GetCopilotAdminSettingsForStandalone(string collectionId, string projectId)
        {
            // Read counterpart of SaveAdminSettingsForStandalone. It uses the same header and
            // identifier checks and returns null when no settings can be fetched.
            DebugLogger.LogStart("AliceService", "GetCopilotAdminSettingsForStandalone");
            string tokenId = HttpContext.Current.Request.Headers["tokenkey"];
            if (string.IsNullOrEmpty(tokenId))
            {
                ExceptionDetails ex = new ExceptionDetails();
                ex.Status = (int)WAStatusCode.InternalError;
                ex.Details = "Session Id is null or empty.";
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                throw faultException;
            }

            // Both identifiers must be non-empty. For example, collectionId "" with any projectId
            // throws the fault before the persistence server is looked up.
            if (string.IsNullOrEmpty(collectionId) || string.IsNullOrEmpty(projectId))
            {
                ExceptionDetails ex = new ExceptionDetails();
                ex.Status = (int)WAStatusCode.InternalError;
                ex.Details = "CollectionId/ProjectId/UserId is empty.";
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                throw faultException;
            }

            // adminSettings stays null on the missing-persistence path and on the exception path,
            // and those are the values returned there.
            CopilotAdminSettingsStandalone adminSettings = null;
            try
            {
                var _persistence = BALCommon.GetPersistenceServer();
                if (_persistence == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                    DebugLogger.LogEnd("AliceService", "GetCopilotAdminSettingsForStandalone");
                    return adminSettings;
                }

                AliceRepository aliceRepository = new AliceRepository(_persistence);
                adminSettings = aliceRepository.GetCopilotAdminSettingsForStandalone(collectionId, projectId);
                DebugLogger.LogEnd("AliceService", "GetCopilotAdminSettingsForStandalone");
                return adminSettings;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, and null is returned.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("AliceService", "GetCopilotAdminSettingsForStandalone");
                return adminSettings;
            }
        }

        /// <inheritdoc/>
        /// AddStandaloneLicense
        public StandaloneLicense AddStandaloneLicense(StandaloneLicense userLicense)
        {
            // Creates a license record through the repository after checking the header and the
            // input object. Failures after validation come back as null, not as faults.
            DebugLogger.LogStart("AliceService", "AddStandaloneLicense");
            string tokenId = HttpContext.Current.Request.Headers["tokenkey"];
            if (string.IsNullOrEmpty(tokenId))
            {
                ExceptionDetails ex = new ExceptionDetails();
                ex.Status = (int)WAStatusCode.InternalError;
                ex.Details = "Session Id is null or empty.";
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                throw faultException;
            }

            // Unlike the settings and instructions methods, this one checks for a null object
            // explicitly. EmailAddress is the only field required; the other fields may be null or
            // empty.
            if (userLicense == null || string.IsNullOrEmpty(userLicense.EmailAddress))
            {
                ExceptionDetails ex = new ExceptionDetails();
                ex.Status = (int)WAStatusCode.InternalError;
                ex.Details = "emailAddress or object is empty.";
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                throw faultException;
            }

            // license is returned as null when persistence is missing or the repository throws.
            StandaloneLicense license = null;
            try
            {
                var _persistence = BALCommon.GetPersistenceServer();
                if (_persistence == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                    DebugLogger.LogEnd("AliceService", "AddStandaloneLicense");
                    return license;
                }

                AliceRepository aliceRepository = new AliceRepository(_persistence);
                // The seven license fields are passed to the repository one by one, not as the
                // object. The StandaloneLicense the repository returns is handed back unchanged.
                license = aliceRepository.AddStandaloneLicense(userLicense.FirstName, userLicense.LastName, userLicense.EmailAddress, userLicense.OrganizationName, userLicense.LicenseDomain, userLicense.ServerUrl, userLicense.IsStandalone);
                DebugLogger.LogEnd("AliceService", "AddStandaloneLicense");
                return license;
            }
            catch (Exception ex)
            {
                // The exception is logged and null is returned, so a caller sees the same result
                // as when no persistence server is available.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("AliceService", "AddStandaloneLicense");
                return license;
            }
        }

        /// <inheritdoc/>
        /// GetStandaloneLicense
        public StandaloneLicense GetStandaloneLicense(string emailAddress)
        {
            // Looks up a license by email address after the tokenkey and emailAddress checks.
            // Missing persistence and repository exceptions both yield null.
            DebugLogger.LogStart("AliceService", "GetStandaloneLicense");
            string tokenId = HttpContext.Current.Request.Headers["tokenkey"];
            if (string.IsNullOrEmpty(tokenId))
            {
                ExceptionDetails ex = new ExceptionDetails();
                ex.Status = (int)WAStatusCode.InternalError;
                ex.Details = "Session Id is null or empty.";
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                throw faultException;
            }
            // An empty or null emailAddress is rejected with an HTTP 500 fault before any
            // persistence lookup.
            if (string.IsNullOrEmpty(emailAddress))
            {
                ExceptionDetails ex = new ExceptionDetails();
                ex.Status = (int)WAStatusCode.InternalError;
                ex.Details = "emailAddress is empty.";
                WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                throw faultException;
            }

            // The emailAddress value is not trimmed or normalised here before the lookup.
            StandaloneLicense license = null;
            try
            {
                var _persistence = BALCommon.GetPersistenceServer();
                if (_persistence == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                    DebugLogger.LogEnd("AliceService", "GetStandaloneLicense");
                    return license;
                }

                AliceRepository aliceRepository = new AliceRepository(_persistence);
                license = aliceRepository.GetStandaloneLicense(emailAddress);
                DebugLogger.LogEnd("AliceService", "GetStandaloneLicense");
                return license;
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and the null initial value is returned to
                // the caller.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("AliceService", "GetStandaloneLicense");
                return license;
            }
        }
    }
}
