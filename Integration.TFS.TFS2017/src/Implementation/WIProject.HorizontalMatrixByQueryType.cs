/*
 * Builds the row-by-row traceability matrix data source for a TFS project, choosing the build by
 * the query type and the custom rows in the request. Variant management requests map link-type
 * reference names to display names, collect version packages into a revision tree and hand it to
 * the traceability runner. Requests that pass the test API checks sort the query's work items into
 * plan, suite and requirement ids, load them as virtual work items and convert them recursively.
 * Other requests run the saved query without Test Case Result rows and then attach test points
 * under matching test case models. A separate overload serves SmartDocs requests, and both it and
 * the variant path log exceptions and return the empty source they started with.
 */
using System.Linq;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System;
using System.Collections.Generic;
using EW = Torrarix.TfsClients.Api;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using Microsoft.VisualStudio.Services.WebApi;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;
using Microsoft.TeamFoundation.Client;
using Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Integration.Mongo.RevisionLink;
using Integration.TFS.TFS2017.Classes;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using WorkItem = Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem;


namespace Integration.TFS.TFS2017.Implementation
{
    partial class WIProject : EW.IWIProject
    {
        #region Public Members

        /// <summary>
        /// The result comes from exactly one of three builders: the variant management builder, the
        /// test API conversion, or the regular query with optional test point grafting.
        /// dateTimeFormat, tzoffset and isTimeStampShow are passed unchanged to whichever builder
        /// runs.
        /// </summary>
        public torneTo.Web.Common.HorizontalMatrixDataSource GetHorizontalMatrixDataSource(torneTo.Web.Common.HorizontalMatrixQueryTypeField hmQuertyTyeField, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            // The runner is created before the variant check, but only the test API and regular
            // query paths below use it.
            QueryRunnerForTraceability runner = new QueryRunnerForTraceability(this._project.Store.TeamProjectCollection, this._project.Name, this, this._teamProjectCollection.Credentials);
            HorizontalMatrixDataSource ds = new HorizontalMatrixDataSource();
            // QueryType is compared to the enum member's name as a string, so the request must
            // carry exactly "VariantManagement" to take this path; a null request skips the check.
            if (hmQuertyTyeField != null && hmQuertyTyeField.QueryType == FileType.VariantManagement.ToString())
            {
                ds = GetHorizontalMatrixDataSourceFromVpm(hmQuertyTyeField, dateTimeFormat, tzoffset, isTimeStampShow);
                return ds;
            }
            #region Test Api

            // When the test API is not allowed the list stays empty, validation is skipped, and
            // the flag below stays false, which sends the request down the regular query path.
            List<VirtualWorkItemDefinition> definitions = new List<VirtualWorkItemDefinition>();
            if (hmQuertyTyeField.IsTestApiAllowed)
            {
                definitions = CreateDefinitionForTestApi(hmQuertyTyeField.CustomRows);
            }
            // This flag picks the branch at the test API check further down: true builds virtual
            // work items, false runs the regular query.
            bool isTestApiValidationPassed = false;
            if (definitions.Count > 0)
            {
                isTestApiValidationPassed = ValidationForTestApi(definitions);
            }
            // Passing validation is not enough when the first custom row carries RecentUpdate: the
            // flag is then reset and comes back only if RecentUpdate is true and the organization
            // configuration has IsMrTestApiWiQueryType set to true. For example, RecentUpdate =
            // false sends a validated request to the regular path, while a null RecentUpdate keeps
            // the validation result.
            if (isTestApiValidationPassed == true && hmQuertyTyeField.CustomRows != null && hmQuertyTyeField.CustomRows.Count > 0)
            {
                if (hmQuertyTyeField.CustomRows[0].RecentUpdate != null)
                {
                    isTestApiValidationPassed = false;
                    bool tmpRecentUpdateStatus = (bool)hmQuertyTyeField.CustomRows[0].RecentUpdate;
                    if (tmpRecentUpdateStatus == true)
                    {
                        // The organization configuration is read only when RecentUpdate is true; a
                        // null configuration or a null flag in it leaves the test API path off.
                        TestRunInputParameter parameter = GetTestApiConfigurationofOrganization();
                        if (parameter != null)
                        {
                            if (parameter.IsMrTestApiWiQueryType != null)
                            {
                                bool isMrTestApiWiQueryType = (bool)parameter.IsMrTestApiWiQueryType;
                                if (isMrTestApiWiQueryType == true)
                                {
                                    isTestApiValidationPassed = true;
                                }
                            }
                        }
                    }
                }
            }

            if (isTestApiValidationPassed)
            {

                // Both runners are built from the same collection, project name, owning project
                // and credentials, so the virtual items come from the same store the query ran
                // against.
                VirtualWorkItemQueryRunner virtualWorkItemQueryRunner = new VirtualWorkItemQueryRunner(this._project.Store.TeamProjectCollection, this._project.Name, this, this._teamProjectCollection.Credentials);
                // Logic to decide on the Type of Work Item
                List<int> ids = runner.GetWorkItemIdsFromQueryGuid(hmQuertyTyeField.QueryGuid);
                // Only the System.WorkItemType field of each returned item is read below, to sort
                // its id into one of three lists.
                List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem> workItems = runner.GetWorkItemsPageWise(ids, WorkItemExpand.None);

                List<int> planIds = new List<int>();
                List<int> suiteIds = new List<int>();
                List<int> pbiIds = new List<int>();
                // Items without fields or without a type field are skipped, as are types outside
                // the five listed (a Test Case, for example). The three requirement type names all
                // land in pbiIds.
                foreach (Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem workItem in workItems)
                {
                    if (workItem.Fields != null && workItem.Fields.Count > 0 && workItem.Fields.ContainsKey("System.WorkItemType"))
                    {
                        if ((string)workItem.Fields["System.WorkItemType"] == "Test Plan")
                        {
                            planIds.Add(Convert.ToInt32(workItem.Id));
                        }
                        else if ((string)workItem.Fields["System.WorkItemType"] == "Test Suite")
                        {
                            suiteIds.Add(Convert.ToInt32(workItem.Id));
                        }
                        else if (((string)workItem.Fields["System.WorkItemType"] == "Product Backlog Item") ||
                            ((string)workItem.Fields["System.WorkItemType"] == "User Story") ||
                            ((string)workItem.Fields["System.WorkItemType"] == "Requirement"))
                        {
                            pbiIds.Add(Convert.ToInt32(workItem.Id));
                        }
                    }                    
                }

                // Ids are assigned and the tree is built only when the query returned at least one
                // test plan, suite or requirement. Otherwise ds stays the empty source created at the start.
                if (planIds.Count > 0 || suiteIds.Count > 0 || pbiIds.Count > 0)
                {
                    // Only the first definition and its first child get ids. Which list they
                    // receive depends on their VType, so a PBI root gets the requirement ids.
                    if (definitions[0].VType == VType.VTestPlan)
                    {
                        // The lists are assigned as objects, not copied. For example, a query
                        // returning plan 10 and suites 11 and 12 gives a VTestPlan root [10] and a
                        // VTestSuite child [11, 12].
                        definitions[0].Ids = planIds;
                    }
                    else if (definitions[0].VType == VType.VTestSuite)
                    {
                        definitions[0].Ids = suiteIds;
                    }
                    else if (definitions[0].VType == VType.VPbi)
                    {
                        definitions[0].Ids = pbiIds;
                    }
                    // Only the first child receives ids here; deeper levels and other siblings
                    // keep whatever Ids they already had.
                    if (definitions[0].Children != null)
                    {
                        if (definitions[0].Children[0].VType == VType.VTestSuite)
                        {
                            definitions[0].Children[0].Ids = suiteIds;
                        }
                        else if (definitions[0].Children[0].VType == VType.VPbi)
                        {
                            definitions[0].Children[0].Ids = pbiIds;
                        }
                    }
                    // The filled definitions drive the virtual query, and its items are wrapped in
                    // a WrapperCollection because that is the input type of the recursive
                    // conversion.
                    List<EW.IWorkItem> vWorkItems = virtualWorkItemQueryRunner.GetVirtualWorkItemsAsWorkItems(definitions);

                    WrapperCollection<EW.IWorkItem> workItemsList = new WrapperCollection<EW.IWorkItem>(vWorkItems);
                    // DateTime.Now ticks bracket only the conversion call, not the virtual query
                    // above.
                    long start = DateTime.Now.Ticks;
                    ds = runner.ConvertWorkItemsForTestRecurssive(workItemsList, dateTimeFormat, tzoffset, isTimeStampShow);
                    DebugLogger.LogInfo("ConvertWorkItemsForTestRecurssive");
                    // end time  
                    long end = DateTime.Now.Ticks - start;
                    // The elapsed ticks are read as a DateTime so its Minute and Second components
                    // can be logged; 90 seconds, for example, logs as 1 mins and 30 secs.
                    DateTime time = new DateTime(end);
                    DebugLogger.LogInfo("Time taken to get my requests is: " + time.Minute.ToString() + "mins and " + time.Second.ToString() + "secs.");
                }
            }
            else
            {

                #endregion


                // pbiType marks a Test Case Result row, testCasetype a Test Case row and
                // sharedstepType a row whose type is in the requirement category. Together they
                // decide how test points are attached after the query runs.
                bool pbiType = false;
                bool testCasetype = false;
                bool sharedstepType = false;
                // others starts as a copy of every custom row; Test Case Result rows are removed
                // from it so that the query runs without them, while the original request list is
                // left unchanged.
                List<HorizontalMatrixCustomField> others = new List<HorizontalMatrixCustomField>();
                others.AddRange(hmQuertyTyeField.CustomRows);
                int testPlanId = 0;
                List<int> suiteIds = new List<int>();

                // Names of the work item types in the requirement category, used to recognise
                // requirement rows among the custom rows.
                List<string> reqWitName = GetCategorySpecificWorkItemTypes("Microsoft.RequirementCategory");

                // If several rows are Test Case Result, the last one wins: its first parent id
                // becomes the plan and its Ids list becomes the suites whose points are loaded.
                for (int i = 0; i < hmQuertyTyeField.CustomRows.Count; i++)
                {
                    HorizontalMatrixCustomField field = hmQuertyTyeField.CustomRows[i];
                    if (field.WiType == "Test Case Result")
                    {
                        pbiType = true;
                        others.Remove(field);
                        testPlanId = field.ParentIds[0];
                        suiteIds = field.Ids;
                    }
                    else if (field.WiType == "Test Case")
                    {
                        testCasetype = true;
                    }
                    else if (reqWitName.Contains(field.WiType))
                    {
                        sharedstepType = true;
                    }
                }
                // Without a Test Case Result row the whole request goes to the runner unchanged.
                // With one but no other rows left, ds stays the empty source.
                if (pbiType)
                {
                    if (others.Count > 0)
                    {
                        // A shallow copy of the request with a fresh row list, so only the
                        // non-result rows are queried and the caller's request keeps all its rows.
                        var newField = new HorizontalMatrixQueryTypeField()
                        {
                            QueryType = hmQuertyTyeField.QueryType,
                            QueryGuid = hmQuertyTyeField.QueryGuid,
                            QueryLabel = hmQuertyTyeField.QueryLabel,
                            CustomRows = new List<HorizontalMatrixCustomField>(),
                            ApplyToAllLinks = hmQuertyTyeField.ApplyToAllLinks,
                            IncludeSubPackages = hmQuertyTyeField.IncludeSubPackages,
                            IsTestApiAllowed = hmQuertyTyeField.IsTestApiAllowed
                        };
                        newField.CustomRows.AddRange(others);
                        ds = runner.RunQueryForHorizontalMatrix(newField, dateTimeFormat, tzoffset, isTimeStampShow);

                        // Points are attached only when a plan id above zero was found; otherwise
                        // the plain query result is returned.
                        if (suiteIds != null && testPlanId > 0)
                        {
                            // & on two bools evaluates both sides but gives the same result as &&.
                            // When both requirement and Test Case rows exist, points are placed
                            // through the requirement-based suites rather than by test case id
                            // alone.
                            if (sharedstepType & testCasetype)
                            {
                                QueryRunnerForTestManagementProject managementProject = new QueryRunnerForTestManagementProject(this._project.Store.TeamProjectCollection, this._project.Name, this, this._teamProjectCollection.Credentials);
                                List<Tuple<int, int, string>> tuples = new List<Tuple<int, int, string>>();
                                foreach (var id in suiteIds)
                                {
                                    // One (plan, suite, null) tuple per suite, so every selected
                                    // suite's points are fetched in a single call.
                                    Tuple<int, int, string> tuple = new Tuple<int, int, string>(testPlanId, id, null);
                                    tuples.Add(tuple);
                                }
                                // On success the result's Tag holds a List<TestPoint> covering all
                                // requested suites.
                                OperationResult operationResult = managementProject.GetTestPointsByPlanClientByPlanIdAndSuiteId(tuples);

                                // The plan's suite tree is read and narrowed to suites tied to a
                                // requirement (RequirementId above zero); other suites play no
                                // part in the grafting.
                                List<TestSuite> testSuites = managementProject.GetSuitesAsTreeViewByPlanId(testPlanId);
                                if (testSuites != null)
                                {
                                    testSuites = testSuites.FindAll(x => x.RequirementId > 0);

                                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                                    {
                                        List<TestPoint> testPoints = (List<TestPoint>)operationResult.Tag;
                                        var newDs = ConvertPointsToHorizontalMatrixDataSource(testPoints, dateTimeFormat, tzoffset, isTimeStampShow);
                                        // For suite 7 with RequirementId 100, every model with id
                                        // 100 in ds is found. Each Test Case linked directly under
                                        // it (say id 200) then receives copies of the suite-7
                                        // points for test case 200.
                                        foreach (var suite in testSuites)
                                        {
                                            int suiteRequiremntId = suite.RequirementId;
                                            // The lookup can return several models for one
                                            // requirement id, and each one is given the same
                                            // points.
                                            List<HorizontalMatrixWIModel> models = FindAllModelsByIdInAll(suiteRequiremntId, ds);
                                            foreach (var model in models)
                                            {
                                                if (model != null)
                                                {
                                                    // Restricting points to this suite keeps a test case
                                                    // that sits in several suites from picking up points
                                                    // of suites tied to other requirements.
                                                    var pointsWithSuiteID = testPoints.FindAll(x => x.TestSuite.Id == suite.Id);
                                                    if (model.links != null)
                                                    {
                                                        foreach (var wiModel in model.links)
                                                        {
                                                            // Only direct links of type Test Case receive
                                                            // points; other link types and deeper levels are
                                                            // left as the query returned them.
                                                            if (wiModel.wiType == "Test Case")
                                                            {
                                                                var pointsWithTestCaseId = pointsWithSuiteID.FindAll(x => x.testCaseReference.Id == wiModel.id);
                                                                foreach (var testPoint in pointsWithTestCaseId)
                                                                {
                                                                    // newDs was converted from the same points, so a
                                                                    // point's id finds its matrix model; a point with no
                                                                    // converted model is skipped.
                                                                    var stepWI = newDs.Find(x => x.id == testPoint.Id);
                                                                    if (stepWI != null)
                                                                    {
                                                                        if (wiModel.links == null)
                                                                        {
                                                                            wiModel.links = new HorizontalMatrixDataSource();
                                                                        }
                                                                        // Each attachment is a new model with its own
                                                                        // customFields list and empty links, so a point
                                                                        // placed under several test cases shares no model
                                                                        // object between those places.
                                                                        HorizontalMatrixWIModel newWiModel = new HorizontalMatrixWIModel()
                                                                        {
                                                                            id = stepWI.id,
                                                                            title = stepWI.title,
                                                                            areaPath = stepWI.areaPath,
                                                                            iteration = stepWI.iteration,
                                                                            state = stepWI.state,
                                                                            priority = stepWI.priority,
                                                                            assignedTo = stepWI.assignedTo,
                                                                            wiType = stepWI.wiType,
                                                                            linkRefName = stepWI.linkRefName,
                                                                            level = stepWI.level,
                                                                            customFields = new List<Tuple<string, string>>(stepWI.customFields),
                                                                            linkType = stepWI.linkType,
                                                                            uid = stepWI.uid,
                                                                            links = new HorizontalMatrixDataSource(),
                                                                        };
                                                                        wiModel.links.Add(newWiModel);
                                                                    }
                                                                }


                                                            }
                                                        }
                                                    }

                                                }

                                            }

                                        }
                                    }
                                }
                            }
                            else if (testCasetype)
                            {
                                // With Test Case rows but no requirement rows, points are attached
                                // by test case id without regard to suite or requirement.
                                QueryRunnerForTestManagementProject managementProject = new QueryRunnerForTestManagementProject(this._project.Store.TeamProjectCollection, this._project.Name, this, this._teamProjectCollection.Credentials);
                                List<Tuple<int, int, string>> tuples = new List<Tuple<int, int, string>>();
                                foreach (var id in suiteIds)
                                {
                                    Tuple<int, int, string> tuple = new Tuple<int, int, string>(testPlanId, id, null);
                                    tuples.Add(tuple);
                                }
                                OperationResult operationResult = managementProject.GetTestPointsByPlanClientByPlanIdAndSuiteId(tuples);

                                // If the point call fails, ds keeps the query result with no
                                // points attached.
                                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                                {
                                    List<TestPoint> testPoints = (List<TestPoint>)operationResult.Tag;
                                    var newDs = ConvertPointsToHorizontalMatrixDataSource(testPoints, dateTimeFormat, tzoffset, isTimeStampShow);
                                    foreach (var point in testPoints)
                                    {
                                        int testCaseId = point.testCaseReference.Id;
                                        // One model is looked up per point; when the test case is
                                        // not in ds, that point is dropped.
                                        HorizontalMatrixWIModel model = FindModelByIdInAll(testCaseId, ds);
                                        if (model != null)
                                        {
                                            var stepWI = newDs.Find(x => x.id == point.Id);
                                            if (stepWI != null)
                                            {
                                                if (model.links == null)
                                                {
                                                    model.links = new HorizontalMatrixDataSource();
                                                }
                                                // Here the converted model itself is added, not a
                                                // copy, unlike the requirement-based branch above.
                                                model.links.Add(stepWI);
                                            }

                                        }

                                    }
                                }

                            }

                        }
                    }

                }
                else
                {

                    // No Test Case Result row was present, so the matrix is exactly the query
                    // result for the original request.
                    ds = runner.RunQueryForHorizontalMatrix(hmQuertyTyeField, dateTimeFormat, tzoffset, isTimeStampShow);
                }

            }

            return ds;
        }

        /// <summary>
        /// Fills linkTypesDic with reference name to display name for every link type end, then
        /// sets each custom row's LinkTypesAsName from its LinkTypes. The rows are changed in
        /// place, and the same request object is returned.
        /// </summary>
        private HorizontalMatrixQueryTypeField SetLinkTypesName(HorizontalMatrixQueryTypeField hmQueryTypeField, ref Dictionary<string, string> linkTypesDic)
        {
            #region Information to varibales

            // With no rows, the dictionary is left empty and the request is returned as it came.
            if (hmQueryTypeField == null || hmQueryTypeField.CustomRows == null || hmQueryTypeField.CustomRows.Count == 0)
            {
                return hmQueryTypeField;
            }
            var linkTypeEnds = WorkItemLinkTypeEnds;
            if (linkTypeEnds != null && linkTypeEnds.Count > 0)
            {
                for (int i = 0; i < linkTypeEnds.Count; i++)
                {
                    if (linkTypeEnds[i] != null)
                    {
                        // Dictionary.Add needs distinct reference names; a repeated one throws
                        // ArgumentException.
                        linkTypesDic.Add(linkTypeEnds[i].ReferenceName, linkTypeEnds[i].Name);
                    }
                }
            }
            List<string> customLinkTypes = null;
            List<string> customLinkTypesAsName = null;
            string tempLinkTypeName = string.Empty;
            #endregion

            for (int i = 0; i < hmQueryTypeField.CustomRows.Count; i++)
            {
                if (hmQueryTypeField.CustomRows[i] != null && hmQueryTypeField.CustomRows[i].LinkTypes != null && hmQueryTypeField.CustomRows[i].LinkTypes.Count != 0)
                {
                    customLinkTypes = hmQueryTypeField.CustomRows[i].LinkTypes;
                    customLinkTypesAsName = new List<string>();
                    // "[Any]" is kept only when it is the sole entry. In a longer list it is
                    // looked up like any other name and dropped unless the dictionary has it.
                    if (customLinkTypes.Count == 1 && customLinkTypes[0] == "[Any]")
                    {
                        customLinkTypesAsName.Add("[Any]");
                    }
                    else
                    {
                        // Unknown or empty reference names are dropped silently. For example, a
                        // known name plus an unknown one yields a single display name.
                        for (int j = 0; j < customLinkTypes.Count; j++)
                        {
                            tempLinkTypeName = customLinkTypes[j];
                            if (!string.IsNullOrEmpty(tempLinkTypeName) && linkTypesDic.ContainsKey(tempLinkTypeName))
                            {
                                customLinkTypesAsName.Add(linkTypesDic[tempLinkTypeName]);
                            }
                        }
                    }
                    // Rows whose LinkTypes is null or empty keep whatever LinkTypesAsName they
                    // already had.
                    hmQueryTypeField.CustomRows[i].LinkTypesAsName = customLinkTypesAsName;
                }
            }
            return hmQueryTypeField;
        }

        /// <summary>
        /// Serves only SmartDocs requests: it checks the query type, converts link-type names, and
        /// runs the runner's SmartDocs overload with the name dictionary. Errors come back as an
        /// empty source, not as exceptions.
        /// </summary>
        public HorizontalMatrixDataSource GetHorizontalMatrixDataSource(HorizontalMatrixQueryTypeField hmQueryTypeField, SmartDocsFile smartDocsFile, string dateTimeFormat, float tzoffset, bool isTimeStampShow)
        {
            DebugLogger.LogStart("WIProject", "GetHorizontalMatrixDataSource SmartDocs");

            HorizontalMatrixDataSource ds = new HorizontalMatrixDataSource();
            // Requests without rows or with any other query type return the empty source without
            // touching TFS.
            if (hmQueryTypeField == null || hmQueryTypeField.CustomRows == null || hmQueryTypeField.CustomRows.Count == 0 || hmQueryTypeField.QueryType != FileType.SmartDocs.ToString())
            {
                DebugLogger.LogDebug("parameters are empty");
                DebugLogger.LogEnd("WIProject", "GetHorizontalMatrixDataSource  SmartDocs");
                return ds;
            }

            var linkTypesDic = new Dictionary<string, string>();
            // The dictionary must be filled before the runner call, because the runner receives it
            // alongside the rewritten rows.
            hmQueryTypeField = SetLinkTypesName(hmQueryTypeField, ref linkTypesDic);

            // The link-name step above is outside this try, so only exceptions from building or
            // running the query are caught here.
            try
            {
                QueryRunnerForTraceability runner = new QueryRunnerForTraceability(this._project.Store.TeamProjectCollection, this._project.Name, this, this._teamProjectCollection.Credentials);
                ds = runner.RunQueryForHorizontalMatrix(hmQueryTypeField, smartDocsFile, linkTypesDic, dateTimeFormat, tzoffset, isTimeStampShow);
            }
            catch (Exception ex)
            {
                // After a logged failure, ds is still the empty source created at the start.
                DebugLogger.LogError(ex, "GetHorizontalMatrixDataSource  SmartDocs");
            }
            DebugLogger.LogEnd("WIProject", "GetHorizontalMatrixDataSource  SmartDocs");
            return ds;
        }

        /// <summary>
        /// Builds the variant management matrix. Link-type names are converted inline in the same
        /// way as SetLinkTypesName, then the version package tree is built and queried. The
        /// stopwatch spans the name conversion, tree building and query run.
        /// </summary>
        private HorizontalMatrixDataSource GetHorizontalMatrixDataSourceFromVpm(HorizontalMatrixQueryTypeField hmVpmQueryTypeField, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            DebugLogger.LogStart("WIProject", "GetHorizontalMatrixDataSourceFromVpm");
            HorizontalMatrixDataSource ds = new HorizontalMatrixDataSource();
            // Requests without rows, or not of variant management type, return the empty source;
            // the public entry point reaches here only when the type already matches.
            if (hmVpmQueryTypeField == null || hmVpmQueryTypeField.CustomRows == null || hmVpmQueryTypeField.CustomRows.Count == 0 || hmVpmQueryTypeField.QueryType != FileType.VariantManagement.ToString())
            {
                DebugLogger.LogDebug("parameters are empty");
                DebugLogger.LogEnd("WIProject", "GetHorizontalMatrixDataSourceFromVpm");
                return ds;
            }

            #region Information to varibales

            var linkTypeEnds = WorkItemLinkTypeEnds;
            var linkTypesDic = new Dictionary<string, string>();
            Stopwatch stopWatch = Stopwatch.StartNew();
            // As in SetLinkTypesName, a repeated reference name makes Add throw, and here that
            // happens before the try block.
            if (linkTypeEnds != null && linkTypeEnds.Count > 0)
            {
                for (int i = 0; i < linkTypeEnds.Count; i++)
                {
                    if (linkTypeEnds[i] != null)
                    {
                        linkTypesDic.Add(linkTypeEnds[i].ReferenceName, linkTypeEnds[i].Name);
                    }
                }
            }
            List<string> customLinkTypes = null;
            List<string> customLinkTypesAsName = null;
            string tempLinkTypeName = string.Empty;


            #endregion

            for (int i = 0; i < hmVpmQueryTypeField.CustomRows.Count; i++)
            {
                if (hmVpmQueryTypeField.CustomRows[i] != null && hmVpmQueryTypeField.CustomRows[i].LinkTypes != null && hmVpmQueryTypeField.CustomRows[i].LinkTypes.Count != 0)
                {
                    customLinkTypes = hmVpmQueryTypeField.CustomRows[i].LinkTypes;
                    customLinkTypesAsName = new List<string>();
                    // Same rule as the SmartDocs path: "[Any]" passes through only as the sole
                    // entry, and unknown names are dropped.
                    if (customLinkTypes.Count == 1 && customLinkTypes[0] == "[Any]")
                    {
                        customLinkTypesAsName.Add("[Any]");
                    }
                    else
                    {
                        for (int j = 0; j < customLinkTypes.Count; j++)
                        {
                            tempLinkTypeName = customLinkTypes[j];
                            if (!string.IsNullOrEmpty(tempLinkTypeName) && linkTypesDic.ContainsKey(tempLinkTypeName))
                            {
                                customLinkTypesAsName.Add(linkTypesDic[tempLinkTypeName]);
                            }
                        }
                    }
                    hmVpmQueryTypeField.CustomRows[i].LinkTypesAsName = customLinkTypesAsName;
                }
            }
            try
            {
                // GetVPMWITree rethrows its failures, so a missing or unreadable package ends here
                // with a logged error and an empty result.
                RevWITree wiTree = GetVPMWITree(hmVpmQueryTypeField);
                QueryRunnerForTraceability runner = new QueryRunnerForTraceability(this._project.Store.TeamProjectCollection, this._project.Name, this, this._teamProjectCollection.Credentials);
                ds = runner.RunQueryForHorizontalMatrix(wiTree, hmVpmQueryTypeField, linkTypesDic, dateTimeFormat, tzoffset, isTimeStampShow);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, "GetHorizontalMatrixDataSourceFromVpm");
            }
            stopWatch.Stop();
            DebugLogger.LogDebug("Time taken to GetHorizontalMatrixDataSourceFromVpm (vpmQueryType) is:" + stopWatch.Elapsed.ToString());
            DebugLogger.LogEnd("WIProject", "GetHorizontalMatrixDataSourceFromVpm");
            return ds;
        }

        /// <summary>
        /// Builds the revision tree for a variant management request. It loads the root version
        /// package named by QueryGuid, optionally gathers all included sub packages, and passes
        /// them to the trace generator. Any failure is logged and rethrown to the caller.
        /// </summary>
        private RevWITree GetVPMWITree(HorizontalMatrixQueryTypeField horizontalMatrixQueryTypeField)
        {
            DebugLogger.LogStart("WIProject", "GetVPMWITree");
            RevWITree tree;

            try
            {
                // The controller is created for the current TFS user and collection id; the four
                // remaining constructor arguments are empty strings.
                RevModelController revModelController = new RevModelController(
                    _tfsClient.GetTfsUserByAccountName(_tfsClient.User.AccountName), 
                    new Guid(_tfsClient.CollectionId),"","","",""
                );

                OperationResult operationResult = revModelController.GetVersionPackage(null, null, horizontalMatrixQueryTypeField.QueryGuid.ToString());
                // A non-success status becomes an exception carrying the controller's message, so
                // the caller sees it through the same catch as other errors.
                if(operationResult.OperationStatus != OperationStatusTypes.Success)
                {
                    throw new Exception(operationResult.Message);
                }
                RevVersionPackage rootVersionPackage = (RevVersionPackage)operationResult.Tag;

                List<RevVersionPackage> versionPackages = new List<RevVersionPackage>();

                // With sub packages, the list holds the root followed by every package reachable
                // through Includes links; otherwise it holds just the root.
                if (horizontalMatrixQueryTypeField.IncludeSubPackages == true)
                {
                    versionPackages = GetAllSubPackages(revModelController, rootVersionPackage);
                }
                else
                {
                    versionPackages.Add(rootVersionPackage);
                }

                // GetAllSubPackages puts the root first, so versionPackages[0].Id is the root id
                // passed when sub packages are included; otherwise null is passed.
                VPMTraceGenerator vPMTraceGenerator = new VPMTraceGenerator(versionPackages, horizontalMatrixQueryTypeField, horizontalMatrixQueryTypeField.IncludeSubPackages ? versionPackages[0].Id : null);
                tree = vPMTraceGenerator.Generate();
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("WIProject", "GetVPMWITree");
                
                throw;
            }
            DebugLogger.LogEnd("WIProject", "GetVPMWITree");
            return tree;
        }

        /// <summary>
        /// Depth-first walk over Includes links that returns the given package followed by each
        /// child's subtree in link order. For example, if A includes B and C and B includes D, the
        /// result is [A, B, D, C].
        /// </summary>
        private List<RevVersionPackage> GetAllSubPackages(RevModelController revModelController, RevVersionPackage versionPackage)
        {
            List<RevVersionPackage> rootVps = new List<RevVersionPackage>() { versionPackage };

            OperationResult operationResult = revModelController.GetLinkedPackages(versionPackage.Id, "Includes", false, "");

            // If the link lookup fails, the package is returned alone, with no children.
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                List<RevVersionPackageLinkInfo> linkedData = (List<RevVersionPackageLinkInfo>)operationResult.Tag;

                List<RevVersionPackage> childPackages = new List<RevVersionPackage>();
                for (int i = 0; i < linkedData.Count; i++)
                {
                    // Each linked package is loaded by id; packages that fail to load are skipped
                    // along with their whole subtree.
                    operationResult = revModelController.GetVersionPackage(null, null, linkedData[i].Id);
                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        childPackages.Add((RevVersionPackage)operationResult.Tag);
                    }
                }

                for (int i = 0; i < childPackages.Count; i++)
                {
                    // Recursing per child adds each child ahead of its own descendants, which
                    // keeps the parent-before-child order described above.
                    rootVps.AddRange(GetAllSubPackages(revModelController, childPackages[i]));
                }
            }
            return rootVps;
        }

        #endregion Public Members
    }
}
