/*
 * Builds the HTML of report smart sections from work item queries, baselines, reviews and
 * traceability matrices, returning one result per section. A query section either runs a stored
 * query named by a GUID or takes URL-encoded query text. In that text, SetQueryProjectName,
 * SetIterationPath, SetAreaPath and getEndPorjectName first replace the leading project segment of
 * area and iteration path literals with the configured SetProjectName setting. The query, baseline
 * and review entry points share one loop: resolve the report path, falling back to a legacy report
 * config path, render the section, then turn empty HTML into the no-result placeholder. The
 * traceability entry point builds matrix rows from the report file's work item levels, flattens
 * the matrix into report parameters and renders them. The persistence server passed to the
 * constructor is the only state shared across calls.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.Report;
using torneTo.Web.Persistence;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using System.Web;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// Class for reporting
    /// </summary>
    public class ReportingRepository
    {
        /// <summary>
        /// PersistenceServer object reference
        /// </summary>
        IPersistenceServer mPersistenceServer;
        /// <summary>
        /// HTML string for result not found
        /// </summary>
        private const string CONST_NO_RESULT_FOUND_HTML = "<span style='font-size: small; color: rgb(140, 140, 140); '>&lt;No Result Found&gt;</span>";

        /// <summary>
        /// Link type filter of a matrix row that follows every link
        /// </summary>
        private const string CONST_ANY_LINK_TYPE = "[Any]";

        /// <summary>
        /// Prefixes of area path clauses in query text. Each ends at the opening quote of the path
        /// literal, so the first apostrophe found from a match is that quote. The last entry is the
        /// team areas macro, whose project segment SetAreaPath writes in square brackets.
        /// </summary>
        private string[] CONST_SYSTEM_AREA_PATH_QUERY = new[] { "[System.AreaPath] = '", "[System.AreaPath] <> '", "[System.AreaPath] under '", "[System.AreaPath] in ('", "@teamAreas('" };
        /// <summary>
        /// Prefixes of iteration path clauses, built the same way as the area prefixes. There is no
        /// macro form here, so SetIterationPath never brackets the project name.
        /// </summary>
        private string[] CONST_SYSTEM_ITERATION_PATH_QUERY = new[] { "[System.IterationPath] = '", "[System.IterationPath] <> '", "[System.IterationPath] under '", "[System.IterationPath] in ('" };

        /// <summary>
        /// ReportingRepository constructor
        /// </summary>
        /// <param name="persistenceServer">PersistenceServer object</param>
        public ReportingRepository(IPersistenceServer persistenceServer)
        {
            // The server is kept for the object's lifetime and is handed to every utility and
            // helper repository this class creates.
            mPersistenceServer = persistenceServer;
        }

        /// <summary>
        /// Rewrites the project segment of every recognised iteration and area path literal in a
        /// query text to the SetProjectName server setting, iteration prefixes first and area
        /// prefixes after. Returns the text unchanged when it or the setting is null or empty. An
        /// exception from the setting lookup or a rewrite is logged, and the text is returned as
        /// far as it was rewritten.
        /// </summary>
        private string SetQueryProjectName(string queryGuid)
        {
            DebugLogger.LogStart(nameof(ReportingRepository), nameof(SetQueryProjectName));

            try
            {
                if (!string.IsNullOrEmpty(queryGuid))
                {
                    string projectName = mPersistenceServer.ServerSettings.Settings["SetProjectName"].ToString();
                    if (!string.IsNullOrEmpty(projectName))
                    {
                        // Each prefix is applied to the whole text in turn, so a query with both
                        // an equals clause and an under clause has both rewritten.
                        foreach (var path in this.CONST_SYSTEM_ITERATION_PATH_QUERY)
                        {
                            queryGuid = SetIterationPath(queryGuid, projectName, path);
                        }

                        foreach (var path in this.CONST_SYSTEM_AREA_PATH_QUERY)
                        {
                            queryGuid = SetAreaPath(queryGuid, projectName, path);
                        }
                    }
                    else
                    {
                        DebugLogger.LogInfo("projectName value is null or empty.");
                    }
                }
                else
                {
                    DebugLogger.LogInfo("queryGuid value is null or empty.");
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }

            DebugLogger.LogEnd(nameof(ReportingRepository), nameof(SetQueryProjectName));

            return queryGuid;
        }

        /// <summary>
        /// Replaces the first path segment after an occurrence of the iteration prefix with the
        /// project name, then recurses from just past the replaced segment until no further
        /// occurrence is found. With project NewProj, [System.IterationPath] under 'OldProj\Sprint
        /// 1' becomes [System.IterationPath] under 'NewProj\Sprint 1'. In an in list, only the
        /// first literal after the prefix is rewritten.
        /// </summary>
        private string SetIterationPath(string queryGuid, string projectName, string iterationPath, int startingPoint = 0)
        {
            DebugLogger.LogStart(nameof(ReportingRepository), nameof(SetIterationPath));
            DebugLogger.LogInfo("Query Guid value is : " + queryGuid);

            try
            {
                if (queryGuid.Contains(iterationPath))
                {
                    int startIndex = queryGuid.IndexOf(iterationPath, startingPoint, StringComparison.CurrentCulture);
                    // Recursion ends here once IndexOf returns -1 for the rest of the text, and
                    // the text is returned as rewritten so far.
                    if (startIndex > 0)
                    {
                        // Each prefix ends with an apostrophe, so this finds the quote that opens
                        // the path literal.
                        int startProjectName = queryGuid.IndexOf(@"'", startIndex, StringComparison.CurrentCulture);
                        if (startProjectName > 0)
                        {
                            // The segment runs to the first backslash or closing apostrophe. A
                            // literal with neither after the quote ends the rewrite for this
                            // prefix.
                            int endProjectName = getEndPorjectName(queryGuid, startProjectName);

                            if (endProjectName > 0)
                            {
                                // Removing the quote and old project name, then inserting a quote
                                // and the new name, leaves the rest of the literal, from the
                                // backslash or closing quote on, as it was.
                                queryGuid = queryGuid.Remove(startProjectName, endProjectName - startProjectName);
                                queryGuid = queryGuid.Insert(startProjectName, "'" + projectName);
                                // The next search starts one past the old segment's end, so the
                                // prefix just handled lies before the start and is not matched
                                // again.
                                queryGuid = SetIterationPath(queryGuid, projectName, iterationPath, endProjectName + 1);
                            }
                            else
                            {
                                DebugLogger.LogInfo("Endprojectname value is less than zero.");
                            }
                        }
                        else
                        {
                            DebugLogger.LogInfo("startProjectName value is less than zero.");
                        }
                    }
                    else
                    {
                        DebugLogger.LogInfo("StartIndex value is less than zero.");
                    }
                }
                else
                {
                    DebugLogger.LogInfo("Query does't containg iteration path constant.");
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }


            DebugLogger.LogEnd(nameof(ReportingRepository), nameof(SetIterationPath));

            return queryGuid;
        }

        /// <summary>
        /// Returns the index of the first backslash or apostrophe after the opening quote, or -1 if
        /// there is none. For 'Proj\Area' with the quote at 0 it returns 5, at the backslash. For
        /// 'Proj' it also returns 5, at the closing quote.
        /// </summary>
        private int getEndPorjectName(string queryGuid, int startProjectName)
        {
            var endProjectName = -1;
            for (var i = startProjectName + 1; i < queryGuid.Length; i++)
            {
                if (queryGuid[i] == '\\' || queryGuid[i] == '\'')
                {
                    endProjectName = i;
                    break;
                }
            }

            return endProjectName;
        }

        /// <summary>
        /// Area counterpart of SetIterationPath, with the same search, replace and recurse steps.
        /// Unlike that method, it checks for null or empty text itself and returns it untouched.
        /// </summary>
        private string SetAreaPath(string queryGuid, string projectName, string areaPath, int startingPoint = 0)
        {
            DebugLogger.LogStart(nameof(ReportingRepository), nameof(SetAreaPath));
            DebugLogger.LogInfo("Query Guid value is : " + queryGuid);

            try
            {
                if (!string.IsNullOrEmpty(queryGuid) && queryGuid.Contains(areaPath))
                {
                    int startIndex = queryGuid.IndexOf(areaPath, startingPoint, StringComparison.CurrentCulture);
                    if (startIndex > 0)
                    {
                        int startProjectName = queryGuid.IndexOf(@"'", startIndex, StringComparison.CurrentCulture);
                        if (startProjectName > 0)
                        {
                            int endProjectName = getEndPorjectName(queryGuid, startProjectName);
                            if (endProjectName > 0)
                            {
                                queryGuid = queryGuid.Remove(startProjectName, endProjectName - startProjectName);
                                // For the team areas macro the project name is wrapped in square
                                // brackets, so with project New, @teamAreas('Old\Team') becomes
                                // @teamAreas('[New]\Team').
                                if (areaPath.Contains("@teamAreas"))
                                {
                                    queryGuid = queryGuid.Insert(startProjectName, "'[" + projectName + "]");
                                }
                                else
                                {
                                    queryGuid = queryGuid.Insert(startProjectName, "'" + projectName);
                                }

                                queryGuid = SetAreaPath(queryGuid, projectName, areaPath, endProjectName + 1);
                            }
                            else
                            {
                                DebugLogger.LogInfo("endProjectName value is less than zero.");
                            }
                        }
                        else
                        {
                            DebugLogger.LogInfo("startProjectName value is less than zero.");
                        }
                    }
                    else
                    {
                        DebugLogger.LogInfo("Startindex value is less than zero");
                    }
                }
                else
                {
                    DebugLogger.LogInfo("query does not containg area path constant");
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }

            DebugLogger.LogEnd(nameof(ReportingRepository), nameof(SetAreaPath));
            return queryGuid;
        }

        /// <summary>
        /// Method to GetReportHtmlOfQueryTypeSmartSection by queryString
        /// </summary>
        /// <param name="queryGuid">Query</param>
        /// <param name="reportPath">Report path from where XSL has to be taken</param>
        /// <param name="cssPath">Css path</param>
        /// <param name="workItemUrl">Custom url for clickable workitems</param>
        /// <param name="tzOffset">Timezone offset</param>
        public string GetReportHtmlOfQueryTypeSmartSection(string queryGuid, string reportPath, string cssPath, string workItemUrl, float tzOffset = 0)
        {
            DebugLogger.LogDebug("ReportingRepository.GetSmartReportHtmlByQueryString:: Start");
            var htmlContent = string.Empty;
            try
            {
                IServerElementBase[] workItemCollection;
                // A GUID names a stored query to run. Any other text is taken as a URL-encoded
                // query, which is decoded and given the configured project name before it runs.
                if (Guid.TryParse(queryGuid, out var queryId))
                {
                    workItemCollection = mPersistenceServer.ServerElements.Get(queryId, true);
                }
                else
                {
                    queryGuid = HttpUtility.UrlDecode(queryGuid);
                    queryGuid = SetQueryProjectName(queryGuid);
                    workItemCollection = mPersistenceServer.ServerElements.GetByQuery(queryGuid);
                }

                // When no work items come back, an empty string is returned, which callers turn
                // into the no-result placeholder. This early return skips the end log.
                if (workItemCollection == null || workItemCollection.Length == 0)
                {
                    return htmlContent;
                }

                SmartReportUtility smartReportUtility = new SmartReportUtility(mPersistenceServer);
                htmlContent = smartReportUtility.GetSmartSectionHtml(smartReportUtility, reportPath, cssPath, workItemCollection, workItemUrl, FileType.Html, false, true, tzOffset);
            }
            catch (WebFaultException<ExceptionDetails> webFaultException)
            {
                // A fault already shaped for the web layer passes through without being logged
                // here.
                throw webFaultException;
            }
            catch (Exception exception)
            {
                // Any other exception is logged and raised again as an HTTP 500 web fault whose
                // details carry the Failure status.
                DebugLogger.LogError(exception);
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)WAStatusCode.Failure };
                DebugLogger.LogDebug("ReportingRepository.GetSmartReportHtmlByQueryString::End");
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogDebug("ReportingRepository.GetSmartReportHtmlByQueryString::End");
            return htmlContent;
        }

        /// <summary>
        /// Method to get smart section of query type
        /// </summary>
        /// <param name="smartSectionCollection">Smart section collection</param>
        /// <returns>return smart report result collection</returns>
        public SmartReportResultCollection GetSmartSectionOfQueryType(SmartSectionCollection smartSectionCollection, float tzOffset = 0)
        {
            // Builds one result per section, in collection order. The state variables live outside
            // the loop. isSuccess and the status code are set in every branch, while smartPartName
            // is set only when a path is invalid or HTML is produced.
            SmartReportResultCollection smartReportResultCollection = new SmartReportResultCollection();
            SmartReportUtility smartReportUtility = new SmartReportUtility(mPersistenceServer);
            bool isSuccess = false;
            string smartPartName = string.Empty;
            WAStatusCode waStatusCode = WAStatusCode.NoResultFound;
            string htmlContent = string.Empty;

            foreach (var smartSection in smartSectionCollection)
            {
                htmlContent = string.Empty;
                var isValidReportPath = true;
                // When the report path has no valid file, the legacy config name is looked up in
                // the same directory. If GetDirectoryName gives null, the workspace folder is used
                // instead.
                if (string.IsNullOrEmpty(smartReportUtility.GetValidExtentionedFilePath(smartSection.ReportPath)))
                {
                    var legacyReportPath = smartReportUtility.CheckForLegacyReportConfigPath(smartSection.ReportPath);
                    var legacyReportConfigPath = Path.Combine(Path.GetDirectoryName(smartSection.ReportPath) ?? CommonUtility.WorkspaceFolder, legacyReportPath);
                    var validLegacyReportPath = smartReportUtility.GetValidExtentionedFilePath(legacyReportConfigPath);
                    if (string.IsNullOrEmpty(validLegacyReportPath))
                    {
                        smartPartName = Path.GetFileNameWithoutExtension(smartSection.ReportPath);
                        // An unresolved path gives an InvalidReportPath result with empty HTML,
                        // and no query is run.
                        waStatusCode = WAStatusCode.InvalidReportPath;
                        isSuccess = false;
                        isValidReportPath = false;
                    }
                    else
                    {
                        // The section object is changed in place, so the caller sees the resolved
                        // legacy path afterwards.
                        smartSection.ReportPath = validLegacyReportPath;
                    }
                }

                if (isValidReportPath)
                {
                    // A web fault thrown by the query rendering is not caught here, so it ends the
                    // whole collection rather than one section.
                    htmlContent = GetReportHtmlOfQueryTypeSmartSection(smartSection.QueryGuid, smartSection.ReportPath, smartSection.CssPath, smartSection.WorkItemUrl, tzOffset);
                    if (string.IsNullOrEmpty(htmlContent))
                    {
                        // Empty HTML becomes the grey no-result placeholder, so the result still
                        // carries HTML that can be displayed.
                        htmlContent = ReportingRepository.CONST_NO_RESULT_FOUND_HTML;
                        isSuccess = false;
                        waStatusCode = WAStatusCode.NoResultFound;
                    }
                    else
                    {
                        isSuccess = true;
                        waStatusCode = WAStatusCode.Success;
                        // The part name is the report file name without its folder or extension,
                        // for example Summary for Reports\Summary.xml.
                        smartPartName = Path.GetFileNameWithoutExtension(smartSection.ReportPath);
                    }
                }

                
                SmartReportResult smartReportResult = new SmartReportResult()
                {
                    IsSuccess = isSuccess,
                    SmartReportHtml = htmlContent,
                    WaStatusCode = waStatusCode,
                    SmartPartName = smartPartName
                };

                // A result is added for every section, including failed ones, so results pair with
                // sections by position.
                smartReportResultCollection.Add(smartReportResult);
            }
            return smartReportResultCollection;
        }
        /// <summary>
        /// Method to get smart section of baseline type
        /// </summary>
        /// <param name="smartSectionCollection">Smart section collection</param>
        /// <returns>return smart report result collection</returns>
        public SmartReportResultCollection GetSmartSectionOfBaselineType(SmartSectionCollection smartSectionCollection, float tzOffset = 0)
        {
            // Follows the same path resolution and result flow as GetSmartSectionOfQueryType. A
            // single baseline repository renders every section from the section object itself
            // rather than from its query.
            IBaselineRepository baselineRepository = new BaselineRepository(mPersistenceServer);
            SmartReportResultCollection smartReportResultCollection = new SmartReportResultCollection();
            SmartReportUtility smartReportUtility = new SmartReportUtility(mPersistenceServer);
            bool isSuccess = false;
            string smartPartName = string.Empty;
            WAStatusCode waStatusCode = WAStatusCode.NoResultFound;
            string htmlContent = string.Empty;

            foreach (var smartSection in smartSectionCollection)
            {
                htmlContent = string.Empty;
                var isValidReportPath = true;
                if (string.IsNullOrEmpty(smartReportUtility.GetValidExtentionedFilePath(smartSection.ReportPath)))
                {
                    var legacyReportPath = smartReportUtility.CheckForLegacyReportConfigPath(smartSection.ReportPath);
                    var legacyReportConfigPath = Path.Combine(Path.GetDirectoryName(smartSection.ReportPath) ?? CommonUtility.WorkspaceFolder, legacyReportPath);
                    var validLegacyReportPath = smartReportUtility.GetValidExtentionedFilePath(legacyReportConfigPath);
                    if (string.IsNullOrEmpty(validLegacyReportPath))
                    {
                        smartPartName = Path.GetFileNameWithoutExtension(smartSection.ReportPath);
                        waStatusCode = WAStatusCode.InvalidReportPath;
                        isSuccess = false;
                        isValidReportPath = false;
                    }
                    else
                    {
                        smartSection.ReportPath = validLegacyReportPath;
                    }
                }

                if (isValidReportPath)
                {
                    htmlContent = baselineRepository.GetReportHtmlOfBaselineTypeSmartSection(baselineRepository, smartSection, tzOffset);
                    if (string.IsNullOrEmpty(htmlContent))
                    {
                        htmlContent = ReportingRepository.CONST_NO_RESULT_FOUND_HTML;
                        isSuccess = false;
                        waStatusCode = WAStatusCode.NoResultFound;
                    }
                    else
                    {
                        isSuccess = true;
                        waStatusCode = WAStatusCode.Success;
                        smartPartName = Path.GetFileNameWithoutExtension(smartSection.ReportPath);
                    }
                }
                
                SmartReportResult smartReportResult = new SmartReportResult()
                {
                    IsSuccess = isSuccess,
                    SmartReportHtml = htmlContent,
                    WaStatusCode = waStatusCode,
                    SmartPartName = smartPartName
                };

                smartReportResultCollection.Add(smartReportResult);
            }
            return smartReportResultCollection;
        }

        /// <summary>
        /// Method to get smart section of review type
        /// </summary>
        /// <param name="smartSectionCollection">Smart section collection</param>
        /// <returns>return smart report result collection</returns>
        public SmartReportResultCollection GetSmartSectionOfReviewType(SmartSectionCollection smartSectionCollection, float tzOffset = 0)
        {
            // Reads the tokenkey header of the current HTTP request, so this method needs
            // HttpContext.Current and works only inside a request. The token goes to the one
            // review repository used for every section.
            var token = HttpContext.Current.Request.Headers["tokenkey"];
            ReviewRepository reviewRepository = new ReviewRepository(mPersistenceServer, token);
            SmartReportResultCollection smartReportResultCollection = new SmartReportResultCollection();
            SmartReportUtility smartReportUtility = new SmartReportUtility(mPersistenceServer);
            bool isSuccess = false;
            string smartPartName = string.Empty;
            WAStatusCode waStatusCode = WAStatusCode.NoResultFound;
            string htmlContent = string.Empty;

            foreach (var smartSection in smartSectionCollection)
            {
                htmlContent = string.Empty;
                var isValidReportPath = true;
                if (string.IsNullOrEmpty(smartReportUtility.GetValidExtentionedFilePath(smartSection.ReportPath)))
                {
                    var legacyReportPath = smartReportUtility.CheckForLegacyReportConfigPath(smartSection.ReportPath);
                    var legacyReportConfigPath = Path.Combine(Path.GetDirectoryName(smartSection.ReportPath) ?? CommonUtility.WorkspaceFolder, legacyReportPath);
                    var validLegacyReportPath = smartReportUtility.GetValidExtentionedFilePath(legacyReportConfigPath);
                    if (string.IsNullOrEmpty(validLegacyReportPath)) 
                    {
                        waStatusCode = WAStatusCode.InvalidReportPath;
                        smartPartName = Path.GetFileNameWithoutExtension(smartSection.ReportPath);
                        isSuccess = false;
                        isValidReportPath = false;
                    }
                    else
                    {
                        smartSection.ReportPath = validLegacyReportPath;
                    }
                }

                if (isValidReportPath)
                {
                    // The review repository renders from the whole section, including its possibly
                    // replaced legacy report path.
                    htmlContent = reviewRepository.GetReportHtmlOfReviewTypeSmartSection(reviewRepository, smartSection, tzOffset);
                    if (string.IsNullOrEmpty(htmlContent))
                    {
                        htmlContent = ReportingRepository.CONST_NO_RESULT_FOUND_HTML;
                        isSuccess = false;
                        waStatusCode = WAStatusCode.NoResultFound;
                    }
                    else
                    {
                        isSuccess = true;
                        waStatusCode = WAStatusCode.Success;
                        smartPartName = Path.GetFileNameWithoutExtension(smartSection.ReportPath);
                    }
                }
               

                SmartReportResult smartReportResult = new SmartReportResult()
                {
                    IsSuccess = isSuccess,
                    SmartReportHtml = htmlContent,
                    WaStatusCode = waStatusCode,
                    SmartPartName = smartPartName
                };

                smartReportResultCollection.Add(smartReportResult);
            }
            return smartReportResultCollection;
        }

        /// <summary>
        /// Method to get smart section of traceability type: the horizontal matrix of the section's query, its rows
        /// with their linked work items, reported through the section's report and css
        /// </summary>
        /// <param name="smartSectionCollection">Smart section collection</param>
        /// <returns>return smart report result collection</returns>
        public SmartReportResultCollection GetSmartSectionOfTraceabilityType(SmartSectionCollection smartSectionCollection, float tzOffset = 0)
        {
            SmartReportResultCollection smartReportResultCollection = new SmartReportResultCollection();
            SmartReportUtility smartReportUtility = new SmartReportUtility(mPersistenceServer);

            // Unlike the other section types, all result state here is fresh for each section. The
            // part name comes from the report path in every case, and there is no legacy path
            // fallback.
            foreach (var smartSection in smartSectionCollection)
            {
                string htmlContent = string.Empty;
                bool isSuccess = false;
                WAStatusCode waStatusCode = WAStatusCode.NoResultFound;
                string smartPartName = Path.GetFileNameWithoutExtension(smartSection.ReportPath);
                // Gives the report file to read, or empty when none exists, which leads to an
                // InvalidReportPath result with empty HTML.
                string reportPath = smartReportUtility.GetValidExtentionedFilePath(smartSection.ReportPath);
                if (string.IsNullOrEmpty(reportPath))
                {
                    waStatusCode = WAStatusCode.InvalidReportPath;
                }
                else
                {
                    // The matrix's rows are the report's levels, from its first work item level down its first links.
                    List<HorizontalMatrixCustomField> customRows = new List<HorizontalMatrixCustomField>();
                    // Only the first top-level work item of the report's XML is used. Errors from
                    // reading or parsing the file are not caught and reach the caller.
                    SFUtility.XMLStrct level = new SFUtility.SmartReport().getXMLWorkitems(File.ReadAllText(reportPath)).FirstOrDefault();
                    // Each step follows only the first link, so a report chain of types A, B and C
                    // gives three rows. A null or empty links list ends the walk.
                    for (; level != null; level = level.links?.FirstOrDefault())
                    {
                        // Every row accepts any link type and adds no custom fields, so the matrix
                        // is not narrowed by link type or widened by fields.
                        customRows.Add(new HorizontalMatrixCustomField { WiType = level.workItemType, LinkTypes = new List<string> { CONST_ANY_LINK_TYPE }, LinkTypesAsName = new List<string> { CONST_ANY_LINK_TYPE }, IsAllLinksAllowed = true, CustomFields = new List<string>() });
                    }
                    // The matrix is built only when QueryGuid parses as a GUID and the report gave
                    // at least one level. Otherwise it is null, and the section reports no result.
                    HorizontalMatrixDataSource matrix = Guid.TryParse(smartSection.QueryGuid, out var queryId) && customRows.Count > 0
                        ? TraceabilityRepository.GetHorizontalMatrixDataSource(mPersistenceServer, new HorizontalMatrixQueryTypeField { QueryGuid = queryId, CustomRows = customRows, ApplyToAllLinks = true }, tzOffset)
                        : null;
                    // The matrix is flattened into parameters that keep its nesting. Every
                    // distinct id in it, at any depth, is then fetched in one call.
                    List<SmartReportParam> workItems = ToSmartReportParams(matrix);
                    List<int> workItemIds = new List<int>();
                    CollectWorkItemIds(workItems, workItemIds);
                    if (workItemIds.Count > 0)
                    {
                        // Fetched items are filtered to IServerElement before the data source
                        // matches them to the parameters.
                        List<IServerElement> elements = mPersistenceServer.ServerElements.Get(workItemIds.ToArray()).OfType<IServerElement>().ToList();
                        SmartReportDataSource dataSource = smartReportUtility.GenerateSmartReportDatasource(elements, workItems, smartSection.WorkItemUrl, smartSection.ReportPath, false, null, tzOffset, null, FileType.Traceability);
                        // A null or empty data source gives empty HTML, which becomes the
                        // no-result placeholder below.
                        htmlContent = dataSource == null || dataSource.Count == 0 ? string.Empty : smartReportUtility.GetSmartReportHtmlFormat(dataSource, FileType.Html, smartSection.ReportPath, smartSection.CssPath, true);
                    }
                    if (string.IsNullOrEmpty(htmlContent))
                    {
                        htmlContent = ReportingRepository.CONST_NO_RESULT_FOUND_HTML;
                    }
                    else
                    {
                        isSuccess = true;
                        waStatusCode = WAStatusCode.Success;
                    }
                }

                // One result is added per section, including those with an invalid report path, in
                // collection order.
                smartReportResultCollection.Add(new SmartReportResult()
                {
                    IsSuccess = isSuccess,
                    SmartReportHtml = htmlContent,
                    WaStatusCode = waStatusCode,
                    SmartPartName = smartPartName
                });
            }
            return smartReportResultCollection;
        }

        /// <summary>The matrix rows as report parameters, each with its linked work items.</summary>
        private static List<SmartReportParam> ToSmartReportParams(HorizontalMatrixDataSource matrix)
        {
            // A null matrix, or null links at any level, becomes an empty list, so every returned
            // parameter has a non-null Links list. Null items and ids of zero or less are dropped
            // together with their links, and every kept item is marked live.
            return (matrix ?? new HorizontalMatrixDataSource()).Where(item => item != null && item.id > 0)
                .Select(item => new SmartReportParam { WorkItemId = item.id, WorkItemRevisionId = item.revisionId, WorkItemUpdateId = item.updateId, IsLive = true, Links = ToSmartReportParams(item.links) })
                .ToList();
        }

        /// <summary>
        /// Adds each work item id depth-first, parent before its links, and skips ids already
        /// present, so ids keep first-seen order. For top-level items 5, linking 7 and 9, and 7,
        /// linking 5, the list becomes 5, 7, 9.
        /// </summary>
        private static void CollectWorkItemIds(List<SmartReportParam> workItems, List<int> ids)
        {
            foreach (SmartReportParam workItem in workItems)
            {
                if (!ids.Contains(workItem.WorkItemId))
                {
                    ids.Add(workItem.WorkItemId);
                }
                CollectWorkItemIds(workItem.Links, ids);
            }
        }
    }
}
