/*
 * Runs the job hooks and smart report generation for SmartDocs items. BeforeStartJob either runs a
 * rename, delete or move at once or, for "smartReport", turns the posted settings into a
 * SmartReportParamCollection and returns a job descriptor aimed at the service's
 * GetHMSmartReportDatasource endpoint. AfterJob and JobError then apply or roll back the outcome
 * in the session-held folder and file collection. GetSmartReportExportResult builds the same
 * parameter tree, adds user settings and posts it to the service while blocking.
 * DownloadSmartDocFile checks the exported JSON sent back by the client, deserializes it and
 * returns the generated file or a DMS result code.
 */
using HtmlAgilityPack;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Mvc;
using System.Web.Script.Serialization;

namespace torneTo.Web.UI.Areas.SmartDocs.Controllers
{
	public partial class SmartDocsController : BaseController, IFileManagement, ISearchableComponent, IWIManagment, ICountableComponent, IJobManagement, ISmartReportGenerator, IBaselineComponent, ISaveAsTemplateComponent, IVersionable, ICopyable, IRollbackable
	{
		#region IJobManagement
		/// <summary>
		/// Dispatches on the exact operation name. Unknown names return the initial Failed result.
		/// For "smartReport" no work is done here: the job runner gets a URI and a serialized
		/// payload to post itself. Exceptions are logged and swallowed, so a throw also ends as
		/// Failed.
		/// </summary>
		public OperationResult BeforeStartJob(string data, string operation)
		{
			DebugLogger.LogDebug("SmartDocsController.BeforeJobOperation(): Start");
			string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
			OperationResult result = new OperationResult(OperationStatusTypes.Failed);

			try
			{
				if (operation == "Rename")
				{
					result = Rename(data);
				}
				else if (operation == "Delete")
				{
					result = Delete(data);
				}
				else if (operation == "Move")
				{
					result = MoveItem(data);
				}
				else if (operation == "smartReport")
				{
					JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
					// data must be a JSON object whose values are all strings. A missing "UiGuid"
					// key makes the indexer below throw KeyNotFoundException, which the catch
					// turns into Failed.
					var settings = javaScriptSerializer.Deserialize<Dictionary<string, string>>(data);
					SmartReportParamCollection smartReportParam = GetSmartReportParam(settings);
					Request.Headers.Add(UI_GUID, settings["UiGuid"]);
					// The URI is built as service address + SERVICE_SMARTDOCS + path. EventResult
					// is the JSON encoding of an empty string. When GetSmartReportParam finds no
					// valid work items it returns null, and JobData is then the serialization of
					// null.
					result = new OperationResult(OperationStatusTypes.Success, new JobEventResult() { JobUri = $"{serviceAddress}{SERVICE_SMARTDOCS}/smartdoc/GetHMSmartReportDatasource", JobData = CommonUtility.Serialize(smartReportParam), EventResult = JsonConvert.SerializeObject("") });
				}
			}
			catch (Exception ex)
			{
				DebugLogger.LogError(ex);
			}
			DebugLogger.LogDebug("SmartDocsController.BeforeJobOperation(): End");
			return result;
		}
		public OperationResult AfterJob(string data, string result, string operation, string serviceOperationJobGuid, string clientData)
		{
			DebugLogger.LogDebug("SmartDocsController.AfterJob(): Start");
			OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
			try
			{
				// The session collection is read into a local and handed to the operation handler,
				// which updates it in place.
				ScItemCollection tmpCollection = SmartDocsFolderAndFileCollection;

				if (operation == "Rename")
				{

					operationResult = AfterRenameOperation(data, result, SESSION_SMARTDOCS_FOLDER_AND_FILE_SESSION, tmpCollection);

				}
				else if (operation == "Delete")
				{
					operationResult = AfterDeleteOperation(data, result, SESSION_SMARTDOCS_FOLDER_AND_FILE_SESSION, tmpCollection);
				}
				else if (operation == "Move")
				{
					operationResult = AfterMoveOperation(data, result, SESSION_SMARTDOCS_FOLDER_AND_FILE_SESSION, tmpCollection);
				}
				else if (operation == "smartReport")
				{
					operationResult = AfterSmartReportJobOperation(result);
				}
				// Written back after every branch, including smartReport and unrecognised
				// operations, so the session setter runs once per successful call.
				SmartDocsFolderAndFileCollection = tmpCollection;
			}
			catch (Exception ex)
			{
				// On any exception the caller gets Failed wrapping the raw job data and the
				// exception message instead of a thrown error.
				JsonResult jsonResult = Json(data);
				operationResult = new OperationResult(OperationStatusTypes.Failed, jsonResult)
				{
					Message = ex.Message
				};
			}
			DebugLogger.LogDebug("SmartDocsController.AfterJob(): End");
			return operationResult;
		}

		/// <summary>
		/// Undoes session changes for a failed job and always returns Failed, carrying the job data
		/// back to the client. Delete only echoes its data. Exceptions are swallowed silently, so a
		/// malformed payload yields a Failed result with no data.
		/// </summary>
		public OperationResult JobError(string data, string operation)
		{
			DebugLogger.LogDebug("SmartDocsController.JobError(): Start");
			OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
			try
			{
				if (operation == "Rename")
				{
					RenameJobData renameJobData = JsonConvert.DeserializeObject<RenameJobData>(data);
					#region Update SessionVariable
					ScItemCollection tmpCollection = SmartDocsFolderAndFileCollection;
					if (tmpCollection != null)
					{
						// The item is located by its current path. Its name is reset to OldValue,
						// and every occurrence of NewValue in its path is replaced. Example:
						// "/a/new.docx" with NewValue "new.docx" and OldValue "old.docx" becomes
						// "/a/old.docx".
						ScItem renamedItem = GetScItemByRelServerPath(renameJobData.RelServerPath, tmpCollection);

						if (renamedItem != null)
						{
							renamedItem.Name = renameJobData.OldValue;
							renamedItem.RelServerPath = renamedItem.RelServerPath.Replace(renameJobData.NewValue, renameJobData.OldValue);
							SmartDocsFolderAndFileCollection = tmpCollection;
						}
					}

					#endregion

					// The object is serialized to a string and then passed to Json, so the client
					// receives a JSON string that itself contains JSON.
					string jsonData = JsonConvert.SerializeObject(renameJobData);
					JsonResult jsonResult = Json(jsonData);
					operationResult = new OperationResult(OperationStatusTypes.Failed, jsonResult);
				}
				else if (operation == "Delete")
				{
					DeleteJobData deleteJobData = JsonConvert.DeserializeObject<DeleteJobData>(data);
					string jsonData = JsonConvert.SerializeObject(deleteJobData);
					JsonResult jsonResult = Json(jsonData);
					operationResult = new OperationResult(OperationStatusTypes.Failed, jsonResult);
				}
				if (operation == "Move")
				{
					MoveJobResult moveJobData = JsonConvert.DeserializeObject<MoveJobResult>(data);
					#region Update SessionVariable
					ScItemCollection tmpCollection = SmartDocsFolderAndFileCollection;
					if (tmpCollection != null)
					{
						// Looks the item up by OldRelServerPath and swaps RelServerPath for
						// OldRelServerPath inside its path. The session is written back only when
						// the item is found.
						ScItem renamedItem = GetScItemByRelServerPath(moveJobData.OldRelServerPath, tmpCollection);

						if (renamedItem != null)
						{
							renamedItem.RelServerPath = renamedItem.RelServerPath.Replace(moveJobData.RelServerPath, moveJobData.OldRelServerPath);
							SmartDocsFolderAndFileCollection = tmpCollection;
						}
					}

					#endregion

					string jsonData = JsonConvert.SerializeObject(moveJobData);
					JsonResult jsonResult = Json(jsonData);
					operationResult = new OperationResult(OperationStatusTypes.Failed, jsonResult);
				}
			}
			catch (Exception)
			{
			}
			DebugLogger.LogDebug("SmartDocsController.JobError(): End");
			return operationResult;
		}
		#endregion

		#region ISmartReportGenerator 
		/// <summary>
		/// Any incoming isAllowedTestApiWork value is discarded and recomputed. It is true only
		/// when the given licInfo, or the controller's LicenseInformation if licInfo is null, lists
		/// the exact feature "torneTo.Web.TestManagementAPI".
		/// </summary>
		public OperationResult GetSmartReportExportResult(string data, string component, string tokenKey, float timeZoneOffset, string paramater, bool isGetHtml = false, bool isAllowedTestApiWork = false, LicenseInfo licInfo = null)
		{
			DebugLogger.LogDebug("SmartDocsController.GetHtml: Start");
			OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
			JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
			// Deserialization sits outside the try, so malformed data throws to the caller instead
			// of returning Failed.
			var settings = javaScriptSerializer.Deserialize<Dictionary<string, string>>(data);
			try
			{
				isAllowedTestApiWork = false;
				if (licInfo == null)
				{
					LicenseInfo _LicenseInformation = LicenseInformation;
					if (_LicenseInformation?.AllowedFeatures?.Any(x => x.Equals("torneTo.Web.TestManagementAPI")) == true)
					{
						isAllowedTestApiWork = true;
					}
				}
				else
				{
					if (licInfo?.AllowedFeatures?.Any(x => x.Equals("torneTo.Web.TestManagementAPI")) == true)
					{
						isAllowedTestApiWork = true;
					}
				}
				ExportFileResult result = GetSmartReport(settings, paramater, tokenKey, isGetHtml, timeZoneOffset, isAllowedTestApiWork);
				if (result == null)
				{
					// A null result means the service call did not produce a report.
					// mLastExceptionDetails is the field GetSmartReportDataFromService fills when
					// the service answers with an error body.
					string message = mLastExceptionDetails != null ? ExceptionHelper.ReportException(mLastExceptionDetails) : null;
					operationResult.Message = message;
				}
				else
				{
					operationResult = new OperationResult(OperationStatusTypes.Success, result);
				}
			}
			catch (Exception ex)
			{
				DebugLogger.LogError(ex);
				operationResult.Message = ex.Message;
			}
			DebugLogger.LogDebug("SmartDocsController.GetHtml: End");
			return operationResult;
		}
		#endregion

		#region ISmartReportGenerator count
		/// <summary>
		/// Always reports Success with no payload; both arguments are ignored.
		/// </summary>
		public OperationResult GetSmartReportCount(string data, string component)
		{
			DebugLogger.LogDebug("SmartDocsController.GetSmartReportCount() :: Start");
			OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
			DebugLogger.LogDebug("SmartDocsController.GetSmartReportCount() :: End");
			return operationResult;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Parses the "workitemIds" setting as a JSON array of SmartDocsReport trees and converts
		/// it to parameter trees. It also collects each work item id with its revision. A
		/// deserialization failure is logged and leaves the result null. The other keys are read
		/// outside the try, so once valid items exist a missing isVersionOpened, workItemUrl,
		/// reportPath or cssPath key throws to the caller.
		/// </summary>
		private SmartReportParamCollection GetSmartReportParam(Dictionary<string, string> settings)
		{
			DebugLogger.LogDebug("SmartDocsController.GetSmartReportParam: Start");
			SmartReportParamCollection smartReportParam = null;
			List<int> allWiIds = new List<int>();
			List<int> allRevIds = new List<int>();
			List<SmartReportParam> wItemHierarchy = null;
			try
			{
				string workItemIdJsonKey = "workitemIds";
				JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
				List<SmartDocsReport> allWiHierarchy = javaScriptSerializer.Deserialize<List<SmartDocsReport>>(settings[workItemIdJsonKey]);
				Dictionary<int, int> wiRevIDs = new Dictionary<int, int>();
				wItemHierarchy = CreateSmartReportParam(allWiHierarchy, ref wiRevIDs);
				if (wiRevIDs != null && wiRevIDs.Count > 0)
				{
					// Dictionary keeps Keys and Values in matching order, so AllWorkItemIDs[i]
					// pairs with AllWorkItemRevisions[i]. Example: {7:3, 9:-1} gives ids [7,9] and
					// revisions [3,-1].
					allWiIds = wiRevIDs.Keys.ToList();
					allRevIds = wiRevIDs.Values.ToList();
				}
			}
			catch (Exception ex)
			{
				DebugLogger.LogError(ex, "Deserializing object");
			}

			if (wItemHierarchy != null && wItemHierarchy.Count > 0)
			{
				bool isVersionOpened = false;
				// A value that is present but not parseable, such as "yes", leaves isVersionOpened
				// false.
				bool.TryParse(settings["isVersionOpened"], out isVersionOpened);
				smartReportParam = new SmartReportParamCollection();
				smartReportParam.WorkItemList = wItemHierarchy;
				smartReportParam.DefaultWorkItemURL = settings["workItemUrl"];
				smartReportParam.ReportFilePath = settings["reportPath"];
				smartReportParam.CssFilePath = settings["cssPath"];
				smartReportParam.AllWorkItemIDs = allWiIds;
				smartReportParam.AllWorkItemRevisions = allRevIds;
				smartReportParam.isRevisionedBasedReport = isVersionOpened;
			}
			DebugLogger.LogDebug("SmartDocsController.GetSmartReportParam: End");
			return smartReportParam;
		}
		/// <summary>
		/// Returns null for a null or empty list. Otherwise it returns a list, possibly empty,
		/// holding the converted nodes. Nodes with a non-positive id are dropped together with
		/// their whole link subtree.
		/// </summary>
		private List<SmartReportParam> CreateSmartReportParam(List<SmartDocsReport> wiHierarchy, ref Dictionary<int, int> wiRevIds)
		{
			DebugLogger.LogStart(nameof(SmartDocsController), nameof(CreateSmartReportParam) + " Collection");
			List<SmartReportParam> param = null;
			if (wiHierarchy == null || wiHierarchy.Count == 0)
			{
				return param;
			}

			param = new List<SmartReportParam>();
			SmartReportParam smartParam = null;
			for (int i = 0; i < wiHierarchy.Count; i++)
			{
				smartParam = CreateSmartReportParam(wiHierarchy[i], ref wiRevIds);
				if (smartParam != null && smartParam.WorkItemId > 0)
				{
					param.Add(smartParam);
				}
			}
			DebugLogger.LogEnd(nameof(SmartDocsController), nameof(CreateSmartReportParam) + " Collection");
			return param;
		}

		/// <summary>
		/// Converts one node and recurses into its links through the list overload. A null or empty
		/// links list gives null Links. A revision of zero or less is stored as -1.
		/// </summary>
		private SmartReportParam CreateSmartReportParam(SmartDocsReport wiHierarchy, ref Dictionary<int, int> wiRevIds)
		{
			DebugLogger.LogStart(nameof(SmartDocsController), nameof(CreateSmartReportParam));
			SmartReportParam param = null;
			if (wiHierarchy == null || wiHierarchy.WorkItemId <= 0)
			{
				DebugLogger.LogDebug("no data exists");
				DebugLogger.LogEnd(nameof(SmartDocsController), nameof(CreateSmartReportParam));
				return param;
			}

			param = new SmartReportParam();
			param.WorkItemId = wiHierarchy.WorkItemId;
			param.WorkItemRevisionId = wiHierarchy.RevisionId > 0 ? wiHierarchy.RevisionId : -1;
			param.WorkItemUpdateId = wiHierarchy.UpdateId;
			// Only the first revision seen for an id is kept, in depth-first order. Example: id 5
			// with revision 3 at the root and again as a link with revision 0 leaves 5→3.
			if (wiRevIds != null && !wiRevIds.ContainsKey(param.WorkItemId))
			{
				wiRevIds.Add(param.WorkItemId, param.WorkItemRevisionId);
			}
			param.Links = CreateSmartReportParam(wiHierarchy.links, ref wiRevIds);

			DebugLogger.LogEnd(nameof(SmartDocsController), nameof(CreateSmartReportParam));
			return param;
		}

		/// <summary>
		/// Rebuilds the parameter tree and copies the settings again. It also adds the HTML flag,
		/// the test API flag, version, review, signature and row selections, and user date and time
		/// preferences. If no valid work items exist, null is still posted to the service.
		/// </summary>
		private ExportFileResult GetSmartReport(Dictionary<string, string> settings, string paramater, string tokenKey, bool getHtml, float timeZoneOffset, bool isAllowedTestApiWork = false)
		{
			DebugLogger.LogStart(nameof(SmartDocsController), nameof(GetSmartReport));

			SmartReportParamCollection smartReportParam = GetSmartReportParam(settings);
			bool isVersionOpened = false;
			if (smartReportParam != null && smartReportParam.WorkItemList != null && smartReportParam.WorkItemList.Count > 0)
			{
				bool.TryParse(settings["isVersionOpened"], out isVersionOpened);
				smartReportParam.DefaultWorkItemURL = settings["workItemUrl"];
				smartReportParam.ReportFilePath = settings["reportPath"];
				smartReportParam.CssFilePath = settings["cssPath"];
				smartReportParam.GetHtml = getHtml;
				smartReportParam.IsAllowedTestApiWork = isAllowedTestApiWork;
				smartReportParam.IsVersionOpened = isVersionOpened;
				smartReportParam.OpenedVersionId = settings["openedVersionId"];
				smartReportParam.FilePath = settings["filePath"];
				smartReportParam.ReviewId = settings["reviewId"];
				smartReportParam.AddSignature = settings["addSignature"];
				smartReportParam.TestConfigurationIdsList = settings["selectedRowsIds"];

				smartReportParam.UserDateTimeFormat = GetDateTimePattern(null);
				smartReportParam.UserTimeZoneOffset = GetTimeZoneOffsetByUtcSetting(null, null);
				smartReportParam.UserIsTimeStampShow = GetTimeStampShowSetting();
				smartReportParam.isRevisionedBasedReport = smartReportParam.IsVersionOpened;
				// The report is treated as revision based when a version is opened, or when
				// reviewId is set to anything except "0" or "-1". Example: isVersionOpened "false"
				// with reviewId "42" gives true; reviewId "0" gives false.
				if (!smartReportParam.isRevisionedBasedReport && !string.IsNullOrEmpty(smartReportParam.ReviewId) && smartReportParam.ReviewId != "0" && smartReportParam.ReviewId != "-1")
				{
					smartReportParam.isRevisionedBasedReport = true;
				}
			}
			// Blocks on the async call with .Result, so this request thread waits up to the
			// 120-minute client timeout.
			ExportFileResult result = GetSmartReportDataFromService(smartReportParam, paramater, tokenKey, timeZoneOffset).Result;

			DebugLogger.LogEnd(nameof(SmartDocsController), nameof(GetSmartReport));

			return result;
		}

		/// <summary>
		/// Posts the parameter collection as JSON, with the time zone offset as a query value. A
		/// null tokenKey falls back to the controller's TokenKey. The URL is fully built from
		/// serviceAddress, so BaseAddress does not change where the request goes. Any failure is
		/// logged and null is returned.
		/// </summary>
		private async Task<ExportFileResult> GetSmartReportDataFromService(SmartReportParamCollection workItemInfos, string paramater, string tokenKey, float timeZoneOffset)
		{
			DebugLogger.LogDebug("SmartDocsController.GetHierarchyData: Start");

			if (tokenKey == null)
				tokenKey = TokenKey;

			string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
			ExportFileResult result = null;
			try
			{
				using (HttpClient client = new HttpClient())
				{
					client.BaseAddress = new Uri(serviceAddress);

					client.DefaultRequestHeaders.Accept.Clear();
					client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
					client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
					client.Timeout = TimeSpan.FromMinutes(120);
					string relativePath = string.Format("{0}{1}/smartdoc/GetHMSmartReportDatasource?tzoffset=" + timeZoneOffset, serviceAddress, SERVICE_SMARTDOCS);
					HttpResponseMessage response = client.PostAsJsonAsync<SmartReportParamCollection>(relativePath, workItemInfos).Result;
					if (response.IsSuccessStatusCode)
					{
						result = await response.Content.ReadAsAsync<ExportFileResult>();
						JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
						// paramater must be a JSON object with a "DocFormat" key. If parsing or
						// that lookup throws, the catch logs it, but result has already been
						// assigned and is still returned.
						var settings = javaScriptSerializer.Deserialize<Dictionary<string, string>>(paramater);
						string docFormatsValues = settings["DocFormat"];
						List<string> docFormatList = docFormatsValues.Split(',').ToList();
					}
					else
					{
						// The error body is read as ExceptionDetails. If that yields null,
						// EnsureSuccessStatusCode throws HttpRequestException, which is caught and
						// logged. Either way result stays null.
						mLastExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>();
						if (mLastExceptionDetails == null)
						{
							response.EnsureSuccessStatusCode();
						}
						else
						{
							DebugLogger.LogError(mLastExceptionDetails.Details);
						}
					}
				}
			}
			catch (AggregateException aggregateException)
			{
				// Blocking with .Result wraps failures in AggregateException, so the inner
				// exception is logged when present.
				DebugLogger.LogError(aggregateException.InnerException ?? aggregateException);
			}
			catch (Exception exception)
			{
				DebugLogger.LogError(exception);
			}

			DebugLogger.LogDebug("SmartDocsController.GetHierarchyData: End");

			return result;
		}	
		/// <summary>
		/// Flattens a tree in depth-first pre-order into the caller's list, which must be non-null.
		/// Example: A linking to [B→[C], D] appends A, B, C, D.
		/// </summary>
		private void GetSmartReportParamFlatListFromHirarchy(SmartReportParam hirarchyParam, ref List<SmartReportParam> flatLstParam)
		{
			DebugLogger.LogDebug("SmartDocsController.GetSmartReportParamFlatListFromHirarchy: Start");
			try
			{
				if (hirarchyParam != null)
				{
					flatLstParam.Add(hirarchyParam);
					if (hirarchyParam.Links != null && hirarchyParam.Links.Count > 0)
					{
						foreach (SmartReportParam linkParam in hirarchyParam.Links)
						{
							GetSmartReportParamFlatListFromHirarchy(linkParam, ref flatLstParam);
						}
					}
				}
			}
			catch (Exception ex)
			{
				DebugLogger.LogError(ex);
			}

			DebugLogger.LogDebug("SmartDocsController.GetSmartReportParamFlatListFromHirarchy: End");
		}

		/// <summary>
		/// Decides whether a "$type" name may be deserialized. Arrays are judged by their element
		/// type. Closed generic types from System.Collections.Generic pass only if every type
		/// argument passes. Otherwise only primitives, string, or types from
		/// SmartDocExportFileInfo's assembly pass. Example: List&lt;string&gt; passes;
		/// Dictionary&lt;string, object&gt; fails because object matches none of these.
		/// </summary>
		private static bool IsExportType(Type type)
		{
			if (type == null)
			{
				return false;
			}
			if (type.IsArray)
			{
				return IsExportType(type.GetElementType());
			}
			if (type.IsGenericType && !type.IsGenericTypeDefinition && type.Namespace == "System.Collections.Generic")
			{
				return type.GetGenericArguments().All(IsExportType);
			}
			return type.IsPrimitive || type == typeof(string) || type.Assembly == typeof(SmartDocExportFileInfo).Assembly;
		}

		/// <summary>
		/// Posts filePath as a JSON string body, with the version flag and id in the query, and a
		/// 10-minute timeout. Only a success response with a body replaces the returned JsonResult.
		/// On any other outcome an empty JsonResult with null Data is returned.
		/// </summary>
		public async Task<JsonResult> GetSmartDocsReport(string filePath, bool isVersionOpened, string openedversionId)
		{
			DebugLogger.LogDebug("SmartDocsController.GetSmartDocsReport: Start");
			SmartDocsReport smartDocsReport = new SmartDocsReport();
			JsonResult jsonResult = new JsonResult();


			string relativeURl = string.Format("/smartdoc/getSmartDocsReport?isversionopened=" + isVersionOpened + "&openedversionId=" + openedversionId);
			string abslolateUrl = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_SMARTDOCS, relativeURl);
			try
			{
				using (var client = new HttpClient())
				{
					client.BaseAddress = new Uri(mServiceAddress);

					client.DefaultRequestHeaders.Accept.Clear();
					client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
					client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
					client.Timeout = TimeSpan.FromMinutes(10);
					HttpResponseMessage response = client.PostAsJsonAsync<string>(abslolateUrl, filePath).Result;
					if (response.IsSuccessStatusCode)
					{
						string strData = response.Content.ReadAsStringAsync().Result;
						if (strData == null)
						{
							DebugLogger.LogDebug("(SmartDocsController) Service response str is null");
						}
						else
						{
							DebugLogger.LogDebug("(SmartDocsController) Service Response str : " + strData);
							smartDocsReport = CommonUtility.Deserialize<SmartDocsReport>(strData);
							// AllowGet lets the result be returned to GET requests as well as
							// POST.
							jsonResult = Json(new CustomJSonClass<bool, SmartDocsReport>(success: true, result: smartDocsReport), JsonRequestBehavior.AllowGet);

						}
					}
					else
					{
						
							// Errors go to mLastExceptionOccured, a different field from the one
							// GetSmartReportDataFromService sets.
							mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
							if (mLastExceptionOccured == null)
							{
								response.EnsureSuccessStatusCode();
							}
							else
							{
								DebugLogger.LogError(mLastExceptionOccured.Details);
							}
						
					}
				}
			}
			catch (AggregateException aggregateException)
			{
				DebugLogger.LogError(aggregateException.InnerException ?? aggregateException);
			}
			catch (Exception exception)
			{
				DebugLogger.LogError(exception);
			}

			DebugLogger.LogDebug("SmartDocsController.GetSmartDocsReport: End");

			return jsonResult;
		}


		/// <summary>
		/// Steps run in a fixed order: decode, pattern checks, "$type" checks, then
		/// deserialization. TypeNameHandling.All makes Json.NET create whatever type each "$type"
		/// names, so the type check must come before DeserializeObject.
		/// </summary>
		[FileDownload("fileDownload", "/")]
		public ActionResult DownloadSmartDocFile(FileDownloadPluginParameters parameters, string displayPropertiesKey)
		{
			DebugLogger.LogDebug("SmartDocsController.DownloadSmartDocFile: Start");
			try
			{
				string uiGuid = parameters.UiGuid;
				if (!string.IsNullOrEmpty(uiGuid))
				{
					Request.Headers.Add(UI_GUID, uiGuid);
				}
				JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
				{
					TypeNameHandling = TypeNameHandling.All
				};
				// parameters.Html carries HTML-encoded JSON text, which must be decoded before it
				// can be parsed.
				string encodedHtml = System.Web.HttpUtility.HtmlDecode(parameters.Html);

				if (parameters?.SystemProperties != null)
				{
					parameters.SystemProperties = System.Web.HttpUtility.HtmlDecode(parameters.SystemProperties);
				}

				if (parameters?.DocumentProperties != null)
				{
					parameters.DocumentProperties = System.Web.HttpUtility.HtmlDecode(parameters.DocumentProperties);
				}

				// All three decoded inputs are screened. Any match aborts with a fixed message,
				// which the catch recognises and rethrows.
				if (HtmlPageSecurityValidator.ContainsMaliciousContent(encodedHtml, out List<string> detectedPatterns))
				{
					if (detectedPatterns != null && detectedPatterns.Count > 0)
					{
						DebugLogger.LogInfo($"Potentially malicious patterns detected in HTML content: {string.Join(", ", detectedPatterns)}");
					}
					throw new InvalidOperationException("The selected file contains potentially unsafe or malicious HTML content and cannot be previewed.");
				}
				if (HtmlPageSecurityValidator.ContainsMaliciousContent(parameters.DocumentProperties, out detectedPatterns))
				{
					if (detectedPatterns != null && detectedPatterns.Count > 0)
					{
						DebugLogger.LogInfo($"Potentially malicious patterns detected in parameters.DocumentProperties content: {string.Join(", ", detectedPatterns)}");
					}
					throw new InvalidOperationException("The selected file contains potentially unsafe or malicious HTML content and cannot be previewed.");
				}
				if (HtmlPageSecurityValidator.ContainsMaliciousContent(parameters.SystemProperties, out detectedPatterns))
				{
					if (detectedPatterns != null && detectedPatterns.Count > 0)
					{
						DebugLogger.LogInfo($"Potentially malicious patterns detected in parameters.SystemProperties content: {string.Join(", ", detectedPatterns)}");
					}
					throw new InvalidOperationException("The selected file contains potentially unsafe or malicious HTML content and cannot be previewed.");
				}

				JToken exportInfoToken = JToken.Parse(encodedHtml);
				// Every "$type" property at any depth is checked. Type.GetType with throwOnError
				// false returns null for names it cannot resolve, and IsExportType rejects null,
				// so an unknown type name also blocks the download.
				if (exportInfoToken is JContainer exportInfoContainer && exportInfoContainer.Descendants().OfType<JProperty>().Any(p => p.Name == "$type" && !IsExportType(Type.GetType((string)p.Value, false))))
				{
					throw new InvalidOperationException("Unable to download file");
				}

				SmartDocExportFileInfo smartDocExportFileInfo = JsonConvert.DeserializeObject<SmartDocExportFileInfo>(encodedHtml, jsonSerializerSettings);
				// Template settings apply only to docx, rtf and pdf, compared with exact case
				// under the current culture.
				if (string.Compare(parameters.DocFormat, ExportFiletOutputType.docx.ToString(), StringComparison.CurrentCulture) == 0 || string.Compare(parameters.DocFormat, ExportFiletOutputType.rtf.ToString(), StringComparison.CurrentCulture) == 0 || string.Compare(parameters.DocFormat, ExportFiletOutputType.pdf.ToString(), StringComparison.CurrentCulture) == 0)
				{
					if (parameters.TemplateName != null)
					{
						smartDocExportFileInfo.TemplateName = parameters.TemplateName;
					}

					if (parameters.TemplatePath != null)
					{
						// TemplatePath arrives base64url-encoded and encrypted; it is decoded
						// first and then decrypted.
						smartDocExportFileInfo.TemplatePath = CommonUtility.DecryptString(CommonController.FromBase64UrlDecode(parameters.TemplatePath), "<PASSPHRASE>", "<SALT>", "MD5", 3, "<INIT_VECTOR>", 256);
					}
				}
				if (parameters.DocumentProperties != null)
				{
					smartDocExportFileInfo.DocumentProperties = parameters.DocumentProperties;
				}
				if (parameters.SystemProperties != null)
				{
					smartDocExportFileInfo.SystemProperties = parameters.SystemProperties;
				}
				if (parameters.IsSaveInDMS)
				{
					smartDocExportFileInfo.IsSaveInDMS = parameters.IsSaveInDMS;
					smartDocExportFileInfo.RepoFolderPath = parameters.RepoFolderPath;
					smartDocExportFileInfo.DocName = parameters.ReportName;
					smartDocExportFileInfo.IsOverWrite = parameters.IsOverWrite;
					// DocType is set only when DocFormat matches an ExportFiletOutputType name;
					// otherwise it keeps its deserialized value.
					if (Enum.TryParse(parameters.DocFormat, out ExportFiletOutputType exportFiletOutputType))
					{
						smartDocExportFileInfo.DocType = exportFiletOutputType;
					}
				}
				// Blocks on the export task; a failure surfaces as an AggregateException, and the
				// catch logs its inner exception.
				ExportFileResult exportFileResult = GetSmartDocFileTask(smartDocExportFileInfo, displayPropertiesKey).Result;
				if (parameters.IsSaveInDMS)
				{
					// In DMS mode the service's Code is returned as plain content with status 200,
					// whatever Success says.
					Response.StatusCode = 200;
					return Content(exportFileResult.Code);
				}
				if (exportFileResult.Success)
				{
					DebugLogger.LogDebug("SmartDocsController.DownloadSmartDocFile: End");
					// The download name is FileName + "." + ReportOutputType, for example
					// "Report.pdf".
					return File(exportFileResult.FileBytes, "application/octet-stream", exportFileResult.FileName + "." + exportFileResult.ReportOutputType);
				}
				else
				{
					throw new Exception("Unable to download file");
				}

			}
			catch (Exception ex)
			{
				DebugLogger.LogDebug("SmartDocsController.DownloadSmartDocFile: End");
				DebugLogger.LogError(ex.InnerException ?? ex);
				// Every failure is rethrown as a plain Exception. Only the malicious-content case
				// keeps its own message, matched on the exact text thrown above with its final
				// period and rethrown without it.
				if(string.Equals(ex.Message , "The selected file contains potentially unsafe or malicious HTML content and cannot be previewed."))
				{
					throw new Exception("The selected file contains potentially unsafe or malicious HTML content and cannot be previewed");
				}
				else
				{
					throw new Exception("Unable to download file");
				}
			}
		}

		#endregion
	}
}
