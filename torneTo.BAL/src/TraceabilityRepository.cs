/*
 * Wraps calls on persistenceServer.ServerElements that build traceability grids and horizontal
 * matrix data sources, list test plans and suites, read test API configuration and attachments,
 * and export smart reports. Most methods time the call with a Stopwatch and log the elapsed time
 * at debug level. The horizontal matrix methods first read collectionName and collectionId from
 * the server settings, get a date-time pattern and a timestamp-display flag from CommonUtility,
 * and pass both to the server call. The query-type overload sends SmartDocs queries to
 * GetHorizontalMatrixDataSourceForSmartDoc, which loads the SmartDocs file named by the field's
 * Tag. GenerateHMSmartReportDatasource gets work items through GetServerElements, renders them as
 * HTML, and, unless only HTML is asked for, turns that HTML into document bytes.
 */
using HtmlAgilityPack;
using torneTo.BAL.Repositories;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Persistence;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web;

namespace torneTo.BAL {
	/// <summary>
	/// Holds no instance state: every member is static, and each call gets the persistence server
	/// it works against as an argument.
	/// </summary>
	public static class TraceabilityRepository {

		/// <summary>
		/// Passes the query-type field unchanged to the server and logs the call's minutes, seconds
		/// and milliseconds.
		/// </summary>
		public static TraceabilityGridDataSource GetTraceabilityGridDataSource(IPersistenceServer persistenceServer, TraceabilityMatrixQueryTypeField tmCustomField) {
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			TraceabilityGridDataSource ret = persistenceServer.ServerElements.GetTraceabilityGridDataSource(tmCustomField);
			stopwatch.Stop();
			Utility.Log(LogLevel.Debug, string.Format("Time taken From Tfs Lib to get work items from query is: {0}min:{1}sec:{2}mil", stopwatch.Elapsed.Minutes, stopwatch.Elapsed.Seconds, stopwatch.Elapsed.Milliseconds));
			return ret;
		}

		/// <summary>
		/// The log shows only whole minutes and seconds, so a call that takes less than a second is
		/// logged as 0Mins and 0secs.
		/// </summary>
		public static TraceabilityGridDataSource GetTraceabilityGridDataSource(IPersistenceServer persistenceServer, TraceabilityMatrixCustomeFields tmCustomeFields) {
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			TraceabilityGridDataSource ret = null;
			ret = persistenceServer.ServerElements.GetTraceabilityGridDataSource(tmCustomeFields);
			stopwatch.Stop();
			Utility.Log(LogLevel.Debug, "Time taken From Tfs Lib to get work items from query with rowWIType: " + "(" + tmCustomeFields.rowWIType + ")" + " and colWIType: " + "(" + tmCustomeFields.colWIType + ")" + " is: " + stopwatch.Elapsed.Minutes + "Mins and " + stopwatch.Elapsed.Seconds + "secs.");
			return ret;
		}

		public static HorizontalMatrixDataSource GetHorizontalMatrixDataSource(IPersistenceServer persistenceServer, List<HorizontalMatrixCustomField> hmCustomFields, float tzoffset = 0) {
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			// The as cast gives null when the stored setting is not a string, and that null is
			// then passed on to the CommonUtility lookups.
			String collectionName = persistenceServer.ServerSettings.Settings["collectionName"] as string;
			String collectionId = persistenceServer.ServerSettings.Settings["collectionId"] as string;
			string dateTimePattren = CommonUtility.GetDateTimePattern(collectionId, collectionName);
			bool AddTimeStampShowSetting = CommonUtility.GetTimeStampShowSetting(collectionId, collectionName);
			HorizontalMatrixDataSource toRet = persistenceServer.ServerElements.GetHorizontalMatrixDataSource(hmCustomFields, dateTimePattren, tzoffset,AddTimeStampShowSetting);
			stopwatch.Stop();
			Utility.Log(LogLevel.Debug, "Time taken From Tfs Lib to get work items of types: " + "(" + hmCustomFields + ")" + " is: " + stopwatch.Elapsed.Minutes + "Mins and " + stopwatch.Elapsed.Seconds + "secs.");
			return toRet;
		}
		/// <summary>
		/// Same setup as GetHorizontalMatrixDataSource for custom fields, but it calls the server's
		/// test-reporting variant.
		/// </summary>
		public static HorizontalMatrixDataSource GetHorizontalMatrixTestReporting(IPersistenceServer persistenceServer, List<HorizontalMatrixCustomField> hmCustomFields, float tzoffset = 0) {
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			String collectionName = persistenceServer.ServerSettings.Settings["collectionName"] as string;
			String collectionId = persistenceServer.ServerSettings.Settings["collectionId"] as string;
			string dateTimePattren = CommonUtility.GetDateTimePattern(collectionId, collectionName);
			bool AddTimeStampShowSetting = CommonUtility.GetTimeStampShowSetting(collectionId, collectionName);
			HorizontalMatrixDataSource toRet = persistenceServer.ServerElements.GetHorizontalMatrixTestReporting(hmCustomFields, dateTimePattren, tzoffset,AddTimeStampShowSetting);
			stopwatch.Stop();
			Utility.Log(LogLevel.Debug, "Time taken From Tfs Lib to get work items of types: " + "(" + hmCustomFields + ")" + " is: " + stopwatch.Elapsed.Minutes + "Mins and " + stopwatch.Elapsed.Seconds + "secs.");
			return toRet;
		}


		/// <summary>
		/// WIQL query that selects id, type, title, assignee, state and tags of Test Plan work
		/// items in the project whose State is not empty.
		/// </summary>
		private const string planQuery = @"SELECT [System.Id],[System.WorkItemType],[System.Title],[System.AssignedTo],[System.State],[System.Tags] FROM workitems WHERE [System.TeamProject] = '@project' AND [System.WorkItemType] = 'Test Plan' AND [System.State] <> ''"; 
		public static List<ItemHierarchy> GetTesplansOfProject(IPersistenceServer persistenceServer) {
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			// Only Id and Name of each returned item are kept. They are copied into ItemHierarchy
			// entries in query order.
			var queryResult = persistenceServer.ServerElements.GetByFlatQuery(planQuery, false);
			var testPlans = new List<ItemHierarchy>();
			for (int i = 0; i < queryResult.Length; i++) {
				var item = queryResult[i];
				var planData = new ItemHierarchy();
				planData.id = item.Id; planData.title = item.Name;
				testPlans.Add(planData);
            }
			stopwatch.Stop();
			Utility.Log(LogLevel.Debug, "Time taken From Tfs Lib to get work items of types: " +"()" + " is: " + stopwatch.Elapsed.Minutes + "Mins and " + stopwatch.Elapsed.Seconds + "secs.");
			return testPlans;
		}
		public static List<ItemHierarchy> GetTestSuiteByPlanId(IPersistenceServer persistenceServer,int planId)
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			// The server resolves the suites of the given plan id. This method only adds timing
			// and logging around that call.
			List<ItemHierarchy> suits = persistenceServer.ServerElements.GetTestSuitesByPlanId(planId);
			stopwatch.Stop();
			Utility.Log(LogLevel.Debug, "Time taken From Tfs Lib to get work items of types: " + "()" + " is: " + stopwatch.Elapsed.Minutes + "Mins and " + stopwatch.Elapsed.Seconds + "secs.");
			return suits;
		
		}
		/// <summary>
		/// Brackets the call with DebugLogger start and end entries as well as the Stopwatch timing
		/// log.
		/// </summary>
		public static TestRunInputParameter GetTestApiConfigurationofOrganization(IPersistenceServer persistenceServer)
        {
			DebugLogger.LogStart("TraceabilityRepository", "GetTestApiConfigurationofOrganization");
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			TestRunInputParameter project = persistenceServer.ServerElements.GetTestApiConfigurationofOrganization();
			stopwatch.Stop();
			Utility.Log(LogLevel.Debug, "Time taken From Tfs Lib to get TestApiConfigurationofOrganization: " + "()" + " is: " + stopwatch.Elapsed.Minutes + "Mins and " + stopwatch.Elapsed.Seconds + "secs.");
			DebugLogger.LogEnd("TraceabilityRepository", "GetTestApiConfigurationofOrganization");
			return project;
		}
		public static HorizontalMatrixDataSource GetHorizontalMatrixDataSource(IPersistenceServer persistenceServer, HorizontalMatrixQueryTypeField hmQueryTypeField, float tzoffset = 0) {
			HorizontalMatrixDataSource toRet = null;
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			String collectionName = persistenceServer.ServerSettings.Settings["collectionName"] as string;
			String collectionId = persistenceServer.ServerSettings.Settings["collectionId"] as string;
			string dateTimePattren = CommonUtility.GetDateTimePattern(collectionId, collectionName);
			bool AddTimeStampShowSetting = CommonUtility.GetTimeStampShowSetting(collectionId, collectionName);
			// A null hmQueryTypeField fails this check and is passed to the server in the else
			// branch. Only a non-null field whose QueryType equals the SmartDocs name takes the
			// SmartDoc path.
			if ((hmQueryTypeField != null) && (hmQueryTypeField.QueryType == FileType.SmartDocs.ToString())) 
            {
				// The SmartDoc path reads the date pattern and timestamp flag again by itself, and
				// it is given an offset of 0, not the caller's tzoffset.
				toRet = GetHorizontalMatrixDataSourceForSmartDoc(persistenceServer, hmQueryTypeField,0);
			}
            else {
				toRet = persistenceServer.ServerElements.GetHorizontalMatrixDataSource(hmQueryTypeField, dateTimePattren, tzoffset,AddTimeStampShowSetting);
			}
			stopwatch.Stop();
			Utility.Log(LogLevel.Debug, "Time taken From Tfs Lib to get work items from query with queryGuid: " + hmQueryTypeField + " is: " + stopwatch.Elapsed.Minutes + "Mins and " + stopwatch.Elapsed.Seconds + "secs.");
			return toRet;

		}
		/// <summary>
		/// Returns null when the input is rejected, when the SmartDocs file or its meta info cannot
		/// be found, or when the server returns null.
		/// </summary>
		public static HorizontalMatrixDataSource GetHorizontalMatrixDataSourceForSmartDoc(IPersistenceServer persistenceServer, HorizontalMatrixQueryTypeField hmQueryTypeField, float tzoffset = 0, IList<string> typeMapping  = null) {
			DebugLogger.LogStart("TraceabilityRepository", "GetHorizontalMatrixDataSourceForSmartDoc");
			// Rejects a null field, empty CustomRows, a non-SmartDocs query type or an empty Tag,
			// and logs the end marker before returning null, so the start and end log entries stay
			// paired.
			if ((hmQueryTypeField == null) || (hmQueryTypeField.CustomRows == null) || (hmQueryTypeField.CustomRows.Count == 0) || (hmQueryTypeField.QueryType != FileType.SmartDocs.ToString()) || (string.IsNullOrEmpty(hmQueryTypeField.Tag))) {
				DebugLogger.LogDebug("Invalid input parameters");
				DebugLogger.LogEnd("TraceabilityRepository", "GetHorizontalMatrixDataSourceForSmartDoc");
				return null;
			}
			
			HorizontalMatrixDataSource toRet = null;
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			SmartDocsRepository smartDocsRepository = new SmartDocsRepository(persistenceServer, FileType.SmartDocs.ToString(), null);
			String collectionId = persistenceServer.ServerSettings.Settings["collectionId"] as string;
			// new Guid throws when collectionId is null or not in a GUID format, and this happens
			// before any file lookup.
			Guid collectionGuid = new Guid(collectionId);
			String collectionName = persistenceServer.ServerSettings.Settings["collectionName"] as string;
			string dateTimePattren = CommonUtility.GetDateTimePattern(collectionId, collectionName);
			bool AddTimeStampShowSetting = CommonUtility.GetTimeStampShowSetting(collectionId, collectionName);
			// The field's Tag is used as the path of the SmartDocs file to load.
			SmartDocsFile smartDocFile = smartDocsRepository.GetSmartDocFile(hmQueryTypeField.Tag, false);
			// A missing file or missing meta info is only logged. toRet stays null, but the timing
			// log and end marker are still written.
			if (smartDocFile == null || smartDocFile.SmartDocsMetaInfo == null) {
				DebugLogger.LogDebug("smartDocMetaInfo is null against path:" + hmQueryTypeField.Tag);
			}
			else {
				// The loaded SmartDocs file goes to the server together with the field. The offset
				// passed here is 0, whatever tzoffset was given.
				toRet = persistenceServer.ServerElements.GetHorizontalMatrixDataSource(hmQueryTypeField, smartDocFile, dateTimePattren, 0, AddTimeStampShowSetting);
			}
			stopwatch.Stop();
			Utility.Log(LogLevel.Debug, "Time taken From Tfs Lib to get work items from query with queryGuid: " + hmQueryTypeField + " is: " + stopwatch.Elapsed.Minutes + "Mins and " + stopwatch.Elapsed.Seconds + "secs.");
            DebugLogger.LogEnd("TraceabilityRepository", "GetHorizontalMatrixDataSourceForSmartDoc");
			return toRet;
		}
		/// <summary>
		/// Forwards the run, result and attachment ids to the server with no timing, only start and
		/// end log entries.
		/// </summary>
		public static AttachmentInfo GetTestResultAttachmentContent(IPersistenceServer persistenceServer,int runId,int resultId,int attachmentId)
        {
			DebugLogger.LogStart("TraceabilityRepository", "GetTestResultAttachmentContent");
			var attachmentDetails = persistenceServer.ServerElements.GetTestResultAttachmentContent(runId,resultId,attachmentId);
			DebugLogger.LogEnd("TraceabilityRepository", "GetTestResultAttachmentContent");
			return attachmentDetails;
		}
		/// <summary>
		/// Same settings lookup as the other matrix methods, but it takes a list of query-based
		/// type fields and hands the whole list to the server in one call.
		/// </summary>
		public static HorizontalMatrixDataSource GetHorizontalMatrixQueryBasedTypeDataSource(IPersistenceServer persistenceServer, List<HorizontalMatrixQueryBasedTypeField> hmQueryTypeFields, float tzoffset = 0) {
			HorizontalMatrixDataSource toRet = null;
			DebugLogger.LogInfo("TraceabilityRepository.GetHorizontalMatrixQueryBasedTypeDataSource() Start");
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			String collectionName = persistenceServer.ServerSettings.Settings["collectionName"] as string;
			String collectionId = persistenceServer.ServerSettings.Settings["collectionId"] as string;
			string dateTimePattren = CommonUtility.GetDateTimePattern(collectionId, collectionName);
			bool AddTimeStampShowSetting = CommonUtility.GetTimeStampShowSetting(collectionId, collectionName);			
			toRet = persistenceServer.ServerElements.GetHorizontalMatrixQueryBasedTypeDataSource(hmQueryTypeFields, dateTimePattren, tzoffset, AddTimeStampShowSetting);			
			stopwatch.Stop();
			Utility.Log(LogLevel.Debug, "Time taken From Tfs Lib to get work items from query with queryGuid: " + hmQueryTypeFields + " is: " + stopwatch.Elapsed.Minutes + "Mins and " + stopwatch.Elapsed.Seconds + "secs.");
			DebugLogger.LogInfo("TraceabilityRepository.GetHorizontalMatrixQueryBasedTypeDataSource() End");
			return toRet;
		}

		public static ExportFileResult GenerateHMSmartReportDatasource(IPersistenceServer persistenceServer, SmartReportParamCollection workItemInfos, float tzoffset) {
			DebugLogger.LogStart("TraceabilityRepository", "GenerateHMSmartReportDatasource");
			// Returns null when the report parameters carry no work item IDs. Revisions are used
			// only when the report is revision-based.
			List<IServerElement> serverElements = GetServerElements(persistenceServer, workItemInfos.AllWorkItemIDs,workItemInfos.AllWorkItemRevisions , workItemInfos.isRevisionedBasedReport);
			SmartReportUtility _smartReportUtility = new SmartReportUtility(persistenceServer);
			SmartReportDataSource dataSource = null;
			Stopwatch Watch = Stopwatch.StartNew();
			ExportFilePathResult filesPath = new ExportFilePathResult();
			// With no elements, dataSource stays null and is still passed to
			// GetSmartReportHtmlFormat below.
			if (serverElements != null && serverElements.Count > 0) {
				dataSource = _smartReportUtility.GenerateSmartReportDatasource(serverElements, workItemInfos.WorkItemList, workItemInfos.DefaultWorkItemURL, workItemInfos.ReportFilePath, false,
					null, tzoffset, null, FileType.Traceability, true, workItemInfos.isRevisionedBasedReport);
			}

			string html = _smartReportUtility.GetSmartReportHtmlFormat(dataSource, FileType.Word, workItemInfos.ReportFilePath, workItemInfos.CssFilePath,false);
			// When only HTML is wanted, the method returns here, before any image rewriting or
			// document generation, so FileBytes is not set.
			if(workItemInfos.GetHtml) {
                return new ExportFileResult { Success = true, Html = html };
            }
			ImageHandler imageHandler =  new ImageHandler(persistenceServer);
			// A fresh GUID names the temporary image folder, so each export call writes its images
			// to its own folder name.
			Guid imagesFolderName =  Guid.NewGuid();
			// Rewrites the report HTML's images into the temporary folder named above before the
			// document is built from it.
			string imageHtml = imageHandler.EditWorkItemImageHtml(html, false, true, imagesFolderName.ToString(), false, "");
			Watch.Restart();
			// filesPath is passed to the generator and then returned in the result as FilesPath.
			byte[] docBytes = BalCommonUtility.GenerateDocumentFromChunksHtml(imageHtml, filesPath, persistenceServer);
			Watch.Stop();
			// The temporary images are removed only after the document bytes have been produced
			// from the HTML that refers to them.
			imageHandler.RemoveTempImages(imagesFolderName.ToString());
			ExportFileResult result = new ExportFileResult();
			result.FileBytes = docBytes;
			result.Success = true;
			result.Html = html;
			result.FilesPath = filesPath;
			DebugLogger.LogEnd("TraceabilityRepository", "GenerateHMSmartReportDatasource");
			return result;
		}

        /// <summary>
        /// Returns null for null or empty ID lists, and also when nothing is fetched. Otherwise
        /// every fetched item is cast to IServerElement.
        /// </summary>
        private static List<IServerElement> GetServerElements(IPersistenceServer persistenceServer,List<int> workItemIDs,List<int> revisionWIIDs,bool isRevisionBasedWI=false) {
			if (workItemIDs == null || workItemIDs.Count == 0) {
				return null;
			}
			List<IServerElement> toRet = null;
			IServerElementBase[] queryResult = null;
			Stopwatch Watch = new Stopwatch();
			Watch.Start();
			// Revision-based loading pairs each work item ID with the revision at the same index,
			// so it is used only when both lists have the same length. Otherwise the latest items
			// are fetched by batched queries.
			if (isRevisionBasedWI && revisionWIIDs != null && workItemIDs.Count == revisionWIIDs.Count)
            {
				queryResult = persistenceServer.ServerElements.GetItems(workItemIDs.ToArray(), revisionWIIDs.ToArray(), true, true, true);
				Watch.Stop();
				Utility.Log(LogLevel.Debug, string.Format("Time taken 123 to GetServerElements RevisionBased is : {0} min:sec:mil", Watch.Elapsed));
				if (queryResult != null && queryResult.Count() > 0) {
					// Cast throws InvalidCastException if any returned item does not implement
					// IServerElement.
					toRet = queryResult.Cast<IServerElement>().Select(item => { return item; }).ToList();
				}

            }
            else
            {
				List<IServerElementBase> workItems = new List<IServerElementBase>();
				List<List<int>> AllPBWorkItemIDs = new List<List<int>>();
				List<string> reqRelatedQueryStrings = new List<string>();
				int count = workItemIDs.Count;
				int divider = -1, perFetch = 40;
				// Finds the smallest i from 1 to 19 for which count / i is at most 20, which gives
				// the number of batches. With count 100 the loop stops at i 5 with divider 20.
				// With count 500 no i fits (500 / 19 is 26), so divider stays -1.
				for (int i = 1; i < 20; i++) {
					divider = count / i;
					if (divider <= 20) {
						break;
					} else {
						divider = -1;
					}
				}
				// Batch size is count / divider: 100 IDs give 100 / 20 = 5 per batch, 45 IDs give
				// divider 15 and 3 per batch, and 10 IDs give divider 10 and 1 per batch. Because
				// count is at least 1, divider is never 0. When no divider was found, batches of
				// 20 are used, so 500 IDs make 25 batches.
				if (divider != -1) {
					perFetch = count / divider;
				} else {
					perFetch = 20;
				}
				List<int> temp = new List<int>();
				// Math.Min shortens the last batch. For example, 23 IDs give divider 11 and batch
				// size 2, which makes 12 batches, the last holding one ID.
				for (int i = 0; i < count; i = i + perFetch) {													
					temp = workItemIDs.GetRange(i, Math.Min(perFetch, count - i));
					if (temp != null && temp.Count > 0) {
						AllPBWorkItemIDs.Add(temp);
						// Each batch becomes one WIQL query that lists its integer IDs joined by
						// commas.
						string queryStr = @"select * FROM WorkItems where Id in (" + string.Join(",", temp) + ")";
						reqRelatedQueryStrings.Add(queryStr);
					}
				}

				List<System.Threading.Tasks.Task<IServerElementBase[]>> tasks = new List<System.Threading.Tasks.Task<IServerElementBase[]>>();
				foreach (string queryStr in reqRelatedQueryStrings) {
					// The try covers only task construction. An exception thrown by the query
					// itself comes out later from task.Result as an AggregateException.
					try {
						// Tasks are created but not started here. Each lambda captures its own
						// queryStr, because a foreach loop variable is fresh on every iteration.
						var task = new System.Threading.Tasks.Task<IServerElementBase[]>(() => {
							return persistenceServer.ServerElements.GetByQuery(queryStr, true, true, 0, true, true);
						});
						tasks.Add(task);
					} catch (Exception tfsException) { DebugLogger.LogError(tfsException); }
				}

				// Wait blocks the calling thread until the task returned by RunTaskPool completes.
				// Each task's Result is read only after that.
				CommonUtility.RunTaskPool(tasks, 20).Wait();
				// Results are merged in batch order, not in the order the tasks finish. Batches
				// that return null or nothing add no items.
				foreach (var task in tasks) {
					IServerElementBase[] elementBase = task.Result;
						
					if (elementBase != null && elementBase.Length > 0) {
							
						lock (workItems) { 
							workItems.AddRange(elementBase);
						}
					}
				}

				Watch.Stop();
				Utility.Log(LogLevel.Debug, string.Format("Time taken 123 to GetHMServerElement is : {0}:{1}:{2} min:sec:mil", Watch.Elapsed.Minutes, Watch.Elapsed.Seconds, Watch.Elapsed.Milliseconds));
				if (workItems != null && workItems.Count > 0) {
					toRet = workItems.Cast<IServerElement>().Select(item => { return item; }).ToList();
				}
			}
			return toRet;
		}
	}
}
