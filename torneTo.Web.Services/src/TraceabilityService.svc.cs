/*
 * Serves traceability-matrix, horizontal-matrix, test-plan, test-suite, attachment and
 * smart-report data by resolving an IPersistenceServer through BALCommon and handing it, with the
 * request's parameters, to TraceabilityRepository. Methods come in two shapes. The direct ones
 * call LogRequestInfo, resolve the server with no token, and return the repository result or null,
 * with some of them raising a WebFaultException. The "Job" ones take a serialized parameter
 * string, a token key and a job GUID, wrap the outcome through GetJobResultData and store it in
 * Redis under "jobresultprefix" plus the GUID for six hours instead of returning it.
 */
namespace torneTo.Web.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.ServiceModel.Web;
    using torneTo.BAL;
    using torneTo.Web.Common;
    using torneTo.Web.Common.Entities;
    using torneTo.Web.Persistence;

    [ErrorBehaviorAttribute(EnforceFaultContract = false, ErrorHandlerType = typeof(ErrorHandler))]
    public class TraceabilityService : ITraceabilityService
    {
        /// <summary>
        /// Job form of GetTraceabilityGridDataSource: the outcome goes to the Redis cache under the
        /// job GUID rather than back to the caller, so whoever started the job has to read that key
        /// to see the data or the failure details.
        /// </summary>
        public void GetTraceabilityGridDataSourceJob(string tmCustomFieldStr, string tokenKey, string jobGuid)
        {
            DebugLogger.LogStart("TraceabilityService", "GetTraceabilityGridDataSourceJob");
            // Deserialization runs before the try, so a string that fails to deserialize throws
            // straight out of the method and nothing is written to the cache for this job.
            TraceabilityMatrixQueryTypeField tmCustomField = CommonUtility.Deserialize <TraceabilityMatrixQueryTypeField>(tmCustomFieldStr);
            TraceabilityGridDataSource dataSource = null;
            string result = string.Empty;
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            try
            {
                // The token key resolves the server here, where the direct methods pass null for
                // all three arguments after LogRequestInfo.
                IPersistenceServer server = BALCommon.GetPersistenceServer(null, null, tokenKey);
                if (server == null)
                {
                    // On this path result stays string.Empty, and that empty string is what gets
                    // cached at the end, not a JobResultData envelope.
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    dataSource = TraceabilityRepository.GetTraceabilityGridDataSource(server, tmCustomField);
                    // A null data source is serialized as an empty string but is still reported as
                    // Success, so callers see Success with an empty Result rather than a failure.
                    string strData = dataSource == null ? string.Empty : CommonUtility.Serialize<TraceabilityGridDataSource>(dataSource);
                    result = GetJobResultData(strData, JobStatusTypes.Success, null);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                var excepDetails = new ExceptionDetails();
                // Only an UnauthorizedAccessException thrown directly or held as the immediate
                // InnerException maps to ActivatorResourceNotFound; one nested two levels deep, or
                // any other exception, falls to DatabaseLayerGenericError.
                if ((ex is UnauthorizedAccessException) || (ex.InnerException is UnauthorizedAccessException))
                {
                    if (ex.InnerException != null)
                    {
                        // When the exception wraps an inner one, the same outer exception is
                        // logged a second time.
                        DebugLogger.LogError(ex);
                    }

                    excepDetails.Details = "Query doesnot exist on server.";
                    excepDetails.Status = (int)WAStatusCode.ActivatorResourceNotFound;
                }
                else
                {
                    excepDetails.Details = "Internal Error.";
                    excepDetails.Status = (int)WAStatusCode.DatabaseLayerGenericError;
                }

                // Failed results carry the ExceptionDetails serialized into Result, so the cached
                // entry tells the two error kinds apart by Status.
                result = GetJobResultData(string.Empty, JobStatusTypes.Failed, excepDetails);
                DebugLogger.LogDebug(excepDetails);
            }

            stopWatch.Stop();
            // Every path that reaches here writes the cache, success or failure, with a six-hour
            // lifetime; for a jobGuid of "abc" the key is "jobresultprefixabc".
            RedisHelper.SaveInCache("jobresultprefix" + jobGuid, result, TimeSpan.FromHours(6));
            // Minutes, Seconds and Milliseconds are components of Elapsed, not totals, so hours
            // are not shown: a run of 1h 2m 3.004s logs as 2:3:4.
            DebugLogger.LogDebug(string.Format("Time taken to get work items from query is: {0}:{1}:{2} min:sec:mil", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds, stopWatch.Elapsed.Milliseconds));
            DebugLogger.LogEnd("TraceabilityService", "GetTraceabilityGridDataSourceJob");
        }

        /// <summary>
        /// Direct form of the traceability grid lookup: it returns the repository result, or null
        /// when no server resolves, and turns any failure into a WebFaultException.
        /// </summary>
        public TraceabilityGridDataSource GetTraceabilityGridDataSource(TraceabilityMatrixQueryTypeField tmCustomField)
        {
            DebugLogger.LogStart("TraceabilityService", "GetTraceabilityGridDataSource");
            TraceabilityGridDataSource dataSource = null;
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            try
            {
                BALCommon.LogRequestInfo();
                // No token key is passed here, unlike the job form, and LogRequestInfo runs first.
                var server = BALCommon.GetPersistenceServer(null, null, null);
                if (server == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    dataSource = TraceabilityRepository.GetTraceabilityGridDataSource(server, tmCustomField);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                var excepDetails = new ExceptionDetails();
                if ((ex is UnauthorizedAccessException) || (ex.InnerException is UnauthorizedAccessException))
                {
                    if (ex.InnerException != null)
                    {
                        DebugLogger.LogError(ex);
                    }

                    excepDetails.Details = "Query doesnot exist on server.";
                    excepDetails.Status = (int)WAStatusCode.ActivatorResourceNotFound;
                }
                else
                {
                    excepDetails.Details = "Internal Error.";
                    excepDetails.Status = (int)WAStatusCode.DatabaseLayerGenericError;
                }

                DebugLogger.LogDebug(excepDetails);
                // Both error kinds are sent with HTTP 404; only the Status inside ExceptionDetails
                // separates "not found" from the internal error.
                throw new WebFaultException<ExceptionDetails>(excepDetails, System.Net.HttpStatusCode.NotFound);
            }

            stopWatch.Stop();
            // As in the job form, the hours component of Elapsed is left out of this message.
            DebugLogger.LogDebug(string.Format("Time taken to get work items from query is: {0}:{1}:{2} min:sec:mil", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds, stopWatch.Elapsed.Milliseconds));
            DebugLogger.LogEnd("TraceabilityService", "GetTraceabilityGridDataSource");
            return dataSource;
        }

        /// <summary>
        /// Job form of GetWIQueryDataSource; it goes through the TraceabilityMatrixCustomeFields
        /// overload of GetTraceabilityGridDataSource and caches its outcome the same way as
        /// GetTraceabilityGridDataSourceJob.
        /// </summary>
        public void GetWIQueryDataSourceJob(string tmCustomFieldStr, string tokenKey, string jobGuid)
        {
            DebugLogger.LogStart("TraceabilityService", "GetWIQueryDataSourceJob");
            // This runs before the try: if deserialization throws or yields null, the field reads
            // in the next log call fail outside the try, and no cache entry is written.
            TraceabilityMatrixCustomeFields tmCustomeFields = CommonUtility.Deserialize<TraceabilityMatrixCustomeFields>(tmCustomFieldStr);
            string result = string.Empty;
            DebugLogger.LogDebug(string.Format("rowWIType: {0}, colWIType: {1}, iterationPath: {2}, areaPath: {3}, transformTreeList: {4},iterationOperator{5},areaOperator{6}", tmCustomeFields.rowWIType, tmCustomeFields.colWIType, tmCustomeFields.iterationPath, tmCustomeFields.areaPath, tmCustomeFields.transformTreeList, tmCustomeFields.iterationOperator, tmCustomeFields.areaOperator));

            // Timing here uses DateTime.Now ticks rather than a Stopwatch; the difference is
            // turned into minutes and seconds at the end.
            long start = DateTime.Now.Ticks;
            TraceabilityGridDataSource dataSource = null;
            try
            {
                IPersistenceServer server = BALCommon.GetPersistenceServer(null, null, tokenKey);
                if (server == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else if (string.IsNullOrEmpty(tmCustomeFields.rowWIType) || string.IsNullOrEmpty(tmCustomeFields.colWIType))
                {
                    // The server check comes first, so a null server leaves result empty even when
                    // the row or column type is missing; both rowWIType and colWIType must be
                    // non-empty to reach the repository.
                    ExceptionDetails exDetails = new ExceptionDetails();
                    exDetails.Details = "Invalid Parameters";
                    exDetails.Status = (int)WAStatusCode.InvalidParameter;
                    result = GetJobResultData(string.Empty, JobStatusTypes.Failed, exDetails);
                    // On this path LogEnd is written here and again at the end of the method, so
                    // the log shows two end entries for one call.
                    DebugLogger.LogEnd("TraceabilityService", "GetWIQueryDataSourceJob");
                }
                else
                {
                    // dataSource is only read inside this branch; the variable outside the try is
                    // not used after the cache write.
                    dataSource = TraceabilityRepository.GetTraceabilityGridDataSource(server, tmCustomeFields);
                    string strData = dataSource == null ? string.Empty : CommonUtility.Serialize<TraceabilityGridDataSource>(dataSource);
                    result = GetJobResultData(strData, JobStatusTypes.Success, null);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                var excepDetails = new ExceptionDetails();
                if ((ex is UnauthorizedAccessException) || (ex.InnerException is UnauthorizedAccessException))
                {
                    if (ex.InnerException != null)
                    {
                        DebugLogger.LogError(ex);
                    }

                    excepDetails.Details = "Query doesnot exist on server.";
                    excepDetails.Status = (int)WAStatusCode.ActivatorResourceNotFound;
                }
                else
                {
                    excepDetails.Details = "Internal Error.";
                    excepDetails.Status = (int)WAStatusCode.DatabaseLayerGenericError;
                }

                DebugLogger.LogDebug(excepDetails);
                // Unlike the other job methods, the details are logged before the failed result is
                // built; the order has no effect on the cached value.
                result = GetJobResultData(string.Empty, JobStatusTypes.Failed, excepDetails);
            }

            // end is a duration in ticks; wrapping it in new DateTime makes a date in year 1 whose
            // Minute and Second are that duration's parts, e.g. 90 seconds gives 00:01:30 and logs
            // "1Mins and 30secs", with any hours dropped.
            long end = DateTime.Now.Ticks - start;
            RedisHelper.SaveInCache("jobresultprefix" + jobGuid, result, TimeSpan.FromHours(6));
            // The row and column work item types are repeated in this timing message so each log
            // line can be matched to its query.
            DebugLogger.LogDebug("Time taken to get work items from query with rowWIType: (" + tmCustomeFields.rowWIType + ") and colWIType: (" + tmCustomeFields.colWIType + ") is: " + (new DateTime(end).Minute).ToString() + "Mins and " + new DateTime(end).Second + "secs.");
            DebugLogger.LogEnd("TraceabilityService", "GetWIQueryDataSourceJob");
        }

        /// <summary>
        /// Direct form of the work-item query grid; it returns the repository result or null when
        /// no server resolves.
        /// </summary>
        public TraceabilityGridDataSource GetWIQueryDataSource(TraceabilityMatrixCustomeFields tmCustomeFields)
        {
            DebugLogger.LogStart("TraceabilityService", "GetWIQueryDataSource");
            DebugLogger.LogDebug(string.Format("rowWIType: {0}, colWIType: {1}, iterationPath: {2}, areaPath: {3}, transformTreeList: {4},iterationOperator{5},areaOperator{6}", tmCustomeFields.rowWIType, tmCustomeFields.colWIType, tmCustomeFields.iterationPath, tmCustomeFields.areaPath, tmCustomeFields.transformTreeList, tmCustomeFields.iterationOperator, tmCustomeFields.areaOperator));

            long start = DateTime.Now.Ticks;
            // This check sits outside the try, so the CustomWebServiceException reaches the caller
            // as is, without the 404 WebFaultException wrapping, and LogRequestInfo is not called
            // for such requests.
            if (string.IsNullOrEmpty(tmCustomeFields.rowWIType) || string.IsNullOrEmpty(tmCustomeFields.colWIType))
            {
                throw new CustomWebServiceException(WAStatusCode.InvalidParameter, "Query parameter cannot be null");
            }

            TraceabilityGridDataSource dataSource = null;
            try
            {
                BALCommon.LogRequestInfo();
                var server = BALCommon.GetPersistenceServer(null, null, null);
                if (server == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    // The same repository overload as the job form, but with the server resolved
                    // from the request instead of a token key.
                    dataSource = TraceabilityRepository.GetTraceabilityGridDataSource(server, tmCustomeFields);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                var excepDetails = new ExceptionDetails();
                if ((ex is UnauthorizedAccessException) || (ex.InnerException is UnauthorizedAccessException))
                {
                    if (ex.InnerException != null)
                    {
                        DebugLogger.LogError(ex);
                    }

                    excepDetails.Details = "Query doesnot exist on server.";
                    excepDetails.Status = (int)WAStatusCode.ActivatorResourceNotFound;
                }
                else
                {
                    excepDetails.Details = "Internal Error.";
                    excepDetails.Status = (int)WAStatusCode.DatabaseLayerGenericError;
                }

                DebugLogger.LogDebug(excepDetails);
                // As in GetTraceabilityGridDataSource, both the "not found" and the internal-error
                // cases go out with HTTP 404.
                throw new WebFaultException<ExceptionDetails>(excepDetails, System.Net.HttpStatusCode.NotFound);
            }
            long end = DateTime.Now.Ticks - start;
            // Same ticks-to-DateTime conversion as in the job form, so hours are dropped from the
            // logged time.
            DebugLogger.LogDebug("Time taken to get work items from query with rowWIType: (" + tmCustomeFields.rowWIType + ") and colWIType: (" + tmCustomeFields.colWIType + ") is: " + (new DateTime(end).Minute).ToString() + "Mins and " + new DateTime(end).Second + "secs.");
            DebugLogger.LogEnd("TraceabilityService", "GetWIQueryDataSource");
            return dataSource;
        }

        /// <summary>
        /// Job form of the horizontal matrix lookup by query; the parameter string must deserialize
        /// to a HorizontalMatrixQueryTypeField with a non-empty QueryGuid and a first custom row
        /// that has a WiType.
        /// </summary>
        public void GetHorizontalMatrixQueryTypeDataSourceJob(string hmQueryTypeFieldStr, string tokenKey, string jobGuid)
        {
            DebugLogger.LogStart("TraceabilityService", "GetHorizontalMatrixQueryTypeDataSourceJob");
            // Deserialization happens outside the try, so a string that can't be read escapes the
            // method and leaves no cache entry; a null result is caught by the validation below
            // instead.
            HorizontalMatrixQueryTypeField hmQueryTypeField = CommonUtility.Deserialize<HorizontalMatrixQueryTypeField>(hmQueryTypeFieldStr);
            HorizontalMatrixDataSource hmDataSource = null;
            var stopwatch = new Stopwatch();
            string result = string.Empty;
            stopwatch.Start();
            try
            {
                IPersistenceServer server = BALCommon.GetPersistenceServer(null, null, tokenKey);
                if (server == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else if (hmQueryTypeField == null ||
                    hmQueryTypeField.QueryGuid == Guid.Empty ||
                    hmQueryTypeField.CustomRows == null ||
                    hmQueryTypeField.CustomRows.Count == 0 ||
                    hmQueryTypeField.CustomRows[0] == null ||
                    string.IsNullOrEmpty(hmQueryTypeField.CustomRows[0].WiType))
                {
                    // Only CustomRows[0] is checked; later rows reach the repository unvalidated.
                    DebugLogger.LogError("Invalid Parameters");
                    ExceptionDetails exDetails = new ExceptionDetails();
                    exDetails.Details = "Invalid Parameters";
                    exDetails.Status = (int)WAStatusCode.InvalidParameter;
                    result = GetJobResultData(string.Empty, JobStatusTypes.Failed, exDetails);
                }
                else
                {
                    // The time-zone offset is fixed at 0 in the job form, while the direct form
                    // passes the caller's tzoffset.
                    hmDataSource = TraceabilityRepository.GetHorizontalMatrixDataSource(server, hmQueryTypeField, 0f);
                    string strData = hmDataSource == null ? string.Empty : CommonUtility.Serialize<HorizontalMatrixDataSource>(hmDataSource);
                    result = GetJobResultData(strData, JobStatusTypes.Success, null);
                    // The count is logged only after the repository call has succeeded.
                    DebugLogger.LogDebug("work item types selected count: " + hmQueryTypeField.CustomRows.Count.ToString());
                }
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                // A WebFaultException from the repository is not logged here; its details are
                // dropped and GetJobResultData fills in a generic DatabaseLayerGenericError.
                result = GetJobResultData(string.Empty, JobStatusTypes.Failed, null);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // Other exceptions are logged but also cached with null details, so the cached
                // result can't tell them apart from the WebFaultException case.
                result = GetJobResultData(string.Empty, JobStatusTypes.Failed, null);
            }

            stopwatch.Stop();
            // Written on every path that reaches here, including the empty string left by a null
            // server.
            RedisHelper.SaveInCache("jobresultprefix" + jobGuid, result, TimeSpan.FromHours(6));
            DebugLogger.LogDebug(string.Format("Time taken to get work items is: {0}:{1}:{2} min:sec:mil", stopwatch.Elapsed.Minutes, stopwatch.Elapsed.Seconds, stopwatch.Elapsed.Milliseconds));
            DebugLogger.LogEnd("TraceabilityService", "GetHorizontalMatrixQueryTypeDataSourceJob");
        }

        /// <summary>
        /// Horizontal matrix for a list of query-based fields; only the first entry's QueryGuid is
        /// validated before the whole list goes to the repository with the caller's tzoffset.
        /// </summary>
        public HorizontalMatrixDataSource GetHorizontalMatrixQueryBasedTypeDataSource(List<HorizontalMatrixQueryBasedTypeField> hmQueryTypeFields, float tzoffset = 0f)
        {
            DebugLogger.LogStart("TraceabilityService", "GetHorizontalMatrixQueryBasedTypeDataSource");
            HorizontalMatrixDataSource hmDataSource = null;
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                BALCommon.LogRequestInfo();
                var server = BALCommon.GetPersistenceServer(null, null, null);
                if (server == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    if (hmQueryTypeFields == null ||
                        hmQueryTypeFields[0].QueryGuid == Guid.Empty)
                    {
                        DebugLogger.LogError("Invalid Parameters");
                        var excepDetails = new ExceptionDetails();
                        excepDetails.Details = "Invalid Parameters";
                        excepDetails.Status = (int)WAStatusCode.InvalidParameter;
                        // Invalid input is sent as HTTP 500 with InvalidParameter in the details,
                        // unlike the 404 used by the traceability methods.
                        throw new WebFaultException<ExceptionDetails>(excepDetails, System.Net.HttpStatusCode.InternalServerError);
                    }

                    hmDataSource = TraceabilityRepository.GetHorizontalMatrixQueryBasedTypeDataSource(server, hmQueryTypeFields, tzoffset);
                }
            }
            catch (WebFaultException<ExceptionDetails> wfe)
            {
                // WebFaultExceptions are passed on to the caller; every other exception is only
                // logged, and the method then returns null.
                throw wfe;
            }
            catch (Exception ex)
            {
                // Repository failures end here, so callers get null with no fault and can't tell a
                // failure from a missing server.
                DebugLogger.LogError(ex);
            }

            stopwatch.Stop();
            DebugLogger.LogDebug("Time taken to get work items from query with queryGuid: (" + hmQueryTypeFields[0].QueryGuid.ToString() + "is: " + (stopwatch.Elapsed.Minutes).ToString() + "Mins and " + stopwatch.Elapsed.Seconds + "secs.");
            DebugLogger.LogEnd("TraceabilityService", "GetHorizontalMatrixQueryBasedTypeDataSource");
            return hmDataSource;
        }

        /// <summary>
        /// Direct form of the horizontal matrix lookup by query; it uses the same validation as the
        /// job form, but invalid input is thrown as an HTTP 500 WebFaultException and tzoffset is
        /// passed through.
        /// </summary>
        public HorizontalMatrixDataSource GetHorizontalMatrixQueryTypeDataSource(HorizontalMatrixQueryTypeField hmQueryTypeField, float tzoffset = 0f)
        {
            DebugLogger.LogStart("TraceabilityService", "GetHorizontalMatrixQueryTypeDataSource");
            HorizontalMatrixDataSource hmDataSource = null;
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                BALCommon.LogRequestInfo();
                var server = BALCommon.GetPersistenceServer(null, null, null);
                if (server == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else if (hmQueryTypeField == null ||
                    hmQueryTypeField.QueryGuid == Guid.Empty ||
                    hmQueryTypeField.CustomRows == null ||
                    hmQueryTypeField.CustomRows.Count == 0 ||
                    hmQueryTypeField.CustomRows[0] == null ||
                    string.IsNullOrEmpty(hmQueryTypeField.CustomRows[0].WiType))
                {
                    DebugLogger.LogError("Invalid Parameters");
                    var excepDetails = new ExceptionDetails();
                    excepDetails.Details = "Invalid Parameters";
                    excepDetails.Status = (int)WAStatusCode.InvalidParameter;
                    throw new WebFaultException<ExceptionDetails>(excepDetails, System.Net.HttpStatusCode.InternalServerError);
                }
                else
                {
                    // Takes the same repository path as the job form, differing only in the offset
                    // and in how the server is resolved.
                    hmDataSource = TraceabilityRepository.GetHorizontalMatrixDataSource(server, hmQueryTypeField, tzoffset);
                }
            }
            catch (WebFaultException<ExceptionDetails> wfe)
            {
                // Passes the validation fault, and any fault raised by the repository, on to the
                // caller; all other exceptions are swallowed below.
                throw wfe;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            stopwatch.Stop();
            // hmQueryTypeField is read again here, outside the try, after the validation branch
            // has run.
            DebugLogger.LogDebug("Time taken to get work items from query with queryGuid: (" + hmQueryTypeField.QueryGuid.ToString() + "is: " + (stopwatch.Elapsed.Minutes).ToString() + "Mins and " + stopwatch.Elapsed.Seconds + "secs.");
            DebugLogger.LogEnd("TraceabilityService", "GetHorizontalMatrixQueryTypeDataSource");
            return hmDataSource;
        }

        /// <summary>
        /// Job form of the horizontal matrix built from a list of custom fields; a null or empty
        /// list is cached as a Failed InvalidParameter result.
        /// </summary>
        public void GetHorizontalMatrixTypedDataSourceJob(string hmCustomFieldStr, string tokenKey, string jobGuid)
        {
            DebugLogger.LogStart("TraceabilityService", "GetHorizontalMatrixTypedDataSourceJob");
            // The list is deserialized outside the try, so an unreadable string throws out of the
            // method before any cache write.
            List<HorizontalMatrixCustomField> hmCustomFields = CommonUtility.Deserialize<List<HorizontalMatrixCustomField>>(hmCustomFieldStr);
            HorizontalMatrixDataSource hmDataSource = null;
            var stopwatch = new Stopwatch();
            string result = string.Empty;
            stopwatch.Start();

            try
            {
                IPersistenceServer server = BALCommon.GetPersistenceServer(null, null, tokenKey);
                if (server == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else if (hmCustomFields == null || hmCustomFields.Count == 0)
                {
                    DebugLogger.LogDebug("No workitem type selected.");
                    DebugLogger.LogError("Invalid Parameters");
                    ExceptionDetails exDetails = new ExceptionDetails();
                    exDetails.Details = "Invalid Parameters";
                    exDetails.Status = (int)WAStatusCode.InvalidParameter;
                    result = GetJobResultData(string.Empty, JobStatusTypes.Failed, exDetails);
                }
                else
                {
                    // The selected-type count is logged both before and after the repository call,
                    // so a missing second line points to a repository failure.
                    DebugLogger.LogDebug("work item types selected count: " + hmCustomFields.Count.ToString());
                    // As in the other horizontal job, the offset is fixed at 0.
                    hmDataSource = TraceabilityRepository.GetHorizontalMatrixDataSource(server, hmCustomFields, 0f);
                    string strData = hmDataSource == null ? string.Empty : CommonUtility.Serialize<HorizontalMatrixDataSource>(hmDataSource);
                    result = GetJobResultData(strData, JobStatusTypes.Success, null);
                    DebugLogger.LogDebug("work item types selected count: " + hmCustomFields.Count.ToString());
                }
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                // The fault details are discarded; GetJobResultData replaces null details with a
                // generic DatabaseLayerGenericError.
                result = GetJobResultData(string.Empty, JobStatusTypes.Failed, null);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                result = GetJobResultData(string.Empty, JobStatusTypes.Failed, null);
            }

            stopwatch.Stop();
            // Same cache key format and six-hour lifetime as the other job methods.
            RedisHelper.SaveInCache("jobresultprefix" + jobGuid, result, TimeSpan.FromHours(6));
            DebugLogger.LogDebug(string.Format("Time taken to get work items is: {0}:{1}:{2} min:sec:mil", stopwatch.Elapsed.Minutes, stopwatch.Elapsed.Seconds, stopwatch.Elapsed.Milliseconds));
            DebugLogger.LogEnd("TraceabilityService", "GetHorizontalMatrixTypedDataSourceJob");
        }

        /// <summary>
        /// Direct form of the typed horizontal matrix; unlike the query-based forms, a null or
        /// empty list just returns null with no fault, and every exception is logged and swallowed.
        /// </summary>
        public HorizontalMatrixDataSource GetHorizontalMatrixTypedDataSource(List<HorizontalMatrixCustomField> hmCustomFields, float tzoffset = 0f)
        {
            DebugLogger.LogStart("TraceabilityService", "GetHorizontalMatrixTypedDataSource");
            var stopwatch = new Stopwatch();
            HorizontalMatrixDataSource hmDataSource = null;
            stopwatch.Start();
            try
            {
                BALCommon.LogRequestInfo();
                var server = BALCommon.GetPersistenceServer(null, null, null);
                if (server == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else if (hmCustomFields == null || hmCustomFields.Count == 0)
                {
                    DebugLogger.LogDebug("No workitem type selected.");
                }
                else
                {
                    DebugLogger.LogDebug("work item types selected count: " + hmCustomFields.Count.ToString());
                    // The caller's tzoffset is passed through here, where the job form uses 0.
                    hmDataSource = TraceabilityRepository.GetHorizontalMatrixDataSource(server, hmCustomFields, tzoffset);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            stopwatch.Stop();
            DebugLogger.LogDebug("Time taken to get work items from having workItemTypes: (" + hmCustomFields + "is: " + (stopwatch.Elapsed.Minutes).ToString() + "Mins and " + stopwatch.Elapsed.Seconds + "secs.");
            DebugLogger.LogEnd("TraceabilityService", "GetHorizontalMatrixTypedDataSource");
            return hmDataSource;
        }

        /// <summary>
        /// Same shape as GetHorizontalMatrixTypedDataSource but calls the test-reporting repository
        /// method; its start and end log entries use the name "GetHorizontalMatrixTestReporting".
        /// </summary>
        public HorizontalMatrixDataSource GetHorizontalMatrixTestReportingDatasource(List<HorizontalMatrixCustomField> hmCustomFields, float tzoffset = 0f)
        {
            DebugLogger.LogStart("TraceabilityService", "GetHorizontalMatrixTestReporting");
            var stopwatch = new Stopwatch();
            HorizontalMatrixDataSource hmDataSource = null;
            stopwatch.Start();
            try
            {
                BALCommon.LogRequestInfo();
                var server = BALCommon.GetPersistenceServer(null, null, null);
                if (server == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else if (hmCustomFields == null || hmCustomFields.Count == 0)
                {
                    // An empty selection is only logged, so callers get null, the same as for a
                    // missing server or a caught exception.
                    DebugLogger.LogDebug("No workitem type selected.");
                }
                else
                {
                    DebugLogger.LogDebug("work item types selected count: " + hmCustomFields.Count.ToString());
                    // The caller's tzoffset is passed through unchanged.
                    hmDataSource = TraceabilityRepository.GetHorizontalMatrixTestReporting(server, hmCustomFields, tzoffset);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            stopwatch.Stop();
            DebugLogger.LogDebug("Time taken to get work items from having workItemTypes: (" + hmCustomFields + "is: " + (stopwatch.Elapsed.Minutes).ToString() + "Mins and " + stopwatch.Elapsed.Seconds + "secs.");
            DebugLogger.LogEnd("TraceabilityService", "GetHorizontalMatrixTestReporting");
            return hmDataSource;
        }

        /// <summary>
        /// Returns the test plans of the project that the request's server resolves to, or null
        /// when no server resolves or the repository throws.
        /// </summary>
        public List<ItemHierarchy> GetTestPlansOfProject()
        {
            DebugLogger.LogStart("TraceabilityService", "GetTestPlansOfProject");
            var stopwatch = new Stopwatch();
            List<ItemHierarchy> ItemHierarchy = null;
            stopwatch.Start();
            try
            {
                BALCommon.LogRequestInfo();
                var server = BALCommon.GetPersistenceServer(null, null, null);
                if (server == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    // The local variable shares its name with the ItemHierarchy type but only
                    // holds the repository's list.
                    ItemHierarchy = TraceabilityRepository.GetTesplansOfProject(server);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            stopwatch.Stop();
            DebugLogger.LogDebug("Time taken to get work items from having workItemTypes: (is: " + (stopwatch.Elapsed.Minutes).ToString() + "Mins and " + stopwatch.Elapsed.Seconds + "secs.");
            DebugLogger.LogEnd("TraceabilityService", "GetTestPlansOfProject");
            return ItemHierarchy;
        }

        /// <summary>
        /// Returns the suites of the given plan as ItemHierarchy items; planId goes to the
        /// repository unchecked. The start and end log entries reuse the name
        /// "GetTestPlansOfProject", so they look the same as that method's in the log.
        /// </summary>
        public List<ItemHierarchy> GetTestSuitesByPlanId(int planId)
        {
            DebugLogger.LogStart("TraceabilityService", "GetTestPlansOfProject");
            var stopwatch = new Stopwatch();
            List<ItemHierarchy> ItemHierarchy = null;
            stopwatch.Start();
            try
            {
                BALCommon.LogRequestInfo();
                var server = BALCommon.GetPersistenceServer(null, null, null);
                if (server == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    // null is returned when the server is missing or the repository throws.
                    ItemHierarchy = TraceabilityRepository.GetTestSuiteByPlanId(server, planId);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            stopwatch.Stop();
            DebugLogger.LogDebug("Time taken to get work items from having workItemTypes: (is: " + (stopwatch.Elapsed.Minutes).ToString() + "Mins and " + stopwatch.Elapsed.Seconds + "secs.");
            DebugLogger.LogEnd("TraceabilityService", "GetTestPlansOfProject");
            return ItemHierarchy;
        }

        /// <summary>
        /// Reads the test API configuration through the repository; null means either no server or
        /// a logged exception.
        /// </summary>
        public TestRunInputParameter GetTestApiConfigurationofOrganization()
        {
            DebugLogger.LogStart("TraceabilityService", "GetTestApiConfigurationofOrganization");
            var stopwatch = new Stopwatch();
            TestRunInputParameter configString = null;
            stopwatch.Start();
            try
            {
                BALCommon.LogRequestInfo();
                var server = BALCommon.GetPersistenceServer(null, null, null);
                if (server == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    configString = TraceabilityRepository.GetTestApiConfigurationofOrganization(server);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            stopwatch.Stop();
            DebugLogger.LogDebug("Time taken to get work items from having workItemTypes: (is: " + (stopwatch.Elapsed.Minutes).ToString() + "Mins and " + stopwatch.Elapsed.Seconds + "secs.");
            DebugLogger.LogEnd("TraceabilityService", "GetTestApiConfigurationofOrganization");
            return configString;
        }

        /// <summary>
        /// Builds the string every job method caches. Success puts the already-serialized data
        /// string into Result as is and ignores exceptionDetails. Any other status with null
        /// details stores a serialized ExceptionDetails whose Status is DatabaseLayerGenericError
        /// and whose Details is left unset. Otherwise the given details are serialized. The whole
        /// JobResultData is then serialized, so on success the data ends up serialized twice, once
        /// as a string inside the envelope.
        /// </summary>
        public string GetJobResultData(string datasource, JobStatusTypes status, ExceptionDetails exceptionDetails)
        {
            JobResultData jobResult = new JobResultData();
            jobResult.Status = status;

            // Only Success is treated as success; any other JobStatusTypes value falls through to
            // the error branches.
            if (status == JobStatusTypes.Success)
            {
                jobResult.Result = datasource;
            }
            else if (exceptionDetails == null)
            {
                ExceptionDetails exDetails = new ExceptionDetails();
                exDetails.Status = (int)WAStatusCode.DatabaseLayerGenericError;
                jobResult.Result = CommonUtility.Serialize<ExceptionDetails>(exDetails);
            }
            else
            {
                jobResult.Result = CommonUtility.Serialize<ExceptionDetails>(exceptionDetails);
            }

            return CommonUtility.Serialize<JobResultData>(jobResult);
        }

        /// <summary>
        /// Fetches a test result attachment's content, with the file name taken from the request's
        /// FileId; it returns null when there is no server, the FileId is missing or malformed, or
        /// anything throws.
        /// </summary>
        public AttachmentInfo GetTestResultAttachmentContent(AttachmentInfo attachmentInfo)
        {
            DebugLogger.LogStart("TraceabilityService", "GetTestResultAttachmentContent");
            AttachmentInfo attachmentContent = null;
            try
            {
                BALCommon.LogRequestInfo();
                var server = BALCommon.GetPersistenceServer(null, null, null);
                if (server == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else if (attachmentInfo != null && !string.IsNullOrEmpty(attachmentInfo.FileId))
                {
                    // FileId must be exactly four '/'-separated parts: "12/3/45/log.txt" gives run
                    // id 12, action result id 3, attachment id 45 and file name "log.txt". A file
                    // name that itself contains '/' yields more than four parts, and null is
                    // returned.
                    string[] fileInfo = attachmentInfo.FileId.Split('/');
                    if (fileInfo.Length == 4)
                    {
                        // Convert.ToInt32 throws on a non-numeric part; the catch below logs that
                        // and the method returns null.
                        int testCaseRunId = Convert.ToInt32(fileInfo[0]);
                        int actionResultId = Convert.ToInt32(fileInfo[1]);
                        int attachmentId = Convert.ToInt32(fileInfo[2]);
                        string fileName = fileInfo[3];
                        attachmentContent = TraceabilityRepository.GetTestResultAttachmentContent(server, testCaseRunId, actionResultId, attachmentId);
                        // The file name is not fetched from the repository; it is copied from the
                        // request's FileId onto the result.
                        attachmentContent.FileName = fileName;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("TraceabilityService", "GetTestResultAttachmentContent");
            return attachmentContent;
        }

        /// <summary>
        /// Builds smart-report output for the given work items. The result starts as a new, empty
        /// ExportFileResult, so callers get that empty object, not null, when the server is
        /// missing, the input is incomplete, or a non-fault exception is caught.
        /// </summary>
        public ExportFileResult GetHMSmartReportDatasource(SmartReportParamCollection workItemInfos, float tzoffset)
        {
            DebugLogger.LogStart("TraceabilityService", "GetHMSmartReportDatasource");
            var stopwatch = new Stopwatch();
            string smartReportUrl = string.Empty;
            ExportFileResult exportFileResult = new ExportFileResult();
            stopwatch.Start();

            try
            {
                BALCommon.LogRequestInfo();
                IPersistenceServer server = BALCommon.GetPersistenceServer(null, null, null);
                if (server == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else if (workItemInfos == null || workItemInfos.AllWorkItemIDs == null ||
                    workItemInfos.AllWorkItemIDs.Count == 0 || workItemInfos.WorkItemList == null || workItemInfos.WorkItemList.Count == 0)
                {
                    DebugLogger.LogDebug("No workitem info.");
                }
                else
                {
                    DebugLogger.LogDebug("work item info count: " + workItemInfos.AllWorkItemIDs.Count.ToString());
                    // The caller's tzoffset is passed through to the report generation.
                    exportFileResult = TraceabilityRepository.GenerateHMSmartReportDatasource(server, workItemInfos, tzoffset);
                }
            }
            catch (WebFaultException<ExceptionDetails> wfe)
            {
                // Faults from the repository go back to the caller; any other exception is logged
                // and the empty result is returned.
                throw wfe;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            stopwatch.Stop();
            // Timing uses Elapsed components, so hours are not shown in this message.
            DebugLogger.LogDebug(string.Format("Time taken to GetHMSmartReportDatasource is {0}:{1}:{2} min:secs:mil ", stopwatch.Elapsed.Minutes, stopwatch.Elapsed.Seconds, stopwatch.Elapsed.Milliseconds));
            DebugLogger.LogEnd("TraceabilityService", "GetHMSmartReportDatasource");
            return exportFileResult;
        }
    }
}
