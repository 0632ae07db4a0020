/*
 * Converts failures from backend service calls into user-facing text through four ReportException
 * overloads that share no state. The main overload branches on the exception type. For a
 * WebException it reads the response body once and deserializes an ExceptionDetails from JSON or
 * XML to get a numeric status and details. It then applies a series of status checks, after which
 * transport failures, a few statuses and an HTTP 404 can override the result. The overload without
 * a flag calls it with false. The other two map an ExceptionDetails object or a bare WAStatusCode
 * through their own first-match chains, so one status can yield different text depending on the
 * entry point.
 */
using torneTo.Web.Common;
using System;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Web;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// Turns exceptions and service status codes into user-facing messages; every overload returns
    /// an empty string when nothing matches and no message was set.
    /// </summary>
    public class ExceptionHelper
    {
        #region Public Methods

        /// <summary>
        /// isExceptionHandeled is both input and output: a true value lets a CustomException status
        /// use the service details, and the flag is reset to false there; a 404 response sets it to
        /// true.
        /// </summary>
        public static string ReportException(Exception ex, ref bool isExceptionHandeled)
        {
            // The Start and End debug lines bracket the whole mapping, so a Start without a
            // matching End in the log means something inside this method threw before returning.
            DebugLogger.LogDebug("ExceptionHelper.CreateExceptionMessage(): Start");

            //Log exception in log file
            DebugLogger.LogError(ex);

            // Every path below assigns this, but some assignments can still leave it empty, for
            // example service details or an exception message that is itself empty.
            string exceptionMessage = string.Empty;
            // Filled only from a deserialized response body and read only by the
            // CustomEmptyMessage and CustomException branches; for every non-WebException, and for
            // a WebException without a readable body, it stays empty.
            string exceptionDetails = string.Empty;

            // The type tests form an else-if chain, so exactly one branch runs per exception. A
            // null ex matches none of them and cannot produce a message, so callers must pass an
            // exception.
            if (ex is WebException)
            {
                // The as cast cannot give null here because the is test above has already matched
                // the same object.
                WebException wex = ex as WebException;
                // Stays -1 when there is no response body or it is neither JSON nor an
                // ExceptionDetails XML payload, so none of the status checks below match.
                int status = -1;

                // When no response arrived, the body is skipped, status stays -1 and the message
                // stays empty until the transport checks further down fill it in.
                if (wex.Response != null)
                {
                    // The response stream is read once here; reading it again later would yield
                    // nothing.
                    using (Stream stream = wex.Response.GetResponseStream())
                    {
                        // Disposing the reader also disposes the response stream it wraps; the
                        // outer using disposes it explicitly in any case.
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            // The whole body is read into one string before its format is known,
                            // because both deserialization paths below take a string rather than a
                            // stream.
                            string response = sr.ReadToEnd();

                            // ContentType is checked before the body, so a JSON body is never
                            // parsed as XML even if it names ExceptionDetails.
                            if (wex.Response.ContentType.Contains("application/json"))
                            {
                                // The deserialized Status drives every status comparison below,
                                // and Details feeds only the CustomEmptyMessage and
                                // CustomException branches.
                                ExceptionDetails deserialized = CommonUtility.Deserialize<ExceptionDetails>(response);
                                status = deserialized.Status;
                                exceptionDetails = deserialized.Details;

                                // Logged with a fixed prefix so the service-side details can be
                                // told apart in the log from the client exception logged at the
                                // start.
                                DebugLogger.LogError("WA Exception Details: " + deserialized.Details);
                            }
                            else if (response.Contains(typeof(ExceptionDetails).Name))
                            {
                                // A non-JSON body is treated as XML only when it contains the text
                                // of the type name; any other body, for example an HTML error
                                // page, leaves status at -1 and the message at wex.Message.
                                ExceptionDetails deserialized = CommonUtility.XmlDeserializeFromString<ExceptionDetails>(response);
                                status = deserialized.Status;
                                exceptionDetails = deserialized.Details;

                                //Log exception in log file
                                DebugLogger.LogError("WA Exception Details: " + deserialized.Details);
                            }
                        }
                    }

                    // Default message when a response exists; the status checks below may
                    // overwrite it.
                    exceptionMessage = wex.Message;
                }

                #region To get specific message of Internal WA exception

                #region TFS Exception

                // These checks are independent ifs rather than else-ifs, so when several could
                // match, the last matching one wins.
                if (status == (int)WAStatusCode.ServiceCallFailed)
                {
                    // Each matching status overwrites the default wex.Message. A status that none
                    // of these checks names keeps that default unless a later branch replaces it.
                    exceptionMessage = "Either TFS server URL is invalid or TFS server is not accessible on deployed service.";
                }

                if (status == (int)WAStatusCode.InvalidCredentials)
                {
                    exceptionMessage = "Either server url or user credentials are incorrect.";
                }

                if (status == (int)WAStatusCode.InvalidCheckinComment)
                {
                    exceptionMessage = "Unable to checkin file.";
                }

                // The offline-request status below opens with this same sentence and then adds its
                // specific cause.
                if (status == (int)WAStatusCode.LicenseApplyFailed)
                {
                    exceptionMessage = "Unable to Apply license file.";
                }

                if (status == (int)WAStatusCode.NoFeatureFound)
                {
                    exceptionMessage = "No feature has been found.";
                }

                if (status == (int)WAStatusCode.InvalidCommunicationObject)
                {
                    exceptionMessage = "Provided offline response file is incorrect.";
                }

                // Starts with the same text as LicenseApplyFailed and then names the missing
                // offline activation request as the cause.
                if (status == (int)WAStatusCode.LicenseApplyOfflineRequestNotFound)
                {
                    exceptionMessage = "Unable to Apply license file.No request for offline activation from user/machine has been found.";
                }

                // Unlike CustomException further down, this status ignores isExceptionHandeled and
                // has no fallback to ex.Message, so empty details yield an empty message.
                if (status == (int)WAStatusCode.CustomEmptyMessage)
                {
                    // The service-supplied details become the message as-is, and may be empty.
                    exceptionMessage = exceptionDetails;
                }

                if (status == (int)WAStatusCode.DirectoryDuplicate)
                {
                    // The {0} placeholder is left unformatted here; the caller must fill in the
                    // name.
                    exceptionMessage = "Folder \"{0}\" already exist.";
                }

                // Like the other folder and file statuses, the result keeps its {0} and must go
                // through string.Format by the caller; this method never receives the name that
                // would fill it.
                if (status == (int)WAStatusCode.DirectoryCreateFailed)
                {
                    exceptionMessage = "Failed to create \"{0}\" folder";
                }

                if (status == (int)WAStatusCode.FileDuplicate)
                {
                    exceptionMessage = "\"{0}\" file already exist.";
                }

                if (status == (int)WAStatusCode.FileCreateFailed)
                {
                    exceptionMessage = "Failed to create \"{0}\" file";
                }

                if (status == (int)WAStatusCode.CollectionOffline)
                {
                    exceptionMessage = "The specified team collection is stopped due to some reason.";
                }

                if (status == (int)WAStatusCode.CollectionNotFoundOnServer)
                {
                    exceptionMessage = "The specified collection is not found on the Team Foundation Server.";
                }

                if (status == (int)WAStatusCode.RootContainerNotFound)
                {
                    exceptionMessage = "Unable to get source control root folder information.";
                }

                if (status == (int)WAStatusCode.RootFolderNotFound)
                {
                    exceptionMessage = "Unable to get application root folder information.";
                }

                if (status == (int)WAStatusCode.ConnectionInfoNotFound)
                {
                    exceptionMessage = "Unable to get project connection information.";
                }

                // The ExceptionDetails overload maps the same CredentialNotFound member to
                // different text, "Server credentials missing."
                if (status == (int)WAStatusCode.CredentialNotFound)
                {
                    exceptionMessage = "The user credentials are missing.";
                }

                if (status == (int)WAStatusCode.ProjectNotFound)
                {
                    exceptionMessage = "Project information could not be found.";
                }

                if (status == (int)WAStatusCode.SavingNewAccessTokenFailed)
                {
                    exceptionMessage = "Failed to update access token.";
                }

                if (status == (int)WAStatusCode.UnableToSaveWorkitemMandatoryFieldBlank)
                {
                    exceptionMessage = "A file cannot be created because it's mapped work item type contains some mandatory field(s).";
                }

                if (status == (int)WAStatusCode.TITInternalException)
                {
                    exceptionMessage = "A work item cannot be created due to invalid field value";
                }

                if (status == (int)WAStatusCode.TITNoContributerPermission)
                {
                    exceptionMessage = "TF237111: The current user does not have permissions to save work items under the specified area path";
                }

                if (status == (int)WAStatusCode.GittargetRepoNotFound)
                {
                    // Requires a live HttpContext, so this branch cannot run outside a request.
                    Uri uri = HttpContext.Current.Request.Url;
                    string url = uri.OriginalString.Replace(uri.AbsolutePath, string.Empty);

                    url = string.Format("{0}/User/ShowGitRepoCreationHelp", url);
                    // The URL is encoded because it is placed into text the page shows, and in the
                    // online case also into an href attribute.
                    url = HttpUtility.HtmlEncode(url);

                    // Only the online configuration gets a clickable anchor; otherwise the URL is
                    // shown as plain text.
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Vso))
                    {
                        // The same encoded URL fills both {0} slots, once as the link target and
                        // once as the visible link text.
                        exceptionMessage = string.Format(@"Default repo 'MR4TFS' not found in current project. Click here to see how to create a custom repo: <a target='_blank' href='{0}'>{0}</a>", url);
                    }
                    else
                    {
                        exceptionMessage = string.Format(@"Default repo 'MR4TFS' not found in current project. Click here to see how to create a custom repo: {0}", url);
                    }
                }

                #endregion

                //Case - Unauthorized access
                if (wex.InnerException is UnauthorizedAccessException)
                {
                    // From here on the branches form an else-if chain that runs after the status
                    // mapping above and overrides it in the order listed, starting with transport
                    // failures and unauthorized access.
                    exceptionMessage = wex.InnerException.Message;
                }
                else if (wex.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    // wex.Source fills the server-name slot in this message and the next two, so
                    // their wording depends on whatever Source holds for the failing call.
                    exceptionMessage = string.Format("Failed to locate {0} server.", wex.Source);
                }
                else if (wex.Status == WebExceptionStatus.ConnectFailure)
                {
                    exceptionMessage = string.Format("Failed to connect to {0} server.", wex.Source);
                }
                else if (wex.Status == WebExceptionStatus.Timeout)
                {
                    // Uses the same wording as the TimeoutException branch further down, so both
                    // timeout paths produce matching text.
                    exceptionMessage = string.Format("{0} Connection Time out", wex.Source);
                }
                else if (status == (int)WAStatusCode.CustomException)
                {
                    // The details are used only when the caller passed true, and the flag is
                    // cleared so the caller knows the message was consumed.
                    if (isExceptionHandeled)
                    {
                        isExceptionHandeled = false;
                        // ex and wex are the same object here, so the fallback is the
                        // WebException's own message when the service sent no details.
                        exceptionMessage = string.IsNullOrEmpty(exceptionDetails) ? ex.Message : exceptionDetails;
                    }
                }
                else if (status == (int)WAStatusCode.BadRequest)
                {
                    // BadRequest is compared with the status deserialized from the body, not with
                    // the HTTP status code. It is reached only when no transport condition above
                    // matched.
                    exceptionMessage = "Required parameters are missing or invalid.";
                }
                else if (wex.Response != null)
                {
                    // Case - Service Not Found
                    if (((HttpWebResponse)wex.Response).StatusCode == HttpStatusCode.NotFound)
                    {
                        // Only a 404 changes anything here; any other HTTP status keeps whatever
                        // the status mapping or wex.Message already set.
                        exceptionMessage = string.Format("{0} has been removed or renamed on server.", wex.Source);

                        // This is the only place the method raises the flag; it is lowered only in
                        // the CustomException branch and in the unknown-type branch.
                        isExceptionHandeled = true;
                    }
                }
                else
                {
                    // Reached only when there was no response at all and no transport status
                    // matched.
                    exceptionMessage = "Connection Error: " + wex.Message;
                }

                #endregion
            }
            else if (ex is TimeoutException)
            {
                // TimeoutException and CommunicationException are unrelated types, so the order of
                // these two tests does not change which branch a given exception takes.
                exceptionMessage = string.Format("{0} Connection Time out", ex.Source);
            }
            else if (ex is CommunicationException)
            {
                // Matches CommunicationException and every subclass, so all of them share this one
                // sentence, and their own message survives only in the log written at the start.
                exceptionMessage = "There is some communication error has occured.";
            }

            else if (ex is HttpRequestValidationException)
            {
                // A fixed sentence is used instead of ex.Message, so none of the exception's own
                // text reaches the page.
                exceptionMessage = "Some potentially dangerous values are entered.";
            }
            else
            {
                // Unknown exception types always leave the flag false and show the raw exception
                // message.
                if (isExceptionHandeled)
                {
                    isExceptionHandeled = false;
                }

                exceptionMessage = ex.Message;
            }

            DebugLogger.LogDebug("ExceptionHelper.CreateExceptionMessage(): End");

            return exceptionMessage;
        }

        /// <summary>
        /// Convenience overload for callers that do not use the handled flag.
        /// </summary>
        public static string ReportException(Exception ex)
        {
            // Starting from false means a CustomException status keeps wex.Message instead of the
            // service details. The caller also never sees the flag that a 404 sets.
            bool isExceptionHandeled = false;
            return ReportException(ex, ref isExceptionHandeled);
        }

        /// <summary>
        /// Maps a status already deserialized from the service; returns an empty string for null
        /// input and otherwise falls back to the raw details.
        /// </summary>
        public static string ReportException(ExceptionDetails exceptionDetails)
        {
            DebugLogger.LogDebug("ExceptionHelper.ReportException(): Start");

            // Stays empty only for null input. For non-null input every branch assigns, so the
            // result is a mapped sentence or, in the final fallback, whatever Details holds.
            string exceptionMessage = string.Empty;

            if (exceptionDetails != null)
            {
                ////Log exception in log file
                DebugLogger.LogError(exceptionDetails.Details);

                // The integer is cast without validation, so unknown values reach the numeric
                // comparisons and finally the details fallback.
                WAStatusCode statusCode = (WAStatusCode)exceptionDetails.Status;

                // The chain is first-match, mixing named enum members with raw integer values; if
                // two checks ever share a value, the one listed first wins.
                if (statusCode == WAStatusCode.RequestMailSendingFailed)
                {
                    exceptionMessage = "Unable to send an email";
                }
                else if (statusCode == WAStatusCode.InvalidFeedbackContext)
                {
                    exceptionMessage = "Feedback is not properly configured or there is no user exist in Application group";
                }
                else if (statusCode == WAStatusCode.ServerItemNotFound)
                {
                    exceptionMessage = "Item not found unable to checkout file.";
                }
                else if (statusCode == WAStatusCode.CustomException)
                {
                    // CustomException here always prefixes the details, unlike the WebException
                    // path, which uses the raw details.
                    exceptionMessage = "Error Occured: " + exceptionDetails.Details;
                }
                else if (statusCode == WAStatusCode.AddParentLinkAlreadyExists)
                {
                    exceptionMessage = "Work item already has a parent link";
                }
                else if (statusCode == WAStatusCode.CircularlLinkingNotAllowed)
                {
                    exceptionMessage = "Adding a Parent link/Child link to work item would result in a circular relationship";
                }
                else if (statusCode == WAStatusCode.LinkAlreadyExists)
                {
                    exceptionMessage = "Link already exist";
                }
                else if (statusCode == WAStatusCode.SameWorkItemLink)
                {
                    exceptionMessage = "You cannot link a work item to itself";
                }
                else if (statusCode == WAStatusCode.LinkTypeNotFound)
                {
                    exceptionMessage = "Link type not found";
                }
                else if (statusCode == WAStatusCode.InvalidCredential)
                {
                    // Gives the same sentence as the InvalidCredentials mapping in the
                    // WebException overload, although it checks the InvalidCredential member.
                    exceptionMessage = "Either server url or user credentials are incorrect.";
                }
                else if (statusCode == WAStatusCode.DuplicateLink)
                {
                    exceptionMessage = "Work item already has a duplicate link";
                }
                else if (statusCode == WAStatusCode.ReviewRequestCreationFailed)
                {
                    // Gives the same text as ReviewRequestNotCreated below; the two statuses can
                    // be told apart only through the Details logged above.
                    exceptionMessage = "Unable to create review request.";
                }
                else if (statusCode == WAStatusCode.ReviewLinkCreationFailed)
                {
                    exceptionMessage = "Unable to create link(s).";
                }
                else if (statusCode == WAStatusCode.ReviewRequestNotCreated)
                {
                    exceptionMessage = "Unable to create review request.";
                }
                else if (statusCode == WAStatusCode.LimitExceeded)
                {
                    exceptionMessage = "Limit Exceeded: Either drop a few reviewers or reduce work item(s).";
                }
                else if (statusCode == WAStatusCode.GetReviewCreatedByMeRecordFailed)
                {
                    exceptionMessage = "Unable to show Review at 'My Reviews'.";
                }
                else if (statusCode == WAStatusCode.GetReviewAssignedToRecordFailed)
                {
                    exceptionMessage = "Unable to show Review at 'Assisgn To'.";
                }
                else if (statusCode == WAStatusCode.FailToAddResponse)
                {
                    exceptionMessage = "Failed to send Review Response.";
                }
                else if (statusCode == WAStatusCode.ResponseAlreadyExist)
                {
                    exceptionMessage = "Response against this Item already exists.";
                }
                else if (statusCode == WAStatusCode.ReviewResponseStatesLoadFailed)
                {
                    exceptionMessage = "Unable to find Review Response state.";
                }
                else if (statusCode == WAStatusCode.ReviewResponsesLoadFailed)
                {
                    exceptionMessage = "Unable to load Review Response(s).";
                }
                else if (statusCode == WAStatusCode.FailToAddAllResponse)
                {
                    exceptionMessage = "Failed to send All Responses against this Review.";
                }
                else if (statusCode == WAStatusCode.FailToAddSomeResponse)
                {
                    exceptionMessage = "Few Responses are failed to send against this Review.";
                }
                else if (statusCode == WAStatusCode.AllResponseAlreadyExist)
                {
                    exceptionMessage = "All Responses have been added against this Review.";
                }
                else if (statusCode == WAStatusCode.ReviewMetaDataIdLostBecauseOfInvalidInformationOfLinks)
                {
                    exceptionMessage = "Review meta data is invalid.";
                }
                else if (statusCode == WAStatusCode.FailToUpdateReviewMetaData)
                {
                    exceptionMessage = "Failed to update review meta data.";
                }
                else if (statusCode == WAStatusCode.ReviewRequestWorkItemNotFound)
                {
                    exceptionMessage = "Failed to get request work item.";
                }
                else if (statusCode == WAStatusCode.InvalidGetLinkGovernanceTypes)
                {
                    exceptionMessage = "Invalid query parameters.";
                }
                else if (statusCode == WAStatusCode.GetLinkGovernanceTypes)
                {
                    exceptionMessage = "Unable to load the work item(s) properly.";
                }
                else if (statusCode == WAStatusCode.RenameException)
                {
                    exceptionMessage = "New name already exist.";
                }
                else if (statusCode == WAStatusCode.ReviewDoesNotAssignToUser)
                {
                    exceptionMessage = "Review does not assign to connected user.";
                }
                else if (statusCode == WAStatusCode.ReviewAlreadyHasSameState)
                {
                    exceptionMessage = "Review has already same state.";
                }
                else if (statusCode == WAStatusCode.FailToSendResponseMailNotification)
                {
                    // Matches the text the WAStatusCode overload returns for the same member, so
                    // both entry points show one sentence.
                    exceptionMessage = "Failed to send an email notification to all assigned reviewers and approvers";
                }
                else if (statusCode == WAStatusCode.CancelReviewException)
                {
                    exceptionMessage = "Unable to perform cancel review due to some exception, please try again later";
                }
                else if (statusCode == WAStatusCode.ReviewCancellation)
                {
                    exceptionMessage = "Selected review has been cancelled, click ok to continue.";
                }
                else if (statusCode == WAStatusCode.RenameFlagException)
                {
                    exceptionMessage = "Cannot rename because you have unsaved changes.";
                }
                else if (statusCode == WAStatusCode.DcRenameAlert)
                {
                    exceptionMessage = "Cannot rename because file checked out by other.";
                }
                else if (statusCode == WAStatusCode.DeleteFlagException)
                {
                    exceptionMessage = "Cannot delete because you have unsaved changes.";
                }
                else if (statusCode == WAStatusCode.DcDeleteAlert)
                {
                    exceptionMessage = "Cannot delete because file checked out by other.";
                }
                else if (statusCode == WAStatusCode.FolderCapicityAlert)
                {
                    exceptionMessage = "Cannot Rename the folders. files are checked out.";
                }
                else if (statusCode == WAStatusCode.FolderCapicityAlert2)
                {
                    exceptionMessage = "Cannot delete the folder. files are checked out.";
                }
                else if ((int)statusCode == 133)
                {
                    // From here on many statuses are matched by integer value instead of a named
                    // member. Casting the enum back to int compares the raw number the service
                    // sent, so any integer can match.
                    exceptionMessage = "work item(s) not found.";
                }
                else if ((int)statusCode == 132)
                {
                    exceptionMessage = "Report generation failed.";
                }

                else if ((int)statusCode == 141)
                {
                    // The move group (140 to 144) follows the same pattern as the rename and
                    // delete messages above: unsaved changes, a file checked out by another user,
                    // checked-out files in a folder, then an existing or missing item.
                    exceptionMessage = "Cannot move because file checked out by other.";
                }
                else if ((int)statusCode == 140)
                {
                    exceptionMessage = "Cannot move because you have unsaved changes.";
                }
                else if ((int)statusCode == 142)
                {
                    exceptionMessage = "Cannot move the folders. files are checked out.";
                }
                else if ((int)statusCode == 143)
                {
                    exceptionMessage = "Moved item already exist.";
                }
                else if ((int)statusCode == 144)
                {
                    exceptionMessage = "Moved item not found.";
                }

                else if ((int)statusCode == 135)
                {
                    exceptionMessage = "Failed to save template file.";
                }
                else if ((int)statusCode == 134)
                {
                    exceptionMessage = "File with same name already exist";
                }

                else if ((int)statusCode == 147)
                {
                    exceptionMessage = "Rollback of workitem(s) is failed.";
                }
                else if ((int)statusCode == 149)
                {
                    exceptionMessage = "Rollback cannot be performed. Work item is already on latest state.";
                }

                //Copy
                else if ((int)statusCode == 154)
                {
                    exceptionMessage = "Cannot copy because you have unsaved changes.";
                }
                else if ((int)statusCode == 155)
                {
                    exceptionMessage = "Cannot copy because file checked out by other.";
                }
                else if ((int)statusCode == 156)
                {
                    exceptionMessage = "Cannot copy the folders. files are checked out.";
                }
                else if ((int)statusCode == 157)
                {
                    exceptionMessage = "Copied item not found.";
                }

                else if ((int)statusCode == 162)
                {
                    exceptionMessage = "Selected file is not valid.";
                }
                else if ((int)statusCode == 161)
                {
                    exceptionMessage = "Selected file does not exist.";
                }
                else if ((int)statusCode == 171)
                {
                    // Uses the same concurrency wording as status 184 further down, which applies
                    // it to document versions instead of work items.
                    exceptionMessage = "This work item has been changed by someone else since you opened it. You will need to refresh it and discard your changes.";
                }
                else if ((int)statusCode == 172)
                {
                    exceptionMessage = "Cannot upload file as it exceeds the maximum file size of 4Mb";
                }
                else if ((int)statusCode == 174)
                {
                    // The @statuscode token is replaced with the numeric status; for example
                    // status 174 gives "...detail.(174)".
                    exceptionMessage = "Some error occured. See log for detail.(@statuscode)";
                    exceptionMessage = exceptionMessage.Replace("@statuscode", string.Format("{0}", exceptionDetails.Status));
                }

                #region SDV Version History

                else if ((int)statusCode == 178)
                {
                    exceptionMessage = "Unable to create version";
                }
                else if ((int)statusCode == 179)
                {
                    exceptionMessage = "Unable to delete version";
                }
                else if ((int)statusCode == 180)
                {
                    exceptionMessage = "Unable to compare version";
                }
                else if ((int)statusCode == 181)
                {
                    exceptionMessage = "Unable to open version";
                }
                else if ((int)statusCode == 182)
                {
                    exceptionMessage = "Unable to get versions";
                }
                else if ((int)statusCode == 184)
                {
                    exceptionMessage = "This document versions has been changed by someone else since you opened it. You will need to refresh it and discard your changes.";
                }
                else if ((int)statusCode == 183)
		        {
                   // Checked after 184 although its value is lower; each check compares a distinct
                   // value, so this order does not change the result.
                   exceptionMessage = "Version doesn't exist or deleted";
		        }
                else if (statusCode == WAStatusCode.SelectedReviewGetFailed)
                {
                    exceptionMessage = "Unable to get review details.";
                }
                else if ((int)statusCode == 215)
                {
                    exceptionMessage = "Link could not be added as it exceeds the size limit of 10,000 work items.";
                }
                #endregion

                else if (statusCode == WAStatusCode.CredentialNotFound)
                {
                    exceptionMessage = "Server credentials missing.";
                }

                else if ((int)statusCode == 219)
                {
                    // The {0} placeholder is returned unformatted; the caller supplies the work
                    // item id.
                    exceptionMessage = "Work item {0} does not exist on server.";
                }
                else if ((int)statusCode == 227)
                {
                    exceptionMessage = "Unable to delete file.";
                }
                else if ((int)statusCode == 229)
                {
                    exceptionMessage = "Unable to rename file.";
                }

                else if ((int)statusCode == 272) // ActionNotAllowedNonEnterPriseLicenses
                {
                    exceptionMessage = "This feature is only supported on Enterprise Plus License.";
                }

                else if ((int)statusCode == 196) // InvalidSmartBlueprintFile
                {
                    exceptionMessage = "The selected ruleset file is invalid.";
                }

                else if ((int)statusCode == 236) //UnableToCreateNewWorkItem
                {
                    // The service signals a link-limit failure only through text inside Details,
                    // so the match depends on the enum name appearing in that string.
                    if (exceptionDetails.Details.Contains(LinkExceptionType.AddLinkLimitExceeded.ToString()))
                    {
                        // Statuses 236, 237 and 270 can all return this link-limit sentence; for
                        // 236 and 237 it appears only when Details contains the enum member's
                        // name.
                        exceptionMessage = "TF237201: Cannot add a new link because one of the work items being linked will exceed the 1000 link limit. Remove links from that item and try again.";
                    }
                    else
                    {
                        exceptionMessage = "Unable to add new work item.";
                    }
                }
                else if ((int)statusCode == 237) //UnableToLinkToExistingWorkItem
                {
                    // For 237 the Details text picks one of three results in order: the link-limit
                    // sentence, the service's own circularity text, or a generic sentence.
                    if (exceptionDetails.Details.Contains(LinkExceptionType.AddLinkLimitExceeded.ToString()))
                    {
                        exceptionMessage = "TF237201: Cannot add a new link because one of the work items being linked will exceed the 1000 link limit. Remove links from that item and try again.";
                    }
                    else if (exceptionDetails.Details.Contains(LinkExceptionType.AddLinkCircularity.ToString()) && exceptionDetails.Details.Contains("message:"))
                    {
                        // Returns the text after "message:", skipping its 8 characters; for
                        // example "...message:Loop found" gives "Loop found".
                        int messageIndex = exceptionDetails.Details.IndexOf("message:");
                        exceptionMessage = exceptionDetails.Details.Substring(messageIndex + 8);
                    }
                    else
                    {
                        exceptionMessage = "Unable to add existing work item.";
                    }
                }
                else if ((int)statusCode == 271) //UnableToSaveWorkItemType
                {
                    //Project/WorkItemType both or one of these deleted from TFS
                    exceptionMessage = "Unable to update work item type.";
                }
                else if ((int)statusCode == 241) //UnableToSetPackageVersion
                {
                    exceptionMessage = "Unable to set work item version.";
                }
                else if ((int)statusCode == 238) // UnableToRemoveWorkItemFromPackage
                {
                    exceptionMessage = "Unable to remove work item from package.";
                }
                else if ((int)statusCode == 239) // UnableToLockPackage
                {
                    exceptionMessage = "Unable to lock package.";
                }
                else if ((int)statusCode == 240) //UnableToUnlockPackage
                {
                    exceptionMessage = "Unable to unlock package.";
                }
                else if ((int)statusCode == 269) //UnableToRefreshPackageSection
                {
                    exceptionMessage = "Unable to refresh package section.";
                }
                else if ((int)statusCode == 270) // ExistedWorkItemExceedLinkLimit
                {
                    // Status 270 needs no Details check and always yields the link-limit sentence.
                    exceptionMessage = "TF237201: Cannot add a new link because one of the work items being linked will exceed the 1000 link limit. Remove links from that item and try again.";
                }
                else
                {
                    // Unmapped statuses show the service details verbatim.
                    exceptionMessage = exceptionDetails.Details;
                }
            }
            // Reached for null input too, so every call logs both the Start and End lines.
            DebugLogger.LogDebug("ExceptionHelper.ReportException(): End");

            return exceptionMessage;
        }

        /// <summary>
        /// Maps a bare status code; some codes only log and return an empty string, so callers must
        /// treat an empty result as "no message to show".
        /// </summary>
        public static string ReportException(WAStatusCode statusCode)
        {
            // Unlike the ExceptionDetails overload, there is no final fallback, so any status not
            // listed below returns an empty string.
            string exceptionMessage = string.Empty;
            if (statusCode == WAStatusCode.RequestHistorySavingFailed)
            {
                // Logged at debug level only, unlike statuses 212 and 216 below, which are written
                // through LogError.
                DebugLogger.LogDebug("History saving failed");
            }
            else if (statusCode == WAStatusCode.RequestHistorySavingFailedMailNotSent)
            {
                DebugLogger.LogDebug("Some History saving failed");
            }
            else if (statusCode == WAStatusCode.FailToUpdateResponseCustomState)
            {
                // The debug line names the failed operation, while the returned text only asks the
                // user to retry; the two are written separately.
                exceptionMessage = "Review action is not saved, please try again.";
                DebugLogger.LogDebug("Failed to update response custom state");
            }
            else if ((int)statusCode == 221)
            {
                exceptionMessage = "One or more recipients have just responded on this review, therefore, they cannot be deleted.";
                DebugLogger.LogDebug("Failed to update review");
            }
            else if (statusCode == WAStatusCode.ReviewDoesNotAssignToUser)
            {
                // Duplicates the text the ExceptionDetails overload gives for this status, so both
                // entry points show the same sentence.
                exceptionMessage = "Review does not assign to connected user.";
            }
            else if (statusCode == WAStatusCode.ReviewAlreadyHasSameState)
            {
                exceptionMessage = "Review has already same state.";
            }
            else if ((int)statusCode == 147)
            {
                // 147 and 149 return the same rollback sentences as in the ExceptionDetails
                // overload.
                exceptionMessage = "Rollback of workitem(s) is failed.";
            }
            else if ((int)statusCode == 149)
            {
                exceptionMessage = "Rollback cannot be performed. Work item is already on latest state.";
            }
            else if (statusCode == WAStatusCode.FailToSendResponseMailNotification)
            {
                exceptionMessage = "Failed to send an email notification to all assigned reviewers and approvers";
            }
            else if (statusCode == WAStatusCode.CancelReviewException)
            {
                exceptionMessage = "Unable to perform cancel review due to some exception, please try again later";
            }
            else if (statusCode == WAStatusCode.RequestMailSendingFailed)
            {
                exceptionMessage = "Unable to send an email";
            }
            else if ((int)statusCode == 168)
            {
                exceptionMessage = "Template not found.";
            }
            else if ((int)statusCode == 169)
            {
                exceptionMessage = "Template not updated,please try again.";
            }
            else if ((int)statusCode == 170)
            {
                exceptionMessage = "Template guid is missing in Smart Document Template.";
            }
            else if ((int)statusCode == 206)
            {
                // Returns HTML markup with a {0} placeholder that the caller fills in and renders
                // as HTML.
                exceptionMessage = "<span style='font-size: small; color: rgb(140, 140, 140); '>&lt;No data found. Smart Part \"{0}\" either renamed or deleted&gt;</span>";
            }
            else if ((int)statusCode == 208)
            {
                // Unlike 206, this markup has no placeholder, so the caller can insert it as is.
                exceptionMessage = "<span style='font-size: small; color: rgb(140, 140, 140); '>&lt;No data found&gt;</span>";
            }
            else if ((int)statusCode == 174)
            {
                // If 174 has no named member, the placeholder becomes the digits, giving "Some
                // error occured. See log for detail.(174)".
                exceptionMessage = "Some error occured. See log for detail.(@statuscode)";
                // Here the enum value is formatted, so the text depends on whether 174 has a named
                // member: with one, the name appears instead of the number.
                exceptionMessage = exceptionMessage.Replace("@statuscode", string.Format("{0}", statusCode));
            }

            else if ((int)statusCode == 212)
            {
                // Statuses 212 and 216 log a new Exception built from the same text they return,
                // so the error log records them even though no exception was thrown.
                DebugLogger.LogError(new Exception("Resource already exists in Mongo."));
                exceptionMessage = "Resource already exists in Mongo.";
            }
            else if ((int)statusCode == 216)
            {
                DebugLogger.LogError(new Exception("Migration failed to mongo."));
                exceptionMessage = "Migration failed to mongo.";
            }
            else if ((int)statusCode == (int)WAStatusCode.RepeatingOldPasswords)
            {
                // These comparisons cast both sides to int, which matches exactly the same values
                // as comparing the enum members directly.
                DebugLogger.LogError(new Exception("You used an old password. Please choose a new password."));
                exceptionMessage = "You used an old password. Please choose a new password.";
            }
            else if ((int)statusCode == (int)WAStatusCode.UserEmailLookUpFailed)
            {
                DebugLogger.LogError(new Exception("Incorrect user id. Please try again."));
                exceptionMessage = "Incorrect user id. Please try again.";
            }
            else if ((int)statusCode == (int)WAStatusCode.PasswordExpiryException)
            {
                // Logs and returns the same sentence, so the log entry and the text the user sees
                // match word for word.
                DebugLogger.LogError(new Exception("Your MR password has been expired. Please click on 'Reset password' to reset your password now."));
                exceptionMessage = "Your MR password has been expired. Please click on 'Reset password' to reset your password now.";
            }

            return exceptionMessage;
        }

        #endregion
    }
}
