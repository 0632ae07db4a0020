/*
 * Private helpers of the review repository that decode review response text, count approver
 * responses, check a work item against the team's configured field values, read a due date out of
 * a request item, and create a new "Feedback Request" work item. CreateRequestWorkItem is the main
 * path: it validates the request, creates, fills and saves the server element, then builds a
 * ReviewMetaInfo record with collection, project and team details and stores it through
 * ReviewPersistence. When a source review id is given, the source element and its stored meta info
 * are read first and linked both ways. The two team checks read mPersistenceServer.TeamFieldInfo,
 * a set of keys with value lists.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
namespace torneTo.BAL
{
	public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
	{
		#region Private Methods
		/// <summary>
		/// Builds the review response data from the given response text.
		/// </summary>
		/// <param name="data">Response text, either indicator values or encrypted json</param>
		/// <returns>ReviewResponseData</returns>
		private ReviewResponseData GetResponseDataFromJson(string data)
		{
			DebugLogger.LogDebug("ReviewRepository.GetResponseDataFromJson::Start");
			// Stays null unless one of the two branches succeeds, so any exception (including a
			// null data, which fails at Split) yields null after logging.
			ReviewResponseData responseData = null;
			try
			{
				// The text is read as ';'-separated segments; a segment may carry several markers,
				// and each check below runs on every segment independently.
				var splitArr = data.Split(';');
				bool isApprover = false, reAuthRequired = false;
				var responseTime = string.Empty;
				string responseCustomState = string.Empty;
				foreach (var splitData in splitArr)
				{
					// The time and custom-state values are whatever remains of the segment after
					// every occurrence of the indicator is removed; a later matching segment
					// overwrites an earlier one.
					if (splitData.Contains(CONST_RESP_RESPOND_TIME_INDICATOR))
					{
						responseTime = splitData.Replace(CONST_RESP_RESPOND_TIME_INDICATOR, string.Empty);
					}
					if (splitData.Contains(CONST_RESP_CUSTOM_STATE_INDICATOR))
					{
						responseCustomState = splitData.Replace(CONST_RESP_CUSTOM_STATE_INDICATOR, string.Empty);
					}
					// Approver and re-auth markers are presence flags only: any segment containing
					// the code sets the flag, and nothing else in that segment is read.
					if (splitData.Contains(CONST_APPROVER_CODE))
					{
						isApprover = true;
					}
					if(splitData.Contains(CONST_RE_AUTH_REQ_CODE))
					{
						reAuthRequired = true;
					}
				}
				// Any found marker selects the plain indicator format; for example segments
				// "<approver code>;<time indicator>value" give ResponderIsApprover true and
				// ResponseTime "value" with an empty custom state.
				if (isApprover || reAuthRequired || (!string.IsNullOrEmpty(responseTime) || !string.IsNullOrEmpty(responseCustomState)))
				{
					responseData = new ReviewResponseData();
					responseData.ResponderIsApprover = isApprover;
					responseData.ReAuthenticationRequired = reAuthRequired;
					responseData.ResponseTime = string.IsNullOrEmpty(responseTime) ? string.Empty : responseTime;
					responseData.ResponseCustomStateInfos = new ResponseCustomStateInfo();
					responseData.ResponseCustomStateInfos.ResponseCustomState = string.IsNullOrEmpty(responseCustomState) ? string.Empty : responseCustomState;
				}
				else
				{
					// With no marker at all, the whole text is treated as HTML-encoded ciphertext:
					// it is HTML-decoded first, then decrypted, then deserialized as JSON, and
					// that order is required for the decryption to see the raw cipher text.
					data = WebUtility.HtmlDecode(data);
					data = CommonUtility.DecryptString(data, "<pass-phrase>", "<salt-value>", "MD5", 3, "<init-vector-16>", 256);
					// A decryption or JSON error lands in the catch below and the method returns
					// null.
					responseData = JsonConvert.DeserializeObject<ReviewResponseData>(data); //NOSONAR : JsonConvert.DeserializeObject used to deserialize object ResponseData is safe in this case.
				}
			}
			catch (Exception exception)
			{
				DebugLogger.LogError(exception);
			}
			DebugLogger.LogDebug("ReviewRepository.GetResponseDataFromJson::End");
			return responseData;
		}

		/// <summary>
		/// Get the count of approvers who has repsonded for a review
		/// </summary>
		/// <param name="reviewMetaInfo">ReviewMetaInfo</param>
		/// <param name="reviewResponseMetaInfos">List of reviewResponseMetaInfo</param>
		/// <returns>Count of approvers who has responded</returns>
		private int GetApproversResponseCount(ReviewMetaInfo reviewMetaInfo, List<ReviewResponseMetaInfo> reviewResponseMetaInfos)
		{
			DebugLogger.LogDebug("ReviewRepository.GetApproversResponseCount::Start");
			var approversResponseCount = 0;
			// A null approver list gives zero; null entries inside the list are skipped.
			if (reviewMetaInfo.Approvers is not null)
			{
				foreach (var approverUserInfo in reviewMetaInfo.Approvers)
				{
					if (approverUserInfo is not null)
					{
						var approverId = approverUserInfo.Id;
						// The break counts each approver entry at most once, no matter how many
						// responses it has. Example: approvers A and B; responses A responded, A
						// responded again, B not responded gives a count of 1. An approver listed
						// twice is counted twice.
						foreach (var taskResp in reviewResponseMetaInfos)
						{
							if (taskResp.ResponderId == approverId && taskResp.Responded)
							{
								approversResponseCount++;
								break;
							}
						}
					}
				}
			}
			DebugLogger.LogDebug("ReviewRepository.GetApproversResponseCount::End");
			return approversResponseCount;
		}

		/// <summary>
		/// Checks if review is of current team
		/// </summary>
		/// <param name="serverElement">serverElement</param>
		/// <returns>True/False indicating whether review is of current team or not</returns>
		private bool CheckReviewIsOfCurrentTeam(IServerElement serverElement)
		{
			DebugLogger.LogDebug("ReviewRepository.CheckReviewIsOfCurrentTeam::Start");
			// Starts as true, so a null element or missing team field info reports the review as
			// belonging to the current team.
			bool isCurrentTeam = true;
			if (serverElement is not null)
			{
				var teamFields = this.mPersistenceServer.TeamFieldInfo;
				if (teamFields is not null)
				{
					// resolve each settings
					foreach (var setting in teamFields)
					{
						if (!string.IsNullOrEmpty(setting.Key))
						{
							// The element's value for the team field is read as a string; a
							// non-string value becomes null and fails every comparison below.
							var serverElementFieldValue = serverElement.Properties[setting.Key].Value as string;
							// The area path field is matched against all configured values (any
							// one match is enough), while every other field is compared only with
							// its first configured value.
							if (string.Compare(setting.Key, "System.AreaPath", StringComparison.CurrentCulture) == 0)
							{
								var found = false;
								// An empty value list for the area path leaves found false, so the
								// review is then reported as not of the current team.
								for (var counter = 0; counter < setting.Value.Count; counter++)
								{
									if (serverElementFieldValue == setting.Value[counter])
									{
										found = true;
										break;
									}
								}
								if (!found)
								{
									DebugLogger.LogDebug("Review element id: " + serverElement.Id + "is not of current team or project.");
									DebugLogger.LogDebug("Work item field value" + serverElementFieldValue);
									DebugLogger.LogDebug("Team field value" + setting.Value);
									isCurrentTeam = false;
								}
							}
							else
							{
								// Fields with no configured values are not compared at all; the
								// comparison is culture-sensitive and case-sensitive.
								if (setting.Value.Count > 0 && (string.Compare(serverElementFieldValue, setting.Value[0], StringComparison.CurrentCulture) != 0))
								{
									// if any (or) team field value does not match, it is not of current team
									DebugLogger.LogDebug("Review element id: " + serverElement.Id + " is not of current team or project.");
									DebugLogger.LogDebug("Work item field value" + serverElementFieldValue);
									DebugLogger.LogDebug("Team field value" + setting.Value);
									isCurrentTeam = false;
									// The first mismatching non-area-path field ends the loop;
									// area path mismatches set the flag without stopping it.
									break;
								}
							}
						}
					}
				}
			}
			DebugLogger.LogDebug("ReviewRepository.CheckReviewIsOfCurrentTeam::End");
			return isCurrentTeam;
		}

		/// <summary>
		/// Checks if the team field is configured for request review 
		/// </summary>
		/// <param name="serverElement">serverElement</param>
		/// <returns>True/False indicating whether team field is configured for request review or not</returns>
		private bool CheckTeamFieldConfiguredForRequestReview(IServerElement serverElement)
		{
			DebugLogger.LogDebug("ReviewRepository.CheckTeamFieldConfiguredForRequestReview::Start");
			// Returns true as soon as at least one configured, non-empty team field key exists on
			// the element; missing keys only produce an info log and do not make the result false.
			var containsTeamField = false;
			if (serverElement is not null)
			{
				var teamFields = this.mPersistenceServer.TeamFieldInfo;
				if (teamFields is not null)
				{
					foreach (var setting in teamFields)
					{
						if (!string.IsNullOrEmpty(setting.Key))
						{
							bool contains = serverElement.Properties.Contains(setting.Key);
							if (contains)
							{
								containsTeamField = true;
							}
							else
							{
								DebugLogger.LogInfo("Team field not configured for work item:" + serverElement.Type);
							}
						}
					}
				}
			}
			DebugLogger.LogDebug("ReviewRepository.CheckTeamFieldConfiguredForRequestReview::End");
			return containsTeamField;
		}

		/// <summary>
		/// Extracts the date from request item's ApplicationLaunchInstructions
		/// </summary>
		/// <param name="reviewElement">Request work item</param>
		/// <returns>Due date text, or an empty string if none is found</returns>
		private string ExtractDueDateFromRequestItem(IServerElement reviewElement)
		{
			DebugLogger.LogDebug("ReviewRepository.ExtractDueDateFromRequestItem::Start");
			var result = string.Empty;
			// Only elements of type "Feedback Request" are inspected; any other type, or a null
			// element, returns an empty string.
			if (reviewElement is not null && reviewElement.Type == "Feedback Request" )
			{
				// A null launch-instructions value leaves the result empty.
				var applicationLaunchInstructions = reviewElement.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value is not null ? reviewElement.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value.ToString() : null;
				if (applicationLaunchInstructions is not null)
				{
					// The instructions are ';'-separated; only the first segment containing the
					// due date indicator is used, because of the break below.
					var splitArray = applicationLaunchInstructions.Split(';');
					foreach (var splitData in splitArray)
					{
						if (splitData.Contains(CONST_REQ_DUE_DATE_INDICATOR))
						{
							result = splitData.Replace(CONST_REQ_DUE_DATE_INDICATOR, "");
							// After removing the indicator, characters 4 to 14 must hold a date in
							// "MMM dd yyyy" form, for example text shaped "Www Mmm dd yyyy
							// hh:mm:ss ..." yields "Mmm dd yyyy"; text of 15 characters or less,
							// or one that fails parsing, is returned unchanged.
							if (result.Length > 15 && DateTime.TryParseExact(result.Substring(4, 11), "MMM dd yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime reviewDueDate))
							{
								// The invariant culture's default format gives "MM/dd/yyyy
								// 00:00:00", with the time zeroed by Date.
								result = reviewDueDate.Date.ToString(CultureInfo.InvariantCulture); // converting into date only
							}
							break;
						}
					}
				}
			}
			DebugLogger.LogDebug("ReviewRepository.ExtractDueDateFromRequestItem::End");
			return result;
		}
		/// <summary>
		/// This method set Area Path to review element
		/// </summary>
		/// <param name="serverElement">IServerElement</param>
		/// <param name="areaPath">Area path to set</param>
		private void SetAreaPath(IServerElement serverElement, string? areaPath)
		{
			DebugLogger.LogDebug("ReviewRepository.SetAreaPath::Start");
			// The area path is written only when a non-empty path is given and the element
			// actually has the System.AreaPath field; otherwise the element is left as is.
			if ((!string.IsNullOrEmpty(areaPath)) && serverElement is not null && serverElement.Properties.Contains("System.AreaPath"))
			{
				serverElement.AreaPath = areaPath;
			}
			DebugLogger.LogDebug("ReviewRepository.SetAreaPath::End");
		}
		/// <summary>
		/// Create Request Work Item with the data available in the ReviewRequest object.
		/// </summary>
		/// <param name="reviewRequest">ReviewRequest</param>
		/// <returns>OperationResult</returns>
		private async Task<OperationResult> CreateRequestWorkItem(ReviewRequest reviewRequest)
		{
			DebugLogger.LogDebug("ReviewRepository.CreateRequestWorkItem::Start");
			// Starts as Failed; every branch below replaces it, and invalid input ends as a Failed
			// BadRequest result without a message.
			var operationResult = new OperationResult(OperationStatusTypes.Failed);
			// Subject and initiator are required; items, approvers and other request data are not
			// validated here.
			if (reviewRequest is not null && !string.IsNullOrEmpty(reviewRequest.Subject) && reviewRequest.InitiatedBy is not null)
			{
				DebugLogger.LogDebug("Request Title: " + reviewRequest.Subject);
				DebugLogger.LogDebug("Request Due Date: " + reviewRequest.DueDate);
				DebugLogger.LogDebug("Initiated By Name: " + reviewRequest.InitiatedBy.Name);
				DebugLogger.LogDebug("Initiated By EmailId: " + reviewRequest.InitiatedBy.EmailId);
				try
				{
					var generateDirectLinksHierarchyTask = new Task<WorkItemHierarchyInfoCollection>(() =>
					{
						var reviewStart = DateTime.Now.Ticks;
						DebugLogger.LogDebug("ReviewRepository.generateDirectLinksHierarchyTask: generateDirectLinksHierarchyTask :: Start");
						var sourceItemId = reviewRequest.ReviewItems.Select(item => item.ItemId).ToList();
						var sourceItemRevisionNumber = reviewRequest.ReviewItems.Select(item => item.ItemRevisionNumber).ToList();
						var directLinksHierarchy = BalCommonUtility.GetDirectLinksOfWorkItems(sourceItemId, sourceItemRevisionNumber, mPersistenceServer);
						reviewStart = DateTime.Now.Ticks - reviewStart;
						var result = new DateTime(reviewStart);
						DebugLogger.LogInfo("Time taken to create directlinks of all workitems is: " + result.Minute.ToString() + "mins and " + result.Second.ToString() + "secs.");
						DebugLogger.LogDebug("ReviewRepository.generateDirectLinksHierarchyTask: generateDirectLinksHierarchyTask :: End");
						return directLinksHierarchy;
					});

					Task<WorkItemDirectLinksInfoWithSourceItemProperties> processTask = null;

					OperationResult operationResultCreate = null;
					// With the post-save configuration state on, the application type is supplied
					// at creation time as a patch-style field path; in both branches it is also
					// set again on the element before saving.
					if (CommonUtility.HasConfigurationState(ConfigurationStateFields.ReviewRequestCreationPostSave))
					{
						var fieldDictionary = new Dictionary<string, string>();
						fieldDictionary.Add("/fields/Microsoft.VSTS.Feedback.ApplicationType", CONST_REQ_APP_TYPE_VALUE);
						operationResultCreate = this.mPersistenceServer.ServerElements.Create("Feedback Request", fieldDictionary);
					}
					else
					{
						operationResultCreate = this.mPersistenceServer.ServerElements.Create("Feedback Request");
					}
					// A failed create skips everything else and returns a BadRequest result with a
					// fixed message.
					if (operationResultCreate.OperationStatus == OperationStatusTypes.Success)
					{
						IServerElement createdForServerElement = null;
						ReviewCreatedInfo sourceReviewCreatedInfo = null;
						ReviewMetaInfo sourceReviewMetaInfo = null;
						var createdFor = reviewRequest.SourceReviewId;
						// A positive SourceReviewId marks this request as derived from an existing
						// review; zero or negative skips the lookup.
						if (createdFor > 0)
						{
							var serverElements = this.mPersistenceServer.ServerElements.Get(new int[] { createdFor }, true, true, true, null, true, true);
							if (serverElements is not null && serverElements.Length > 0)
							{
								// Only the first returned element is used; its creation details
								// become the SorurceReviewInfo stored with the new review.
								createdForServerElement = (IServerElement)serverElements[0];
								sourceReviewCreatedInfo = new ReviewCreatedInfo();
								sourceReviewCreatedInfo.CreatedBy = createdForServerElement.CreatedBy;
								sourceReviewCreatedInfo.CreatedDate = createdForServerElement.CreatedDate.ToString(CultureInfo.InvariantCulture);
								sourceReviewCreatedInfo.ReviewId = createdForServerElement.Id;
								sourceReviewCreatedInfo.ReviewTitle = createdForServerElement.Title;
								// The source review's stored meta info supplies its end date and
								// URL template, and is kept for the back-link added after the new
								// review is saved.
								sourceReviewMetaInfo = this.GetReviewMetaInfoFromMongo(createdFor, false);
								sourceReviewCreatedInfo.EndDate = sourceReviewMetaInfo.EndDate.ToString(CultureInfo.InvariantCulture);
								var url = sourceReviewMetaInfo.Url;
								if (!string.IsNullOrEmpty(url))
								{
									// The URL template's "[reviewId]" placeholder is replaced with
									// the source id, e.g. "review/[reviewId]" with id 42 becomes
									// "review/42".
									var newUrl = url.Replace("[reviewId]", createdForServerElement.Id.ToString());
									sourceReviewCreatedInfo.Url = newUrl;
								}
							}
						}
						// The create result carries the new, unsaved element in Tag; its fields
						// are filled here before the single save below.
						var serverElement = operationResultCreate.Tag as IServerElement;
						serverElement.Title = reviewRequest.Subject;
						serverElement.Description = reviewRequest.Description??string.Empty;
						serverElement.Properties["Microsoft.VSTS.Feedback.ApplicationType"].Value = CONST_REQ_APP_TYPE_VALUE;

						//Storing additional helper information like team collection id, project id, team name id in mongo.
						var reviewMetaInfo = new ReviewMetaInfo();
						reviewMetaInfo.DueDate = reviewRequest.DueDate;
						reviewMetaInfo.ApproveAsPackage = reviewRequest.ApproveAsPackage;
						reviewMetaInfo.ReAuthRequired = reviewRequest.ReAuthenticationRequired;
						reviewMetaInfo.StakeHolders = reviewRequest.StakeHolders;
						reviewMetaInfo.Approvers = reviewRequest.Approvers;
						reviewMetaInfo.Items = reviewRequest.ReviewItems;
						reviewMetaInfo.PostState = reviewRequest.PostState;
						reviewMetaInfo.StateUpdationTime = reviewRequest.StateUpdationTime;
						reviewMetaInfo.IsCancelled = false;
						reviewMetaInfo.AreaPath = reviewRequest.AreaPath;
						reviewMetaInfo.RelServerPath = reviewRequest.BaselineRelServerPath;
						reviewMetaInfo.LinkComponentData = reviewRequest.LinkComponentData;
						reviewMetaInfo.SorurceReviewInfo = sourceReviewCreatedInfo;
						reviewMetaInfo.Url = reviewRequest.Url;

						// The initiator user info comes from the logged-in server user, while the
						// email comes from the request, so the two can differ.
						reviewMetaInfo.InitiatorUserInfo = this.mPersistenceServer.TfsLoggedInUserInfo;
						reviewMetaInfo.InitiatorEmailId = reviewRequest.InitiatedBy.EmailId;
						reviewMetaInfo.Purpose = serverElement.Description;
						reviewMetaInfo.StartDate = DateTime.UtcNow;
						reviewMetaInfo.AutoCloseRuleApplied = reviewRequest.AutoCloseRuleApplied;

						// The team field is set before the area path, so a non-empty requested
						// area path is written after any value the team field step gives AreaPath.
						mPersistenceServer.SetTeamFieldValue(serverElement);
						this.SetAreaPath(serverElement, reviewRequest.AreaPath);
						if (!string.IsNullOrEmpty(reviewRequest.Tag))
						{
							var tag = reviewRequest.Tag;
							var tagProperty = serverElement.Properties["System.Tags"];

							var completeTag = tagProperty.Value.ToString();
							// The request tag is prepended with a ';' separator; existing tags "a;
							// b" with tag "x" become "x;a; b", and an empty tag field becomes
							// "x;".
							completeTag = completeTag.Insert(0, tag + ";");
							serverElement.Properties[tagProperty.ReferenceName].Value = completeTag;
						}

						// Meta info is saved only after this save succeeds, because the review id,
						// URL and stored record all depend on the saved element's id.
						var operationResultSave = serverElement.Save(true);

						if (operationResultSave.OperationStatus == OperationStatusTypes.Success)
						{
							// populate workitems direct link collection
							WorkItemHierarchyInfoCollection workItemsDirectLinkInfoCollection = new WorkItemHierarchyInfoCollection();
							// Defaults to no direct links with an empty collection, so the stored
							// record never has a null link collection.
							reviewMetaInfo.IsDirectLinksExists = false;
							reviewMetaInfo.WorkItemsDirectLinkInfoCollection = workItemsDirectLinkInfoCollection;
							reviewMetaInfo.ReviewId = serverElement.Id;
							// The request URL template gets the new review's id in place of
							// "[reviewId]"; a null URL stays null.
							reviewMetaInfo.Url = reviewMetaInfo.Url?.Replace("[reviewId]", serverElement.Id.ToString());
							var collectionId = this.mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
							var collectionName = this.mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
							var projectId = this.mPersistenceServer.ConnectedProjectId(null);
							var projectName = this.mPersistenceServer.ServerSettings.Settings["SetProjectName"].ToString();
							// A missing team folder setting falls back to an empty string, which
							// later selects the project's default team.
							var testTeamName = (this.mPersistenceServer.ServerSettings.Settings["connectedteamfolder"] ?? "").ToString();
							Guid teamGuid = Guid.Empty;
							var teamName = string.Empty;
							// The parse result is ignored; an unparsable team setting leaves
							// teamGuid as Guid.Empty.
							Guid.TryParse(testTeamName, out teamGuid);		
							WorkItemHierarchyInfoCollection directLinksHierarchy = new WorkItemHierarchyInfoCollection();
							if(processTask != null)
							{
								var directlinksInfo = await processTask;
								if(directlinksInfo != null)
								{
									reviewMetaInfo.IsDirectLinksExists = directlinksInfo.IsSourceItemDirectLinksExists;
									if (directlinksInfo.WorkItemDirectLinksInfoCollection != null && directlinksInfo.WorkItemDirectLinksInfoCollection.Count > 0 )
									{
										// adding directlinks of source item and its linked items
										foreach (var directLinksInfo in directlinksInfo.WorkItemDirectLinksInfoCollection)
										{
											var linkedWorkItemsList = reviewMetaInfo.WorkItemsDirectLinkInfoCollection.Find(x => x.Id == directLinksInfo.WorkItemId);
											if (linkedWorkItemsList is not null)
											{
												if (directLinksInfo.LinkInfos is not null && directLinksInfo.LinkInfos.Count > 0)
												{
													foreach (var linkedItems in directLinksInfo.LinkInfos)
													{
														WorkItemHierarchyInfo tree = new WorkItemHierarchyInfo();
														tree.AllLinkTypes = true;
														tree.Id = linkedItems.RelatedWorkItemId;
														tree.LinkType = linkedItems.LinkType;
														tree.Links = null;
														linkedWorkItemsList.Links.Add(tree);
													}
												}
											}
										}
										reviewMetaInfo.IsDirectLinksExists = true;			
									}
								}						
							}			

							// The collection id must be a GUID string; Guid.Parse throws otherwise
							// and the catch turns that into a Failed BadRequest result.
							var teams = this.mPersistenceServer.GetTeamCollection(Guid.Parse(collectionId), projectId, projectName);
							var team = new TfsTeam();
							// An empty team GUID or empty setting picks the default team,
							// otherwise the team with the matching id; with no match, team is null
							// and the next line throws into the catch.
							if (teamGuid == Guid.Empty || testTeamName == "" )
							{
								team = teams.Find(t => t.IsDefaultTeam);
							}
							else
							{
								team = teams.Find(t => t.TeamId == teamGuid);
							}
							teamGuid = team.TeamId;
							teamName = team.Name;

							//Storing additional helper information like team collection id, project id, team id in mongo		

							reviewMetaInfo.CollectionId = Guid.Parse(collectionId);
							reviewMetaInfo.CollectionName = collectionName;
							reviewMetaInfo.ProjectId = Guid.Parse(projectId);
							reviewMetaInfo.ProjectName = projectName;
							reviewMetaInfo.TeamId = teamGuid;
							reviewMetaInfo.TeamName = teamName;
							reviewMetaInfo.LastModifiedDate = DateTime.UtcNow;
							reviewMetaInfo.LastModifiedBy = this.mPersistenceServer.TfsLoggedInUserInfo;
							reviewMetaInfo.Tag = reviewRequest.Tag;
							reviewMetaInfo.CreatedOn = reviewRequest.CreatedOn;
							// The new review's meta info is stored only now, after ids, URL, team
							// and collection details are all filled in.
							mPersistenceServer.ReviewPersistence.SaveReviewMetaInfo(reviewMetaInfo, false);

							var reviewMetaInfoTuple = new List<Tuple<int, string, ReviewMetaInfo>> { new Tuple<int, string, ReviewMetaInfo>(serverElement.Id, serverElement.Name, reviewMetaInfo) };
							// The auto-email update runs in the background without being awaited,
							// so the method returns before it finishes and its errors are not seen
							// here.
							_ = Task.Run(() => UpdateAutoEmailInfoInRedis(reviewMetaInfoTuple, false));

							operationResult = new OperationResult(OperationStatusTypes.Success, serverElement);
							// The back-link is added only when a source review was found and its
							// meta info loaded.
							if (sourceReviewMetaInfo is not null)
							{
								var reviewCreatedInfo = new ReviewCreatedInfo();
								reviewCreatedInfo.CreatedBy = serverElement.CreatedBy;
								reviewCreatedInfo.CreatedDate = serverElement.CreatedDate.ToString(CultureInfo.CurrentCulture);
								reviewCreatedInfo.ReviewId = serverElement.Id;
								reviewCreatedInfo.ReviewTitle = serverElement.Title;
								var url = reviewRequest.Url;
								if (!string.IsNullOrEmpty(url))
								{
									var newUrl = url.Replace("[reviewId]", serverElement.Id.ToString());
									reviewCreatedInfo.Url = newUrl;
								}
								// The source record is updated only if it has items and at least
								// one of approvers or stakeholders.
								if (sourceReviewMetaInfo.Items is not null && (sourceReviewMetaInfo.Approvers is not null || sourceReviewMetaInfo.StakeHolders is not null))
								{
									// TargetReviewsInfo is created on first use, so a source
									// review can collect several derived reviews over time.
									sourceReviewMetaInfo.TargetReviewsInfo = sourceReviewMetaInfo.TargetReviewsInfo ?? new System.Collections.Generic.List<ReviewCreatedInfo>();
									sourceReviewMetaInfo.TargetReviewsInfo.Add(reviewCreatedInfo);
									mPersistenceServer.ReviewPersistence.SaveReviewMetaInfo(sourceReviewMetaInfo, false);
								}
							}
						}
						else
						{
							DebugLogger.LogError("Unable to save request work item.");
							// Logs the exception when one was captured, otherwise the result's
							// message, then reports a BadRequest with a fixed message.
							if (operationResultSave.ExceptionObject is null)
							{
								DebugLogger.LogError(operationResultSave.Message);
							}
							else
							{
								DebugLogger.LogError(operationResultSave.ExceptionObject);
							}
							operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.BadRequest);
							operationResult.Message = "Unable to save request work item.";
						}
					}
					else
					{
						DebugLogger.LogError("Unable to Create Request Work Item.");
						if (operationResultCreate.ExceptionObject is null)
						{
							DebugLogger.LogError(operationResultCreate.Message);
						}
						else
						{
							DebugLogger.LogError(operationResultCreate.ExceptionObject);
						}
						operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.BadRequest);
						operationResult.Message = "Unable to Create Request Work Item.";
					}
				}
				catch (Exception exception)
				{
					// Any exception during creation, lookup, save or meta storage is reported as a
					// Failed BadRequest result carrying the exception message.
					DebugLogger.LogError(exception);
					operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.BadRequest);
					operationResult.Message = exception.Message;
				}
			}
			else
			{
				DebugLogger.LogError("Invalid parameters");
				operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.BadRequest);
			}
			DebugLogger.LogDebug("ReviewRepository.CreateRequestWorkItem::End");
			return operationResult;
		}
		#endregion
	}
}
