/*
 * Serves a WCF web API through which outside callers create, list, copy and delete baselines;
 * create, update, list and delete smart documents; render smart reports; download the rendered
 * files; and read review data. Most operations first call AuthenticateAndConnect. It checks the
 * connection fields, writes credential, server, project and team headers into the current request,
 * and authenticates. The input checks return an ExternalServiceResponse, and a non-null Error from
 * any of them ends the operation. Report generation caches a mapping from fileId to file names,
 * which DownloadArtifact reads back later. The two listing methods share the
 * ScItemFilePathCollection field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text;
using System.Web;
using System.Web.Http;
using torneTo.BAL;
using torneTo.BAL.Models.ExternalService;
using torneTo.BAL.Repositories;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.JobManagement;
using JQX_FoldersAndFilesTreeDropDown = torneTo.Web.Common.Entities.JQX_FoldersAndFilesTreeDropDown;
using torneTo.Web.Common.Entities.ReviewManagement;
using torneTo.Web.Persistence;
using Newtonsoft.Json;

namespace torneTo.Web.Services
{
    /// <summary>
    /// The attribute names ErrorHandler as the handler type for errors in this service. Exceptions
    /// that leave an operation uncaught are not turned into a ResponseError by this class. One
    /// example is the exception AuthenticateAndConnect throws when no web operation context exists,
    /// when it is called outside a try block, as in CreateBaseline.
    /// </summary>
    [ErrorBehaviorAttribute(EnforceFaultContract = false,
        ErrorHandlerType = typeof(ErrorHandler))]
    public class ExternalService : IExternalService
    {
        /// <summary>
        /// Filled by PopulateScItemFilePathCollection and then overwritten by the listing methods
        /// with their filtered subset. The listing code reads it straight after populating it, so
        /// it depends on this instance's list contents at that point.
        /// </summary>
        private List<ScItem> ScItemFilePathCollection = new List<ScItem>();
        /// <summary>
        /// Marker text, not a real GUID. ValidateTeamGuid returns it in Result when a caller who
        /// did not set IsDefaultTeam names the default team's GUID. AuthenticateAndConnect compares
        /// Result with it and then gives that team an empty connectedteamfolder header, as if
        /// IsDefaultTeam had been set.
        /// </summary>
        private const string CONST_DEFAULT_TEAM_GUID = "defaultteamguid";
        const string mAPIKeyPrefix = "api-";
        /// <summary>
        /// Composite format with one slot for the target label. CopyBaseline fills it when the copy
        /// result says the baseline name already exists, and pairs it with error Code 54 and the
        /// name on the next line.
        /// </summary>
        private const string CONST_MSG_RESOURCE_ALREADY_EXISTS_MSG = "{0} already exists";
        private const string CONST_MSG_RESOURCE_ALREADY_EXISTS_CODE = "FileResourceAlreadyExist";

        #region APIErrorMessages

        /// <summary>
        /// Error Name for missing required values. The validators pair it with Code 1.
        /// GetBaselineInfo and GetReviewDetailsInBatch pair it with Code 1000 when the service
        /// reports its own missing-parameter message.
        /// </summary>
        private const string CONST_ARGUMENT_NULL_EXCEPTION_CODE = "ArgumentNullException";
        /// <summary>
        /// Base text for missing values. ValidateConnectionParameters and
        /// ValidateExternalParameters build a longer form of it that ends with the missing names in
        /// parentheses, for example "(Folder)". This plain form is used when nothing more specific
        /// is known, such as a null model.
        /// </summary>
        private const string CONST_ARGUMENT_NULL_EXCEPTION_MSG =
            "Required parameters are not specified. Value cannot be null.";
        /// <summary>
        /// Returned with Code 2 when BeginOAuthAuthenticate gives back a null or empty token. This
        /// happens before any stakeholder, team or project check runs.
        /// </summary>
        private const string CONST_AUTHENTICATION_FAILED_EXCEPTION_CODE = "AuthenticationFailedException";
        private const string CONST_AUTHENTICATION_FAILED_EXCEPTION_MSG =
            "Authentication with TFS Server failed. Please check your settings.";
        /// <summary>
        /// Error Name for input that is present but malformed or inconsistent. It goes with Code 8
        /// for bad file names, folder paths and arguments. It goes with Code 9 for id-list
        /// mismatches, unknown work items, unmatched update ids and the wrong authentication
        /// method.
        /// </summary>
        private const string CONST_ARGUMENT_EXCEPTION_CODE = "ArgumentException";
        private const string CONST_ARGUMENT_EXCEPTION_MSG =
            "Required parameter is missing or invalid.";
        /// <summary>
        /// Error Name paired with Code 10. It is used when a service call returns null or reports
        /// failure, when rendering does not succeed, or when the cache write fails. The message on
        /// the next line is used when the failing call gives no text of its own.
        /// </summary>
        private const string CONST_OPERATION_FAILED_EXCEPTION_CODE = "OperationFailedException";
        private const string CONST_OPERATION_FAILED_EXCEPTION_MSG =
            "Operation failed, see log files for more details.";
        /// <summary>
        /// Returned with Code 9 by CreateBaseline when revision ids are given but their count
        /// differs from the count of work item ids. The next message does the same for update ids
        /// in CreateBaselineByVersion.
        /// </summary>
        private const string CONST_REVISION_WORKITEM_MISMATCHED_MSG = "Revision ids against work item ids are not properly defined.";
        private const string CONST_UPDATE_WORKITEM_MISMATCHED_MSG = "Update ids against work item ids are not properly defined.";
        /// <summary>
        /// Code 11 goes with this name when SmartDocsService reports a failed creation. The caller
        /// receives this fixed message, not the service's own text.
        /// </summary>
        private const string CONST_RESOURCE_CREATION_EXCEPTION_CODE = "ResourceCreationException";
        private const string CONST_RESOURCE_CREATION_EXCEPTION_MSG = "File Creation process has failed.";
        /// <summary>
        /// Also used with Code 11, by UpdateSmartDocs when an update fails. There the repository's
        /// own result message is returned as the Message.
        /// </summary>
        private const string CONST_RESOURCE_UPDATION_EXCEPTION_CODE = "ResourceUpdationException";
        private const string CONST_RESOURCE_UPDATION_EXCEPTION_MSG = "File Updation process has failed.";
        /// <summary>
        /// Thrown, not returned, by AuthenticateAndConnect and DownloadArtifact when
        /// WebOperationContext.Current is null. Both methods read or write the current request or
        /// response and cannot run without it.
        /// </summary>
        private const string CONST_WEB_OPERATION_CONTEXT_NULL_EXCEPTION_MSG = "Web Operation Context is null.";
        /// <summary>
        /// Error Name for things that could not be found. It is used with Code 1001 for baselines,
        /// work items missing from a baseline and missing source files, and with Code 6 for an
        /// empty team list. DeleteBaseline and DeleteSmartDocs also give this name to a PathInvalid
        /// fault status.
        /// </summary>
        private const string CONST_RESOURCE_NOT_FOUND_EXCEPTION_CODE = "ResourceNotFoundException";
        /// <summary>
        /// The characters ValidateFileName rejects in a baseline label, smart document name or
        /// target label. The verbatim literal holds nine characters; the doubled quote stands for
        /// one double quote. The message on the next line repeats the same list to the caller, so
        /// the two must change together.
        /// </summary>
        private const string CONST_FILE_NAME_NOT_ALLOWED_SPECIAL_CHAR = @"/:<>\*?|""";
        private const string CONST_FILE_NAME_NOT_ALLOWED_SPECIAL_CHAR_MSG = @"File name cannot contain the following special characters:/:<>\*?|""";
        /// <summary>
        /// Returned with Code 8 when an otherwise valid name ends in a dot, for example "Release.".
        /// It is checked only after the forbidden-character test passes.
        /// </summary>
        private const string CONST_FILE_NAME_END_WITH_DOT_MSG = "File name cannot be end with dot (.)";
        /// <summary>
        /// Used only by CreateBaselineByVersion, with Code 9, when no OAuth token is sent or when a
        /// password is sent as well.
        /// </summary>
        private const string CONST_BASELINE_INVALID_AUTHENTICATION_METHOD_MSG = "Invalid authentication method. Use an access token instead of a password.";
        private const string CONST_FILE_NOT_EXIST_MSG = "File does not exist.";
        /// <summary>
        /// Depth error used by the two listing methods. This error carries this name and message
        /// but sets no Code.
        /// </summary>
        private const string CONST_BASELINE_LESS_THAN_ZERO_CODE = "LessThanZeroException";
        private const string CONST_BASELINE_LESS_THAN_ZERO_MSG = "Depth Paramater can not be less than zero";
        /// <summary>
        /// Refusal for a delete that names the root "/" with an empty label or document name, which
        /// would otherwise become a delete of the whole root folder. This error also sets no Code.
        /// </summary>
        private const string CONST_BASELINE_ROOT_FOLDER_DELETE_CODE = "RootFolderCannotDelete";
        private const string CONST_BASELINE_ROOT_FOLDER_DELETE_MSG = "Root folder can not be deleted";
        /// <summary>
        /// Added to a label to form the stored path in CopyBaseline and DeleteBaseLineCore; for
        /// example, "R1" becomes "R1.baseline". GetAllBaselines filters with Contains on this text,
        /// not EndsWith. It is also passed to SeprateFileAndFolderPath when a folder is derived.
        /// </summary>
        private const string CONST_BASELINE_EXTENSION = ".baseline";
        private const string CONST_BASELINE_EXTENSION_DELETE = ".baseline.del";
        /// <summary>
        /// The smart document counterpart of the baseline extension. DeleteSmartDocsCore uses it to
        /// build paths, and GetAllSmartDocs uses it to filter with Contains and to derive folders.
        /// </summary>
        private const string CONST_SMARTDOC_EXTENSION = ".smd";


        #endregion
        /// <summary>
        /// Creates a draft baseline from the given work items, at their latest revisions or at
        /// given revision ids. The checks run in a fixed order: label characters, a ban on update
        /// ids, authentication, required fields, folder path, then pairing of ids with revisions;
        /// the first failure is returned. The ids are then checked against the server, missing
        /// folders are created, and BaselineService.CreateBaseline is called. On success Result is
        /// a message string. Failures come back in Error with codes such as 8, 9 and 10, or -1 for
        /// unexpected exceptions.
        /// </summary>
        public ExternalServiceResponse CreateBaseline([FromBody] BAL.BaselineExternalParam newBaselineParam)
        {
            DebugLogger.LogStart("ExternalService", "CreateBaseline");
            var paramObjAsConnPoco = newBaselineParam as ConnectionExternalParam;
            var response = new ExternalServiceResponse();
            // Passed on to the new baseline as IsDrectLinksStoreInMongo. It becomes true only when
            // no revision ids were sent, which is the same case in which every revision number
            // below is padded to -1.
            bool isDrectLinksStoreInMongo = false;

            #region Filename Validation 

            // The label is checked before authentication, so a bad label is answered with Code 8
            // without contacting the server. A null or empty label passes here;
            // ValidateExternalParameters reports it later with Code 1.
            response = ValidateFileName(newBaselineParam.BaselineLabel);
            if (response.Error != null)
            {
                // The error is rebuilt with the same Name, Code and Message, so the caller sees
                // exactly what ValidateFileName produced. Each check below repeats this pattern,
                // then logs and returns.
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = response.Error.Name,
                    Code = response.Error.Code,
                    Message = response.Error.Message
                };
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                DebugLogger.LogEnd("ExternalService", "CreateBaseline");
                return response;

            }

            #endregion

            #region Update ids should not be allowed

            // The v1 create only accepts revision ids. Update ids are rejected with code 9 and the
            // caller is pointed to the v2 endpoint.
            if (newBaselineParam.UpdateIds != null && newBaselineParam.UpdateIds.Length != 0)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = CONST_ARGUMENT_EXCEPTION_CODE,
                    Code = 9,
                    Message = "This endpoint does not support version IDs. Please use the api/v2/baseline/create endpoint instead."
                };
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                DebugLogger.LogEnd("ExternalService", "CreateBaseline");
                return response;
            }

            #endregion

            #region AuthenticateAndConnect
            // From here on the request headers carry the token, server, project and team values
            // that later service calls use. On failure no LogError call follows, because
            // AuthenticateAndConnect has already logged the error itself.
            response = AuthenticateAndConnect(paramObjAsConnPoco);
            if (response.Error != null)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = response.Error.Name,
                    Code = response.Error.Code,
                    Message = response.Error.Message
                };
                DebugLogger.LogEnd("ExternalService", "CreateBaseline");
                return response;
            }
            #endregion

            #region Validating External Parameters API
            // For this type and method name, the check requires BaselineLabel, Folder and a
            // non-empty WorkItemIds. It runs after authentication, so a caller with bad
            // credentials gets the authentication error even when fields are also missing.
            response = ValidateExternalParameters<BAL.BaselineExternalParam>(
                newBaselineParam, "CreateBaseline");
            if (response.Error != null)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = response.Error.Name,
                    Code = response.Error.Code,
                    Message = response.Error.Message
                };
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                DebugLogger.LogEnd("ExternalService", "CreateBaseline");
                return response;
            }
            #endregion

            #region Validating Folder Path as a/b/c not allowed its /a/b/c
            // For example, "/Releases/Q1" passes, while "Releases/Q1" and "/Releases/Q1/" fail
            // with Code 8. The root "/" passes, and so does any one-character path.
            response = ValidateFolderPath(newBaselineParam.Folder);
            if (response.Error != null)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = response.Error.Name,
                    Code = response.Error.Code,
                    Message = response.Error.Message
                };
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                DebugLogger.LogEnd("ExternalService", "CreateBaseline");
                return response;
            }
            #endregion

            #region processing workitem revision Id if not passed
            // Null revisions are normalised to empty. Empty revisions switch on direct link
            // storage.
            if (newBaselineParam.RevisionIds == null)
            {
                newBaselineParam.RevisionIds = new int[0];
            }
            if (newBaselineParam.RevisionIds != null && newBaselineParam.RevisionIds.Length == 0)
            {
                DebugLogger.LogInfo("Work item Revisions is null or empty");
                isDrectLinksStoreInMongo = true;
            }

            DebugLogger.LogInfo("link store in db " + isDrectLinksStoreInMongo.ToString());
            // WorkItemIds is known to be non-empty here because ValidateExternalParameters checked
            // it. Both arrays are copied into lists, so padding the revision list below does not
            // change the request object.
            var selectedWorkItemIds = newBaselineParam.WorkItemIds.ToList();
            var selectedWorkItemRevisions = newBaselineParam.RevisionIds.ToList();

            #region ValidatingParamWorkItemIdsAndRevisionsId
            // Revisions, when given, must pair one-to-one with work item ids. For example, 3 ids
            // with 2 revisions is rejected.
            if (selectedWorkItemRevisions.Count > 0 && selectedWorkItemIds.Count != selectedWorkItemRevisions.Count)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = CONST_ARGUMENT_EXCEPTION_CODE,
                    Code = 9,
                    Message = CONST_REVISION_WORKITEM_MISMATCHED_MSG
                };
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                DebugLogger.LogEnd("ExternalService", "CreateBaseline");
                return response;
            }
            #endregion

            #endregion

            try
            {
                // With no revisions given, each id gets -1 so the two lists stay index-aligned for
                // the loop below.
                if (selectedWorkItemRevisions.Count == 0)
                {
                    // For example, ids [5, 6] with no revisions give revisions [-1, -1], and the
                    // collection built below holds (5, -1) and (6, -1).
                    for (int i = 0; i < selectedWorkItemIds.Count; i++)
                    {
                        selectedWorkItemRevisions.Add(-1);
                    }
                }

                // GetLatestWorkItems is true in this v1 path and false in CreateBaselineByVersion.
                // The state is parsed from the name of BaselineStates.Draft, which gives back
                // Draft. Description is copied as sent, including null.
                BAL.Baseline newBaseline = new BAL.Baseline()
                        {
                            BaselineLabel = newBaselineParam.BaselineLabel,
                            RelServerPath = newBaselineParam.Folder,
                            SelectedWisIds = selectedWorkItemIds,
                            GetLatestWorkItems = true,
                            IsDrectLinksStoreInMongo = isDrectLinksStoreInMongo,
                            Properties = new BaselineProperties
                            {
                                State = (BaselineStates)Enum.Parse(typeof(BaselineStates),
                                    BaselineStates.Draft.ToString()),
                                Description = newBaselineParam.Description
                            }
                        };

                var collection = new WorkItemInfoCollection();
                // Pairs each id with the revision at the same index. The earlier count check and
                // the -1 padding keep both lists the same length. For example, ids [5, 6] with
                // revisions [3, 9] give (5, 3) and (6, 9).
                for (int i = 0; i < selectedWorkItemIds.Count; i++)
                {
                    collection.Add(new WorkItemInfo
                    {
                        WorkItemId = selectedWorkItemIds[i],
                        RevisionNumber = selectedWorkItemRevisions[i]
                    });

                }

                newBaseline.WorkItemInfos = collection;

                //validating newBaseLine to see if the work item IDs can be found on the server:
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                //Check if workitem is valid or not.
                List<int> validWorkItems = new List<int>();
                ProjectRepository projectRepo = new ProjectRepository(persistenceServer);
                // Returns the requested ids that the server knows. The check below compares counts
                // first and then takes the set difference to name the unknown ids.
                validWorkItems = projectRepo.GetValidWorkItemsIds(selectedWorkItemIds);

                // The invalid-id check only runs when at least one id is valid. If none are valid,
                // creation continues and the service decides.
                if (validWorkItems.Count > 0 && (validWorkItems.Count != selectedWorkItemIds.Count))
                {
                    // Except also drops repeats, so a requested id that is listed twice and
                    // missing from the server is named once in the message.
                    IEnumerable<int> invalidWorkitems = selectedWorkItemIds.Except(validWorkItems);
                    // For example, ids [5,6,7] with valid [5,7] gives "6".
                    var strInvalidWis = string.Join(",", invalidWorkitems.ToList());
                    int resulttobadded = invalidWorkitems.Count();
                    if (resulttobadded > 0)
                    {
                        response.Result = null;
                        response.Error = new ResponseError
                        {
                            Name = CONST_ARGUMENT_EXCEPTION_CODE,
                            Code = 9,
                            Message = $"Work Item(s) '{strInvalidWis}' is/are not found on server."
                        };
                        DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                        DebugLogger.LogEnd("ExternalService", "CreateBaseline");
                        return response;
                    }
                }

                // The repository is scoped to the Baselining file type. It uses the same
                // persistence server as the project repository above.
                var resourceRepository = new ResourceRepository(persistenceServer, FileType.Baselining.ToString(),
                                                                null, null);

                // Folders in the path are created before the baseline is written into them.
                var folderCreationResult = resourceRepository.CreateNestedFolders(newBaselineParam.Folder,
                                                                                  FileType.Baselining.ToString());
                //call old create Baseline




                BaselineService baselineService = new BaselineService();

                // A null return is the only failure signal from the service here. Exceptions go to
                // the catch blocks below.
                BAL.Baseline createdBaseline = baselineService.CreateBaseline(newBaseline, 0.0);
                if (createdBaseline != null)
                {
                    string successMessage = string.Empty;
                    List<int> addedWorkItemIds = new List<int>();
                    successMessage = $"A baseline with name {newBaselineParam.BaselineLabel} has successfully created.";

                    // The created baseline lists the work items actually stored. An id can be
                    // missing from it when its revision was not found; that is reported after the
                    // success text, not as an error.
                    foreach (var item in createdBaseline.WorkItemInfos)
                    {
                        addedWorkItemIds.Add(item.WorkItemId);
                    }

                    //check if there is nay revision id inValid
                    if (addedWorkItemIds.Count > 0 && (addedWorkItemIds.Count != selectedWorkItemIds.Count))
                    {
                        // For example, selected [5, 6, 7] with stored [5, 7] appends a sentence
                        // naming "6" to the success message. The response still has no Error.
                        IEnumerable<int> invalidWorkItemsList = selectedWorkItemIds.Except(addedWorkItemIds);
                        var strInvalidWorkItemsList = string.Join(",", invalidWorkItemsList.ToList());
                        successMessage += $"Revision Id(s) of work Item(s) '{strInvalidWorkItemsList}' is/are not found on server.";
                    }

                    // Result is the success message, which is a plain string.
                    response.Result = successMessage;
                    response.Error = null;
                }
                else
                {
                    // A null from the service becomes Code 10 with the generic operation-failed
                    // message, because the service gives no reason here.
                    response.Result = null;
                    response.Error = new ResponseError
                    {
                        Name = CONST_OPERATION_FAILED_EXCEPTION_CODE,
                        Code = 10,
                        Message = CONST_OPERATION_FAILED_EXCEPTION_MSG
                    };
                }
            }
            catch (CustomWebServiceException exception)
            {
                // Service exceptions carry a status, a status description and details, which map
                // to Code, Name and Message. Every catch of this exception type in the class uses
                // the same mapping.
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = exception.ExceptionDetail.StatusDescription,
                    Code = exception.ExceptionDetail.Status,
                    Message = exception.ExceptionDetail.Details
                };
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                // WCF faults carry the same ExceptionDetails shape in ex.Detail and are mapped the
                // same way.
                ExceptionDetails errorResult = ex.Detail;
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = errorResult.StatusDescription,
                    Code = errorResult.Status,
                    Message = errorResult.Details
                };
            }
            catch (Exception ex)
            {
                // Any other exception becomes Code -1, with the exception's HResult written as
                // text in Name.
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = ex.HResult.ToString(),
                    Code = -1,
                    Message = ex.Message
                };
            }

            // The try block and its catches fall through to here, so their errors are logged once
            // before the end marker. The earlier returns logged for themselves.
            if (response.Error != null)
            {
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
            }
            DebugLogger.LogEnd("ExternalService", "CreateBaseline");
            return response;
        }


        /// <summary>
        /// Creates a draft baseline pinned to specific work item updates (the v2 create). It
        /// accepts only token authentication, then runs the same checks as CreateBaseline except
        /// the ban on update ids. Each given update id is resolved to a revision through
        /// BaselineService.GetAllUpdateInfo. With no update ids, the work items come from a project
        /// query instead. Result and error handling match CreateBaseline, and the log entries use
        /// the same "CreateBaseline" method name.
        /// </summary>
        public ExternalServiceResponse CreateBaselineByVersion([FromBody] BAL.BaselineExternalParam newBaselineParam)
        {
            DebugLogger.LogStart("ExternalService", "CreateBaseline");
            var paramObjAsConnPoco = newBaselineParam as ConnectionExternalParam;
            var response = new ExternalServiceResponse();
            // Becomes true only when no update ids are sent. It is then passed into the new
            // baseline together with the collection built from the query.
            bool isDrectLinksStoreInMongo = false;

            #region authentication

            // v2 accepts only an OAuth token. A password, even alongside a token, is refused
            // before anything else is checked.
            if (string.IsNullOrEmpty(paramObjAsConnPoco.OAuthAccessToken) || !string.IsNullOrEmpty(paramObjAsConnPoco.UserPassword))
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = CONST_ARGUMENT_EXCEPTION_CODE,
                    Code = 9,
                    Message = CONST_BASELINE_INVALID_AUTHENTICATION_METHOD_MSG
                };
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                DebugLogger.LogEnd("ExternalService", "CreateBaseline");
                return response;

            }
            #endregion

            #region Filename Validation 

            // The label characters are checked only after the token rule, but still before any
            // server call.
            response = ValidateFileName(newBaselineParam.BaselineLabel);
            if (response.Error != null)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = response.Error.Name,
                    Code = response.Error.Code,
                    Message = response.Error.Message
                };
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                DebugLogger.LogEnd("ExternalService", "CreateBaseline");
                return response;

            }

            #endregion

            #region AuthenticateAndConnect
            // ValidateConnectionParameters, called inside, rejects any token in on-premise
            // configuration. That makes this method pass this point only in the configuration that
            // accepts tokens.
            response = AuthenticateAndConnect(paramObjAsConnPoco);
            if (response.Error != null)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = response.Error.Name,
                    Code = response.Error.Code,
                    Message = response.Error.Message
                };
                DebugLogger.LogEnd("ExternalService", "CreateBaseline");
                return response;
            }
            #endregion

            #region Validating External Parameters API
            // Applies the CreateBaseline rules for this type: BaselineLabel, Folder and a
            // non-empty WorkItemIds are required.
            response = ValidateExternalParameters<BAL.BaselineExternalParam>(
                newBaselineParam, "CreateBaseline");
            if (response.Error != null)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = response.Error.Name,
                    Code = response.Error.Code,
                    Message = response.Error.Message
                };
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                DebugLogger.LogEnd("ExternalService", "CreateBaseline");
                return response;
            }
            #endregion

            #region Validating Folder Path as a/b/c not allowed its /a/b/c
            response = ValidateFolderPath(newBaselineParam.Folder);
            if (response.Error != null)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = response.Error.Name,
                    Code = response.Error.Code,
                    Message = response.Error.Message
                };
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                DebugLogger.LogEnd("ExternalService", "CreateBaseline");
                return response;
            }
            #endregion

            #region processing workitem update Id if not passed
            // Null update ids are normalised to empty, and empty means the latest revisions are
            // read through the query path below.
            if (newBaselineParam.UpdateIds == null)
            {
                newBaselineParam.UpdateIds = new int[0];
            }
            if (newBaselineParam.UpdateIds != null && newBaselineParam.UpdateIds.Length == 0)
            {
                DebugLogger.LogInfo("Work item Update Ids is null or empty");
                isDrectLinksStoreInMongo = true;
            }

            DebugLogger.LogInfo("link store in db " + isDrectLinksStoreInMongo.ToString());
            // UpdateIds is non-null here after the normalisation above, so it can be copied into a
            // list.
            var selectedWorkItemIds = newBaselineParam.WorkItemIds.ToList();
            var selectedWorkItemUpdateIds = newBaselineParam.UpdateIds.ToList();

            #region ValidatingParamWorkItemIdsAndRevisionsId
            // Update ids must pair one-to-one with work item ids when given.
            if (selectedWorkItemUpdateIds.Count > 0 && selectedWorkItemIds.Count != selectedWorkItemUpdateIds.Count)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = CONST_ARGUMENT_EXCEPTION_CODE,
                    Code = 9,
                    Message = CONST_UPDATE_WORKITEM_MISMATCHED_MSG
                };
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                DebugLogger.LogEnd("ExternalService", "CreateBaseline");
                return response;
            }
            #endregion

            #endregion

            try
            {
                // Zero-padding only matters for the count comparison. The query branch below
                // builds the collection itself.
                if (selectedWorkItemUpdateIds.Count == 0)
                {
                    for (int i = 0; i < selectedWorkItemIds.Count; i++)
                    {
                        selectedWorkItemUpdateIds.Add(0);
                    }
                }

                // GetLatestWorkItems is false because each work item is pinned through
                // WorkItemInfos. Those are filled further down, after the server id check, not
                // before it as in CreateBaseline.
                BAL.Baseline newBaseline = new BAL.Baseline()
                {
                    BaselineLabel = newBaselineParam.BaselineLabel,
                    RelServerPath = newBaselineParam.Folder,
                    SelectedWisIds = selectedWorkItemIds,
                    GetLatestWorkItems = false,
                    IsDrectLinksStoreInMongo = isDrectLinksStoreInMongo,
                    Properties = new BaselineProperties
                    {
                        State = (BaselineStates)Enum.Parse(typeof(BaselineStates),
                            BaselineStates.Draft.ToString()),
                        Description = newBaselineParam.Description
                    }
                };

                // Starts empty. It is later replaced by the query result or filled with the
                // matched updates.
                var collection = new WorkItemInfoCollection();
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

                //Check if workitem is valid or not.
                List<int> validWorkItems = new List<int>();
                ProjectRepository projectRepo = new ProjectRepository(persistenceServer);
                // The same server-side id check as in CreateBaseline: ids the server does not know
                // are rejected with Code 9, as long as at least one id is known.
                validWorkItems = projectRepo.GetValidWorkItemsIds(selectedWorkItemIds);

                if (validWorkItems.Count > 0 && (validWorkItems.Count != selectedWorkItemIds.Count))
                {
                    IEnumerable<int> invalidWorkitems = selectedWorkItemIds.Except(validWorkItems);
                    var strInvalidWis = string.Join(",", invalidWorkitems.ToList());
                    int resulttobadded = invalidWorkitems.Count();
                    if (resulttobadded > 0)
                    {
                        response.Result = null;
                        response.Error = new ResponseError
                        {
                            Name = CONST_ARGUMENT_EXCEPTION_CODE,
                            Code = 9,
                            Message = $"Work Item(s) '{strInvalidWis}' is/are not found on server."
                        };
                        DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                        DebugLogger.LogEnd("ExternalService", "CreateBaseline");
                        return response;
                    }
                }

                var resourceRepository = new ResourceRepository(persistenceServer, FileType.Baselining.ToString(),
                                                                null, null);

                var folderCreationResult = resourceRepository.CreateNestedFolders(newBaselineParam.Folder,
                                                                                  FileType.Baselining.ToString());
                //call old create Baseline
                BaselineService baselineService = new BaselineService();


                // After the normalisation above, UpdateIds is never null here, so only the empty
                // case takes this branch.
                if (newBaselineParam.UpdateIds == null || newBaselineParam.UpdateIds.Length == 0)
                {
                    var topList = newBaselineParam.WorkItemIds.ToList();
                    // In this branch the project query builds the whole work item collection for
                    // the requested ids, so the padded update list is not used.
                    collection = projectRepo.GetWorkItemFromQuery(topList, null, false, true, false, false);
                }
                else
                {
                    //that means updateIds not null & greater than 0
                    for (int i = 0; i < newBaselineParam.WorkItemIds.Length; i++)
                    {
                        int id = newBaselineParam.WorkItemIds[i];
                        // Relies on the earlier length check: UpdateIds[i] pairs with
                        // WorkItemIds[i].
                        int updateId = newBaselineParam.UpdateIds[i];
                        // Lists every update of one work item and searches it for the requested
                        // update id. For example, work item 12 with update id 3 finds the update
                        // whose UpdateId is 3 and stores its RevisionNumber, so the entry holds
                        // 12, that revision and 3.
                        var updateIdInfo = baselineService.GetAllUpdateInfo(id, 0, true, false);
                        var matchExpression = updateIdInfo.FirstOrDefault(info => info.UpdateId == updateId);
                        // The first update with no match aborts the whole create. This early
                        // return skips the final log lines.
                        if (matchExpression != null)
                        {
                            collection.Add(new WorkItemInfo
                            {
                                WorkItemId = id,
                                RevisionNumber = matchExpression.RevisionNumber,
                                WorkItemUpdateId = matchExpression.UpdateId
                            });
                        }
                        else
                        {
                            return new ExternalServiceResponse
                            {
                                Result = null,
                                Error = new ResponseError
                                {
                                    Name = CONST_ARGUMENT_EXCEPTION_CODE,
                                    Code = 9,
                                    Message = $"No matching update info found for WorkItemId: {id} with UpdateId: {updateId}"
                                }
                            };
                        }
                    }
                }
                newBaseline.WorkItemInfos = collection;

                // The same service call as in the v1 path. A null return signals failure and
                // becomes Code 10.
                BAL.Baseline createdBaseline = baselineService.CreateBaseline(newBaseline, 0.0);
                if (createdBaseline != null)
                {
                    string successMessage = string.Empty;
                    List<int> addedWorkItemIds = new List<int>();
                    successMessage = $"A baseline with name {newBaselineParam.BaselineLabel} has successfully created.";

                    foreach (var item in createdBaseline.WorkItemInfos)
                    {
                        addedWorkItemIds.Add(item.WorkItemId);
                    }

                    //check if there is nay revision id inValid
                    if (addedWorkItemIds.Count > 0 && (addedWorkItemIds.Count != selectedWorkItemIds.Count))
                    {
                        IEnumerable<int> invalidWorkItemsList = selectedWorkItemIds.Except(addedWorkItemIds);
                        var strInvalidWorkItemsList = string.Join(",", invalidWorkItemsList.ToList());
                        successMessage += $"Revision Id(s) of work Item(s) '{strInvalidWorkItemsList}' is/are not found on server.";
                    }


                    response.Result = successMessage;
                    response.Error = null;
                }
                else
                {
                    response.Result = null;
                    response.Error = new ResponseError
                    {
                        Name = CONST_OPERATION_FAILED_EXCEPTION_CODE,
                        Code = 10,
                        Message = CONST_OPERATION_FAILED_EXCEPTION_MSG
                    };
                }
            }
            catch (CustomWebServiceException exception)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = exception.ExceptionDetail.StatusDescription,
                    Code = exception.ExceptionDetail.Status,
                    Message = exception.ExceptionDetail.Details
                };
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                ExceptionDetails errorResult = ex.Detail;
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = errorResult.StatusDescription,
                    Code = errorResult.Status,
                    Message = errorResult.Details
                };
            }
            catch (Exception ex)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = ex.HResult.ToString(),
                    Code = -1,
                    Message = ex.Message
                };
            }

            if (response.Error != null)
            {
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
            }
            DebugLogger.LogEnd("ExternalService", "CreateBaseline");
            return response;
        }



        /// <summary>
        /// Returns stored information about baselines found by label and folder, as a list of
        /// WebApiBaselineInfo. Authentication and the parameter check both run first.
        /// BaselineService.ExternalGetBaselineInfo then does the lookup and reports through an
        /// OperationResult: Tag carries the list and ExceptionObject any failure. All exceptions
        /// are caught and returned as Code -1.
        /// </summary>
        public ExternalServiceBaselineInfos GetBaselineInfo(
            [FromBody] BAL.BaselineExternalParam baselineExternalParam)
        {
            DebugLogger.LogStart("ExternalService", "GetBaselineInfo");
            var response = new ExternalServiceBaselineInfos();
            try
            {
                // Starts as Failed and is replaced by the service's result in the branch where
                // both checks passed.
                OperationResult reqeust = new OperationResult(OperationStatusTypes.Failed);
                var paramObjAsConnPoco = baselineExternalParam as ConnectionExternalParam;
                var responseAuth = new ExternalServiceResponse();
                var responseValidateExternal = new ExternalServiceResponse();
                responseAuth = AuthenticateAndConnect(paramObjAsConnPoco);
                // Requires BaselineLabel and Folder for this type and method name. This method
                // does not call ValidateFolderPath, so the folder format is not checked here.
                responseValidateExternal = ValidateExternalParameters<BAL.BaselineExternalParam>(
                    baselineExternalParam, "GetBaselineInfo");
                // Authentication and validation both run before either result is checked. An
                // authentication error is reported in preference to a validation error.
                if (responseAuth.Error != null)
                {
                    response.Error = responseAuth.Error;
                    response.Result = null;
                }
                else if (responseValidateExternal.Error != null)
                {
                    response.Error = responseValidateExternal.Error;
                    response.Result = null;
                }
                else
                {

                    BaselineService baselineService = new BaselineService();

                    reqeust = baselineService.ExternalGetBaselineInfo(baselineExternalParam);

                    // Needs both a Success status and a non-null Tag before the cast. If Tag holds
                    // another type, the cast throws and the catch turns it into Code -1.
                    if (reqeust.OperationStatus == OperationStatusTypes.Success && reqeust.Tag != null)
                    {
                        response.Result = (List<WebApiBaselineInfo>)(reqeust.Tag);
                    }
                    // ExceptionObject is checked separately from the status, so a response can
                    // carry both a Result and an Error if the service set both.
                    if (reqeust.ExceptionObject != null)
                    {

                        // This exact service message is mapped to code 1000 and any other
                        // exception to 1001. Changing the service text changes the code.
                        if (reqeust.ExceptionObject.Message == "Required parameters are not specified.Value cannot be null/empty.")
                        {
                            response.Error = new ResponseError
                            {
                                Name = CONST_ARGUMENT_NULL_EXCEPTION_CODE,
                                Code = 1000,
                                Message = reqeust.ExceptionObject.Message
                            };
                        }
                        else
                        {
                            response.Error = new ResponseError
                            {
                                Name = CONST_RESOURCE_NOT_FOUND_EXCEPTION_CODE,
                                Code = 1001,
                                Message = reqeust.ExceptionObject.Message
                            };
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and returned to the caller as an error.
                DebugLogger.LogError(ex);
                response.Result = null;
                response.Error = GetExceptionAsResponseError(ex);
            }

            // Every error path in this method is logged here, including authentication and
            // validation errors.
            if (response.Error != null)
            {
                DebugLogger.LogError("Name: " + response.Error.Name + "Code :" + response.Error.Code + "Message: " + response.Error.Message);
            }

            DebugLogger.LogEnd("ExternalService", "GetBaselineInfo");
            return response;
        }


        /// <summary>
        /// Renders a report for the work items stored in one baseline and returns a fileId for
        /// DownloadArtifact. After authentication and parameter checks, it fetches the baseline
        /// with expanded work item data, keeps the selected items and finds the configured
        /// smartpart and css files. It builds HTML through BaselineService.GetLinksHierarchy and
        /// renders it to the requested format with CommonService. The fileId is cached with the
        /// stored and download file names.
        /// </summary>
        public ExternalServiceResponse GenerateBaselineSmartReport(BaselineSmartReportExternalParam smartReportParam)
        {
            DebugLogger.LogStart("ExternalService", "GenerateBaselineSmartReport");
            var paramObjAsConnPoco = smartReportParam as ConnectionExternalParam;
            var response = new ExternalServiceResponse();
            // Authentication runs before parameter validation here, so missing report fields are
            // reported only to a caller who authenticated.
            response = AuthenticateAndConnect(paramObjAsConnPoco);

            if (response.Error != null)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = response.Error.Name,
                    Code = response.Error.Code,
                    Message = response.Error.Message
                };
                DebugLogger.LogEnd("ExternalService", "GenerateBaselineSmartReport");
                return response;
            }
            // Requires BaselineLabel, ReportName, SmartPartName, WordTemplateName, CssName and
            // OutputFormat. Folder is not checked, although it is passed to the baseline lookup.
            response = ValidateExternalParameters<BaselineSmartReportExternalParam>(smartReportParam, "GenerateBaselineSmartReport");
            if (response.Error != null)
            {
                response.Result = null;
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = response.Error.Name,
                    Code = response.Error.Code,
                    Message = response.Error.Message
                };
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                DebugLogger.LogEnd("ExternalService", "GenerateBaselineSmartReport");
                return response;
            }
            try
            {
                string createdDate = string.Empty;
                string filePath = string.Empty;
                string cssFilePath = string.Empty;
                WorkItemInfo workItemInfo = new WorkItemInfo();
                // Holds the lookup result in the same shape GetBaselineInfo returns, so the work
                // items can be read from Result[0].
                ExternalServiceBaselineInfos response1 = new ExternalServiceBaselineInfos();
                OperationResult reqeust = new OperationResult(OperationStatusTypes.Failed);
                // The report reuses the baseline lookup with expansion on and the search limited
                // to this project.
                BAL.BaselineExternalParam paramObjAsConnPoco1 = new BAL.BaselineExternalParam()
                {
                    CollectionId = smartReportParam.CollectionId,
                    CollectionName = smartReportParam.CollectionName,
                    ProjectUri = smartReportParam.ProjectUri,
                    ServerUrl = smartReportParam.ServerUrl,
                    ProjectName = smartReportParam.ProjectName,
                    TeamGuid = smartReportParam.TeamGuid,
                    IsDefaultTeam = smartReportParam.IsDefaultTeam,
                    BaselineLabel = smartReportParam.BaselineLabel,
                    Folder = smartReportParam.Folder,
                    SearchAcrossProject = false,
                    Expand = true
                };
                BaselineService baselineService = new BaselineService();
                ExportFileResult exportFileResult = new ExportFileResult();
                SmartReportParamCollection reportParam = new SmartReportParamCollection();
                // The lookup reports through an OperationResult: Tag holds the list of baselines
                // and ExceptionObject any failure.
                reqeust = baselineService.ExternalGetBaselineInfo(paramObjAsConnPoco1);
                if (reqeust.OperationStatus == OperationStatusTypes.Success && reqeust.Tag != null)
                {
                    // Only a Success status with a Tag fills the list. Otherwise response1.Result
                    // stays null and no report data is set below.
                    response1.Result = (List<WebApiBaselineInfo>)(reqeust.Tag);
                }
                // A lookup failure ends the request at once, even when some data came back in Tag.
                if (reqeust.ExceptionObject != null)
                {
                    response.Result = null;
                    // The same message check as in GetBaselineInfo, but here it maps to code 1.
                    if (reqeust.ExceptionObject.Message == "Required parameters are not specified.Value cannot be null/empty.")
                    {
                        response.Error = new ResponseError
                        {
                            Name = CONST_ARGUMENT_NULL_EXCEPTION_CODE,
                            Code = 1,
                            Message = reqeust.ExceptionObject.Message
                        };
                    }
                    else
                    {
                        response.Error = new ResponseError
                        {
                            Name = CONST_RESOURCE_NOT_FOUND_EXCEPTION_CODE,
                            Code = 1001,
                            Message = reqeust.ExceptionObject.Message
                        };

                    }
                    DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                    DebugLogger.LogEnd("ExternalService", "GenerateBaselineSmartReport");
                    return response;
                }
                // When the list is null, setting up the report parameters is skipped.
                // GetLinksHierarchy is still called below with the parameters left as constructed.
                if (response1.Result != null)
                {
                    // Only the first returned baseline is used for the report.
                    if (response1.Result[0].workItemsInfo != null)
                    {
                        // The baseline's creation date is carried into the report parameters as
                        // FileCreationDateTime.
                        createdDate = response1.Result[0].CreatedDate;
                        List<SmartReportParam> workitemParams = new List<SmartReportParam>();
                        // Ids and revisions are kept in two parallel lists, in the same order as
                        // workitemParams, for the report parameters below.
                        List<int> AllWIIds = new List<int>();
                        List<int> AllWIRevisions = new List<int>();
                        foreach (var workitems in response1.Result[0].workItemsInfo)
                        {
                            // Without selected ids, every work item in the baseline is reported.
                            // With them, only baseline items whose id is listed are used.
                            if (smartReportParam.selectedWorkItemIds != null && smartReportParam.selectedWorkItemIds.Length != 0)
                            {
                                // Each baseline item is looked up in the selected ids by a linear
                                // search. Ids are compared as ints, and selected ids that do not
                                // occur in the baseline are not added.
                                if (smartReportParam.selectedWorkItemIds.ToList().Contains(workitems.WorkItemId))
                                {
                                    AllWIIds.Add(workitems.WorkItemId);
                                    AllWIRevisions.Add(workitems.RevisionId);
                                    SmartReportParam smartReport = new SmartReportParam() { WorkItemId = workitems.WorkItemId, WorkItemRevisionId = workitems.RevisionId, Links = null };
                                    workitemParams.Add(smartReport);
                                }
                            }
                            else
                            {
                                AllWIIds.Add(workitems.WorkItemId);
                                AllWIRevisions.Add(workitems.RevisionId);
                                SmartReportParam smartReport = new SmartReportParam() { WorkItemId = workitems.WorkItemId, WorkItemRevisionId = workitems.RevisionId, Links = null };
                                workitemParams.Add(smartReport);

                            }
                        }
                        // Selected ids that match nothing in the baseline end the request with
                        // 1001 instead of producing an empty report.
                        if (workitemParams.Count == 0)
                        {
                            response.Result = null;
                            response.Error = new ResponseError
                            {
                                Name = CONST_RESOURCE_NOT_FOUND_EXCEPTION_CODE,
                                Code = 1001,
                                Message = "Provided list of work item(s) are not found in given baseline"
                            };
                            DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                            DebugLogger.LogEnd("ExternalService", "GenerateBaselineSmartReport");
                            return response;
                        }

                        // The persistence server is fetched only now, after the baseline lookup
                        // and item selection have succeeded.
                        IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                        // When the persistence server is null, only a log entry is written. The
                        // report then runs with empty smartpart and css paths.
                        if (persistenceServer == null)
                        {
                            DebugLogger.LogInfo("Persistance Server is Null.");
                        }
                        else
                        {
                            ProjectRepository projectRepo = new ProjectRepository(persistenceServer);
                            // Looks up the stored paths of the named smartpart, its module and the
                            // css file. The keys "smartpart" and "css" are read from the result
                            // below.
                            Dictionary<string, string> filePaths = projectRepo.GetConfigruationFilePathsForExternalService(smartReportParam.SmartPartName, smartReportParam.SmartPartModuleName, smartReportParam.CssName);

                            // Both "smartpart" and "css" keys are then read. An empty map stops
                            // the request before those lookups.
                            if (filePaths.Count <= 0)
                            {
                                response.Result = null;
                                response.Error = new ResponseError
                                {
                                    Name = CONST_ARGUMENT_EXCEPTION_CODE,
                                    Code = 8,
                                    Message = "Required parameter is missing or invalid.(Smartpart or CSS file path)"
                                };
                                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                                DebugLogger.LogEnd("ExternalService", "GenerateBaselineSmartReport");
                                return response;
                            }
                            // If either key is missing from a non-empty map, the indexer throws
                            // KeyNotFoundException and the outer catch returns it as Code -1.
                            filePath = filePaths["smartpart"];
                            cssFilePath = filePaths["css"];

                        }


                        // The link is a template with the literal "openedWorkItemId" placeholder.
                        // It is built by direct concatenation, so ServerUrl must end with '/'.
                        var openWorkItemLink = new Uri(smartReportParam.ServerUrl + smartReportParam.CollectionName + "/" + smartReportParam.ProjectName + "/_workItems#id=openedWorkItemId&_a=edit");
                        reportParam.AllWorkItemIDs = AllWIIds;
                        reportParam.AllWorkItemRevisions = AllWIRevisions;
                        reportParam.WorkItemList = workitemParams;
                        // Test API work is switched off and no query data is sent. GetHtml asks
                        // for the report as HTML text, which is read from exportFileResult.Html
                        // below.
                        reportParam.IsAllowedTestApiWork = false;
                        reportParam.FileCreationDateTime = createdDate;
                        reportParam.CssFilePath = cssFilePath;
                        reportParam.DefaultWorkItemURL = openWorkItemLink.AbsoluteUri.ToString();
                        reportParam.GetHtml = true;
                        reportParam.ReportFilePath = filePath;
                        reportParam.SmartReportQueryData = null;
                    }
                }
                // reportParam is never null here, so the links hierarchy is always requested, even
                // with empty input.
                if (reportParam != null)
                {
                    exportFileResult = baselineService.GetLinksHierarchy(reportParam, 0.0f);

                }
                // An empty Html from GetLinksHierarchy ends with Code 10 and the generic message,
                // the same outcome as a failed render.
                if (!string.IsNullOrEmpty(exportFileResult.Html))
                {
                    //Save the output & the mapping against Key in Redis.
                    String fileId = Guid.NewGuid().ToString();
                    CommonService commonService = new CommonService();
                    ReportGenerationParameters reportGenParam = new ReportGenerationParameters();
                    // The HTML becomes the renderer's input, and ReportOutputType selects the
                    // output format.
                    reportGenParam.Data = exportFileResult.Html;
                    // An unlisted format leaves ReportOutputType at its default value. No error is
                    // raised.
                    switch (smartReportParam.OutputFormat.ToLower())
                    {
                        case "pdf":
                            reportGenParam.ReportOutputType = ReportOutputType.pdf;
                            break;
                        case "docx":
                            reportGenParam.ReportOutputType = ReportOutputType.docx;
                            break;
                        case "html":
                            reportGenParam.ReportOutputType = ReportOutputType.html;
                            break;
                        case "docm":
                            reportGenParam.ReportOutputType = ReportOutputType.docm;
                            break;
                    }
                    // The renderer's report name is the fileId. The caller's ReportName is used
                    // only as the download name after '|' in the cached value.
                    reportGenParam.ReportName = fileId;

                    if (!string.IsNullOrEmpty(smartReportParam.WordTemplateName))
                    {
                        // Folder index 0 is skipped. The first file whose name matches
                        // case-insensitively sets the template path, and the search stops.
                        JQX_FoldersAndFilesTreeDropDown.FoldersCollection folders = commonService.GetFoldersAndFilesByConfiguration(new string[1], SelectFilePluginConfig.Default);
                        reportGenParam.TemplateName = smartReportParam.WordTemplateName;
                        for (int i = 1; i < folders.Count; i++)
                        {
                            JQX_FoldersAndFilesTreeDropDown.Folder folder = folders[i];
                            if (folder.Files.Count > 0)
                            {
                                foreach (JQX_FoldersAndFilesTreeDropDown.FileItem fileItem in folder.Files)
                                {
                                    if (String.Compare(fileItem.Name.ToLower(), smartReportParam.WordTemplateName.ToLower()) == 0)
                                    {
                                        reportGenParam.TemplatePath = fileItem.FilePath;
                                        break;
                                    }
                                }
                            }
                            if (!string.IsNullOrEmpty(reportGenParam.TemplatePath))
                            {
                                break;
                            }
                        }
                    }
                    // The same renderer serves both report methods in this class. The output
                    // counts only when the result is non-null and Success is true.
                    DifferenceReportOutput diffReportOutput = commonService.GenerateBaselineSmartReport(reportGenParam);
                    // When report generation fails, an operation-failed error is returned.
                    if (diffReportOutput != null && diffReportOutput.Success)
                    {
                        string val = string.Empty;
                        // Format is "<fileId>.<type>|<ReportName>.<type>". For example,
                        // "1b2c….PDF|Sprint.PDF": the part before '|' is the temp file name and
                        // the part after is the download name. DownloadArtifact splits on '|', so
                        // ReportName must not contain '|'.
                        val = fileId + "." + diffReportOutput.ReportOutputType.ToString() + "|" + smartReportParam.ReportName + "." + diffReportOutput.ReportOutputType.ToString();
                        // The cache maps the fileId to the stored and download names.
                        // DownloadArtifact reads this value to find and name the file.
                        OperationResult redisOperationResult = SaveKeyInRedis(fileId, val);
                        if (redisOperationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            // Only non-html outputs remove the intermediate fileId.html from the
                            // temp folder. For html outputs that file is the deliverable.
                            if (smartReportParam.OutputFormat.ToLower() != "html")
                            {
                                //Remove html file.
                                string tempOutFilePath = Path.Combine(Path.GetTempPath(), fileId + ".html");
                                if (File.Exists(tempOutFilePath))
                                {
                                    File.Delete(tempOutFilePath);
                                }
                            }
                            // The caller receives only the fileId and downloads the file later
                            // through DownloadArtifact.
                            response.Result = fileId;
                            response.Error = null;
                        }
                        else
                        {
                            response.Result = null;
                            response.Error = new ResponseError
                            {
                                Name = CONST_OPERATION_FAILED_EXCEPTION_CODE,
                                Code = 10,
                                Message = redisOperationResult.Message
                            };
                        }
                    }
                    else
                    {
                        response.Result = null;
                        response.Error = new ResponseError
                        {
                            Name = CONST_OPERATION_FAILED_EXCEPTION_CODE,
                            Code = 10,
                            Message = CONST_OPERATION_FAILED_EXCEPTION_MSG
                        };
                    }
                }
                else
                {
                    response.Result = null;
                    response.Error = new ResponseError
                    {
                        Name = CONST_OPERATION_FAILED_EXCEPTION_CODE,
                        Code = 10,
                        Message = CONST_OPERATION_FAILED_EXCEPTION_MSG
                    };
                }
            }
            catch (Exception ex)
            {
                // An exception in any report step, including a failed cast or a missing key,
                // becomes Code -1.
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = ex.HResult.ToString(),
                    Code = -1,
                    Message = ex.Message
                };
            }
            if (response.Error != null)
            {
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
            }
            DebugLogger.LogEnd("ExternalService", "GenerateSmartReport");
            return response;
        }

        /// <summary>
        /// Deletes the baseline.
        /// </summary>
        /// <param name="newBaselineParam">The new baseline param.</param>
        /// <returns></returns>
        public ExternalServiceResponse DeleteBaseline([FromBody] BAL.BaselineExternalParam newBaselineParam)
        {
            // The start is logged through ExternalLogError with isStart set.
            var CurrentMethodName = MethodBase.GetCurrentMethod().Name;
            ExternalLogError(CurrentMethodName, null, true);
            #region Initialize Response Variables with Default Values
            // Deletes one baseline by label, or every baseline under Folder when the label is
            // empty, as a soft delete through DeleteBaseLineCore. The order is: label characters,
            // authentication, folder format, then the root guard. The result text depends on
            // whether a label was given and on the message DeleteBaseLineCore returns.
            var paramObjAsConnPoco = newBaselineParam as ConnectionExternalParam;
            var serviceResponse = new ExternalServiceResponse();
            #endregion

            #region Validating BaselineName

            // An empty label passes this check, and that is how a whole-folder delete is
            // requested. A label with forbidden characters stops here with Code 8.
            serviceResponse = ValidateFileName(newBaselineParam.BaselineLabel);
            if (serviceResponse.Error != null)
            {
                serviceResponse.Result = null;
                serviceResponse.Error = new ResponseError
                {
                    Name = serviceResponse.Error.Name,
                    Code = serviceResponse.Error.Code,
                    Message = serviceResponse.Error.Message
                };
                // ExternalLogError logs the error and then writes the method's end marker.
                ExternalLogError(CurrentMethodName, serviceResponse);
                return serviceResponse;
            }
            #endregion
            #region AuthenticateAndConnect
            serviceResponse = AuthenticateAndConnect(paramObjAsConnPoco);


            if (serviceResponse.Error != null)
            {
                serviceResponse.Result = null;
                serviceResponse.Error = new ResponseError
                {
                    Name = serviceResponse.Error.Name,
                    Code = serviceResponse.Error.Code,
                    Message = serviceResponse.Error.Message
                };
                ExternalLogError(CurrentMethodName, serviceResponse);
                return serviceResponse;
            }
            #endregion

            try
            {

                #region destination/RelServerPath/Validation

                // Unlike the create methods, the folder check runs inside the try block, after
                // authentication.
                serviceResponse = ValidateFolderPath(newBaselineParam.Folder);
                if (serviceResponse.Error != null)
                {
                    serviceResponse.Result = null;
                    serviceResponse.Error = new ResponseError
                    {
                        Name = serviceResponse.Error.Name,
                        Code = serviceResponse.Error.Code,
                        Message = serviceResponse.Error.Message
                    };
                    ExternalLogError(CurrentMethodName, serviceResponse);
                    return serviceResponse;

                }
                #endregion

                // An empty label means "delete the whole folder", so the root with no label is
                // refused to stop a delete of everything.
                if (newBaselineParam.Folder.Equals("/") && string.IsNullOrEmpty(newBaselineParam.BaselineLabel))
                {
                    return new ExternalServiceResponse
                    {
                        Result = null,
                        Error = new ResponseError
                        {
                            Name = CONST_BASELINE_ROOT_FOLDER_DELETE_CODE,
                            Message = CONST_BASELINE_ROOT_FOLDER_DELETE_MSG
                        }
                    };
                }
                // Passing true asks for a soft delete. For label "R1" in "/a" the job targets
                // "/a/R1.baseline"; with no label it targets "/a" as a folder.
                string msg = DeleteBaseLineCore(true, newBaselineParam);

                string result = string.Empty;
                // With no label the outcome depends on the core's message:
                // "ResourceSoftDeleteFailed" is reported as a missing folder and anything else as
                // a full folder delete. With a label, success is reported by name.
                result = string.IsNullOrEmpty(newBaselineParam.BaselineLabel) ? (msg.Equals("ResourceSoftDeleteFailed") ? "Folder Name '" + newBaselineParam.Folder + "' does not exist'" : "All baseline(s) under the folder '" + newBaselineParam.Folder + "' has been deleted.") : newBaselineParam.BaselineLabel + " deleted successfully";
                // A successful delete returns here directly. The final ExternalLogError call is
                // reached only after one of the catch blocks.
                return new ExternalServiceResponse { Result = result, Error = null };

            }
            catch (CustomWebServiceException ex)
            {
                serviceResponse.Result = null;
                serviceResponse.Error = new ResponseError
                {
                    Name = ex.ExceptionDetail.StatusDescription,
                    Code = ex.ExceptionDetail.Status,
                    Message = ex.ExceptionDetail.Details
                };
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                ExceptionDetails errorResult = ex.Detail;
                string message = string.Empty;
                string name = string.Empty;
                // The fault status decides the text. Code always carries the original status
                // number.
                switch (errorResult.Status)
                {
                    // A PathInvalid status is reported as a missing file. Other statuses pass
                    // their description through with an empty Name.
                    case (int)WAStatusCode.PathInvalid:
                        message = CONST_FILE_NOT_EXIST_MSG;
                        name = CONST_RESOURCE_NOT_FOUND_EXCEPTION_CODE;
                        break;
                    default:
                        message = errorResult.StatusDescription;
                        break;
                }
                serviceResponse.Result = null;
                serviceResponse.Error = new ResponseError
                {
                    Name = name,
                    Code = errorResult.Status,
                    Message = message
                };
            }
            catch (Exception ex)
            {
                // Unexpected exceptions carry only the message. Code and Name stay at their
                // defaults.
                serviceResponse.Result = null;
                serviceResponse.Error = new ResponseError
                {
                    Message = ex.Message,
                };
            }


            // Reached only after a catch block, so the logged response always holds an Error here.
            ExternalLogError(CurrentMethodName, serviceResponse);
            return serviceResponse;
        }

        /// <summary>
        /// Lists baselines under Folder down to Depth levels of subfolders, with deleted ones
        /// included when IncludeDeleted is set. It loads the baseline items from the repository,
        /// flattens the tree into ScItemFilePathCollection, checks that the folder exists and keeps
        /// the baseline files under it. It then computes each item's depth by counting slashes.
        /// Each kept item becomes a BaseLineResponse with id, folder, label, creator, deleted flag
        /// and creation date. Most errors carry only a Name and Message.
        /// </summary>
        public ExternalServiceGetAllBaselines GetAllBaselines([FromBody] AllBaselinesExternalParam baselineExternalParam)
        {
            // With isStart set, ExternalLogError writes only the start marker.
            ExternalLogError(MethodBase.GetCurrentMethod().Name, null, true);

            var response = new ExternalServiceGetAllBaselines();

            try
            {
                OperationResult reqeust = new OperationResult(OperationStatusTypes.Failed);
                var paramObjAsConnPoco = baselineExternalParam as ConnectionExternalParam;
                var responseAuth = new ExternalServiceResponse();
                var responseValidateExternal = new ExternalServiceResponse();
                responseAuth = AuthenticateAndConnect(paramObjAsConnPoco);
                // Requires Folder and a non-negative Depth. Both are checked again below with
                // different error shapes.
                responseValidateExternal = ValidateExternalParameters<AllBaselinesExternalParam>(
                    baselineExternalParam, "GetAllBaselines");
                if (responseAuth.Error != null)
                {
                    response.Error = responseAuth.Error;
                    response.Result = null;
                }
                else if (responseValidateExternal.Error != null)
                {
                    response.Error = responseValidateExternal.Error;
                    response.Result = null;
                }
                else
                {

                    // This duplicates the Folder check in ValidateExternalParameters, so
                    // whitespace-only folders are also caught.
                    if (String.IsNullOrWhiteSpace(baselineExternalParam.Folder))
                    {
                        var pathError = new ResponseError
                        {
                            Name = CONST_ARGUMENT_NULL_EXCEPTION_CODE,
                            Code = 1,
                            Message = CONST_ARGUMENT_NULL_EXCEPTION_MSG
                        };
                        ExternalLogError(MethodBase.GetCurrentMethod().Name, new ExternalServiceResponse
                        {
                            Error = pathError
                        });
                        return new ExternalServiceGetAllBaselines
                        {
                            Error = pathError,
                            Result = null
                        };
                    }
                    else
                    {
                        // Rejects paths such as "/a/" and returns the path error with Code 8.
                        var pathCheck = ValidateFolderPath(baselineExternalParam.Folder);
                        if (pathCheck.Error != null)
                        {
                            var pathError = new ResponseError
                            {
                                Name = pathCheck.Error.Name,
                                Code = pathCheck.Error.Code,
                                Message = pathCheck.Error.Message
                            };
                            ExternalLogError(MethodBase.GetCurrentMethod().Name, new ExternalServiceResponse
                            {
                                Error = pathError
                            });
                            return new ExternalServiceGetAllBaselines
                            {
                                Error = pathError,
                                Result = null
                            };
                        }

                        // Repeats the Depth check from ValidateExternalParameters. This copy
                        // returns the LessThanZero name instead of Code 1.
                        if (baselineExternalParam.Depth < 0)
                        {
                            var depthError = new ResponseError
                            {
                                Message = CONST_BASELINE_LESS_THAN_ZERO_MSG,
                                Name = CONST_BASELINE_LESS_THAN_ZERO_CODE
                            };
                            ExternalLogError(MethodBase.GetCurrentMethod().Name, new ExternalServiceResponse
                            {
                                Error = depthError
                            });
                            return new ExternalServiceGetAllBaselines
                            {
                                Error = depthError,
                                Result = null
                            };
                        }
                        // A null persistence server is returned as an error whose Name and Message
                        // hold the same text.
                        var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                        if (persistenceServer == null)
                        {
                            DebugLogger.LogInfo("Persistance Server is Null.");
                            var result = new ResponseError
                            {
                                Message = "Persistance Server is Null.",
                                Name = "Persistance Server is Null."
                            };
                            ExternalLogError(MethodBase.GetCurrentMethod().Name, new ExternalServiceResponse
                            {
                                Error = result
                            });
                            return new ExternalServiceGetAllBaselines
                            {
                                Error = result,
                                Result = null
                            };
                        }
                        else
                        {
                            ResourceRepository resourceRepository = new ResourceRepository(persistenceServer,
                                                                                            FileType.Baselining
                                                                                                .ToString(),
                                                                                            null,
                                                                                            null);
                            // Requests the Baselining items, passing IncludeDeleted through with
                            // the other flags fixed. The result is a tree, which
                            // PopulateScItemFilePathCollection flattens.
                            var scItemCollection =
                                resourceRepository.GetScItemCollection(FileType.Baselining.ToString(),
                                                                       true, false,
                                                                       true,
                                                                       baselineExternalParam.IncludeDeleted, false);
                            // Null means the repository failed to list. An empty collection falls
                            // to "No Baseline found" instead.
                            if (scItemCollection != null)
                            {
                                // Appends the flattened folders and files to the shared field.
                                // Nothing in this method clears the field first.
                                PopulateScItemFilePathCollection(scItemCollection);
                                // An empty flattened list gives "No Baseline found". A non-empty
                                // list whose items all fall outside the folder gives an empty
                                // Result with no Error instead.
                                if (ScItemFilePathCollection.Count > 0)
                                {
                                    var filePathsWithDepths = new List<BaseLineResponse>();
                                    var baselineDepth = baselineExternalParam.Depth;
                                    string lastFolderName = ReturnLastFolderName(baselineExternalParam.Folder);
                                    // The existence check looks at the paths of both folders and
                                    // files, because the flattened list holds both.
                                    var relServerPathList = ScItemFilePathCollection.Select(x => x.RelServerPath).ToList();
                                    bool isFolderExist = true;
                                    // The root "/" (length 1) skips the existence check, so
                                    // listing the root never reports FolderNotExist.
                                    if (baselineExternalParam.Folder.Length > 1)
                                    {
                                        // For example, "/a" exists when any listed path is
                                        // "/a/<name>", such as "/a/x.baseline" or the subfolder
                                        // "/a/b".
                                        isFolderExist = IsFolderExist(relServerPathList, baselineExternalParam.Folder);
                                    }
                                    if (!isFolderExist)
                                    {
                                        var result = new ResponseError
                                        {
                                            Message =
                                                $"Either Folder [{baselineExternalParam.Folder}] does not exist or there is no baselines in it",
                                            Name = "FolderNotExist"
                                        };
                                        ExternalLogError(MethodBase.GetCurrentMethod().Name, new ExternalServiceResponse
                                        {
                                            Error = result
                                        });
                                        return new ExternalServiceGetAllBaselines
                                        {
                                            Error = result,
                                            Result = null
                                        };
                                    }


                                    // The shared list is narrowed here to baseline files whose
                                    // path lies under the requested folder. The match is on the
                                    // folder path followed by '/'.
                                    ScItemFilePathCollection =
                                        ScItemFilePathCollection.Where(
                                            x =>
                                            (x.RelServerPath.Contains(CONST_BASELINE_EXTENSION)) &&
                                            x.RelServerPath.StartsWith(baselineExternalParam.Folder.TrimEnd('/') + "/")).ToList();
                                    // Each filtered item is paired with its depth relative to
                                    // Folder. Filtering by Depth happens in a second pass.
                                    Dictionary<ScItem, int> allResults = new Dictionary<ScItem, int>();

                                    string folder = baselineExternalParam.Folder;
                                    if (folder == "/")
                                    {
                                        foreach (var scItem in ScItemFilePathCollection)
                                        {
                                            int folderDepth = 0;
                                            // Depth counts the slashes in the item path minus
                                            // those in "/". For example, "/x.baseline" gives 1-1=0
                                            // and "/a/x.baseline" gives 2-1=1. So 0 means directly
                                            // under the root.
                                            folderDepth = scItem.RelServerPath.Count(x => x == '/') -
                                                          baselineExternalParam.Folder.Count(x => x == '/');
                                            allResults.Add(scItem, folderDepth);
                                        }

                                    }
                                    else
                                    {
                                        foreach (var scItem in ScItemFilePathCollection)
                                        {
                                            int folderDepth = 0;
                                            // For a non-root folder, one more slash is subtracted
                                            // because the folder itself lacks a trailing '/'. For
                                            // example, folder "/a" with "/a/x.baseline" gives
                                            // 2-1-1=0, and "/a/b/x.baseline" gives 3-1-1=1.
                                            folderDepth = scItem.RelServerPath.Count(x => x == '/') -
                                                          baselineExternalParam.Folder.Count(x => x == '/') - 1;
                                            allResults.Add(scItem, folderDepth);
                                        }
                                    }

                                    List<ScItem> filteredResults = new List<ScItem>();
                                    foreach (KeyValuePair<ScItem, int> result in allResults)
                                    {
                                        // Depth is inclusive. Depth 0 returns only baselines
                                        // directly in the folder, and depth 1 also returns one
                                        // subfolder level down.
                                        if (result.Value <= baselineDepth)
                                        {
                                            filteredResults.Add(result.Key);
                                        }
                                    }


                                    filteredResults.ForEach(x =>
                                    {

                                        var fileDetail = new BaseLineResponse();
                                        DateTime conversionDate = DateTime.MinValue;
                                        // Items with no file name, such as folders, are skipped. A
                                        // failure on one item is logged and does not stop the
                                        // others.
                                        if (SeprateFileAndFolderPath(x.RelServerPath, true) != String.Empty)
                                        {
                                            try
                                            {

                                                // The id, deleted flag and creator are copied as
                                                // stored. The folder and label are derived from the
                                                // path below.
                                                fileDetail.FileId = x.FileGuid;
                                                fileDetail.IsDeleted = x.IsDeleted;
                                                fileDetail.CreatedBy = x.CreatedBy;
                                                // The folder is returned without the file part, and
                                                // root items show "/".
                                                fileDetail.FolderName =
                                                    String.IsNullOrWhiteSpace(SeprateFileAndFolderPath(x.RelServerPath,
                                                                                                     false,
                                                                                                     CONST_BASELINE_EXTENSION))
                                                        ? "/" : SeprateFileAndFolderPath(x.RelServerPath, false,
                                                                                        CONST_BASELINE_EXTENSION);
                                                // The label is the file name without its last
                                                // extension; for example, "/a/R1.baseline" gives
                                                // "R1".
                                                fileDetail.BaselineLabel =
                                                    SeprateFileAndFolderPath(x.RelServerPath, true);
                                                // Dates are returned in Zulu format.
                                                fileDetail.CreatedDate =
                                                    BaselineRepository.ConvertDateTimeToZuluFormat(x.CreatedDate, true);
                                                filePathsWithDepths.Add(fileDetail);
                                            }
                                            catch (Exception exception)
                                            {
                                                // The warning names the item so it can be found in
                                                // the log. The item is left out of the result.
                                                DebugLogger.LogWarn("Baseline: " + fileDetail.BaselineLabel + ", created Date: " + x.CreatedDate + " ");
                                                DebugLogger.LogError(exception);
                                            }

                                        }

                                    });
                                    // Adding Result and Error to signal Empty error to web. This is required for Web for some reason to recieve an object.
                                    response.Error = null;
                                    // The list keeps the order of the flattened repository items;
                                    // no sorting is applied.
                                    response.Result = filePathsWithDepths;
                                }
                                else
                                {
                                    response.Error = new ResponseError { Message = "No Baseline found" };
                                    response.Result = null;

                                }
                            }
                            else
                            {
                                // A null collection from the repository gives this error with no
                                // Code.
                                response.Error = new ResponseError
                                {
                                    Name = "Unable to get Baselines",
                                    Message = "There is an error while retrieving baselines from server, See log for more details."
                                };
                                response.Result = null;
                            }
                        }



                    }
                }
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are logged and returned under the same Name as a failed
                // listing, with the exception message.
                DebugLogger.LogError(ex);
                response.Error = new ResponseError
                {
                    Name = "Unable to get Baselines",
                    Message = ex.Message
                };
                response.Result = null;
            }
            // Copies the error into a new response so ExternalLogError can log it in the common
            // format.
            if (response.Error != null)
            {
                ExternalLogError(MethodBase.GetCurrentMethod().Name, new ExternalServiceResponse
                {
                    Error = new ResponseError { Code = response.Error.Code, Name = response.Error.Name, Message = response.Error.Message }
                });
            }
            // Logs the end of the method. With a null response only LogEnd runs.
            ExternalLogError(MethodBase.GetCurrentMethod().Name, null);

            return response;
        }

        /// <summary>
        /// Copies work items recorded in a source baseline into a target project, optionally
        /// creating a baseline there named TargetBaseLineLabel. After authentication and the checks
        /// on required fields, target label and folder, it loads the source baseline from Folder
        /// and BaselineLabel. It picks the requested work items, or all of them, with their
        /// revisions and passes everything to BaselineService.CopyBaseline in a CopyParam. Result
        /// is the list of copied work item infos. Errors include 54 for an existing target name and
        /// 1001 for a missing source.
        /// </summary>
        public ExternalServiceCopiedWorkItems CopyBaseline([FromBody] BaselineExternalCopyParam Param)
        {
            DebugLogger.LogStart("ExternalService", "CopyBaseline");

            var response = new ExternalServiceCopiedWorkItems();
            List<WebApiBaselineWorkItemInfo> webApiBaselineWorkItemInfos = new List<WebApiBaselineWorkItemInfo>();
            CopyBaselineResult copyBaselineResult = new CopyBaselineResult();

            try
            {
                var paramObjAsConnPoco = Param as ConnectionExternalParam;
                var responseAuth = new ExternalServiceResponse();
                // Unlike most operations, authentication runs inside the try block here. The
                // exception thrown when no web operation context exists therefore becomes an error
                // response with Code -1.
                responseAuth = AuthenticateAndConnect(paramObjAsConnPoco);
                if (responseAuth.Error != null)
                {
                    response.Result = null;
                    response.Error = new ResponseError
                    {
                        Name = responseAuth.Error.Name,
                        Code = responseAuth.Error.Code,
                        Message = responseAuth.Error.Message
                    };
                    DebugLogger.LogError($"Code: {responseAuth.Error.Code}, Name: {responseAuth.Error.Name}, Message: {responseAuth.Error.Message}");
                    DebugLogger.LogEnd("ExternalService", "CopyBaseline");
                    return response;
                }

                // Requires BaselineLabel, Folder, TargetProjectUri and TargetProjectName.
                var responseValidateExternal = ValidateExternalParameters<BaselineExternalCopyParam>(Param, "CopyBaseLine");
                if (responseValidateExternal.Error != null)
                {
                    response.Result = null;
                    response.Error = new ResponseError
                    {
                        Name = responseValidateExternal.Error.Name,
                        Code = responseValidateExternal.Error.Code,
                        Message = responseValidateExternal.Error.Message
                    };
                    DebugLogger.LogError($"Code: {responseValidateExternal.Error.Code}, Name: {responseValidateExternal.Error.Name}, Message: {responseValidateExternal.Error.Message}");
                    DebugLogger.LogEnd("ExternalService", "CopyBaseline");
                    return response;
                }

                // TargetBaseLineLabel is checked only for forbidden characters and a trailing dot;
                // an empty value passes.
                responseValidateExternal = ValidateFileName(Param.TargetBaseLineLabel);
                if (responseValidateExternal.Error != null)
                {
                    response.Result = null;
                    response.Error = new ResponseError
                    {
                        Name = responseValidateExternal.Error.Name,
                        Code = responseValidateExternal.Error.Code,
                        Message = responseValidateExternal.Error.Message
                    };
                    DebugLogger.LogError($"Code: {responseValidateExternal.Error.Code}, Name: {responseValidateExternal.Error.Name}, Message: {responseValidateExternal.Error.Message}");
                    DebugLogger.LogEnd("ExternalService", "CopyBaseline");
                    return response;
                }

                responseValidateExternal = ValidateFolderPath(Param.Folder);
                if (responseValidateExternal.Error != null)
                {
                    response.Result = null;
                    response.Error = new ResponseError
                    {
                        Name = responseValidateExternal.Error.Name,
                        Code = responseValidateExternal.Error.Code,
                        Message = responseValidateExternal.Error.Message
                    };
                    DebugLogger.LogError($"Code: {responseValidateExternal.Error.Code}, Name: {responseValidateExternal.Error.Name}, Message: {responseValidateExternal.Error.Message}");
                    DebugLogger.LogEnd("ExternalService", "CopyBaseline");
                    return response;
                }

                // For example, "/" with "R1" gives "/R1.baseline", and "/a" with "R1" gives
                // "/a/R1.baseline".
                string baselineFullPath = Param.Folder == "/" ? $"{Param.Folder}{Param.BaselineLabel}{CONST_BASELINE_EXTENSION}" : $"{Param.Folder}/{Param.BaselineLabel}{CONST_BASELINE_EXTENSION}";
                BaselineService baselineService = new BaselineService();

                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                // The repository is built before the null check, so it holds a null server when
                // that branch is taken.
                IBaselineRepository baselineRepository = new BaselineRepository(persistenceServer);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                    var result = new ResponseError
                    {
                        Message = "Persistance Server is Null.",
                        Name = "Persistance Server is Null."
                    };
                    ExternalLogError(MethodBase.GetCurrentMethod().Name, new ExternalServiceResponse
                    {
                        Error = result
                    });
                    return new ExternalServiceCopiedWorkItems
                    {
                        Error = result,
                        Result = null
                    };
                }

                // Loads the source baseline by its full stored path. Null means no such file and
                // gives Code 1001.
                BAL.Baseline sourceBaseline = baselineRepository.GetBaseline(baselineFullPath);

                if (sourceBaseline != null)
                {
                    // Source and target share the same server URL and collection name; the
                    // project, team, area path and title prefix and suffix can differ. Linked
                    // items of the "Related" type are copied, and the target label is passed as
                    // BaseLineComment.
                    CopyParam copyParam = new CopyParam
                    {
                        LinkedItemTypeToCopy = "Related",
                        CopyOnSameOrigin = "False",
                        OpennedBaselineLabel = baselineFullPath,
                        sourceBaseline = sourceBaseline,
                        PrefixTitle = Param.PrefixTitle,
                        PostfixTitle = Param.PostfixTitle,
                        AreaPath = Param.AreaPath,
                        TargetCollectionId = Param.CollectionId,
                        TargetProjectName = Param.TargetProjectName,
                        TargetProjectUri = Param.TargetProjectUri,
                        SourceProjectUri = Param.ProjectUri,
                        SourceProjectName = Param.ProjectName,
                        TargetCollectionName = Param.CollectionName,
                        SourceProjectRootFolder = Param.ProjectName,
                        SourceCollectionName = Param.CollectionName,
                        SourceTeamGuid = Param.TeamGuid,
                        TargetProjectSrcFolder = Param.TargetProjectName,
                        TargetProjectRootFolder = Param.TargetProjectName,
                        BaseLineComment = Param.TargetBaseLineLabel,
                        ShouldCreateBaseline = Param.ShouldCreateBaseline,
                        ServerUriId = Param.ServerUrl,
                        SourceLabel = baselineFullPath,
                        TargetServerUriCollectionName = $"{Param.ServerUrl}/{Param.CollectionName}",
                        ShouldCreateLinkWithSrcItem = Param.ShouldCreateLinkWithSrcItem,
                        ShouldCopyAttachment = Param.ShouldCopyAttachment,
                        ShouldCopyLinkedItem = true,
                        RelServerPath = Param.Folder,
                        TargetServerUri = Param.ServerUrl,
                        SourceServerUrl = Param.ServerUrl,
                        TargetTeamGuid = Param.TargetTeamGuid,
                        TargetTeamName = Param.TargetTeamGuid,
                        SourceTeamName = Param.SourceTeamName
                    };
                    Dictionary<int, int> SourceWIIDRID = new Dictionary<int, int>();
                    // Maps each chosen work item id to its revision in the source baseline. For
                    // example, baseline items (5, revision 3) and (6, revision 9) with WorkItemIds
                    // [6] give {6: 9}.
                    SourceWIIDRID = getSourceBaselineWis(sourceBaseline, Param.WorkItemIds);
                    // Every requested id must exist in the source baseline. A duplicate in
                    // WorkItemIds also fails, because the dictionary holds each id once.
                    if (Param.WorkItemIds != null && Param.WorkItemIds.Count != 0)
                    {
                        // For example, WorkItemIds [6, 8] against a baseline holding only 6 give a
                        // one-entry map, so the request is refused with Code 1.
                        if (Param.WorkItemIds.Count != SourceWIIDRID.Count)
                        {
                            response.Result = null;
                            response.Error = new ResponseError
                            {
                                Name = CONST_ARGUMENT_NULL_EXCEPTION_CODE,
                                Code = 1,
                                Message = "Required parameters are not specified. Value cannot be null.invalid workItems"
                            };
                            DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                            DebugLogger.LogEnd("ExternalService", "CopyBaseline");
                            return response;
                        }
                    }
                    // The selection is passed to the copy as serialized work item id to revision
                    // pairs.
                    copyParam.StrSelectedWIs = CommonUtility.Serialize(SourceWIIDRID);

                    // The source token is reused as the target token, so the copy runs with one
                    // identity on both sides.
                    string targtoken = HttpContext.Current.Request.Headers["tokenkey"];
                    HttpContext.Current.Request.Headers.Add("targtoken", targtoken);

                    //copy
                    copyBaselineResult = baselineService.CopyBaseline(copyParam).Result;
                    // An existing target name is reported as code 54. That branch still runs the
                    // final logging.
                    if (copyBaselineResult.IsBaselineNameExists)
                    {
                        response.Result = null;
                        response.Error = new ResponseError
                        {
                            Name = CONST_MSG_RESOURCE_ALREADY_EXISTS_CODE,
                            Code = 54,
                            Message = string.Format(CONST_MSG_RESOURCE_ALREADY_EXISTS_MSG, Param.TargetBaseLineLabel)
                        };
                        DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                    }
                    else
                    {
                        // A summary or log counts as success when some items were copied.
                        // Otherwise the log and summary become the error.
                        if (!string.IsNullOrEmpty(copyBaselineResult.CopyResultSumary) ||
                            !string.IsNullOrEmpty(copyBaselineResult.Log))
                        {
                            // When a summary or log is present, copied items mean success. No
                            // copied items means the log becomes the error Name and the summary
                            // its Message.
                            if (copyBaselineResult.WorkItemInfos.Count > 0)
                            {
                                response.Result = copyBaselineResult.WorkItemInfos;
                                response.Error = null;
                            }
                            else
                            {
                                response.Result = null;
                                response.Error = new ResponseError
                                {
                                    Name = copyBaselineResult.Log,
                                    Code = 1,
                                    Message = copyBaselineResult.CopyResultSumary
                                };
                            }
                            // Error may be null on the success branch, hence the null-conditional
                            // reads. This line is written at error level in both cases.
                            DebugLogger.LogError($"Code: {response.Error?.Code}, Name: {response.Error?.Name}, Message: {response.Error?.Message}");
                            DebugLogger.LogEnd("ExternalService", "CopyBaseline");
                            return response;
                        }
                        else
                        {
                            // With no summary and no log, the copied list is returned, even when
                            // it is empty.
                            response.Result = copyBaselineResult.WorkItemInfos;
                            response.Error = null;
                        }
                    }
                }
                else
                {
                    response.Result = null;
                    response.Error = new ResponseError
                    {
                        Name = CONST_RESOURCE_NOT_FOUND_EXCEPTION_CODE,
                        Code = 1001,
                        Message = CONST_FILE_NOT_EXIST_MSG
                    };
                }
            }
            catch (CustomWebServiceException ex)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = ex.ExceptionDetail.StatusDescription,
                    Code = ex.ExceptionDetail.Status,
                    Message = ex.ExceptionDetail.Details
                };
            }
            catch (Exception ex)
            {
                // Other exceptions are logged and returned to the caller as an error.
                DebugLogger.LogError(ex);
                response.Result = null;
                response.Error = GetExceptionAsResponseError(ex);
            }

            if (response.Error != null)
            {
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
            }
            DebugLogger.LogEnd("ExternalService", "CopyBaseline");
            return response;
        }

        #region CommonFunctions

        /// <summary>
        /// Validates the connection fields, authenticates the caller and prepares the current
        /// request so later service calls use the right server, collection, project and team.
        /// Headers go first into the WCF incoming request and then, after a token is obtained, into
        /// the HttpContext request; ValidateTeamGuid also adds headers to the message properties.
        /// On success Result is "Success" with no Error. Errors use Codes 1 to 7, a service status,
        /// or -1. It throws when there is no web operation context.
        /// </summary>
        private ExternalServiceResponse AuthenticateAndConnect(ConnectionExternalParam model)
        {
            DebugLogger.LogStart("ExternalService", "AuthenticateAndConnect");
            var response = new ExternalServiceResponse();
            string accessToken = string.Empty;
            #region Model Validation

            // A null model is the only case answered before field validation. It gives Code 1 with
            // the plain missing-parameter message.
            if (model == null)
            {
                response.Result = null;
                response.Error = new ResponseError { Name = CONST_ARGUMENT_NULL_EXCEPTION_CODE, Code = 1, Message = CONST_ARGUMENT_NULL_EXCEPTION_MSG };
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                DebugLogger.LogEnd("ExternalService", "AuthenticateAndConnect");
                return response;
            }

            // Reports all missing or conflicting connection fields at once, with Code 1.
            response = ValidateConnectionParameters(model);

            if (response.Error != null)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = response.Error.Name,
                    Code = response.Error.Code,
                    Message = response.Error.Message
                };
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                DebugLogger.LogEnd("ExternalService", "AuthenticateAndConnect");
                return response;
            }

            #endregion

            #region Web Operation context

            // Everything below writes into the current request's headers, so the method cannot run
            // outside a WCF web operation. It throws rather than returning an error response.
            if (WebOperationContext.Current == null)
            {
                DebugLogger.LogError(CONST_WEB_OPERATION_CONTEXT_NULL_EXCEPTION_MSG);
                throw new Exception(CONST_WEB_OPERATION_CONTEXT_NULL_EXCEPTION_MSG);
            }


            // These headers are added to the incoming request before AuthenticationService is
            // created and called, so they have to stay ahead of BeginOAuthAuthenticate.
            WebOperationContext.Current.IncomingRequest.Headers.Add("id", model.UserId);
            // A password header is only added when no OAuth token was given. Token callers never
            // send "pwd".
            if (string.IsNullOrEmpty(model.OAuthAccessToken))
            {
                // The password is encrypted by CommonUtility.EncryptString and the result is
                // URL-encoded before it goes into the "pwd" header.
                WebOperationContext.Current.IncomingRequest.Headers.Add("pwd",
                                                                        HttpUtility.UrlEncode(CommonUtility.EncryptString(model.UserPassword,
                                                                                                                          "YOUR_PASSPHRASE",
                                                                                                                          "YOUR_SALT",
                                                                                                                          "MD5",
                                                                                                                          3,
                                                                                                                          "YOUR_INIT_VECTOR",
                                                                                                                          256)));

            }
            WebOperationContext.Current.IncomingRequest.Headers.Add("SetServerUri", model.ServerUrl);
            WebOperationContext.Current.IncomingRequest.Headers.Add("domain", model.Domain);
            // "oauthtoken" is added even when it is empty, which is the case when a password is
            // used.
            WebOperationContext.Current.IncomingRequest.Headers.Add("oauthtoken", model.OAuthAccessToken);

            var aservice = new AuthenticationService();

            #endregion

            #region Authentication

            try
            {

                // Returns the access token used by all following calls. A null or empty token
                // means authentication failed.
                accessToken = aservice.BeginOAuthAuthenticate(null);

                if (string.IsNullOrEmpty(accessToken))
                {
                    response.Result = null;
                    response.Error = new ResponseError
                        { Name = CONST_AUTHENTICATION_FAILED_EXCEPTION_CODE, Code = 2, Message = CONST_AUTHENTICATION_FAILED_EXCEPTION_MSG };
                }
                else
                {
                    // The token is stored under "tokenkey" on the current HttpContext.
                    // CopyBaseline and the review methods read it back from there later in the
                    // same request.
                    HttpContext.Current.Request.Headers.Add("tokenkey", accessToken);

                    // Stakeholder users are refused before any team or project headers are set.
                    if (aservice.CheckForTfsUserStakeholder())
                    {
                        response.Result = null;
                        response.Error = new ResponseError
                        {
                            Name = "UnauthorizedAccessException",
                            Code = 3,
                            Message = "Users with stakeholder access rights are not allowed."
                        };
                        DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                        DebugLogger.LogEnd("ExternalService", "AuthenticateAndConnect");
                        return response;
                    }

                    // Besides validating the team, this can return CONST_DEFAULT_TEAM_GUID in
                    // Result, and that value is checked a few lines below.
                    response = ValidateTeamGuid(accessToken, model);

                    if (response.Error != null)
                    {
                        response.Result = null;
                        response.Error = new ResponseError
                        {
                            Name = response.Error.Name,
                            Code = response.Error.Code,
                            Message = response.Error.Message
                        };
                        DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                        DebugLogger.LogEnd("ExternalService", "AuthenticateAndConnect");
                        return response;
                    }

                    // When VstsHandler.IsVstsConnected is false, the collection name is appended:
                    // ServerUrl "S" with collection "C" gives "S/C". Otherwise ServerUrl is used
                    // as given.
                    var serverUri = model.ServerUrl;
                    if (!VstsHandler.IsVstsConnected(serverUri))
                    {
                        serverUri = serverUri + "/" + model.CollectionName;
                    }
                    HttpContext.Current.Request.Headers.Add("SetServerUri", serverUri);
                    HttpContext.Current.Request.Headers.Add("SetProjectUri", model.ProjectUri);
                    HttpContext.Current.Request.Headers.Add("ScRootFolder", model.RootFolder);
                    // The default team, whether flagged by the caller or detected by
                    // ValidateTeamGuid, gets an empty team folder, so its files live at the
                    // project root. Other teams use their GUID as the folder.
                    if (model.IsDefaultTeam || response.Result == CONST_DEFAULT_TEAM_GUID)
                    {
                        HttpContext.Current.Request.Headers.Add("connectedteamfolder", "");
                    }
                    else
                    {
                        HttpContext.Current.Request.Headers.Add("connectedteamfolder", model.TeamGuid);
                    }
                    // The team GUID header always holds the caller's value, even when the folder
                    // header is empty.
                    HttpContext.Current.Request.Headers.Add("connectedteamguid", model.TeamGuid);
                    // The collection name header is only added in on-premise configuration.
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Tfs))
                    {
                        HttpContext.Current.Request.Headers.Add("SetCollectionName", model.CollectionName);
                    }
                    HttpContext.Current.Request.Headers.Add("collectionId", model.CollectionId);
                    // The stakeholder check above has passed by this point, so the flag is written
                    // as "False" for the later calls.
                    HttpContext.Current.Request.Headers.Add("isTfsUserStakeholder", "False");

                    // Connect relies on the headers set above. Only whether its project info is
                    // null is tested.
                    TfsProjectInfo tfsProjectInfo = aservice.Connect(null);

                    // The connection counts as successful only when Connect returns project info.
                    // Result is then "Success" for every caller.
                    if (tfsProjectInfo != null)
                    {
                        response.Result = "Success";
                        response.Error = null;
                    }

                    else
                    {
                        response.Result = null;
                        response.Error = new ResponseError
                        {
                            Name = "ConnectException",
                            Code = 7,
                            Message = "Could not connect to the Team Foundation Server. Check that you have a network connection and that your Team Foundation server is available."
                        };
                    }
                }
            }
            catch (CustomWebServiceException exception)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = exception.ExceptionDetail.StatusDescription,
                    Code = exception.ExceptionDetail.Status,
                    Message = exception.ExceptionDetail.Details
                };
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                ExceptionDetails errorResult = ex.Detail;
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = errorResult.StatusDescription,
                    Code = errorResult.Status,
                    Message = errorResult.Details
                };
            }
            catch (Exception ex)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = ex.HResult.ToString(),
                    Code = -1,
                    Message = ex.Message
                };
            }

            if (response != null && response.Error != null)
            {
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
            }
            DebugLogger.LogEnd("ExternalService", "AuthenticateAndConnect");
            return response;

            #endregion
        }

        /// <summary>
        /// Confirms that TeamGuid names a team of the project, listing the teams with
        /// ServerService.GetTeams and the token. With IsDefaultTeam set, only the default team may
        /// match. Otherwise any team may match, and a match on the default team returns
        /// CONST_DEFAULT_TEAM_GUID in Result. Errors use Code 4 or 5 for no match, 6 for an empty
        /// team list, and 1 when the message properties are missing.
        /// </summary>
        private ExternalServiceResponse ValidateTeamGuid(string accessTokenKey, ConnectionExternalParam model)
        {
            var response = new ExternalServiceResponse();
            var srvWS = new ServerService();
            bool isValidTeam = false;
            try
            {

                // Reads the HTTP request properties of the current WCF message. Headers added to
                // them travel with this message to GetTeams.
                var httpRequestMessageProperty =
                    OperationContext.Current.IncomingMessageProperties[HttpRequestMessageProperty.Name] as
                    HttpRequestMessageProperty;

                if (httpRequestMessageProperty == null)
                {
                    response.Result = null;
                    response.Error = new ResponseError { Name = CONST_ARGUMENT_NULL_EXCEPTION_CODE, Code = 1, Message = CONST_ARGUMENT_NULL_EXCEPTION_MSG };
                    DebugLogger.LogError("HttpRequestMessageProperty.OperationContext.Current.IncomingMessageProperties is null");
                    DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                    DebugLogger.LogEnd("ExternalService", "AuthenticateAndConnect");
                    return response;
                }

                // The token and collection name are pushed into the message headers before
                // GetTeams runs in this request.
                httpRequestMessageProperty.Headers.Add("tokenkey", accessTokenKey);
                httpRequestMessageProperty.Headers.Add("SetCollectionName", model.CollectionName);

                // GetTeams runs with the token and collection headers just added.
                TfsTeamCollection tfsTeamCollection = srvWS.GetTeams(model.CollectionId, model.ProjectUri, model.ProjectName);

                // An empty or null team list is reported as error code 6 rather than as an invalid
                // GUID.
                if (tfsTeamCollection != null && tfsTeamCollection.Count > 0)
                {
                    // Teams are scanned in the order GetTeams returns them, and the scan stops at
                    // the first match.
                    foreach (var team in tfsTeamCollection)
                    {
                        // In default-team mode, non-default teams are skipped and the GUID must
                        // match the default team. Otherwise any team with the matching GUID is
                        // accepted.
                        if (model.IsDefaultTeam)
                        {
                            if (!team.IsDefaultTeam)
                            {
                                continue;
                            }
                            // The comparison is case-sensitive, so TeamGuid must match the text
                            // form of TeamId exactly, letter case included.
                            if (string.Compare(team.TeamId.ToString(), model.TeamGuid, StringComparison.CurrentCulture) == 0)
                            {
                                isValidTeam = true;
                                break;
                            }
                        }
                        else if (string.Compare(team.TeamId.ToString(), model.TeamGuid, StringComparison.CurrentCulture) ==
                                 0)
                        {
                            // A non-default request that names the default team's GUID is flagged
                            // so that AuthenticateAndConnect treats it as the default team.
                            if (team.IsDefaultTeam)
                            {
                                response.Result = CONST_DEFAULT_TEAM_GUID;
                                response.Error = null;
                            }
                            isValidTeam = true;
                            break;
                        }
                    }

                    // No matching team gives Code 4 in default-team mode and Code 5 otherwise.
                    if (!isValidTeam)
                    {
                        if (model.IsDefaultTeam)
                        {
                            response.Result = null;
                            response.Error = new ResponseError
                            {
                                Name = "ValidationFailedException",
                                Code = 4,
                                Message = "Unable to validate default team GUID."
                            };
                        }
                        else
                        {
                            response.Result = null;
                            response.Error = new ResponseError
                            {
                                Name = "ValidationFailedException",
                                Code = 5,
                                Message = "Unable to validate team GUID."
                            };
                        }
                    }
                }
                else
                {
                    response.Result = null;
                    response.Error = new ResponseError
                    {
                        Name = CONST_RESOURCE_NOT_FOUND_EXCEPTION_CODE,
                        Code = 6,
                        Message = "Unable to get team collection.Either user does not have permissions/rights or authentication is failed."
                    };
                }
            }
            catch (CustomWebServiceException exception)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = exception.ExceptionDetail.StatusDescription,
                    Code = exception.ExceptionDetail.Status,
                    Message = exception.ExceptionDetail.Details
                };
            }
            catch (Exception ex)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = ex.HResult.ToString(),
                    Code = -1,
                    Message = ex.Message
                };
            }
            // On success Result is null, except in the default-team case above.
            return response;
        }

        /// <summary>
        /// Collects every missing or conflicting connection field into one Code 1 error. Which
        /// credential is required depends on the configuration state. On-premise requires a
        /// password and forbids a token; VsOnline requires a token and forbids a password. Every
        /// string field counts as empty when it is null or empty.
        /// </summary>
        private ExternalServiceResponse ValidateConnectionParameters(ConnectionExternalParam model)
        {
            var response = new ExternalServiceResponse();
            StringBuilder builder = new StringBuilder();

            // Missing names are gathered comma-first, and the leading comma is trimmed at the end.
            // For example, a missing serverUrl and teamGuid give "(serverUrl,teamGuid)".
            if (string.IsNullOrEmpty(model.UserId))
            {
                // userId is appended without a leading comma. Every later item adds one, and
                // TrimStart removes any leading comma at the end.
                builder.Append("userId");
            }

            // In on-premise mode a token is rejected outright. The password is only required when
            // no token was sent.
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Tfs)
                && !string.IsNullOrEmpty(model.OAuthAccessToken))
            {
                builder.Append(",");
                builder.Append("Please review your configuration state setting in web config. OAuthAccessToken should be empty.");
            }
            else
            {
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Tfs)
                    && string.IsNullOrEmpty(model.UserPassword))
                {
                    builder.Append(",");
                    builder.Append("userPassword");
                }
            }

            // The VsOnline mode mirrors this: a password is rejected, and a token is required only
            // when no password was sent.
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Vso)
                && !string.IsNullOrEmpty(model.UserPassword))
            {
                builder.Append(",");
                builder.Append("Please review your configuration state setting in web config. UserPassword should be empty.");
            }
            else
            {
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Vso)
                    && string.IsNullOrEmpty(model.OAuthAccessToken))
                {
                    builder.Append(",");
                    builder.Append("oAuthAccessToken");
                }
            }

            if (string.IsNullOrEmpty(model.ServerUrl))
            {
                builder.Append(",");
                builder.Append("serverUrl");
            }

            if (string.IsNullOrEmpty(model.ProjectUri))
            {
                builder.Append(",");
                builder.Append("projectUri");
            }

            // A missing projectName or rootFolder, or both, is reported as the single item
            // "projectName/rootFolder".
            if (string.IsNullOrEmpty(model.ProjectName) || string.IsNullOrEmpty(model.RootFolder))
            {
                builder.Append(",");
                builder.Append("projectName/rootFolder");
            }

            if (string.IsNullOrEmpty(model.TeamGuid))
            {
                builder.Append(",");
                builder.Append("teamGuid");
            }

            if (string.IsNullOrEmpty(model.CollectionId))
            {
                builder.Append(",");
                builder.Append("collectionId");
            }

            // With nothing missing, the response has neither Result nor Error, which callers treat
            // as success.
            if (builder.Length == 0)
            {
                return response;
            }

            response.Result = null;
            response.Error = new ResponseError
            {
                Name = CONST_ARGUMENT_NULL_EXCEPTION_CODE,
                Code = 1,
                Message = "Required parameters are not specified. Value cannot be null.(" + builder.ToString().TrimStart(',') + ")"
            };
            return response;

        }

        //This is done to ensure as API output path is never like /a/
        //this needs to like /a
        private ExternalServiceResponse ValidateFolderPath(string folderPath)
        {
            // Returns an empty response for a valid path, and callers test only Error. For
            // example, "/a/b" passes, "/a/" fails on the trailing slash, and "a" passes because
            // its length is 1.
            var response = new ExternalServiceResponse();
            // Values of length 0 or 1 are not checked, so "/" passes as the root. A null path
            // throws on .Length.
            if (folderPath.Length > 1)
            {
                bool endsWithForwardSlash = folderPath.EndsWith(@"/");
                if (endsWithForwardSlash)
                {
                    response.Result = null;
                    response.Error = new ResponseError
                    {
                        Name = CONST_ARGUMENT_EXCEPTION_CODE,
                        Code = 8,
                        Message = "Invalid character '/' at the end of folder path."
                    };
                }
                // Both checks run. When a path both lacks the leading '/' and ends with '/' (for
                // example "a/"), the second error replaces the first.
                bool startsWithForwardSlash = folderPath.StartsWith(@"/");
                if (!startsWithForwardSlash)
                {
                    response.Result = null;
                    response.Error = new ResponseError
                    {
                        Name = CONST_ARGUMENT_EXCEPTION_CODE,
                        Code = 8,
                        Message = "Missing character '/' at the start of folder path."
                    };
                }
            }
            return response;
        }

        private ExternalServiceResponse ValidateFileName(string fileName)
        {
            // Returns an empty response for a valid name. For example, "Sprint 5" passes, "Q1:Q2"
            // fails on the colon and "v1." fails on the trailing dot, the last two with Code 8.
            var response = new ExternalServiceResponse();
            // A null or empty name passes here. The delete methods rely on that to mean "whole
            // folder", and the create paths check the label separately in
            // ValidateExternalParameters.
            if (!string.IsNullOrEmpty(fileName))
            {
                bool isNameValidFlag = false;
                // Despite its name, the flag is true when a forbidden character is present. Any
                // one of / : < > \ * ? | " fails the name.
                isNameValidFlag = fileName.IndexOfAny(CONST_FILE_NAME_NOT_ALLOWED_SPECIAL_CHAR.ToCharArray()) != -1;
                if (isNameValidFlag)
                {
                    response.Result = null;
                    response.Error = new ResponseError
                    {
                        Name = CONST_ARGUMENT_EXCEPTION_CODE,
                        Code = 8,
                        Message = CONST_FILE_NAME_NOT_ALLOWED_SPECIAL_CHAR_MSG
                    };
                    return response;
                }

                // A trailing dot is rejected even when the rest of the name is valid.
                isNameValidFlag = fileName.EndsWith(@".");
                if (isNameValidFlag)
                {
                    response.Result = null;
                    response.Error = new ResponseError
                    {
                        Name = CONST_ARGUMENT_EXCEPTION_CODE,
                        Code = 8,
                        Message = CONST_FILE_NAME_END_WITH_DOT_MSG
                    };
                    return response;
                }
            }
            return response;
        }

        /// <summary>
        /// Checks the required fields for a pair of parameter type name and calling method name,
        /// and returns one Code 1 error that lists every missing name. A pair with no case, such as
        /// an unknown method name, adds nothing and passes. Names are listed in check order, for
        /// example "(BaselineLabel,Folder)".
        /// </summary>
        private ExternalServiceResponse ValidateExternalParameters<T>(T model, string methodName)
        {

            var response = new ExternalServiceResponse();
            StringBuilder builder = new StringBuilder();
            // Dispatch uses the runtime type name, so a subclass or renamed type falls through
            // with no checks and passes. The methodName strings must also match exactly; for
            // example, the copy case is "CopyBaseLine".
            var className = model.GetType().Name;
            switch (className)
            {

                // This type covers the baseline create and info methods. The baseline report and
                // the copy use their own types below.
                case "BaselineExternalParam":
                    var BaselineExternalParam = model as BaselineExternalParam;
                    switch (methodName)
                    {
                        case "CreateBaseline":
                            if (string.IsNullOrEmpty(BaselineExternalParam.BaselineLabel))
                            {
                                builder.Append(",");
                                builder.Append("BaselineLabel");
                            }
                            if (string.IsNullOrEmpty(BaselineExternalParam.Folder))
                            {
                                builder.Append(",");
                                builder.Append("Folder");
                            }
                            // WorkItemIds must be non-null here, because only its Length is
                            // tested.
                            if (BaselineExternalParam.WorkItemIds.Length == 0)
                            {
                                builder.Append(",");
                                builder.Append("WorkItemIds");
                            }
                            break;

                        case "GetBaselineInfo":
                            if (string.IsNullOrEmpty(BaselineExternalParam.BaselineLabel))
                            {
                                builder.Append(",");
                                builder.Append("BaselineLabel");
                            }
                            if (string.IsNullOrEmpty(BaselineExternalParam.Folder))
                            {
                                builder.Append(",");
                                builder.Append("Folder");
                            }
                            break;
                    }
                    break;
                // GetAllBaselines and GetAllSmartDocs run the same two checks here: Folder present
                // and Depth not negative.
                case "AllBaselinesExternalParam":
                    var AllBaselinesExternalParam = model as AllBaselinesExternalParam;
                    switch (methodName)
                    {
                        case "GetAllBaselines":
                            if (string.IsNullOrEmpty(AllBaselinesExternalParam.Folder))
                            {
                                builder.Append(",");
                                builder.Append("Folder");
                            }
                            if (AllBaselinesExternalParam.Depth < 0)
                            {
                                builder.Append(",");
                                builder.Append("Depth less than zero");
                            }
                            break;
                    }
                    break;
                case "AllSmartDocsExternalParam":
                    var AllSmartDocsExternalParam = model as AllSmartDocsExternalParam;
                    switch (methodName)
                    {
                        case "GetAllSmartDocs":
                            if (string.IsNullOrEmpty(AllSmartDocsExternalParam.Folder))
                            {
                                builder.Append(",");
                                builder.Append("Folder");
                            }
                            if (AllSmartDocsExternalParam.Depth < 0)
                            {
                                builder.Append(",");
                                builder.Append("Depth less than zero");
                            }
                            break;
                    }
                    break;
                case "BaselineExternalCopyParam":
                    var BaselineExternalCopyParam = model as BaselineExternalCopyParam;
                    switch (methodName)
                    {
                        case "CopyBaseLine":
                            if (string.IsNullOrEmpty(BaselineExternalCopyParam.BaselineLabel))
                            {
                                builder.Append(",");
                                builder.Append("BaselineLabel");
                            }
                            if (string.IsNullOrEmpty(BaselineExternalCopyParam.Folder))
                            {
                                builder.Append(",");
                                builder.Append("Folder");
                            }
                            if (string.IsNullOrEmpty(BaselineExternalCopyParam.TargetProjectUri))
                            {
                                builder.Append(",");
                                builder.Append("TargetProjectUri");
                            }
                            if (string.IsNullOrEmpty(BaselineExternalCopyParam.TargetProjectName))
                            {
                                builder.Append(",");
                                builder.Append("TargetProjectName");
                            }
                            break;
                    }
                    break;
                // Every report setting is required, including WordTemplateName, even though the
                // report methods test it for emptiness again before searching for templates.
                case "BaselineSmartReportExternalParam":
                    var baselineSmartReportParam = model as BaselineSmartReportExternalParam;
                    switch (methodName)
                    {
                        case "GenerateBaselineSmartReport":
                            if (string.IsNullOrEmpty(baselineSmartReportParam.BaselineLabel))
                            {
                                builder.Append(",");
                                builder.Append("BaselineLabel");
                            }
                            if (string.IsNullOrEmpty(baselineSmartReportParam.ReportName))
                            {
                                builder.Append(",");
                                builder.Append("ReportName");
                            }
                            if (string.IsNullOrEmpty(baselineSmartReportParam.SmartPartName))
                            {
                                builder.Append(",");
                                builder.Append("SmartPartName");
                            }
                            if (string.IsNullOrEmpty(baselineSmartReportParam.WordTemplateName))
                            {
                                builder.Append(",");
                                builder.Append("WordtemplateName");
                            }
                            if (string.IsNullOrEmpty(baselineSmartReportParam.CssName))
                            {
                                builder.Append(",");
                                builder.Append("CssName");
                            }
                            if (string.IsNullOrEmpty(baselineSmartReportParam.OutputFormat))
                            {
                                builder.Append(",");
                                builder.Append("OutputFormat");
                            }
                            break;
                    }
                    break;
                case "ReviewManagementExternalParam":
                    var reviewMngtParam = model as ReviewManagementExternalParam;
                    switch (methodName)
                    {
                        case "GetReviewIdsInBatch":
                            // This validation also changes the input: a null list is replaced with
                            // an empty one before it is counted.
                            if (reviewMngtParam.WorkItemIdWithStartEndRev == null)
                            {
                                reviewMngtParam.WorkItemIdWithStartEndRev = new List<WorkItemParam>();
                            }
                            if (reviewMngtParam.WorkItemIdWithStartEndRev.Count == 0)
                            {
                                builder.Append(",");
                                builder.Append("WorkItemIdWithStartEndRev");
                            }
                            break;
                        case "GetReviewDetailsInBatch":
                            // ReviewIds must be non-null. Only an empty array is reported as
                            // missing.
                            if (reviewMngtParam.ReviewIds.Length == 0)
                            {
                                builder.Append(",");
                                builder.Append("ReviewIds");
                            }
                            break;

                    }
                    break;
                // SmartReportExternalParam has no BaselineLabel check. Otherwise the required
                // fields are the same as for the baseline report.
                case "SmartReportExternalParam":
                    var smartReportParam = model as SmartReportExternalParam;
                    switch (methodName)
                    {
                        case "GenerateSmartReport":
                            if (string.IsNullOrEmpty(smartReportParam.ReportName))
                            {
                                builder.Append(",");
                                builder.Append("ReportName");
                            }
                            if (string.IsNullOrEmpty(smartReportParam.SmartPartName))
                            {
                                builder.Append(",");
                                builder.Append("SmartPartName");
                            }
                            if (string.IsNullOrEmpty(smartReportParam.WordTemplateName))
                            {
                                builder.Append(",");
                                builder.Append("WordtemplateName");
                            }
                            if (string.IsNullOrEmpty(smartReportParam.CssName))
                            {
                                builder.Append(",");
                                builder.Append("CssName");
                            }
                            if (string.IsNullOrEmpty(smartReportParam.OutputFormat))
                            {
                                builder.Append(",");
                                builder.Append("OutputFormat");
                            }
                            break;

                    }
                    break;
                case "DocumentDetailsRestApi":
                    var smartDocsRestApiParam = model as DocumentDetailsRestApi;
                    switch (methodName)
                    {
                        // Creation needs the document name, the template name and at least one
                        // work item. Folder is checked separately by ValidateFolderPath in
                        // CreateSmartDocs.
                        case "CreateSmartDocs":
                            if (string.IsNullOrEmpty(smartDocsRestApiParam.DocName))
                            {
                                builder.Append(",");
                                builder.Append("DocName");
                            }
                            if (string.IsNullOrEmpty(smartDocsRestApiParam.TemplateName))
                            {
                                builder.Append(",");
                                builder.Append("TemplateName");
                            }
                            if (smartDocsRestApiParam.WorkItemDetails == null || smartDocsRestApiParam.WorkItemDetails.Count == 0)
                            {
                                builder.Append(",");
                                builder.Append("WorkItemDetails");
                            }


                            break;

                        // An update needs only DocName and Folder; no template or work items are
                        // required.
                        case "UpdateSmartDocs":
                            if (string.IsNullOrEmpty(smartDocsRestApiParam.DocName))
                            {
                                builder.Append(",");
                                builder.Append("DocName");
                            }
                            if (string.IsNullOrEmpty(smartDocsRestApiParam.Folder))
                            {
                                builder.Append(",");
                                builder.Append("Folder");
                            }


                            break;
                    }
                    break;


            }


            // No missing names gives an empty response, which callers read as success.
            if (builder.Length == 0)
            {
                return response;
            }

            response.Result = null;
            response.Error = new ResponseError
            {
                Name = CONST_ARGUMENT_NULL_EXCEPTION_CODE,
                Code = 1,
                Message = "Required parameters are not specified. Value cannot be null.(" + builder.ToString().TrimStart(',') + ")"
            };
            return response;

        }

        #endregion

        #region SmartDocs

        /// <summary>
        /// Creates the smart docs.
        /// </summary>
        /// <param name="smartDocsExternalParams">The smart docs external params.</param>
        /// <returns><c>ExternalServiceResponse</c></returns>
        public ExternalServiceResponse CreateSmartDocs(SmartDocsExternalParam smartDocsExternalParams)
        {
            // Creates a smart document from a template and work items. The name is checked before
            // authentication. The request is then converted to DocumentDetailsRestApi, checked for
            // folder format and required fields, and passed to
            // SmartDocsService.ExternalSmartDocsCreation. Result is the service message followed
            // by a fixed success phrase; a failed status gives Code 11.
            DebugLogger.LogStart("ExternalService", "CreateSmartDocs");
            var paramObjAsConnPoco = smartDocsExternalParams as ConnectionExternalParam;
            var response = new ExternalServiceResponse();

            #region Filename Validation 

            // Checks the document name for forbidden characters and a trailing dot before any
            // server call. An empty name passes here and is caught by the field check below.
            response = ValidateFileName(smartDocsExternalParams.DocName);
            if (response.Error != null)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = response.Error.Name,
                    Code = response.Error.Code,
                    Message = response.Error.Message
                };
                DebugLogger.LogEnd("ExternalService", "CreateSmartDocs");
                return response;

            }

            #endregion

            response = AuthenticateAndConnect(paramObjAsConnPoco);

            if (response.Error != null)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = response.Error.Name,
                    Code = response.Error.Code,
                    Message = response.Error.Message
                };
                DebugLogger.LogEnd("ExternalService", "CreateSmartDocs");
                return response;
            }

            // The SmartDocs parameter is converted to DocumentDetailsRestApi by a JSON round trip,
            // so only properties with matching JSON names carry over.
            string webapiRequestMessage = JsonConvert.SerializeObject(smartDocsExternalParams, Newtonsoft.Json.Formatting.Indented);
            if (!string.IsNullOrEmpty(webapiRequestMessage))
            {
                try
                {
                    // A null result from the conversion gives Code 8 with the generic argument
                    // message.
                    DocumentDetailsRestApi smartDocsRestApiParam = JsonConvert.DeserializeObject<DocumentDetailsRestApi>(webapiRequestMessage);

                    if (smartDocsRestApiParam != null)
                    {

                        // The folder is read from the converted object, so it must survive the
                        // JSON round trip under the same name.
                        response = ValidateFolderPath(smartDocsRestApiParam.Folder);

                        if (response.Error != null)
                        {
                            response.Result = null;
                            response.Error = new ResponseError
                            {
                                Name = response.Error.Name,
                                Code = response.Error.Code,
                                Message = response.Error.Message
                            };
                            DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                            DebugLogger.LogEnd("ExternalService", "CreateSmartDocs");
                            return response;

                        }
                        // Only validation that succeeds reaches creation. CreateSmartDocs requires
                        // DocName, TemplateName and at least one work item.
                        response = ValidateExternalParameters<DocumentDetailsRestApi>(smartDocsRestApiParam, "CreateSmartDocs");
                        if (response.Error != null)
                        {
                            response.Result = null;
                            response.Result = null;
                            response.Error = new ResponseError
                            {
                                Name = response.Error.Name,
                                Code = response.Error.Code,
                                Message = response.Error.Message
                            };
                            DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                            DebugLogger.LogEnd("ExternalService", "CreateSmartDocs");
                            return response;
                        }

                        SmartDocsService smartDocsService = new SmartDocsService();
                        // Only a Failed status counts as failure; any other status is reported as
                        // created.
                        var result = smartDocsService.ExternalSmartDocsCreation(smartDocsRestApiParam);
                        if (result.OperationStatus == OperationStatusTypes.Failed)
                        {
                            response.Result = null;
                            response.Error = new ResponseError
                            {
                                Name = CONST_RESOURCE_CREATION_EXCEPTION_CODE,
                                Code = 11,
                                Message = CONST_RESOURCE_CREATION_EXCEPTION_MSG
                            };
                        }
                        else
                        {
                            string res = result.Message;
                            // The success text is the service message followed by "has been
                            // created successfuly.".
                            response.Result = string.Format("{0} {1}",
                                                                  res,
                                                                  "has been created successfuly.");
                        }
                    }
                    else
                    {
                        response.Result = null;
                        response.Error = new ResponseError
                        {
                            Name = CONST_ARGUMENT_EXCEPTION_CODE,
                            Code = 8,
                            Message = CONST_ARGUMENT_EXCEPTION_MSG
                        };
                    }
                }
                catch (WebFaultException<ExceptionDetails> ex)
                {
                    ExceptionDetails errorResult = ex.Detail;
                    response.Result = null;
                    response.Error = new ResponseError
                    {
                        Name = errorResult.StatusDescription,
                        Code = errorResult.Status,
                        Message = errorResult.Details
                    };
                }
                catch (Exception ex)
                {
                    response.Result = null;
                    response.Error = new ResponseError
                    {
                        Name = ex.HResult.ToString(),
                        Code = -1,
                        Message = ex.Message
                    };
                }
            }
            if (response.Error != null)
            {
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
            }
            DebugLogger.LogEnd("ExternalService", "CreateSmartDocs");
            return response;

        }

        /// <summary>
        /// Updates the smart docs.
        /// </summary>
        /// <param name="smartDocsExternalParams">The smart docs external params.</param>
        /// <returns><c>ExternalServiceResponse</c></returns>
        public ExternalServiceResponse UpdateSmartDocs(SmartDocsExternalParam smartDocsExternalParams)
        {
            // Updates an existing smart document. The steps are authentication, the same JSON
            // conversion, a folder format check and a DocName and Folder field check. It then
            // looks up the work item used for smart documents and calls the repository's update.
            // On a ResourceNotFound fault it looks up the work item again and retries once. Result
            // is the repository message followed by a fixed phrase; a failed status gives Code 11
            // with the repository message.
            DebugLogger.LogStart("ExternalService", "UpdateSmartDocs");
            var paramObjAsConnPoco = smartDocsExternalParams as ConnectionExternalParam;
            var response = new ExternalServiceResponse();
            // Unlike creation, no file name check runs here, so DocName only has to be present.
            response = AuthenticateAndConnect(paramObjAsConnPoco);

            if (response.Error != null)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = response.Error.Name,
                    Code = response.Error.Code,
                    Message = response.Error.Message
                };
                DebugLogger.LogEnd("ExternalService", "UpdateSmartDocs");
                return response;
            }

            string webapiRequestMessage = JsonConvert.SerializeObject(smartDocsExternalParams, Newtonsoft.Json.Formatting.Indented);
            if (!string.IsNullOrEmpty(webapiRequestMessage))
            {
                try
                {
                    DocumentDetailsRestApi smartDocsRestApiParam = JsonConvert.DeserializeObject<DocumentDetailsRestApi>(webapiRequestMessage);
                    if (smartDocsRestApiParam != null)
                    {


                        response = ValidateFolderPath(smartDocsRestApiParam.Folder);

                        if (response.Error != null)
                        {
                            response.Result = null;
                            response.Error = new ResponseError
                            {
                                Name = response.Error.Name,
                                Code = response.Error.Code,
                                Message = response.Error.Message
                            };
                            DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                            DebugLogger.LogEnd("ExternalService", "UpdateSmartDocs");
                            return response;

                        }

                        response = ValidateExternalParameters<DocumentDetailsRestApi>(smartDocsRestApiParam, "UpdateSmartDocs");
                        if (response.Error != null)
                        {
                            response.Result = null;
                            response.Error = new ResponseError
                            {
                                Name = response.Error.Name,
                                Code = response.Error.Code,
                                Message = response.Error.Message
                            };
                            DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                            DebugLogger.LogEnd("ExternalService", "UpdateSmartDocs");
                            return response;
                        }

                        OperationResult result = new OperationResult(OperationStatusTypes.Failed);
                        IPersistenceServer persistence = null;
                        SmartDocsRepository smartdocsRepository = null;
                        String workItemId = null;
                        try
                        {
                            persistence = BALCommon.GetPersistenceServer(null, null, null);
                            smartdocsRepository = new SmartDocsRepository(persistence, FileType.SmartDocs.ToString(), null);
                            // Finds the work item id that the repository's update needs for the
                            // SmartDocs file type. The retry below repeats the same lookup.
                            workItemId = BALCommon.GetWorkItemForType(FileType.SmartDocs.ToString(), persistence, null, "");
                            result = smartdocsRepository.UpdateSmartDocsDocument(smartDocsRestApiParam, workItemId);
                        }
                        catch (WebFaultException<ExceptionDetails> ex)
                        {
                            Type resourceEnum = typeof(WAStatusCode);
                            // The status is parsed back into WAStatusCode by its numeric text. A
                            // value outside the enum makes Enum.Parse return it as an undefined
                            // value, not throw.
                            WAStatusCode waStatusCode = (WAStatusCode)Enum.Parse(resourceEnum, ex.Detail.Status.ToString());
                            // When the resource is not found, the work item id is fetched again
                            // and the update is retried once. Any other fault is rethrown to the
                            // outer handler.
                            if (waStatusCode == WAStatusCode.ResourceNotFound)
                            {
                                // The retry needs both objects. They are null only if the fault
                                // was raised while they were being created.
                                if (persistence != null && smartdocsRepository != null)
                                {
                                    workItemId = BALCommon.GetWorkItemForType(FileType.SmartDocs.ToString(), persistence, null, "");
                                    result = smartdocsRepository.UpdateSmartDocsDocument(smartDocsRestApiParam, workItemId);
                                }
                            }
                            else
                            {
                                throw ex;
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                            // The exception is logged here and rethrown, then converted to a code
                            // -1 error by the outer catch.
                            throw ex;
                        }
                        // A retried update that fails by status is reported here in the same way.
                        // A second fault during the retry goes to the outer catches.
                        if (result.OperationStatus == OperationStatusTypes.Failed)
                        {
                            response.Result = null;
                            response.Error = new ResponseError
                            {
                                Name = CONST_RESOURCE_UPDATION_EXCEPTION_CODE,
                                Code = 11,
                                Message = result.Message
                            };
                        }
                        else
                        {
                            string res = result.Message;
                            response.Result = string.Format("{0} {1}",
                                                                   res,
                                                                  "has been updated successfuly.");
                        }
                    }
                    else
                    {
                        response.Result = null;
                        response.Error = new ResponseError
                        {
                            Name = CONST_ARGUMENT_EXCEPTION_CODE,
                            Code = 8,
                            Message = CONST_ARGUMENT_EXCEPTION_MSG
                        };
                    }
                }
                catch (WebFaultException<ExceptionDetails> ex)
                {
                    ExceptionDetails errorResult = ex.Detail;
                    response.Result = null;
                    response.Error = new ResponseError
                    {
                        Name = errorResult.StatusDescription,
                        Code = errorResult.Status,
                        Message = errorResult.Details
                    };
                }
                catch (Exception ex)
                {
                    response.Result = null;
                    response.Error = new ResponseError
                    {
                        Name = ex.HResult.ToString(),
                        Code = -1,
                        Message = ex.Message
                    };
                }
            }
            if (response.Error != null)
            {
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
            }
            DebugLogger.LogEnd("ExternalService", "UpdateSmartDocs");
            return response;
        }


        public ExternalServiceGetAllSmartDocs GetAllSmartDocs([FromBody] AllSmartDocsExternalParam smartDocsExternalParam)
        {
            // Lists smart documents under Folder down to Depth levels, with the same steps and
            // depth rules as GetAllBaselines but with the ".smd" extension and SmartDocsResponse
            // items. Errors are returned in Error. The ScItemFilePathCollection field is shared
            // with GetAllBaselines.
            DebugLogger.LogStart("ExternalService", "GetAllSmartDocs");
            var response = new ExternalServiceGetAllSmartDocs();
            try
            {
                OperationResult reqeust = new OperationResult(OperationStatusTypes.Failed);
                var paramObjAsConnPoco = smartDocsExternalParam as ConnectionExternalParam;
                var responseAuth = new ExternalServiceResponse();
                var responseValidateExternal = new ExternalServiceResponse();
                responseAuth = AuthenticateAndConnect(paramObjAsConnPoco);
                // Has the same required fields as GetAllBaselines: Folder and a non-negative
                // Depth.
                responseValidateExternal = ValidateExternalParameters<AllSmartDocsExternalParam>(
                    smartDocsExternalParam, "GetAllSmartDocs");
                if (responseAuth.Error != null)
                {
                    response.Error = responseAuth.Error;
                    response.Result = null;
                }
                else if (responseValidateExternal.Error != null)
                {
                    response.Error = responseValidateExternal.Error;
                    response.Result = null;
                }
                else
                {
                    if (String.IsNullOrWhiteSpace(smartDocsExternalParam.Folder))
                    {
                        var pathError = new ResponseError
                        {
                            Name = CONST_ARGUMENT_NULL_EXCEPTION_CODE,
                            Code = 1,
                            Message = CONST_ARGUMENT_NULL_EXCEPTION_MSG
                        };
                        ExternalLogError(MethodBase.GetCurrentMethod().Name, new ExternalServiceResponse
                        {
                            Error = pathError
                        });
                        return new ExternalServiceGetAllSmartDocs
                        {
                            Error = pathError,
                            Result = null
                        };
                    }
                    else
                    {
                        var pathCheck = ValidateFolderPath(smartDocsExternalParam.Folder);
                        if (pathCheck.Error != null)
                        {
                            var pathError = new ResponseError
                            {
                                Name = pathCheck.Error.Name,
                                Code = pathCheck.Error.Code,
                                Message = pathCheck.Error.Message
                            };
                            ExternalLogError(MethodBase.GetCurrentMethod().Name, new ExternalServiceResponse
                            {
                                Error = pathError
                            });
                            return new ExternalServiceGetAllSmartDocs
                            {
                                Error = pathError,
                                Result = null
                            };
                        }
                        if (smartDocsExternalParam.Depth < 0)
                        {
                            var depthError = new ResponseError
                            {
                                Message = CONST_BASELINE_LESS_THAN_ZERO_MSG,
                                Name = CONST_BASELINE_LESS_THAN_ZERO_CODE
                            };
                            ExternalLogError(MethodBase.GetCurrentMethod().Name, new ExternalServiceResponse
                            {
                                Error = depthError
                            });
                            return new ExternalServiceGetAllSmartDocs
                            {
                                Error = depthError,
                                Result = null
                            };
                        }
                        var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                        if (persistenceServer == null)
                        {
                            DebugLogger.LogInfo("Persistance Server is Null.");
                            var result = new ResponseError
                            {
                                Message = "Persistance Server is Null.",
                                Name = "Persistance Server is Null."
                            };
                            ExternalLogError(MethodBase.GetCurrentMethod().Name, new ExternalServiceResponse
                            {
                                Error = result
                            });
                            return new ExternalServiceGetAllSmartDocs
                            {
                                Error = result,
                                Result = null
                            };
                        }
                        else
                        {
                            ResourceRepository resourceRepository = new ResourceRepository(persistenceServer,
                                                                                            FileType.SmartDocs
                                                                                                .ToString(),
                                                                                            null,
                                                                                            null);
                            // Requests the SmartDocs items, passing IncludeDeleted through. The
                            // tree is flattened into the shared field below.
                            var scItemCollection =
                                resourceRepository.GetScItemCollection(FileType.SmartDocs.ToString(),
                                                                       true, false,
                                                                       true,
                                                                       smartDocsExternalParam.IncludeDeleted, false);
                            if (scItemCollection != null)
                            {
                                // Appends the flattened items to the shared field, as
                                // GetAllBaselines does.
                                PopulateScItemFilePathCollection(scItemCollection);
                                if (ScItemFilePathCollection.Count > 0)
                                {
                                    var filePathsWithDepths = new List<SmartDocsResponse>();
                                    var baselineDepth = smartDocsExternalParam.Depth;
                                    string lastFolderName = ReturnLastFolderName(smartDocsExternalParam.Folder);
                                    var relServerPathList = ScItemFilePathCollection.Select(x => x.RelServerPath).ToList();
                                    bool isFolderExist = true;
                                    // The root skips the existence check, as in the baseline
                                    // listing.
                                    if (smartDocsExternalParam.Folder.Length > 1)
                                    {
                                        isFolderExist = IsFolderExist(relServerPathList, smartDocsExternalParam.Folder);
                                    }
                                    if (!isFolderExist)
                                    {
                                        var result = new ResponseError
                                        {
                                            Message =
                                                $"Either Folder [{smartDocsExternalParam.Folder}] does not exist or there is no smartdocs in it",
                                            Name = "FolderNotExist"
                                        };
                                        ExternalLogError(MethodBase.GetCurrentMethod().Name, new ExternalServiceResponse
                                        {
                                            Error = result
                                        });
                                        return new ExternalServiceGetAllSmartDocs
                                        {
                                            Error = result,
                                            Result = null
                                        };
                                    }


                                    // Keeps only paths that contain ".smd" and lie under the
                                    // requested folder.
                                    ScItemFilePathCollection =
                                        ScItemFilePathCollection.Where(
                                            x =>
                                            (x.RelServerPath.Contains(CONST_SMARTDOC_EXTENSION)) &&
                                            x.RelServerPath.StartsWith(smartDocsExternalParam.Folder.TrimEnd('/') + "/")).ToList();
                                    Dictionary<ScItem, int> allResults = new Dictionary<ScItem, int>();

                                    string folder = smartDocsExternalParam.Folder;
                                    if (folder == "/")
                                    {
                                        foreach (var scItem in ScItemFilePathCollection)
                                        {
                                            int folderDepth = 0;
                                            // Same slash arithmetic as the baseline listing. For
                                            // example, "/d.smd" under "/" gives depth 0.
                                            folderDepth = scItem.RelServerPath.Count(x => x == '/') -
                                                          smartDocsExternalParam.Folder.Count(x => x == '/');
                                            allResults.Add(scItem, folderDepth);
                                        }

                                    }
                                    else
                                    {
                                        foreach (var scItem in ScItemFilePathCollection)
                                        {
                                            int folderDepth = 0;
                                            // For folder "/a", "/a/d.smd" gives 0 and "/a/b/d.smd"
                                            // gives 1.
                                            folderDepth = scItem.RelServerPath.Count(x => x == '/') -
                                                          smartDocsExternalParam.Folder.Count(x => x == '/') - 1;
                                            allResults.Add(scItem, folderDepth);
                                        }
                                    }

                                    List<ScItem> filteredResults = new List<ScItem>();
                                    foreach (KeyValuePair<ScItem, int> result in allResults)
                                    {
                                        // Inclusive depth limit, applied to smart documents the
                                        // same way as to baselines.
                                        if (result.Value <= baselineDepth)
                                        {
                                            filteredResults.Add(result.Key);
                                        }
                                    }


                                    filteredResults.ForEach(x =>
                                    {

                                        var fileDetail = new SmartDocsResponse();
                                        DateTime conversionDate = DateTime.MinValue;
                                        if (SeprateFileAndFolderPath(x.RelServerPath, true) != String.Empty)
                                        {
                                            try
                                            {

                                                fileDetail.FileId = x.FileGuid;
                                                fileDetail.IsDeleted = x.IsDeleted;
                                                fileDetail.CreatedBy = x.CreatedBy;
                                                // Documents at the root report "/" as their folder.
                                                fileDetail.Folder =
                                                    String.IsNullOrWhiteSpace(SeprateFileAndFolderPath(x.RelServerPath,
                                                                                                     false,
                                                                                                     CONST_SMARTDOC_EXTENSION))
                                                        ? "/" : SeprateFileAndFolderPath(x.RelServerPath, false,
                                                                                        CONST_SMARTDOC_EXTENSION);
                                                fileDetail.DocName =
                                                    SeprateFileAndFolderPath(x.RelServerPath, true);
                                                fileDetail.CreatedDate =
                                                    BaselineRepository.ConvertDateTimeToZuluFormat(x.CreatedDate, true);
                                                filePathsWithDepths.Add(fileDetail);
                                            }
                                            catch (Exception exception)
                                            {
                                                DebugLogger.LogWarn("SmartDoc: " + fileDetail.DocName + ", created Date: " + x.CreatedDate + " ");
                                                DebugLogger.LogError(exception);
                                            }

                                        }

                                    });
                                    // Adding Result and Error to signal Empty error to web. This is required for Web for some reason to receive an object.
                                    response.Error = null;
                                    response.Result = filePathsWithDepths;
                                }
                                else
                                {
                                    // As in the baseline listing, an empty result after filtering
                                    // gives an empty list, not this error.
                                    response.Error = new ResponseError { Message = "No SmartDoc found" };
                                    response.Result = null;

                                }
                            }
                            else
                            {
                                response.Error = new ResponseError
                                {
                                    Name = "Unable to get SmartDocs",
                                    Message = "There is an error while retrieving SmartDocs from server, See log for more details."
                                };
                                response.Result = null;
                            }
                        }



                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                response.Error = new ResponseError
                {
                    Name = "Unable to get SmartDocs",
                    Message = ex.Message
                };
                response.Result = null;
            }
            // Errors are logged through ExternalLogError, which also writes an end marker before
            // the one below.
            if (response.Error != null)
            {
                ExternalLogError(MethodBase.GetCurrentMethod().Name, new ExternalServiceResponse
                {
                    Error = new ResponseError { Code = response.Error.Code, Name = response.Error.Name, Message = response.Error.Message }
                });
            }
            DebugLogger.LogEnd("ExternalService", "GetAllSmartDocs");

            return response;

        }




        /// <summary>
        /// Deletes the smart docs.
        /// </summary>
        /// <param name="smartDocs">The smart document.</param>
        /// <returns><c>ExternalServiceResponse</c></returns>
        public ExternalServiceResponse DeleteSmartDocs([FromBody] SmartDocsExternalParam smartDocs)
        {
            // Soft-deletes one smart document by name, or every document under Folder when the
            // name is empty, through DeleteSmartDocsCore. The checks and result texts follow
            // DeleteBaseline: name check, authentication, folder format, then the root guard.
            DebugLogger.LogStart("ExternalService", "DeleteSmartDocs");
            #region Initialize Response Variables with Default Values
            var paramObjAsConnPoco = smartDocs as ConnectionExternalParam;
            var serviceResponse = new ExternalServiceResponse();
            #endregion

            #region Validating SmartDocsName

            // An empty DocName passes, and that requests the whole-folder delete.
            serviceResponse = ValidateFileName(smartDocs.DocName);
            if (serviceResponse.Error != null)
            {
                serviceResponse.Result = null;
                serviceResponse.Error = new ResponseError
                {
                    Name = serviceResponse.Error.Name,
                    Code = serviceResponse.Error.Code,
                    Message = serviceResponse.Error.Message
                };
                DebugLogger.LogError($"Code: {serviceResponse.Error.Code}, Name: {serviceResponse.Error.Name}, Message: {serviceResponse.Error.Message}");
                return serviceResponse;

            }

            #endregion
            #region AuthenticateAndConnect
            serviceResponse = AuthenticateAndConnect(paramObjAsConnPoco);


            if (serviceResponse.Error != null)
            {
                serviceResponse.Result = null;
                serviceResponse.Error = new ResponseError
                {
                    Name = serviceResponse.Error.Name,
                    Code = serviceResponse.Error.Code,
                    Message = serviceResponse.Error.Message
                };
                DebugLogger.LogError($"Code: {serviceResponse.Error.Code}, Name: {serviceResponse.Error.Name}, Message: {serviceResponse.Error.Message}");
                return serviceResponse;
            }
            #endregion

            try
            {

                #region destination/RelServerPath/Validation

                serviceResponse = ValidateFolderPath(smartDocs.Folder);
                if (serviceResponse.Error != null)
                {
                    serviceResponse.Result = null;
                    serviceResponse.Error = new ResponseError
                    {
                        Name = serviceResponse.Error.Name,
                        Code = serviceResponse.Error.Code,
                        Message = serviceResponse.Error.Message
                    };
                    DebugLogger.LogError($"Code: {serviceResponse.Error.Code}, Name: {serviceResponse.Error.Name}, Message: {serviceResponse.Error.Message}");
                    return serviceResponse;

                }
                #endregion

                // An empty DocName with folder "/" would target the whole root, so it is refused.
                if (smartDocs.Folder.Equals("/") && string.IsNullOrEmpty(smartDocs.DocName))
                {
                    return new ExternalServiceResponse
                    {
                        Result = null,
                        Error = new ResponseError
                        {
                            Name = CONST_BASELINE_ROOT_FOLDER_DELETE_CODE,
                            Message = CONST_BASELINE_ROOT_FOLDER_DELETE_MSG
                        }
                    };
                }
                // For DocName "Spec" in "/a" the job targets "/a/Spec.smd". With no name it
                // targets "/a" as a folder.
                string msg = DeleteSmartDocsCore(true, smartDocs);

                string result = string.Empty;
                // Same message rules as DeleteBaseline: an empty DocName reports on the folder,
                // and a given DocName reports by name.
                result = string.IsNullOrEmpty(smartDocs.DocName) ? (msg.Equals("ResourceSoftDeleteFailed") ? "Folder Name '" + smartDocs.Folder + "' does not exist'" : "All smartdocs(s) under the folder '" + smartDocs.Folder + "' has been deleted.") : smartDocs.DocName + " deleted successfully";
                return new ExternalServiceResponse { Result = result, Error = null };


            }
            catch (CustomWebServiceException ex)
            {
                serviceResponse.Result = null;
                serviceResponse.Error = new ResponseError
                {
                    Name = ex.ExceptionDetail.StatusDescription,
                    Code = ex.ExceptionDetail.Status,
                    Message = ex.ExceptionDetail.Details
                };
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                // Fault statuses are mapped as in DeleteBaseline: PathInvalid becomes the
                // file-not-found message with the ResourceNotFound name.
                ExceptionDetails errorResult = ex.Detail;
                string message = string.Empty;
                string name = string.Empty;
                switch (errorResult.Status)
                {
                    case (int)WAStatusCode.PathInvalid:
                        message = CONST_FILE_NOT_EXIST_MSG;
                        name = CONST_RESOURCE_NOT_FOUND_EXCEPTION_CODE;
                        break;
                    default:
                        message = errorResult.StatusDescription;
                        break;
                }
                serviceResponse.Result = null;
                serviceResponse.Error = new ResponseError
                {
                    Name = name,
                    Code = errorResult.Status,
                    Message = message
                };
            }
            catch (Exception ex)
            {
                serviceResponse.Result = null;
                serviceResponse.Error = new ResponseError
                {
                    Message = ex.Message,
                };
            }

            // Only the catch paths reach here, because the success path returned above.
            DebugLogger.LogEnd("ExternalService", "DeleteSmartDocs");
            return serviceResponse;

        }


        #endregion

        #region SmartReport

        /// <summary>
        /// Generates smart report.
        /// </summary>
        /// <param name="smartReportParam">The smart report param.</param>
        /// <returns><c>ExternalServiceResponse</c></returns>
        public ExternalServiceResponse GenerateSmartReport(SmartReportExternalParam smartReportParam)
        {
            // Renders a report from the caller's smart report parameters and returns a fileId for
            // DownloadArtifact. The project repository builds the HTML, and CommonService renders
            // it to pdf, docx or html, with an optional Word template. The fileId and file names
            // are then cached.
            DebugLogger.LogStart("ExternalService", "GenerateSmartReport");
            var paramObjAsConnPoco = smartReportParam as ConnectionExternalParam;
            var response = new ExternalServiceResponse();
            response = AuthenticateAndConnect(paramObjAsConnPoco);

            if (response.Error != null)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = response.Error.Name,
                    Code = response.Error.Code,
                    Message = response.Error.Message
                };
                DebugLogger.LogEnd("ExternalService", "GenerateSmartReport");
                return response;
            }
            // Requires ReportName, SmartPartName, WordTemplateName, CssName and OutputFormat.
            response = ValidateExternalParameters<SmartReportExternalParam>(smartReportParam, "GenerateSmartReport");
            if (response.Error != null)
            {
                response.Result = null;
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = response.Error.Name,
                    Code = response.Error.Code,
                    Message = response.Error.Message
                };
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                DebugLogger.LogEnd("ExternalService", "GenerateSmartReport");
                return response;
            }

            try
            {
                // With no persistence server, only a log line is written. The response from
                // validation is returned unchanged, with neither Result nor Error.
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    ProjectRepository projectRepo = new ProjectRepository(persistenceServer);
                    // The HTML comes back in Message, so a succeeded result with an empty Message
                    // is treated as a failure.
                    OperationResult reqeust = projectRepo.GenerateSmartReportHtmlExternalService(smartReportParam);
                    if (reqeust.OperationStatus == OperationStatusTypes.Success && !string.IsNullOrEmpty(reqeust.Message))
                    {
                        //Save the output & the mapping against Key in Redis.
                        String fileId = Guid.NewGuid().ToString();

                        CommonService commonService = new CommonService();
                        ReportGenerationParameters reportGenParam = new ReportGenerationParameters();
                        // The HTML text arrives in Message and becomes the renderer's input.
                        reportGenParam.Data = reqeust.Message;
                        // Only pdf, docx and html are mapped here. docm is accepted only by the
                        // baseline report.
                        switch (smartReportParam.OutputFormat.ToLower())
                        {
                            case "pdf":
                                reportGenParam.ReportOutputType = ReportOutputType.pdf;
                                break;
                            case "docx":
                                reportGenParam.ReportOutputType = ReportOutputType.docx;
                                break;
                            case "html":
                                reportGenParam.ReportOutputType = ReportOutputType.html;
                                break;
                        }
                        reportGenParam.ReportName = fileId;

                        if (!string.IsNullOrEmpty(smartReportParam.WordTemplateName))
                        {
                            JQX_FoldersAndFilesTreeDropDown.FoldersCollection folders = commonService.GetFoldersAndFilesByConfiguration(new string[1], SelectFilePluginConfig.Default);
                            reportGenParam.TemplateName = smartReportParam.WordTemplateName;
                            // Same template search as the baseline report: index 0 is skipped, the
                            // match is case-insensitive, and the first hit wins.
                            for (int i = 1; i < folders.Count; i++)
                            {
                                JQX_FoldersAndFilesTreeDropDown.Folder folder = folders[i];
                                if (folder.Files.Count > 0)
                                {
                                    foreach (JQX_FoldersAndFilesTreeDropDown.FileItem fileItem in folder.Files)
                                    {
                                        if (String.Compare(fileItem.Name.ToLower(), smartReportParam.WordTemplateName.ToLower()) == 0)
                                        {
                                            reportGenParam.TemplatePath = fileItem.FilePath;
                                            break;
                                        }
                                    }
                                }
                                if (!string.IsNullOrEmpty(reportGenParam.TemplatePath))
                                {
                                    break;
                                }
                            }
                        }
                        DifferenceReportOutput diffReportOutput = commonService.GenerateBaselineSmartReport(reportGenParam);
                        if (diffReportOutput != null && diffReportOutput.Success)
                        {
                            string val = string.Empty;
                            // The cached value has the same format as for the baseline report:
                            // fileId and type before '|', and ReportName and type after it.
                            val = fileId + "." + diffReportOutput.ReportOutputType.ToString() + "|" + smartReportParam.ReportName + "." + diffReportOutput.ReportOutputType.ToString();
                            OperationResult redisOperationResult = SaveKeyInRedis(fileId, val);
                            if (redisOperationResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                // Non-html outputs remove the intermediate html file, and html
                                // output keeps it for download.
                                if (smartReportParam.OutputFormat.ToLower() != "html")
                                {
                                    //Remove html file.
                                    string tempOutFilePath = Path.Combine(Path.GetTempPath(), fileId + ".html");
                                    if (File.Exists(tempOutFilePath))
                                    {
                                        File.Delete(tempOutFilePath);
                                    }
                                }
                                response.Result = fileId;
                                response.Error = null;
                            }
                            else
                            {
                                response.Result = null;
                                response.Error = new ResponseError
                                {
                                    Name = CONST_OPERATION_FAILED_EXCEPTION_CODE,
                                    Code = 10,
                                    Message = redisOperationResult.Message
                                };
                            }
                        }
                        else
                        {
                            response.Result = null;
                            response.Error = new ResponseError
                            {
                                Name = CONST_OPERATION_FAILED_EXCEPTION_CODE,
                                Code = 10,
                                Message = CONST_OPERATION_FAILED_EXCEPTION_MSG
                            };
                        }
                    }
                    else
                    {
                        // A failed or empty HTML result passes the repository's message through
                        // with Code 10.
                        response.Result = null;
                        response.Error = new ResponseError
                        {
                            Name = CONST_OPERATION_FAILED_EXCEPTION_CODE,
                            Code = 10,
                            Message = reqeust.Message
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                response.Result = null;
                response.Error = new ResponseError
                {
                    Name = ex.HResult.ToString(),
                    Code = -1,
                    Message = ex.Message
                };
            }
            if (response.Error != null)
            {
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
            }
            DebugLogger.LogEnd("ExternalService", "GenerateSmartReport");
            return response;
        }

        #endregion

        #region DownloadFile

        /// <summary>
        /// Downloads the artifact.
        /// </summary>
        /// <param name="guid">The unique.</param>
        /// <returns><c>Stream</c></returns>
        /// <exception cref="System.Exception">Thrown when the web operation context is null.</exception>
        public Stream DownloadArtifact(string guid)
        {
            // Streams a report file whose fileId came from GenerateSmartReport or
            // GenerateBaselineSmartReport. The fileId is looked up in the cache to get the stored
            // file name and the download name, and the file is opened from the temp folder. Any
            // failure sets a 404 status on the outgoing response and returns null.
            DebugLogger.LogStart("ExternalService", "DownloadArtifact");

            if (WebOperationContext.Current == null)
            {
                DebugLogger.LogError(CONST_WEB_OPERATION_CONTEXT_NULL_EXCEPTION_MSG);
                throw new Exception(CONST_WEB_OPERATION_CONTEXT_NULL_EXCEPTION_MSG);
            }

            // An empty id answers 404 with a null stream instead of throwing.
            if (string.IsNullOrEmpty(guid))
            {
                OutgoingWebResponseContext outgoingResponse = WebOperationContext.Current.OutgoingResponse;
                outgoingResponse.StatusCode = HttpStatusCode.NotFound;
                outgoingResponse.StatusDescription = CONST_ARGUMENT_EXCEPTION_MSG;
                DebugLogger.LogError(outgoingResponse.StatusDescription);
                return null;
            }

            String val = String.Empty;
            // ReadKeyInRedis adds the same prefix SaveKeyInRedis used, so the caller sends the
            // plain fileId.
            OperationResult redisOperationResult = ReadKeyInRedis(guid, out val);
            // A cache miss, an expired key or an empty value all give the same 404 text.
            if (redisOperationResult.OperationStatus == OperationStatusTypes.Success && !string.IsNullOrEmpty(val))
            {
                try
                {
                    String fileActualName = String.Empty;
                    String fileDisplayName = String.Empty;
                    // Expects exactly the "<actual>|<display>" shape written by SaveKeyInRedis
                    // callers. A value without '|' makes the [1] index throw, and the catch below
                    // turns that into a 404.
                    String[] splitTokens = val.Split('|');
                    if (splitTokens[0] != null && splitTokens[1] != null)
                    {
                        fileActualName = splitTokens[0];
                        fileDisplayName = splitTokens[1];
                    }
                    // The file is looked up in the temp folder. This matches where the html temp
                    // file is deleted in the generate methods, so the report file is expected to
                    // sit in the same folder.
                    string fileLocation = Path.Combine(Path.GetTempPath(), fileActualName);

                    // The display name from the cached value becomes the download file name.
                    WebOperationContext.Current.OutgoingResponse.ContentType = "application/octet-stream";
                    WebOperationContext.Current.OutgoingResponse.Headers.Add("content-disposition",
                                                                             "inline; filename=" +
                                                                             fileDisplayName);
                    // The open stream is handed to WCF to write out, so the file stays open until
                    // the response is sent.
                    return File.OpenRead(fileLocation);
                }
                catch (Exception ex)
                {
                    // A missing file, an unsplittable value or any other open error ends here as a
                    // 404, with the exception message as the status description.
                    OutgoingWebResponseContext outputWebResponse = WebOperationContext.Current.OutgoingResponse;
                    outputWebResponse.StatusCode = HttpStatusCode.NotFound;
                    DebugLogger.LogError(ex);
                    outputWebResponse.StatusDescription = ex.Message;
                }
            }
            else
            {
                OutgoingWebResponseContext outputWebResponse = WebOperationContext.Current.OutgoingResponse;
                outputWebResponse.StatusCode = HttpStatusCode.NotFound;
                outputWebResponse.StatusDescription = "Requested resource is not found or either deleted.";
                DebugLogger.LogError(outputWebResponse.StatusDescription);
            }
            DebugLogger.LogEnd("ExternalService", "DownloadArtifact");
            return null;
        }

        #endregion

        #region Review Management

        /// <summary>
        /// Gets the review ids.
        /// </summary>
        /// <param name="reviewMngtParam">The review MNGT param.</param>
        /// <returns>ExternalServiceReviewIds</returns>
        public ExternalServiceReviewIds GetReviewIdsInBatch(ReviewManagementExternalParam reviewMngtParam)
        {
            // Returns review ids for a batch of work items, each given with a start and end
            // revision. After authentication and a non-empty list check, it passes the list, the
            // search scope and the stored token to ReviewManagementService.ExternalGetReviewIds. A
            // Success status yields the list of ids from Tag.
            DebugLogger.LogStart("ExternalService", "GetReviewIds");

            var paramObjAsConnPoco = reviewMngtParam as ConnectionExternalParam;
            var response = new ExternalServiceReviewIds();
            var responseAuth = new ExternalServiceResponse();
            responseAuth = AuthenticateAndConnect(paramObjAsConnPoco);

            if (responseAuth.Error != null)
            {
                response.Error = responseAuth.Error;
                response.Result = null;
                return response;
            }
            var responseValidateExternal = new ExternalServiceResponse();
            // Validation may replace a null WorkItemIdWithStartEndRev with an empty list on the
            // request object itself before rejecting it.
            responseValidateExternal = ValidateExternalParameters<ReviewManagementExternalParam>(
                reviewMngtParam, "GetReviewIdsInBatch");

            if (responseValidateExternal.Error != null)
            {
                response.Error = responseValidateExternal.Error;
                response.Result = null;
                return response;
            }

            try
            {
                var workItemCollection = reviewMngtParam.WorkItemIdWithStartEndRev;

                // SearchAcrossProject is passed on as sent; its effect is decided by the review
                // service.
                bool searchAcrossProject = reviewMngtParam.SearchAcrossProject;

                // The list is never empty here, because validation rejects an empty list, but the
                // check also covers a null list.
                if (workItemCollection != null && workItemCollection.Count > 0)
                {
                    // The token saved by AuthenticateAndConnect in this request is passed to the
                    // review service.
                    string tfsToken = HttpContext.Current.Request.Headers["tokenkey"];

                    ReviewManagementService ReviewManagementService = new ReviewManagementService();

                    OperationResult operationResult =
                        ReviewManagementService.ExternalGetReviewIds(workItemCollection, searchAcrossProject, tfsToken);

                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // Tag must hold a List<int>. Any other type throws, and the catch returns
                        // it as Code -1.
                        response.Result = (List<int>)operationResult.Tag;
                    }
                    else
                    {
                        // Statuses other than Failed and Succeeded leave both Result and Error
                        // empty.
                        if (operationResult.OperationStatus == OperationStatusTypes.Failed)
                        {
                            response.Result = null;
                            response.Error = new ResponseError
                            {
                                Name = CONST_OPERATION_FAILED_EXCEPTION_CODE,
                                Code = 10,
                                Message = CONST_OPERATION_FAILED_EXCEPTION_MSG
                            };
                        }
                    }
                }
                else
                {
                    response.Result = null;
                    // GetArgumentInvalidError gives Code 8 with the generic argument message.
                    response.Error = GetArgumentInvalidError();
                }
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                DebugLogger.LogError(ex);
                ExceptionDetails errorResult = ex.Detail;
                response.Result = null;
                response.Error = GetExceptionDetailsAsResponseError(errorResult);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                response.Result = null;
                response.Error = GetExceptionAsResponseError(ex);
            }
            if (response.Error != null)
            {
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
            }
            DebugLogger.LogEnd("ExternalService", "GetReviewIds");
            return response;
        }



        /// <summary>
        /// Gets the review details.
        /// </summary>
        /// <param name="reviewMngtParam">The review MNGT param.</param>
        /// <returns>ExternalServiceReviewDetails</returns>
        public ExternalServiceReviewDetails GetReviewDetails(ReviewManagementExternalParam reviewMngtParam)
        {
            // Returns review details for the first id in ReviewIds, after authentication only;
            // ValidateExternalParameters is not called. The stored token and the search scope go
            // to ReviewManagementService.ExternalGetReviewDetails. An empty ReviewIds gives Code
            // 8.
            DebugLogger.LogStart("ExternalService", "GetReviewDetails");

            var paramObjAsConnPoco = reviewMngtParam as ConnectionExternalParam;
            var response = new ExternalServiceReviewDetails();
            var responseAuth = new ExternalServiceResponse();
            responseAuth = AuthenticateAndConnect(paramObjAsConnPoco);

            if (responseAuth.Error != null)
            {
                response.Error = responseAuth.Error;
                response.Result = null;
                return response;
            }

            try
            {
                // ReviewIds must be non-null. Only the first id is looked up, and any extra ids
                // are ignored.
                if (reviewMngtParam.ReviewIds.Length != 0)
                {
                    // The token that AuthenticateAndConnect stored in this request is passed as
                    // the service credential.
                    string tfsToken = HttpContext.Current.Request.Headers["tokenkey"];

                    ReviewManagementService ReviewManagementService = new ReviewManagementService();

                    OperationResult operationResult =
                        ReviewManagementService.ExternalGetReviewDetails(reviewMngtParam.ReviewIds[0], reviewMngtParam.SearchAcrossProject, tfsToken);

                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        response.Result = (List<ReviewRequestDetails>)operationResult.Tag;
                    }
                    else
                    {
                        if (operationResult.OperationStatus == OperationStatusTypes.Failed)
                        {
                            response.Result = null;
                            response.Error = new ResponseError
                            {
                                Name = CONST_OPERATION_FAILED_EXCEPTION_CODE,
                                Code = 10,
                                Message = CONST_OPERATION_FAILED_EXCEPTION_MSG
                            };
                        }
                    }
                }
                else
                {
                    response.Result = null;
                    response.Error = GetArgumentInvalidError();
                }
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                DebugLogger.LogError(ex);
                ExceptionDetails errorResult = ex.Detail;
                response.Result = null;
                response.Error = GetExceptionDetailsAsResponseError(errorResult);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                response.Result = null;
                response.Error = GetExceptionAsResponseError(ex);
            }

            if (response.Error != null)
            {
                DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
            }


            DebugLogger.LogEnd("ExternalService", "GetReviewDetails");
            return response;
        }

        /// <summary>
        /// Gets the review details in Batch.
        /// </summary>
        /// <param name="reviewMngtParam">The review MNGT param.</param>
        /// <returns>ExternalServiceReviewDetails</returns>
        public ExternalServiceReviewDetails GetReviewDetailsInBatch(ReviewManagementExternalParam reviewMngtParam)
        {
            // Returns review details for every id in ReviewIds. Authentication and validation both
            // run first. The service receives the ids, the search scope and ProjectUri rather than
            // the token. It reports through an OperationResult whose ExceptionObject message is
            // mapped to Code 1000 or 1001, as in GetBaselineInfo.
            DebugLogger.LogStart("ExternalService", "GetReviewDetailsInBatch");

            var paramObjAsConnPoco = reviewMngtParam as ConnectionExternalParam;
            var response = new ExternalServiceReviewDetails();

            try
            {
                var responseAuth = new ExternalServiceResponse();
                var responseValidateExternal = new ExternalServiceResponse();
                responseAuth = AuthenticateAndConnect(paramObjAsConnPoco);
                responseValidateExternal = ValidateExternalParameters<ReviewManagementExternalParam>(
                    reviewMngtParam, "GetReviewDetailsInBatch");
                // An authentication error takes priority over a validation error, and both have
                // already been computed.
                if (responseAuth.Error != null)
                {
                    response.Error = responseAuth.Error;
                    response.Result = null;
                }
                else if (responseValidateExternal.Error != null)
                {
                    response.Error = responseValidateExternal.Error;
                    response.Result = null;
                }
                else
                {

                    OperationResult reqeust = new OperationResult(OperationStatusTypes.Failed);

                    ReviewManagementService ReviewManagementService = new ReviewManagementService();

                    // The whole ReviewIds array is passed, unlike GetReviewDetails, which passes
                    // only the first id.
                    reqeust = ReviewManagementService.ExternalGetReviewDetailsInBatch(reviewMngtParam.ReviewIds, reviewMngtParam.SearchAcrossProject, reviewMngtParam.ProjectUri);

                    if (reqeust.OperationStatus == OperationStatusTypes.Success && reqeust.Tag != null)
                    {
                        response.Result = (List<ReviewRequestDetails>)(reqeust.Tag);
                    }
                    if (reqeust.ExceptionObject != null)
                    {

                        if (reqeust.ExceptionObject.Message == "Required parameters are not specified.Value cannot be null/empty.")
                        {
                            response.Error = new ResponseError
                            {
                                Name = CONST_ARGUMENT_NULL_EXCEPTION_CODE,
                                Code = 1000,
                                Message = reqeust.ExceptionObject.Message
                            };
                        }
                        else
                        {
                            response.Error = new ResponseError
                            {
                                Name = CONST_RESOURCE_NOT_FOUND_EXCEPTION_CODE,
                                Code = 1001,
                                Message = reqeust.ExceptionObject.Message
                            };
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and returned to the caller as an error.
                DebugLogger.LogError(ex);
                response.Result = null;
                response.Error = GetExceptionAsResponseError(ex);
            }
            DebugLogger.LogEnd("ExternalService", "GetReviewDetailsInBatch");
            return response;
        }

        #endregion

        /// <summary>
        /// Returns the file version of the assembly running this code, without authentication. If
        /// it cannot be read, Error holds only the exception message.
        /// </summary>
        public ExternalServiceResponse GetApiVersion()
        {
            DebugLogger.LogStart("ExternalService", "GetApiVersion");
            string retVal = string.Empty;
            string errMsg = string.Empty;
            ExternalServiceResponse response = new ExternalServiceResponse();
            try
            {                
                Assembly executableAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                // FileVersionInfo reads the version resource of the assembly file at the location
                // it was loaded from.
                System.Diagnostics.FileVersionInfo fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(executableAssembly.Location);
                // Reports the file version of this service assembly, not the assembly version.
                retVal = fvi.FileVersion;              
                response.Result = retVal;
            }
            catch (Exception ex)
            {
                errMsg = ex != null ? ex.Message : CONST_OPERATION_FAILED_EXCEPTION_MSG;
                response.Error = new ResponseError { Message = errMsg };
                response.Result = null;
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ExternalService", "GetApiVersion");
            return response;
        }



        #region Private Methods        

        /// <summary>
        /// Used to put the key & value in Redis.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns><c>OperationResult</c></returns>
        private OperationResult SaveKeyInRedis(String key, String value)
        {
            // Caches a report mapping under the prefixed key and reports the outcome as an
            // OperationResult. A success result carries a message naming the key and the value. An
            // exception gives a Failed result that holds the exception.
            DebugLogger.LogStart("ExternalService", "SaveKeyInRedis");
            // Stays null when SaveInCache returns false. Only a success result or a thrown
            // exception produces an OperationResult.
            OperationResult operationResult = null;
            // Every key is stored with the "api-" prefix, and ReadKeyInRedis adds the same prefix.
            // Changing it on one side only makes every stored report unreachable.
            string apiKey = mAPIKeyPrefix + key;
            try
            {
                // The value is JSON-serialized before caching, so ReadKeyInRedis has to
                // deserialize it back to a string. The entry expires after 24 hours, and after
                // that DownloadArtifact answers 404 for this id.
                var result = RedisHelper.SaveInCache(apiKey, JsonConvert.SerializeObject(value), TimeSpan.FromHours(24));
                if (result)
                {
                    string message = String.Format("key Value: {0} ; key Data: {1} is saved in redis.", apiKey, value);
                    operationResult = new OperationResult(OperationStatusTypes.Success, message);
                }
            }
            catch (Exception ex)
            {
                // The failure text names the key, which is the report fileId here.
                string errormessage = String.Format("Unable to write key into redis for User: {0}", key);
                operationResult = new OperationResult(OperationStatusTypes.Failed, errormessage, ex);
                DebugLogger.LogError(ex.Message);
            }
            DebugLogger.LogEnd("ExternalService", "SaveKeyInRedis");
            return operationResult;
        }

        /// <summary>
        /// Reads a cached report mapping back, the reverse of SaveKeyInRedis. When the entry exists
        /// and is not empty, it returns Success with the value in both Message and the out
        /// parameter. Every other case returns Failed.
        /// </summary>
        private OperationResult ReadKeyInRedis(String key, out String value)
        {
            DebugLogger.LogStart("ExternalService", "ReadKeyInRedis");
            String message = "Unable to read key from redis.";
            // This default Failed result is returned when the key does not exist.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed, message);
            value = string.Empty;
            string apiKey = mAPIKeyPrefix + key;
            // A missing key keeps the initial Failed result and leaves value empty.
            if (RedisHelper.KeyExist(apiKey))
            {
                try
                {
                    // The cached text is JSON, so it is parsed back into the plain string that
                    // SaveKeyInRedis serialized.
                    string val = JsonConvert.DeserializeObject<string>(RedisHelper.LoadFromCache(apiKey));
                    if (string.IsNullOrEmpty(val))
                    {
                        operationResult = new OperationResult(OperationStatusTypes.Failed) { Message = message };
                    }
                    else
                    {
                        operationResult = new OperationResult(OperationStatusTypes.Success) { Message = val };
                    }
                    // value is set even when empty, so callers must check the status as well as
                    // the string.
                    value = val;
                }
                catch (Exception ex)
                {
                    // A load or parse error gives Failed with the exception message, and value
                    // stays empty.
                    operationResult = new OperationResult(OperationStatusTypes.Failed, ex.Message);
                    DebugLogger.LogError(ex.Message);
                }
            }
            DebugLogger.LogEnd("ExternalService", "ReadKeyInRedis");
            return operationResult;

        }

        #region Error Helpers


        /// <summary>
        /// Code 8 error used when a required list turns out to be empty after the earlier checks.
        /// </summary>
        private ResponseError GetArgumentInvalidError()
        {
            ResponseError error = new ResponseError
            {
                Name = CONST_ARGUMENT_EXCEPTION_CODE,
                Code = 8,
                Message = CONST_ARGUMENT_EXCEPTION_MSG
            };

            return error;
        }

        /// <summary>
        /// Code -1 error with the HResult as text in Name, the same shape the inline catch blocks
        /// build.
        /// </summary>
        private ResponseError GetExceptionAsResponseError(Exception ex)
        {
            ResponseError error = new ResponseError
            {
                Name = ex.HResult.ToString(),
                Code = -1,
                Message = ex.Message
            };

            return error;
        }

        /// <summary>
        /// Copies a fault's status, description and details into Code, Name and Message.
        /// </summary>
        private ResponseError GetExceptionDetailsAsResponseError(ExceptionDetails exceptionDetails)
        {
            ResponseError error = new ResponseError
            {
                Name = exceptionDetails.StatusDescription,
                Code = exceptionDetails.Status,
                Message = exceptionDetails.Details
            };

            return error;
        }

        #endregion

        /// <summary>
        /// Builds a delete job for one baseline or a whole folder, hands it to
        /// ResourceService.Delete as JSON, and returns the service's message string.
        /// </summary>
        private string DeleteBaseLineCore(bool softDelete, BAL.BaselineExternalParam data)
        {

            ResourceService resourceService = new ResourceService();
            // For label "Req1" in folder "/a", Name is "/Req1.baseline" and RelServerPath is
            // "/a/Req1.baseline". An empty label leaves Name empty and turns this into a
            // whole-folder delete.
            var name = string.IsNullOrEmpty(data.BaselineLabel) ? "" : "/" + data.BaselineLabel + CONST_BASELINE_EXTENSION;
            // For an empty label in "/a", Name is empty, RelServerPath is "/a" and IsFolder is
            // true.
            var deleteJobData = new DeleteJobData()
            {
                Type = "Baselining",
                Name = name,
                RelServerPath = data.Folder + name,
                isDeleteWI = false,
                IsFolder = string.IsNullOrEmpty(data.BaselineLabel) ? true : false,
                WithWorkItemId = false
            };

            string message = Newtonsoft.Json.JsonConvert.SerializeObject(deleteJobData);
            // The delete job travels as JSON. The returned string is compared with
            // "ResourceSoftDeleteFailed" by the caller to build the user message.
            return resourceService.Delete(softDelete, message.ToString());

        }

        /// <summary>
        /// The SmartDocs counterpart of DeleteBaseLineCore: the same job shape with type
        /// "SmartDocs" and the ".smd" extension.
        /// </summary>
        private string DeleteSmartDocsCore(bool softDelete, SmartDocsExternalParam data)
        {
            DebugLogger.LogStart("ExternalService", "DeleteSmartDocsCore");
            ResourceService resourceService = new ResourceService();
            // For DocName "Spec" in "/a", Name is "/Spec.smd" and RelServerPath is "/a/Spec.smd".
            // An empty name means the whole folder.
            var name = string.IsNullOrEmpty(data.DocName) ? "" : "/" + data.DocName + CONST_SMARTDOC_EXTENSION;
            var deleteJobData = new DeleteJobData()
            {
                Type = "SmartDocs",
                Name = name,
                RelServerPath = data.Folder + name,
                isDeleteWI = false,
                IsFolder = string.IsNullOrEmpty(data.DocName) ? true : false,
                WithWorkItemId = false
            };

            string message = Newtonsoft.Json.JsonConvert.SerializeObject(deleteJobData);
            DebugLogger.LogEnd("ExternalService", "DeleteSmartDocsCore");
            return resourceService.Delete(softDelete, message.ToString());

        }

        /// <summary>
        /// With isStart set, writes the start marker. Otherwise it logs the error of a non-null
        /// response and then writes the end marker. Any logging failure is swallowed and written at
        /// debug level.
        /// </summary>
        private void ExternalLogError(string methodName, ExternalServiceResponse response, bool isStart = false)
        {
            try
            {
                if (isStart)
                {
                    DebugLogger.LogStart("ExternalService", methodName);
                }
                else
                {
                    if (response != null)
                    {
                        // Callers pass a response here only when it carries an error. An exception
                        // from an empty Error is caught and logged at debug level.
                        DebugLogger.LogError($"Code: {response.Error.Code}, Name: {response.Error.Name}, Message: {response.Error.Message}");
                    }
                    DebugLogger.LogEnd("ExternalService", methodName);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }
        }

        /// <summary>
        /// Flattens each top-level item, together with all of its nested children, into
        /// ScItemFilePathCollection. An empty collection adds nothing.
        /// </summary>
        private void PopulateScItemFilePathCollection(ScItemCollection items)
        {
            if (items.Any())
            {
                // Each top-level item is walked in turn, so items are appended in repository
                // order.
                items.ForEach(i =>
                {
                    GetNestedScItem(i);
                });
            }
        }

        /// <summary>
        /// An item that reports children but is not a folder is added without its children being
        /// walked.
        /// </summary>
        private void GetNestedScItem(ScItem item)
        {
            // Items without children are added as they are. Folder items with children recurse
            // into ScFolderItem.Children.
            if (item.hasChildren)
            {
                if (item.IsFolder)
                {
                    ((ScFolderItem)item).Children.ForEach(x =>
                    {
                        GetNestedScItem(x);
                    });
                }
                // A folder is added after its children have been walked (post-order), so folders
                // and files both end up in the flat list.
                ScItemFilePathCollection.Add(item);
            }
            else
            {
                ScItemFilePathCollection.Add(item);
            }
        }

        private string ReturnLastFolderName(string folderName)
        {
            // Returns '/' plus the last segment. For example, "/a/b" gives "/b", and "/" gives "/"
            // because the last segment is empty.
            var extractStringfirst = folderName.Split('/').LastOrDefault();
            return "/" + extractStringfirst;
        }

        /// <summary>
        /// Reports whether any listed path has folderName as its immediate parent folder. An empty
        /// list returns false.
        /// </summary>
        private bool IsFolderExist(List<string> paths, string folderName)
        {
            foreach (var item in paths)
            {
                int lastIndex = item.LastIndexOf("/");
                // lastIndex 0 means the item sits directly in the root. Those items never match,
                // so a folder only counts as existing when something lies strictly inside it.
                if (lastIndex > 0)
                {
                    string orgFolder = item.Substring(0, lastIndex);
                    // Exact, case-sensitive comparison of the parent path. Folder "/a" matches
                    // "/a/x.baseline" but not "/a/b/x.baseline".
                    if (orgFolder.Equals(folderName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Splits a stored path into its file label or its parent folder. With isFile set, it
        /// returns the file name without its extension; otherwise it rejoins every segment except
        /// the last. Errors are logged and give an empty string, which callers treat as having no
        /// file name.
        /// </summary>
        private string SeprateFileAndFolderPath(string path, bool isFile, string fileType = null)
        {
            var val = string.Empty;
            try
            {
                var pathList = path.Split('/').ToList();
                if (isFile)
                {
                    val = GetFileNameWithoutExtension(path);
                }
                else
                {
                    // For example, "/a/b/R1.baseline" splits into "", "a", "b" and "R1.baseline",
                    // and the first three rejoin as "/a/b". "/R1.baseline" rejoins only "" and
                    // gives the empty string.
                    string folderPath = string.Join("/", pathList.Take(pathList.Count() - 1));
                    // When the parent part still contains the extension, the folder is reported as
                    // "/". An empty parent (a root item) becomes "/" at the caller.
                    val = folderPath.Contains(fileType) ? "/" : folderPath;

                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);

            }
            return val;
        }


        // This function is to get SourceBaseline WIs & revisions (If any passed as an argument)
        private Dictionary<int, int> getSourceBaselineWis(BAL.Baseline baseline, List<int> selectedWis)
        {
            DebugLogger.LogStart("ExternalService", "getSourceBaselineWis");
            var WIIDRID = new Dictionary<int, int>();
            // With no selection, every baseline item is taken, and a repeated id keeps the last
            // revision seen.
            if (selectedWis == null || selectedWis.Count == 0)
            {
                foreach (var item in baseline.WorkItemInfos)
                {
                    WIIDRID[item.WorkItemId] = item.RevisionNumber;
                }
            }
            else
            {
                foreach (var wi in selectedWis)
                {
                    // If the baseline holds the same id more than once, the first entry's revision
                    // is used here.
                    var matchResult = baseline.WorkItemInfos.FirstOrDefault(info => info.WorkItemId == wi);
                    // Ids not in the baseline are dropped silently. CopyBaseline detects that by
                    // comparing counts.
                    if (matchResult != null)
                    {
                        WIIDRID[matchResult.WorkItemId] = matchResult.RevisionNumber;
                    }
                }
            }
            DebugLogger.LogEnd("ExternalService", "getSourceBaselineWis");
            return WIIDRID;
        }

        /// <summary>
        /// Returns the last path segment without its final extension, or an empty string if that
        /// fails.
        /// </summary>
        private string GetFileNameWithoutExtension(string filename)
        {
            string fileName = string.Empty;
            try
            {
                // Path.GetFileName takes the text after the last directory separator, so
                // "/a/R1.baseline" gives "R1.baseline".
                fileName = Path.GetFileName(filename);
                int lastDotIndex = fileName.LastIndexOf(".");
                // Strips the text after the last dot. For example, "Req1.baseline" gives "Req1"
                // and "a.b.smd" gives "a.b". A name with no dot is returned whole.
                fileName = fileName.Substring(0, lastDotIndex > -1 ? lastDotIndex : fileName.Count());
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                fileName = string.Empty;
            }
            return fileName;
        }

        #endregion
    }
}
