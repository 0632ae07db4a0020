/*
 * Builds traceability grid data sources, either straight away for a request or as queued
 * background jobs that save their result for later reads. PerformTraceabilityOperationsOnServer
 * copies request-bound values (token, user email, application URL, decrypted template path) and a
 * fresh GUID into locals. It then queues either the query-based or the work-item-type builder
 * through JobManager. Each builder fetches the grid from a service and stores its JSON in Redis
 * for 24 hours under TRACEABILITY_CACHED_DATA_SOURCE_ID plus that GUID, then may email the user
 * and export to Excel. GetTraceabilityGridDataSourceFromGuid reads that entry back, and every
 * method reads errors from the controller's mLastExceptionOccured member.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.Traceability.Controllers
{
    public partial class TraceabilityController : BaseController, IFileManagement, IWIManagment, ICountableComponent, IJobManagement, ISmartReportGenerator
    {
        /// <summary>
        /// Entry point that queues traceability generation instead of returning data. Controller
        /// properties are read into locals before queueing, so each lambda captures plain strings
        /// rather than reading TokenKey, LoginUserInfo or the application URL itself.
        /// </summary>
        public void PerformTraceabilityOperationsOnServer(TraceabilityOperationsModel traceabilityOperationsModel)
        {
            DebugLogger.LogDebug("TraceabilityController.PerformTraceabilityOperationsOnServer: Start");
            // Enum.Parse throws if DataModelType is null or names no member. A parsed value other
            // than Queries or WorkitemType queues nothing, and the method just logs and returns.
            DataModelType dataModelType = (DataModelType)Enum.Parse(typeof(DataModelType), traceabilityOperationsModel.DataModelType);

            bool sendTraceabilityEmail = false;
            bool exportToExcel = false;
            // TryParse leaves the flag false for null or unparseable text, so "yes" means false
            // while "true" or "True" means true.
            bool.TryParse(traceabilityOperationsModel.ExportToExcel, out exportToExcel);
            bool.TryParse(traceabilityOperationsModel.SendTraceabilityGenerationEmail, out sendTraceabilityEmail);
            // The GUID links the cached data source to the emails and the Excel export for this
            // run, and it is the suffix of the Redis key.
            string genGuid = Guid.NewGuid().ToString();

            string applicationUrl = GetApplicationUrlForTraceabilityFile;
            string tokenKey = TokenKey;
            string loginUserEmailAddress = LoginUserInfo.EmailAddress;
            // The template path arrives Base64-URL encoded and encrypted, so it is decoded first
            // and then decrypted with the connection vector's key settings.
            string templatePath = CommonUtility.DecryptString(CommonController.FromBase64UrlDecode(traceabilityOperationsModel.TemplatePath), DBHelper.ConnectionVector.Key, DBHelper.ConnectionVector.SaltValue, DBHelper.ConnectionVector.Algorithm, DBHelper.ConnectionVector.PasswordIterations, DBHelper.ConnectionVector.InitVector, DBHelper.ConnectionVector.KeySize);

            if (dataModelType == DataModelType.Queries)
            {
                // The same TraceabilityMatrixQueryTypeFieldData string is deserialized into a
                // different type in each branch, so its JSON shape must match the chosen
                // DataModelType.
                TraceabilityMatrixQueryTypeField traceabilityMatrixQueryTypeFieldData = JsonConvert.DeserializeObject<TraceabilityMatrixQueryTypeField>(traceabilityOperationsModel.TraceabilityMatrixQueryTypeFieldData);
                // The lambda also captures traceabilityOperationsModel itself, and reads
                // RelServerPath, FileName and ExportToExcelFieldData from it when it runs.
                JobManager.Add(() => GetTraceabilityGridDataSourceOnServer(traceabilityMatrixQueryTypeFieldData, genGuid, applicationUrl, traceabilityOperationsModel.RelServerPath, traceabilityOperationsModel.FileName,
                    traceabilityOperationsModel.ExportToExcelFieldData, exportToExcel, sendTraceabilityEmail, tokenKey, loginUserEmailAddress, templatePath));
            }
            else if (dataModelType == DataModelType.WorkitemType)
            {
                TraceabilityMatrixCustomeFields traceabilityMatrixQueryTypeFieldData = JsonConvert.DeserializeObject<TraceabilityMatrixCustomeFields>(traceabilityOperationsModel.TraceabilityMatrixQueryTypeFieldData);
                JobManager.Add(() => GetWIQueryGridDataSourceOnServer(traceabilityMatrixQueryTypeFieldData, genGuid, applicationUrl, traceabilityOperationsModel.RelServerPath, traceabilityOperationsModel.FileName,
                    traceabilityOperationsModel.ExportToExcelFieldData, exportToExcel, sendTraceabilityEmail, tokenKey, loginUserEmailAddress, templatePath));
            }
            DebugLogger.LogDebug("TraceabilityController.PerformTraceabilityOperationsOnServer: End");
        }

        /// <summary>
        /// Synchronous variant for queries: it fetches the grid for this request and returns it as
        /// JSON without caching it.
        /// </summary>
        public JsonResult GetTraceabilityGridDataSource(TraceabilityMatrixQueryTypeField tmCustomField)
        {
            DebugLogger.LogDebug("TraceabilityController.GetTraceabilityGridDataSource: Start");
            TraceabilityGridDataSource traceabilityGridDataSource = null;
            string errorMessage = string.Empty;
            int rowCount = 0;
            int columnCount = 0;

            MvcApplication.AppInsights.TrackEvent("Analysis - ITM Query Type", new Dictionary<string, string> { { "Module", "Traceability" } });

            Stopwatch sw = new Stopwatch();
            sw.Start();
            // .Result blocks the request thread until the service task completes. Failures are not
            // returned by this call; they are read from mLastExceptionOccured just after, so that
            // check must stay after the fetch.
            traceabilityGridDataSource = GetTraceabilityGridDataSourceFromService(tmCustomField, TokenKey).Result;
            sw.Stop();
            DebugLogger.LogDebug("Time taken to get traceability grid datasource is : " + sw.Elapsed);

            if (mLastExceptionOccured != null)
            {
                // UnknownError gets the generic grid-loading message, while any other status gets
                // the text produced by ExceptionHelper.ReportException.
                if (mLastExceptionOccured.Status == (int)WAStatusCode.UnknownError)
                {
                    errorMessage = CONST_GRIDLOADING_SOME_ERROR;
                }
                else
                {
                    errorMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                }
            }
            else
            {
                if (traceabilityGridDataSource != null)
                {
                    // The counts feed only the telemetry event below. A null row or column list
                    // counts as 0, and on error both stay 0.
                    rowCount = traceabilityGridDataSource.rowDataSource == null ? 0 : traceabilityGridDataSource.rowDataSource.Count;
                    columnCount = traceabilityGridDataSource.columnDataSource == null ? 0 : traceabilityGridDataSource.columnDataSource.Count;
                }
            }

            string eventMessage = string.Format("Analysis - ITM Rows count {0} Columns count {1}", rowCount, columnCount);
            MvcApplication.AppInsights.TrackEvent(eventMessage, new Dictionary<string, string> { { "Module", "Traceability" } });
            // The response always carries data, IsError and ErrorMessage. On error, data can still
            // hold whatever the fetch returned, and AllowGet lets the action answer GET requests.
            var result = Json(new
            {
                data = traceabilityGridDataSource,
                IsError = (mLastExceptionOccured != null),
                ErrorMessage = errorMessage
            }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogDebug("TraceabilityController.GetTraceabilityGridDataSource: End");

            return result;
        }

        /// <summary>
        /// Reads a grid stored earlier by a queued builder. fileGuid must be the GUID generated
        /// when that job was queued, and the entry lasts only 24 hours after it was saved.
        /// </summary>
        public JsonResult GetTraceabilityGridDataSourceFromGuid(string fileGuid)
        {
            DebugLogger.LogDebug("TraceabilityController.GetTraceabilityGridDataSource: Start");
            TraceabilityGridDataSource traceabilityGridDataSource = null;
            string errorMessage = string.Empty;
            int rowCount = 0;
            int columnCount = 0;

            MvcApplication.AppInsights.TrackEvent("Analysis - ITM Query Type", new Dictionary<string, string> { { "Module", "Traceability" } });

            Stopwatch sw = new Stopwatch();
            sw.Start();
            // The key is built the same way as in the OnServer methods, so a change to the prefix
            // or suffix format must be made in all of them.
            traceabilityGridDataSource = JsonConvert.DeserializeObject<TraceabilityGridDataSource>(RedisHelper.LoadFromCache(TRACEABILITY_CACHED_DATA_SOURCE_ID + fileGuid));
            sw.Stop();
            DebugLogger.LogDebug("Time taken to get traceability grid datasource is : " + sw.Elapsed);

            // No service call is made here, so this check only reflects whatever
            // mLastExceptionOccured already holds on this controller instance.
            if (mLastExceptionOccured != null)
            {
                if (mLastExceptionOccured.Status == (int)WAStatusCode.UnknownError)
                {
                    errorMessage = CONST_GRIDLOADING_SOME_ERROR;
                }
                else
                {
                    errorMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                }
            }
            else
            {
                if (traceabilityGridDataSource != null)
                {
                    rowCount = traceabilityGridDataSource.rowDataSource == null ? 0 : traceabilityGridDataSource.rowDataSource.Count;
                    columnCount = traceabilityGridDataSource.columnDataSource == null ? 0 : traceabilityGridDataSource.columnDataSource.Count;
                }
            }

            string eventMessage = string.Format("Analysis - ITM Rows count {0} Columns count {1}", rowCount, columnCount);
            MvcApplication.AppInsights.TrackEvent(eventMessage, new Dictionary<string, string> { { "Module", "Traceability" } });
            var result = Json(new
            {
                data = traceabilityGridDataSource,
                IsError = (mLastExceptionOccured != null),
                ErrorMessage = errorMessage
            }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogDebug("TraceabilityController.GetTraceabilityGridDataSource: End");

            return result;
        }

        /// <summary>
        /// Background worker for query-type grids, queued by PerformTraceabilityOperationsOnServer.
        /// It always returns an empty string, so callers get nothing back and errors show only in
        /// reporting and logs.
        /// </summary>
        public string GetTraceabilityGridDataSourceOnServer(TraceabilityMatrixQueryTypeField tmCustomField, string taskGuid,
            string applicationUrl, string relServerPath, string fileName, string fieldStructure, bool exportToExcel, bool sendTraceabilityEmail,
            string tokenKey, string loginUserEmailAddress, string templatePath)
        {
            DebugLogger.LogDebug("TraceabilityController.GetTraceabilityGridDataSourceOnServer: Start");
            TraceabilityGridDataSource traceabilityGridDataSource = null;
            string errorMessage = string.Empty;
            int rowCount = 0;
            int columnCount = 0;
            MvcApplication.AppInsights.TrackEvent("Analysis - ITM Query Type", new Dictionary<string, string> { { "Module", "Traceability" } });

            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Uses the tokenKey captured at queue time rather than the TokenKey property.
            traceabilityGridDataSource = GetTraceabilityGridDataSourceFromService(tmCustomField, tokenKey).Result;
            sw.Stop();
            DebugLogger.LogDebug("Time taken to get traceability grid datasource is : " + sw.Elapsed);

            if (mLastExceptionOccured != null)
            {
                // Unlike the request-bound methods, an UnknownError is neither reported nor turned
                // into a message; other errors are reported, but the result is discarded.
                if (mLastExceptionOccured.Status != (int)WAStatusCode.UnknownError)
                {
                    ExceptionHelper.ReportException(mLastExceptionOccured);
                }
            }
            else
            {
                if (traceabilityGridDataSource != null)
                {
                    rowCount = traceabilityGridDataSource.rowDataSource == null ? 0 : traceabilityGridDataSource.rowDataSource.Count;
                    columnCount = traceabilityGridDataSource.columnDataSource == null ? 0 : traceabilityGridDataSource.columnDataSource.Count;

                    // The grid is cached before any email or export, so the GUID handed to them
                    // already names a stored entry. Nothing is cached when the fetch fails or
                    // returns null.
                    string outputString = JsonConvert.SerializeObject(traceabilityGridDataSource);
                    RedisHelper.SaveInCache(TRACEABILITY_CACHED_DATA_SOURCE_ID + taskGuid, outputString, TimeSpan.FromHours(24));
                    if (sendTraceabilityEmail)
                    {
                        // The data-source email is sent whenever the flag is set, whatever the
                        // export outcome.
                        SendTraceabilityDataSourceGenerationEmailToUser(relServerPath, taskGuid, fileName, applicationUrl, loginUserEmailAddress, tokenKey);
                    }
                    if (exportToExcel)
                    {
                        // The report email follows only a successful export, so a failed export
                        // sends no report email but still leaves the data-source email and the
                        // cache entry.
                        if (ExportToExcelOnServer(fileName, fieldStructure, "", taskGuid, templatePath).OperationStatus == OperationStatusTypes.Success)
                        {
                            SendTraceabilityReportFileGenerationEmailToUser(relServerPath, taskGuid, fileName, applicationUrl, loginUserEmailAddress, tokenKey);
                        }
                    }
                }
            }

            string eventMessage = string.Format("Analysis - ITM Rows count {0} Columns count {1}", rowCount, columnCount);
            MvcApplication.AppInsights.TrackEvent(eventMessage, new Dictionary<string, string> { { "Module", "Traceability" } });
            DebugLogger.LogDebug("TraceabilityController.GetTraceabilityGridDataSourceOnServer: End");
            return "";
        }

        /// <summary>
        /// Work-item-type counterpart of the query worker with the same cache, email and export
        /// steps. Unlike that one, it also builds a JSON result, and for UnknownError it sets a
        /// message.
        /// </summary>
        public JsonResult GetWIQueryGridDataSourceOnServer(TraceabilityMatrixCustomeFields tmCustomeFields, string taskGuid,
            string applicationUrl, string relServerPath, string fileName, string fieldStructure, bool exportToExcel, bool sendTraceabilityEmail,
            string tokenKey, string loginUserEmailAddress, string templatePath)
        {
            DebugLogger.LogDebug("TraceabilityController.GetWIQueryGridDataSource: Start");
            TraceabilityGridDataSource traceabilityGridDataSource = null;
            string errorMessage = string.Empty;
            int rowCount = 0;
            int columnCount = 0;
            #region trackevents
            MvcApplication.AppInsights.TrackEvent("Analysis - ITM Work Item Type", new Dictionary<string, string> { { "Module", "Traceability" } });

            // Records the row and column work item types chosen. eventMessage is then reused for
            // the row and column count event after the fetch.
            string eventMessage = string.Format("Analysis - ITM WorkItem Type: {0} {1}", tmCustomeFields.rowWIType, tmCustomeFields.colWIType);
            MvcApplication.AppInsights.TrackEvent(eventMessage, new Dictionary<string, string> { { "Module", "Traceability" } });

            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Blocking fetch, as in the other methods; mLastExceptionOccured is checked right
            // after it.
            traceabilityGridDataSource = GetWIQueryGridDataSourceFromService(tmCustomeFields, tokenKey).Result;
            sw.Stop();
            DebugLogger.LogDebug("Time taken to get traceability grid datasource is : " + sw.Elapsed);

            if (mLastExceptionOccured != null)
            {
                if (mLastExceptionOccured.Status == (int)WAStatusCode.UnknownError)
                {
                    errorMessage = CONST_GRIDLOADING_SOME_ERROR;
                }
                else
                {
                    errorMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                }
            }
            else
            {
                if (traceabilityGridDataSource != null)
                {
                    rowCount = traceabilityGridDataSource.rowDataSource == null ? 0 : traceabilityGridDataSource.rowDataSource.Count;
                    columnCount = traceabilityGridDataSource.columnDataSource == null ? 0 : traceabilityGridDataSource.columnDataSource.Count;

                    string outputString = JsonConvert.SerializeObject(traceabilityGridDataSource);
                    // Same key format and 24-hour lifetime as the query worker, so
                    // GetTraceabilityGridDataSourceFromGuid can read either kind of result.
                    RedisHelper.SaveInCache(TRACEABILITY_CACHED_DATA_SOURCE_ID + taskGuid, outputString, TimeSpan.FromHours(24));
                    if (sendTraceabilityEmail)
                    {
                        SendTraceabilityDataSourceGenerationEmailToUser(relServerPath, taskGuid, fileName, applicationUrl, loginUserEmailAddress, tokenKey);
                    }
                    if (exportToExcel)
                    {
                        // ExportToExcelOnServer gets an empty string as its third argument and the
                        // task GUID, just as in the query worker.
                        if (ExportToExcelOnServer(fileName, fieldStructure, "", taskGuid, templatePath).OperationStatus == OperationStatusTypes.Success)
                        {
                            SendTraceabilityReportFileGenerationEmailToUser(relServerPath, taskGuid, fileName, applicationUrl, loginUserEmailAddress, tokenKey);
                        }
                    }
                }
            }
            eventMessage = string.Format("Analysis - ITM Rows count {0} Columns count {1}", rowCount, columnCount);
            MvcApplication.AppInsights.TrackEvent(eventMessage, new Dictionary<string, string> { { "Module", "Traceability" } });
            #endregion
            // Runs from a queued job, so the JSON result built here is only returned to whatever
            // invoked the job.
            var result = Json(new
            {
                data = traceabilityGridDataSource,
                IsError = (mLastExceptionOccured != null),
                ErrorMessage = errorMessage
            }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogDebug("TraceabilityController.GetWIQueryGridDataSource: End");
            return result;
        }

        /// <summary>
        /// Queues an Excel export and email of the grid already held by the controller. If
        /// ExportToExcel does not parse to true, nothing is queued and the method does nothing.
        /// </summary>
        public void PerformExportToExcelOperationsOnServer(TraceabilityOperationsModel traceabilityOperationsModel)
        {
            bool exportToExcel = false;
            bool.TryParse(traceabilityOperationsModel.ExportToExcel, out exportToExcel);
            string applicationUrl = GetApplicationUrlForTraceabilityFile;
            string tokenKey = TokenKey;
            string loginUserEmailAddress = LoginUserInfo.EmailAddress;
            // A new GUID is made for each call, even when no export is queued.
            string genGuid = Guid.NewGuid().ToString();
            if (exportToExcel)
            {
                // CurrentTraceabilityDataSource is read now, during the request, so the queued job
                // works on that instance rather than reading the property later.
                TraceabilityGridDataSource traceabilityGridDataSource = CurrentTraceabilityDataSource;
                JobManager.Add(() => ExportToExcelAndEmail(traceabilityOperationsModel, genGuid, applicationUrl, loginUserEmailAddress, tokenKey, traceabilityGridDataSource));
            }

        }

    }
}
