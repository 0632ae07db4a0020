/*
 * Builds a list of system-defined document property name/value pairs for a request, using a list
 * of admin configuration fields that switch each property on or off. The method first loads the
 * root work item, reads collection settings and the date pattern, and then gathers version and
 * approver details that several properties share. It then walks the configuration fields in order
 * and adds one property model for each enabled field whose name it recognises. Any exception is
 * logged and the collection built so far is returned, so callers always get a non-null result,
 * possibly empty or partial.
 */
using System;
using System.Collections.Generic;
using System.Web;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using Newtonsoft.Json;



namespace torneTo.BAL.Repositories
{
    public partial class SmartDocsRepository : IDisposable, ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, IIndexableMongoMeta
    {

        /// <summary>
        /// Returns an empty collection when configs is null or empty; otherwise one entry per
        /// enabled, recognised field, in the same order as configs.
        /// </summary>
        private DocumentPropertyModelCollection GetSystemDefinedSelectedPropertiesValues(DocumentDefinedPropertiesRequestModel documentDefinedPropertiesRequestModel, List<ConfigField> configs)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetSystemDefinedPropertiesFromAdminSettings");
            // The result and its inner list are created before the try block, so the catch path
            // can still return them, including any properties added before a failure.
            var result = new DocumentPropertyModelCollection();
            result.DocumentProperties = new DocumentPropertyModels();

            try
            {
                if (configs != null && configs.Count > 0)
                {
                    // Takes the first element returned for the single requested id and casts it
                    // with as, so rootWorkItem is null when that element is not an IServerElement.
                    // An empty return throws on index 0 and ends in the outer catch with an empty
                    // result.
                    var rootWorkItem = mPersistenceServer.ServerElements.Get(new int[] { documentDefinedPropertiesRequestModel.RootWorkItemId }, true, true, true)[0] as IServerElement;

                    // The token comes from the current HTTP request's tokenkey header and is used
                    // only to build the ReviewRepository for approver lookups.
                    string reviewerTokenId = HttpContext.Current.Request.Headers["tokenkey"];
                    string versionLabel = "";
                    // These version-related strings stay empty unless a matching version is found
                    // below, so the version properties then show empty text, not "N/A".
                    string iterationNum = "";
                    string createdDate = "";
                    string personName = "";
                    string versionComment = "";
                    string approverDetails = "";
                    string collID = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                    string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                    // The pattern depends on the collection id and name and is reused by every
                    // date property below.
                    string pattern = CommonUtility.GetDateTimePattern(collID, collectionName);

                    // Version details are looked up only when both VersionId and FilePath are
                    // supplied.
                    if (!string.IsNullOrEmpty(documentDefinedPropertiesRequestModel.VersionId) && !string.IsNullOrEmpty(documentDefinedPropertiesRequestModel.FilePath))
                    {
                        var getVersion = GetVersionCollection(documentDefinedPropertiesRequestModel.FilePath);
                        if (getVersion !=null && getVersion.Count > 0)
                        {
                            // Uses the first version whose VersionId equals the requested one
                            // exactly; no match leaves all version strings empty.
                            var getVersionObj = getVersion.Find(x => x.VersionId == documentDefinedPropertiesRequestModel.VersionId);
                            if (getVersionObj != null)
                            {
                                versionLabel = getVersionObj.Name;
                                iterationNum = getVersionObj.VersionNumber.ToString();
                                createdDate = getVersionObj.CreatedDate;
                                personName = getVersionObj.CreatedBy;
                                versionComment = getVersionObj.Comments;
                                List<KeyValuePair<string, string>> keyValuePairs = new List<KeyValuePair<string, string>>();
                                // LinkComponentData is parsed as JSON at runtime, and approvers
                                // are loaded only when it holds a reviewId greater than zero.
                                if (!string.IsNullOrEmpty(getVersionObj.LinkComponentData))
                                {
                                    // Deserialize the JSON string into a dynamic object
                                    dynamic obj = JsonConvert.DeserializeObject(getVersionObj.LinkComponentData);
                                    if (obj != null && obj.reviewId != null && obj.reviewId > 0)
                                    {
                                        //  If reviewId present use that to get approver details.
                                        ReviewRepository reviewRepository = new ReviewRepository(mPersistenceServer, reviewerTokenId);
                                        List<UserInfo> allApproversSubmitted = reviewRepository.GetApproversUserInfo(Convert.ToInt32(obj.reviewId));
                                        if (allApproversSubmitted != null)
                                        {
                                            foreach (var item in allApproversSubmitted)
                                            {
                                                // Each approver becomes a name/role pair, with a
                                                // null role shown as "N/A".
                                                var keyValuePair = new KeyValuePair<string, string>(item.Name.ToString(), item.Role == null ? "N/A" : item.Role);
                                                keyValuePairs.Add(keyValuePair);
                                            }
                                            if (keyValuePairs != null && keyValuePairs.Count > 0)
                                            {
                                                // Newtonsoft writes each pair as an object with Key
                                                // and Value, so one approver named A with no role
                                                // becomes an indented array holding {"Key": "A",
                                                // "Value": "N/A"}. An empty approver list leaves
                                                // approverDetails empty.
                                                approverDetails = JsonConvert.SerializeObject(keyValuePairs, Newtonsoft.Json.Formatting.Indented);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                    // Duplicate field names are not merged, so a name listed twice as enabled
                    // produces two properties.
                    foreach (ConfigField field in configs)
                    {
                        // The enabled check ignores case, so "True" and "TRUE" both enable the
                        // field, while "yes" or "1" do not.
                        if (field.Value.ToLower() == "true")
                        {
                            var documentPropertyModel = new DocumentPropertyModel();
                            // Matching on field.Name is exact and case-sensitive; a name that
                            // differs in case or spacing falls to the default branch and is
                            // skipped.
                            switch (field.Name)
                            {
                                case "Project Name":
                                    documentPropertyModel.PropertyName = field.Name;
                                    documentPropertyModel.PropertyValue = mPersistenceServer.ServerSettings.Settings["SetProjectName"].ToString();
                                    result.DocumentProperties.Add(documentPropertyModel);
                                    break;
                                case "Created Date":
                                    documentPropertyModel.PropertyName = field.Name;
                                    string createdAtPublish = string.Empty;
                                    // Without a root work item the created date cannot be
                                    // formatted, so "N/A" is used.
                                    if (rootWorkItem == null)
                                    {
                                        createdAtPublish = "N/A";
                                    }
                                    else
                                    {
                                        // Whether UTC conversion applies is derived from the
                                        // DateTimeKind of the stored date, and the time part is
                                        // shown only if the collection setting allows it.
                                        bool isUtc = CommonUtility.GetIsDateToUtcApplyValue(rootWorkItem.CreatedDate.Kind);
                                        bool isShowTimeStamp = CommonUtility.GetTimeStampShowSetting(collID, collectionName);
                                        createdAtPublish = CommonUtility.GetFormattedDateTimePattern(rootWorkItem.CreatedDate, pattern, documentDefinedPropertiesRequestModel.Tzoffset, isUtc, isShowTimeStamp);
                                    }
                                    documentPropertyModel.PropertyValue = createdAtPublish;
                                    result.DocumentProperties.Add(documentPropertyModel);
                                    break;
                                case "Versioned By":
                                    documentPropertyModel.PropertyName = field.Name;
                                    // The versioned-by user is looked up by the version's
                                    // CreatedBy name, but only when a root work item exists.
                                    // Either a missing work item or a failed lookup gives "N/A".
                                    TfsUserInfo versionUserName = null;
                                    if (rootWorkItem == null)
                                    {
                                        documentPropertyModel.PropertyValue = "N/A";
                                    }
                                    else
                                    {
                                        // personName is still empty when no version matched, and
                                        // that empty name is what gets looked up in that case.
                                        versionUserName = mPersistenceServer.GetTfsUserByDisplayName(personName);
                                    }

                                    if (versionUserName == null)
                                    {
                                        documentPropertyModel.PropertyValue = "N/A";
                                    }
                                    else
                                    {
                                        documentPropertyModel.PropertyValue = versionUserName.DisplayName;
                                    }

                                    result.DocumentProperties.Add(documentPropertyModel);
                                    break;
                                case "Document Title":
                                    documentPropertyModel.PropertyName = field.Name;
                                    // Title comes straight from the request's FileName, with "N/A"
                                    // when it is null or empty.
                                    documentPropertyModel.PropertyValue = !string.IsNullOrEmpty(documentDefinedPropertiesRequestModel.FileName) ? documentDefinedPropertiesRequestModel.FileName : "N/A";
                                    result.DocumentProperties.Add(documentPropertyModel);
                                    break;
                                // iterationNum is the matched version's VersionNumber as text, or
                                // empty when no version matched.
                                case "Version Number":
                                    documentPropertyModel.PropertyName = field.Name;
                                    documentPropertyModel.PropertyValue = iterationNum;
                                    result.DocumentProperties.Add(documentPropertyModel);
                                    break;
                                case "Version Comments":
                                    documentPropertyModel.PropertyName = field.Name;
                                    documentPropertyModel.PropertyValue = versionComment;
                                    result.DocumentProperties.Add(documentPropertyModel);
                                    break;
                                case "Approver Details":
                                    documentPropertyModel.PropertyName = field.Name;
                                    documentPropertyModel.PropertyValue = approverDetails;
                                    result.DocumentProperties.Add(documentPropertyModel);
                                    break;
                                case "Collection Name":
                                    documentPropertyModel.PropertyName = field.Name;
                                    documentPropertyModel.PropertyValue = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                                    result.DocumentProperties.Add(documentPropertyModel);
                                    break;
                                case "Created By":
                                    documentPropertyModel.PropertyName = field.Name;
                                    TfsUserInfo createdByUser = null;
                                    // Created By uses the root work item's creator name, not the
                                    // version's, and resolves it to the user's display name.
                                    if (rootWorkItem == null)
                                    {
                                        documentPropertyModel.PropertyValue = "N/A";
                                    }
                                    else
                                    {
                                        createdByUser = mPersistenceServer.GetTfsUserByDisplayName(rootWorkItem.CreatedBy);
                                        if (createdByUser == null)
                                        {
                                            documentPropertyModel.PropertyValue = "N/A";
                                        }
                                        else
                                        {
                                            documentPropertyModel.PropertyValue = createdByUser.DisplayName;
                                        }
                                    }
                                    result.DocumentProperties.Add(documentPropertyModel);
                                    break;
                                case "Team Name":
                                    documentPropertyModel.PropertyName = field.Name;
                                    var teamGuid = Guid.Empty;
                                    // TryParse leaves teamGuid as Guid.Empty when the
                                    // connectedteamguid setting is missing or not a valid GUID,
                                    // and the as cast yields null for a non-string value.
                                    Guid.TryParse(mPersistenceServer.ServerSettings.Settings["connectedteamguid"] as string, out teamGuid);
                                    var projectId = mPersistenceServer.ConnectedProjectId(null);
                                    var projectName = mPersistenceServer.ServerSettings.Settings["SetProjectName"].ToString();
                                    var teamName = string.Empty;
                                    // Guid.Parse needs the collectionId setting to be a valid
                                    // GUID; otherwise it throws, the outer catch ends the loop,
                                    // and later fields are not added.
                                    TfsTeamCollection collection = mPersistenceServer.GetTeamCollection(Guid.Parse(collID), projectId, projectName);
                                    TfsTeam teamProject = new TfsTeam();
                                    // A team is searched only when a team GUID is configured;
                                    // otherwise the freshly created TfsTeam supplies the name.
                                    if (teamGuid != Guid.Empty)
                                    {
                                        teamProject = collection.Find(t => t.TeamId.Equals(teamGuid));
                                    }
                                    
                                    // The value is the Name of whichever team object is held at
                                    // this point, either the found team or the default instance.
                                    documentPropertyModel.PropertyValue = teamProject.Name;
                                    
                                    result.DocumentProperties.Add(documentPropertyModel);
                                    break;
                                case "URL":
                                    documentPropertyModel.PropertyName = field.Name;
                                    documentPropertyModel.PropertyValue = documentDefinedPropertiesRequestModel.URL;
                                    result.DocumentProperties.Add(documentPropertyModel);
                                    break;
                                case "Smart Docs Version":
                                    documentPropertyModel.PropertyName = field.Name;
                                    var publishedValue = string.Empty;
                                    // Uses the same date formatting as Created Date, but with no
                                    // root work item the date part is left empty instead of "N/A".
                                    if (rootWorkItem != null)
                                    {
                                        bool isUtc = CommonUtility.GetIsDateToUtcApplyValue(rootWorkItem.CreatedDate.Kind);
                                        bool isShowTimeStamp = CommonUtility.GetTimeStampShowSetting(collID, collectionName);
                                        publishedValue = CommonUtility.GetFormattedDateTimePattern(rootWorkItem.CreatedDate, pattern, documentDefinedPropertiesRequestModel.Tzoffset, isUtc, isShowTimeStamp);
                                    }
                                    // For example, a formatted date of 05/03/2021 gives "Current,
                                    // As of 05/03/2021", and a missing work item gives just
                                    // "Current, As of ".
                                    documentPropertyModel.PropertyValue = "Current, As of " + publishedValue;
                                    result.DocumentProperties.Add(documentPropertyModel);
                                    break;
                                case "Version Label":
                                    documentPropertyModel.PropertyName = field.Name;
                                    documentPropertyModel.PropertyValue = versionLabel;
                                    result.DocumentProperties.Add(documentPropertyModel);
                                    break;
                                case "Version Created Date":
                                    documentPropertyModel.PropertyName = field.Name;
                                    // The raw version date string is kept as a fallback in case
                                    // parsing or formatting fails.
                                    var versionCreatedDate = createdDate;
                                    try
                                    {
                                        // DateTime.Parse uses the current culture. When no version
                                        // matched, createdDate is empty and parsing throws, so the
                                        // error is logged and the property keeps the unformatted
                                        // text.
                                        DateTime date = DateTime.Parse(createdDate);
                                        bool isShowTimeStamp = CommonUtility.GetTimeStampShowSetting(collID, collectionName);
                                        // Unlike the other date properties, UTC conversion is
                                        // passed as false here instead of being derived from the
                                        // date's Kind.
                                        versionCreatedDate = CommonUtility.GetFormattedDateTimePattern(date, pattern, documentDefinedPropertiesRequestModel.Tzoffset,false, isShowTimeStamp);
                                    }
                                    catch (Exception e)
                                    {
                                        DebugLogger.LogError(e);
                                    }
                                    documentPropertyModel.PropertyValue = versionCreatedDate;

                                    result.DocumentProperties.Add(documentPropertyModel);
                                    break;
                                // Enabled fields with unknown names are only logged at info level
                                // and add nothing to the result.
                                default:
                                    DebugLogger.LogInfo("Property Name is not allowed : " + field.Name);
                                    break;
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Any failure, such as a missing settings key, a null field value, or a failed
                // server call, is logged, and the properties already added are kept.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("AdminPanelRepository", "GetSystemDefinedPropertiesFromAdminSettings");
            // The same collection instance is returned on success and on failure, so an empty list
            // can mean either that nothing was enabled or that an early step failed.
            return result;
        }
    }
}
